/*
 * Loads a named icon as a pixbuf by trying the widget's stock rendering first, then the default
 * icon theme, then the missing-image icon, and finally a placeholder it draws itself.
 */
namespace Stetic {
	using System;
	using Gtk;
	using Gdk;
	
	class IconLoader {
		public static Gdk.Pixbuf LoadIcon (Widget widget, string name, Gtk.IconSize size)
		{
			Pixbuf result = widget.RenderIcon (name, size, null);
			if (result != null)
				return result;
			
			int pixel_size;
			// Both out arguments write to the same variable, so pixel_size holds one of the two
			// dimensions and the icon is treated as square.
			Icon.SizeLookup (size, out pixel_size, out pixel_size);
			// A failed theme lookup retries once with the missing-image name; only when that also
			// fails does the drawn placeholder follow.
			try {
				return Gtk.IconTheme.Default.LoadIcon (name, pixel_size, 0);
			} catch (Exception ex) {
				// If the icon doesn't exist, return the missing icon
				
				if (name != "gtk-missing-image")
					return LoadIcon (widget, "gtk-missing-image", size);
				
				// We couldn't find the missing icon icon. This is really bad. Return some icon.
				// Create a fallback icon
				Pixmap pix = new Pixmap (Gdk.Screen.Default.RootWindow, pixel_size, pixel_size);
				// Paints a white square with a black border and a red X inset by a quarter of the
				// size; for pixel_size 16 the lines run from (4,4) to (11,11) and from (11,4) to
				// (4,11).
				Gdk.GC gc = new Gdk.GC (pix);
				gc.RgbFgColor = new Gdk.Color (255, 255, 255);
				pix.DrawRectangle (gc, true, 0, 0, pixel_size, pixel_size);
				gc.RgbFgColor = new Gdk.Color (0, 0, 0);
				// Outlined GDK rectangles cover one pixel more than their width and height, so
				// subtracting one keeps the border inside the pixmap.
				pix.DrawRectangle (gc, false, 0, 0, pixel_size - 1, pixel_size - 1);
				gc.SetLineAttributes (3, Gdk.LineStyle.Solid, Gdk.CapStyle.Round, Gdk.JoinStyle.Round);
				gc.RgbFgColor = new Gdk.Color (255, 0, 0);
				pix.DrawLine (gc, pixel_size/4, pixel_size/4, pixel_size - 1 - pixel_size/4, pixel_size - 1 - pixel_size/4);
				pix.DrawLine (gc, pixel_size - 1 - pixel_size/4, pixel_size/4, pixel_size/4, pixel_size - 1 - pixel_size/4);
				return Gdk.Pixbuf.FromDrawable (pix, pix.Colormap, 0, 0, 0, 0, pixel_size, pixel_size);
			}
		}
	}
}
