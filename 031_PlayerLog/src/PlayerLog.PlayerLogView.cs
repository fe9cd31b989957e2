/*
 * Builds the log view's widget tree inside the Bin. At the top is a date grid, then a search row
 * with three filter toggles, then a scrolling log table, then a status bar with a track count, a
 * progress bar and a status text. Build creates and places every widget, shows the children while
 * keeping the view itself hidden, and only at the end connects the date picker and the navigation
 * buttons to handlers in the other partial. The constructor there calls Build before it touches
 * any of these fields, because they stay null until Build has run.
 */
using Gtk;

namespace PlayerLog
{
    public partial class PlayerLogView
    {
        /// <summary>
        /// The other partial reads these widgets directly: LogTable, selectPeriod, entryLogFilter,
        /// the three toggles, labelTrackCountValue, progressbar1 and labelStatusLabel. Renaming or
        /// removing one here breaks that code.
        /// </summary>
        private VBox vbox2;
        private Table table1;
        private Button btnApplyDate;
        private Button btnBack;
        private Button btnForward;
        private Button btnNext;
        private Button btnPrev;
        private QSWidgetLib.SelectPeriod selectPeriod;
        private HBox hbox4;
        private Image image203;
        private Entry entryLogFilter;
        private ToggleButton toggleBtnShowAll;
        private ToggleButton toggleBtnShowSuccess;
        private ToggleButton toggleBtnShowError;
        private ScrolledWindow GtkScrolledWindow;
        private TreeView LogTable;
        private Statusbar statusbar1;
        private Label labelTrackCount;
        private Label labelTrackCountValue;
        private ProgressBar progressbar1;
        private Label labelStatusLabel;

        /// <summary>
        /// Each widget follows the same pattern. It is added to its container first, and only then
        /// is its Table.TableChild or Box.BoxChild fetched and adjusted. The packing wrapper exists
        /// only once the widget sits inside the container.
        /// </summary>
        protected virtual void Build()
        {
            global::Stetic.Gui.Initialize(this);
            global::Stetic.BinContainer.Attach(this);
            Name = "PlayerLog.PlayerLogView";

            vbox2 = new VBox();
            vbox2.Name = "vbox2";
            vbox2.Spacing = 6;

            // Two rows by five columns. Row 0 holds only selectPeriod, in column 2. Row 1 holds
            // the navigation buttons from left to right: Prev, Back, Apply, Forward, Next in
            // columns 0 to 4.
            table1 = new Table(2, 5, false);
            table1.Name = "table1";
            table1.RowSpacing = 6;
            table1.ColumnSpacing = 6;

            btnApplyDate = new Button();
            btnApplyDate.CanFocus = true;
            btnApplyDate.Name = "btnApplyDate";
            btnApplyDate.UseUnderline = true;
            btnApplyDate.Label = Mono.Unix.Catalog.GetString("Применить");
            var applyDateImage = new Image();
            applyDateImage.Pixbuf = global::Stetic.IconLoader.LoadIcon(this, "gtk-apply", IconSize.Menu);
            btnApplyDate.Image = applyDateImage;
            // XOptions keeps its default of Expand and Fill. Apply, and selectPeriod above it,
            // therefore take the spare width of column 2, while the arrow buttons keep their
            // natural width.
            table1.Add(btnApplyDate);
            var applyDateChild = (Table.TableChild)table1[btnApplyDate];
            applyDateChild.TopAttach = 1;
            applyDateChild.BottomAttach = 2;
            applyDateChild.LeftAttach = 2;
            applyDateChild.RightAttach = 3;
            applyDateChild.YOptions = AttachOptions.Fill;

            btnBack = new Button();
            btnBack.CanFocus = true;
            btnBack.Name = "btnBack";
            btnBack.UseUnderline = true;
            var backImage = new Image();
            backImage.Pixbuf = global::Stetic.IconLoader.LoadIcon(this, "gtk-media-rewind", IconSize.Menu);
            btnBack.Image = backImage;
            table1.Add(btnBack);
            var backChild = (Table.TableChild)table1[btnBack];
            backChild.TopAttach = 1;
            backChild.BottomAttach = 2;
            backChild.LeftAttach = 1;
            backChild.RightAttach = 2;
            // Fill without Expand, so the Back button does not widen when the view grows; Forward,
            // Next and Prev are packed the same way.
            backChild.XOptions = AttachOptions.Fill;
            backChild.YOptions = AttachOptions.Fill;

            btnForward = new Button();
            btnForward.CanFocus = true;
            btnForward.Name = "btnForward";
            btnForward.UseUnderline = true;
            var forwardImage = new Image();
            forwardImage.Pixbuf = global::Stetic.IconLoader.LoadIcon(this, "gtk-media-forward", IconSize.Menu);
            btnForward.Image = forwardImage;
            table1.Add(btnForward);
            var forwardChild = (Table.TableChild)table1[btnForward];
            forwardChild.TopAttach = 1;
            forwardChild.BottomAttach = 2;
            forwardChild.LeftAttach = 3;
            forwardChild.RightAttach = 4;
            forwardChild.XOptions = AttachOptions.Fill;
            forwardChild.YOptions = AttachOptions.Fill;

            btnNext = new Button();
            btnNext.CanFocus = true;
            btnNext.Name = "btnNext";
            btnNext.UseUnderline = true;
            var nextImage = new Image();
            nextImage.Pixbuf = global::Stetic.IconLoader.LoadIcon(this, "gtk-media-next", IconSize.Menu);
            btnNext.Image = nextImage;
            table1.Add(btnNext);
            var nextChild = (Table.TableChild)table1[btnNext];
            nextChild.TopAttach = 1;
            nextChild.BottomAttach = 2;
            nextChild.LeftAttach = 4;
            nextChild.RightAttach = 5;
            nextChild.XOptions = AttachOptions.Fill;
            nextChild.YOptions = AttachOptions.Fill;

            btnPrev = new Button();
            btnPrev.CanFocus = true;
            btnPrev.Name = "btnPrev";
            btnPrev.UseUnderline = true;
            var prevImage = new Image();
            prevImage.Pixbuf = global::Stetic.IconLoader.LoadIcon(this, "gtk-media-previous", IconSize.Menu);
            btnPrev.Image = prevImage;
            table1.Add(btnPrev);
            var prevChild = (Table.TableChild)table1[btnPrev];
            // LeftAttach and RightAttach are left at 0 and 1, the cell that Table.Add attaches to.
            // Only TopAttach and BottomAttach change, which moves Prev into the first column of
            // row 1.
            prevChild.TopAttach = 1;
            prevChild.BottomAttach = 2;
            prevChild.XOptions = AttachOptions.Fill;
            prevChild.YOptions = AttachOptions.Fill;

            selectPeriod = new QSWidgetLib.SelectPeriod();
            selectPeriod.Events = Gdk.EventMask.ButtonPressMask;
            selectPeriod.Name = "selectPeriod";
            // Both dates start at tick 0, which is DateTime.MinValue. The constructor in the other
            // partial then selects the Today preset through ActiveRadio.
            selectPeriod.DateBegin = new System.DateTime(0);
            selectPeriod.DateEnd = new System.DateTime(0);
            selectPeriod.AutoDateSeparation = true;
            // Only the Today and Week presets are switched on; every other preset flag is set to
            // false.
            selectPeriod.ShowToday = true;
            selectPeriod.ShowWeek = true;
            selectPeriod.ShowMonth = false;
            selectPeriod.Show3Month = false;
            selectPeriod.Show6Month = false;
            selectPeriod.ShowYear = false;
            selectPeriod.ShowAllTime = false;
            selectPeriod.ShowCurWeek = false;
            selectPeriod.ShowCurMonth = false;
            selectPeriod.ShowCurQuarter = false;
            selectPeriod.ShowCurYear = false;
            table1.Add(selectPeriod);
            var selectPeriodChild = (Table.TableChild)table1[selectPeriod];
            selectPeriodChild.LeftAttach = 2;
            selectPeriodChild.RightAttach = 3;
            selectPeriodChild.YOptions = AttachOptions.Fill;

            vbox2.Add(table1);
            var table1Child = (Box.BoxChild)vbox2[table1];
            table1Child.Position = 0;
            // With Expand false, the date grid stays at its natural height, and the extra vertical
            // space goes to the log table further down.
            table1Child.Expand = false;

            hbox4 = new HBox();
            hbox4.Name = "hbox4";
            hbox4.Spacing = 6;

            image203 = new Image();
            image203.Name = "image203";
            image203.Pixbuf = global::Stetic.IconLoader.LoadIcon(this, "gtk-find", IconSize.Menu);
            hbox4.Add(image203);
            var image203Child = (Box.BoxChild)hbox4[image203];
            image203Child.Position = 0;
            image203Child.Expand = false;
            image203Child.Fill = false;

            entryLogFilter = new Entry();
            entryLogFilter.CanFocus = true;
            entryLogFilter.Name = "entryLogFilter";
            entryLogFilter.IsEditable = true;
            entryLogFilter.InvisibleChar = '●';
            hbox4.Add(entryLogFilter);
            ((Box.BoxChild)hbox4[entryLogFilter]).Position = 1;

            toggleBtnShowAll = new ToggleButton();
            toggleBtnShowAll.CanFocus = true;
            toggleBtnShowAll.Name = "toggleBtnShowAll";
            toggleBtnShowAll.UseUnderline = true;
            var showAllImage = new Image();
            showAllImage.Pixbuf = global::Stetic.IconLoader.LoadIcon(this, "gtk-bold", IconSize.Menu);
            toggleBtnShowAll.Image = showAllImage;
            hbox4.Add(toggleBtnShowAll);
            var showAllChild = (Box.BoxChild)hbox4[toggleBtnShowAll];
            // The three toggles are not grouped. Any combination of them can be active, and
            // FilterLogTree in the other partial reads each one separately.
            showAllChild.Position = 2;
            showAllChild.Expand = false;
            showAllChild.Fill = false;

            toggleBtnShowSuccess = new ToggleButton();
            toggleBtnShowSuccess.CanFocus = true;
            toggleBtnShowSuccess.Name = "toggleBtnShowSuccess";
            toggleBtnShowSuccess.UseUnderline = true;
            var showSuccessImage = new Image();
            showSuccessImage.Pixbuf = global::Stetic.IconLoader.LoadIcon(this, "gtk-apply", IconSize.Menu);
            toggleBtnShowSuccess.Image = showSuccessImage;
            hbox4.Add(toggleBtnShowSuccess);
            var showSuccessChild = (Box.BoxChild)hbox4[toggleBtnShowSuccess];
            showSuccessChild.Position = 3;
            showSuccessChild.Expand = false;
            showSuccessChild.Fill = false;

            toggleBtnShowError = new ToggleButton();
            toggleBtnShowError.CanFocus = true;
            toggleBtnShowError.Name = "toggleBtnShowError";
            toggleBtnShowError.UseUnderline = true;
            var showErrorImage = new Image();
            showErrorImage.Pixbuf = global::Stetic.IconLoader.LoadIcon(this, "gtk-cancel", IconSize.Menu);
            toggleBtnShowError.Image = showErrorImage;
            hbox4.Add(toggleBtnShowError);
            var showErrorChild = (Box.BoxChild)hbox4[toggleBtnShowError];
            showErrorChild.Position = 4;
            showErrorChild.Expand = false;
            showErrorChild.Fill = false;

            vbox2.Add(hbox4);
            var hbox4Child = (Box.BoxChild)vbox2[hbox4];
            hbox4Child.Position = 1;
            hbox4Child.Expand = false;
            hbox4Child.Fill = false;

            GtkScrolledWindow = new ScrolledWindow();
            GtkScrolledWindow.Name = "GtkScrolledWindow";
            GtkScrolledWindow.ShadowType = ShadowType.In;

            LogTable = new TreeView();
            LogTable.CanFocus = true;
            LogTable.Name = "LogTable";
            // RulesHint asks the theme to shade alternate rows, which helps when reading long
            // logs.
            LogTable.RulesHint = true;
            GtkScrolledWindow.Add(LogTable);

            vbox2.Add(GtkScrolledWindow);
            ((Box.BoxChild)vbox2[GtkScrolledWindow]).Position = 2;

            statusbar1 = new Statusbar();
            statusbar1.Name = "statusbar1";
            statusbar1.Spacing = 6;

            labelTrackCount = new Label();
            labelTrackCount.Name = "labelTrackCount";
            labelTrackCount.LabelProp = Mono.Unix.Catalog.GetString("Общее количество треков");
            statusbar1.Add(labelTrackCount);
            var trackCountChild = (Box.BoxChild)statusbar1[labelTrackCount];
            // Positions start at 1, so the count label, value label, progress bar and status label
            // follow the child the Statusbar already holds at position 0.
            trackCountChild.Position = 1;
            trackCountChild.Expand = false;
            trackCountChild.Fill = false;

            labelTrackCountValue = new Label();
            labelTrackCountValue.Name = "labelTrackCountValue";
            // The Protocols setter replaces this text through ProtocolsCount with the number of
            // records carrying the download event code.
            labelTrackCountValue.LabelProp = Mono.Unix.Catalog.GetString("----");
            statusbar1.Add(labelTrackCountValue);
            var trackCountValueChild = (Box.BoxChild)statusbar1[labelTrackCountValue];
            trackCountValueChild.Position = 2;
            trackCountValueChild.Expand = false;
            trackCountValueChild.Fill = false;

            // No fraction is ever set on this bar. It only moves through the Pulse calls queued by
            // StartProtocolLoadingAnimation.
            progressbar1 = new ProgressBar();
            progressbar1.Name = "progressbar1";
            statusbar1.Add(progressbar1);
            ((Box.BoxChild)statusbar1[progressbar1]).Position = 3;

            labelStatusLabel = new Label();
            labelStatusLabel.Name = "labelStatusLabel";
            // Start and StopProtocolLoadingAnimation switch this label between the loading and
            // finished messages.
            labelStatusLabel.LabelProp = Mono.Unix.Catalog.GetString("----");
            statusbar1.Add(labelStatusLabel);
            var statusLabelChild = (Box.BoxChild)statusbar1[labelStatusLabel];
            statusLabelChild.Position = 4;
            statusLabelChild.Expand = false;
            statusLabelChild.Fill = false;

            vbox2.Add(statusbar1);
            var statusbar1Child = (Box.BoxChild)vbox2[statusbar1];
            statusbar1Child.Position = 3;
            statusbar1Child.Expand = false;
            statusbar1Child.Fill = false;

            Add(vbox2);
            // ShowAll makes every nested widget visible. Hide then keeps the Bin itself hidden
            // until its owner shows it, and at that point the whole tree appears at once.
            if (Child != null)
            {
                Child.ShowAll();
            }
            Hide();

            // Handlers are attached only after all properties are set. Assigning DateBegin,
            // DateEnd and the preset flags above therefore cannot run OnSelectPeriodDatesChanged
            // on a half-built view.
            selectPeriod.DatesChanged += OnSelectPeriodDatesChanged;
            btnPrev.Clicked += OnBtnPrevClicked;
            btnNext.Clicked += OnBtnNextClicked;
            btnForward.Clicked += OnBtnForwardClicked;
            btnBack.Clicked += OnBtnBackClicked;
            btnApplyDate.Clicked += OnBtnApplyDateClicked;
        }
    }
}
