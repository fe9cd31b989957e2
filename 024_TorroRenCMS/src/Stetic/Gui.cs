/*
 * Registers images embedded in the assembly as GTK stock icons, once per process. Each image is
 * loaded from a manifest resource, wrapped in an IconSet and added to one IconFactory under a
 * stock name. AddDefault then puts the factory on the default search list, so any widget can find
 * these names by stock id, as IconLoader.LoadIcon does through RenderIcon. The stock names don't
 * always match the image file names, so the mapping below decides which picture a name shows.
 */
namespace Stetic
{
	internal class Gui
	{
		/// <summary>
		/// Static flag that limits registration to the first call; it is not synchronized, so the
		/// first call is expected on the GUI thread.
		/// </summary>
		private static bool initialized;

		internal static void Initialize (Gtk.Widget iconRenderer)
		{
			// Later calls return at once, so registrations here cannot be changed by calling
			// again.
			if (!Gui.initialized) {
				// The flag is set before any resource is loaded, so if a load throws, a later call
				// will not retry.
				Gui.initialized = true;
				Gtk.IconFactory iconFactory = new Gtk.IconFactory ();
				// The names with a leading underscore carry the cms-group-* images; the same names
				// without the underscore are bound further down to other pictures.
				Gtk.IconSet iconset = new Gtk.IconSet (Gdk.Pixbuf.LoadFromResource ("TorroRen.CMS.cms-group-ok.png"));
				iconFactory.Add ("_cms-group-ok", iconset);
				Gtk.IconSet iconset2 = new Gtk.IconSet (Gdk.Pixbuf.LoadFromResource ("TorroRen.CMS.cms-group-warning.png"));
				iconFactory.Add ("_cms-group-warning", iconset2);
				Gtk.IconSet iconset3 = new Gtk.IconSet (Gdk.Pixbuf.LoadFromResource ("TorroRen.CMS.cms-user-active.png"));
				iconFactory.Add ("cms-user-active", iconset3);
				Gtk.IconSet iconset4 = new Gtk.IconSet (Gdk.Pixbuf.LoadFromResource ("TorroRen.CMS.cms-user-notactive.png"));
				iconFactory.Add ("cms-user-notactive", iconset4);
				Gtk.IconSet iconset5 = new Gtk.IconSet (Gdk.Pixbuf.LoadFromResource ("TorroRen.CMS.cms-group-error.png"));
				iconFactory.Add ("_cms-group-error", iconset5);
				Gtk.IconSet iconset6 = new Gtk.IconSet (Gdk.Pixbuf.LoadFromResource ("TorroRen.CMS.update.png"));
				iconFactory.Add ("cms-unhandled-req", iconset6);
				Gtk.IconSet iconset7 = new Gtk.IconSet (Gdk.Pixbuf.LoadFromResource ("TorroRen.CMS.calendar.png"));
				iconFactory.Add ("cms-calendar", iconset7);
				Gtk.IconSet iconset8 = new Gtk.IconSet (Gdk.Pixbuf.LoadFromResource ("TorroRen.CMS.cms-group-add.png"));
				iconFactory.Add ("cms-group-add", iconset8);
				Gtk.IconSet iconset9 = new Gtk.IconSet (Gdk.Pixbuf.LoadFromResource ("TorroRen.CMS.cms-player-add.png"));
				iconFactory.Add ("cms-player-add", iconset9);
				Gtk.IconSet iconset10 = new Gtk.IconSet (Gdk.Pixbuf.LoadFromResource ("TorroRen.CMS.generate-report.jpg"));
				iconFactory.Add ("generate-report", iconset10);
				// From here the names cms-group-ok, cms-group-error and cms-group-warning show the
				// play, pause and refresh images.
				Gtk.IconSet iconset11 = new Gtk.IconSet (Gdk.Pixbuf.LoadFromResource ("TorroRen.CMS.play.png"));
				iconFactory.Add ("cms-group-ok", iconset11);
				Gtk.IconSet iconset12 = new Gtk.IconSet (Gdk.Pixbuf.LoadFromResource ("TorroRen.CMS.pause.png"));
				iconFactory.Add ("cms-group-error", iconset12);
				Gtk.IconSet iconset13 = new Gtk.IconSet (Gdk.Pixbuf.LoadFromResource ("TorroRen.CMS.refresh.png"));
				iconFactory.Add ("cms-group-warning", iconset13);
				Gtk.IconSet iconset14 = new Gtk.IconSet (Gdk.Pixbuf.LoadFromResource ("TorroRen.CMS.status-ok.png"));
				iconFactory.Add ("cms-node-ok", iconset14);
				Gtk.IconSet iconset15 = new Gtk.IconSet (Gdk.Pixbuf.LoadFromResource ("TorroRen.CMS.status-warning.png"));
				iconFactory.Add ("cms-node-warning", iconset15);
				Gtk.IconSet iconset16 = new Gtk.IconSet (Gdk.Pixbuf.LoadFromResource ("TorroRen.CMS.minus-sign-24.png"));
				iconFactory.Add ("cms-collapse", iconset16);
				Gtk.IconSet iconset17 = new Gtk.IconSet (Gdk.Pixbuf.LoadFromResource ("TorroRen.CMS.plus-sign-24.png"));
				iconFactory.Add ("cms-expand", iconset17);
				Gtk.IconSet iconset18 = new Gtk.IconSet (Gdk.Pixbuf.LoadFromResource ("TorroRen.CMS.playlist-expired-24.png"));
				iconFactory.Add ("cms-playlist-expired", iconset18);
				Gtk.IconSet iconset19 = new Gtk.IconSet (Gdk.Pixbuf.LoadFromResource ("TorroRen.CMS.playlist-expiring-warning-24.png"));
				iconFactory.Add ("cms-playlist-expiring-warning", iconset19);
				Gtk.IconSet iconset20 = new Gtk.IconSet (Gdk.Pixbuf.LoadFromResource ("TorroRen.CMS.license-expire--warning-24.png"));
				iconFactory.Add ("cms-license-expiring-warning", iconset20);
				Gtk.IconSet iconset21 = new Gtk.IconSet (Gdk.Pixbuf.LoadFromResource ("TorroRen.CMS.license-expired-24.png"));
				iconFactory.Add ("cms-license-expired", iconset21);
				Gtk.IconSet iconset22 = new Gtk.IconSet (Gdk.Pixbuf.LoadFromResource ("TorroRen.CMS.create-new-player.png"));
				iconFactory.Add ("cms-create-new-player", iconset22);
				Gtk.IconSet iconset23 = new Gtk.IconSet (Gdk.Pixbuf.LoadFromResource ("TorroRen.CMS.add-new-group.png"));
				iconFactory.Add ("cms-add-group", iconset23);
				Gtk.IconSet iconset24 = new Gtk.IconSet (Gdk.Pixbuf.LoadFromResource ("TorroRen.CMS.remove.png"));
				iconFactory.Add ("cms-remove", iconset24);
				// refresh.png is loaded a second time here and registered under cms-refresh as
				// well.
				Gtk.IconSet iconset25 = new Gtk.IconSet (Gdk.Pixbuf.LoadFromResource ("TorroRen.CMS.refresh.png"));
				iconFactory.Add ("cms-refresh", iconset25);
				Gtk.IconSet iconset26 = new Gtk.IconSet (Gdk.Pixbuf.LoadFromResource ("TorroRen.CMS.master_create_group.png"));
				iconFactory.Add ("cms-group-wizard", iconset26);
				Gtk.IconSet iconset27 = new Gtk.IconSet (Gdk.Pixbuf.LoadFromResource ("TorroRen.CMS.save.png"));
				iconFactory.Add ("cms-save", iconset27);
				// Until this call none of the names added above can be found by stock id.
				iconFactory.AddDefault ();
			}
		}
	}
}
