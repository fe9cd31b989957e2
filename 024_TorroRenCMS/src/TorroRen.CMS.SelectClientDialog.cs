namespace TorroRen.CMS
{
	public partial class SelectClientDialog
	{
		/// <summary>
		/// Filter row over the client list. OK is not a response button: its handler closes the dialog only
		/// when a client is selected.
		/// </summary>
		protected virtual void Build()
		{
			global::Stetic.Gui.Initialize(this);
			this.Name = "TorroRen.CMS.SelectClientDialog";
			this.Title = global::Mono.Unix.Catalog.GetString("Выбор клиента");
			this.WindowPosition = global::Gtk.WindowPosition.CenterOnParent;
			this.Modal = true;

			// The dialog's own content box is reused, not replaced.
			global::Gtk.VBox w1 = this.VBox;
			w1.Name = "dialog1_VBox";
			w1.BorderWidth = 2;

			this.hbox1 = new global::Gtk.HBox();
			this.hbox1.Name = "hbox1";
			this.hbox1.Spacing = 6;
			this.image1 = new global::Gtk.Image();
			this.image1.Name = "image1";
			this.image1.Pixbuf = global::Stetic.IconLoader.LoadIcon(this, "gtk-find", global::Gtk.IconSize.Menu);
			this.hbox1.Add(this.image1);
			global::Gtk.Box.BoxChild w2 = (global::Gtk.Box.BoxChild)this.hbox1[this.image1];
			w2.Position = 0;
			w2.Expand = false;
			w2.Fill = false;
			this.ClientFilterEntry = new global::Gtk.Entry();
			this.ClientFilterEntry.CanFocus = true;
			this.ClientFilterEntry.Name = "ClientFilterEntry";
			this.ClientFilterEntry.IsEditable = true;
			this.hbox1.Add(this.ClientFilterEntry);
			global::Gtk.Box.BoxChild w3 = (global::Gtk.Box.BoxChild)this.hbox1[this.ClientFilterEntry];
			// The filter entry keeps the default Expand, so it takes the row's spare width while
			// the icon and the clear button stay at their natural size.
			w3.Position = 1;
			this.ClientFilterButton = new global::Gtk.Button();
			this.ClientFilterButton.CanFocus = true;
			this.ClientFilterButton.Name = "ClientFilterButton";
			this.ClientFilterButton.UseStock = true;
			this.ClientFilterButton.UseUnderline = true;
			this.ClientFilterButton.Label = "gtk-clear";
			this.hbox1.Add(this.ClientFilterButton);
			global::Gtk.Box.BoxChild w4 = (global::Gtk.Box.BoxChild)this.hbox1[this.ClientFilterButton];
			w4.Position = 2;
			w4.Expand = false;
			w4.Fill = false;
			w1.Add(this.hbox1);
			global::Gtk.Box.BoxChild w5 = (global::Gtk.Box.BoxChild)w1[this.hbox1];
			w5.Position = 0;
			w5.Expand = false;
			w5.Fill = false;

			this.GtkScrolledWindow = new global::Gtk.ScrolledWindow();
			this.GtkScrolledWindow.Name = "GtkScrolledWindow";
			this.GtkScrolledWindow.ShadowType = global::Gtk.ShadowType.In;
			this.SelectClientTreeView = new global::Gtk.TreeView();
			this.SelectClientTreeView.CanFocus = true;
			this.SelectClientTreeView.Name = "SelectClientTreeView";
			this.GtkScrolledWindow.Add(this.SelectClientTreeView);
			w1.Add(this.GtkScrolledWindow);
			global::Gtk.Box.BoxChild w7 = (global::Gtk.Box.BoxChild)w1[this.GtkScrolledWindow];
			// The client list is the only child of the content box that expands, so the filter row
			// keeps its height when the dialog is resized.
			w7.Position = 1;

			global::Gtk.HButtonBox w8 = this.ActionArea;
			w8.Name = "dialog1_ActionArea";
			w8.Spacing = 10;
			w8.BorderWidth = 5;
			w8.LayoutStyle = global::Gtk.ButtonBoxStyle.End;
			this.buttonOk = new global::Gtk.Button();
			this.buttonOk.CanDefault = true;
			this.buttonOk.CanFocus = true;
			this.buttonOk.Name = "buttonOk";
			this.buttonOk.UseStock = true;
			this.buttonOk.UseUnderline = true;
			this.buttonOk.Label = "gtk-ok";
			// The button is added with Add rather than as an action widget, so clicking it emits
			// no dialog response and Run does not return on its own.
			w8.Add(this.buttonOk);
			if ((this.Child != null))
			{
				// ShowAll reaches only the child widgets; the dialog itself is shown below.
				this.Child.ShowAll();
			}
			this.DefaultWidth = 400;
			this.DefaultHeight = 450;
			// The dialog shows itself as soon as it is built, so callers need not call Show. The
			// handlers are connected after this point.
			this.Show();
			this.ClientFilterEntry.Changed += new global::System.EventHandler(this.OnClientFilterEntryChanged);
			this.ClientFilterButton.Clicked += new global::System.EventHandler(this.OnClientFilterButtonClicked);
			this.buttonOk.Clicked += new global::System.EventHandler(this.OnButtonOkClicked);
		}
	}
}
