/*
 * Lays out the modal reel-choice dialog in its content box and action area, then connects the one
 * handler it needs once the window is shown.
 */
namespace TorroRen.CMS
{
	public partial class BundleSelectWindow
	{
		/// <summary>
		/// Select-all box over the list of reels; Cancel and OK only answer Run, the caller reads Selected
		/// and hides the dialog.
		/// </summary>
		protected virtual void Build()
		{
			global::Stetic.Gui.Initialize(this);
			this.Name = "TorroRen.CMS.BundleSelectWindow";
			this.Title = global::Mono.Unix.Catalog.GetString("Выбор роликов");
			this.WindowPosition = global::Gtk.WindowPosition.CenterOnParent;
			this.Modal = true;

			global::Gtk.VBox w1 = this.VBox;
			w1.Name = "dialog1_VBox";
			w1.BorderWidth = 2;

			this.AllReelsCheck = new global::Gtk.CheckButton();
			this.AllReelsCheck.CanFocus = true;
			this.AllReelsCheck.Name = "AllReelsCheck";
			this.AllReelsCheck.Label = global::Mono.Unix.Catalog.GetString("Все ролики");
			// The box starts checked. Because Toggled is connected only at the end of Build, this
			// initial value does not run OnAllReelsCheckToggled.
			this.AllReelsCheck.Active = true;
			this.AllReelsCheck.DrawIndicator = true;
			this.AllReelsCheck.UseUnderline = true;
			w1.Add(this.AllReelsCheck);
			global::Gtk.Box.BoxChild w2 = (global::Gtk.Box.BoxChild)w1[this.AllReelsCheck];
			w2.Position = 0;
			// Expand and Fill off keep the check box at its natural height, while the scrolled
			// list, packed with the defaults, takes the remaining space.
			w2.Expand = false;
			w2.Fill = false;

			this.GtkScrolledWindow = new global::Gtk.ScrolledWindow();
			this.GtkScrolledWindow.Name = "GtkScrolledWindow";
			this.GtkScrolledWindow.ShadowType = global::Gtk.ShadowType.In;
			this.ReelsTreeview = new global::Gtk.TreeView();
			this.ReelsTreeview.CanFocus = true;
			this.ReelsTreeview.Name = "ReelsTreeview";
			// No column headers are shown; the list shows its rows only.
			this.ReelsTreeview.HeadersVisible = false;
			this.GtkScrolledWindow.Add(this.ReelsTreeview);
			w1.Add(this.GtkScrolledWindow);
			global::Gtk.Box.BoxChild w4 = (global::Gtk.Box.BoxChild)w1[this.GtkScrolledWindow];
			w4.Position = 1;

			global::Gtk.HButtonBox w5 = this.ActionArea;
			w5.Name = "dialog1_ActionArea";
			w5.Spacing = 10;
			w5.BorderWidth = 5;
			w5.LayoutStyle = global::Gtk.ButtonBoxStyle.End;
			this.buttonCancel = new global::Gtk.Button();
			this.buttonCancel.CanDefault = true;
			this.buttonCancel.CanFocus = true;
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.UseStock = true;
			this.buttonCancel.UseUnderline = true;
			this.buttonCancel.Label = "gtk-cancel";
			// -6 and -5 are the Gtk response codes for Cancel and OK; AddActionWidget makes a
			// click end Run with that code.
			this.AddActionWidget(this.buttonCancel, -6);
			this.buttonOk = new global::Gtk.Button();
			this.buttonOk.CanDefault = true;
			this.buttonOk.CanFocus = true;
			this.buttonOk.Name = "buttonOk";
			this.buttonOk.UseStock = true;
			this.buttonOk.UseUnderline = true;
			this.buttonOk.Label = "gtk-ok";
			this.AddActionWidget(this.buttonOk, -5);
			// ShowAll on the content makes every packed widget visible before the window itself is
			// shown.
			if ((this.Child != null))
			{
				this.Child.ShowAll();
			}
			this.DefaultWidth = 350;
			this.DefaultHeight = 400;
			this.Show();
			this.AllReelsCheck.Toggled += new global::System.EventHandler(this.OnAllReelsCheckToggled);
		}
	}
}
