/*
 * Shows a borderless, modal, centred splash window with an animated loading image, a message and
 * an optional cancel button. The constructor builds the widgets, loads Loading.gif next to the
 * application and queues the button's visibility onto the GTK main loop. Setting Message logs the
 * start of a wait and replaces the label text. Destroy logs the end with whatever text the label
 * holds then. A cancel click raises CancelClicked.
 */
using System;
using System.Text;
using Gtk;
using TorroRen;
using System.IO;
using Gdk;
using NLog;

namespace TorroRen.CMS
{
	public class WaitWindow : Gtk.Window
	{
		private Gtk.HBox hbox1;
		private Gtk.Image image1;
		private Gtk.Label MessageLabel;
		private Gtk.Button cancelButton;

	    readonly Logger _logger = LogManager.GetCurrentClassLogger();
		public WaitWindow(bool showCancelButton = false) :
				base(Gtk.WindowType.Toplevel)
		{
			this.Build();

		    // Combining with the application base directory keeps the image lookup independent of
		    // the current working directory.
		    this.image1.PixbufAnimation = new PixbufAnimation(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "./Loading.gif"));
            // Build has already hidden the button and shown the window, so the button only appears
            // once the main loop runs this queued delegate.
            Gtk.Application.Invoke(delegate
            {
                cancelButton.Visible = showCancelButton;
            });
		}

        public string Message
        {
            set
            {
                // Message has no getter; Destroy reads the text back from the label instead.
                _logger.Debug("start waiting {0}", value);
                MessageLabel.Text = value;
            }
        }

        public override void Destroy()
        {
            _logger.Debug("end waiting {0}", MessageLabel.Text);
            base.Destroy();
        }

        private void OnCancelButtonClicked (object sender, EventArgs e)
        {
            // With no subscribers the click does nothing; handlers get null event arguments.
            if(CancelClicked != null)
                CancelClicked(this, null);
        }

        public event System.EventHandler CancelClicked;

		/// <summary>
		/// Creates the box with image, label and a cancel button packed at the end, then shows the
		/// window before returning to the constructor.
		/// </summary>
		protected virtual void Build()
		{
			Stetic.Gui.Initialize(this);
			this.Name = "TorroRen.CMS.WaitWindow";
			this.Title = Mono.Unix.Catalog.GetString("Ожидание");
			this.TypeHint = Gdk.WindowTypeHint.Splashscreen;
			this.WindowPosition = Gtk.WindowPosition.Center;
			this.Modal = true;
			this.BorderWidth = 1;
			this.Resizable = false;
			this.AllowGrow = false;
			this.Decorated = false;

			this.hbox1 = new Gtk.HBox();
			this.hbox1.Name = "hbox1";
			this.hbox1.Spacing = 6;
			this.hbox1.BorderWidth = 10;

			this.image1 = new Gtk.Image();
			this.image1.Name = "image1";
			this.hbox1.Add(this.image1);
			var imageChild = (Gtk.Box.BoxChild)this.hbox1[this.image1];
			imageChild.Position = 0;
			imageChild.Expand = false;
			imageChild.Fill = false;

			this.MessageLabel = new Gtk.Label();
			this.MessageLabel.Name = "MessageLabel";
			this.MessageLabel.LabelProp = Mono.Unix.Catalog.GetString("Ожидайте, идёт загрузка данных");
			this.hbox1.Add(this.MessageLabel);
			var labelChild = (Gtk.Box.BoxChild)this.hbox1[this.MessageLabel];
			labelChild.Position = 1;
			labelChild.Expand = false;
			labelChild.Fill = false;

			this.cancelButton = new Gtk.Button();
			this.cancelButton.CanFocus = true;
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.UseUnderline = true;
			this.cancelButton.Label = Mono.Unix.Catalog.GetString("Отмена");
			this.hbox1.Add(this.cancelButton);
			var buttonChild = (Gtk.Box.BoxChild)this.hbox1[this.cancelButton];
			buttonChild.PackType = Gtk.PackType.End;
			buttonChild.Position = 2;
			buttonChild.Expand = false;
			buttonChild.Fill = false;

			this.Add(this.hbox1);
			if (this.Child != null)
			{
				this.Child.ShowAll();
			}
			this.DefaultWidth = 371;
			this.DefaultHeight = 70;
			// Child.ShowAll above made the button visible too, so it is hidden again here.
			this.cancelButton.Hide();
			this.Show();
			this.cancelButton.Clicked += new System.EventHandler(this.OnCancelButtonClicked);
		}
	}
}
