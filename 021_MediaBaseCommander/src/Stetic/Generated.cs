/*
 * Supports the GTK designer code. `Gui.Initialize` only sets a one-time flag. `IconLoader`
 * resolves an icon by name, first from the widget's style, then from the default icon theme. When
 * the theme has no such icon, it retries once with the stock missing-image name. If that also
 * fails, it draws a square placeholder of the requested size: white fill, black border and a red
 * X. `ActionGroups` resolves every type or name to null.
 */
using System;
using Gtk;
using Gdk;

namespace Stetic
{
	internal class Gui
	{
		private static bool initialized;

		internal static void Initialize (Gtk.Widget iconRenderer)
		{
			if (!initialized) {
				initialized = true;
			}
		}
	}

	internal class IconLoader
	{
		public static Gdk.Pixbuf LoadIcon (Widget widget, string name, Gtk.IconSize size)
		{
			// The widget's own style is tried first; null means it has no stock icon of that name.
			Gdk.Pixbuf val = widget.RenderIcon (name, size, null);
			if (val != null)
				return val;
			
			int width, height;
			// Converts the symbolic icon size into pixels for the theme lookup and for the drawn
			// fallback.
			Gtk.Icon.SizeLookup (size, out width, out height);

			try {
				return Gtk.IconTheme.Default.LoadIcon (name, width, (Gtk.IconLookupFlags) 0);
			} catch (Exception) {
				// The name check stops the recursion: at most one retry, using the missing-image
				// name.
				if (name != "gtk-missing-image")
					return LoadIcon (widget, "gtk-missing-image", size);
				
				// The placeholder is square and uses `width` for both sides, so the looked-up
				// height is ignored here.
				Gdk.Pixmap pmap = new Gdk.Pixmap (Gdk.Screen.Default.RootWindow, width, width);
				Gdk.GC gc = new Gdk.GC (pmap);
				gc.RgbFgColor = new Gdk.Color (255, 255, 255);
				pmap.DrawRectangle (gc, true, 0, 0, width, width);
				gc.RgbFgColor = new Gdk.Color (0, 0, 0);
				pmap.DrawRectangle (gc, false, 0, 0, width - 1, width - 1);
				gc.SetLineAttributes (3, Gdk.LineStyle.Solid, Gdk.CapStyle.Round, Gdk.JoinStyle.Round);
				gc.RgbFgColor = new Gdk.Color (255, 0, 0);
				// Both diagonals are inset by a quarter of the width; at width 16 they run from
				// (4,4) to (11,11) and from (11,4) to (4,11).
				pmap.DrawLine (gc, width / 4, width / 4, width - 1 - width / 4, width - 1 - width / 4);
				pmap.DrawLine (gc, width - 1 - width / 4, width / 4, width / 4, width - 1 - width / 4);
				return Gdk.Pixbuf.FromDrawable (pmap, pmap.Colormap, 0, 0, 0, 0, width, width);
			}
		}
	}

	internal class ActionGroups
	{
		public static Gtk.ActionGroup GetActionGroup (System.Type type)
		{
			return GetActionGroup (type.FullName);
		}

		public static Gtk.ActionGroup GetActionGroup (string name)
		{
			// Every lookup returns null, by type or by name.
			return null;
		}
	}
}
