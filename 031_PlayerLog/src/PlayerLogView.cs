/*
 * Shows EventLogData records in a sortable, filterable table and lets the user choose the date
 * range to load. Records enter through the Protocols setter into a ListStore. That store feeds a
 * TreeModelFilter, driven by the search entry and three toggles, and the filter feeds a
 * TreeModelSort that LogTable displays. The date buttons move the range in selectPeriod, start a
 * pulsing progress animation and raise RaiseDateChanged. The animation runs until Protocols is
 * next assigned. A right-click menu selects rows or copies them to the clipboard, and destroying
 * the view raises RaiseViewClosed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Common.Logging;
using DbLayer.DTO;
using EventHandlerExtensions;
using Gdk;
using Gtk;
using Mono.Unix;
using QSWidgetLib;
using File = System.IO.File;
using Action = System.Action;
using DateTimeUtil = Hyena.DateTimeUtil;
using TimerHelperCore;

namespace PlayerLog
{
    [System.ComponentModel.ToolboxItem(true)]
    public partial class PlayerLogView : Bin
    {
        private static readonly ILog Logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private const string MgsProtocolsLoading = "Загрузка протоколов...";
        private const string MgsProtocolsFinished = "Загрузка протоколов завершена";
        /// <summary>
        /// These are the level values the Success and Error toggles and the time-column colour
        /// compare against. A record with any other level is visible only while Show All is on.
        /// </summary>
        private const int InfoLevel = 2;
        private const int ErrorLevel = 4;
        public List<EventLogData> Protocols 
        { 
            // The getter reads _treeModel, not the filter or sort model. It returns every stored
            // record in insertion order, including rows the current filter hides.
            get 
            {
                var protocols = new List<EventLogData>();
                _treeModel.Foreach((treeModel, path, iter) =>
                {
                    var log = treeModel.GetValue(iter, 0) as EventLogData;
                    if (log != null)
                    {
                        protocols.Add(log);
                    }
                    // Returning false tells Foreach to continue to the next row; returning true
                    // would stop the walk at this row.
                    return false;
                });
                return protocols;
            }
            set
            {
                // Assigning a list ends the animation started by the date buttons and then
                // replaces all rows. The value must not be null, because the Count call would
                // throw after the table is already cleared. The count label shows only records
                // whose Code equals downloadTrackEventCode: 10 records with 7 such codes show "7".
                StopProtocolLoadingAnimation();
                _treeModel.Clear();

                ProtocolsCount = value.Count(x => x.Code == downloadTrackEventCode).ToString();

                foreach(EventLogData o in value)
                    _treeModel.AppendValues(o);
            }
        }
        /// <summary>
        /// Both events start with an empty handler, so raising them without subscribers never
        /// invokes a null delegate.
        /// </summary>
        public event EventHandler<EventArgs<Tuple<DateTime, DateTime>>> RaiseDateChanged = (e, k) => { };
 
        /// <summary>
        /// These values index _titles. Their order matches the SortColumnId values 0 to 4 in
        /// InitTable and the SetSortFunc ids in the constructor, so reordering one list means
        /// reordering all three.
        /// </summary>
        private enum LogTableColumns
        {
            Logged,
            Source,
            Level,
            Text,
            Except
        }

        public event EventHandler RaiseViewClosed = (e, k) => { };
        
        private readonly string[] _titles = new [] 
        { 
            "Время", 
            "Источник", 
            "Уровень", 
            "Текст", 
            "Сообщение об ошибке" 
        };

        private DateTime _dateFrom;
        private DateTime _dateTo;
        private Gtk.Menu _defaultMenu;

        /// <summary>
        /// Records with this Code are counted in the track count and get a red or green time cell;
        /// all other records are orange.
        /// </summary>
        const int downloadTrackEventCode = 90210;
        /// <summary>
        /// Rows whose Data equals this text show empty time, source, level and exception cells, and
        /// they copy with an empty time.
        /// </summary>
        const string msgNoData = "Нет данных за выбранный период";

        /// <summary>
        /// One timer is shared by Start and StopProtocolLoadingAnimation and drives the progress
        /// bar pulses.
        /// </summary>
        private readonly TimerHelper _timer = new TimerHelper();
        private readonly TreeModelFilter _logFilter;
        private readonly Gtk.ListStore _treeModel;

        private string ProtocolsCount
        {
            get { return labelTrackCountValue.Text; }
            set { labelTrackCountValue.Text = value; }
        }

        public PlayerLogView()
        {
            Build();
            // InitTable runs before the models exist. This works because its cell functions read
            // whatever model LogTable holds at render time.
            InitTable();

            _treeModel = new Gtk.ListStore(typeof(EventLogData));
            _logFilter = new TreeModelFilter(_treeModel, null)
            {
                VisibleFunc = FilterLogTree
            };

            var sortModel = new TreeModelSort(_logFilter);
            // Sort ids 0 to 4 equal the SortColumnId of each column in InitTable, so clicking a
            // header sorts by that column's key. Text sorts on DisplayName when it is present and
            // on Data otherwise, the same value the column shows.
            sortModel.SetSortFunc(0, (model, a, b) => CompareLogs(model, a, b, d => d.LoggedUtc));
            sortModel.SetSortFunc(1, (model, a, b) => CompareLogs(model, a, b, d => d.SourceID));
            sortModel.SetSortFunc(2, (model, a, b) => CompareLogs(model, a, b, d => d.Level));
            sortModel.SetSortFunc(3, (model, a, b) => CompareLogs(model, a, b, d => string.IsNullOrEmpty(d.DisplayName) ? d.Data : d.DisplayName));
            sortModel.SetSortFunc(4, (model, a, b) => CompareLogs(model, a, b, d => d.Exception));

            LogTable.Model = sortModel;
            LogTable.HeadersClickable = true;
            _dateFrom = DateTime.Now;
            _dateTo = DateTime.Now;

            selectPeriod.ActiveRadio = SelectPeriod.Period.Today;
            
            LogTable.Selection.Mode = SelectionMode.Multiple;

            // Only Show All starts active, so every record is visible at first. Each toggle click
            // or edit of the search text re-runs FilterLogTree over all rows.
            toggleBtnShowAll.Active = true;
            toggleBtnShowError.Active = false;
            toggleBtnShowSuccess.Active = false;

            toggleBtnShowAll.Clicked += delegate { _logFilter.Refilter(); };
            toggleBtnShowError.Clicked += delegate { _logFilter.Refilter(); };
            toggleBtnShowSuccess.Clicked += delegate { _logFilter.Refilter(); };
            entryLogFilter.Changed += delegate { _logFilter.Refilter(); };
            LogTable.ButtonPressEvent += OnLogTableButtonPressEvent;

            // Destroying the widget is what raises RaiseViewClosed for the owner.
            Destroyed += (sender, args) => RaiseViewClosed(sender, args);
        }

        /// <summary>
        /// A row is visible when its Data starts with the search text, ignoring case, and its level
        /// passes a toggle. Show All passes any level, Show Success passes InfoLevel and Show Error
        /// passes ErrorLevel. With text "dow", a level-4 row with Data "Download failed" shows when
        /// Show All or Show Error is on, and is hidden when only Show Success is on.
        /// </summary>
        private bool FilterLogTree(TreeModel model, TreeIter iter)
        {
            var log = model.GetValue(iter, 0) as EventLogData;
            if (log == null) return false;
            
            if (string.IsNullOrEmpty(entryLogFilter.Text))
            {
                if (toggleBtnShowAll.Active) return true;
                if (toggleBtnShowSuccess.Active && log.Level == InfoLevel) return true;
                if (toggleBtnShowError.Active && log.Level == ErrorLevel) return true;
            }

            if (log.Data.StartsWith(entryLogFilter.Text.ToLowerInvariant(), StringComparison.InvariantCultureIgnoreCase))
            {
                if (toggleBtnShowAll.Active) return true;
                if (toggleBtnShowSuccess.Active && log.Level == InfoLevel) return true;
                if (toggleBtnShowError.Active && log.Level == ErrorLevel) return true;
            }
            return false;
        }

        /// <summary>
        /// Rows without a record sort before rows that have one. With x null and y set, the result
        /// is 0 - 1 = -1; the reverse gives 1, and both null give 0. A null key sorts before a
        /// non-null key. Otherwise the result is kx.CompareTo(ky).
        /// </summary>
        private static int CompareLogs(TreeModel model, TreeIter a, TreeIter b, Func<EventLogData, IComparable> key)
        {
            var x = model.GetValue(a, 0) as EventLogData;
            var y = model.GetValue(b, 0) as EventLogData;
            if (x == null || y == null) return (x == null ? 0 : 1) - (y == null ? 0 : 1);
            var kx = key(x);
            var ky = key(y);
            if (kx == null) return ky == null ? 0 : -1;
            return kx.CompareTo(ky);
        }

        /// <summary>
        /// All five columns share one pattern. A text renderer's cell function takes the
        /// EventLogData from column 0 of the model being drawn and sets the text. SortColumnId ties
        /// each header to the sort function with the same id.
        /// </summary>
        private void InitTable()
        {
            var colName = new TreeViewColumn { Title = _titles[(int)LogTableColumns.Logged], SortColumnId = 0 };
            var colNameCell = new CellRendererText();
            colName.PackStart(colNameCell, false);
            colName.SetCellDataFunc(colNameCell, (TreeViewColumn column, CellRenderer cell, TreeModel model, TreeIter iter) =>
            {
                var t = cell as CellRendererText;

                   if (t != null)
                   {
                       var data = model.GetValue(iter, 0) as EventLogData;
                       if (data != null)
                       {
                           // LoggedUtc passes through DateTimeUtil.FromTimeT, is converted to
                           // local time and is shown as day.month.year hours:minutes.
                           t.Text = data.Data == msgNoData ? string.Empty : DateTimeUtil.FromTimeT(data.LoggedUtc).ToLocalTime().ToString("dd.MM.yyyy HH:mm");

                           // Only the time cell is coloured. Renderers are reused from row to row,
                           // so both branches set Foreground explicitly; otherwise a colour would
                           // carry over to the next row.
                           if (data.Code == downloadTrackEventCode)
                           {
                               t.Foreground = data.Level == ErrorLevel ? "red" : "green";
                           } 
                           else
                           {
                               t.Foreground = "orange";
                           }
                       }
                   }
            });
            LogTable.AppendColumn(colName);

            var colSourceId = new TreeViewColumn { Title = _titles[(int)LogTableColumns.Source], SortColumnId = 1 };
            var colSourceIdCell = new CellRendererText();
            colSourceId.PackStart(colSourceIdCell, false);
            colSourceId.SetCellDataFunc(colSourceIdCell, (TreeViewColumn column, CellRenderer cell, TreeModel model, TreeIter iter) =>
            {
                var t = cell as CellRendererText;

                if (t != null)
                {
                    var data = model.GetValue(iter, 0) as EventLogData;
                    if (data != null)
                    {
                        t.Text = data.Data == msgNoData ? string.Empty : data.SourceID;
                    }
                }
            });
            LogTable.AppendColumn(colSourceId);

            var colLevel = new TreeViewColumn { Title = _titles[(int)LogTableColumns.Level], SortColumnId = 2 };
            var colLevelCell = new CellRendererText();
            colLevel.PackStart(colLevelCell, false);
            colLevel.SetCellDataFunc(colLevelCell, (TreeViewColumn column, CellRenderer cell, TreeModel model, TreeIter iter) =>
            {
                var t = cell as CellRendererText;

                if (t != null)
                {
                    var data = model.GetValue(iter, 0) as EventLogData;
                    if (data != null)
                    {
                        t.Text = data.Data == msgNoData ? string.Empty : data.Level.ToString();
                    }
                }
            });
            LogTable.AppendColumn(colLevel);
            
            var colText = new TreeViewColumn { Title = _titles[(int)LogTableColumns.Text], SortColumnId = 3 };
            var colTextCell = new CellRendererText();
            colText.PackStart(colTextCell, false);
            colText.SetCellDataFunc(colTextCell, (TreeViewColumn column, CellRenderer cell, TreeModel model, TreeIter iter) =>
            {
                var t = cell as CellRendererText;

                if (t != null)
                {
                    var data = model.GetValue(iter, 0) as EventLogData;
                    if (data != null)
                    {
                        // This column ignores msgNoData, so a no-data row shows only its message
                        // text.
                        t.Text = string.IsNullOrEmpty(data.DisplayName) ? data.Data : data.DisplayName;
                    }
                }
            });
            LogTable.AppendColumn(colText);
            
            var colExceptString = new TreeViewColumn { Title = _titles[(int)LogTableColumns.Except], SortColumnId = 4 };
            var colExceptStringCell = new CellRendererText();
            colExceptString.PackStart(colExceptStringCell, false);
            colExceptString.SetCellDataFunc(colExceptStringCell, (TreeViewColumn column, CellRenderer cell, TreeModel model, TreeIter iter) =>
            {
                var t = cell as CellRendererText;

                if (t != null)
                {
                    var data = model.GetValue(iter, 0) as EventLogData;
                    if (data != null)
                    {
                        t.Text = data.Data == msgNoData ? string.Empty : data.Exception;
                    }
                }
            });
            LogTable.AppendColumn(colExceptString);
        }

        /// <summary>
        /// The menu has two items: one selects every visible row, and the other copies the
        /// selection.
        /// </summary>
        private Gtk.Menu CreateRmbMenu()
        {
            var menu = new Gtk.Menu();

            var menuItemSelectAll = new Gtk.MenuItem("Выделить всё");
            var menuItemCopy = new Gtk.MenuItem("Копировать");

            menuItemSelectAll.Activated += (sender, e) => SelectAll();
            menuItemCopy.Activated += (sender, e) => CopyTextToClipboard();

            menu.Add(menuItemSelectAll);
            menu.Add(menuItemCopy);

            return menu;
        }

        /// <summary>
        /// Selected paths belong to LogTable's sort model, so they are resolved against that model,
        /// not _treeModel. Each record becomes one line in the form "time - source - data". " -
        /// exception" is added only when Exception is non-empty. The copy uses Data even where the
        /// table shows DisplayName. An empty selection returns and leaves the clipboard untouched.
        /// </summary>
        private void CopyTextToClipboard()
        {
            // The CLIPBOARD selection is the one read by Ctrl+V pastes, as opposed to the PRIMARY
            // selection.
            var selectionClipboard = Clipboard.Get(Atom.Intern("CLIPBOARD", false));
            var text = new StringBuilder();

            TreeModel model;
            var selectedRows = LogTable.Selection.GetSelectedRows(out model);

            if (selectedRows.Length < 1) return;

            foreach (var path in selectedRows)
            {
                TreeIter iter;
                model.GetIter(out iter, path);
                var data = model.GetValue(iter, 0) as EventLogData;
                if (data != null)
                {
                    var time = data.Data == msgNoData ? 
                        string.Empty : 
                        DateTimeUtil.FromTimeT(data.LoggedUtc).ToLocalTime().ToString("dd.MM.yyyy HH:mm");
                    
                    text.Append(time);
                    text.AppendFormat(" - {0} - {1}", data.SourceID, data.Data);
                    text.Append(string.IsNullOrEmpty(data.Exception) ? 
                        Environment.NewLine : 
                        string.Format(" - {0}{1}", data.Exception, Environment.NewLine));
                }
            }
            selectionClipboard.Text = text.ToString();
        }
        
        private void SelectAll()
        {
            LogTable.Selection.SelectAll();
        }

        // Right mouse button processing
        [GLib.ConnectBefore]
        private void OnLogTableButtonPressEvent(object o, ButtonPressEventArgs args)
        {   
            // The menu is built lazily on the first press of any button and reused after that.
            if(_defaultMenu == null)
            {
               _defaultMenu = CreateRmbMenu();
            }

            // Catch right mouse button
            if(args.Event.Button == 3)
            {
                _defaultMenu.Popup();
                _defaultMenu.ShowAll();
                args.RetVal = true;
            }
        }

        /// <summary>
        /// Choosing a period only records its dates. Nothing is loaded until Apply or a navigation
        /// button is pressed.
        /// </summary>
        private void OnSelectPeriodDatesChanged(object sender, EventArgs e)
        {
            _dateFrom = selectPeriod.DateBegin;
            _dateTo = selectPeriod.DateEnd;
        }
        
        private void OnBtnNextClicked(object sender, EventArgs e)
        {
            // The end date moves one month on and the range collapses to that single day. An end
            // on the 15th becomes the 15th of the next month for both ends. AddMonths clamps, so
            // an end on the 31st becomes the 30th, or the 28th or 29th in February.
            selectPeriod.DateEnd = selectPeriod.DateEnd.AddMonths(1);
            selectPeriod.DateBegin = selectPeriod.DateEnd;

            _dateFrom = selectPeriod.DateBegin;
            _dateTo = selectPeriod.DateEnd;

            var raiseDateChanged = RaiseDateChanged;
            // The animation starts before the event is raised. A subscriber that assigns Protocols
            // synchronously then stops it, whereas starting it afterwards would leave the bar
            // pulsing.
            StartProtocolLoadingAnimation();
            EventArgs<Tuple<DateTime, DateTime>> args = raiseDateChanged.CreateArgs(new Tuple<DateTime, DateTime>(_dateFrom, _dateTo));
            raiseDateChanged(sender, args);

            // Refilter only re-evaluates the rows already stored; the newly requested data arrives
            // later through Protocols.
            _logFilter.Refilter();
        }
        
        private void OnBtnForwardClicked(object sender, EventArgs e)
        {
            // Forward and Next start from DateEnd, while Back and Prev start from DateBegin. From
            // a multi-day range, Forward lands on the day after the range ends and Back on the day
            // before it starts.
            selectPeriod.DateEnd = selectPeriod.DateEnd.AddDays(1);
            selectPeriod.DateBegin = selectPeriod.DateEnd;

            _dateFrom = selectPeriod.DateBegin;
            _dateTo = selectPeriod.DateEnd;

            var raiseDateChanged = RaiseDateChanged;
            StartProtocolLoadingAnimation();
            EventArgs<Tuple<DateTime, DateTime>> args = raiseDateChanged.CreateArgs(new Tuple<DateTime, DateTime>(_dateFrom, _dateTo));

            raiseDateChanged(sender, args);

            _logFilter.Refilter();
        }
        
        private void OnBtnBackClicked(object sender, EventArgs e)
        {
            selectPeriod.DateBegin = selectPeriod.DateBegin.AddDays(-1);
            selectPeriod.DateEnd = selectPeriod.DateBegin;
            _dateFrom = selectPeriod.DateBegin;
            _dateTo = selectPeriod.DateEnd;

            var raiseDateChanged = RaiseDateChanged;
            StartProtocolLoadingAnimation();
            EventArgs<Tuple<DateTime, DateTime>> args = raiseDateChanged.CreateArgs(new Tuple<DateTime, DateTime>(_dateFrom, _dateTo));

            raiseDateChanged(sender, args);

            _logFilter.Refilter();
        }
        
        private void OnBtnPrevClicked(object sender, EventArgs e)
        {
            // The start date moves back one month and the range becomes that single day, with the
            // same month-end clamping as Next.
            selectPeriod.DateBegin = selectPeriod.DateBegin.AddMonths(-1);
            selectPeriod.DateEnd = selectPeriod.DateBegin;
            _dateFrom = selectPeriod.DateBegin;
            _dateTo = selectPeriod.DateEnd;

            var raiseDateChanged = RaiseDateChanged;
            StartProtocolLoadingAnimation();
            EventArgs<Tuple<DateTime, DateTime>> args = raiseDateChanged.CreateArgs(new Tuple<DateTime, DateTime>(_dateFrom, _dateTo));

            raiseDateChanged(sender, args);

            _logFilter.Refilter();
        }

        private void OnBtnApplyDateClicked(object sender, EventArgs e)
        {
            // Apply is the only path that sends a multi-day range, exactly as selected in
            // selectPeriod.
            _dateFrom = selectPeriod.DateBegin;
            _dateTo = selectPeriod.DateEnd;
            
            var raiseDateChanged = RaiseDateChanged;
            StartProtocolLoadingAnimation();
            EventArgs<Tuple<DateTime, DateTime>> args = raiseDateChanged.CreateArgs(new Tuple<DateTime, DateTime>(_dateFrom, _dateTo));

            raiseDateChanged(sender, args);
            
            _logFilter.Refilter();
        }

        private void StartProtocolLoadingAnimation()
        {
            labelStatusLabel.Text = MgsProtocolsLoading;

            // Each timer tick queues Pulse through Gtk.Application.Invoke, so the progress bar is
            // updated on the GTK main loop.
            _timer.TimerEvent += delegate{ Gtk.Application.Invoke(delegate { progressbar1.Pulse(); }); };
            _timer.Start(TimeSpan.FromSeconds(1), false);
        }

        private void StopProtocolLoadingAnimation()
        {
            // The Protocols setter calls this method, so assigning records is what ends the
            // loading state.
            labelStatusLabel.Text = MgsProtocolsFinished;
            _timer.Stop();
        }
    }
}
