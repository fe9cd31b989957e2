/*
 * Shows error text in a read-only, word-wrapping TextView on a light grey background. Build
 * creates the view, and the constructor then tints it and registers one text tag. Every message is
 * inserted with that tag, so ForegroundColor, which sets the tag's colour, colours all of it.
 * Setting Text replaces any previous message.
 */
using System;
using Gdk;
using Gtk;

namespace TorroRen.CMS
{
	[System.ComponentModel.ToolboxItem(true)]
	public class ErrorViewWidget : Gtk.Bin
	{
		/// <summary>
		/// Light grey with each channel at 240, used as the TextView's base background in the
		/// normal state.
		/// </summary>
		private readonly Gdk.Color _colorError = new Gdk.Color(240, 240, 240);
		private readonly TextTag _errorTag;
		private Gtk.VBox vbox;
		private Gtk.TextView Textview;

		public string ForegroundColor
		{
			set { _errorTag.Foreground = value; }
		}

		public string Text
		{
			set { SetErrorText(value); }
		}

		public ErrorViewWidget()
		{
			this.Build();

			Textview.ModifyBase(StateType.Normal, _colorError);

			_errorTag = new TextTag("Error");
			Textview.Buffer.TagTable.Add(_errorTag);
		}

		private void SetErrorText(string text)
		{
			// Clearing first makes each message replace the last instead of appending to it.
			Textview.Buffer.Clear();
			TextIter textIter = Textview.Buffer.EndIter;
			Textview.Buffer.InsertWithTags(ref textIter, text, _errorTag);
		}

		protected virtual void Build()
		{
			Stetic.Gui.Initialize(this);
			Stetic.BinContainer.Attach(this);
			this.Name = "TorroRen.CMS.ErrorViewWidget";
			this.vbox = new Gtk.VBox();
			this.vbox.Name = "vbox";
			this.vbox.Spacing = 6;
			this.Textview = new Gtk.TextView();
			this.Textview.CanFocus = true;
			this.Textview.Name = "Textview";
			this.Textview.Editable = false;
			this.Textview.CursorVisible = false;
			this.Textview.WrapMode = Gtk.WrapMode.Word;
			this.vbox.Add(this.Textview);
			Gtk.Box.BoxChild textviewChild = (Gtk.Box.BoxChild)this.vbox[this.Textview];
			textviewChild.Position = 0;
			this.Add(this.vbox);
			if (this.Child != null)
			{
				this.Child.ShowAll();
			}
			this.Hide();
		}
	}
}
