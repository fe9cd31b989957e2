/*
 * Modal popup calendar placed at the mouse pointer. The user picks a day by double-clicking it or
 * pressing the select button; both raise OnDateSelected, while the today button only moves the
 * selection to the current date. The window destroys itself on Escape or when it loses focus, so a
 * caller reads Date in its OnDateSelected handler. Build lays out the widgets, shows the window
 * and attaches the handlers once, from the constructor.
 */
using Gdk;
using Gtk;
using Mono.Unix;
using TorroRen.CMS;
using System;
using Window=Gtk.Window;

namespace TorroRen.CMS
{
public class CalendarWindow: Gtk.Window
{
    private VBox vbox2;

    private Alignment alignment1;

    private Calendar calendarFromTo;

    private HBox hbox1;

    private Button TodayButton;

    private Button SelectButton;

    public CalendarWindow() :
        base(Gtk.WindowType.Toplevel)
    {
        this.Build();
    }

    /// <summary>
    /// Raised with empty event args; subscribers read the chosen day from Date.
    /// </summary>
    public event SelectedEventHandler OnDateSelected;

    /// <summary>
    /// Get returns the calendar's selected day through GetDate; set moves the selection.
    /// </summary>
    public DateTime Date
    {
        get => calendarFromTo.GetDate();
        set => calendarFromTo.Date = value;
    }

    public delegate void SelectedEventHandler(object sender, EventArgs e);

    protected void OnCalendarFromToDaySelectedDoubleClick(object sender, EventArgs e)
    {
        OnDateSelected?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Clicking away closes the popup without raising OnDateSelected, so the selection is dropped.
    /// </summary>
    protected void OnFocusOutEvent(object sender, EventArgs e)
    {
        Destroy();
    }

    protected void OnTodayButtonClicked(object sender, EventArgs e)
    {
        // Only moves the selection; it does not raise OnDateSelected.
        calendarFromTo.Date = DateTime.Today;
    }

    protected void OnKeyPressEvent(object sender, KeyPressEventArgs args)
    {
        if (args.Event.Key == Gdk.Key.Escape)
        {
            Destroy();
        }
    }

    protected void OnSelectButtonClicked(object sender, EventArgs e)
    {
        OnDateSelected?.Invoke(this, EventArgs.Empty);
    }

    protected virtual void Build()
    {
        Stetic.Gui.Initialize(this);
        this.Name = "TorroRen.CMS.CalendarWindow";
        this.Title = Catalog.GetString("CalendarWindow");
        // Toolbar hint, placement at the mouse and a fixed size make the window behave like a
        // dropdown popup.
        this.TypeHint = WindowTypeHint.Toolbar;
        this.WindowPosition = WindowPosition.Mouse;
        this.Modal = true;
        this.BorderWidth = 1;
        this.Resizable = false;
        this.AllowGrow = false;
        this.DestroyWithParent = true;

        this.vbox2 = new VBox();
        this.vbox2.Name = "vbox2";
        this.vbox2.Spacing = 6;

        this.alignment1 = new Alignment(0.5f, 0.5f, 1f, 1f);
        this.alignment1.Name = "alignment1";

        this.calendarFromTo = new Calendar();
        this.calendarFromTo.CanFocus = true;
        this.calendarFromTo.Name = "calendarFromTo";
        this.calendarFromTo.DisplayOptions = CalendarDisplayOptions.ShowHeading
                                             | CalendarDisplayOptions.ShowDayNames;
        this.alignment1.Add(this.calendarFromTo);
        this.vbox2.Add(this.alignment1);
        var alignmentChild = (Box.BoxChild)this.vbox2[this.alignment1];
        alignmentChild.Position = 0;
        alignmentChild.Expand = false;
        alignmentChild.Fill = false;

        this.hbox1 = new HBox();
        this.hbox1.Name = "hbox1";
        this.hbox1.Spacing = 6;

        this.TodayButton = new Button();
        this.TodayButton.CanFocus = true;
        this.TodayButton.Name = "TodayButton";
        this.TodayButton.UseUnderline = true;
        this.TodayButton.Label = "Сегодня";
        this.hbox1.Add(this.TodayButton);
        ((Box.BoxChild)this.hbox1[this.TodayButton]).Position = 0;

        this.SelectButton = new Button();
        this.SelectButton.CanFocus = true;
        this.SelectButton.Name = "SelectButton";
        this.SelectButton.UseUnderline = true;
        this.SelectButton.Label = Catalog.GetString("Выбрать");
        this.hbox1.Add(this.SelectButton);
        ((Box.BoxChild)this.hbox1[this.SelectButton]).Position = 1;

        this.vbox2.Add(this.hbox1);
        var buttonsChild = (Box.BoxChild)this.vbox2[this.hbox1];
        buttonsChild.Position = 1;
        buttonsChild.Expand = false;
        buttonsChild.Fill = false;

        this.Add(this.vbox2);
        if (this.Child != null)
        {
            this.Child.ShowAll();
        }

        this.DefaultWidth = 215;
        this.DefaultHeight = 257;
        // The window is shown inside Build, so constructing a CalendarWindow already displays it;
        // the event handlers are attached only after that.
        this.Show();

        this.FocusOutEvent += this.OnFocusOutEvent;
        this.KeyPressEvent += this.OnKeyPressEvent;
        this.calendarFromTo.DaySelectedDoubleClick += this.OnCalendarFromToDaySelectedDoubleClick;
        this.TodayButton.Clicked += this.OnTodayButtonClicked;
        this.SelectButton.Clicked += this.OnSelectButtonClicked;
    }
}
}
