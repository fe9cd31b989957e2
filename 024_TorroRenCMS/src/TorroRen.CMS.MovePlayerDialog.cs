/*
 * Builds the player-move dialog from the inside out: a column holding a search row, a row of tree
 * buttons and a scrolling tree goes into a paned main zone, which fills the content box above
 * Cancel and OK. Handlers for the filter entry, the buttons and the tree cursor are connected only
 * after the window is shown.
 */
namespace TorroRen.CMS
{
	public partial class MovePlayerDialog
	{
		/// <summary>
		/// Filter row, expand/collapse buttons and the tree of groups; both buttons answer Run and close
		/// the dialog.
		/// </summary>
		protected virtual void Build()
		{
			global::Stetic.Gui.Initialize(this);
			this.Name = "TorroRen.CMS.MovePlayerDialog";
			this.WindowPosition = global::Gtk.WindowPosition.CenterOnParent;
			this.Modal = true;

			global::Gtk.VBox w1 = this.VBox;
			w1.Name = "dialog1_VBox";
			w1.BorderWidth = 2;

			this.MainZone = new global::Gtk.HPaned();
			this.MainZone.CanFocus = true;
			this.MainZone.Name = "MainZone";
			// Only vbox2 is added below, so it goes into the first pane and the second pane stays
			// empty.
			this.MainZone.Position = 1;

			this.vbox2 = new global::Gtk.VBox();
			this.vbox2.Name = "vbox2";
			this.vbox2.Spacing = 6;

			this.hbox1 = new global::Gtk.HBox();
			this.hbox1.Name = "hbox1";
			this.hbox1.Spacing = 6;
			this.image1 = new global::Gtk.Image();
			this.image1.Name = "image1";
			// The search icon is the stock find image at menu size, loaded through the Stetic icon
			// loader.
			this.image1.Pixbuf = global::Stetic.IconLoader.LoadIcon(this, "gtk-find", global::Gtk.IconSize.Menu);
			this.hbox1.Add(this.image1);
			global::Gtk.Box.BoxChild w2 = (global::Gtk.Box.BoxChild)this.hbox1[this.image1];
			w2.Position = 0;
			w2.Expand = false;
			w2.Fill = false;
			this.PlayerFilterEntry = new global::Gtk.Entry();
			this.PlayerFilterEntry.CanFocus = true;
			this.PlayerFilterEntry.Name = "PlayerFilterEntry";
			this.PlayerFilterEntry.IsEditable = true;
			this.hbox1.Add(this.PlayerFilterEntry);
			global::Gtk.Box.BoxChild w3 = (global::Gtk.Box.BoxChild)this.hbox1[this.PlayerFilterEntry];
			w3.Position = 1;
			this.PlayerFilterButton = new global::Gtk.Button();
			this.PlayerFilterButton.CanFocus = true;
			this.PlayerFilterButton.Name = "PlayerFilterButton";
			this.PlayerFilterButton.UseStock = true;
			this.PlayerFilterButton.UseUnderline = true;
			// With UseStock set, the label gtk-clear names a stock item, so the button shows that
			// item's text and icon.
			this.PlayerFilterButton.Label = "gtk-clear";
			this.hbox1.Add(this.PlayerFilterButton);
			global::Gtk.Box.BoxChild w4 = (global::Gtk.Box.BoxChild)this.hbox1[this.PlayerFilterButton];
			w4.Position = 2;
			// The icon and the clear button keep their natural width, while the filter entry,
			// packed with the default expand, takes the rest of the row.
			w4.Expand = false;
			w4.Fill = false;
			this.vbox2.Add(this.hbox1);
			global::Gtk.Box.BoxChild w5 = (global::Gtk.Box.BoxChild)this.vbox2[this.hbox1];
			w5.Position = 0;
			w5.Expand = false;
			w5.Fill = false;

			this.hbox2 = new global::Gtk.HBox();
			this.hbox2.Name = "hbox2";
			this.hbox2.Spacing = 6;
			this.ExpandAllButton = new global::Gtk.Button();
			this.ExpandAllButton.CanFocus = true;
			this.ExpandAllButton.Name = "ExpandAllButton";
			this.ExpandAllButton.UseUnderline = true;
			this.ExpandAllButton.Label = global::Mono.Unix.Catalog.GetString("Развернуть все");
			this.hbox2.Add(this.ExpandAllButton);
			global::Gtk.Box.BoxChild w6 = (global::Gtk.Box.BoxChild)this.hbox2[this.ExpandAllButton];
			w6.Position = 0;
			w6.Expand = false;
			w6.Fill = false;
			this.CollapseAllButton = new global::Gtk.Button();
			this.CollapseAllButton.CanFocus = true;
			this.CollapseAllButton.Name = "CollapseAllButton";
			this.CollapseAllButton.UseUnderline = true;
			this.CollapseAllButton.Label = global::Mono.Unix.Catalog.GetString("Свернуть все");
			this.hbox2.Add(this.CollapseAllButton);
			global::Gtk.Box.BoxChild w7 = (global::Gtk.Box.BoxChild)this.hbox2[this.CollapseAllButton];
			w7.Position = 1;
			w7.Expand = false;
			w7.Fill = false;
			this.vbox2.Add(this.hbox2);
			global::Gtk.Box.BoxChild w8 = (global::Gtk.Box.BoxChild)this.vbox2[this.hbox2];
			w8.Position = 1;
			// The two button rows keep their natural height; the scrolled tree below, packed with
			// the defaults, receives all the extra height of the column.
			w8.Expand = false;
			w8.Fill = false;

			this.GtkScrolledWindow = new global::Gtk.ScrolledWindow();
			this.GtkScrolledWindow.Name = "GtkScrolledWindow";
			this.GtkScrolledWindow.ShadowType = global::Gtk.ShadowType.In;
			this.PointsTreeView = new global::Gtk.TreeView();
			this.PointsTreeView.CanFocus = true;
			this.PointsTreeView.Name = "PointsTreeView";
			// No column headers are shown; the tree rows are all that appears.
			this.PointsTreeView.HeadersVisible = false;
			this.GtkScrolledWindow.Add(this.PointsTreeView);
			this.vbox2.Add(this.GtkScrolledWindow);
			global::Gtk.Box.BoxChild w10 = (global::Gtk.Box.BoxChild)this.vbox2[this.GtkScrolledWindow];
			w10.Position = 2;
			this.MainZone.Add(this.vbox2);
			// The main zone is the only child Build puts into the content box, at position 0 with
			// the default packing, so it grows with the window.
			w1.Add(this.MainZone);
			global::Gtk.Box.BoxChild w12 = (global::Gtk.Box.BoxChild)w1[this.MainZone];
			w12.Position = 0;

			global::Gtk.HButtonBox w13 = this.ActionArea;
			w13.Name = "dialog1_ActionArea";
			w13.Spacing = 10;
			w13.BorderWidth = 5;
			w13.LayoutStyle = global::Gtk.ButtonBoxStyle.End;
			this.buttonCancel = new global::Gtk.Button();
			this.buttonCancel.CanDefault = true;
			this.buttonCancel.CanFocus = true;
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.UseStock = true;
			this.buttonCancel.UseUnderline = true;
			this.buttonCancel.Label = "gtk-cancel";
			// -6 and -5 are the Gtk response codes for Cancel and OK; a click makes Run return
			// that code.
			this.AddActionWidget(this.buttonCancel, -6);
			this.buttonOk = new global::Gtk.Button();
			this.buttonOk.CanDefault = true;
			this.buttonOk.CanFocus = true;
			this.buttonOk.Name = "buttonOk";
			this.buttonOk.UseStock = true;
			this.buttonOk.UseUnderline = true;
			this.buttonOk.Label = "gtk-ok";
			this.AddActionWidget(this.buttonOk, -5);
			if ((this.Child != null))
			{
				this.Child.ShowAll();
			}
			this.DefaultWidth = 400;
			this.DefaultHeight = 500;
			this.Show();
			// Handlers are connected after Show, so nothing set while building fires them. From
			// here on, typing in the entry or moving the tree cursor reaches the dialog's code.
			this.PlayerFilterEntry.Changed += new global::System.EventHandler(this.OnPlayerFilterEntryChanged);
			this.PlayerFilterButton.Clicked += new global::System.EventHandler(this.OnPlayerFilterButtonClicked);
			this.ExpandAllButton.Clicked += new global::System.EventHandler(this.OnExpandAllButtonClicked);
			this.CollapseAllButton.Clicked += new global::System.EventHandler(this.OnCollapseAllButtonClicked);
			this.PointsTreeView.CursorChanged += new global::System.EventHandler(this.OnPointsTreeViewCursorChanged);
			// Both buttons share one Clicked handler, which runs in addition to the response that
			// AddActionWidget already emits for the click.
			this.buttonCancel.Clicked += new global::System.EventHandler(this.OnButtonClicked);
			this.buttonOk.Clicked += new global::System.EventHandler(this.OnButtonClicked);
		}
	}
}
