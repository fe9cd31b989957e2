/*
 * Models a bounded layout that holds faces keyed by FaceID and compares by value over its bounds
 * and faces. AddFace inserts or replaces, so each FaceID appears once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using TorroRen.Utils;

namespace TorroRen.Layout
{
	public class Layout : ILayout, IEquatable<ILayout>
	{
		public IEnumerable<IFace> Faces { get { return faces.Values; } }
		public Rectangle Bounds { get; protected set; }

		Dictionary<Guid, IFace> faces = new Dictionary<Guid, IFace>();

		internal Layout( int x, int y, int width, int height) : this(new Rectangle(x, y, width, height))
		{
		}

		public Layout(Rectangle bounds)	{
			Bounds = new Rectangle(bounds.X, bounds.Y, bounds.Width, bounds.Height);
		}
		public void AddFace(IFace face){
			if (!faces.ContainsKey(face.FaceID))
				faces.Add(face.FaceID, face);
			else
				faces[face.FaceID] = face;
		}

		public bool Equals(ILayout layout)
		{
			if (layout == null)
				return false;

			if (ReferenceEquals (layout, this))
				return true;

			if (layout.GetType() != GetType())
				return false;

			// Faces are compared in dictionary enumeration order, and each pair goes through the
			// face's own Equals.
			return (Bounds == layout.Bounds && Faces.SequenceEqual(layout.Faces));

		}

		public override bool Equals(object obj)
		{
			if (obj == null)
				return false;

			var impl = obj as ILayout;

			if (impl == null)
				return false;

			return Equals(impl);
		}

		/// <summary>
		/// Only Bounds is hashed, so layouts with the same bounds but different faces collide, yet
		/// equal layouts still hash alike.
		/// </summary>
		public override int GetHashCode() {

			return Bounds.GetHashCode();
		}

	}
}
