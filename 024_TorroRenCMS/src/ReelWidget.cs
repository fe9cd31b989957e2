/*
 * Lets the user edit a player's media plan of reels in a GTK widget. The left pane lists reels,
 * one row per bundle, above reels resolved from client requests. The right pane shows the chosen
 * reel's schedule entries and a form of dates, hours, weekdays, five-minute slots and block order.
 * Choosing a list row loads its schedule, choosing a schedule row fills the form, and edits mark
 * the form dirty. Apply inserts the form as a new entry, Save rewrites the selected one and Delete
 * removes it; Apply and Save write on a worker thread while GUI events keep being pumped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using System.Text;
using DbLayer.DTO.Requests;
using DbLayer.DTO;
using MediaBase.Core.Entities;
using MediaBase.Core;
using NLog;
using TorroRen.Common;
using System.Threading.Tasks;
using Task = System.Threading.Tasks.Task;
using System.Data.Common;
using TorroRen.CMS.Validators;
using DesignUtils;
using Hyena;

namespace TorroRen.CMS
{
    /// <summary>
    /// The selection lives in _reel and _activePlayerId, and nearly every change handler reads
    /// _reel for its log line. The form widgets start insensitive in Build, and SetAllSensitive
    /// enables them only once a list has rows, so in normal use a reel has been chosen before the
    /// user can touch them.
    /// </summary>
    [System.ComponentModel.ToolboxItem(true)]
    public class ReelWidget : Bin
    {
        /// <summary>
        /// NLog logger for this class; user-facing status text goes to Info, and English traces of
        /// the same events go to Debug.
        /// </summary>
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Short weekday labels indexed like record.Weekdays, Monday at 0 through Sunday at 6.
        /// RenderWeekdaysText reads them by that index, so their order must match the
        /// checkbuttonMo..Su mapping used in UpdateFieldsFromRecord and WriteFieldsToRecord.
        /// </summary>
        private string[] _dayOfWeekShortNames = { "Пн", "Вт", "Ср", "Чт", "Пт", "Сб", "Вс" };

        /// <summary>
        /// Folder the open dialog starts in; it is empty until the first accepted file, after which
        /// it holds the folder of the last accepted dialog.
        /// </summary>
        private string _lastFolder = string.Empty;
		/// <summary>
		/// Player whose media plan is shown. Guid.Empty means none has been chosen yet, and
		/// RefreshReelList does nothing in that state; only the ActivePlayerId setter changes it.
		/// </summary>
		private Guid _activePlayerId = Guid.Empty;

		/// <summary>
		/// Record the form currently edits: the chosen list row, a request row, a freshly added
		/// reel, or a schedule entry after UpdateFieldsFromRecord. Change handlers dereference it
		/// for logging, and WriteFieldsToRecord copies its BundleID into every record it writes.
		/// </summary>
		private ReelRecord _reel;
		/// <summary>
		/// Name-entry text captured on focus-in, so a rename reaches the database only when the
		/// text differs on Enter or on focus-out.
		/// </summary>
		private string _prevName = string.Empty;

		/// <summary>
		/// True while the form holds edits not yet saved; only Dirty reads and writes it, and it
		/// drives the Save action on transitions.
		/// </summary>
		private bool _dirty;

		/// <summary>
		/// One ReelRecord per bundle for the active player, in display order. Reels opened from
		/// files or picked from the mediabase are inserted at index 0 and live only here until
		/// Apply stores a schedule entry for them.
		/// </summary>
		private readonly List<ReelRecord> _reels = new List<ReelRecord>(20);
		/// <summary>
		/// Reels resolved from requests for the lower list; LoadReqsList clears it and rebuilds it
		/// from scratch on every load.
		/// </summary>
		private readonly List<ReqReelRecord> _reqs = new List<ReqReelRecord>(20);

        /// <summary>
        /// When set, archived bundles stay in the reel list and InitReelList adds a toggle column
        /// that archives or restores a bundle; it follows undeleteAction.
        /// </summary>
        private bool _showArchived = false;
        /// <summary>
        /// Requests need both the clients feature and the mediabase, since RegisterReelFromRequest
        /// resolves every request reel through the mediabase and returns at once without it.
        /// </summary>
        private bool RequestsEnabled { get { return AppCMS.EnableClients && AppCMS.EnableMediabase; } }

        /// <summary>
        /// Serves both as the genre filter for loading and choosing mediabase reels and as the
        /// title of the reel list column.
        /// </summary>
        private const string ReelGenre = "Ролик";

        /// <summary>
        /// Placeholder that both date columns of the schedule table show for a system reel, whose
        /// end date is the far sentinel rather than a real range.
        /// </summary>
        private const string NoDate = "--.--.----";

        /// <summary>
        /// Re-entrancy guard for the weekday buttons. Setting a toggle button's Active from code
        /// raises its Clicked handler, which calls back into UpdateWeekDays or the group handlers;
        /// while this flag is set, those calls return at once.
        /// </summary>
        private volatile bool _updatingDays = false;

        /// <summary>
        /// Builds both toolbars from XML in Build; the single action group inserted into it holds
        /// every toolbar action declared below.
        /// </summary>
        private Gtk.UIManager UIManager;
        private Gtk.Action openAction;
        private Gtk.Action applyAction;
        private Gtk.Action saveAction;
        private Gtk.Action deleteAction;
        private Gtk.Action refreshAction;
        private ToggleAction undeleteAction;
        private Gtk.Action selectReelFormMediabase;
        private Gtk.Action editAction;
        private VBox vbox2;
        private HPaned hpaned1;
        private VBox vbox3;
        private Toolbar ReelListToolbar;
        private VBox vbox6;
        private ScrolledWindow GtkScrolledWindow1;
        private TreeView ReelsTreeView;
        private HSeparator hseparator1;
        private Label ReqsLabel;
        private ScrolledWindow GtkScrolledWindow2;
        private TreeView ReqsTreeView;
        private VBox vbox1;
        private Toolbar ReelToolbar;
        private HBox hbox1;
        private Label ReelNameLabel;
        private Entry ReelNameEntry;
        private Entry ReelDurationEntry;
        private HBox hbox6;
        private Label ReelURNLabel;
        private Entry ReelURNEntry;
        private HBox hbox2;
        private VBox vbox4;
        private Label label4;
        private Calendar FromCalendar;
        private Button TodayFromButton;
        private VBox vbox5;
        private Label label5;
        private Calendar ToCalendar;
        private Button TodayToButton;
        private VBox vbox7;
        private CheckButton ReelIsSystem;
        private HBox hbox3;
        private Label label6;
        private ComboBoxEntry TimeBeginEntry;
        private ComboBoxEntry TimeEndEntry;
        private HBox hbox9;
        private VBox vbox8;
        private HBox hbox7;
        private CheckButton checkbuttonMo;
        private CheckButton checkbuttonTu;
        private CheckButton checkbuttonWe;
        private CheckButton checkbuttonTh;
        private CheckButton checkbuttonFr;
        private HBox hbox10;
        private CheckButton checkbuttonAll;
        private CheckButton checkbuttonWork;
        private CheckButton checkbuttonSa;
        private CheckButton checkbuttonSu;
        private HBox hbox4;
        private Label label15;
        private Table table1;
        private CheckButton check;
        private CheckButton check10;
        private CheckButton check15;
        private CheckButton check20;
        private CheckButton check25;
        private CheckButton check30;
        private CheckButton check35;
        private CheckButton check40;
        private CheckButton check45;
        private CheckButton check5;
        private CheckButton check50;
        private CheckButton check55;
        private Label label10;
        private Label label11;
        private Label label12;
        private Label label13;
        private Label label14;
        private Label label16;
        private Label label17;
        private Label label18;
        private Label label19;
        private Label label7;
        private Label label8;
        private Label label9;
        private HBox hbox5;
        private Label label1;
        private SpinButton OrderSpin;
        private ScrolledWindow GtkScrolledWindow;
        private TreeView ScheduleTable;
        private Statusbar reelStatusBar;
        private Label reelStatusLabel;
        private ProgressBar reelStatusProgress;

        // mediabase cache
        static Dictionary<Guid, TrackInfo> _mediabaseReelsCache = new Dictionary<Guid, TrackInfo>();
        /// <summary>
        /// Time of the last cache access; the default DateTime.MinValue makes the very first access
        /// load. Both cache fields are static, so every instance of the widget shares one cache.
        /// </summary>
        static DateTime _mediabaseUpdatedTime;
        /// <summary>
        /// Mediabase reels of the reel genre keyed by track Id, used by UpdateFieldsFromRecord to
        /// show a file name for a GUID URN. With the mediabase off it returns a fresh empty
        /// dictionary on every call, so the lookup finds nothing.
        /// </summary>
        private IDictionary<Guid, TrackInfo> MediabaseReels
        {
            get
            {
                if (AppCMS.EnableMediabase)
                {
                    lock (_mediabaseReelsCache)
                    {
                        // Reload only when more than one minute has passed since the previous
                        // access. Each access restamps the time below, so accesses at 0:00, 0:50
                        // and 1:40 all reuse the load made at 0:00.
                        if (DateTime.Now - _mediabaseUpdatedTime > TimeSpan.FromMinutes(1))
                        {
                            _logger.Info("Загрузка роликов из медиабазы...");
                            _logger.Debug("update mediabase cache");
                            // A new dictionary is built rather than clearing the old one, so a
                            // dictionary handed out earlier keeps its previous contents while the
                            // new one fills.
                            _mediabaseReelsCache = new Dictionary<Guid, TrackInfo>();
                            var mediabase = AppCMS.Mediabase;
                            // Count is int.MaxValue so the genre filter has no practical limit;
                            // Add throws ArgumentException if Filter ever yields two tracks with
                            // the same Id.
                            var filter = new FilterCriteria() { Genre = ReelGenre, Count = int.MaxValue };
                            foreach (var info in mediabase.Filter(filter))
                                _mediabaseReelsCache.Add(info.Id, info);
                            _logger.Debug("update mediabase cache done, loaded {0} reels", _mediabaseReelsCache.Count);

                            var status = string.Format("Загружено {0} роликов из медиабазы", _mediabaseReelsCache.Count);
                            _logger.Info(status);
                        }
                        _mediabaseUpdatedTime = DateTime.Now;
                        return _mediabaseReelsCache;
                    }
                }
                return new Dictionary<Guid,TrackInfo>();
            }
        }

		/// <summary>
		/// Write-only. Assigning the current id does nothing; a new id reloads the reel list,
		/// putting the cursor on the current reel's bundle if that bundle exists for the new player
		/// and on the first row otherwise, then reloads the request list.
		/// </summary>
		public Guid ActivePlayerId 
		{
			set
			{
				if (_activePlayerId != value)
				{
					_activePlayerId = value;
                    LoadReelList(_reel == null ? Guid.Empty : _reel.BundleID);
                    LoadReqsList();
				}
			}
		}

		/// <summary>
		/// Build creates the widgets and wires toolbar, list and weekday events; the handlers
		/// attached here cover the name entry, calendars, time combos, five-minute checks and order
		/// spin. The lists are set up only after every handler is attached.
		/// </summary>
		public ReelWidget ()
		{
			this.Build ();
		    ReelNameEntry.Activated += OnReelNameEntryActivated;
		    ReelNameEntry.FocusOutEvent += OnReelNameEntryFocusOutEvent;
		    ReelNameEntry.FocusInEvent += OnReelNameEntryFocusInEvent;
            FromCalendar.DaySelected += OnFromCalendarDaySelected;
            TodayFromButton.Clicked += OnTodayFromButtonClicked;
            ToCalendar.DaySelected += OnToCalendarDaySelected;
            TodayToButton.Clicked += OnTodayToButtonClicked;
            ReelIsSystem.Toggled += OnReelIsSystemToggled;
            TimeBeginEntry.Changed += OnTimeBeginEntryChanged;
            TimeEndEntry.Changed += OnTimeEndEntryChanged;
            check55.Toggled += OnCheck55Toggled;
            check50.Toggled += OnCheck50Toggled;
            check5.Toggled += OnCheck5Toggled;
            check45.Toggled += OnCheck45Toggled;
            check40.Toggled += OnCheck40Toggled;
            check35.Toggled += OnCheck35Toggled;
            check30.Toggled += OnCheck30Toggled;
            check25.Toggled += OnCheck25Toggled;
            check20.Toggled += OnCheck20Toggled;
            check15.Toggled += OnCheck15Toggled;
            check10.Toggled += OnCheck10Toggled;
            check.Toggled += OnCheckToggled;
            OrderSpin.Changed += OnOrderSpinChanged;

			InitReelList ();
            // Without requests the request list never gets a model or columns; instead its label
            // and scrolled window are hidden.
            if (RequestsEnabled)
            {
                InitReqsList();
            }
            else
            {
                // The hiding is queued with Application.Invoke, so it runs on the GTK main loop
                // after the constructor has returned rather than at this point.
                Application.Invoke((s, e) =>
                {
                    ReqsLabel.Visible = false;
                    GtkScrolledWindow2.Visible = false;
                });
            }
            if (!AppCMS.EnableMediabase)
            {
                Application.Invoke((s, e) => 
                {
                    selectReelFormMediabase.Visible = false;
                });
            }

			// Starting state: nothing chosen and nothing to save. The lists stay empty until
			// ActivePlayerId is first set to a non-empty player.
			_dirty = false;
			_reel = null;
		}

		/// <summary>
		/// True when the upper reel list has a selected row. Dirty and the schedule cursor handler
		/// use it to keep Save and Delete off while a request is chosen, because choosing a request
		/// unselects this list.
		/// </summary>
		bool IsReelsSelected ()
		{
			return ReelsTreeView.Selection.CountSelectedRows () > 0;
		}

        /// <summary>
        /// Counterpart of IsReelsSelected for the request list.
        /// </summary>
        bool IsReqsSelected()
        {
            return ReqsTreeView.Selection.CountSelectedRows() > 0;
        }

		/// <summary>
		/// Resets the reel list to one column of names, plus an archive toggle column when
		/// _showArchived is set, and rebuilds the schedule table. It runs again each time the
		/// archive toggle flips, so all existing columns are removed first.
		/// </summary>
		void InitReelList ()
		{
			// A new store discards any earlier rows; LoadReels fills it from _reels with one
			// ReelRecord object per row.
			ReelsTreeView.Model = new ListStore (typeof (ReelRecord));

		    while (ReelsTreeView.Columns.Length > 0)
		    {
                ReelsTreeView.RemoveColumn(ReelsTreeView.Columns[0]);
		    }

			AddColumn (ReelsTreeView, ReelGenre, RendeReelNameText);
            if (_showArchived)
            {
                // The toggle column does not expand, leaving the width to the names; its Toggled
                // event writes the archive flag straight to the database through
                // OnArchivedToggled.
                TreeViewColumn column = new TreeViewColumn { Title = "Архивный" };
                CellRendererToggle toggleRenderer = new CellRendererToggle();
                column.PackStart(toggleRenderer, true);
                column.Expand = false;
                column.SetCellDataFunc(toggleRenderer, RenderArchivedToggle);
                toggleRenderer.Toggled += OnArchivedToggled;

				ReelsTreeView.AppendColumn(column);
			}
            InitScheduleTable();
		}

        /// <summary>
        /// Same single-name-column setup for the request list. It is called only when requests are
        /// enabled, so otherwise ReqsTreeView.Model stays unset and LoadReqs is never reached.
        /// </summary>
        void InitReqsList()
        {
            ReqsTreeView.Model = new ListStore(typeof(ReqReelRecord));

            while (ReqsTreeView.Columns.Length > 0)
            {
                ReqsTreeView.RemoveColumn(ReqsTreeView.Columns[0]);
            }

            AddColumn(ReqsTreeView, ReelGenre, RendeReelReqText);
        }

	    /// <summary>
	    /// Seven text columns over one ReelRecord object per row; each cell function formats a
	    /// single field of that object, so the store holds records rather than strings.
	    /// </summary>
	    void InitScheduleTable ()
		{
			ScheduleTable.Model = new ListStore (typeof(ReelRecord));

            while (ScheduleTable.Columns.Length > 0)
	        {
                ScheduleTable.RemoveColumn(ScheduleTable.Columns[0]);
	        }

			AddColumn (ScheduleTable, "C даты", RenderDateFromText);
			AddColumn (ScheduleTable, "По дату", RenderDateToText);
			AddColumn (ScheduleTable, "Дни недели", RenderWeekdaysText);
			AddColumn (ScheduleTable, "Начало", RenderTimeFromText);
			AddColumn (ScheduleTable, "Окончание", RenderTimeToText);
			AddColumn (ScheduleTable, "Пятиминутки", Render5MinText);
			AddColumn (ScheduleTable, "№ в блоке", RenderOrderText);
		}

		/// <summary>
		/// Rebuilds _reels from the database for the active player and redraws the list, putting
		/// the cursor on cursorBundleId when present. Only DbException is caught and reported; any
		/// other failure propagates to the caller.
		/// </summary>
		void LoadReelList (Guid cursorBundleId)
		{
            try
            {
                _reels.Clear ();

                _logger.Debug("Loading reels");
                var status = string.Format("Загрузка роликов...");
                _logger.Info(status);

                // Records are grouped by bundle and the first record of each group stands for it,
                // so a bundle with five schedule entries shows as one row. That first record's
                // Archived flag decides whether the bundle is hidden while archived rows are off.
                foreach (var reel in from reelgroup in (from rgr in AppCMS.Db.Reels.GetReelRecordsByPlayer(_activePlayerId).GroupBy (r => r.BundleID) select new { Reel = rgr })
                                     let reel = reelgroup.Reel.First()
                                     where !reel.Archived || _showArchived
                                     select reel)
                {
                    _reels.Add (new ReelRecord (reel));
                }

                status = string.Format("Загружено {0} роликов", _reels.Count);
                _logger.Info(status);

                // Filling the view moves the cursor, which loads the selected reel's schedule
                // through OnReelsTreeViewCursorChanged.
                LoadReels (cursorBundleId);

                _logger.Debug("Loading reels done, loaded {0}", _reels.Count);
            }
            catch (DbException ex)
            {
                AppCMS.ReportError (ex);
            }
		}

        /// <summary>
        /// Resolves each request of the active player into a ReqReelRecord and shows them. Requests
        /// with an empty RequestID are skipped, and requests whose reel the mediabase cannot
        /// resolve are dropped inside RegisterReelFromRequest.
        /// </summary>
        void LoadReqsList()
        {
            try
            {
                _reqs.Clear();

                _logger.Debug("Loading requests");
                var status = string.Format("Загрузка запросов...");
                _logger.Info(status);

                // Формируем список запросов
                foreach (var req in AppCMS.Rm.GetRequests(_activePlayerId).Where(req => req.RequestID != Guid.Empty))
                {
                    // Each call may add one entry to _reqs; if the mediabase is off, every call
                    // returns at once and the list stays empty.
                    RegisterReelFromRequest(req);
                }

                // Загружаем список запросов
                if (RequestsEnabled)
                {
                    // The request store exists only when requests are enabled, so drawing is
                    // skipped otherwise even though _reqs may have been filled above.
                    LoadReqs();
                    status = string.Format("Загружено {0} запросов", _reqs.Count);
                    _logger.Info(status);

                    _logger.Debug("Loading reels done, loaded {0}", _reqs.Count);
                }
            }
            catch (DbException ex)
            {
                AppCMS.ReportError(ex);
            }
        }

		/// <summary>
		/// Redraws the list from _reels without choosing a row, so the form stays cleared and no
		/// schedule loads until the user picks one; used after mediabase reels are added.
		/// </summary>
		void LoadReels ()
		{
			try
			{
				// The form is turned off while the store is rebuilt and turned back on only if
				// there is at least one reel.
				SetAllSensitive(false);

				ReelNameEntry.Text = string.Empty;
				ReelURNEntry.Text = string.Empty;
                ReelDurationEntry.Text = string.Empty;

				var m = (ListStore) ReelsTreeView.Model;

				m.Clear ();
				foreach (var rec in _reels) 
				{
					m.AppendValues (rec);
				}

				SetAllSensitive (_reels.Count > 0);
			}
			catch (DbException ex) 
			{
				AppCMS.ReportError (ex);
			}
		}

		/// <summary>
		/// Same redraw as the parameterless LoadReels, then places the cursor on the row whose
		/// BundleID equals cursorBundleId. If several rows share that bundle, the last one wins
		/// because the loop keeps overwriting cursor.
		/// </summary>
		void LoadReels (Guid cursorBundleId)
		{
			try
			{
				SetAllSensitive(false);

				ReelNameEntry.Text = string.Empty;
				ReelURNEntry.Text = string.Empty;
                ReelDurationEntry.Text = string.Empty;

				var m = (ListStore) ReelsTreeView.Model;

				m.Clear ();

				var cursorFound = false;
				var cursor = TreeIter.Zero;
				foreach (var rec in _reels) 
				{
					var i = m.AppendValues (rec);
					if (rec.BundleID == cursorBundleId)
					{
						cursor = i;
						cursorFound = true;
					}
				}

				// With an empty list no cursor is set and the form stays off. An unknown bundle
				// id, including Guid.Empty, falls back to the first row.
				if (_reels.Count > 0) 
				{
					if (!cursorFound)
					{
						cursorFound = m.GetIterFirst(out cursor);
					}

					if (cursorFound) 
					{
						var p = ReelsTreeView.Model.GetPath (cursor);
						// SetCursor raises CursorChanged, which makes the row's record _reel and
						// loads its schedule.
						ReelsTreeView.SetCursor (p, ReelsTreeView.Columns[0], false);
					}
				}

				SetAllSensitive (_reels.Count > 0);
			}
			catch (DbException ex) 
			{
				AppCMS.ReportError (ex);
			}
		}

        /// <summary>
        /// Redraws the request list. Only when there are no reels at all does it select the first
        /// request and enable the form, so the schedule pane shows that request instead of staying
        /// empty.
        /// </summary>
        void LoadReqs()
        {
            try
            {
                var m = (ListStore)ReqsTreeView.Model;

                m.Clear();
                foreach (var rec in _reqs)
                {
                    m.AppendValues(rec);
                }

                TreeIter cursor;
                // With at least one reel, the reel list keeps the cursor and the request list is
                // shown without a selection.
                if (_reels.Count == 0 && _reqs.Count > 0 && m.GetIterFirst(out cursor))
                {
                    ReqsTreeView.SetCursor(m.GetPath(cursor), ReqsTreeView.Columns[0], false);
                    SetAllSensitive(true);
                }
            }
            catch (DbException ex)
            {
                AppCMS.ReportError(ex);
            }
        }

		/// <summary>
		/// Fills the schedule table with every stored entry of the reel's bundle for this player
		/// and selects the first, which fills the form through OnScheduleTableCursorChanged.
		/// </summary>
		void LoadReelSchedule (ReelRecord reel)
		{
		    // A null reel is refused outright instead of clearing the table.
		    if (reel == null)
		    {
		        throw new ArgumentNullException("reel");
		    }

			var model = (ListStore) ScheduleTable.Model;
			model.Clear();

			foreach (var record in AppCMS.Db.Reels.GetReelRecords(_activePlayerId, reel.BundleID))
			{
				model.AppendValues (new ReelRecord(record));
			}

			TreeIter iter;
			if (model.GetIterFirst(out iter))
			{
				ScheduleTable.SetCursor (ScheduleTable.Model.GetPath (iter), ScheduleTable.Columns[0], false);
			}
			else
			{
                // A bundle with no entries yet, such as one just opened from a file, has no row to
                // select, so the form is filled from the list record itself and Delete is turned
                // off since there is no stored entry to remove.
                UpdateFieldsFromRecord (reel);
                deleteAction.Sensitive = false;
			}
		}

        /// <summary>
        /// Shows a request's schedule as ReelRecord rows built in memory from the request, not read
        /// from the Reels table; nothing here writes to the database.
        /// </summary>
        void LoadReqSchedule(ReqReelRecord reel)
        {
            if (reel == null)
            {
                throw new ArgumentNullException("reel");
            }

            var model = (ListStore)ScheduleTable.Model;
            model.Clear();

            var requestId = reel.RequestID;
            // The request is fetched again by id, so the rows reflect its current schedule rather
            // than data cached in _reqs.
            var request = AppCMS.Rm.GetRequest(requestId);

            foreach (var req in request.Schedule)
            {
                // Each request slot becomes a record carrying the slot's own id, dates, hours,
                // weekdays and five-minute mask, the request's name and URI, the reel's bundle and
                // duration, and a fixed PlayOrder of 100.
                var record = new ReelRecordData()
                    {
                        ReelRecordID = req.RequestReelID,
                        BundleID = reel.BundleID,
                        PlayerID = _activePlayerId,
                        Name = request.Name,
                        Start = req.Start,
                        End = req.End,
                        StartTimeS = req.StartTimeS,
                        EndTimeS = req.EndTimeS,
                        PlayOrder = 100,
                        Weekdays = req.WeekDays,
                        Min5Mask = req.Min5Mask,
                        Archived = false,
                        URN = request.URI,
                        DurationMs = (long)reel.Duration.TotalMilliseconds
                    };
                model.AppendValues(new ReelRecord(record));
            }

            TreeIter iter;
            if (model.GetIterFirst(out iter))
            {
                ScheduleTable.SetCursor(ScheduleTable.Model.GetPath(iter), ScheduleTable.Columns[0], false);
            }
            else
            {
                UpdateFieldsFromRecord(reel);
            }
            // Delete stays off for request rows in every case, whether or not the schedule
            // produced any rows.
            deleteAction.Sensitive = false;
        }

        /// <summary>
        /// Finds the bundle registered under urn or creates one: a new bundle id is inserted, a
        /// design is created from the file path and tied to it, and the bundle is read back. For an
        /// existing bundle the design returned is its first one, or null if it has none.
        /// </summary>
        static BundleData GetFileBundle(string urn, string filename, out DesignData design)
        {
            var bundle = AppCMS.Db.Bundles.GetReelByUrn(urn);
            if (bundle != null)
            {
                design = AppCMS.Db.Designs.GetDesignsByBundle(bundle.BundleID).FirstOrDefault();
            }
            else
            {
                var id = Guid.NewGuid();
                AppCMS.Db.Bundles.InsertReel(id, urn);

                // new Uri needs an absolute path, such as the file chooser's Filename; a relative
                // path throws UriFormatException.
                design = DesignUtils.DesignUtils.CheckAndCreateDesign(AppCMS.Db, new Uri(filename), id);
                bundle = AppCMS.Db.Bundles.GetBundle(id);
            }
            return bundle;
        }

		/// <summary>
		/// Adds a reel from a local file to the top of the list and selects it, taking its schedule
		/// settings from whatever the form shows. Only the bundle and design are written here; the
		/// schedule entry is stored when Apply is pressed.
		/// </summary>
		void RegisterReelFromFile (string reelName) 
		{
			try 
			{
                var status = string.Format("Загрузка ролика из файла {0}", reelName);
                _logger.Info(status);

                _logger.Debug("Loading reel data {0}", reelName);
                // The URN derived from the file is the lookup key, so reopening the same file
                // reuses its bundle instead of inserting another.
                var urn = DesignUtils.DesignUtils.GetDesignURN(reelName);
                _logger.Debug("Reel URN {0}", urn);

                DesignData design;
                var bundle = GetFileBundle(urn, reelName, out design);

                _logger.Debug("Loading bundle {0} [{1}]", bundle.Name, bundle.BundleID);
                // An archived bundle is restored, so reopening its file brings it back into the
                // normal list.
                AppCMS.Db.Bundles.UpdateArchive(bundle.BundleID, false);

			    // Duration comes from the design's milliseconds, e.g. 30000 ms becomes a TimeSpan
			    // of 30 seconds and shows as 00:30.
			    _reel = new ReelRecord(urn, TimeSpan.FromMilliseconds(design.DurationMs))
					    {
						    BundleID = bundle.BundleID,
						    Name =
							    bundle.Name
					    };
                // WriteFieldsToRecord reads _reel.BundleID, so _reel must already be the new
                // record. Its TimeSpan.Parse can throw FormatException, which this method does not
                // catch.
                WriteFieldsToRecord(_reel);

                _reels.Insert(0, _reel);
                // Reloading with the new bundle id selects it, which loads its (possibly empty)
                // schedule and fills the form from it.
                LoadReels(_reel.BundleID);
                Dirty(true);

			    status = string.Format("Загрузка ролика из файла {0} завершена", reelName);
			    _logger.Info(status);
                _logger.Debug("Loading reel data {0} done", reelName);
			} 
			catch (DbException ex) 
			{
				AppCMS.ReportError (ex);
			}
		}

        /// <summary>
        /// Turns one request into a list entry when the mediabase resolves its URI to a bundle. The
        /// entry gets a fresh ReelRecordID on every load, so ids differ between reloads.
        /// </summary>
        void RegisterReelFromRequest(Request req)
        {
            if (!AppCMS.EnableMediabase)
            {
                _logger.Warn("Can't RegisterReelFromRequest: no mediabse configured");
                return;
            }
            try
            {
                _logger.Debug("Loading reel from request: {0} [{1}]", req.Name, req.URI);

                DesignData design;
                // Returns the bundle and its design for the request's URI and name, or null when
                // nothing matches.
                var bundle = DesignUtils.ReelUtils.GetMediabaseBundle(AppCMS.Db, AppCMS.Mediabase, req.URI, req.Name, out design);
                if (bundle != null)
                {
                    var reel = new ReqReelRecord(new ReelRecordData()
                                                {
                                                    ReelRecordID = Guid.NewGuid(),
                                                    BundleID = bundle.BundleID,
                                                    PlayerID = _activePlayerId,
                                                    Name = req.Name,
                                                    Archived = false,
                                                    URN = req.URI,
                                                    DurationMs = design.DurationMs,
                                                }, req.Status);
                    // RequestID is kept so LoadReqSchedule can fetch the request's schedule later.
                    reel.RequestID = req.RequestID;
                    _reqs.Add(reel);

                    _logger.Debug("Loaded mediabase reel from request: {0} [{1}]", reel.Name, reel.BundleID);
                }
                else
                {
                    _logger.Debug("No mediabase reel found for request request: {0} [{1}]", req.Name, req.URI);
                }
            }
            catch (ApplicationException ex)
            {
                // Only ApplicationException is caught and logged, so one unresolved request is
                // skipped while the rest still load; any other exception reaches LoadReqsList,
                // which reports only DbException.
                _logger.Error("Не удалось добавить в список " + req.URI, ex);
            }
        }

		/// <summary>
		/// Flips the archive flag on the toggled row's record and writes it to the bundle at once,
		/// without Apply or Save. The row stays visible because this column exists only while
		/// archived rows are shown.
		/// </summary>
		void OnArchivedToggled (object o, ToggledArgs args) 
		{
		    if (o is CellRendererToggle)
		    {
				var model = (ListStore) ReelsTreeView.Model;
				TreeIter iter;
				// args.Path is the row path as a string, e.g. "3" for the fourth row of this flat
				// list.
				if (model.GetIterFromString (out iter, args.Path))
				{
					var rec = (ReelRecord) model.GetValue (iter, 0);
					rec.Archived = !rec.Archived;
					try 
					{
						AppCMS.Db.Bundles.UpdateArchive (rec.BundleID, rec.Archived);
                        var status = string.Format("Для ролика {0} [{1}] изменилось свойство Archived {2} (было {3})",
                            rec.Name, rec.BundleID, rec.Archived, !rec.Archived);
                        _logger.Info(status);
                        _logger.Debug("For reel {0} [{1}] Archived changed from {3} to {2}",
                            rec.Name, rec.BundleID, rec.Archived, !rec.Archived);
					}
					catch (DbException ex)
					{
						AppCMS.ReportError (ex);
					}
				}
			}
		}

	    /// <summary>
	    /// Appends an expanding text column whose cells func draws from the row object; every list
	    /// in this widget stores one object column at index 0 for these functions to read.
	    /// </summary>
	    void AddColumn (TreeView tree, string title, TreeCellDataFunc func)
		{
			var column = new TreeViewColumn {Title = title};
			var renderer = new CellRendererText();
			column.PackStart(renderer, true);
			column.Expand = true;
			column.SetCellDataFunc(renderer, func);
			tree.AppendColumn(column);
		}

		/// <summary>
		/// Renames the current reel's bundle in the database and moves the reel to the top of the
		/// list. An empty name, no chosen reel, or a name equal to the current one leaves
		/// everything unchanged.
		/// </summary>
		void UpdateReelName (string name)
		{
			if (name != string.Empty && _reel != null && _reel.Name != name) 
			{
                try
                {
                    var status = string.Format("Для ролика {0} [{1}] изменилось название {2}", _reel.Name,
                        _reel.BundleID, name);
                    _logger.Info(status);
                    _logger.Debug("Reel {0} [{1}] renamed to {2}", _reel.Name, _reel.BundleID, name);

                    AppCMS.Db.Bundles.UpdateName(_reel.BundleID, name);
                    _reel.Name = name;
                    // Every list entry of the bundle is removed and the current record reinserted
                    // at index 0, so the renamed reel appears once, first.
                    _reels.RemoveAll (p => p.BundleID == _reel.BundleID);
                    _reels.Insert(0, _reel);
                }
                catch (DbException ex)
                {
                    AppCMS.ReportError (ex);
                }

			    // Reloading selects the renamed bundle and redraws the list from _reels; it runs
			    // after a reported database error as well.
			    LoadReels (_reel.BundleID);
			}
		}

		/// <summary>
		/// Shows record in the form and makes it _reel. Setting each widget raises its change
		/// handler, which logs against _reel and calls Dirty(true), so callers that only display a
		/// record clear the dirty flag afterwards.
		/// </summary>
		void UpdateFieldsFromRecord (ReelRecord record)
		{
            var status = string.Format("Загрузка данных ролика {0}", record.Name);
            _logger.Info(status);
            _logger.Debug("Loading reel data {0}", record.Name);
			// The raw URN is shown first; if it parses as a GUID known to the mediabase cache, it
			// is replaced by the track's file name followed by the URN in parentheses.
			ReelURNEntry.Text = record.URN;
			Guid urn;
			if (Guid.TryParse (record.URN, out urn) && MediabaseReels.ContainsKey (urn))
			{
				ReelURNEntry.Text = string.Format("{0} ({1})", MediabaseReels[urn].FileName, record.URN);
			}

			// _reel is set before the widgets change so the change handlers raised below log
			// against this record, not the previous one.
			_reel = record;

		    ReelNameEntry.Text = record.Name;
            // Only minutes and seconds are shown, e.g. 90 seconds shows as 01:30; a reel of an
            // hour or more shows only the part past its whole hours.
            ReelDurationEntry.Text = record.Duration.ToString(@"mm\:ss");
			FromCalendar.Date = record.FromDate;
			ToCalendar.Date = record.ToDate;
            FromCalendar.Date = record.FromDate;
            ToCalendar.Date = record.ToDate;
            // A system reel is recognised only by its end date equalling the date of the largest
            // 32-bit time_t, the same value WriteFieldsToRecord stores while the box is checked.
            ReelIsSystem.Active = record.ToDate == DateTimeUtil.FromTimeT(int.MaxValue).Date;
            TimeBeginEntry.Entry.Text = record.FromTime.ToString(@"hh\:mm");
            TimeEndEntry.Entry.Text = record.ToTime.ToString(@"hh\:mm");
            // FiveMinute index i stands for minute 5*i of every hour: check is 0, check5 is 1, and
            // so on up to check55 at 11.
            check.Active = record.FiveMinute[0];
            check5.Active = record.FiveMinute[1];
            check10.Active = record.FiveMinute[2];
            check15.Active = record.FiveMinute[3];
            check20.Active = record.FiveMinute[4];
            check25.Active = record.FiveMinute[5];
            check30.Active = record.FiveMinute[6];
            check35.Active = record.FiveMinute[7];
            check40.Active = record.FiveMinute[8];
            check45.Active = record.FiveMinute[9];
            check50.Active = record.FiveMinute[10];
            check55.Active = record.FiveMinute[11];
			OrderSpin.Value = record.Order;
			// Weekdays index 0 is Monday through 6 for Sunday, the same order as
			// _dayOfWeekShortNames.
			checkbuttonMo.Active = record.Weekdays[0];
			checkbuttonTu.Active = record.Weekdays[1];
			checkbuttonWe.Active = record.Weekdays[2];
			checkbuttonTh.Active = record.Weekdays[3];
			checkbuttonFr.Active = record.Weekdays[4];
			checkbuttonSa.Active = record.Weekdays[5];
			checkbuttonSu.Active = record.Weekdays[6];
            // The group buttons are derived: Mon–Fri is on only when all five weekdays are, and
            // the whole week only when those and both weekend days are.
            checkbuttonWork.Active = record.Weekdays[0] && record.Weekdays[1] && record.Weekdays[2] && record.Weekdays[3] && record.Weekdays[4];
            checkbuttonAll.Active = checkbuttonWork.Active && record.Weekdays[5] && record.Weekdays[6];

            status = string.Format("Загрузка данных ролика {0} завершена", record.Name);
            _logger.Info(status);
            _logger.Debug("Loading reel data {0} done", record.Name);
		}

		/// <summary>
		/// Copies the form into record, taking BundleID from _reel and the player from
		/// _activePlayerId. TimeSpan.Parse throws FormatException on text that is not a time, which
		/// Apply and Save catch before touching the database.
		/// </summary>
		void WriteFieldsToRecord (ReelRecord record)
		{
		    record.BundleID = _reel.BundleID;
		    record.PlayerID = _activePlayerId;
			record.FromDate = FromCalendar.Date;
            // A system reel ends on the sentinel date; otherwise the end is the last second of the
            // chosen day, e.g. a chosen day D becomes D 23:59:59, so that whole day is included.
            record.ToDate = ReelIsSystem.Active
                                ? DateTimeUtil.FromTimeT(int.MaxValue).Date
                                : ToCalendar.Date.AddDays(1).AddSeconds(-1);
		    record.FromTime = TimeSpan.Parse (TimeBeginEntry.Entry.Text);
			record.ToTime = TimeSpan.Parse (TimeEndEntry.Entry.Text);
			// The spin keeps the value within 0..100, the range set in Build.
			record.Order = OrderSpin.ValueAsInt;
			record.Weekdays[0] = checkbuttonMo.Active;
			record.Weekdays[1] = checkbuttonTu.Active;
			record.Weekdays[2] = checkbuttonWe.Active;
			record.Weekdays[3] = checkbuttonTh.Active;
			record.Weekdays[4] = checkbuttonFr.Active;
			record.Weekdays[5] = checkbuttonSa.Active;
			record.Weekdays[6] = checkbuttonSu.Active;
			record.FiveMinute[0] = check.Active;
			record.FiveMinute[1] = check5.Active;
			record.FiveMinute[2] = check10.Active;
			record.FiveMinute[3] = check15.Active;
			record.FiveMinute[4] = check20.Active;
			record.FiveMinute[5] = check25.Active;
			record.FiveMinute[6] = check30.Active;
			record.FiveMinute[7] = check35.Active;
			record.FiveMinute[8] = check40.Active;
			record.FiveMinute[9] = check45.Active;
			record.FiveMinute[10] = check50.Active;
			record.FiveMinute[11] = check55.Active;
		}

		/// <summary>
		/// Enables or disables the whole form and Apply together. The date widgets also stay off
		/// while the system box is checked, since a system reel has no date range; Save and Delete
		/// are managed elsewhere.
		/// </summary>
		void SetAllSensitive (bool flag) 
		{
			ReelNameEntry.Sensitive = flag;
            ReelIsSystem.Sensitive = flag;
			ToCalendar.Sensitive = flag && !ReelIsSystem.Active;
			FromCalendar.Sensitive = flag && !ReelIsSystem.Active;
			TodayFromButton.Sensitive = flag && !ReelIsSystem.Active;
			TodayToButton.Sensitive = flag && !ReelIsSystem.Active;
			TimeBeginEntry.Sensitive = flag;
			TimeEndEntry.Sensitive = flag;
			checkbuttonMo.Sensitive = flag;
			checkbuttonTu.Sensitive = flag;
			checkbuttonWe.Sensitive = flag;
			checkbuttonTh.Sensitive = flag;
			checkbuttonFr.Sensitive = flag;
			checkbuttonSa.Sensitive = flag;
			checkbuttonSu.Sensitive = flag;
            checkbuttonWork.Sensitive = flag;
            checkbuttonAll.Sensitive = flag;
            check.Sensitive = flag;
            check5.Sensitive = flag;
            check10.Sensitive = flag;
            check15.Sensitive = flag;
            check20.Sensitive = flag;
            check25.Sensitive = flag;
            check30.Sensitive = flag;
            check35.Sensitive = flag;
            check40.Sensitive = flag;
            check45.Sensitive = flag;
            check50.Sensitive = flag;
            check55.Sensitive = flag;
			applyAction.Sensitive = flag;
			OrderSpin.Sensitive = flag;
		}

		/// <summary>
		/// Tracks unsaved edits and drives Save. Save is re-evaluated only on a clean-to-dirty
		/// change, and only then enabled if both a list reel and a schedule entry are selected;
		/// staying dirty leaves Save as it was, and going clean turns it off.
		/// </summary>
		void Dirty (bool dirty)
		{
			if (_dirty != dirty) 
			{
				if (dirty)
				{
					// Request rows never enable Save, because choosing one unselects the reel list
					// and IsReelsSelected is then false.
					saveAction.Sensitive = IsReelsSelected() && ScheduleTable.Selection.CountSelectedRows() > 0;
				}
				else
				{
					saveAction.Sensitive = false;
				}
			}

			_dirty = dirty;
		}

		void RefreshReelList ()
		{
			// Without a chosen player there is nothing to query, so refreshing does nothing.
			if (_activePlayerId != Guid.Empty)
			{
			    // With no reel chosen (an empty list, e.g. before a paste) the list still reloads.
			    LoadReelList (_reel == null ? Guid.Empty : _reel.BundleID);
                LoadReqsList();
            }
		}

        /// <summary>
        /// Request rows are tinted light blue until the request is handled and drawn on white
        /// afterwards.
        /// </summary>
        void RendeReelReqText(TreeViewColumn column, CellRenderer cell, TreeModel model, TreeIter iter)
        {
            var treeModelRow = model.GetValue(iter, 0);
            var renderer = cell as CellRendererText;
            var song = treeModelRow as ReqReelRecord;
            if (song != null && renderer != null)
            {
                renderer.Text = song.Name;
                renderer.Background = song.ReqHandled ? "white" : "#87CCFA";
            }
        }

		/// <summary>
		/// Rows that are not ReelRecord, or a renderer that is not a text renderer, leave the cell
		/// unchanged because the casts yield null.
		/// </summary>
		void RendeReelNameText(TreeViewColumn column, CellRenderer cell, TreeModel model, TreeIter iter)
		{
			var treeModelRow = model.GetValue(iter, 0);
			var renderer = cell as CellRendererText;
			var song = treeModelRow as ReelRecord;
			if (song != null && renderer != null)
			{
				renderer.Text = song.Name;
			}
		}

        /// <summary>
        /// Both date columns show the NoDate placeholder for system reels; other reels show a
        /// day.month.year date with two-digit day and month.
        /// </summary>
        void RenderDateFromText(TreeViewColumn column, CellRenderer cell, TreeModel model, TreeIter iter)
        {
            var val = model.GetValue(iter, 0);
            var renderer = cell as CellRendererText;
            var reel = val as ReelRecord;
            if (reel != null && renderer != null)
            {
                renderer.Text = reel.ToDate == DateTimeUtil.FromTimeT(int.MaxValue).Date ? NoDate : reel.FromDate.ToString("dd.MM.yyyy");
            }
        }

        /// <summary>
        /// The end shows only its day; the 23:59:59 time that WriteFieldsToRecord adds is not part
        /// of the format.
        /// </summary>
        void RenderDateToText(TreeViewColumn column, CellRenderer cell, TreeModel model, TreeIter iter)
        {
            var val = model.GetValue(iter, 0);
            var renderer = cell as CellRendererText;
            var reel = val as ReelRecord;
            if (reel != null && renderer != null)
            {
                renderer.Text = reel.ToDate == DateTimeUtil.FromTimeT(int.MaxValue).Date ? NoDate : reel.ToDate.ToString("dd.MM.yyyy");
            }
        }

		/// <summary>
		/// Hours and minutes, e.g. a FromTime of 9 hours shows as 09:00.
		/// </summary>
		void RenderTimeFromText(TreeViewColumn column, CellRenderer cell, TreeModel model, TreeIter iter)
		{
			var val = model.GetValue(iter, 0);
			var renderer = cell as CellRendererText;
			var reel = val as ReelRecord;
			if (reel != null && renderer != null)
			{
				renderer.Text = reel.FromTime.ToString(@"hh\:mm");
			}
		}

		void RenderTimeToText(TreeViewColumn column, CellRenderer cell, TreeModel model, TreeIter iter)
		{
			var val = model.GetValue(iter, 0);
			var renderer = cell as CellRendererText;
			var reel = val as ReelRecord;
			if (reel != null && renderer != null)
			{
				renderer.Text = reel.ToTime.ToString(@"hh\:mm");
			}
		}

		/// <summary>
		/// The position within the block as an integer, 0..100 when set through the form; request
		/// rows always show 100.
		/// </summary>
		void RenderOrderText(TreeViewColumn column, CellRenderer cell, TreeModel model, TreeIter iter)
		{
			var val = model.GetValue(iter, 0);
			var renderer = cell as CellRendererText;
			var reel = val as ReelRecord;
			if (reel != null && renderer != null)
			{
				renderer.Text = reel.Order.ToString ();
			}
		}

		/// <summary>
		/// Joins the short names of the set days with single spaces and drops the trailing space,
		/// e.g. Monday and Sunday set give "Пн Вс"; with no day set the cell is empty.
		/// </summary>
		void RenderWeekdaysText(TreeViewColumn column, CellRenderer cell, TreeModel model, TreeIter iter)
		{
			var val = model.GetValue(iter, 0);
			var renderer = cell as CellRendererText;
			var reel = val as ReelRecord;
			if (reel != null)
			{
                var sb = new StringBuilder();
                for (var i = 0; i < 7; i++)
				{
					if (reel.Weekdays[i])
					{
                        sb.Append(_dayOfWeekShortNames[i]);
                        sb.Append(" ");
					}
				}

				if (sb.Length > 0) 
				{
					sb.Remove (sb.Length - 1, 1);
				}

			    if (renderer != null)
			    {
			        renderer.Text = sb.ToString ();
			    }
			}
		}

        /// <summary>
        /// Lists the set five-minute slots as minutes joined by commas, e.g. indexes 0, 2 and 11
        /// give "0,10,55"; the final comma is removed.
        /// </summary>
        static void Render5MinText(TreeViewColumn column, CellRenderer cell, TreeModel model, TreeIter iter)
        {
            var val = model.GetValue(iter, 0);
            var renderer = cell as CellRendererText;
            var reel = val as ReelRecord;
            if (reel != null)
            {
                var sb = new StringBuilder();
                for (var i = 0; i < 12; i++)
                {
                    if (reel.FiveMinute[i])
                    {
                        sb.Append((5 * i).ToString());
                        sb.Append(",");
                    }
                }

                if (sb.Length > 0)
                {
                    sb.Remove(sb.Length - 1, 1);
                }

                if (renderer != null)
                {
                    renderer.Text = sb.ToString();
                }
            }
        }

		/// <summary>
		/// Shows the row's Archived flag in the toggle column, which exists only while archived
		/// rows are shown.
		/// </summary>
		void RenderArchivedToggle (TreeViewColumn column, CellRenderer cell, TreeModel model, TreeIter iter)
		{
			var val = model.GetValue(iter, 0);
			var renderer = cell as CellRendererToggle;
			var reel = val as ReelRecord;
            if (reel != null && renderer != null)
            {
                renderer.Active = reel.Archived;
            }
		}

        /// <summary>
        /// Sets the start calendar to today's date with no time part.
        /// </summary>
        void OnTodayFromButtonClicked(object sender, EventArgs e)
        {
            FromCalendar.Date = DateTime.Now.Date;
        }

        /// <summary>
        /// Sets the end calendar to today's date with no time part.
        /// </summary>
        void OnTodayToButtonClicked(object sender, EventArgs e)
        {
            ToCalendar.Date = DateTime.Now.Date;
        }

        // Actions

		void OnOpenActionActivated (object sender, EventArgs e) 
		{
			// Runs a modal open dialog in the last used folder; on accept the folder is remembered
			// and the chosen file registered as a reel. The dialog is destroyed on every outcome.
			var fcd = new FileChooserDialog ("backend", "Открыть ролик", null, FileChooserAction.Open,
				Stock.Cancel, ResponseType.Cancel, Stock.Open, ResponseType.Accept);

			fcd.SetCurrentFolder (_lastFolder);

			if (fcd.Run() == (int)ResponseType.Accept) 
			{
				_lastFolder = fcd.CurrentFolder;
				RegisterReelFromFile (fcd.Filename);
			}

			fcd.Destroy ();
		}

		/// <summary>
		/// Adds a new schedule entry for the current reel, built from the form under a fresh
		/// ReelRecordID. The bundle is un-archived and the entry inserted on a worker thread while
		/// this thread keeps the GUI alive, then the list reloads with that bundle selected.
		/// </summary>
		void OnApplyActionActivated (object sender, EventArgs e)
		{
			var rec = new ReelRecord {ReelRecordID = Guid.NewGuid ()};
			try
			{
				WriteFieldsToRecord (rec);
			}
			catch (FormatException formatException)
			{
				// A mistyped time is reported and nothing is added.
				AppCMS.ReportCommonError(formatException);
				return;
			}
		    // A new entry is never archived, and the worker also un-archives its bundle.
		    rec.Archived = false;

            var status = string.Format("Сохранение данных ролика {0}", rec.Name);
            _logger.Info(status);
		    _logger.Debug("Saving reel data {0} [{1}]", rec.Name, rec.ReelRecordID);

            var waitwnd = new WaitWindow(false)
            {
                Message = "Сохранение даннных...",
                Modal = true,
            };
            waitwnd.ShowAll();

            // The ancestor five levels up is disabled so no other input reaches the window while
            // the worker runs; it is re-enabled once the worker ends, whether it failed or not.
            Parent.Parent.Parent.Parent.Parent.Sensitive = false;
            // The caller's principal is captured and set on the worker thread, so the database
            // calls there run under the same identity as this thread.
            var principal = System.Threading.Thread.CurrentPrincipal;
            // Errors are returned instead of thrown, so EndInvoke hands them back here and they
            // are reported on the GUI thread.
            Func<Exception> insert = () =>
                        {
                            System.Threading.Thread.CurrentPrincipal = principal;
                            try
                            {
                                AppCMS.Db.Bundles.UpdateArchive(rec.BundleID, rec.Archived);
                                AppCMS.Db.Reels.Insert(rec.ReelData);
                                return null;
                            }
                            catch (Exception exception)
                            {
                                return exception;
                            }
                        };

            // BeginInvoke runs the delegate on a thread-pool thread; the loop below keeps handling
            // pending GTK events until it completes, which keeps the wait window and the rest of
            // the GUI drawn.
            var res = insert.BeginInvoke(null, null);
            while (!res.IsCompleted)
            {
                while (Application.EventsPending())
                {
                    Application.RunIteration();
                }
            }
            // EndInvoke yields the delegate's result: null on success or the caught exception.
            var ex = insert.EndInvoke(res);
            Parent.Parent.Parent.Parent.Parent.Sensitive = true;

            waitwnd.Destroy();

		    if (ex != null)
            {
                AppCMS.ReportError(ex);
            }

            // The list reloads even after a failed insert, selecting the reel's bundle again and
            // reloading its schedule from the database.
            LoadReelList (rec.BundleID);

            _logger.Info("Сохранение данных ролика завершено");
            _logger.Debug("Saving reel data done");
		}

		/// <summary>
		/// Rewrites the selected schedule entry in place from the form. The row object in the table
		/// is itself updated, so redrawing the table shows the new values before the list reload.
		/// </summary>
		void OnSaveActionActivated (object sender, EventArgs e)
		{
			TreeModel model;
			TreeIter iter;
			// Depends on a selected schedule row, which Dirty requires before it enables Save.
			ScheduleTable.Selection.GetSelected (out model, out iter);

			var m = (ListStore) model;
        	var rec = (ReelRecord) m.GetValue (iter, 0);
			if (rec != null) 
			{
                var status = string.Format("Сохранение данных ролика {0}", rec.Name);
                _logger.Info(status);
                _logger.Debug("Saving reel data {0} [{1}]", rec.Name, rec.ReelRecordID);

                // The widgets are read here, on the GUI thread, as Apply reads them.
                try
                {
                    WriteFieldsToRecord(rec);
                }
                catch (FormatException formatException)
                {
                    // A mistyped time is reported and nothing is saved.
                    AppCMS.ReportCommonError(formatException);
                    return;
                }

                var waitwnd = new WaitWindow(false)
                {
                    Message = "Сохранение даннных...",
                    Modal = true,
                };
                waitwnd.ShowAll();

                Parent.Parent.Parent.Parent.Parent.Sensitive = false;
                var principal = System.Threading.Thread.CurrentPrincipal;
                Func<Exception> update = () =>
                        {
                            System.Threading.Thread.CurrentPrincipal = principal;
                            try
                            {
                                // Saving always un-archives the entry and its bundle, in the
                                // worker thread.
                                rec.Archived = false;
                                AppCMS.Db.Bundles.UpdateArchive(rec.BundleID, rec.Archived);
                                AppCMS.Db.Reels.Update(rec.ReelData);
                                return null;
                            }
                            catch (Exception exception)
                            {
                                return exception;
                            }
                        };

                var res = update.BeginInvoke(null, null);
                while (!res.IsCompleted)
                {
                    while (Application.EventsPending())
                    {
                        Application.RunIteration();
                    }
                }
                var ex = update.EndInvoke(res);
                Parent.Parent.Parent.Parent.Parent.Sensitive = true;

                waitwnd.Destroy();

                if (ex != null)
                {
                    AppCMS.ReportError(ex);
                }

                // Redraws the table so the row shows the values just written into its object.
                ScheduleTable.QueueDraw();

			    _logger.Info("Сохранение данных ролика завершено");
                _logger.Debug("Saving reel data done");
			}

			// The form counts as clean afterwards, including after a failed update that was
			// reported.
			Dirty (false);

		    if (rec != null)
		    {
		        // Reloading re-selects the bundle, which reloads its schedule from the database
		        // and selects the first entry.
		        LoadReelList (rec.BundleID);
		    }
		}

		/// <summary>
		/// Removes the selected schedule entry from the database and the table, then turns Delete
		/// off until another schedule row is chosen.
		/// </summary>
		void OnDeleteActionActivated (object sender, EventArgs e)
		{
			TreeModel tree;
			TreeIter iter;
			if (ScheduleTable.Selection.GetSelected (out tree, out iter)) 
			{
				var list = (ListStore) tree;

				try 
				{
					var reel = (ReelRecord) list.GetValue (iter, 0);
					if (reel != null)
					{
						string status;
                        status = string.Format("Удаление ролика {0}", reel.Name);
                        _logger.Info(status);
                        _logger.Debug("Deleting reel {0} [{1}]", reel.Name, reel.ReelRecordID);

                        // Deleted by the entry's ReelRecordID; the bundle and its other entries
                        // are untouched.
                        AppCMS.Db.Reels.Delete(reel.ReelData.ReelRecordID);

                        status = string.Format("Удаление ролика {0} завершено", reel.Name);
                        _logger.Info(status);
                        _logger.Debug("Deleting reel {0} [{1}] done", reel.Name, reel.ReelRecordID);
					}
				} 
				catch (DbException ex) 
				{
					AppCMS.ReportError (ex);
				}

                // The row is removed from the table outside the try, so this runs on both outcomes
                // of the database call.
                list.Remove (ref iter);
				Dirty (false);
			}

			deleteAction.Sensitive = false;
		}

		/// <summary>
		/// Choosing a schedule row fills the form, clears the dirty flag raised while filling it,
		/// and allows Delete only when a reel, not a request, is selected in the lists.
		/// </summary>
		void OnScheduleTableCursorChanged (object sender, EventArgs e)
		{
			TreeModel model;
			TreeIter iter;
			ScheduleTable.Selection.GetSelected (out model, out iter);

		    // GetSelected leaves model set to the table's store, so the cast holds whenever this
		    // handler runs.
		    var reel = (ReelRecord) ((ListStore) model).GetValue (iter, 0);
			if (reel != null) 
			{
				UpdateFieldsFromRecord (reel);
				Dirty (false);
				deleteAction.Sensitive = IsReelsSelected();
			}
		}

		void OnFromCalendarDaySelected (object sender, EventArgs e)
		{
            // Keeps the start no later than the end: a start picked after the end is pulled back
            // to the end date, e.g. end on the 10th and start picked on the 12th becomes the 10th.
            if (FromCalendar.Date > ToCalendar.Date)
            {
                FromCalendar.Date = ToCalendar.Date;
            }

			// Only a change from the stored start day is logged, while the form is marked dirty
			// either way.
			if (FromCalendar.Date.Date != _reel.FromDate.Date)
			{
                var status = string.Format("Для ролика {0} [{1}] изменилась дата начала: {2} (была {3})",
                    _reel.Name, _reel.ReelRecordID, FromCalendar.Date.Date, _reel.FromDate.Date);
                _logger.Info(status);
                _logger.Debug("For reel {0} [{1}] start date changed: {2} (was {3})",
                    _reel.Name, _reel.ReelRecordID, FromCalendar.Date.Date, _reel.FromDate.Date);
			}

			Dirty (true);
		}

		void OnToCalendarDaySelected (object sender, EventArgs e)
		{
		    // Mirror rule for the end: an end picked before the start is moved up to the start,
		    // e.g. start on the 10th and end picked on the 5th becomes the 10th.
		    if (FromCalendar.Date > ToCalendar.Date)
		    {
		        ToCalendar.Date = FromCalendar.Date;
		    }

			// As for the start, only a day different from the stored end is logged, and the form
			// is marked dirty regardless.
			if (ToCalendar.Date.Date != _reel.ToDate.Date)
			{
                var status = string.Format("Для ролика {0} [{1}] изменилась дата завершения: {2} (была {3})",
                    _reel.Name, _reel.ReelRecordID, ToCalendar.Date.Date, _reel.ToDate.Date);
                _logger.Info(status);
                _logger.Debug("For reel {0} [{1}] end date changed: {2} (was {3})",
                    _reel.Name, _reel.ReelRecordID, ToCalendar.Date.Date, _reel.ToDate.Date);
			}

			Dirty (true);
		}

		/// <summary>
		/// Logs a changed start time and marks the form dirty on every text change, including each
		/// keystroke in the entry.
		/// </summary>
		void OnTimeBeginEntryChanged (object sender, EventArgs e)
		{
			// Text that is not a time yet, such as a half-typed entry, is no change to log.
			TimeSpan time;
			if (TimeSpan.TryParse(TimeBeginEntry.ActiveText, out time) && _reel.FromTime != time)
			{
				_logger.Info("Для ролика {0} [{1}] изменилось время начала: {2} (было {3})",
					_reel.Name, _reel.ReelRecordID, TimeBeginEntry.ActiveText, _reel.FromTime);
				_logger.Debug("For reel {0} [{1}] start time changed: {2} (was {3})",
					_reel.Name, _reel.ReelRecordID, TimeBeginEntry.ActiveText, _reel.FromTime);
			}

			Dirty (true);
		}

		/// <summary>
		/// Same as the start-time handler for the end time: text that does not parse is not logged,
		/// but still marks the form dirty.
		/// </summary>
		void OnTimeEndEntryChanged (object sender, EventArgs e)
		{
			TimeSpan time;
			if (TimeSpan.TryParse(TimeEndEntry.ActiveText, out time) && _reel.ToTime != time)
			{
                var status = string.Format("Для ролика {0} [{1}] изменилось время завершения: {2} (было {3})",
                    _reel.Name, _reel.ReelRecordID, TimeEndEntry.ActiveText, _reel.ToTime);
                _logger.Info(status);
                _logger.Debug("For reel {0} [{1}] end time changed: {2} (was {3})",
                _reel.Name, _reel.ReelRecordID, TimeEndEntry.ActiveText, _reel.ToTime);
			}

			Dirty (true);
		}

		/// <summary>
		/// Minute 0 slot, FiveMinute[0]. Logs the new state with its negation as the previous one
		/// and marks the form dirty; it also runs when UpdateFieldsFromRecord changes the box from
		/// code.
		/// </summary>
		void OnCheckToggled (object sender, EventArgs e)
		{
			var act = check.Active;
            var status = string.Format("Для ролика {0} [{1}] изменилась пятиминутка 0: {2} (было {3})",
                    _reel.Name, _reel.ReelRecordID, act, !act);
            _logger.Info(status);
            _logger.Debug("For reel {0} [{1}] 0 time of hour changed: {2} (was {3})",
                _reel.Name, _reel.ReelRecordID, act, !act);

			Dirty (true);
		}

		/// <summary>
		/// Minute 5 slot, FiveMinute[1]; same logging and dirty marking as the minute 0 handler.
		/// </summary>
		void OnCheck5Toggled (object sender, EventArgs e)
		{
			var act = check5.Active;
            var status = string.Format("Для ролика {0} [{1}] изменилась пятиминутка 5: {2} (было {3})",
                    _reel.Name, _reel.ReelRecordID, act, !act);
            _logger.Info(status);
            _logger.Debug("For reel {0} [{1}] 5 time of hour changed: {2} (was {3})",
                _reel.Name, _reel.ReelRecordID, act, !act);

			Dirty (true);
		}

		/// <summary>
		/// Minute 10 slot, FiveMinute[2]; same logging and dirty marking as the minute 0 handler.
		/// </summary>
		void OnCheck10Toggled (object sender, EventArgs e)
		{
			var act = check10.Active;
            var status = string.Format("Для ролика {0} [{1}] изменилась пятиминутка 10: {2} (было {3})",
                    _reel.Name, _reel.ReelRecordID, act, !act);
            _logger.Info(status);
            _logger.Debug("For reel {0} [{1}] 10 time of hour changed: {2} (was {3})",
                _reel.Name, _reel.ReelRecordID, act, !act);

			Dirty (true);
		}

		/// <summary>
		/// Minute 15 slot, FiveMinute[3]; same logging and dirty marking as the minute 0 handler.
		/// </summary>
		void OnCheck15Toggled (object sender, EventArgs e)
		{
			var act = check15.Active;
            var status = string.Format("Для ролика {0} [{1}] изменилась пятиминутка 15: {2} (было {3})",
                    _reel.Name, _reel.ReelRecordID, act, !act);
            _logger.Info(status);
            _logger.Debug("For reel {0} [{1}] 15 time of hour changed: {2} (was {3})",
                _reel.Name, _reel.ReelRecordID, act, !act);

			Dirty (true);
		}

		/// <summary>
		/// Minute 20 slot, FiveMinute[4]; same logging and dirty marking as the minute 0 handler.
		/// </summary>
		void OnCheck20Toggled (object sender, EventArgs e)
		{
			var act = check20.Active;
            var status = string.Format("Для ролика {0} [{1}] изменилась пятиминутка 20: {2} (было {3})",
                    _reel.Name, _reel.ReelRecordID, act, !act);
            _logger.Info(status);
            _logger.Debug("For reel {0} [{1}] 20 time of hour changed: {2} (was {3})",
                _reel.Name, _reel.ReelRecordID, act, !act);

			Dirty (true);
		}

		/// <summary>
		/// Minute 25 slot, FiveMinute[5]; same logging and dirty marking as the minute 0 handler.
		/// </summary>
		void OnCheck25Toggled (object sender, EventArgs e)
		{
			var act = check25.Active;
            var status = string.Format("Для ролика {0} [{1}] изменилась пятиминутка 25: {2} (было {3})",
                    _reel.Name, _reel.ReelRecordID, act, !act);
            _logger.Info(status);
            _logger.Debug("For reel {0} [{1}] 25 time of hour changed: {2} (was {3})",
                _reel.Name, _reel.ReelRecordID, act, !act);

			Dirty (true);
		}

		/// <summary>
		/// Minute 30 slot, FiveMinute[6]; same logging and dirty marking as the minute 0 handler.
		/// </summary>
		void OnCheck30Toggled (object sender, EventArgs e) {
			var act = check30.Active;
            var status = string.Format("Для ролика {0} [{1}] изменилась пятиминутка 30: {2} (было {3})",
                    _reel.Name, _reel.ReelRecordID, act, !act);
            _logger.Info(status);
            _logger.Debug("For reel {0} [{1}] 30 time of hour changed: {2} (was {3})",
                _reel.Name, _reel.ReelRecordID, act, !act);

			Dirty (true);
		}

		/// <summary>
		/// Minute 35 slot, FiveMinute[7]; same logging and dirty marking as the minute 0 handler.
		/// </summary>
		void OnCheck35Toggled (object sender, EventArgs e)
		{
			var act = check35.Active;
            var status = string.Format("Для ролика {0} [{1}] изменилась пятиминутка 35: {2} (было {3})",
                    _reel.Name, _reel.ReelRecordID, act, !act);
            _logger.Info(status);
            _logger.Debug("For reel {0} [{1}] 35 time of hour changed: {2} (was {3})",
                _reel.Name, _reel.ReelRecordID, act, !act);

			Dirty (true);
		}

		/// <summary>
		/// Minute 40 slot, FiveMinute[8]; same logging and dirty marking as the minute 0 handler.
		/// </summary>
		void OnCheck40Toggled (object sender, EventArgs e)
		{
			var act = check40.Active;
            var status = string.Format("Для ролика {0} [{1}] изменилась пятиминутка 40: {2} (было {3})",
                    _reel.Name, _reel.ReelRecordID, act, !act);
            _logger.Info(status);
            _logger.Debug("For reel {0} [{1}] 40 time of hour changed: {2} (was {3})",
                _reel.Name, _reel.ReelRecordID, act, !act);

			Dirty (true);
		}

		/// <summary>
		/// Minute 45 slot, FiveMinute[9]; same logging and dirty marking as the minute 0 handler.
		/// </summary>
		void OnCheck45Toggled (object sender, EventArgs e) {
			var act = check45.Active;
            var status = string.Format("Для ролика {0} [{1}] изменилась пятиминутка 45: {2} (было {3})",
                    _reel.Name, _reel.ReelRecordID, act, !act);
            _logger.Info(status);
            _logger.Debug("For reel {0} [{1}] 45 time of hour changed: {2} (was {3})",
                _reel.Name, _reel.ReelRecordID, act, !act);

			Dirty (true);
		}

		/// <summary>
		/// Minute 50 slot, FiveMinute[10]; same logging and dirty marking as the minute 0 handler.
		/// </summary>
		void OnCheck50Toggled (object sender, EventArgs e) {
			var act = check50.Active;
            var status = string.Format("Для ролика {0} [{1}] изменилась пятиминутка 50: {2} (было {3})",
                    _reel.Name, _reel.ReelRecordID, act, !act);
            _logger.Info(status);
            _logger.Debug("For reel {0} [{1}] 50 time of hour changed: {2} (was {3})",
                _reel.Name, _reel.ReelRecordID, act, !act);

			Dirty (true);
		}

		/// <summary>
		/// Minute 55 slot, FiveMinute[11]; same logging and dirty marking as the minute 0 handler.
		/// </summary>
		void OnCheck55Toggled (object sender, EventArgs e) {
			var act = check55.Active;
            var status = string.Format("Для ролика {0} [{1}] изменилась пятиминутка 55: {2} (было {3})",
                    _reel.Name, _reel.ReelRecordID, act, !act);
            _logger.Info(status);
            _logger.Debug("For reel {0} [{1}] 55 time of hour changed: {2} (was {3})",
                _reel.Name, _reel.ReelRecordID, act, !act);

			Dirty (true);
		}

		/// <summary>
		/// Logs the spin value against _reel.Order and marks the form dirty; it also fires when
		/// UpdateFieldsFromRecord sets the value, which the schedule cursor handler then clears.
		/// </summary>
		void OnOrderSpinChanged (object sender, EventArgs e)
		{
            var status = string.Format("Для ролика {0} [{1}] изменился порядок в блоке: {2} (было {3})",
                    _reel.Name, _reel.ReelRecordID, OrderSpin.Value, _reel.Order);
            _logger.Info(status);
            _logger.Debug("For reel {0} [{1}] changed block order: {2} (was {3})",
                _reel.Name, _reel.ReelRecordID, OrderSpin.Value, _reel.Order);

			Dirty (true);
		}

        /// <summary>
        /// Turns the date widgets off while the reel is system and back on when it is not, then
        /// logs and marks the form dirty.
        /// </summary>
        void OnReelIsSystemToggled(object sender, EventArgs e)
        {
            ToCalendar.Sensitive = !ReelIsSystem.Active;
            FromCalendar.Sensitive = !ReelIsSystem.Active;
            TodayFromButton.Sensitive = !ReelIsSystem.Active;
            TodayToButton.Sensitive = !ReelIsSystem.Active;
            if (!ReelIsSystem.Active)
            {
                // An end still on the sentinel gets a default range when the box is cleared: from
                // today to the same day three months ahead, e.g. cleared on the 15th it runs to
                // the 15th three months later.
                if (ToCalendar.Date == DateTimeUtil.FromTimeT(int.MaxValue).Date)
                {
                    ToCalendar.Date = DateTime.Now.AddMonths(3).Date;
                    FromCalendar.Date = DateTime.Now.Date;
                }
            }

            var status = string.Format("Для ролика {0} [{1}] изменилось свойство \"Системный ролик\": {2} (было {3})",
                    _reel.Name, _reel.ReelRecordID, ReelIsSystem.Active, !ReelIsSystem.Active);
            _logger.Info(status);
            _logger.Debug("For reel {0} [{1}] changed RellIsSystem: {2} (was {3})",
                _reel.Name, _reel.ReelRecordID, ReelIsSystem.Active, !ReelIsSystem.Active);

            Dirty(true);
        }

        /// <summary>
        /// Enter in the name field renames the reel if the text changed since focus-in; _prevName
        /// is then updated so the focus-out that follows does not rename again.
        /// </summary>
        void OnReelNameEntryActivated (object sender, EventArgs e)
		{
			if (_prevName != ReelNameEntry.Text)
			{
				UpdateReelName (ReelNameEntry.Text);
				_prevName = ReelNameEntry.Text;
			}
		}

		/// <summary>
		/// Leaving the field applies the same check, so a new name is stored once whether the user
		/// presses Enter, tabs away, or both.
		/// </summary>
		void OnReelNameEntryFocusOutEvent (object o, FocusOutEventArgs args)
		{
			if (_prevName != ReelNameEntry.Text)
			{
				UpdateReelName (ReelNameEntry.Text);
				_prevName = ReelNameEntry.Text;
			}
		}

		/// <summary>
		/// Records the name at focus-in as the baseline both rename handlers compare against.
		/// </summary>
		void OnReelNameEntryFocusInEvent (object o, FocusInEventArgs args)
		{
			_prevName = ReelNameEntry.Text;
		}

		/// <summary>
		/// Reloads both lists for the current player, keeping the current reel's bundle selected
		/// when it still exists.
		/// </summary>
		void OnRefreshActionActivated (object sender, EventArgs e)
		{
			RefreshReelList ();
		}

        /// <summary>
        /// Columns are rebuilt first to add or drop the archive toggle column, then the reload
        /// includes or excludes archived bundles.
        /// </summary>
        void OnUndeleteActionToggled(object sender, EventArgs e)
        {
            _showArchived = undeleteAction.Active;

            InitReelList();
            RefreshReelList();
        }

        /// <summary>
        /// Only one of the two lists holds a selection: picking a reel clears the request list. The
        /// chosen reel becomes _reel and its schedule loads; Apply is enabled exactly while a row
        /// is selected.
        /// </summary>
        void OnReelsTreeViewCursorChanged(object sender, EventArgs e)
        {
            ReqsTreeView.Selection.UnselectAll();

            TreeIter iter;
            if (ReelsTreeView.Selection.GetSelected(out iter))
            {
                _reel = (ReelRecord)ReelsTreeView.Model.GetValue(iter, 0);
                LoadReelSchedule(_reel);
                applyAction.Sensitive = true;
            }
            else
            {
                applyAction.Sensitive = false;
            }
        }

        /// <summary>
        /// Picking a request clears the reel list, so IsReelsSelected turns false and Save and
        /// Delete stay off; only Apply can store the request's schedule, as new entries on the
        /// request's bundle.
        /// </summary>
        void OnReqsTreeViewCursorChanged(object sender, EventArgs e)
        {
            ReelsTreeView.Selection.UnselectAll();

            TreeIter iter;
            if (ReqsTreeView.Selection.GetSelected(out iter))
            {
                var reel = (ReqReelRecord)ReqsTreeView.Model.GetValue(iter, 0);
                _reel = reel;
                LoadReqSchedule(reel);
                applyAction.Sensitive = true;
            }
            else
            {
                applyAction.Sensitive = false;
            }
        }

        /// <summary>
        /// Plays the selected reel's first design in the shared media player when a row is
        /// activated. Nothing happens without a player, a selected ReelRecord, or a design for its
        /// bundle.
        /// </summary>
        void PlaySelected()
        {
            if (AppCMS.MediaPlayer == null)
            {
                return;
            }

            TreeIter iter;
            ReelRecord rec = null;
            if (ReelsTreeView.Selection.GetSelected(out iter))
            {
                rec = ReelsTreeView.Model.GetValue(iter, 0) as ReelRecord;
            }

            if (rec == null)
            {
                return;
            }

            var design = AppCMS.Db.Designs.GetDesignsByBundle(rec.BundleID).FirstOrDefault();
            if (design == null)
            {
                return;
            }

            var file = design.URN;
            // The media path is plain string concatenation of the base media URI and the design
            // URN.
            AppCMS.MediaPlayer.MediaPath = AppCMS.BaseMediaUri + file;
            AppCMS.MediaPlayer.Play();
        }

        /// <summary>
        /// Opens a multi-select mediabase chooser for the reel genre; confirmed tracks are added on
        /// a background task, each becoming a new top row built from the current form values.
        /// </summary>
        void OnSelectReelFormMediabaseActivated(object sender, EventArgs ea)
        {
            var chooser = new TrackChooser(SelectionMode.Multiple, new FilterCriteria() { Genre = ReelGenre });
            chooser.TrackAdd += (s, a) =>
            {
                // The chooser is only hidden here because the task still reads its SelectedTracks;
                // it is destroyed once the task ends.
                chooser.Hide();

                reelStatusLabel.Text = "Добавление треков";
                // Runs on a thread-pool thread, so every widget access inside goes through
                // Application.Invoke.
                var mtask = Task.Factory.StartNew(() => 
                {
                    foreach (var info in chooser.SelectedTracks)
                    {
                        Application.Invoke((p, b) => { reelStatusProgress.Pulse(); });

                        DesignData design;
                        // Bundle lookup or creation runs on the worker with the track Id as URN; a
                        // track without a resulting bundle is skipped.
                        var bundle = DesignUtils.ReelUtils.GetMediabaseBundle(AppCMS.Db, AppCMS.Mediabase, info.Id.ToString(), info.FileName, out design);
                        if (bundle != null)
                        {
                            // Each added bundle is un-archived at once, while its schedule entry
                            // is stored only later through Apply.
                            AppCMS.Db.Bundles.UpdateArchive(bundle.BundleID, false);
                            // The reel, the list and the widgets belong to the GUI thread: the reel is
                            // added there, and this task waits for it and fails with its error.
                            // LoadReels in the continuation refreshes the view afterwards.
                            Exception error = null;
                            var added = new System.Threading.ManualResetEvent(false);
                            Application.Invoke((p, b) =>
                            {
                                try
                                {
                                    _reel = new ReelRecord(info.Id.ToString(), TimeSpan.FromMilliseconds(design.DurationMs))
                                    {
                                        BundleID = bundle.BundleID,
                                        Name = bundle.Name
                                    };
                                    WriteFieldsToRecord(_reel);

                                    _reels.Insert(0, _reel);
                                    var status = string.Format("Для плеера {0} добавлен ролик из медиабазы: {1} [{2}]", _activePlayerId, _reel.Name, _reel.ReelRecordID);
                                    _logger.Info(status);
                                    _logger.Debug("For player {0} added mediabase reel {1} [{2}]", _activePlayerId, _reel.Name, _reel.ReelRecordID);
                                    Dirty(true);
                                }
                                catch (Exception exception)
                                {
                                    error = exception;
                                }
                                finally
                                {
                                    added.Set();
                                }
                            });
                            // Blocks the worker until the GUI thread has added the reel, so the
                            // next track starts only after this one is in _reels.
                            added.WaitOne();
                            if (error != null)
                            {
                                throw error;
                            }
                        }
                    }

                    Application.Invoke((p, b) => chooser.Destroy());
                });

                // Continuations run on the thread pool, so they too marshal to the GUI thread. On
                // success the parameterless LoadReels redraws the list without choosing a row.
                mtask.ContinueWith(_ => 
                {
                    Application.Invoke((c, b) =>
                    {
                        reelStatusProgress.Adjustment.Value = 0;
                        reelStatusLabel.Text = "Добавление треков завершено";
                        LoadReels();
                    });
                }, TaskContinuationOptions.OnlyOnRanToCompletion);

                // On failure the remaining tracks are abandoned, the error text goes to the status
                // label, and the chooser is destroyed.
                mtask.ContinueWith(_ =>
                {
                    Application.Invoke((c, b) =>
                    {
                        reelStatusProgress.Adjustment.Value = 0;
                        reelStatusLabel.Text = "Ошибка добавления треков";
                    });
                    Application.Invoke((c, b) => chooser.Destroy());
                }, TaskContinuationOptions.OnlyOnFaulted);
            };
        }

        /// <summary>
        /// Points the selected reel's bundle at a different mediabase track: the old design is
        /// replaced and the bundle renamed, while its schedule entries stay as they are.
        /// </summary>
        void OnReAssignActionActivated(object sender, EventArgs e)
        {
            TreeIter iter;
            ReelRecord reel = null;

            var chooser = new TrackChooser(SelectionMode.Single, new FilterCriteria() { Genre = ReelGenre });

            chooser.TrackAdd += (s, a) =>
            {
                reelStatusLabel.Text = "Обновление информации";

                // The reel is read when the user confirms, not when the chooser opened; with no
                // selected row reel stays null and the worker does nothing.
                if (ReelsTreeView.Selection.GetSelected(out iter))
                {
                    reel = ReelsTreeView.Model.GetValue(iter, 0) as ReelRecord;

                    if (reel == null)
                    {
                        return;
                    }
                }

                var track = chooser.SelectedTracks.FirstOrDefault();

                // The chooser is destroyed before the worker starts, once the track has been read
                // from it.
                chooser.Destroy();

                if (track == null)
                {
                    return;
                }

                var mtask = Task.Factory.StartNew(() =>
                    {
                        if (reel != null)
                        {
                            // Without an existing design there is nothing to replace, and the
                            // worker ends quietly.
                            var design = AppCMS.Db.Designs.GetDesignsByBundle(reel.BundleID).FirstOrDefault();
                            if (design == null)
                            {
                                return;
                            }

                            // The design is replaced by the new mediabase track's one (URN, duration,
                            // checksum) and the bundle takes the track's name, as the form shows. The
                            // bundle and schedule entries keep their IDs.
                            AppCMS.Db.Designs.DeleteDesign(design);
                            design = DesignUtils.DesignUtils.CheckAndCreateDesign(AppCMS.Db, track, reel.BundleID);
                            AppCMS.Db.Bundles.UpdateName(reel.BundleID, track.FileName);

                            var status = string.Format("Для ролика {0} [{1}] (новое имя {2}) обновлён файл: {3}-{4}", _reel.Name, _reel.ReelRecordID, track.FileName, track.Title, track.Artist);
                            _logger.Info(status);
                            _logger.Debug("For reel {0} [{1}] (new name {2}) update file: {3}-{4}, urn:{5}, designId:{6}", _reel.Name, _reel.ReelRecordID, track.FileName, track.Title, track.Artist, design.URN, design.DesignID);
                        }
                    });

                // On success the in-memory reel takes the track id as its URN, the track's file
                // name and, when known, its duration; the list is redrawn and the form refilled
                // from it.
                mtask.ContinueWith(_ =>
                    {
                        Application.Invoke((c, b) =>
                            {
                                reelStatusProgress.Adjustment.Value = 0;
                                reelStatusLabel.Text = "Обновление информации завершено";

                                if (reel != null)
                                {
                                    reel.URN = track.Id.ToString();
                                    reel.Name = track.FileName;
                                    if (track.Duration.HasValue)
                                    {
                                        reel.Duration = track.Duration.Value;
                                    }

                                    ReelsTreeView.QueueDraw();
                                    UpdateFieldsFromRecord(reel);
                                }
                            });
                    }, TaskContinuationOptions.OnlyOnRanToCompletion);

                // On failure only the status line changes; the in-memory reel keeps its old
                // values.
                mtask.ContinueWith(_ =>
                    {
                        Application.Invoke((c, b) =>
                            {
                                reelStatusProgress.Adjustment.Value = 0;
                                reelStatusLabel.Text = "Ошибка обновления информации";
                            });
                        chooser.Destroy();
                    }, TaskContinuationOptions.OnlyOnFaulted);
            };
        }

        /// <summary>
        /// Logs the Monday change and resyncs the group buttons; it also runs when code sets
        /// checkbuttonMo.Active, where the _updatingDays guard in UpdateWeekDays stops the
        /// recursion.
        /// </summary>
        void OnCheckbuttonMoClicked(object sender, EventArgs e)
        {
            var reelmo = "удалён";
            if (checkbuttonMo.Active)
            {
                reelmo = "установлен";
            }

            var status = string.Format("Для ролика {0} [{1}] {2} день проигрывания Понедельник",
                _reel.Name, _reel.ReelRecordID, reelmo);
            _logger.Info(status);
            _logger.Debug("For reel {0} [{1}] Monday changed to {2}",
                _reel.Name, _reel.ReelRecordID, checkbuttonMo.Active);

            UpdateWeekDays();
        }

        /// <summary>
        /// Tuesday counterpart of the Monday handler.
        /// </summary>
        void OnCheckbuttonTuClicked(object sender, EventArgs e)
        {
            var reeltu = "удалён";
            if (checkbuttonTu.Active)
            {
                reeltu = "установлен";
            }

            var status = string.Format("Для ролика {0} [{1}] {2} день проигрывания Вторник",
                _reel.Name, _reel.ReelRecordID, reeltu);
            _logger.Info(status);
            _logger.Debug("For reel {0} [{1}] Tuesday changed to {2}",
                _reel.Name, _reel.ReelRecordID, checkbuttonTu.Active);
            UpdateWeekDays();
        }

        /// <summary>
        /// Wednesday counterpart of the Monday handler.
        /// </summary>
        void OnCheckbuttonWeClicked(object sender, EventArgs e)
        {
            var reelwe = "удалён";
            if (checkbuttonWe.Active)
            {
                reelwe = "установлен";
            }

            var status = string.Format("Для ролика {0} [{1}] {2} день проигрывания Среда",
                _reel.Name, _reel.ReelRecordID, reelwe);
            _logger.Info(status);
            _logger.Debug("For reel {0} [{1}] Wensday changed to {2}",
                _reel.Name, _reel.ReelRecordID, checkbuttonWe.Active);
            UpdateWeekDays();
        }

        /// <summary>
        /// Thursday counterpart of the Monday handler.
        /// </summary>
        void OnCheckbuttonThClicked(object sender, EventArgs e)
        {
            var reelth = "удалён";
            if (checkbuttonTh.Active)
            {
                reelth = "установлен";
            }

            var status = string.Format("Для ролика {0} [{1}] {2} день проигрывания Четверг",
                _reel.Name, _reel.ReelRecordID, reelth);
            _logger.Info(status);
            _logger.Debug("For reel {0} [{1}] Thursday changed to {2}",
                _reel.Name, _reel.ReelRecordID, checkbuttonTh.Active);
            UpdateWeekDays();
        }

        /// <summary>
        /// Friday counterpart of the Monday handler.
        /// </summary>
        void OnCheckbuttonFrClicked(object sender, EventArgs e)
        {
            var reelfr = "удалён";
            if (checkbuttonFr.Active)
            {
                reelfr = "установлен";
            }
            
            var status = string.Format("Для ролика {0} [{1}] {2} день проигрывания Пятница",
                _reel.Name, _reel.ReelRecordID, reelfr);
            _logger.Info(status);
            _logger.Debug("For reel {0} [{1}] Friday changed to {2}",
                _reel.Name, _reel.ReelRecordID, checkbuttonFr.Active);
            UpdateWeekDays();
        }

        /// <summary>
        /// Saturday counterpart of the Monday handler; Saturday counts toward the whole week but
        /// not Mon–Fri.
        /// </summary>
        void OnCheckbuttonSaClicked(object sender, EventArgs e)
        {
            var reelsa = "удалён";
            if (checkbuttonSa.Active)
            {
                reelsa = "установлен";
            }

            var status = string.Format("Для ролика {0} [{1}] {2} день проигрывания Суббота",
                _reel.Name, _reel.ReelRecordID, reelsa);
            _logger.Info(status);
            _logger.Debug("For reel {0} [{1}] Saturday changed to {2}",
                _reel.Name, _reel.ReelRecordID, checkbuttonSa.Active);
            UpdateWeekDays();
        }

        /// <summary>
        /// Sunday counterpart of the Monday handler; Sunday counts toward the whole week but not
        /// Mon–Fri.
        /// </summary>
        void OnCheckbuttonSuClicked(object sender, EventArgs e)
        {
            var reelsu = "удалён";
            if (checkbuttonSu.Active)
            {
                reelsu = "установлен";
            }

            var status = string.Format("Для ролика {0} [{1}] {2} день проигрывания Воскресенье",
                _reel.Name, _reel.ReelRecordID, reelsu);
            _logger.Info(status);
            _logger.Debug("For reel {0} [{1}] Sunday changed to {2}",
                _reel.Name, _reel.ReelRecordID, checkbuttonSu.Active);
            UpdateWeekDays();
        }

        /// <summary>
        /// Turns all seven days and both group buttons on. Each Active change raises that button's
        /// Clicked handler, so callers set _updatingDays first to keep those handlers from
        /// recomputing the groups midway.
        /// </summary>
        void CheckAllDays()
        {
            checkbuttonMo.Active = true;
            checkbuttonTu.Active = true;
            checkbuttonWe.Active = true;
            checkbuttonTh.Active = true;
            checkbuttonFr.Active = true;
            checkbuttonSa.Active = true;
            checkbuttonSu.Active = true;
            checkbuttonWork.Active = true;
            checkbuttonAll.Active = true;
            var reelall = "удалён";
            if (checkbuttonAll.Active)
            {
                reelall = "установлен";
            }

            var status = string.Format("Для ролика {0} [{1}] {2} режим проигрывания Вся неделя",
                _reel.Name, _reel.ReelRecordID, reelall);
            _logger.Info(status);
            _logger.Debug("For reel {0} [{1}] AllDays changed to {2}",
                _reel.Name, _reel.ReelRecordID, checkbuttonAll.Active);
        }

        /// <summary>
        /// Clicking the whole-week button always sets every day, even when the click unchecked it,
        /// so the button ends up checked; the guard ignores the Clicked that CheckAllDays raises on
        /// it.
        /// </summary>
        void OnCheckbuttonAllClicked(object sender, EventArgs e)
        {
            if (!_updatingDays)
            {
                _updatingDays = true;
                CheckAllDays();
                _updatingDays = false;
            }
        }

        /// <summary>
        /// Refuses an empty week: if no day is set, all seven are turned back on.
        /// </summary>
        void CheckAllTest()
        {
            if (!checkbuttonMo.Active && !checkbuttonTu.Active && !checkbuttonWe.Active && !checkbuttonTh.Active &&
                !checkbuttonFr.Active && !checkbuttonSa.Active && !checkbuttonSu.Active)
            {
                CheckAllDays();
            }
        }

        /// <summary>
        /// Copies the Mon–Fri button onto the five weekdays and recomputes the whole-week button.
        /// Unchecking it with the weekend also off leaves no day, so CheckAllTest turns the whole
        /// week back on; with Saturday set, only Saturday remains.
        /// </summary>
        void OnCheckbuttonWorkClicked(object sender, EventArgs e)
        {
            if (!_updatingDays)
            {
                _updatingDays = true;
                checkbuttonMo.Active = checkbuttonWork.Active;
                checkbuttonTu.Active = checkbuttonWork.Active;
                checkbuttonWe.Active = checkbuttonWork.Active;
                checkbuttonTh.Active = checkbuttonWork.Active;
                checkbuttonFr.Active = checkbuttonWork.Active;
                checkbuttonAll.Active = checkbuttonWork.Active && checkbuttonSa.Active && checkbuttonSu.Active;
                CheckAllTest();
                _updatingDays = false;

                var reelwork = "удалён";
                if (checkbuttonWork.Active)
                {
                    reelwork = "установлен";
                }

                var status = string.Format("Для ролика {0} [{1}] {2} режим проигрывания Рабочие дни",
                    _reel.Name, _reel.ReelRecordID, reelwork);
                _logger.Info(status);
                _logger.Debug("For reel {0} [{1}] WorkDays changed to {2}",
                    _reel.Name, _reel.ReelRecordID, checkbuttonWork.Active);
            }
        }

        /// <summary>
        /// Recomputes the group buttons from the seven days, e.g. Monday to Friday set with
        /// Saturday off gives Mon–Fri on and whole week off; all seven off becomes all seven on.
        /// </summary>
        void UpdateWeekDays()
        {
            if (!_updatingDays)
            {
                _updatingDays = true;
                checkbuttonWork.Active = checkbuttonMo.Active && checkbuttonTu.Active && checkbuttonWe.Active && checkbuttonTh.Active && checkbuttonFr.Active;
                checkbuttonAll.Active = checkbuttonWork.Active && checkbuttonSa.Active && checkbuttonSu.Active;
                CheckAllTest();
                _updatingDays = false;
            }
        }

        /// <summary>
        /// Activating a reel row, by double-click or Enter, plays it.
        /// </summary>
        void OnReelsTreeViewRowActivated(object o, RowActivatedArgs args)
        {
            PlaySelected();
        }

        /// <summary>
        /// Creates the widget tree in code: an action group feeding two toolbars, a paned split
        /// with the reel and request lists on the left and the edit form and schedule table on the
        /// right, and a status bar. Handlers are attached at the end, after every widget exists.
        /// </summary>
        protected virtual void Build()
        {
            Stetic.Gui.Initialize(this);
            // The BinContainer wraps this Bin and receives the UI manager near the end of Build.
            var w1 = Stetic.BinContainer.Attach(this);
            UIManager = new Gtk.UIManager();
            var w2 = new ActionGroup("Default");
            openAction = new Gtk.Action("openAction", null, Mono.Unix.Catalog.GetString("Открыть ролик"), "gtk-open");
            openAction.IsImportant = true;
            openAction.ShortLabel = Mono.Unix.Catalog.GetString("Открыть");
            w2.Add(openAction, null);
            applyAction = new Gtk.Action("applyAction", null, Mono.Unix.Catalog.GetString("Добавить в медиаплан"), "gtk-apply");
            applyAction.IsImportant = true;
            applyAction.Sensitive = false;
            applyAction.ShortLabel = Mono.Unix.Catalog.GetString("Добавить");
            w2.Add(applyAction, null);
            saveAction = new Gtk.Action("saveAction", null, Mono.Unix.Catalog.GetString("Обновить выбранный элемент медиаплана"), "gtk-save");
            saveAction.IsImportant = true;
            saveAction.Sensitive = false;
            saveAction.ShortLabel = Mono.Unix.Catalog.GetString("Сохранить");
            w2.Add(saveAction, null);
            deleteAction = new Gtk.Action("deleteAction", null, Mono.Unix.Catalog.GetString("Удалить запись из медиаплана"), "gtk-delete");
            deleteAction.IsImportant = true;
            deleteAction.Sensitive = false;
            deleteAction.ShortLabel = Mono.Unix.Catalog.GetString("Удалить");
            w2.Add(deleteAction, null);
            refreshAction = new Gtk.Action("refreshAction", null, null, "gtk-refresh");
            refreshAction.IsImportant = true;
            w2.Add(refreshAction, null);
            undeleteAction = new ToggleAction("undeleteAction", null, null, "gtk-undelete");
            undeleteAction.ShortLabel = Mono.Unix.Catalog.GetString("Показать архивные");
            w2.Add(undeleteAction, null);
            selectReelFormMediabase = new Gtk.Action("selectReelFormMediabase", Mono.Unix.Catalog.GetString("Медиабаза"), Mono.Unix.Catalog.GetString("Выбрать ролик из медиабазы"), "gtk-select-color");
            selectReelFormMediabase.ShortLabel = Mono.Unix.Catalog.GetString("Медиабаза");
            w2.Add(selectReelFormMediabase, null);
            editAction = new Gtk.Action("editAction", Mono.Unix.Catalog.GetString("Обновить файл"), null, "gtk-edit");
            editAction.ShortLabel = Mono.Unix.Catalog.GetString("Обновить файл");
            w2.Add(editAction, null);
            UIManager.InsertActionGroup(w2, 0);
            Name = "TorroRen.CMS.ReelWidget";

            vbox2 = new VBox();
            vbox2.Name = "vbox2";
            vbox2.Spacing = 6;

            hpaned1 = new HPaned();
            hpaned1.CanFocus = true;
            hpaned1.Name = "hpaned1";
            // Initial divider position in pixels; the left pane is also set not to resize with the
            // window.
            hpaned1.Position = 253;

            vbox3 = new VBox();
            vbox3.Name = "vbox3";
            vbox3.Spacing = 6;

            // Toolbar layout as UI manager XML; each toolitem's action name must match an action
            // already added to the group.
            UIManager.AddUiFromString("<ui><toolbar name='ReelListToolbar'><toolitem name='selectReelFormMediabase' action='selectReelFormMediabase'/><toolitem name='openAction' action='openAction'/><toolitem name='undeleteAction' action='undeleteAction'/></toolbar></ui>");
            ReelListToolbar = (Toolbar)UIManager.GetWidget("/ReelListToolbar");
            ReelListToolbar.Name = "ReelListToolbar";
            ReelListToolbar.ShowArrow = false;
            vbox3.Add(ReelListToolbar);
            var w3 = (Box.BoxChild)vbox3[ReelListToolbar];
            w3.Position = 0;
            w3.Expand = false;
            w3.Fill = false;

            vbox6 = new VBox();
            vbox6.Name = "vbox6";
            vbox6.Spacing = 6;

            GtkScrolledWindow1 = new ScrolledWindow();
            GtkScrolledWindow1.Name = "GtkScrolledWindow1";
            GtkScrolledWindow1.ShadowType = ShadowType.In;
            ReelsTreeView = new TreeView();
            ReelsTreeView.CanFocus = true;
            ReelsTreeView.Name = "ReelsTreeView";
            GtkScrolledWindow1.Add(ReelsTreeView);
            vbox6.Add(GtkScrolledWindow1);
            var w5 = (Box.BoxChild)vbox6[GtkScrolledWindow1];
            w5.Position = 0;

            hseparator1 = new HSeparator();
            hseparator1.Name = "hseparator1";
            vbox6.Add(hseparator1);
            var w6 = (Box.BoxChild)vbox6[hseparator1];
            w6.Position = 1;
            w6.Expand = false;
            w6.Fill = false;

            ReqsLabel = new Label();
            ReqsLabel.Name = "ReqsLabel";
            ReqsLabel.LabelProp = Mono.Unix.Catalog.GetString("Запросы");
            vbox6.Add(ReqsLabel);
            var w7 = (Box.BoxChild)vbox6[ReqsLabel];
            w7.Position = 2;
            w7.Expand = false;
            w7.Fill = false;

            GtkScrolledWindow2 = new ScrolledWindow();
            GtkScrolledWindow2.Name = "GtkScrolledWindow2";
            GtkScrolledWindow2.ShadowType = ShadowType.In;
            ReqsTreeView = new TreeView();
            ReqsTreeView.CanFocus = true;
            ReqsTreeView.Name = "ReqsTreeView";
            GtkScrolledWindow2.Add(ReqsTreeView);
            vbox6.Add(GtkScrolledWindow2);
            var w9 = (Box.BoxChild)vbox6[GtkScrolledWindow2];
            w9.Position = 3;
            vbox3.Add(vbox6);
            var w10 = (Box.BoxChild)vbox3[vbox6];
            w10.Position = 1;
            hpaned1.Add(vbox3);
            var w11 = (Paned.PanedChild)hpaned1[vbox3];
            w11.Resize = false;

            vbox1 = new VBox();
            vbox1.Name = "vbox1";
            vbox1.Spacing = 6;

            // Second toolbar holds Apply, Save, Delete, Refresh and file reassignment, all acting
            // on the right-hand form.
            UIManager.AddUiFromString("<ui><toolbar name='ReelToolbar'><toolitem name='applyAction' action='applyAction'/><toolitem name='saveAction' action='saveAction'/><toolitem name='deleteAction' action='deleteAction'/><toolitem name='refreshAction' action='refreshAction'/><toolitem name='editAction' action='editAction'/></toolbar></ui>");
            ReelToolbar = (Toolbar)UIManager.GetWidget("/ReelToolbar");
            ReelToolbar.Name = "ReelToolbar";
            ReelToolbar.ShowArrow = false;
            vbox1.Add(ReelToolbar);
            var w12 = (Box.BoxChild)vbox1[ReelToolbar];
            w12.Position = 0;
            w12.Expand = false;
            w12.Fill = false;

            hbox1 = new HBox();
            hbox1.Name = "hbox1";
            hbox1.Spacing = 6;

            ReelNameLabel = new Label();
            ReelNameLabel.Name = "ReelNameLabel";
            ReelNameLabel.LabelProp = Mono.Unix.Catalog.GetString("Ролик");
            hbox1.Add(ReelNameLabel);
            var w13 = (Box.BoxChild)hbox1[ReelNameLabel];
            w13.Position = 0;
            w13.Expand = false;
            w13.Fill = false;

            ReelNameEntry = new Entry();
            ReelNameEntry.CanFocus = true;
            ReelNameEntry.Name = "ReelNameEntry";
            ReelNameEntry.IsEditable = true;
            ReelNameEntry.InvisibleChar = '●';
            hbox1.Add(ReelNameEntry);
            var w14 = (Box.BoxChild)hbox1[ReelNameEntry];
            w14.Position = 1;

            ReelDurationEntry = new Entry();
            ReelDurationEntry.CanFocus = true;
            ReelDurationEntry.Name = "ReelDurationEntry";
            // The duration field is display-only and filled by UpdateFieldsFromRecord.
            ReelDurationEntry.IsEditable = false;
            ReelDurationEntry.WidthChars = 10;
            ReelDurationEntry.InvisibleChar = '•';
            hbox1.Add(ReelDurationEntry);
            var w15 = (Box.BoxChild)hbox1[ReelDurationEntry];
            w15.Position = 2;
            vbox1.Add(hbox1);
            var w16 = (Box.BoxChild)vbox1[hbox1];
            w16.Position = 1;
            w16.Expand = false;
            w16.Fill = false;

            hbox6 = new HBox();
            hbox6.Name = "hbox6";
            hbox6.Spacing = 6;

            ReelURNLabel = new Label();
            ReelURNLabel.Name = "ReelURNLabel";
            ReelURNLabel.LabelProp = Mono.Unix.Catalog.GetString("Файл");
            hbox6.Add(ReelURNLabel);
            var w17 = (Box.BoxChild)hbox6[ReelURNLabel];
            w17.Position = 0;
            w17.Expand = false;
            w17.Fill = false;

            ReelURNEntry = new Entry();
            ReelURNEntry.CanFocus = true;
            ReelURNEntry.Name = "ReelURNEntry";
            // The file field is display-only; UpdateFieldsFromRecord fills it with the URN or the
            // mediabase file name.
            ReelURNEntry.IsEditable = false;
            ReelURNEntry.InvisibleChar = '●';
            hbox6.Add(ReelURNEntry);
            var w18 = (Box.BoxChild)hbox6[ReelURNEntry];
            w18.Position = 1;
            vbox1.Add(hbox6);
            var w19 = (Box.BoxChild)vbox1[hbox6];
            w19.Position = 2;
            w19.Expand = false;
            w19.Fill = false;

            hbox2 = new HBox();
            hbox2.Name = "hbox2";
            hbox2.Spacing = 6;

            vbox4 = new VBox();
            vbox4.Name = "vbox4";
            vbox4.Spacing = 6;

            label4 = new Label();
            label4.Name = "label4";
            label4.LabelProp = Mono.Unix.Catalog.GetString("Выход ролика с даты");
            vbox4.Add(label4);
            var w20 = (Box.BoxChild)vbox4[label4];
            w20.Position = 0;
            w20.Expand = false;
            w20.Fill = false;

            FromCalendar = new Calendar();
            // Calendars, Today buttons, the system box, time combos, five-minute checks and the
            // spin all start insensitive until SetAllSensitive enables them.
            FromCalendar.Sensitive = false;
            FromCalendar.CanFocus = true;
            FromCalendar.Name = "FromCalendar";
            FromCalendar.DisplayOptions = CalendarDisplayOptions.ShowHeading | CalendarDisplayOptions.ShowDayNames;
            vbox4.Add(FromCalendar);
            var w21 = (Box.BoxChild)vbox4[FromCalendar];
            w21.Position = 1;
            w21.Expand = false;
            w21.Fill = false;

            TodayFromButton = new Button();
            TodayFromButton.Sensitive = false;
            TodayFromButton.CanFocus = true;
            TodayFromButton.Name = "TodayFromButton";
            TodayFromButton.UseUnderline = true;
            TodayFromButton.FocusOnClick = false;
            TodayFromButton.Label = Mono.Unix.Catalog.GetString("Сегодня");
            vbox4.Add(TodayFromButton);
            var w22 = (Box.BoxChild)vbox4[TodayFromButton];
            w22.Position = 2;
            w22.Expand = false;
            w22.Fill = false;
            hbox2.Add(vbox4);
            var w23 = (Box.BoxChild)hbox2[vbox4];
            w23.Position = 0;
            w23.Expand = false;
            w23.Fill = false;

            vbox5 = new VBox();
            vbox5.Name = "vbox5";
            vbox5.Spacing = 6;

            label5 = new Label();
            label5.Name = "label5";
            label5.LabelProp = Mono.Unix.Catalog.GetString("по дату");
            vbox5.Add(label5);
            var w24 = (Box.BoxChild)vbox5[label5];
            w24.Position = 0;
            w24.Expand = false;
            w24.Fill = false;

            ToCalendar = new Calendar();
            ToCalendar.Sensitive = false;
            ToCalendar.CanFocus = true;
            ToCalendar.Name = "ToCalendar";
            ToCalendar.DisplayOptions = CalendarDisplayOptions.ShowHeading | CalendarDisplayOptions.ShowDayNames;
            vbox5.Add(ToCalendar);
            var w25 = (Box.BoxChild)vbox5[ToCalendar];
            w25.Position = 1;
            w25.Expand = false;
            w25.Fill = false;

            TodayToButton = new Button();
            TodayToButton.Sensitive = false;
            TodayToButton.CanFocus = true;
            TodayToButton.Name = "TodayToButton";
            TodayToButton.UseUnderline = true;
            TodayToButton.FocusOnClick = false;
            TodayToButton.Label = Mono.Unix.Catalog.GetString("Сегодня");
            vbox5.Add(TodayToButton);
            var w26 = (Box.BoxChild)vbox5[TodayToButton];
            w26.Position = 2;
            w26.Expand = false;
            w26.Fill = false;
            hbox2.Add(vbox5);
            var w27 = (Box.BoxChild)hbox2[vbox5];
            w27.Position = 1;
            w27.Expand = false;
            w27.Fill = false;

            vbox7 = new VBox();
            vbox7.Name = "vbox7";
            vbox7.Spacing = 6;

            ReelIsSystem = new CheckButton();
            ReelIsSystem.Sensitive = false;
            ReelIsSystem.CanFocus = true;
            ReelIsSystem.Name = "ReelIsSystem";
            ReelIsSystem.Label = Mono.Unix.Catalog.GetString("Системный ролик");
            ReelIsSystem.DrawIndicator = true;
            ReelIsSystem.UseUnderline = true;
            vbox7.Add(ReelIsSystem);
            var w28 = (Box.BoxChild)vbox7[ReelIsSystem];
            w28.Position = 0;
            w28.Expand = false;
            w28.Fill = false;

            hbox3 = new HBox();
            hbox3.Name = "hbox3";
            hbox3.Spacing = 6;

            label6 = new Label();
            label6.Name = "label6";
            label6.LabelProp = Mono.Unix.Catalog.GetString("Время выхода");
            hbox3.Add(label6);
            var w29 = (Box.BoxChild)hbox3[label6];
            w29.Position = 0;
            w29.Expand = false;
            w29.Fill = false;

            // Twenty-four hour presets, where index n is n:00; the entry also accepts typed text.
            TimeBeginEntry = ComboBoxEntry.NewText();
            TimeBeginEntry.AppendText(Mono.Unix.Catalog.GetString("00:00\r"));
            TimeBeginEntry.AppendText(Mono.Unix.Catalog.GetString("01:00\r"));
            TimeBeginEntry.AppendText(Mono.Unix.Catalog.GetString("02:00\r"));
            TimeBeginEntry.AppendText(Mono.Unix.Catalog.GetString("03:00\r"));
            TimeBeginEntry.AppendText(Mono.Unix.Catalog.GetString("04:00\r"));
            TimeBeginEntry.AppendText(Mono.Unix.Catalog.GetString("05:00\r"));
            TimeBeginEntry.AppendText(Mono.Unix.Catalog.GetString("06:00\r"));
            TimeBeginEntry.AppendText(Mono.Unix.Catalog.GetString("07:00\r"));
            TimeBeginEntry.AppendText(Mono.Unix.Catalog.GetString("08:00\r"));
            TimeBeginEntry.AppendText(Mono.Unix.Catalog.GetString("09:00\r"));
            TimeBeginEntry.AppendText(Mono.Unix.Catalog.GetString("10:00\r"));
            TimeBeginEntry.AppendText(Mono.Unix.Catalog.GetString("11:00\r"));
            TimeBeginEntry.AppendText(Mono.Unix.Catalog.GetString("12:00\r"));
            TimeBeginEntry.AppendText(Mono.Unix.Catalog.GetString("13:00\r"));
            TimeBeginEntry.AppendText(Mono.Unix.Catalog.GetString("14:00\r"));
            TimeBeginEntry.AppendText(Mono.Unix.Catalog.GetString("15:00\r"));
            TimeBeginEntry.AppendText(Mono.Unix.Catalog.GetString("16:00\r"));
            TimeBeginEntry.AppendText(Mono.Unix.Catalog.GetString("17:00\r"));
            TimeBeginEntry.AppendText(Mono.Unix.Catalog.GetString("18:00\r"));
            TimeBeginEntry.AppendText(Mono.Unix.Catalog.GetString("19:00\r"));
            TimeBeginEntry.AppendText(Mono.Unix.Catalog.GetString("20:00\r"));
            TimeBeginEntry.AppendText(Mono.Unix.Catalog.GetString("21:00\r"));
            TimeBeginEntry.AppendText(Mono.Unix.Catalog.GetString("22:00\r"));
            TimeBeginEntry.AppendText(Mono.Unix.Catalog.GetString("23:00"));
            TimeBeginEntry.WidthRequest = 80;
            TimeBeginEntry.Sensitive = false;
            TimeBeginEntry.Name = "TimeBeginEntry";
            // Index 9 preselects 09:00 as the default start.
            TimeBeginEntry.Active = 9;
            hbox3.Add(TimeBeginEntry);
            var w30 = (Box.BoxChild)hbox3[TimeBeginEntry];
            w30.Position = 1;
            w30.Expand = false;
            w30.Fill = false;

            TimeEndEntry = ComboBoxEntry.NewText();
            TimeEndEntry.AppendText(Mono.Unix.Catalog.GetString("00:00\r"));
            TimeEndEntry.AppendText(Mono.Unix.Catalog.GetString("01:00\r"));
            TimeEndEntry.AppendText(Mono.Unix.Catalog.GetString("02:00\r"));
            TimeEndEntry.AppendText(Mono.Unix.Catalog.GetString("03:00\r"));
            TimeEndEntry.AppendText(Mono.Unix.Catalog.GetString("04:00\r"));
            TimeEndEntry.AppendText(Mono.Unix.Catalog.GetString("05:00\r"));
            TimeEndEntry.AppendText(Mono.Unix.Catalog.GetString("06:00\r"));
            TimeEndEntry.AppendText(Mono.Unix.Catalog.GetString("07:00\r"));
            TimeEndEntry.AppendText(Mono.Unix.Catalog.GetString("08:00\r"));
            TimeEndEntry.AppendText(Mono.Unix.Catalog.GetString("09:00\r"));
            TimeEndEntry.AppendText(Mono.Unix.Catalog.GetString("10:00\r"));
            TimeEndEntry.AppendText(Mono.Unix.Catalog.GetString("11:00\r"));
            TimeEndEntry.AppendText(Mono.Unix.Catalog.GetString("12:00\r"));
            TimeEndEntry.AppendText(Mono.Unix.Catalog.GetString("13:00\r"));
            TimeEndEntry.AppendText(Mono.Unix.Catalog.GetString("14:00\r"));
            TimeEndEntry.AppendText(Mono.Unix.Catalog.GetString("15:00\r"));
            TimeEndEntry.AppendText(Mono.Unix.Catalog.GetString("16:00\r"));
            TimeEndEntry.AppendText(Mono.Unix.Catalog.GetString("17:00\r"));
            TimeEndEntry.AppendText(Mono.Unix.Catalog.GetString("18:00\r"));
            TimeEndEntry.AppendText(Mono.Unix.Catalog.GetString("19:00\r"));
            TimeEndEntry.AppendText(Mono.Unix.Catalog.GetString("20:00\r"));
            TimeEndEntry.AppendText(Mono.Unix.Catalog.GetString("21:00\r"));
            TimeEndEntry.AppendText(Mono.Unix.Catalog.GetString("22:00\r"));
            TimeEndEntry.AppendText(Mono.Unix.Catalog.GetString("23:00"));
            TimeEndEntry.WidthRequest = 80;
            TimeEndEntry.Sensitive = false;
            TimeEndEntry.Name = "TimeEndEntry";
            // Index 18 preselects 18:00 as the default end.
            TimeEndEntry.Active = 18;
            hbox3.Add(TimeEndEntry);
            var w31 = (Box.BoxChild)hbox3[TimeEndEntry];
            w31.Position = 2;
            w31.Expand = false;
            w31.Fill = false;
            vbox7.Add(hbox3);
            var w32 = (Box.BoxChild)vbox7[hbox3];
            w32.Position = 1;
            w32.Expand = false;
            w32.Fill = false;

            hbox9 = new HBox();
            hbox9.Name = "hbox9";
            hbox9.Spacing = 6;

            vbox8 = new VBox();
            vbox8.Name = "vbox8";
            vbox8.Spacing = 6;

            hbox7 = new HBox();
            hbox7.Name = "hbox7";
            hbox7.Spacing = 6;

            checkbuttonMo = new CheckButton();
            checkbuttonMo.CanFocus = true;
            checkbuttonMo.Name = "checkbuttonMo";
            checkbuttonMo.Label = Mono.Unix.Catalog.GetString("Пн");
            checkbuttonMo.DrawIndicator = false;
            checkbuttonMo.UseUnderline = true;
            checkbuttonMo.FocusOnClick = false;
            hbox7.Add(checkbuttonMo);
            var w33 = (Box.BoxChild)hbox7[checkbuttonMo];
            w33.Position = 0;

            checkbuttonTu = new CheckButton();
            checkbuttonTu.CanFocus = true;
            checkbuttonTu.Name = "checkbuttonTu";
            checkbuttonTu.Label = Mono.Unix.Catalog.GetString("Вт");
            checkbuttonTu.DrawIndicator = false;
            checkbuttonTu.UseUnderline = true;
            checkbuttonTu.FocusOnClick = false;
            hbox7.Add(checkbuttonTu);
            var w34 = (Box.BoxChild)hbox7[checkbuttonTu];
            w34.Position = 1;

            checkbuttonWe = new CheckButton();
            checkbuttonWe.CanFocus = true;
            checkbuttonWe.Name = "checkbuttonWe";
            checkbuttonWe.Label = Mono.Unix.Catalog.GetString("Ср");
            checkbuttonWe.DrawIndicator = false;
            checkbuttonWe.UseUnderline = true;
            checkbuttonWe.FocusOnClick = false;
            hbox7.Add(checkbuttonWe);
            var w35 = (Box.BoxChild)hbox7[checkbuttonWe];
            w35.Position = 2;

            checkbuttonTh = new CheckButton();
            checkbuttonTh.CanFocus = true;
            checkbuttonTh.Name = "checkbuttonTh";
            checkbuttonTh.Label = Mono.Unix.Catalog.GetString("Чт");
            checkbuttonTh.DrawIndicator = false;
            checkbuttonTh.UseUnderline = true;
            checkbuttonTh.FocusOnClick = false;
            hbox7.Add(checkbuttonTh);
            var w36 = (Box.BoxChild)hbox7[checkbuttonTh];
            w36.Position = 3;

            checkbuttonFr = new CheckButton();
            checkbuttonFr.CanFocus = true;
            checkbuttonFr.Name = "checkbuttonFr";
            checkbuttonFr.Label = Mono.Unix.Catalog.GetString("Пт");
            checkbuttonFr.DrawIndicator = false;
            checkbuttonFr.UseUnderline = true;
            checkbuttonFr.FocusOnClick = false;
            hbox7.Add(checkbuttonFr);
            var w37 = (Box.BoxChild)hbox7[checkbuttonFr];
            w37.Position = 4;
            vbox8.Add(hbox7);
            var w38 = (Box.BoxChild)vbox8[hbox7];
            w38.Position = 0;
            w38.Expand = false;
            w38.Fill = false;

            hbox10 = new HBox();
            hbox10.Name = "hbox10";
            hbox10.Spacing = 6;

            checkbuttonAll = new CheckButton();
            checkbuttonAll.CanFocus = true;
            checkbuttonAll.Name = "checkbuttonAll";
            checkbuttonAll.Label = Mono.Unix.Catalog.GetString("Вся неделя");
            checkbuttonAll.DrawIndicator = false;
            checkbuttonAll.UseUnderline = true;
            checkbuttonAll.FocusOnClick = false;
            hbox10.Add(checkbuttonAll);
            var w39 = (Box.BoxChild)hbox10[checkbuttonAll];
            w39.Position = 0;

            checkbuttonWork = new CheckButton();
            checkbuttonWork.CanFocus = true;
            checkbuttonWork.Name = "checkbuttonWork";
            checkbuttonWork.Label = Mono.Unix.Catalog.GetString("Пн-Пт");
            checkbuttonWork.DrawIndicator = false;
            checkbuttonWork.UseUnderline = true;
            checkbuttonWork.FocusOnClick = false;
            hbox10.Add(checkbuttonWork);
            var w40 = (Box.BoxChild)hbox10[checkbuttonWork];
            w40.Position = 1;

            checkbuttonSa = new CheckButton();
            checkbuttonSa.CanFocus = true;
            checkbuttonSa.Name = "checkbuttonSa";
            checkbuttonSa.Label = Mono.Unix.Catalog.GetString("Сб");
            checkbuttonSa.DrawIndicator = false;
            checkbuttonSa.UseUnderline = true;
            checkbuttonSa.FocusOnClick = false;
            hbox10.Add(checkbuttonSa);
            var w41 = (Box.BoxChild)hbox10[checkbuttonSa];
            w41.Position = 2;

            checkbuttonSu = new CheckButton();
            checkbuttonSu.CanFocus = true;
            checkbuttonSu.Name = "checkbuttonSu";
            checkbuttonSu.Label = Mono.Unix.Catalog.GetString("Вс");
            checkbuttonSu.DrawIndicator = false;
            checkbuttonSu.UseUnderline = true;
            checkbuttonSu.FocusOnClick = false;
            hbox10.Add(checkbuttonSu);
            var w42 = (Box.BoxChild)hbox10[checkbuttonSu];
            w42.Position = 3;
            vbox8.Add(hbox10);
            var w43 = (Box.BoxChild)vbox8[hbox10];
            w43.Position = 1;
            w43.Expand = false;
            w43.Fill = false;
            hbox9.Add(vbox8);
            var w44 = (Box.BoxChild)hbox9[vbox8];
            w44.Position = 0;
            vbox7.Add(hbox9);
            var w45 = (Box.BoxChild)vbox7[hbox9];
            w45.Position = 2;
            w45.Expand = false;
            w45.Fill = false;

            hbox4 = new HBox();
            hbox4.Name = "hbox4";
            hbox4.Spacing = 6;

            label15 = new Label();
            label15.Name = "label15";
            label15.LabelProp = Mono.Unix.Catalog.GetString("Время часа");
            label15.Justify = Justification.Fill;
            hbox4.Add(label15);
            var w46 = (Box.BoxChild)hbox4[label15];
            w46.Position = 0;
            w46.Expand = false;
            w46.Fill = false;

            // Four rows by six columns: labels 0..25 on row 0, their boxes on row 1, boxes for
            // 30..55 on row 2 and their labels on row 3; e.g. check40 sits at row 2, column 2
            // above the label "40".
            table1 = new Table(4, 6, false);
            table1.Name = "table1";

            check = new CheckButton();
            check.Sensitive = false;
            check.Name = "check";
            check.Label = "";
            // Minute 0 is the only slot checked by default.
            check.Active = true;
            check.DrawIndicator = true;
            check.UseUnderline = true;
            check.FocusOnClick = false;
            table1.Add(check);
            var w47 = (Table.TableChild)table1[check];
            w47.TopAttach = 1;
            w47.BottomAttach = 2;
            w47.XOptions = AttachOptions.Fill;
            w47.YOptions = AttachOptions.Fill;

            check10 = new CheckButton();
            check10.Sensitive = false;
            check10.Name = "check10";
            check10.Label = "";
            check10.DrawIndicator = true;
            check10.UseUnderline = true;
            check10.FocusOnClick = false;
            table1.Add(check10);
            var w48 = (Table.TableChild)table1[check10];
            w48.TopAttach = 1;
            w48.BottomAttach = 2;
            w48.LeftAttach = 2;
            w48.RightAttach = 3;
            w48.XOptions = AttachOptions.Fill;
            w48.YOptions = AttachOptions.Fill;

            check15 = new CheckButton();
            check15.Sensitive = false;
            check15.Name = "check15";
            check15.Label = "";
            check15.DrawIndicator = true;
            check15.UseUnderline = true;
            check15.FocusOnClick = false;
            table1.Add(check15);
            var w49 = (Table.TableChild)table1[check15];
            w49.TopAttach = 1;
            w49.BottomAttach = 2;
            w49.LeftAttach = 3;
            w49.RightAttach = 4;
            w49.XOptions = AttachOptions.Fill;
            w49.YOptions = AttachOptions.Fill;

            check20 = new CheckButton();
            check20.Sensitive = false;
            check20.Name = "check20";
            check20.Label = "";
            check20.DrawIndicator = true;
            check20.UseUnderline = true;
            check20.FocusOnClick = false;
            table1.Add(check20);
            var w50 = (Table.TableChild)table1[check20];
            w50.TopAttach = 1;
            w50.BottomAttach = 2;
            w50.LeftAttach = 4;
            w50.RightAttach = 5;
            w50.XOptions = AttachOptions.Fill;
            w50.YOptions = AttachOptions.Fill;

            check25 = new CheckButton();
            check25.Sensitive = false;
            check25.Name = "check25";
            check25.Label = "";
            check25.DrawIndicator = true;
            check25.UseUnderline = true;
            check25.FocusOnClick = false;
            table1.Add(check25);
            var w51 = (Table.TableChild)table1[check25];
            w51.TopAttach = 1;
            w51.BottomAttach = 2;
            w51.LeftAttach = 5;
            w51.RightAttach = 6;
            w51.XOptions = AttachOptions.Fill;
            w51.YOptions = AttachOptions.Fill;

            check30 = new CheckButton();
            check30.Sensitive = false;
            check30.Name = "check30";
            check30.Label = "";
            check30.DrawIndicator = true;
            check30.UseUnderline = true;
            check30.FocusOnClick = false;
            table1.Add(check30);
            var w52 = (Table.TableChild)table1[check30];
            w52.TopAttach = 2;
            w52.BottomAttach = 3;
            w52.XOptions = AttachOptions.Fill;
            w52.YOptions = AttachOptions.Fill;

            check35 = new CheckButton();
            check35.Sensitive = false;
            check35.Name = "check35";
            check35.Label = "";
            check35.DrawIndicator = true;
            check35.UseUnderline = true;
            check35.FocusOnClick = false;
            table1.Add(check35);
            var w53 = (Table.TableChild)table1[check35];
            w53.TopAttach = 2;
            w53.BottomAttach = 3;
            w53.LeftAttach = 1;
            w53.RightAttach = 2;
            w53.XOptions = AttachOptions.Fill;
            w53.YOptions = AttachOptions.Fill;

            check40 = new CheckButton();
            check40.Sensitive = false;
            check40.Name = "check40";
            check40.Label = "";
            check40.DrawIndicator = true;
            check40.UseUnderline = true;
            check40.FocusOnClick = false;
            table1.Add(check40);
            var w54 = (Table.TableChild)table1[check40];
            w54.TopAttach = 2;
            w54.BottomAttach = 3;
            w54.LeftAttach = 2;
            w54.RightAttach = 3;
            w54.XOptions = AttachOptions.Fill;
            w54.YOptions = AttachOptions.Fill;

            check45 = new CheckButton();
            check45.Sensitive = false;
            check45.Name = "check45";
            check45.Label = "";
            check45.DrawIndicator = true;
            check45.UseUnderline = true;
            check45.FocusOnClick = false;
            table1.Add(check45);
            var w55 = (Table.TableChild)table1[check45];
            w55.TopAttach = 2;
            w55.BottomAttach = 3;
            w55.LeftAttach = 3;
            w55.RightAttach = 4;
            w55.XOptions = AttachOptions.Fill;
            w55.YOptions = AttachOptions.Fill;

            check5 = new CheckButton();
            check5.Sensitive = false;
            check5.Name = "check5";
            check5.Label = "";
            check5.DrawIndicator = true;
            check5.UseUnderline = true;
            check5.FocusOnClick = false;
            table1.Add(check5);
            var w56 = (Table.TableChild)table1[check5];
            w56.TopAttach = 1;
            w56.BottomAttach = 2;
            w56.LeftAttach = 1;
            w56.RightAttach = 2;
            w56.XOptions = AttachOptions.Fill;
            w56.YOptions = AttachOptions.Fill;

            check50 = new CheckButton();
            check50.Sensitive = false;
            check50.Name = "check50";
            check50.Label = "";
            check50.DrawIndicator = true;
            check50.UseUnderline = true;
            check50.FocusOnClick = false;
            table1.Add(check50);
            var w57 = (Table.TableChild)table1[check50];
            w57.TopAttach = 2;
            w57.BottomAttach = 3;
            w57.LeftAttach = 4;
            w57.RightAttach = 5;
            w57.XOptions = AttachOptions.Fill;
            w57.YOptions = AttachOptions.Fill;

            check55 = new CheckButton();
            check55.Sensitive = false;
            check55.Name = "check55";
            check55.Label = "";
            check55.DrawIndicator = true;
            check55.UseUnderline = true;
            check55.FocusOnClick = false;
            table1.Add(check55);
            var w58 = (Table.TableChild)table1[check55];
            w58.TopAttach = 2;
            w58.BottomAttach = 3;
            w58.LeftAttach = 5;
            w58.RightAttach = 6;
            w58.XOptions = AttachOptions.Fill;
            w58.YOptions = AttachOptions.Fill;

            label10 = new Label();
            label10.Name = "label10";
            label10.LabelProp = Mono.Unix.Catalog.GetString("15");
            table1.Add(label10);
            var w59 = (Table.TableChild)table1[label10];
            w59.LeftAttach = 3;
            w59.RightAttach = 4;
            w59.XOptions = AttachOptions.Fill;
            w59.YOptions = AttachOptions.Fill;

            label11 = new Label();
            label11.Name = "label11";
            label11.LabelProp = Mono.Unix.Catalog.GetString("20");
            table1.Add(label11);
            var w60 = (Table.TableChild)table1[label11];
            w60.LeftAttach = 4;
            w60.RightAttach = 5;
            w60.XOptions = AttachOptions.Fill;
            w60.YOptions = AttachOptions.Fill;

            label12 = new Label();
            label12.Name = "label12";
            label12.LabelProp = Mono.Unix.Catalog.GetString("25");
            table1.Add(label12);
            var w61 = (Table.TableChild)table1[label12];
            w61.LeftAttach = 5;
            w61.RightAttach = 6;
            w61.XOptions = AttachOptions.Expand;
            w61.YOptions = AttachOptions.Fill;

            label13 = new Label();
            label13.Name = "label13";
            label13.LabelProp = Mono.Unix.Catalog.GetString("30");
            table1.Add(label13);
            var w62 = (Table.TableChild)table1[label13];
            w62.TopAttach = 3;
            w62.BottomAttach = 4;
            w62.XOptions = AttachOptions.Fill;
            w62.YOptions = AttachOptions.Fill;

            label14 = new Label();
            label14.Name = "label14";
            label14.LabelProp = Mono.Unix.Catalog.GetString("35");
            table1.Add(label14);
            var w63 = (Table.TableChild)table1[label14];
            w63.TopAttach = 3;
            w63.BottomAttach = 4;
            w63.LeftAttach = 1;
            w63.RightAttach = 2;
            w63.XOptions = AttachOptions.Fill;
            w63.YOptions = AttachOptions.Fill;

            label16 = new Label();
            label16.Name = "label16";
            label16.LabelProp = Mono.Unix.Catalog.GetString("40");
            table1.Add(label16);
            var w64 = (Table.TableChild)table1[label16];
            w64.TopAttach = 3;
            w64.BottomAttach = 4;
            w64.LeftAttach = 2;
            w64.RightAttach = 3;
            w64.XOptions = AttachOptions.Fill;
            w64.YOptions = AttachOptions.Fill;

            label17 = new Label();
            label17.Name = "label17";
            label17.LabelProp = Mono.Unix.Catalog.GetString("45");
            table1.Add(label17);
            var w65 = (Table.TableChild)table1[label17];
            w65.TopAttach = 3;
            w65.BottomAttach = 4;
            w65.LeftAttach = 3;
            w65.RightAttach = 4;
            w65.XOptions = AttachOptions.Fill;
            w65.YOptions = AttachOptions.Fill;

            label18 = new Label();
            label18.Name = "label18";
            label18.LabelProp = Mono.Unix.Catalog.GetString("50");
            table1.Add(label18);
            var w66 = (Table.TableChild)table1[label18];
            w66.TopAttach = 3;
            w66.BottomAttach = 4;
            w66.LeftAttach = 4;
            w66.RightAttach = 5;
            w66.XOptions = AttachOptions.Fill;
            w66.YOptions = AttachOptions.Fill;

            label19 = new Label();
            label19.Name = "label19";
            label19.LabelProp = Mono.Unix.Catalog.GetString("55");
            table1.Add(label19);
            var w67 = (Table.TableChild)table1[label19];
            w67.TopAttach = 3;
            w67.BottomAttach = 4;
            w67.LeftAttach = 5;
            w67.RightAttach = 6;
            w67.XOptions = AttachOptions.Fill;
            w67.YOptions = AttachOptions.Fill;

            label7 = new Label();
            label7.Name = "label7";
            label7.LabelProp = Mono.Unix.Catalog.GetString("0");
            table1.Add(label7);
            var w68 = (Table.TableChild)table1[label7];
            w68.XOptions = AttachOptions.Fill;
            w68.YOptions = AttachOptions.Fill;

            label8 = new Label();
            label8.Name = "label8";
            label8.LabelProp = Mono.Unix.Catalog.GetString("5");
            table1.Add(label8);
            var w69 = (Table.TableChild)table1[label8];
            w69.LeftAttach = 1;
            w69.RightAttach = 2;
            w69.XOptions = AttachOptions.Fill;
            w69.YOptions = AttachOptions.Fill;

            label9 = new Label();
            label9.Name = "label9";
            label9.LabelProp = Mono.Unix.Catalog.GetString("10");
            table1.Add(label9);
            var w70 = (Table.TableChild)table1[label9];
            w70.LeftAttach = 2;
            w70.RightAttach = 3;
            w70.XOptions = AttachOptions.Fill;
            w70.YOptions = AttachOptions.Fill;
            hbox4.Add(table1);
            var w71 = (Box.BoxChild)hbox4[table1];
            w71.Position = 1;
            w71.Expand = false;
            vbox7.Add(hbox4);
            var w72 = (Box.BoxChild)vbox7[hbox4];
            w72.Position = 3;

            hbox5 = new HBox();
            hbox5.Name = "hbox5";
            hbox5.Spacing = 6;

            label1 = new Label();
            label1.Name = "label1";
            label1.Xalign = 0F;
            label1.LabelProp = Mono.Unix.Catalog.GetString("Порядок в блоке");
            hbox5.Add(label1);
            var w73 = (Box.BoxChild)hbox5[label1];
            w73.Position = 0;
            w73.Expand = false;

            // Block order from 0 to 100 in steps of 1, with 10 per page.
            OrderSpin = new SpinButton(0D, 100D, 1D);
            OrderSpin.Sensitive = false;
            OrderSpin.CanFocus = true;
            OrderSpin.Name = "OrderSpin";
            OrderSpin.Adjustment.PageIncrement = 10D;
            OrderSpin.ClimbRate = 1D;
            OrderSpin.Numeric = true;
            hbox5.Add(OrderSpin);
            var w74 = (Box.BoxChild)hbox5[OrderSpin];
            w74.Position = 1;
            w74.Expand = false;
            w74.Fill = false;
            vbox7.Add(hbox5);
            var w75 = (Box.BoxChild)vbox7[hbox5];
            w75.Position = 4;
            w75.Expand = false;
            w75.Fill = false;
            hbox2.Add(vbox7);
            var w76 = (Box.BoxChild)hbox2[vbox7];
            w76.Position = 2;
            vbox1.Add(hbox2);
            var w77 = (Box.BoxChild)vbox1[hbox2];
            w77.Position = 3;
            w77.Expand = false;
            w77.Fill = false;

            GtkScrolledWindow = new ScrolledWindow();
            GtkScrolledWindow.Name = "GtkScrolledWindow";
            GtkScrolledWindow.ShadowType = ShadowType.In;
            ScheduleTable = new TreeView();
            ScheduleTable.CanFocus = true;
            ScheduleTable.Name = "ScheduleTable";
            GtkScrolledWindow.Add(ScheduleTable);
            vbox1.Add(GtkScrolledWindow);
            var w79 = (Box.BoxChild)vbox1[GtkScrolledWindow];
            w79.Position = 4;
            hpaned1.Add(vbox1);
            vbox2.Add(hpaned1);
            var w81 = (Box.BoxChild)vbox2[hpaned1];
            w81.Position = 0;

            reelStatusBar = new Statusbar();
            reelStatusBar.Name = "reelStatusBar";
            reelStatusBar.Spacing = 6;

            reelStatusLabel = new Label();
            reelStatusLabel.Name = "reelStatusLabel";
            reelStatusBar.Add(reelStatusLabel);
            var w82 = (Box.BoxChild)reelStatusBar[reelStatusLabel];
            w82.Position = 1;
            w82.Expand = false;
            w82.Fill = false;

            reelStatusProgress = new ProgressBar();
            reelStatusProgress.Name = "reelStatusProgress";
            reelStatusBar.Add(reelStatusProgress);
            var w83 = (Box.BoxChild)reelStatusBar[reelStatusProgress];
            w83.Position = 2;
            vbox2.Add(reelStatusBar);
            var w84 = (Box.BoxChild)vbox2[reelStatusBar];
            w84.Position = 1;
            w84.Expand = false;
            w84.Fill = false;
            Add(vbox2);
            if (Child != null)
            {
                Child.ShowAll();
            }
            w1.SetUiManager(UIManager);
            // The status bar and the widget itself start hidden, leaving showing to the container
            // that hosts this widget.
            reelStatusBar.Hide();
            Hide();

            // Handlers are attached only after the initial values above are set, so preselecting
            // the time combos and checking minute 0 during construction triggers no handler.
            openAction.Activated += OnOpenActionActivated;
            applyAction.Activated += OnApplyActionActivated;
            saveAction.Activated += OnSaveActionActivated;
            deleteAction.Activated += OnDeleteActionActivated;
            refreshAction.Activated += OnRefreshActionActivated;
            undeleteAction.Toggled += OnUndeleteActionToggled;
            selectReelFormMediabase.Activated += OnSelectReelFormMediabaseActivated;
            editAction.Activated += OnReAssignActionActivated;
            ReelsTreeView.CursorChanged += OnReelsTreeViewCursorChanged;
            ReelsTreeView.RowActivated += OnReelsTreeViewRowActivated;
            ReqsTreeView.CursorChanged += OnReqsTreeViewCursorChanged;
            checkbuttonMo.Clicked += OnCheckbuttonMoClicked;
            checkbuttonTu.Clicked += OnCheckbuttonTuClicked;
            checkbuttonWe.Clicked += OnCheckbuttonWeClicked;
            checkbuttonTh.Clicked += OnCheckbuttonThClicked;
            checkbuttonFr.Clicked += OnCheckbuttonFrClicked;
            checkbuttonAll.Clicked += OnCheckbuttonAllClicked;
            checkbuttonWork.Clicked += OnCheckbuttonWorkClicked;
            checkbuttonSa.Clicked += OnCheckbuttonSaClicked;
            checkbuttonSu.Clicked += OnCheckbuttonSuClicked;
            ScheduleTable.CursorChanged += OnScheduleTableCursorChanged;
        }
    }
}
