/*
 * A plain class with no Gtk base type that keeps a scrolled window and a tree view as fields.
 */
namespace TorroRen.CMS
{
	using Gtk;
	using Gdk;
	using NLog;


	public class DayTimeSheetWidget
	{
		private ScrolledWindow GtkScrolledWindow;
		private TreeView DayTimeSheetView;
		
		private void Build()
		{
		}

		public DayTimeSheetWidget()
		{
		}
	}
}
