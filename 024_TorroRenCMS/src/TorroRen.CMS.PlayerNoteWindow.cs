namespace TorroRen.CMS
{
	public partial class PlayerNoteWindow
	{
		/// <summary>
		/// Text view over the error view, OK at the bottom right.
		/// </summary>
		protected virtual void Build()
		{
			// Build expects an OnButtonOKClicked handler in the other part of this partial class,
			// since it is wired at the end.
			global::Stetic.Gui.Initialize(this);
			this.Name = "TorroRen.CMS.PlayerNoteWindow";
			this.Title = global::Mono.Unix.Catalog.GetString("Примечание");
			this.WindowPosition = global::Gtk.WindowPosition.CenterOnParent;
			this.Modal = true;

			this.Alignment = new global::Gtk.Alignment(0.5F, 0.5F, 1F, 1F);
			this.Alignment.Name = "Alignment";
			this.Alignment.LeftPadding = 6;
			this.Alignment.TopPadding = 6;
			this.Alignment.RightPadding = 6;
			this.Alignment.BottomPadding = 6;

			this.VBox = new global::Gtk.VBox();
			this.VBox.Name = "VBox";
			this.VBox.Spacing = 6;

			this.GtkScrolledWindow = new global::Gtk.ScrolledWindow();
			this.GtkScrolledWindow.Name = "GtkScrolledWindow";
			this.GtkScrolledWindow.ShadowType = global::Gtk.ShadowType.In;
			this.TextView = new global::Gtk.TextView();
			this.TextView.CanFocus = true;
			this.TextView.Name = "TextView";
			this.TextView.WrapMode = global::Gtk.WrapMode.WordChar;
			this.GtkScrolledWindow.Add(this.TextView);
			this.VBox.Add(this.GtkScrolledWindow);
			global::Gtk.Box.BoxChild w2 = (global::Gtk.Box.BoxChild)this.VBox[this.GtkScrolledWindow];
			w2.Position = 0;

			this.ErrorView = new global::TorroRen.CMS.ErrorViewWidget();
			// The error view receives mouse button presses only because this mask is set.
			this.ErrorView.Events = global::Gdk.EventMask.ButtonPressMask;
			this.ErrorView.Name = "ErrorView";
			this.VBox.Add(this.ErrorView);
			global::Gtk.Box.BoxChild w3 = (global::Gtk.Box.BoxChild)this.VBox[this.ErrorView];
			w3.Position = 1;
			// Neither the error view nor the button row expands, so the text view takes all the
			// spare height.
			w3.Expand = false;
			w3.Fill = false;

			this.HBox = new global::Gtk.HBox();
			this.HBox.Name = "HBox";
			this.HBox.Spacing = 6;
			this.HButtonBox = new global::Gtk.HButtonBox();
			this.HButtonBox.Name = "HButtonBox";
			this.HButtonBox.LayoutStyle = global::Gtk.ButtonBoxStyle.End;
			this.ButtonOK = new global::Gtk.Button();
			this.ButtonOK.CanFocus = true;
			this.ButtonOK.Name = "ButtonOK";
			this.ButtonOK.UseStock = true;
			this.ButtonOK.UseUnderline = true;
			this.ButtonOK.Label = "gtk-ok";
			this.HButtonBox.Add(this.ButtonOK);
			this.HBox.Add(this.HButtonBox);
			this.VBox.Add(this.HBox);
			global::Gtk.Box.BoxChild w6 = (global::Gtk.Box.BoxChild)this.VBox[this.HBox];
			w6.Position = 2;
			w6.Expand = false;
			w6.Fill = false;

			this.Alignment.Add(this.VBox);
			this.Add(this.Alignment);
			if ((this.Child != null))
			{
				// ShowAll also makes the error view visible.
				this.Child.ShowAll();
			}
			this.DefaultWidth = 400;
			this.DefaultHeight = 250;
			// This has to come after ShowAll, or the error view would show on an empty note.
			this.ErrorView.Hide();
			this.ButtonOK.Clicked += new global::System.EventHandler(this.OnButtonOKClicked);
		}
	}
}
