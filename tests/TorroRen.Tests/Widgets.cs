using System.Linq;
using Gtk;

namespace TorroRen.Tests
{
	/// <summary>Looks up the widgets of a window as the tests drive them.</summary>
	internal static class Widgets
	{
		/// <summary>The widget named <paramref name="name"/> of type T in the tree under <paramref name="root"/>, or null.</summary>
		public static T Find<T>(Widget root, string name) where T : Widget
		{
			if (root.Name == name && root is T)
				return (T)root;
			var container = root as Container;
			return container == null ? null
				: container.AllChildren.Cast<Widget>().Select(w => Find<T>(w, name)).FirstOrDefault(w => w != null);
		}
	}
}
