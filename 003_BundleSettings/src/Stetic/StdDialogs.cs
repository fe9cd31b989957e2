/*
 * Helpers for GTK widget setup. Gui.Initialize only records that it has run, and ActionGroups
 * returns null for any name. IconLoader resolves an icon from the widget's stock icons, then the
 * default icon theme, then the missing-image icon, and last a drawn placeholder.
 */
using System;
using System.CodeDom.Compiler;
using Gtk;
using Object = System.Object;

namespace Stetic
{
    internal class Gui
    {
        internal static void Initialize (Widget iconRenderer)
        {
            if (!initialized)
            {
                initialized = true;
            }
        }

        private static bool initialized;
    }

    internal class IconLoader
    {
        public static Gdk.Pixbuf LoadIcon(Widget widget, string name, IconSize size)
        {
            Gdk.Pixbuf res = widget.RenderIcon(name, size, null);
            if (res != null)
                return res;

            int width, height;
            // Converts the symbolic size to pixels; only the width is used for the theme lookup
            // and for the placeholder square.
            Icon.SizeLookup(size, out width, out height);
            try
            {
                return IconTheme.Default.LoadIcon(name, width, (IconLookupFlags)0);
            }
            catch (Exception)
            {
                // Falls back at most once: the recursive call uses the missing-image name, which
                // takes the drawing branch if it fails too.
                if (name != "gtk-missing-image")
                {
                    return LoadIcon(widget, "gtk-missing-image", size);
                }
                Gdk.Pixmap pixmap = new Gdk.Pixmap(Gdk.Screen.Default.RootWindow, width, width);
                Gdk.GC gc = new Gdk.GC(pixmap);
                gc.RgbFgColor = new Gdk.Color(0xff, 0xff, 0xff);
                pixmap.DrawRectangle(gc, true, 0, 0, width, width);
                gc.RgbFgColor = new Gdk.Color(0, 0, 0);
                pixmap.DrawRectangle(gc, false, 0, 0, width - 1, width - 1);
                gc.SetLineAttributes(3, Gdk.LineStyle.Solid, Gdk.CapStyle.Round, Gdk.JoinStyle.Round);
                gc.RgbFgColor = new Gdk.Color(0xff, 0, 0);
                // Red diagonals inset by a quarter of the width: for width 16 the first line runs
                // from (4,4) to (11,11).
                pixmap.DrawLine(gc, width / 4, width / 4, width - 1 - width / 4, width - 1 - width / 4);
                pixmap.DrawLine(gc, width - 1 - width / 4, width / 4, width / 4, width - 1 - width / 4);
                return Gdk.Pixbuf.FromDrawable(pixmap, pixmap.Colormap, 0, 0, 0, 0, width, width);
            }
        }
    }

    internal class ActionGroups
    {
        public static Gtk.ActionGroup GetActionGroup(System.Type type)
        {
            return GetActionGroup(type.FullName);
        }

        public static Gtk.ActionGroup GetActionGroup(string name)
        {
            return null;
        }
    }
}
