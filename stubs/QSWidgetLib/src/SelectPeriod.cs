// Stand-in for QSWidgetLib.SelectPeriod (the QS widget library, served by no registry), used by 031_PlayerLog
// (PlayerLogView) and 024 ReportSettingsDialog: two date pickers ("с" / "по") and quick period buttons.
using System;
using Gtk;

namespace QSWidgetLib
{
	public class SelectPeriod : Bin
	{
		public enum Period
		{
			None,
			Today,
			Week,
			Month,
			ThreeMonth,
			SixMonth,
			Year,
			AllTime,
			CurWeek,
			CurMonth,
			CurQuarter,
			CurYear
		}

		private readonly DatePicker _begin = new DatePicker ();
		private readonly DatePicker _end = new DatePicker ();
		private readonly RadioButton[] _radios;
		private readonly RadioButton _noneRadio;
		private Period _active = Period.None;
		private bool _updating;

		/// <summary>Raised whenever DateBegin or DateEnd changes.</summary>
		public event EventHandler DatesChanged;

		/// <summary>When true, picking a begin after the end (or an end before the begin) moves the other date too.</summary>
		public bool AutoDateSeparation { get; set; }

		public SelectPeriod ()
		{
			var vbox = new VBox (false, 2);
			var dates = new HBox (false, 4);
			dates.PackStart (new Label ("с"), false, false, 0);
			dates.PackStart (_begin, false, false, 0);
			dates.PackStart (new Label ("по"), false, false, 0);
			dates.PackStart (_end, false, false, 0);
			vbox.PackStart (dates, false, false, 0);

			var captions = new[] { "", "Сегодня", "Неделя", "Месяц", "3 месяца", "Полгода", "Год", "Всё время",
				"Текущая неделя", "Текущий месяц", "Текущий квартал", "Текущий год" };
			_radios = new RadioButton[captions.Length];
			var buttons = new Table (2, 6, false);
			_noneRadio = new RadioButton (captions [0]);
			_radios [0] = _noneRadio;
			for (int i = 1; i < captions.Length; i++) {
				var radio = new RadioButton (_noneRadio, captions [i]);
				radio.DrawIndicator = false;
				var period = (Period)i;
				radio.Toggled += delegate {
					if (radio.Active && !_updating)
						ActiveRadio = period;
				};
				_radios [i] = radio;
				buttons.Attach (radio, (uint)((i - 1) % 6), (uint)((i - 1) % 6 + 1), (uint)((i - 1) / 6), (uint)((i - 1) / 6 + 1));
			}
			vbox.PackStart (buttons, false, false, 0);
			Add (vbox);
			vbox.ShowAll ();
			_noneRadio.NoShowAll = true;
			_noneRadio.Hide ();

			_begin.DateChanged += OnBeginChanged;
			_end.DateChanged += OnEndChanged;
		}

		public DateTime DateBegin {
			get { return _begin.Date; }
			set { _begin.Date = value; }
		}

		public DateTime DateEnd {
			get { return _end.Date; }
			set { _end.Date = value; }
		}

		/// <summary>The quick period last chosen; setting it puts the matching dates into the pickers.</summary>
		public Period ActiveRadio {
			get { return _active; }
			set {
				_active = value;
				_updating = true;
				_radios [(int)value].Active = true;
				var today = DateTime.Today;
				switch (value) {
				case Period.Today:
					SetDates (today, today);
					break;
				case Period.Week:
					SetDates (today.AddDays (-7), today);
					break;
				case Period.Month:
					SetDates (today.AddMonths (-1), today);
					break;
				case Period.ThreeMonth:
					SetDates (today.AddMonths (-3), today);
					break;
				case Period.SixMonth:
					SetDates (today.AddMonths (-6), today);
					break;
				case Period.Year:
					SetDates (today.AddYears (-1), today);
					break;
				case Period.AllTime:
					SetDates (DateTime.MinValue, today);
					break;
				case Period.CurWeek:
					var monday = today.AddDays (-(((int)today.DayOfWeek + 6) % 7));
					SetDates (monday, monday.AddDays (6));
					break;
				case Period.CurMonth:
					var month = new DateTime (today.Year, today.Month, 1);
					SetDates (month, month.AddMonths (1).AddDays (-1));
					break;
				case Period.CurQuarter:
					var quarter = new DateTime (today.Year, (today.Month - 1) / 3 * 3 + 1, 1);
					SetDates (quarter, quarter.AddMonths (3).AddDays (-1));
					break;
				case Period.CurYear:
					SetDates (new DateTime (today.Year, 1, 1), new DateTime (today.Year, 12, 31));
					break;
				}
				_updating = false;
			}
		}

		public bool ShowToday { get { return IsShown (Period.Today); } set { ShowRadio (Period.Today, value); } }
		public bool ShowWeek { get { return IsShown (Period.Week); } set { ShowRadio (Period.Week, value); } }
		public bool ShowMonth { get { return IsShown (Period.Month); } set { ShowRadio (Period.Month, value); } }
		public bool Show3Month { get { return IsShown (Period.ThreeMonth); } set { ShowRadio (Period.ThreeMonth, value); } }
		public bool Show6Month { get { return IsShown (Period.SixMonth); } set { ShowRadio (Period.SixMonth, value); } }
		public bool ShowYear { get { return IsShown (Period.Year); } set { ShowRadio (Period.Year, value); } }
		public bool ShowAllTime { get { return IsShown (Period.AllTime); } set { ShowRadio (Period.AllTime, value); } }
		public bool ShowCurWeek { get { return IsShown (Period.CurWeek); } set { ShowRadio (Period.CurWeek, value); } }
		public bool ShowCurMonth { get { return IsShown (Period.CurMonth); } set { ShowRadio (Period.CurMonth, value); } }
		public bool ShowCurQuarter { get { return IsShown (Period.CurQuarter); } set { ShowRadio (Period.CurQuarter, value); } }
		public bool ShowCurYear { get { return IsShown (Period.CurYear); } set { ShowRadio (Period.CurYear, value); } }

		private bool IsShown (Period period)
		{
			return _radios [(int)period].Visible;
		}

		private void ShowRadio (Period period, bool show)
		{
			// NoShowAll keeps a hidden button hidden when the parent window calls ShowAll.
			_radios [(int)period].NoShowAll = !show;
			_radios [(int)period].Visible = show;
		}

		private void SetDates (DateTime begin, DateTime end)
		{
			// The end first, so that separation never sees a begin after the old end.
			_end.Date = end;
			_begin.Date = begin;
		}

		private void OnBeginChanged (object sender, EventArgs e)
		{
			if (!_updating)
				DropActiveRadio ();
			if (AutoDateSeparation && _end.Date != DateTime.MinValue && _begin.Date > _end.Date)
				_end.Date = _begin.Date;
			OnDatesChanged ();
		}

		private void OnEndChanged (object sender, EventArgs e)
		{
			if (!_updating)
				DropActiveRadio ();
			if (AutoDateSeparation && _end.Date != DateTime.MinValue && _begin.Date > _end.Date)
				_begin.Date = _end.Date;
			OnDatesChanged ();
		}

		private void DropActiveRadio ()
		{
			_active = Period.None;
			_updating = true;
			_noneRadio.Active = true;
			_updating = false;
		}

		protected virtual void OnDatesChanged ()
		{
			var handler = DatesChanged;
			if (handler != null)
				handler (this, EventArgs.Empty);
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
