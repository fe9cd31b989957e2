/*
 * Helpers for generated GTK interface code: a one-time initialisation flag, an icon loader with
 * fallbacks, and an action-group lookup.
 */
using Gtk;
using System;

namespace Stetic
{
	internal class Gui {
		
		private static bool initialized = false;
		
		/// <summary>
		/// Sets the flag on the first call only; iconRenderer is not used.
		/// </summary>
		internal static void Initialize (Gtk.Widget iconRenderer)
		{
			if (!initialized) {
				initialized = true;
			}
		}
	}
	
	internal class IconLoader {
		
		/// <summary>
		/// Tries the widget's stock rendering, then the default icon theme at the pixel size of
		/// size, and on failure retries once with gtk-missing-image.
		/// </summary>
		public static Gdk.Pixbuf LoadIcon (Gtk.Widget widget, string name, Gtk.IconSize size)
		{
			Gdk.Pixbuf res = widget.RenderIcon (name, size, null);
			if (res != null)
				return res;
				
			int w, h;
			Icon.SizeLookup (size, out w, out h);

			try {
				return IconTheme.Default.LoadIcon (name, w, (Gtk.IconLookupFlags) 0);
			}
			catch (System.Exception) {
				if (name != "gtk-missing-image") {
					return LoadIcon (widget, "gtk-missing-image", size);
				} else {
					// If the missing image can't be loaded, there isn't much more we can do.
					Gdk.Pixmap val = new Gdk.Pixmap (Gdk.Screen.Default.RootWindow, w, w);
					Gdk.GC gc = new Gdk.GC (val);
					gc.RgbFgColor = new Gdk.Color (255, 255, 255);
					val.DrawRectangle (gc, true, 0, 0, w, w);
					gc.RgbFgColor = new Gdk.Color (0, 0, 0);
					val.DrawRectangle (gc, false, 0, 0, w - 1, w - 1);
					gc.SetLineAttributes (3, Gdk.LineStyle.Solid, Gdk.CapStyle.Round, Gdk.JoinStyle.Round);
					gc.RgbFgColor = new Gdk.Color (255, 0, 0);
					// Red cross inset by a quarter of w; for w = 16 the lines run from (4,4) to
					// (11,11) and from (11,4) to (4,11).
					val.DrawLine (gc, w / 4, w / 4, w -1 - (w / 4), w -1 - (w / 4));
					val.DrawLine (gc, w -1 - (w / 4), w / 4, w / 4, w -1 - (w / 4)); 
					return Gdk.Pixbuf.FromDrawable (val, val.Colormap, 0, 0, 0, 0, w, w);
				}
			}
		}
	}

	internal class ActionGroups {
		
		public static Gtk.ActionGroup GetActionGroup (System.Type type)
		{
			return ActionGroups.GetActionGroup (type.FullName);
		}
		
		/// <summary>
		/// Returns null for every name, so the Type overload does too.
		/// </summary>
		public static Gtk.ActionGroup GetActionGroup (string name)
		{
			return null;
		}
	}
}
