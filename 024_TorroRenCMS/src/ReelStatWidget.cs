/*
 * A plain class with no Gtk base type that keeps, as fields, a toolbar, its refresh action and
 * three tree views set in scrolled windows across two paned splits.
 */
namespace TorroRen.CMS
{
	using System;

	using Gdk;
	using Gtk;

	using DbLayer.Interface;

	public class ReelStatWidget
	{
		private Gtk.UIManager UIManager;
		/// <summary>
		/// Written as Gtk.Action because System is also imported, and a bare Action would be
		/// ambiguous with System.Action.
		/// </summary>
		private Gtk.Action refreshAction;
		private Gtk.VBox vbox1;
		private Gtk.Toolbar toolbar1;
		private Gtk.HPaned hpaned1;
		private Gtk.ScrolledWindow GtkScrolledWindow;
		private Gtk.TreeView ReelList;
		private HPaned hpaned2;
		private ScrolledWindow GtkScrolledWindow1;
		private TreeView ReelPlayerStatList;
		private ScrolledWindow GtkScrolledWindow2;
		private TreeView ReelPlayed;

		private void Build ()
		{
		}

		public ReelStatWidget ()
		{
		}
	}
}
