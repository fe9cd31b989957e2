// Stand-in for QSWidgetLib.DatePicker (the QS widget library, served by no registry), used by
// 001_BatchReportGenerator, 021_MediaBaseCommander, 024 TrackChooser and ReportSettingsDialog, and by SelectPeriod.
// A date entry (dd.MM.yyyy) with a calendar button; DateTime.MinValue (01.01.0001) means "no date" and shows empty.
using System;
using System.Globalization;
using Gtk;

namespace QSWidgetLib
{
	public class DatePicker : Bin
	{
		private const string DateFormat = "dd.MM.yyyy";
		private readonly Entry _entry;
		private readonly Button _button;
		private DateTime _date;
		private bool _updating;

		public event EventHandler DateChanged;

		public DatePicker ()
		{
			var hbox = new HBox (false, 2);
			_entry = new Entry ();
			_entry.WidthChars = 10;
			_entry.Changed += OnEntryChanged;
			_button = new Button (new Image (Stock.Index, IconSize.Menu));
			_button.TooltipText = "Выбрать дату";
			_button.Clicked += OnButtonClicked;
			hbox.PackStart (_entry, true, true, 0);
			hbox.PackStart (_button, false, false, 0);
			Add (hbox);
			hbox.ShowAll ();
		}

		/// <summary>The picked day (time part dropped); DateTime.MinValue when the field is empty.</summary>
		public DateTime Date {
			get { return _date; }
			set {
				var date = value.Date;
				var changed = date != _date;
				_date = date;
				_updating = true;
				_entry.Text = date == DateTime.MinValue ? string.Empty : date.ToString (DateFormat);
				_updating = false;
				if (changed)
					OnDateChanged ();
			}
		}

		public bool IsEmpty {
			get { return _date == DateTime.MinValue; }
		}

		protected virtual void OnDateChanged ()
		{
			var handler = DateChanged;
			if (handler != null)
				handler (this, EventArgs.Empty);
		}

		private void OnEntryChanged (object sender, EventArgs e)
		{
			if (_updating)
				return;
			DateTime parsed;
			var text = _entry.Text.Trim ();
			if (text.Length == 0)
				parsed = DateTime.MinValue;
			else if (!DateTime.TryParseExact (text, new[] { DateFormat, "d.M.yyyy" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out parsed))
				return;
			if (parsed.Date == _date)
				return;
			_date = parsed.Date;
			OnDateChanged ();
		}

		private void OnButtonClicked (object sender, EventArgs e)
		{
			var dialog = new Dialog ("Выберите дату", Toplevel as Window, DialogFlags.Modal | DialogFlags.DestroyWithParent);
			var calendar = new Gtk.Calendar ();
			var shown = IsEmpty ? DateTime.Today : _date;
			calendar.Date = shown;
			calendar.DaySelectedDoubleClick += delegate { dialog.Respond (ResponseType.Ok); };
			dialog.VBox.PackStart (calendar, true, true, 0);
			dialog.AddButton (Stock.Clear, ResponseType.No);
			dialog.AddButton (Stock.Cancel, ResponseType.Cancel);
			dialog.AddButton (Stock.Ok, ResponseType.Ok);
			dialog.ShowAll ();
			var response = (ResponseType)dialog.Run ();
			if (response == ResponseType.Ok)
				Date = calendar.Date;
			else if (response == ResponseType.No)
				Date = DateTime.MinValue;
			dialog.Destroy ();
		}

		protected override void OnSizeRequested (ref Requisition requisition)
		{
			if (Child != null)
				requisition = Child.SizeRequest ();
		}

		protected override void OnSizeAllocated (Gdk.Rectangle allocation)
		{
			base.OnSizeAllocated (allocation);
			if (Child != null)
				Child.SizeAllocate (allocation);
		}
	}
}
