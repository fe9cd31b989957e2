/*
 * Resolves an icon name to a pixbuf: first as a stock id through the widget, then from the default
 * icon theme at the pixel width of the requested size. If the theme lookup throws, the name is
 * retried as gtk-missing-image. If that name also fails, a placeholder is drawn: a white square
 * with a black border and a red cross.
 */
using System;
namespace Stetic
{
	internal class IconLoader
	{
		public static Gdk.Pixbuf LoadIcon (Gtk.Widget widget, string name, Gtk.IconSize size)
		{
			// Returns null rather than throwing when the name is not a registered stock id, which
			// sends control to the theme lookup.
			Gdk.Pixbuf pixbuf = widget.RenderIcon (name, size, null);
			Gdk.Pixbuf result;
			if (pixbuf != null) {
				result = pixbuf;
			} else {
				int width;
				int height;
				Gtk.Icon.SizeLookup (size, out width, out height);
				try {
					result = Gtk.IconTheme.Default.LoadIcon (name, width, 0);
				} catch (Exception) {
					// True only for gtk-missing-image, so the retry in the else branch recurses at
					// most once.
					if (!(name != "gtk-missing-image")) {
						// Square of width by width; the height from SizeLookup is not used.
						Gdk.Pixmap pixmap = new Gdk.Pixmap (Gdk.Screen.Default.RootWindow, width, width);
						Gdk.GC gc = new Gdk.GC (pixmap);
						gc.RgbFgColor = new Gdk.Color (255, 255, 255);
						pixmap.DrawRectangle (gc, true, 0, 0, width, width);
						gc.RgbFgColor = new Gdk.Color (0, 0, 0);
						int border = width - 1;
						pixmap.DrawRectangle (gc, false, 0, 0, border, border);
						gc.SetLineAttributes (3, Gdk.LineStyle.Solid, Gdk.CapStyle.Round, Gdk.JoinStyle.Round);
						gc.RgbFgColor = new Gdk.Color (255, 0, 0);
						checked {
							// Insets the cross by a quarter of the width, e.g. width 24 gives
							// quarter 6 and far 17, so the lines run from (6,6) to (17,17) and
							// from (17,6) to (6,17).
							int quarter = width / 4;
							int far = width - 1 - quarter;
							pixmap.DrawLine (gc, quarter, quarter, far, far);
							pixmap.DrawLine (gc, far, quarter, quarter, far);
							result = Gdk.Pixbuf.FromDrawable (pixmap, pixmap.Colormap, 0, 0, 0, 0, width, width);
						}
					} else {
						result = Stetic.IconLoader.LoadIcon (widget, "gtk-missing-image", size);
					}
				}
			}
			return result;
		}
	}
}
