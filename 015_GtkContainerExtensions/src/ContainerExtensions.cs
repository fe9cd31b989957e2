/*
 * Walks a GTK container's AllChildren tree recursively and gathers widgets into lists; one method
 * returns every descendant, and the other collects the descendants of type T.
 */
using System.Collections.Generic;
using System.Linq;

namespace Gtk.ContainerExtensions {
    public static partial class ContainerExtensions {
        public static IEnumerable<Widget> GetAllChildWidgets(this Container widget)
        {
            var widgetsOfType = new List<Widget>();

            foreach (Widget child in widget.AllChildren) {
                // Recursing before the Add puts a nested container's descendants ahead of the
                // container itself, so a Box holding a Button yields Button, then Box.
                if (child is Container) {
                    widgetsOfType.AddRange(GetAllChildWidgets(child as Container));
                }

                widgetsOfType.Add(child);
            }

            return widgetsOfType;
        }

        public static IEnumerable<T> GetAllChildWidgetsOfType<T>(this Container widget) where T : Widget
        {
            var widgetsOfType = new List<T>();

            // Direct children that are not containers are examined here.
            foreach (Widget child in widget.AllChildren) {
                // Containers are skipped here even when they are T; the loop below hands each one,
                // with the same list, to the two-argument overload.
                if (child is T && !(child is Container)) {
                    widgetsOfType.Add((T)child);
                }
            }

            foreach (var child in widget.AllChildren.OfType<Container>().Select(child => child)) {
                GetAllChildWidgetsOfType<T>(child, widgetsOfType);
            }

            return widgetsOfType;
        }
    }
}
