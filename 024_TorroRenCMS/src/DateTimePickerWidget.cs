/*
 * Hosts an Xwt date-and-time picker in a Gtk container. Build creates an empty horizontal box, and
 * the constructor then converts the picker to its native Gtk widget through the Gtk backend engine
 * and packs it there. DateTime reads and writes the picker directly, and Return pressed in the
 * picker raises Activated.
 */
using System;
using Gtk;
using Xwt;
using Frame = Gtk.Frame;
using Widget = Xwt.Widget;

namespace TorroRen.CMS
{
	[System.ComponentModel.ToolboxItem(true)]
	public class DateTimePickerWidget : Gtk.Bin
	{
		private readonly global::Xwt.DatePicker _datePicker;
		private global::Gtk.HBox hbox1;
		public event EventHandler Activated;

		public DateTime DateTime
		{
			get { return _datePicker.DateTime; }
			set { _datePicker.DateTime = value; }
		}

		public DateTimePickerWidget()
		{
			// Runs before the picker is created because it assigns hbox1, which receives the
			// native widget below.
			Build();

			_datePicker = new global::Xwt.DatePicker(DatePickerStyle.DateTime);
			_datePicker.KeyPressed += DatePickerOnKeyPressed;

			var nativeWidget = (global::Gtk.Widget) (new Xwt.GtkBackend.GtkEngine())
				.GetNativeWidget(_datePicker);

			hbox1.Add(nativeWidget);
		}

		private void DatePickerOnKeyPressed(object sender, KeyEventArgs keyEventArgs)
		{
			switch (keyEventArgs.Key)
			{
				case Xwt.Key.Return:
					if (Activated != null) Activated(this, new EventArgs());
					break;
			}
		}

		protected virtual void Build()
		{
			Stetic.Gui.Initialize(this);
			Stetic.BinContainer.Attach(this);
			this.Name = "TorroRen.CMS.DateTimePickerWidget";
			this.hbox1 = new global::Gtk.HBox();
			this.hbox1.Name = "hbox1";
			this.hbox1.Spacing = 6;
			this.Add(this.hbox1);
			if (this.Child != null)
			{
				this.Child.ShowAll();
			}
			this.Hide();
		}
	}
}
