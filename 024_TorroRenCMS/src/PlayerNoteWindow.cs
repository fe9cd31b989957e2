// ReSharper disable once CheckNamespace
namespace TorroRen.CMS {
    using System;
    using Gtk;

    public partial class PlayerNoteWindow : Gtk.Window {

        /// <summary>
        /// Upper bound on note length in characters. The OK button is enabled only for 1 to 1024
        /// characters.
        /// </summary>
        private const int NoteLength = 1024;
        private Gtk.Alignment Alignment;
        private Gtk.VBox VBox;
        private Gtk.ScrolledWindow GtkScrolledWindow;
        private Gtk.TextView TextView;
        private ErrorViewWidget ErrorView;
        private Gtk.HBox HBox;
        private Gtk.HButtonBox HButtonBox;
        private Gtk.Button ButtonOK;
        
        public event EventHandler Closed;

        /// <summary>
        /// Read by Closed subscribers. It is still available to them because the window raises
        /// Closed before destroying itself.
        /// </summary>
        public string Text => this.TextView.Buffer.Text;

        public PlayerNoteWindow(string title) : this(title, String.Empty) {
        }

        public PlayerNoteWindow(string title, string text) : base(Gtk.WindowType.Toplevel) {
            this.Build();
            this.Title = title;
            this.ErrorView.ForegroundColor = "red";
            this.TextView.Buffer.Text               = text;
            this.TextView.Buffer.Changed            += this.OnTextViewChanged;
            // Until the first edit, OK depends only on whether the initial text is non-empty; the
            // length check first runs on a buffer change.
            this.ButtonOK.Sensitive     = (text.Length > 0);
        }

        private void OnTextViewChanged(object sender, EventArgs e) {
            int count = this.TextView.Buffer.Text.Length;
            // Over the limit, OK is disabled and the red error line explains why; the early return
            // keeps that line shown.
            if (count > NoteLength) {
                this.ButtonOK.Sensitive = false;
                this.ErrorView.Visible = true;
                this.ErrorView.Text    = $"Длина примечания не может превышать {NoteLength} символов";
                return;
            }

            this.ErrorView.Visible = false;
            this.ErrorView.Text    = string.Empty;
            this.ButtonOK.Sensitive = count > 0;
        }

        /// <summary>
        /// Hide, then notify, then destroy: subscribers of Closed can still read Text before the
        /// widgets go away.
        /// </summary>
        protected void OnButtonOKClicked(object sender, System.EventArgs e) {
            this.Hide();
            this.Closed?.Invoke(this, e);
            this.Destroy();
        }
    }
}
