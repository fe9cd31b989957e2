/*
 * Builds the widgets that the PlaylistWidget code in the other part of the class works with. A
 * UIManager toolbar with six stock-icon actions sits above a horizontal box. The box holds the
 * playlist TreeView in a scrolled window and, on the right, a fixed-width read-only text view for
 * linked players. A status bar sits at the bottom. Build must run before any of these fields is
 * used, which is why the constructor calls it first. At its end it connects the actions and the
 * tree's signals to handlers defined in the other part, so those handler names must match.
 */
namespace TorroRen.CMS
{
	public partial class PlaylistWidget
	{
		private global::Gtk.UIManager UIManager;
		private global::Gtk.Action addAction;
		private global::Gtk.Action removeAction;
		private global::Gtk.Action openAction;
		/// <summary>
		/// Its Visible state is set by the PlaylistWidget constructor from AppCMS.EnableMediabase.
		/// </summary>
		private global::Gtk.Action findAction;
		private global::Gtk.Action preferencesAction;
		private global::Gtk.Action downloadAction;
		private global::Gtk.VBox PlaylistVbox;
		private global::Gtk.Toolbar PlaylistToolbar;
		private global::Gtk.HBox hbox1;
		private global::Gtk.ScrolledWindow GtkScrolledWindow;
		private global::Gtk.TreeView PlaylistTree;
		private global::Gtk.VBox vbox2;
		private global::Gtk.Label label1;
		private global::Gtk.ScrolledWindow GtkScrolledWindow1;
		/// <summary>
		/// Filled by OnPlaylistTreeCursorChanged with the names of the selected bundle's linked
		/// players.
		/// </summary>
		private global::Gtk.TextView textviewLinkedPlayers;
		private global::Gtk.Statusbar statusbar3;
		private global::Gtk.Label statusLabel;
		private global::Gtk.ProgressBar statusProgress;

		protected virtual void Build()
		{
			global::Stetic.Gui.Initialize(this);
			// Widget TorroRen.CMS.PlaylistWidget
			global::Stetic.BinContainer binContainer = global::Stetic.BinContainer.Attach(this);
			this.UIManager = new global::Gtk.UIManager();
			global::Gtk.ActionGroup actionGroup = new global::Gtk.ActionGroup("Default");
			// The arguments are name, label, tooltip and stock id. Only downloadAction below gets
			// a tooltip.
			this.addAction = new global::Gtk.Action("addAction", null, null, "gtk-add");
			actionGroup.Add(this.addAction, null);
			this.removeAction = new global::Gtk.Action("removeAction", null, null, "gtk-remove");
			actionGroup.Add(this.removeAction, null);
			this.openAction = new global::Gtk.Action("openAction", null, null, "gtk-open");
			actionGroup.Add(this.openAction, null);
			this.findAction = new global::Gtk.Action("findAction", null, null, "gtk-find");
			actionGroup.Add(this.findAction, null);
			this.preferencesAction = new global::Gtk.Action("preferencesAction", null, null, "gtk-preferences");
			actionGroup.Add(this.preferencesAction, null);
			this.downloadAction = new global::Gtk.Action("downloadAction", null, global::Mono.Unix.Catalog.GetString("Скачать плейлист"), "gtk-go-down");
			actionGroup.Add(this.downloadAction, null);
			// The UI string below can refer to these actions only after the group is inserted into
			// the UIManager.
			this.UIManager.InsertActionGroup(actionGroup, 0);
			this.Name = "TorroRen.CMS.PlaylistWidget";
			// Container child TorroRen.CMS.PlaylistWidget.Gtk.Container+ContainerChild
			this.PlaylistVbox = new global::Gtk.VBox();
			this.PlaylistVbox.Name = "PlaylistVbox";
			this.PlaylistVbox.Spacing = 6;
			// Container child PlaylistVbox.Gtk.Box+BoxChild
			this.UIManager.AddUiFromString("<ui><toolbar name='PlaylistToolbar'><toolitem name='addAction' action='addAction'/><toolitem name='removeAction' action='removeAction'/><toolitem name='openAction' action='openAction'/><toolitem name='findAction' action='findAction'/><toolitem name='preferencesAction' action='preferencesAction'/><toolitem name='downloadAction' action='downloadAction'/></toolbar></ui>");
			this.PlaylistToolbar = (global::Gtk.Toolbar)this.UIManager.GetWidget("/PlaylistToolbar");
			this.PlaylistToolbar.Name = "PlaylistToolbar";
			// With no overflow arrow and an icons-only style, every button keeps its place as an
			// icon.
			this.PlaylistToolbar.ShowArrow = false;
			this.PlaylistToolbar.ToolbarStyle = global::Gtk.ToolbarStyle.Icons;
			this.PlaylistVbox.Add(this.PlaylistToolbar);
			global::Gtk.Box.BoxChild toolbarChild = (global::Gtk.Box.BoxChild)this.PlaylistVbox[this.PlaylistToolbar];
			toolbarChild.Position = 0;
			// Expand and Fill are off, so the toolbar keeps its natural height and hbox1, left at
			// the box defaults, takes the space that remains.
			toolbarChild.Expand = false;
			toolbarChild.Fill = false;
			// Container child PlaylistVbox.Gtk.Box+BoxChild
			this.hbox1 = new global::Gtk.HBox();
			this.hbox1.Name = "hbox1";
			this.hbox1.Spacing = 6;
			// Container child hbox1.Gtk.Box+BoxChild
			this.GtkScrolledWindow = new global::Gtk.ScrolledWindow();
			this.GtkScrolledWindow.Name = "GtkScrolledWindow";
			this.GtkScrolledWindow.ShadowType = global::Gtk.ShadowType.In;
			// Container child GtkScrolledWindow.Gtk.Container+ContainerChild
			this.PlaylistTree = new global::Gtk.TreeView();
			this.PlaylistTree.CanFocus = true;
			this.PlaylistTree.Name = "PlaylistTree";
			this.GtkScrolledWindow.Add(this.PlaylistTree);
			this.hbox1.Add(this.GtkScrolledWindow);
			global::Gtk.Box.BoxChild treeScrollChild = (global::Gtk.Box.BoxChild)this.hbox1[this.GtkScrolledWindow];
			treeScrollChild.Position = 0;
			// Container child hbox1.Gtk.Box+BoxChild
			this.vbox2 = new global::Gtk.VBox();
			this.vbox2.Name = "vbox2";
			this.vbox2.Spacing = 6;
			// Container child vbox2.Gtk.Box+BoxChild
			this.label1 = new global::Gtk.Label();
			this.label1.Name = "label1";
			this.label1.LabelProp = global::Mono.Unix.Catalog.GetString("Плееры использующие плейлист");
			this.vbox2.Add(this.label1);
			global::Gtk.Box.BoxChild labelChild = (global::Gtk.Box.BoxChild)this.vbox2[this.label1];
			labelChild.Position = 0;
			labelChild.Expand = false;
			labelChild.Fill = false;
			// Container child vbox2.Gtk.Box+BoxChild
			this.GtkScrolledWindow1 = new global::Gtk.ScrolledWindow();
			// A fixed 350-pixel request, together with Expand off below, keeps the players column
			// at that width while the tree takes the rest.
			this.GtkScrolledWindow1.WidthRequest = 350;
			this.GtkScrolledWindow1.Name = "GtkScrolledWindow1";
			this.GtkScrolledWindow1.ShadowType = global::Gtk.ShadowType.In;
			// Container child GtkScrolledWindow1.Gtk.Container+ContainerChild
			this.textviewLinkedPlayers = new global::Gtk.TextView();
			this.textviewLinkedPlayers.CanFocus = true;
			this.textviewLinkedPlayers.Name = "textviewLinkedPlayers";
			// Read-only, but CanFocus stays true, so the text can still be selected and copied.
			this.textviewLinkedPlayers.Editable = false;
			this.GtkScrolledWindow1.Add(this.textviewLinkedPlayers);
			this.vbox2.Add(this.GtkScrolledWindow1);
			global::Gtk.Box.BoxChild playersScrollChild = (global::Gtk.Box.BoxChild)this.vbox2[this.GtkScrolledWindow1];
			playersScrollChild.Position = 1;
			this.hbox1.Add(this.vbox2);
			global::Gtk.Box.BoxChild vbox2Child = (global::Gtk.Box.BoxChild)this.hbox1[this.vbox2];
			vbox2Child.Position = 1;
			vbox2Child.Expand = false;
			vbox2Child.Fill = false;
			this.PlaylistVbox.Add(this.hbox1);
			global::Gtk.Box.BoxChild hbox1Child = (global::Gtk.Box.BoxChild)this.PlaylistVbox[this.hbox1];
			hbox1Child.Position = 1;
			// Container child PlaylistVbox.Gtk.Box+BoxChild
			this.statusbar3 = new global::Gtk.Statusbar();
			this.statusbar3.Name = "statusbar3";
			this.statusbar3.Spacing = 6;
			// Container child statusbar3.Gtk.Box+BoxChild
			this.statusLabel = new global::Gtk.Label();
			this.statusLabel.Name = "statusLabel";
			this.statusLabel.LabelProp = global::Mono.Unix.Catalog.GetString("----");
			this.statusbar3.Add(this.statusLabel);
			global::Gtk.Box.BoxChild statusLabelChild = (global::Gtk.Box.BoxChild)this.statusbar3[this.statusLabel];
			statusLabelChild.Position = 1;
			statusLabelChild.Expand = false;
			statusLabelChild.Fill = false;
			// Container child statusbar3.Gtk.Box+BoxChild
			this.statusProgress = new global::Gtk.ProgressBar();
			this.statusProgress.Name = "statusProgress";
			this.statusbar3.Add(this.statusProgress);
			global::Gtk.Box.BoxChild statusProgressChild = (global::Gtk.Box.BoxChild)this.statusbar3[this.statusProgress];
			statusProgressChild.Position = 2;
			this.PlaylistVbox.Add(this.statusbar3);
			global::Gtk.Box.BoxChild statusbarChild = (global::Gtk.Box.BoxChild)this.PlaylistVbox[this.statusbar3];
			statusbarChild.Position = 2;
			statusbarChild.Expand = false;
			statusbarChild.Fill = false;
			this.Add(this.PlaylistVbox);
			if ((this.Child != null))
			{
				// The children are shown while the widget itself is hidden; the container that
				// holds this widget has to show it.
				this.Child.ShowAll();
			}
			// Hands the UIManager to the Stetic BinContainer attached at the start of Build.
			binContainer.SetUiManager(UIManager);
			this.Hide();
			// These handlers live in the other part of the class; each toolbar button runs the
			// same method as its context-menu item.
			this.addAction.Activated += new global::System.EventHandler(this.OnAddActionActivated);
			this.removeAction.Activated += new global::System.EventHandler(this.OnRemoveActionActivated);
			this.openAction.Activated += new global::System.EventHandler(this.OnOpenActionActivated);
			this.findAction.Activated += new global::System.EventHandler(this.OnFindActionActivated);
			this.preferencesAction.Activated += new global::System.EventHandler(this.OnPreferencesActionActivated);
			this.downloadAction.Activated += new global::System.EventHandler(this.OnDownloadActionActivated);
			// Without these three handlers the drag setup made by EnableDnD would move no data:
			// Get sends the row path, Received fills the target row, and Delete removes the source
			// row.
			this.PlaylistTree.DragDataDelete += new global::Gtk.DragDataDeleteHandler(this.OnPlaylistTreeDragDataDelete);
			this.PlaylistTree.DragDataGet += new global::Gtk.DragDataGetHandler(this.OnPlaylistTreeDragDataGet);
			this.PlaylistTree.DragDataReceived += new global::Gtk.DragDataReceivedHandler(this.OnPlaylistTreeDragDataReceived);
			this.PlaylistTree.KeyPressEvent += new global::Gtk.KeyPressEventHandler(this.OnPlaylistTreeKeyPressEvent);
			// Cursor moves load designs on demand and refresh the linked players box.
			this.PlaylistTree.CursorChanged += new global::System.EventHandler(this.OnPlaylistTreeCursorChanged);
			this.PlaylistTree.RowActivated += new global::Gtk.RowActivatedHandler(this.OnPlaylistTreeRowActivated);
		}
	}
}
