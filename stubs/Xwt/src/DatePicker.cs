// Stand-in for Xwt.DatePicker used by TorroRen.CMS (DateTimeWindow, DateTimePickerWidget): a GTK# 2 entry holding
// the date and/or time as text in the style's format.
using System;
using System.Globalization;

namespace Xwt
{
	public enum DatePickerStyle
	{
		Time,
		Date,
		DateTime
	}

	public class DatePicker : Widget
	{
		private readonly Gtk.Entry _entry;
		private readonly string _format;
		private DateTime _value;

		public DatePicker(DatePickerStyle style) : this(new Gtk.Entry(), style)
		{
		}

		private DatePicker(Gtk.Entry entry, DatePickerStyle style) : base(entry)
		{
			_entry = entry;
			Style = style;
			_format = style == DatePickerStyle.Time ? "HH:mm:ss"
				: style == DatePickerStyle.Date ? "dd.MM.yyyy" : "dd.MM.yyyy HH:mm:ss";
			_entry.WidthChars = _format.Length + 1;
			DateTime = DateTime.Now;
			_entry.Changed += (s, e) => TryParse();
			_entry.Show();
		}

		public DatePickerStyle Style { get; private set; }

		/// <summary>The last value set or typed; typed text that does not parse keeps the previous value.</summary>
		public DateTime DateTime
		{
			get
			{
				TryParse();
				return _value;
			}
			set
			{
				_value = value;
				_entry.Text = value.ToString(_format, CultureInfo.InvariantCulture);
			}
		}

		private void TryParse()
		{
			DateTime parsed;
			if (!DateTime.TryParseExact(_entry.Text.Trim(), _format, CultureInfo.InvariantCulture,
				DateTimeStyles.None, out parsed))
			{
				return;
			}

			// A time-only picker keeps the date part of the last value.
			_value = _format == "HH:mm:ss" ? _value.Date + parsed.TimeOfDay : parsed;
		}
	}
}
