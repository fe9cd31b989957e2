using System.Collections.Generic;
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
			return Descendants(root).OfType<T>().FirstOrDefault(w => w.Name == name);
		}

		/// <summary><paramref name="root"/> and every widget under it (internal children too), depth first.</summary>
		public static IEnumerable<Widget> Descendants(Widget root)
		{
			return new[] { root }.Concat((root as Container)?.AllChildren.Cast<Widget>().SelectMany(Descendants) ?? new Widget[0]);
		}
	}
}
