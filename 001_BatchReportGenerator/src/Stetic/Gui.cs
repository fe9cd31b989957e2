/*
 * Keeps a static flag that Initialize sets on its first call.
 */
using Gtk;
using System.Resources;

namespace Stetic
{
	internal class Gui
	{

		static bool initialized = false;

		internal static void Initialize (Gtk.Widget iconRenderer)
		{
			if (!initialized) {
				initialized = true;
			}
		}
	}
}
