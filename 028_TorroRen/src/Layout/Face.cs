/*
 * Models a rectangular face that holds zones keyed by ZoneID and compares by value over its ID,
 * bounds and zones. Every constructor leads into the one taking bounds and a zone sequence.
 * AddZone later inserts into or replaces entries in the same dictionary that Zones exposes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorroRen.Utils;
using System.Drawing;

namespace TorroRen.Layout
{
	public class Face : IFace, IEquatable<IFace>
	{
		public Guid FaceID { get; protected set; }
		public Rectangle Bounds { get; protected set; }
		public IEnumerable<IZone> Zones { get { return zones.Values; } }

		Dictionary<Guid, IZone> zones = new Dictionary<Guid, IZone>();

		internal Face(Guid faceId, int x, int y, int width, int height) : this(faceId, new Rectangle(x, y, width, height))
		{
			
		}

		internal Face(Guid faceId, int x, int y, int width, int height, IEnumerable<IZone> faceZones) : this(faceId, new Rectangle(x, y, width, height), faceZones)
		{
		}

		internal Face(Guid faceId, Rectangle bounds) : this(faceId, bounds, new List<IZone>()){
		}
		internal Face(Guid faceId, Rectangle bounds, IEnumerable<IZone> faceZones)
		{
			FaceID = faceId;
			Bounds = new Rectangle(bounds.X, bounds.Y, bounds.Width, bounds.Height);
			// Dictionary.Add throws if faceZones repeats a ZoneID, unlike AddZone, which replaces.
			faceZones.ForEach(fz => zones.Add(fz.ZoneID, fz));
		}

		/// <summary>
		/// For a zone whose ZoneID is already present, the new zone replaces the old one, so the
		/// last zone added wins.
		/// </summary>
		internal void AddZone(IZone zone){
			if (!zones.ContainsKey(zone.ZoneID))
				zones.Add(zone.ZoneID, zone);
			else
				zones[zone.ZoneID] = zone;
		}

		public bool Equals(IFace face){

			if (face == null)
				return false;

			if (ReferenceEquals (face, this))
				return true;

			if (face.GetType() != GetType())
				return false;

			// SequenceEqual follows dictionary enumeration order, so two faces holding the same
			// zones in a different order can compare unequal.
			return (
				    FaceID == face.FaceID &&
				    Bounds == face.Bounds &&
				    Zones.SequenceEqual(face.Zones)
				);

		}

		public override bool Equals(object obj) {
			if (obj == null)
				return false;

			var impl = obj as IFace;

			if (impl == null)
				return false;

			return Equals(impl);
		}

		/// <summary>
		/// Zones are left out of the hash, so equal faces still hash alike because they share
		/// FaceID and Bounds.
		/// </summary>
		public override int GetHashCode() {

			return (
					FaceID.GetHashCode() ^
				    Bounds.GetHashCode()
				);
		}
	}
}
