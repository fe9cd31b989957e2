/*
 * Shows one player's play log as a three-column table of start time, end time and name, loaded a
 * page at a time through PlayLogService. Setting ActivePlayerId resets the view to today in
 * ascending order. Typing a date, or picking one in the calendar window, reloads from that point.
 * Activating the "load more" row at the bottom or top fetches the next page and adds it to the
 * current ListStore, using _Min and _Max (earliest and latest end time shown) as anchors. Toggling
 * the sort direction reverses the rows in place. Build must run before InitTable and
 * CreateRmbMenu, because both use widgets that Build creates.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Gdk;
using Gtk;
using Mono.Unix;
using NLog;
using TorroRen.CMS.PlayLogsClient;

namespace TorroRen.CMS
{
    [System.ComponentModel.ToolboxItem(true)]
    public class PlayLog : Gtk.Bin
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private const string MsgNoData = "Нет данных за выбранный период";
        private const string MsgEarlyData = "Загрузить более ранние записи";
        private const string MsgLateData = "Загрузить более новые записи";
        /// <summary>
        /// Page size passed to every service call, so each load returns at most this many entries.
        /// </summary>
        private const int Count = 50;

        private Guid _activePlayerId;
        private Menu _rmbMenu;
        /// <summary>
        /// Backing field for DateTime. The property setter also writes the value into the entry, so
        /// assign through the property to keep the two in step.
        /// </summary>
        private DateTime _dateTime;
		/// <summary>
		/// Earliest EndDate among the loaded rows, used as the anchor for fetching older entries.
		/// It keeps its old value when a load returns nothing.
		/// </summary>
		private DateTime _Min;
		/// <summary>
		/// Latest EndDate among the loaded rows, used as the anchor for fetching newer entries. It
		/// keeps its old value when a load returns nothing.
		/// </summary>
		private DateTime _Max;

        private Gtk.UIManager UIManager;
        private Gtk.Action selectAllAction;
        private Gtk.Action copyAction;
        private Gtk.Action generateReportAction;
        private RadioAction sortAscendingAction;
        private RadioAction sortDescendingAction;
        private Gtk.Action DateTimeAction;
        private VBox vbox1;
        private Toolbar toolbar1;
        private HBox hbox1;
        private Label label1;
        private Entry dateTimeEntry;
        private Toolbar toolbar2;
        private ScrolledWindow GtkScrolledWindow;
        private TreeView LogTable;

		private DateTime DateTime
		{
            get
            {
                return _dateTime;
            }
            set
            {
                _dateTime = value;
                dateTimeEntry.Text = _dateTime.ToString(_outputDateTimeFormat);
            }
        }

        /// <summary>
        /// The entry text is always written in this format. It matches the first date-time parse
        /// format, so text written by the code parses back with its seconds intact.
        /// </summary>
        private readonly string _outputDateTimeFormat = "dd.MM.yyyy HH:mm:ss";
        /// <summary>
        /// Bare-date input is tried first, so that in descending mode it can be widened to the end
        /// of that day.
        /// </summary>
        private readonly string _parseDateFormat = "dd.MM.yyyy";
        private readonly string[] _parseDateTimeFormats = new[]
        {
            "dd.MM.yyyy HH:mm:ss",
            "dd.MM.yyyy HH:mm"
        };

        private readonly string[] _titles = new[]
        {
            "Начало",
            "Конец",
            "Название"
        };

        private PlayLogService _playLogService = new PlayLogService();

        /// <summary>
        /// Column indexes shared by the ListStore, the view columns and _titles, so all three must
        /// keep the same order.
        /// </summary>
        private enum LogTableColumns
        {
            TimeFrom = 0,
            TimeTo = 1,
            Name = 2
        }

        public PlayLog()
        {
            this.Build();

            InitTable();
            CreateRmbMenu();
        }

        private void InitTable()
        {
            LogTable.AppendColumn(_titles[(int)LogTableColumns.TimeFrom],
                new CellRendererText(), "text", (int)LogTableColumns.TimeFrom);

            LogTable.AppendColumn(_titles[(int)LogTableColumns.TimeTo],
                new CellRendererText(), "text", (int)LogTableColumns.TimeTo);

            LogTable.AppendColumn(_titles[(int)LogTableColumns.Name],
                new CellRendererText(), "text", (int)LogTableColumns.Name);

            // Extended selection lets select-all and copy act on many rows. Row activation reacts
            // only when exactly one row is selected.
            LogTable.Selection.Mode = SelectionMode.Extended;
        }

        #region External
		public Guid ActivePlayerId
		{
			get { return _activePlayerId; }
			set
			{
				// Assigning the same player again does nothing, so the table is not reloaded and
				// the loaded pages are kept.
				if (_activePlayerId != value)
			    {
					_activePlayerId = value;
					OnPlayerChanged();
				}
			}
		}

		private void OnPlayerChanged()
        {
            // Midnight today, so the first load covers today through two days ahead.
            DateTime = DateTime.Now.Date;
            // Forces ascending mode, so CreateModel appends the "load newer" row and points
            // DateTime at _Min.
            sortAscendingAction.Active = true;

			IList<PlayLogViewModel> logs = _playLogService.LoadBetween(_activePlayerId, DateTime, DateTime.AddDays(2), Count, true);

			CreateModel(logs);
		}
        #endregion

        protected void OnDateTimeEntryActivated(object sender, EventArgs e)
        {
            DateTime dateTime;
            // A bare date such as "05.03.2021" becomes 05.03.2021 23:59:59 in descending mode and
            // stays at midnight in ascending mode.
            if (DateTime.TryParseExact(dateTimeEntry.Text, _parseDateFormat, null, DateTimeStyles.AssumeLocal, out dateTime))
            {
				dateTime = sortDescendingAction.Active ? new DateTime(dateTime.Date.Year, dateTime.Month, dateTime.Day, 23, 59, 59) : dateTime;
            }
            else if (!DateTime.TryParseExact(dateTimeEntry.Text, _parseDateTimeFormats, null, DateTimeStyles.AssumeLocal, out dateTime))
            {
                // Text that parses in neither format is replaced by the last accepted value, and
                // nothing is reloaded.
                dateTimeEntry.Text = DateTime.ToString(_outputDateTimeFormat);
                return;
            }

            // Times in the future are clamped to now.
            DateTime = dateTime > DateTime.Now ? DateTime.Now : dateTime;

			// Descending mode loads entries that end before this point; ascending mode loads
			// entries that start after it.
			IList<PlayLogViewModel> logs = sortDescendingAction.Active ?
				_playLogService.LoadByEnd(_activePlayerId, DateTime, Count, false) :
				_playLogService.LoadByStart(_activePlayerId, DateTime, Count, true);

			CreateModel(logs);
		}

		/// <summary>
		/// Reverses the rows already loaded rather than reloading them. Rows are read from last to
		/// first into a new store, so the "load more" row moves between the bottom and the top.
		/// With one row or fewer nothing changes, so a lone "no data" row stays as it is.
		/// </summary>
		protected void OnSortChanged(object o, ChangedArgs args)
        {
            var currentModel = (ListStore)LogTable.Model;
            int childsCount = currentModel.IterNChildren();

            if (childsCount > 1)
            {
                var invertedModel = new ListStore(new [] { typeof (string), typeof (string), typeof (string) });
                for (int i = childsCount - 1; i >= 0; i--)
                {
                    TreeIter iter;
                    if (currentModel.GetIterFromString(out iter, i.ToString()))
                    {
                        var startDate = currentModel.GetValue(iter, (int)LogTableColumns.TimeFrom) as string;
                        var endDate = currentModel.GetValue(iter, (int)LogTableColumns.TimeTo) as string;
                        var name = currentModel.GetValue(iter, (int)LogTableColumns.Name) as string;
                        // Rows that do not hold strings in all three cells are left out of the
                        // reversed store.
                        if (startDate != null && endDate != null && name != null)
                            invertedModel.AppendValues(startDate, endDate, name);
                    }
                }

                LogTable.Model = invertedModel;

				// Points the entry at the anchor that matches the new direction.
				DateTime = sortDescendingAction.Active ? _Max : _Min;
            }
		}

        protected void OnLogTableRowActivated(object o, RowActivatedArgs args)
        {
            TreePath[] paths = LogTable.Selection.GetSelectedRows();
            // The activated row is read from the selection, so nothing happens unless exactly one
            // row is selected.
            if (paths.Length == 1)
            {
                Gtk.TreePath path = paths[0];
                var itemModel = (ListStore) LogTable.Model;
                TreeIter iter;

                itemModel.GetIter(out iter, path);
                var text = (string) itemModel.GetValue(iter, (int) LogTableColumns.Name);

                if (text == MsgEarlyData ||
                    text == MsgLateData)
                {
					IList<PlayLogViewModel> logs;
					// The label check above ensures this is a "load more" row. It sits at path "0"
					// only after a sort reversal has moved it to the top; otherwise it is the last
					// row.
					if (path.ToString() == "0")
					{
						// At the top, descending mode extends to newer entries after _Max, and
						// ascending mode extends to older entries before _Min.
						logs = sortDescendingAction.Active ?
							_playLogService.LoadByStart(_activePlayerId, _Max, Count, true) :
							_playLogService.LoadByEnd(_activePlayerId, _Min, Count, false);

						// InsertBeforeModel keeps list order below the top row, so this reversal
						// makes the fetched entries appear opposite to their returned order.
						logs = logs.Reverse().ToList();

						InsertBeforeModel(logs);
					}
					else
					{
						// At the bottom, descending mode continues with entries ending before
						// _Min, and ascending mode with entries starting after _Max.
						logs = sortDescendingAction.Active ?
							_playLogService.LoadByEnd(_activePlayerId, _Min, Count, false) :
							_playLogService.LoadByStart(_activePlayerId, _Max, Count, true);

						InsertAfterModel(logs);
					}
				}
			}
		}

        #region LogTable actions

        /// <summary>
        /// Replaces the whole table. The bounds and DateTime are reset from this page only.
        /// </summary>
        private void CreateModel(IList<PlayLogViewModel> logDatas)
        {
			var model = new ListStore( new [] {typeof(string), typeof(string), typeof(string) } );

			if (logDatas != null && logDatas.Any())
            {
                foreach (var logData in logDatas)
                    model.AppendValues(logData.StartDate.ToString(_outputDateTimeFormat), logData.EndDate.ToString(_outputDateTimeFormat), logData.Name);

                // The label of the trailing row depends on the direction, so activating it asks
                // for the next page in display order.
                model.AppendValues(string.Empty, string.Empty, sortDescendingAction.Active ? MsgEarlyData : MsgLateData);

				// Both bounds come from EndDate, because EndDate is the anchor used for the page
				// requests in OnLogTableRowActivated.
				_Min = logDatas.Min(x => x.EndDate);
				_Max = logDatas.Max(x => x.EndDate);

				DateTime = sortDescendingAction.Active ? _Max : _Min;
			}
            else
            {
				// With no data the table holds only this message row. Because it is neither "load
				// more" label, activating it does nothing.
				model.AppendValues(string.Empty, string.Empty, MsgNoData);
            }

			LogTable.Model = model;
		}

		/// <summary>
		/// Adds a page just below the top row, which must be the "load more" row. Walking the list
		/// backwards and inserting each item right after that row keeps list order: for [a, b, c],
		/// c goes in first, then b above it, then a, giving top, a, b, c. Empty input changes
		/// neither the rows nor the bounds.
		/// </summary>
		private void InsertBeforeModel(IList<PlayLogViewModel> logDatas)
        {
			if (logDatas == null || !logDatas.Any())
				return;

			var model = (ListStore)LogTable.Model;

			TreeIter iter;
			if (model.GetIterFirst(out iter))
				for (int i = logDatas.Count - 1; i >= 0; i--)
				{
					var logData = logDatas[i];

					TreeIter iterNew = model.InsertAfter(iter);
					model.SetValues(iterNew, logData.StartDate.ToString(_outputDateTimeFormat), logData.EndDate.ToString(_outputDateTimeFormat), logData.Name);
				}

			// Only the bound on the extended edge moves, and the entry follows it.
			if (sortDescendingAction.Active)
			{
				_Max = logDatas.Max(x => x.EndDate);
				DateTime = _Max;
			}
			else
			{
				_Min = logDatas.Min(x => x.EndDate);
				DateTime = _Min;
			}
		}

		/// <summary>
		/// Adds a page just above the last row, the trailing "load more" row. Each item is inserted
		/// before that row, so list order is kept. Unlike InsertBeforeModel, this method does not
		/// move DateTime.
		/// </summary>
		private void InsertAfterModel(IList<PlayLogViewModel> logDatas)
        {
			if (logDatas == null || !logDatas.Any())
				return;

			var model = (ListStore)LogTable.Model;

			TreeIter iter;
			// The path string of the last row, for example "12" when there are 13 rows.
			if (model.GetIterFromString(out iter, (model.IterNChildren() - 1).ToString()))
				for (var i = 0; i < logDatas.Count; i++)
				{
					var logData = logDatas[i];

					TreeIter iterNew = model.InsertBefore(iter);
					model.SetValues(iterNew, logData.StartDate.ToString(_outputDateTimeFormat), logData.EndDate.ToString(_outputDateTimeFormat), logData.Name);
				}

			if (sortDescendingAction.Active)
			{
				_Min = logDatas.Min(x => x.EndDate);
			}
			else
			{
				_Max = logDatas.Max(x => x.EndDate);
			}
		}
		
        #endregion

		#region RMB context menu

		/// <summary>
		/// Context menu for the table, offering select-all and copy like the toolbar actions.
		/// </summary>
		private void CreateRmbMenu()
        {
            _rmbMenu = new Menu();

            var selectAllMenuItem = new MenuItem("Выделить всё");
            var copyMenuItem = new MenuItem("Копировать");

			selectAllMenuItem.Activated += (sender, e) => SelectAll();
			copyMenuItem.Activated += (sender, e) => CopyTextToClipboard();

			_rmbMenu.Add(selectAllMenuItem);
            _rmbMenu.Add(copyMenuItem);
        }

		/// <summary>
		/// Copies each selected row as one line in the form "start - end : name".
		/// </summary>
		private void CopyTextToClipboard()
        {
            // Targets the CLIPBOARD selection used by paste commands, not the PRIMARY selection.
            Clipboard clipboard = Clipboard.Get(Atom.Intern("CLIPBOARD", false));

            var stringBuilder = new StringBuilder();
            TreeModel model;
            TreePath[] paths = LogTable.Selection.GetSelectedRows(out model);
            // When nothing is selected, the clipboard is left untouched.
            if (paths.Length < 1)
                return;

            foreach (Gtk.TreePath path in paths)
            {
                TreeIter iter;
                model.GetIter(out iter, path);

                stringBuilder.Append((string)model.GetValue(iter, (int)LogTableColumns.TimeFrom));
                stringBuilder.AppendFormat(" - {0} : ", (string)model.GetValue(iter, (int)LogTableColumns.TimeTo));
                stringBuilder.AppendFormat("{0}{1}", (string)model.GetValue(iter, (int)LogTableColumns.Name), Environment.NewLine);
            }

            clipboard.Text = stringBuilder.ToString();
        }

		private void SelectAll()
        {
            LogTable.Selection.SelectAll();
        }

        private void OnSelectAllActionActivated(object sender, EventArgs e)
        {
            SelectAll();
        }

        private void OnCopyActionActivated(object sender, EventArgs e)
        {
            CopyTextToClipboard();
        }

        /// <summary>
        /// ConnectBefore runs this handler before the TreeView's own handler. Setting RetVal stops
        /// the TreeView's handler, so a right click opens the menu without changing the selection.
        /// </summary>
        [GLib.ConnectBefore]
        private void OnLogTableButtonPressEvent(object o, ButtonPressEventArgs args)
        {
            // Button 3 is the secondary pointer button, usually the right one.
            if ((int) args.Event.Button == 3)
            {
                _rmbMenu.Popup();
                _rmbMenu.ShowAll();
                args.RetVal = true;
            }
        }
		#endregion

        /// <summary>
        /// Opens a calendar window near the pointer, seeded with the current DateTime. The chosen
        /// value is written in full date-time format and run through OnDateTimeEntryActivated, so
        /// it is clamped and reloaded like typed input. Because the value has a time part, the
        /// end-of-day widening for bare dates never applies here. The window is destroyed after
        /// each selection.
        /// </summary>
        private void OnDateTimeActionActivated(object sender, EventArgs e)
        {
            var dateTimeWindow = new DateTimeWindow
            {
                DateTime = DateTime,
                WindowPosition = WindowPosition.Mouse
            };
            
			dateTimeWindow.Show();
            dateTimeWindow.OnDateTimeSelected += (o, eA) =>
            {
                DateTime dateTime = ((DateTimeWindow) o).DateTime;
                dateTimeEntry.Text = dateTime.ToString(_outputDateTimeFormat);
                OnDateTimeEntryActivated(sender, EventArgs.Empty);

                ((DateTimeWindow) o).Destroy();
            };
        }

        /// <summary>
        /// Builds the widgets and actions. toolbar1 holds select-all and copy; hbox1 holds the
        /// label, the date entry and toolbar2 with the calendar and the two sort radio actions; the
        /// scrolled TreeView fills the rest. Handlers are connected at the end, once every widget
        /// they use exists.
        /// </summary>
        protected virtual void Build()
        {
            Stetic.Gui.Initialize(this);
            Stetic.BinContainer binContainer = Stetic.BinContainer.Attach(this);

            UIManager = new Gtk.UIManager();
            var actionGroup = new ActionGroup("Default");

            selectAllAction = new Gtk.Action("selectAllAction", null, null, "gtk-select-all");
            actionGroup.Add(selectAllAction, "<Primary>a");

            copyAction = new Gtk.Action("copyAction", Catalog.GetString("_Copy"), null, "gtk-copy");
            copyAction.ShortLabel = Catalog.GetString("_Copy");
            actionGroup.Add(copyAction, "<Primary>c");

            generateReportAction = new Gtk.Action("generateReportAction", Catalog.GetString("Создать отчёт"), null, "generate-report");
            generateReportAction.ShortLabel = Catalog.GetString("Создать отчёт");
            actionGroup.Add(generateReportAction, null);

            sortAscendingAction = new RadioAction("sortAscendingAction", null, null, "gtk-sort-ascending", 0);
            // An empty list starts a new radio group. Sharing it with the descending action makes
            // the two actions mutually exclusive.
            sortAscendingAction.Group = new GLib.SList(IntPtr.Zero);
            actionGroup.Add(sortAscendingAction, null);

            sortDescendingAction = new RadioAction("sortDescendingAction", null, null, "gtk-sort-descending", 0);
            sortDescendingAction.Group = sortAscendingAction.Group;
            sortDescendingAction.Sensitive = false;
            actionGroup.Add(sortDescendingAction, null);

            DateTimeAction = new Gtk.Action("DateTimeAction", null, null, "cms-calendar");
            actionGroup.Add(DateTimeAction, null);

            UIManager.InsertActionGroup(actionGroup, 0);
            Name = "TorroRen.CMS.PlayLog";

            vbox1 = new VBox();
            vbox1.Name = "vbox1";
            vbox1.Spacing = 6;

            UIManager.AddUiFromString("<ui><toolbar name='toolbar1'><toolitem name='selectAllAction' action='selectAllAction'/><toolitem name='copyAction' action='copyAction'/></toolbar></ui>");
            toolbar1 = (Toolbar)UIManager.GetWidget("/toolbar1");
            toolbar1.Name = "toolbar1";
            toolbar1.ShowArrow = false;
            vbox1.Add(toolbar1);
            var toolbar1Child = (Box.BoxChild)vbox1[toolbar1];
            toolbar1Child.Position = 0;
            toolbar1Child.Expand = false;
            toolbar1Child.Fill = false;

            hbox1 = new HBox();
            hbox1.Name = "hbox1";
            hbox1.Spacing = 6;

            label1 = new Label();
            label1.Name = "label1";
            label1.LabelProp = Catalog.GetString("Начиная с");
            hbox1.Add(label1);
            var label1Child = (Box.BoxChild)hbox1[label1];
            label1Child.Position = 0;
            label1Child.Expand = false;
            label1Child.Fill = false;

            dateTimeEntry = new Entry();
            dateTimeEntry.CanFocus = true;
            dateTimeEntry.Name = "dateTimeEntry";
            dateTimeEntry.IsEditable = true;
            dateTimeEntry.InvisibleChar = '●';
            hbox1.Add(dateTimeEntry);
            var dateTimeEntryChild = (Box.BoxChild)hbox1[dateTimeEntry];
            dateTimeEntryChild.Position = 1;
            dateTimeEntryChild.Expand = false;

            UIManager.AddUiFromString("<ui><toolbar name='toolbar2'><toolitem name='DateTimeAction' action='DateTimeAction'/><toolitem name='sortAscendingAction' action='sortAscendingAction'/><toolitem name='sortDescendingAction' action='sortDescendingAction'/></toolbar></ui>");
            toolbar2 = (Toolbar)UIManager.GetWidget("/toolbar2");
            toolbar2.Name = "toolbar2";
            toolbar2.ShowArrow = false;
            toolbar2.ToolbarStyle = ToolbarStyle.Icons;
            toolbar2.IconSize = IconSize.SmallToolbar;
            hbox1.Add(toolbar2);
            var toolbar2Child = (Box.BoxChild)hbox1[toolbar2];
            toolbar2Child.Position = 2;
            toolbar2Child.Expand = false;
            toolbar2Child.Fill = false;

            vbox1.Add(hbox1);
            var hbox1Child = (Box.BoxChild)vbox1[hbox1];
            hbox1Child.Position = 1;
            hbox1Child.Expand = false;

            GtkScrolledWindow = new ScrolledWindow();
            GtkScrolledWindow.Name = "GtkScrolledWindow";
            GtkScrolledWindow.ShadowType = ShadowType.In;

            LogTable = new TreeView();
            LogTable.CanFocus = true;
            LogTable.Name = "LogTable";
            GtkScrolledWindow.Add(LogTable);

            vbox1.Add(GtkScrolledWindow);
            ((Box.BoxChild)vbox1[GtkScrolledWindow]).Position = 2;

            Add(vbox1);
            if (Child != null)
                Child.ShowAll();

            binContainer.SetUiManager(UIManager);
            Hide();

            selectAllAction.Activated += OnSelectAllActionActivated;
            copyAction.Activated += OnCopyActionActivated;
            // In a radio group, Changed is emitted on every member when the active member changes,
            // so this one connection catches switches in both directions.
            sortDescendingAction.Changed += OnSortChanged;
            DateTimeAction.Activated += OnDateTimeActionActivated;
            dateTimeEntry.Activated += OnDateTimeEntryActivated;
            LogTable.ButtonPressEvent += OnLogTableButtonPressEvent;
            LogTable.RowActivated += OnLogTableRowActivated;
        }
	}
}
