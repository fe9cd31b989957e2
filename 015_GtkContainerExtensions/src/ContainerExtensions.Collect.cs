using System.Collections.Generic;

namespace Gtk.ContainerExtensions {
    public static partial class ContainerExtensions {
        /// <summary>
        /// Adds to <paramref name="widgetsOfType"/> the container itself when it is a T, then every T below it.
        /// </summary>
        private static void GetAllChildWidgetsOfType<T>(Container container, List<T> widgetsOfType) where T : Widget
        {
            if (container is T) {
                widgetsOfType.Add(container as T);
            }

            foreach (Widget child in container.AllChildren) {
                if (child is Container) {
                    GetAllChildWidgetsOfType<T>(child as Container, widgetsOfType);
                }
                else if (child is T) {
                    widgetsOfType.Add(child as T);
                }
            }
        }
    }
}
