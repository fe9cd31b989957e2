// Stand-in for Xwt.Drawing.Image used by TorroRen.CMS (Filters/FilterWidget): a Gdk.Pixbuf loaded from an embedded
// resource of the calling assembly.
using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Xwt.Drawing
{
	public class Image
	{
		internal Image(Gdk.Pixbuf pixbuf)
		{
			Pixbuf = pixbuf;
		}

		internal Gdk.Pixbuf Pixbuf { get; private set; }

		public double Width => Pixbuf.Width;

		public double Height => Pixbuf.Height;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Image FromResource(string resource)
		{
			return FromResource(Assembly.GetCallingAssembly(), resource);
		}

		public static Image FromResource(Assembly assembly, string resource)
		{
			using (Stream stream = assembly.GetManifestResourceStream(resource))
			{
				if (stream == null)
				{
					throw new InvalidOperationException(
						"Resource not found: " + resource + " in " + assembly.GetName().Name);
				}

				return new Image(new Gdk.Pixbuf(stream));
			}
		}

		/// <summary>
		/// Xwt only records the requested size; this stub resamples the pixbuf at once, truncating
		/// to whole pixels.
		/// </summary>
		public Image WithSize(double width, double height)
		{
			return new Image(Pixbuf.ScaleSimple((int)width, (int)height, Gdk.InterpType.Bilinear));
		}
	}
}
