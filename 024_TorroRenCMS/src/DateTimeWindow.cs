/*
 * Pops up a small modal picker at the mouse pointer that joins a Gtk calendar for the day with an
 * Xwt time picker for hours, minutes and seconds. The caller sets DateTime, shows the window and
 * subscribes to OnDateTimeSelected. A double-click on a day or the select button raises that
 * event, and the window stays open until the subscriber destroys it. Losing focus or pressing
 * Escape destroys the window without raising the event.
 */
namespace TorroRen.CMS {
    using System;
    using Gtk;
    using Xwt;
    using Xwt.Backends;
    using Xwt.GtkBackend;
    using Xwt.Drawing;
    using DatePicker = Xwt.DatePicker;

    public class DateTimeWindow : Gtk.Window
    {
        /// <summary>
        /// Merges two widgets: year, month and day come from the calendar, and hour, minute and
        /// second come from the time picker. Any milliseconds are dropped and the Kind is
        /// Unspecified. Example: the calendar on the 5th of a month and the picker at 14:30:15 give
        /// that day at 14:30:15.
        /// </summary>
        public DateTime DateTime
        {
            get
            {
                DateTime date = this.calendarFromTo.GetDate();
                DateTime time = this._datePicker.DateTime;
                return new DateTime(date.Year, date.Month, date.Day, time.Hour, time.Minute, time.Second);
            }
            set
            {
                // Both widgets receive the full value, but the getter reads only the date part of
                // the calendar and the time part of the picker.
                this.calendarFromTo.Date = value;
                this._datePicker.DateTime = value;
            }
        }
        
		private readonly DatePicker _datePicker;
        private Gtk.VBox vbox;
        private Gtk.Alignment alignment;
        private Gtk.Calendar calendarFromTo;
        private Gtk.HBox TimeHbox;
        private Gtk.Label TimeLabel;
        private Gtk.HBox hbox;
        private Gtk.Button TodayButton;
        private Gtk.Button SelectButton;

        public DateTimeWindow() : base(Gtk.WindowType.Toplevel)
        {
            this.Build();
            // The picker is created after Build, so it does not exist while Build runs. It is an
            // Xwt widget, so its native Gtk widget is fetched through the Gtk engine and packed
            // into TimeHbox after the time label.
            this._datePicker = new DatePicker(DatePickerStyle.Time);
            Gtk.Widget dtp = (Gtk.Widget) new GtkEngine().GetNativeWidget(this._datePicker);
            this.TimeHbox.Add(dtp);
        }
        
        /// <summary>
        /// Raised on a day double-click and on the select button. It carries no value, so handlers
        /// read DateTime from the sender.
        /// </summary>
        public event EventHandler OnDateTimeSelected;

        protected void OnCalendarFromToDaySelectedDoubleClick(object sender, EventArgs e)
        {
            this.OnDateTimeSelected?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Closing on focus loss drops the choice without notice: the window is destroyed and
        /// OnDateTimeSelected is not raised.
        /// </summary>
        protected void OnFocusOutEvent(object o, FocusOutEventArgs args)
        {
            this.Destroy();
        }

        protected void OnKeyPressEvent(object o, KeyPressEventArgs args)
        {
            if (args.Event.Key == Gdk.Key.Escape)
            {
                this.Destroy();
            }
        }

        /// <summary>
        /// Changes only the calendar day. The time picker keeps its current value and no selection
        /// event is raised.
        /// </summary>
        protected void OnTodayButtonClicked(object sender, EventArgs e)
        {
            this.calendarFromTo.Date = DateTime.Today;
        }

        protected void OnSelectButtonClicked(object sender, EventArgs e)
        {
            this.OnDateTimeSelected?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Stacks the calendar, the time row and the button row at box positions 0, 1 and 2, none
        /// of them expanding or filling, and then shows the window. Handlers are attached last,
        /// once every widget they refer to exists.
        /// </summary>
        protected virtual void Build()
        {
            Stetic.Gui.Initialize(this);
            this.WidthRequest = 180;
            this.HeightRequest = 240;
            this.Name = "TorroRen.CMS.DateTimeWindow";
            this.Title = Mono.Unix.Catalog.GetString("Выбор даты");
            this.TypeHint = Gdk.WindowTypeHint.Toolbar;
            this.WindowPosition = Gtk.WindowPosition.Mouse;
            // Modal and opened at the mouse pointer, so input goes to this picker until it is
            // destroyed.
            this.Modal = true;
            this.BorderWidth = 1;
            this.Resizable = false;
            this.AllowGrow = false;
            this.DestroyWithParent = true;

            this.vbox = new Gtk.VBox();
            this.vbox.Name = "vbox";
            this.vbox.Spacing = 6;

            this.alignment = new Gtk.Alignment(0.5f, 0.5f, 1f, 1f);
            this.alignment.Name = "alignment";

            this.calendarFromTo = new Gtk.Calendar();
            this.calendarFromTo.CanFocus = true;
            this.calendarFromTo.Name = "calendarFromTo";
            // Only the month heading and day names are shown, with no week numbers.
            this.calendarFromTo.DisplayOptions = Gtk.CalendarDisplayOptions.ShowHeading
                | Gtk.CalendarDisplayOptions.ShowDayNames;
            this.alignment.Add(this.calendarFromTo);
            this.vbox.Add(this.alignment);
            var alignmentChild = (Gtk.Box.BoxChild) this.vbox[this.alignment];
            alignmentChild.Position = 0;
            alignmentChild.Expand = false;
            alignmentChild.Fill = false;

            this.TimeHbox = new Gtk.HBox();
            this.TimeHbox.Name = "TimeHbox";
            this.TimeHbox.Spacing = 6;

            this.TimeLabel = new Gtk.Label();
            this.TimeLabel.Name = "TimeLabel";
            this.TimeLabel.LabelProp = Mono.Unix.Catalog.GetString("Время:");
            this.TimeHbox.Add(this.TimeLabel);
            var timeLabelChild = (Gtk.Box.BoxChild) this.TimeHbox[this.TimeLabel];
            timeLabelChild.Position = 0;
            timeLabelChild.Expand = false;
            timeLabelChild.Fill = false;
            this.vbox.Add(this.TimeHbox);
            var timeHboxChild = (Gtk.Box.BoxChild) this.vbox[this.TimeHbox];
            timeHboxChild.Position = 1;
            timeHboxChild.Expand = false;
            timeHboxChild.Fill = false;

            this.hbox = new Gtk.HBox();
            this.hbox.Name = "hbox";
            this.hbox.Spacing = 6;

            this.TodayButton = new Gtk.Button();
            this.TodayButton.CanFocus = true;
            this.TodayButton.Name = "TodayButton";
            this.TodayButton.UseUnderline = true;
            this.TodayButton.Label = "Сегодня";
            this.hbox.Add(this.TodayButton);
            ((Gtk.Box.BoxChild) this.hbox[this.TodayButton]).Position = 0;

            this.SelectButton = new Gtk.Button();
            this.SelectButton.CanFocus = true;
            this.SelectButton.Name = "SelectButton";
            this.SelectButton.UseUnderline = true;
            this.SelectButton.Label = Mono.Unix.Catalog.GetString("Выбрать");
            this.hbox.Add(this.SelectButton);
            ((Gtk.Box.BoxChild) this.hbox[this.SelectButton]).Position = 1;

            this.vbox.Add(this.hbox);
            var hboxChild = (Gtk.Box.BoxChild) this.vbox[this.hbox];
            hboxChild.Position = 2;
            hboxChild.Expand = false;
            hboxChild.Fill = false;

            this.Add(this.vbox);
            if (this.Child != null)
            {
                this.Child.ShowAll();
            }
            this.DefaultWidth = 210;
            this.DefaultHeight = 271;
            this.Show();

            this.FocusOutEvent += this.OnFocusOutEvent;
            this.KeyPressEvent += this.OnKeyPressEvent;
            this.calendarFromTo.DaySelectedDoubleClick += this.OnCalendarFromToDaySelectedDoubleClick;
            this.TodayButton.Clicked += this.OnTodayButtonClicked;
            this.SelectButton.Clicked += this.OnSelectButtonClicked;
        }
    }
}
