/*
 * Sets a static flag on the first Initialize call, so later calls change nothing.
 */
namespace Stetic {
	using Gtk;
	using Gdk;

	class Gui {
		static bool initialized = false;

		public static void Initialize (Widget iconRenderer)
		{
			if (!initialized) {
				initialized = true;
			}
		}
	}
}
