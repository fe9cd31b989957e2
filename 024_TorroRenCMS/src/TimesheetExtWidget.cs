/*
 * Edits a player's playlist schedule in a GTK widget: an upper table lists timesheet playlists
 * with their date range, daily time window, weekdays, shuffle and priority, and a lower table
 * lists the reels of the selected playlist with their skip settings. Setting ActivePlayerId
 * creates a PlaylistExtManager for that player and fills the playlist table with the TimesheetItem
 * objects its Enumerate returns, so cell edits change those objects in place. Save and Generate
 * copy the table rows back into the manager through PutSheetIntoManager before calling SaveData,
 * and Generate then calls Generate on the manager. Reels come from a file chooser or a media-base
 * track chooser, are registered in AppCMS.Db and are then appended to the selected playlist. A
 * long-running background task polls the generation status every ten seconds and posts label
 * changes to the GTK main loop, while the side weekday toggles only set the weekdays given to
 * newly added playlists.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DbLayer.DTO;
using DbLayer.DTO.Playlists;
using FluentValidation.Results;
using Gdk;
using Gtk;
using Hyena;
using MediaBase.Core.Entities;
using NLog;
using TorroRen.CMS.StateProviders;
using TorroRen.CMS.Validators;
using TorroRen.Common;
using Playlist.Data;
using Task = System.Threading.Tasks.Task;
using TimesheetItem = Playlist.Data.TimesheetItem;
using TimesheetReelItem = Playlist.Data.TimesheetReelItem;
using DaysOfTheWeek = DbLayer.DTO.DaysOfTheWeek;

namespace TorroRen.CMS
{
    /// <summary>
    /// The widget keeps no second copy of the schedule: the playlist ListStore is the working set
    /// until PutSheetIntoManager replaces the manager's contents with its rows.
    /// </summary>
    [System.ComponentModel.ToolboxItem(true)]
    public class TimesheetExtWidget : Gtk.Bin
    {
        /// <summary>
        /// Length of a new playlist's date range: 120 months, so a playlist added today ends ten
        /// years from today unless its end date is edited.
        /// </summary>
        private const int DefaultPlaylistProgramDurationInMonths = 120;

        private readonly Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Written inside the operation passed to WaitOperationInvoker and read from the polling
        /// thread through ActivePlayerId.
        /// </summary>
        private Guid _activePlayerId;
        public Guid ActivePlayerId
        {
            get { return _activePlayerId; }
            // Changing the id replaces _manager and forces a reload; assigning the same id again
            // reloads only if no load has happened yet for the current manager.
            set
            {
                if (_activePlayerId != value)
                {
                    // The operation hands its exception back as a return value instead of throwing
                    // it, and the exception is then logged and rethrown here on the caller's
                    // thread.
                    var exception = WaitOperationInvoker.InvokeOperation(() =>
                    {
                        try
                        {
                            _activePlayerId = value;
                            // A new manager per player; the previous one and any unsaved table
                            // edits are dropped once LoadData below rebuilds the tables.
                            _manager = new PlaylistExtManager(_activePlayerId);
                            return null;
                        }
                        catch(Exception e)
                        {
                            return e;
                        }
                    }, 
                    "Загрузка данных...");
                    if (exception != null)
                    {
                        _logger.Error("Ошибка при загрузке данных", exception);
                        throw exception;
                    }
                    // Cleared only after the manager was built successfully, so the block below
                    // reloads the tables from the new manager.
                    _loaded = false;
                }
                if (!_loaded)
                {
                    LoadData();
                    _loaded = true;
                }
            }
        }

        private string _lastFolder = string.Empty;

        /// <summary>
        /// Background for rows that fail TimesheetItemValidator.
        /// </summary>
        private static readonly Color GdkColorCellOverdue = new Color(255, 150, 150);
        /// <summary>
        /// Background for valid rows whose Percent is exactly 100, the priority mode.
        /// </summary>
        private static readonly Color GdkColorCellForeground = new Color(176, 224, 230);

        /// <summary>
        /// One shared validator, used by the static cell renderers, LoadData and IsValidPlayLists
        /// alike.
        /// </summary>
        private static readonly TimesheetItemValidator TimesheetItemValidator = new TimesheetItemValidator();

        /// <summary>
        /// Widgets and actions created by Build; their event handlers are attached at the end of
        /// Build.
        /// </summary>
        private Gtk.UIManager UIManager;
        private Gtk.Action openAction;
        private Gtk.Action saveAction;
        private Gtk.Action revertToSavedAction;
        private Gtk.Action addAction;
        private Gtk.Action removeReelAction;
        private Gtk.Action addPlaylistAction;
        private Gtk.Action removeAction;
        private Gtk.Action openAction1;
        private Gtk.Action mediaBaseReelAction;
        private Gtk.HPaned hpaned1;
        private PlaylistDirectory playlistdirectory1;
        private Gtk.VBox MainVbox;
        private Gtk.Toolbar toolbar1;
        private Gtk.HBox hbox1;
        private Gtk.VBox vbox2;
        private Gtk.ToggleButton toggleAll;
        private Gtk.ToggleButton toggleWork;
        private Gtk.ToggleButton toggleEnd;
        private Gtk.ToggleButton toggleMo;
        private Gtk.ToggleButton toggleTu;
        private Gtk.ToggleButton toggleWe;
        private Gtk.ToggleButton toggleTh;
        private Gtk.ToggleButton toggleFr;
        private Gtk.ToggleButton toggleSa;
        private Gtk.ToggleButton toggleSu;
        private Gtk.ScrolledWindow GtkScrolledWindow3;
        private Gtk.TreeView PlaylistSheet;
        private Gtk.Frame frame1;
        private Gtk.Alignment GtkAlignment1;
        private Gtk.VBox vbox4;
        private Gtk.Toolbar toolbar3;
        private Gtk.ScrolledWindow GtkScrolledWindow2;
        private Gtk.TreeView ReelsSheet;
        private Gtk.Label GtkLabel13;
        private Gtk.Statusbar reelStatusBar;
        private Gtk.Label reelStatusLabel;
        private Gtk.ProgressBar reelStatusProgress;
        private Gtk.Label PlaylistGenerateTimeLabel;
        private Gtk.Button GenerateButton;

        public TimesheetExtWidget()
        {
            _logger.Debug("TimesheetExtWidget...");
            // Build must run first, because every later step uses the widgets and actions it
            // creates.
            Build();

            reelStatusLabel.UseMarkup = true;

            // Columns are added once here; only the models behind them are replaced later, by
            // LoadData and LoadReelSchedule.
            InitPlaylist();
            InitReellist();

            if (!AppCMS.EnableMediabase)
            {
                // Hiding is posted to the GTK main loop, so it takes effect after the constructor
                // returns and after anything already queued there.
                Application.Invoke((s, e) =>
                {
                    mediaBaseReelAction.Visible = false;
                });
            }

            // The side toggle bar starts with all days set; UpdateWeekDays sets the buttons under
            // the _updatingDays guard, so their Clicked handlers, already wired by Build, leave
            // _weekDays alone.
            _weekDays = DaysOfTheWeek.All;
            UpdateWeekDays();

            // Polling starts right away; until ActivePlayerId holds a non-empty id each pass only
            // waits.
            StartBackgroundPlaylistGenerateUpdate();

            _logger.Debug("TimesheetExtWidget created");
        }

        /// <summary>
        /// The token source lives as long as the widget: destroying the widget cancels it, which
        /// stops a task not yet started and ends the wait in UpdatePlaylistGenerateStatus.
        /// LongRunning asks for a dedicated thread, since the loop blocks for the widget's whole
        /// life.
        /// </summary>
        private void StartBackgroundPlaylistGenerateUpdate()
        {
            var cts = new CancellationTokenSource();
            Destroyed += (s, e) => cts.Cancel();
            Task.Factory.StartNew(x => UpdatePlaylistGenerateStatus(cts), 
                null, cts.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }

        /// <summary>
        /// Runs on the worker thread. Each pass asks PlaylistGenerateStateProvider for the current
        /// player's status text and overdue flag and posts a label update only when either differs
        /// from the last posted pair. The first pass runs at once; after that WaitOne waits up to
        /// ten seconds and returns true as soon as the token is cancelled, which ends the loop.
        /// </summary>
        private void UpdatePlaylistGenerateStatus(CancellationTokenSource cts)
        {
            var gdkColorBlack = new Color(0, 0, 0);
            var gdkColorRed = new Color(0xFF, 0, 0);

            string oldStatus = null;
            bool wasOverdue = false;
            do
            {
                // Read once per pass, so the empty check and the status query use the same id even
                // if the setter runs meanwhile.
                Guid activePlayerId = ActivePlayerId;
                if (activePlayerId != Guid.Empty)
                {
                    bool isGenerateTimeoutOverdue;
                    var playlistStatus = PlaylistGenerateStateProvider.GetPlaylistState(activePlayerId, out isGenerateTimeoutOverdue);
                    if (isGenerateTimeoutOverdue != wasOverdue || playlistStatus != oldStatus)
                    {
                        oldStatus = playlistStatus;
                        wasOverdue = isGenerateTimeoutOverdue;
                        // Widgets are changed only on the main loop; the lambda captures this
                        // pass's locals, so a later pass cannot alter what it shows.
                        Application.Invoke((a, b) =>
                        {
                            PlaylistGenerateTimeLabel.ModifyFg(StateType.Normal, 
                                isGenerateTimeoutOverdue ? gdkColorRed : gdkColorBlack);
                            PlaylistGenerateTimeLabel.Text = playlistStatus;
                        });
                    }
                }
            }
            while (!cts.Token.WaitHandle.WaitOne(TimeSpan.FromSeconds(10)));
        }

        /// <summary>
        /// Cell data function for the calendar icon columns: it sets no content, only the row
        /// background, so the icon cell matches the rest of its row.
        /// </summary>
        private static void RenderButtonPixbuf(Gtk.TreeViewColumn treeColumn, CellRenderer cell,
            TreeModel treeModel, TreeIter iter)
        {
            // Column 0 of the playlist model holds the TimesheetItem itself; every renderer here
            // reads it from there.
            var node = treeModel.GetValue(iter, 0) as TimesheetItem;
            if (node != null)
            {
                SetPlaylistTableCellBackground(node, cell);
            }
        }

        /// <summary>
        /// Each playlist renderer fills its own cell and then calls SetPlaylistTableCellBackground,
        /// so every cell of a row gets the same validation colour.
        /// </summary>
        private static void RenderPlaylistText(Gtk.TreeViewColumn treeColumn, CellRenderer cell,
            TreeModel treeModel, TreeIter iter)
        {
            object item = treeModel.GetValue(iter, 0);
            var textCell = cell as CellRendererText;
            var node = item as TimesheetItem;
            if (node != null)
            {
                if (textCell != null)
                {
                    textCell.Text = node.Name;
                }
                SetPlaylistTableCellBackground(node, cell);
            }
        }

        private static void RenderDateFromText(Gtk.TreeViewColumn treeColumn, CellRenderer cell,
            TreeModel treeModel, TreeIter iter)
        {
            object item = treeModel.GetValue(iter, 0);
            var textCell = cell as CellRendererText;
            var node = item as TimesheetItem;
            if (node != null)
            {
                if (textCell != null)
                {
                    // Start and End are stored as time_t values; FromTimeT converts them back and
                    // only the date part is shown.
                    textCell.Text = DateTimeUtil.FromTimeT(node.Start).ToString("dd.MM.yyyy");
                }
                SetPlaylistTableCellBackground(node, cell);
            }
        }

        private static void RenderDateToText(Gtk.TreeViewColumn treeColumn, CellRenderer cell,
            TreeModel treeModel, TreeIter iter)
        {
            object item = treeModel.GetValue(iter, 0);
            var textCell = cell as CellRendererText;
            var node = item as TimesheetItem;
            if (node != null)
            {
                if (textCell != null)
                {
                    textCell.Text = (DateTimeUtil.FromTimeT(node.End)).ToString("dd.MM.yyyy");
                }
                SetPlaylistTableCellBackground(node, cell);
            }
        }

        /// <summary>
        /// StartTimeS and EndTimeS count seconds since midnight: 36000 renders as 10:00. The hh
        /// format shows only the hours component of the TimeSpan, so a value of 86400 or more
        /// renders without its day part.
        /// </summary>
        private static void RenderTimeFromText(Gtk.TreeViewColumn treeColumn, CellRenderer cell,
            TreeModel treeModel, TreeIter iter)
        {
            object item = treeModel.GetValue(iter, 0);
            var textCell = cell as CellRendererText;
            var node = item as TimesheetItem;
            if (node != null)
            {
                if (textCell != null)
                {
                    textCell.Text = TimeSpan.FromSeconds(node.StartTimeS).ToString("hh\\:mm");
                }
                SetPlaylistTableCellBackground(node, cell);
            }
        }

        private static void RenderTimeToText(Gtk.TreeViewColumn treeColumn, CellRenderer cell,
            TreeModel treeModel, TreeIter iter)
        {
            object item = treeModel.GetValue(iter, 0);
            var textCell = cell as CellRendererText;
            var node = item as TimesheetItem;
            if (node != null)
            {
                if (textCell != null)
                {
                    textCell.Text = TimeSpan.FromSeconds(node.EndTimeS).ToString("hh\\:mm");
                }
                SetPlaylistTableCellBackground(node, cell);
            }
        }

        private static void RenderShuffleToggle(Gtk.TreeViewColumn treeColumn, CellRenderer cell,
            TreeModel treeModel, TreeIter iter)
        {
            object item = treeModel.GetValue(iter, 0);
            var toggleCell = cell as CellRendererToggle;
            var node = item as TimesheetItem;
            if (node != null)
            {
                if (toggleCell != null)
                {
                    toggleCell.Active = node.Shuffle;
                }
                SetPlaylistTableCellBackground(node, cell);
            }
        }

        /// <summary>
        /// Priority mode is shown as on for Percent of 100 or more; HandleEditedPercent clamps
        /// input to 100, so through the table that means exactly 100.
        /// </summary>
        private static void RenderPrioToggle(Gtk.TreeViewColumn treeColumn, CellRenderer cell,
            TreeModel treeModel, TreeIter iter)
        {
            object item = treeModel.GetValue(iter, 0);
            var toggleCell = cell as CellRendererToggle;
            var node = item as TimesheetItem;
            if (node != null)
            {
                if (toggleCell != null)
                {
                    toggleCell.Active = node.Percent >= 100;
                }
                SetPlaylistTableCellBackground(node, cell);
            }
        }

        /// <summary>
        /// The percent text is greyed and read-only while Percent is 100, so a share can only be
        /// typed with priority mode off. Unlike the other playlist renderers it leaves the
        /// background untouched when the cell is not a text cell.
        /// </summary>
        private static void RenderPrioText(Gtk.TreeViewColumn treeColumn, CellRenderer cell,
            TreeModel treeModel, TreeIter iter)
        {
            object item = treeModel.GetValue(iter, 0);
            var textCell = cell as CellRendererText;
            var node = item as TimesheetItem;
            if (node != null && textCell != null)
            {
                textCell.Text = node.Percent.ToString();
                textCell.Editable = textCell.Sensitive = node.Percent != 100;
                SetPlaylistTableCellBackground(node, cell);
            }
        }

        /// <summary>
        /// Reel renderers read the TimesheetReelItem in column 0 of the reel model and apply no
        /// validation colour.
        /// </summary>
        private static void RenderReelText(Gtk.TreeViewColumn treeColumn, CellRenderer cell,
            TreeModel treeModel, TreeIter iter)
        {
            object item = treeModel.GetValue(iter, 0);
            var textCell = cell as CellRendererText;
            var node = item as TimesheetReelItem;
            if (node != null && textCell != null)
            {
                textCell.Text = node.Name;
            }
        }

        private static void RenderStartSkip(Gtk.TreeViewColumn treeColumn, CellRenderer cell,
            TreeModel treeModel, TreeIter iter)
        {
            object item = treeModel.GetValue(iter, 0);
            var textCell = cell as CellRendererText;
            var node = item as TimesheetReelItem;
            if (node != null && textCell != null)
            {
                textCell.Text = node.StartSkip.ToString();
            }
        }

        private static void RenderSkip(Gtk.TreeViewColumn treeColumn, CellRenderer cell,
            TreeModel treeModel, TreeIter iter)
        {
            object item = treeModel.GetValue(iter, 0);
            var textCell = cell as CellRendererText;
            var node = item as TimesheetReelItem;
            if (node != null && textCell != null)
            {
                textCell.Text = node.Skip.ToString();
            }
        }

        /// <summary>
        /// Chooses a row colour by precedence: a validation failure wins over priority mode, and a
        /// valid row with Percent exactly 100 gets the priority colour. Setting CellBackground to
        /// null clears a colour left from an earlier row, which matters because one renderer draws
        /// every row of its column.
        /// </summary>
        static void SetPlaylistTableCellBackground(TimesheetItem node, CellRenderer cell)
        {
            var validationResult = TimesheetItemValidator.Validate(node);
            if (!validationResult.IsValid)
            {
                cell.CellBackgroundGdk = GdkColorCellOverdue;
            }
            else if (node.Percent == 100)
            {
                cell.CellBackgroundGdk = GdkColorCellForeground;
            }
            else
            {
                cell.CellBackground = null;
            }
        }

        /// <summary>
        /// Weekday flags of the side toggle bar; they become the WeekDays of playlists added by
        /// OnAddPlaylistActionActivated and do not touch existing rows.
        /// </summary>
        private DaysOfTheWeek _weekDays;
        private const DaysOfTheWeek WorkDays = DaysOfTheWeek.Monday | DaysOfTheWeek.Tuesday | DaysOfTheWeek.Wednesday | DaysOfTheWeek.Thursday | DaysOfTheWeek.Friday;
        private const DaysOfTheWeek WeekendDays = DaysOfTheWeek.Saturday | DaysOfTheWeek.Sunday;

        /// <summary>
        /// True while UpdateWeekDays sets the toggle buttons; setting Active emits their Clicked
        /// signal, and the guard keeps those handlers from changing _weekDays and calling
        /// UpdateWeekDays again.
        /// </summary>
        private volatile bool _updatingDays;
        
        /// <summary>
        /// Playlist edit handlers act on the row returned by GetSelectedPlaylist, not on args.Path,
        /// so they rely on the edited row being the selected one. Text that DateTime.Parse rejects
        /// is ignored and the old value stays; only the date part of a parsed value is kept.
        /// </summary>
        private void HandleEditedDateFrom(object o, EditedArgs args)
        {
            TimesheetItem playlist = GetSelectedPlaylist();
            
            if (playlist != null)
            {
                try
                {
                    var logMessage = string.Format("Для плейлиста {0} [{1}] установлена дата начала {2} (было {3})",
                        playlist.Name, playlist.PlaylistID, args.NewText, DateTimeUtil.FromTimeT(playlist.Start).Date);
                    _logger.Info(logMessage);
                    _logger.Debug("Playlist {0} [{1}] Start changed from {2} to {3}", playlist.Name, playlist.PlaylistID, args.NewText, DateTimeUtil.FromTimeT(playlist.Start).Date);
                    // The new value is stored as time_t of midnight of the parsed date.
                    playlist.Start = DateTimeUtil.ToTimeT(DateTime.Parse(args.NewText).Date);
                }
                catch (FormatException)
                {
                    /* bad format, ignore */
                }
                
                // Keeps Start no later than End: a start after the end is pulled back to the end,
                // giving a one-day range. The save button is then enabled or disabled by
                // validating every row.
                if (playlist.End < playlist.Start) playlist.Start = playlist.End;
                saveAction.Sensitive = IsValidPlayLists();
            }
        }


        private void HandleEditedDateTo(object o, EditedArgs args)
        {
            TimesheetItem playlist = GetSelectedPlaylist();
            if (playlist != null)
            {
                try
                {
                    var logMessage = string.Format("Для плейлиста {0} [{1}] установлена дата завершения {2} (было {3})",
                        playlist.Name, playlist.PlaylistID, args.NewText, DateTimeUtil.FromTimeT(playlist.End));
                    _logger.Info(logMessage);
                    _logger.Debug("Playlist {0} [{1}] End changed from {2} to {3}", playlist.Name, playlist.PlaylistID, args.NewText, DateTimeUtil.FromTimeT(playlist.End));
                    // Stored as time_t of midnight of the parsed date, like the start date.
                    playlist.End = DateTimeUtil.ToTimeT(DateTime.Parse(args.NewText).Date);

                }
                catch (FormatException)
                {
                    /* bad format, ignore */
                }

                // Mirror rule: an end earlier than the start is moved up to the start.
                if (playlist.End < playlist.Start) playlist.End = playlist.Start;
                saveAction.Sensitive = IsValidPlayLists();
            }
        }

        /// <summary>
        /// TimeSpan.Parse reads forms such as 23:00, giving 82800 seconds; an hour field above 23
        /// makes it throw OverflowException, which is ignored like a format error. The checked cast
        /// turns a total beyond the Int32 range into OverflowException as well.
        /// </summary>
        private void HandleEditedTimeFrom(object o, EditedArgs args)
        {
            TimesheetItem playlist = GetSelectedPlaylist();
            if (playlist != null)
            {
                try
                {
                    var logMessage = string.Format("Для плейлиста {0} [{1}] установлено время начала {2} (было {3})",
                        playlist.Name, playlist.PlaylistID, args.NewText, TimeSpan.FromSeconds(playlist.StartTimeS));
                    _logger.Info(logMessage);
                    _logger.Debug("Playlist {0} [{1}] StartTimeS changed from {2} to {3}", playlist.Name, playlist.PlaylistID, args.NewText, TimeSpan.FromSeconds(playlist.StartTimeS));
                    playlist.StartTimeS = checked((int)TimeSpan.Parse(args.NewText).TotalSeconds);
                }
                catch (FormatException)
                {
                    /* bad format, ignore */
                }
                catch (OverflowException)
                {
                    /* out of range, ignore */
                }
                // Worked case: with EndTimeS 79200 (22:00), typing 23:00 first stores 82800 and is
                // then clamped back to 79200, leaving an empty window.
                if (playlist.StartTimeS > playlist.EndTimeS) playlist.StartTimeS = playlist.EndTimeS;
                saveAction.Sensitive = IsValidPlayLists();
            }
        }

        private void HandleEditedTimeTo(object o, EditedArgs args)
        {
            TimesheetItem playlist = GetSelectedPlaylist();
            if (playlist != null)
            {
                try
                {
                    var logMessage = string.Format("Для плейлиста {0} [{1}] установлено время завершения {2} (было {3})",
                        playlist.Name, playlist.PlaylistID, args.NewText, TimeSpan.FromSeconds(playlist.EndTimeS));
                    _logger.Info(logMessage);
                    _logger.Debug("Playlist {0} [{1}] EndTimeS changed from {2} to {3}", playlist.Name, playlist.PlaylistID, args.NewText, TimeSpan.FromSeconds(playlist.EndTimeS));
                    playlist.EndTimeS = checked((int) TimeSpan.Parse(args.NewText).TotalSeconds);
                }
                catch (FormatException)
                {
                    /* bad format, ignore */
                }
                catch (OverflowException)
                {
                    /* out of range, ignore */
                }
                // Mirror clamp: an end before the start is raised to the start.
                if (playlist.StartTimeS > playlist.EndTimeS) playlist.EndTimeS = playlist.StartTimeS;
                saveAction.Sensitive = IsValidPlayLists();
            }
        }

        /// <summary>
        /// Int32.Parse takes a whole number, and the result is clamped to 0..100: typing 150 stores
        /// 100 and so switches the row into priority mode, while typing -5 stores 0.
        /// </summary>
        private void HandleEditedPercent(object o, EditedArgs args)
        {
            TimesheetItem playlist = GetSelectedPlaylist();
            if (playlist != null)
            {
                try
                {
                    {
                        var logMessage = string.Format("Для плейлиста {0} [{1}] установлен процент в программе {2} (было {3})",
                            playlist.Name, playlist.PlaylistID, args.NewText, playlist.Percent);
                        _logger.Info(logMessage);
                        _logger.Debug("Playlist {0} [{1}] Percent changed from {2} to {3}", playlist.Name, playlist.PlaylistID, args.NewText, playlist.Percent);
                        playlist.Percent = Int32.Parse(args.NewText);
                    }
                }
                catch (FormatException)
                {
                    /* bad format, ignore */
                }
                catch (OverflowException)
                {
                    /* out of range, ignore */
                }
                if (playlist.Percent > 100) playlist.Percent = 100;
                else if (playlist.Percent < 0)
                {
                    playlist.Percent = 0;
                }
            }
        }

        /// <summary>
        /// Flips Shuffle on the selected row; the toggle cell's own state is not read, since
        /// RenderShuffleToggle redraws it from the item.
        /// </summary>
        private void HandleShuffleToggled(object o, ToggledArgs args)
        {
            TimesheetItem playlist = GetSelectedPlaylist();
            if (playlist != null)
            {
                var logMessage = string.Format("Для плейлиста {0} [{1}] установлено перемешивание {2} (было {3})",
                    playlist.Name, playlist.PlaylistID, !playlist.Shuffle, playlist.Shuffle);
                _logger.Info(logMessage);
                _logger.Debug("Playlist {0} [{1}] Shuffle changed from {2} to {3}", playlist.Name, playlist.PlaylistID, !playlist.Shuffle, playlist.Shuffle);
                playlist.Shuffle = !playlist.Shuffle;
            }
        }

        /// <summary>
        /// Switches priority mode: a row at 100 or more drops to PercentDefault (50), any other row
        /// goes to 100, so the earlier percentage is not kept.
        /// </summary>
        private void HandlePrioToggled(object o, ToggledArgs args)
        {
            TimesheetItem playlist = GetSelectedPlaylist();
            if (playlist != null)
            {
                var logMessage = string.Format("Для плейлиста {0} [{1}] установлен режим приоритета {2} (было {3})",
                    playlist.Name, playlist.PlaylistID, playlist.Percent < 100, playlist.Percent == 100);
                _logger.Info(logMessage);
                _logger.Debug("Playlist {0} [{1}] Prio changed from {2} to {3}", playlist.Name, playlist.PlaylistID, playlist.Percent < 100, playlist.Percent == 100);
                playlist.Percent = playlist.Percent >= 100 ? PercentDefault : 100;
            }
        }

        /// <summary>
        /// Reel edits find their row from args.Path in the reel model, so they change the
        /// TimesheetReelItem shared with the selected playlist's Reels list. Unparsable text keeps
        /// the old value and a negative result is raised to 0.
        /// </summary>
        private void HandleEditedStartSkip(object o, EditedArgs args)
        {
            var model = (ListStore) ReelsSheet.Model;
            TreeIter iter;

            if (model.GetIterFromString(out iter, args.Path))
            {
                var reelItem = (TimesheetReelItem) model.GetValue(iter, 0);
                try
                {
                    var logMessage = string.Format("Для ролика {0} [{1}] установлено значение \"Начать после\"  {2} (было {3})",
                        reelItem.Name, reelItem.DesignData.DesignID, args.NewText, reelItem.StartSkip);
                    _logger.Info(logMessage);
                    _logger.Debug("Reel {0} [{1}] StartSkip changed from {2} to {3}", reelItem.Name, reelItem.DesignData.DesignID, args.NewText , reelItem.StartSkip);
                    reelItem.StartSkip = Int32.Parse(args.NewText);
                }
                catch (FormatException)
                {
                    /* bad format, ignore */
                }
                if (reelItem.StartSkip < 0) reelItem.StartSkip = 0;
            }
        }

        /// <summary>
        /// Same pattern for Skip with a lower bound of 1: typing 0 or -3 stores 1.
        /// </summary>
        private void HandleEditedSkip(object o, EditedArgs args)
        {
            TreeIter iter;
            var model = (ListStore) ReelsSheet.Model;
            if (model.GetIterFromString(out iter, args.Path))
            {
                var reelItem = (TimesheetReelItem) model.GetValue(iter, 0);
                try
                {
                    var logMessage = string.Format("Для ролика {0} [{1}] установлено значение \"Повторять через каждые\" {2} (было {3})",
                        reelItem.Name, reelItem.DesignData.DesignID, args.NewText, reelItem.Skip);
                    _logger.Info(logMessage);
                    _logger.Debug("Reel {0} [{1}] StartSkip changed from {2} to {3}", reelItem.Name, reelItem.DesignData.DesignID, args.NewText, reelItem.Skip);
                    reelItem.Skip = Int32.Parse(args.NewText);
                }
                catch (FormatException)
                {
                    /* bad format, ignore */
                }
                if (reelItem.Skip < 1) reelItem.Skip = 1;
            }
        }

        /// <summary>
        /// Columns are appended in display order: name, start date and its calendar icon, end date
        /// and its calendar icon, start and end time, one weekday column with seven
        /// label-and-toggle pairs, shuffle, and priority with the percent text beside its toggle.
        /// Single selection matters because every playlist edit handler acts on
        /// GetSelectedPlaylist.
        /// </summary>
        private void InitPlaylist()
        {
            PlaylistSheet.Selection.Mode = SelectionMode.Single;

            TreeViewColumn playlistNameColumn = AddTextColumn("Плейлист", RenderPlaylistText, false, null);
            playlistNameColumn.Expand = true;
            PlaylistSheet.AppendColumn(playlistNameColumn);

            Gtk.TreeViewColumn fromDateColumn = AddTextColumn("С даты", RenderDateFromText, true, HandleEditedDateFrom);
            Gtk.TreeViewColumn toDateColumn = AddTextColumn("По дату", RenderDateToText, true, HandleEditedDateTo);

            // Kept in fields so OnPlaylistSheetRowActivated can tell by reference which calendar
            // column was activated.
            _openStartDateColumn = AddButtonColumn(string.Empty, RenderButtonPixbuf, "cms-calendar");
            _openEndDateColumn = AddButtonColumn(string.Empty, RenderButtonPixbuf, "cms-calendar");

            PlaylistSheet.AppendColumn(fromDateColumn);
            PlaylistSheet.AppendColumn(_openStartDateColumn);
            PlaylistSheet.AppendColumn(toDateColumn);
            PlaylistSheet.AppendColumn(_openEndDateColumn);

            PlaylistSheet.AppendColumn(AddTextColumn("Начало", RenderTimeFromText, true, HandleEditedTimeFrom));
            PlaylistSheet.AppendColumn(AddTextColumn("Конец", RenderTimeToText, true, HandleEditedTimeTo));

            var weekDayColumn = new Gtk.TreeViewColumn {Title = "Дни недели", Expand = false};
            AddWeekdayToggle(weekDayColumn, DaysOfTheWeek.Monday);
            AddWeekdayToggle(weekDayColumn, DaysOfTheWeek.Tuesday);
            AddWeekdayToggle(weekDayColumn, DaysOfTheWeek.Wednesday);
            AddWeekdayToggle(weekDayColumn, DaysOfTheWeek.Thursday);
            AddWeekdayToggle(weekDayColumn, DaysOfTheWeek.Friday);
            AddWeekdayToggle(weekDayColumn, DaysOfTheWeek.Saturday);
            AddWeekdayToggle(weekDayColumn, DaysOfTheWeek.Sunday);
            PlaylistSheet.AppendColumn(weekDayColumn);


            PlaylistSheet.AppendColumn(AddToggleColumn("Перемешать", RenderShuffleToggle, HandleShuffleToggled));

            // The percent text cell is packed into the priority column, so one column draws two
            // cells, each with its own data function.
            var prioColumn = AddToggleColumn("Приоритет", RenderPrioToggle, HandlePrioToggled);
            var percentCell = new Gtk.CellRendererText { Editable = true };
            percentCell.Edited += HandleEditedPercent;
            prioColumn.PackStart(percentCell, true);
            prioColumn.SetCellDataFunc(percentCell, RenderPrioText);
            PlaylistSheet.AppendColumn(prioColumn);
        }

        /// <summary>
        /// Packs a short day label and a toggle into the shared weekday column; the lambdas capture
        /// weekday, so each toggle reads and flips only its own flag. The label comes from
        /// ToStringShort on the TorroRen.Common enum, so the cast relies on that enum using the
        /// same numeric value for the day.
        /// </summary>
        private void AddWeekdayToggle(Gtk.TreeViewColumn weekDayColumn, DaysOfTheWeek weekday)
        {
            var textCell = new Gtk.CellRendererText { Text = ((TorroRen.Common.DaysOfTheWeek)weekday).ToStringShort() };
            var weekDayCell = new Gtk.CellRendererToggle { Activatable = true };
            weekDayColumn.PackStart(textCell, false);
            weekDayColumn.SetCellDataFunc(textCell, (TreeCellDataFunc)((treeColumn, cell, treeModel, iter) =>
            {
                var node = treeModel.GetValue(iter, 0) as TimesheetItem;
                if (node != null)
                {
                    SetPlaylistTableCellBackground(node, cell);
                }
            }));

            weekDayColumn.PackStart(weekDayCell, false);
            weekDayColumn.SetCellDataFunc(weekDayCell, (TreeCellDataFunc)((treeColumn, cell, treeModel, iter) =>
            {
                object item = treeModel.GetValue(iter, 0);
                var toggleCell = cell as CellRendererToggle;
                var node = item as TimesheetItem;
                if (node != null)
                {
                    if (toggleCell != null)
                    {
                        // The toggle is on only when the row's WeekDays contains this day's bit.
                        toggleCell.Active = (node.WeekDays & weekday) == weekday;
                    }
                    SetPlaylistTableCellBackground(node, cell);
                }
            }));
            // Like the other playlist handlers, this one changes the selected row, not the row at
            // the toggled path.
            weekDayCell.Toggled += (o, args) =>
                                   {
                                       TimesheetItem playlist = GetSelectedPlaylist();
                                       if (playlist != null)
                                       {
                                           if (weekDayCell.Active)
                                           {
                                               var logMessage = string.Format("Для плейлиста {0} [{1}] удалён день проигрывания {2}",
                                                    playlist.Name, playlist.PlaylistID, weekday.ToString());
                                               _logger.Info(logMessage); 
                                               _logger.Debug("Playlist {0} [{1}] added  play day {2} ", playlist.Name, playlist.PlaylistID, weekday.ToString());
                                           }
                                           else
                                           {
                                               var logMessage = string.Format("Для плейлиста {0} [{1}] добавлен день проигрывания {2}",
                                                    playlist.Name, playlist.PlaylistID, weekday.ToString());
                                               _logger.Info(logMessage); 
                                               _logger.Debug("Playlist {0} [{1}] removed play day {2} ", playlist.Name, playlist.PlaylistID, weekday.ToString());
                                           }
                                           // XOR flips this day's bit: with WeekDays Mon|Tue,
                                           // toggling Tue leaves Mon. Re-validating all rows then
                                           // decides the save button.
                                           playlist.WeekDays ^= weekday;
                                           saveAction.Sensitive = IsValidPlayLists();
                                       }
                                   };
        }

        private Gtk.TreeViewColumn _openStartDateColumn;
        private Gtk.TreeViewColumn _openEndDateColumn;

        /// <summary>
        /// Opens a calendar at the mouse showing the selected row's End, or today when nothing is
        /// selected. The playlist is captured when the window opens, so a later selection change
        /// does not redirect the picked date. Picking sets End, raises it to Start if earlier,
        /// re-evaluates the save button and destroys the window; with no selection the pick only
        /// closes it.
        /// </summary>
        [GLib.ConnectBefore]
        void PlaylistEndDateColumnOnClicked()
        {
            var calendar = new CalendarWindow();
            TimesheetItem playlist = GetSelectedPlaylist();
            calendar.Date = playlist != null ? DateTimeUtil.FromTimeT(playlist.End) : DateTime.Today;
            calendar.WindowPosition = WindowPosition.Mouse;
            calendar.Show();

            calendar.OnDateSelected += (o, eA) =>
            {
                if(playlist!=null)
                {
                    var calendarData = ((CalendarWindow)o).Date;
                    var logMessage = string.Format("Для плейлиста {0} [{1}] установлена дата завершения {2} (было {3})",
                        playlist.Name, playlist.PlaylistID, calendarData, DateTimeUtil.FromTimeT(playlist.End));
                    _logger.Info(logMessage);
                    _logger.Debug("Playlist {0} [{1}] End changed from {2} to {3}", playlist.Name, playlist.PlaylistID, calendarData, DateTimeUtil.FromTimeT(playlist.End));
                    playlist.End = DateTimeUtil.ToTimeT(calendarData);
                    if (playlist.End < playlist.Start) playlist.End = playlist.Start;
                    saveAction.Sensitive = IsValidPlayLists();
                }

                (o as CalendarWindow).Destroy();
            };
        }

        /// <summary>
        /// Same flow for Start; a picked start after End is pulled back to End.
        /// </summary>
        [GLib.ConnectBefore]
        void PlaylistBeginDateColumnOnClicked()
        {
            var calendar = new CalendarWindow();
            TimesheetItem playlist = GetSelectedPlaylist();
            calendar.Date = playlist != null ? DateTimeUtil.FromTimeT(playlist.Start) : DateTime.Today;
            calendar.WindowPosition= WindowPosition.Mouse;
            calendar.Show();

            calendar.OnDateSelected += (o, eA) =>
            {
                if(playlist!=null)
                {
                    var calendarData = ((CalendarWindow)o).Date;
                    var logMessage = string.Format("Для плейлиста {0} [{1}] установлена дата начала {2} (было {3})",
                        playlist.Name, playlist.PlaylistID, calendarData, DateTimeUtil.FromTimeT(playlist.Start));
                    _logger.Info(logMessage);
                    _logger.Debug("Playlist {0} [{1}] End changed from {2} to {3}", playlist.Name, playlist.PlaylistID, calendarData, DateTimeUtil.FromTimeT(playlist.Start));
                    playlist.Start = DateTimeUtil.ToTimeT(calendarData);
                    if (playlist.End < playlist.Start) playlist.Start = playlist.End;

                    saveAction.Sensitive = IsValidPlayLists();
                }
                (o as CalendarWindow).Destroy();
            };
        }

        /// <summary>
        /// The reel table has a read-only name column and two editable integer columns.
        /// </summary>
        private void InitReellist()
        {
            ReelsSheet.AppendColumn(AddTextColumn("Ролик", RenderReelText, false, null));
            ReelsSheet.AppendColumn(AddTextColumn("Начать после", RenderStartSkip, true, HandleEditedStartSkip));
            ReelsSheet.AppendColumn(AddTextColumn("Повторять через каждые", RenderSkip, true, HandleEditedSkip));
        }

        /// <summary>
        /// Builds a column with one text cell drawn by renderText; the Edited handler is attached
        /// only when editable is true, so read-only columns may pass null. The column is returned,
        /// not appended.
        /// </summary>
        static Gtk.TreeViewColumn AddTextColumn(string title, TreeCellDataFunc renderText,
            bool editable, EditedHandler handleEdited)
        {
            var column = new Gtk.TreeViewColumn { Title = title };
            var cell = new CellRendererText { Editable = editable };
            if (editable)
            {
                cell.Edited += handleEdited;
            }
            column.PackStart(cell, true);
            column.SetCellDataFunc(cell, renderText);

            return column;
        }

        /// <summary>
        /// Builds a non-expanding column with one activatable toggle; the handler receives clicks,
        /// while the shown state comes only from the render function.
        /// </summary>
        static Gtk.TreeViewColumn AddToggleColumn(string title, TreeCellDataFunc render, 
            ToggledHandler handler)
        {
            var column = new Gtk.TreeViewColumn { Title = title };
            var cell = new CellRendererToggle { Activatable = true };
            column.PackStart(cell, true);
            column.Expand = false;
            column.SetCellDataFunc(cell, render);
            cell.Toggled+= handler;
            return column;
        }

        /// <summary>
        /// Builds a non-expanding icon column with the given stock icon; it has no click handler of
        /// its own, so clicks reach the code through the tree's RowActivated.
        /// </summary>
        static Gtk.TreeViewColumn AddButtonColumn(string title, TreeCellDataFunc render, string buttonIconStockName)
        {
            var column = new Gtk.TreeViewColumn { Title = title };
            var cell = new CellRendererPixbuf { StockId = buttonIconStockName };
            column.PackStart(cell, true);
            cell.Mode = CellRendererMode.Editable;
            column.Expand = false;
            
            column.SetCellDataFunc(cell, render);

            return column;
        }

        /// <summary>
        /// Created per player by the ActivePlayerId setter; null until a player is set.
        /// </summary>
        private PlaylistExtManager _manager;

        /// <summary>
        /// Replaces the playlist model with a fresh ListStore of the items from _manager.Enumerate
        /// and enables Save only when every item passes the validator, an empty list counting as
        /// valid. The reel table then shows the first enumerated playlist, although no row is
        /// selected in the playlist table.
        /// </summary>
        private void LoadData()
        {
            _logger.Debug("LoadData");
            var model = new ListStore(typeof (TimesheetItem));
            bool isValid = true;
            foreach (var playList in _manager.Enumerate())
            {
                var validationResult = TimesheetItemValidator.Validate(playList);
                isValid = isValid && validationResult.IsValid;
                model.AppendValues(playList);
            }

            saveAction.Sensitive = isValid;

            PlaylistSheet.Model = model;

            // Enumerate is called a second time to pick the first item; with no playlists the reel
            // table keeps its previous model.
            TimesheetItem selectedPlaylist = _manager.Enumerate().FirstOrDefault();
            if (selectedPlaylist != null)
            {
                LoadReelSchedule(selectedPlaylist);
            }
            _logger.Debug("LoadData done");
        }

        /// <summary>
        /// Adds a row only when the directory selection is a BundleTreeNode and the playlist table
        /// has a model.
        /// </summary>
        void OnAddPlaylistActionActivated(object sender, EventArgs e)
        {
            var selectedProgram = playlistdirectory1.Selected as BundleTreeNode;
            {
                var model = (ListStore)PlaylistSheet.Model;
                if (selectedProgram != null && model != null)
                {
                    // Name, bundle, duration, shuffle and video come from the chosen program,
                    // weekdays from the side toggle bar; the rest are defaults: today to today
                    // plus 120 months, 10:00 to 22:00, 50 percent and an empty reel list.
                    var playlist = new TimesheetItem
                                   {
                                       PlaylistID = Guid.NewGuid(),
                                       PlayerID = _activePlayerId,
                                       Name = selectedProgram.Name,
                                       BundleID = selectedProgram.BundleID,
                                       Duration = selectedProgram.Duration,
                                       Start = DateTimeUtil.ToTimeT(DateTime.Today),
                                       End = DateTimeUtil.ToTimeT(DateTime.Today.AddMonths(DefaultPlaylistProgramDurationInMonths)),
                                       StartTimeS = StartTimeDefault,
                                       EndTimeS = EndTimeDefault,
                                       Shuffle = selectedProgram.Shuffle,
                                       Percent = PercentDefault,
                                       Video = selectedProgram.Video,
                                       WeekDays = _weekDays,
                                       Reels = new List<TimesheetReelItem>()
                                   };
                    var logMessage = string.Format("В программу плеера [{0}] добавлен плейлист {1} [{2}]",
                                                   _activePlayerId,
                                                   playlist.Name, playlist.PlaylistID);
                    _logger.Info(logMessage);
                    _logger.Debug("For player [{0}] added new playlist {1} [{2}]", _activePlayerId, playlist.Name, playlist.PlaylistID);
                    // Selecting the new row and showing its empty reel list makes reels added next
                    // go to this playlist.
                    TreeIter iter = model.AppendValues(playlist);
                    PlaylistSheet.Selection.SelectIter(iter);
                    LoadReelSchedule(playlist);
                }
            }
        }

        /// <summary>
        /// Seconds after midnight: 36000 is 10:00, and EndTimeDefault 79200 is 22:00, as the time
        /// columns render them.
        /// </summary>
        private const int StartTimeDefault = 36000;

        private const int EndTimeDefault = 79200;

        /// <summary>
        /// Defaults for new reels: StartSkip 1 and Skip 5.
        /// </summary>
        private const int StartSkipDefault = 1;

        private const int SkipDefault = 5;

        /// <summary>
        /// Share given to a new playlist and restored when priority mode is switched off.
        /// </summary>
        private const int PercentDefault = 50;

        /// <summary>
        /// Removes the selected row from the playlist model only; the manager keeps the item until
        /// the next save, where PutSheetIntoManager rebuilds it without the row, and Revert brings
        /// the row back.
        /// </summary>
        void OnRemoveActionActivated(object sender, EventArgs e)
        {
            TreeIter iter;
            if (PlaylistSheet.Selection.GetSelected(out iter))
            {
                var playlist = (TimesheetItem) PlaylistSheet.Model.GetValue(iter, 0);

                if (playlist != null)
                {
                    var logMessage = string.Format("Из программы плеера [{0}] удалён плейлист {1} [{2}]",
                        _activePlayerId, playlist.Name, playlist.PlaylistID);
                    _logger.Info(logMessage);
                    _logger.Debug("For player [{0}] removed playlist {1} [{2}]", _activePlayerId, playlist.Name, playlist.PlaylistID);
                    ((ListStore) PlaylistSheet.Model).Remove(ref iter);

                    saveAction.Sensitive = IsValidPlayLists();
                }
            }
        }

        /// <summary>
        /// Appends a reel for the bundle both to the selected playlist's Reels and to the current
        /// reel model; the two match because cursor changes reload the reel model for the selected
        /// playlist. Nothing happens for a null bundle or with no selected playlist.
        /// </summary>
        void AddReelToList(BundleData bundle)
        {
            if (bundle != null)
            {
                TimesheetItem program = GetSelectedPlaylist();
                if (program != null)
                {
                    var reel = new TimesheetReelItem 
                               {
                                   PlaylistReelRecordID = Guid.NewGuid(),
                                   PlaylistID = program.PlaylistID,
                                   BundleID = bundle.BundleID,
                                   StartSkip = StartSkipDefault,
                                   Skip = SkipDefault,
                                   Name = bundle.Name,
                                   DesignData = AppCMS.Db.Designs.GetDesignsByBundle(bundle.BundleID).FirstOrDefault()
                               };
                    var logMessage = string.Format("В плейлист {0} [{1}] добавлен ролик {2} [{3}]",
                        program.Name, program.PlaylistID, reel.Name, reel.PlaylistReelRecordID);
                    _logger.Info(logMessage); 
                    _logger.Debug("For playlist {0} [{1}] added reel {2} [{3}]", program.Name, program.PlaylistID, reel.Name, reel.PlaylistReelRecordID);
                    // DesignData above is the first design listed for the bundle, or null when the
                    // database has none.
                    program.Reels.Add(reel);
                    ((ListStore)ReelsSheet.Model).AppendValues(reel);
                }
            }
        }

        /// <summary>
        /// Builds a new reel model from the playlist's Reels; its rows are the same objects as in
        /// the list, so edits in the reel table change the playlist directly.
        /// </summary>
        void LoadReelSchedule(TimesheetItem playlist)
        {
            var model = new ListStore(typeof (TimesheetReelItem));

            _logger.Debug("Loading reels for playlist {0} [{1}]", playlist.Name, playlist.PlaylistID);

            foreach (TimesheetReelItem reel in playlist.Reels)
            {
                model.AppendValues(reel);
            }

            _logger.Debug("Loading reels for playlist {0} [{1}] done, loaded {2} reels", playlist.Name, playlist.PlaylistID, playlist.Reels.Count);

            ReelsSheet.Model = model;
        }

        /// <summary>
        /// Moving the cursor in the playlist table switches the reel table to the newly selected
        /// playlist.
        /// </summary>
        void OnPlaylistSheetCursorChanged(object sender, EventArgs e)
        {
            TimesheetItem playlist = GetSelectedPlaylist();
            if (playlist != null)
            {
                LoadReelSchedule(playlist);
            }
        }

        /// <summary>
        /// Removes every reel of the selected playlist whose PlaylistReelRecordID matches the
        /// selected reel, then the row itself; the row leaves the model even when no playlist is
        /// selected.
        /// </summary>
        void OnRemoveReelActionActivated(object sender, EventArgs e)
        {
            TreeIter iter;

            if (ReelsSheet.Selection.GetSelected(out iter))
            {
                var model = (ListStore) ReelsSheet.Model;
                var reel = (TimesheetReelItem) model.GetValue(iter, 0);
                if (reel != null)
                {
                    TimesheetItem playlist = GetSelectedPlaylist();
                    if (playlist != null)
                    {
                        var logMessage = string.Format("Из плейлиста {0} [{1}] удалён ролик {2} [{3}]", playlist.Name,
                            playlist.PlaylistID, reel.Name, reel.PlaylistReelRecordID);
                        _logger.Info(logMessage);
                        _logger.Debug("For playlist {0} [{1}] removed reel {2} [{3}]", playlist.Name, playlist.PlaylistID, reel.Name, reel.PlaylistReelRecordID);
                        // Matching by record id rather than by reference removes duplicates that
                        // share the id as well.
                        playlist.Reels.RemoveAll(item => item.PlaylistReelRecordID == reel.PlaylistReelRecordID);
                    }
                }

                model.Remove(ref iter);
            }
        }

        /// <summary>
        /// Copies the table into the manager and saves it. Validity is not checked here; it is
        /// enforced only through saveAction.Sensitive.
        /// </summary>
        void OnSaveActionActivated(object sender, EventArgs e)
        {
            if (PutSheetIntoManager())
            {
                var logMessage = string.Format("Сохранение данных для плеера [{0}]...", _activePlayerId);
                _logger.Info(logMessage);
                _logger.Debug("SaveData for player [{0}]", _activePlayerId);
                _manager.SaveData();

                logMessage = string.Format("Сохранение данных для плеера [{0}] завершено", _activePlayerId);
                _logger.Info(logMessage);
                _logger.Debug("SaveData for player [{0}] done", _activePlayerId);
            }
        }

        /// <summary>
        /// Replaces the manager's contents by the table's rows; false when the table has no model.
        /// </summary>
        bool PutSheetIntoManager()
        {
            var model = (ListStore) PlaylistSheet.Model;
            if (model == null)
                return false;
            // Cleared first and refilled in table order, so removed rows vanish from the manager
            // and added rows are included.
            _manager.Clear();
            TreeIter iter;
            if (model.GetIterFirst(out iter))
            {
                do
                {
                    var playlist = (TimesheetItem) model.GetValue(iter, 0);    
                    _manager.Add(playlist);
                }
                while (model.IterNext(ref iter));
            }
            return true;
        }

        /// <summary>
        /// Asks the manager to reload its data, then rebuilds both tables from it, dropping all
        /// unsaved table edits.
        /// </summary>
        void OnRevertToSavedActionActivated(object sender, EventArgs e)
        {
            var logMessage = string.Format("Отмена изменений для плеера [{0}]...", _activePlayerId);
            _logger.Info(logMessage);
            _logger.Debug("Revert for player [{0}]", _activePlayerId);
            _manager.LoadData();
            LoadData();

            logMessage = string.Format("Отмена изменений для плеера [{0}] завершена", _activePlayerId);
            _logger.Info(logMessage);
            _logger.Debug("Revert for player [{0}] done", _activePlayerId);
        }

        /// <summary>
        /// Asks for confirmation in a modal dialog, then copies the table into the manager and runs
        /// SaveData before Generate, so generation works on the saved state. An exception from
        /// either call comes back as a value and is rethrown on the main thread.
        /// </summary>
        void OnGenerateButtonClicked(object sender, EventArgs e)
        {
            var warning = new MessageDialog(null, DialogFlags.Modal, MessageType.Question, ButtonsType.YesNo,
                "Предыдущее расписание плеера будет стёрто. Продолжить?");
            var response = (ResponseType) warning.Run();
            warning.Destroy();
            if (response == ResponseType.Yes)
            {
                // This text stays until the polling loop sees a status or overdue flag different
                // from the pair it last posted.
                PlaylistGenerateTimeLabel.Text = "Получение статуса плейлиста...";
                // Its false result, for a table without a model, is not checked here.
                PutSheetIntoManager();
                var exception = WaitOperationInvoker.InvokeOperation(() =>
                {
                    try
                    {
                        _manager.SaveData();
                        _manager.Generate();
                        return null;
                    }
                    catch (Exception ex)
                    {
                        return ex;
                    }
                },
                "Создание плейлиста...");
                if (exception != null)
                {
                    throw exception;
                }
            }
        }

        /// <summary>
        /// Lets the user pick one file, starting in the last folder used; on Accept the folder is
        /// remembered and the file is registered by path. The dialog is destroyed on every outcome.
        /// </summary>
        void OnOpenAction1Activated(object sender, EventArgs e)
        {
            var fcd = new FileChooserDialog("backend", "Открыть ролик", null, FileChooserAction.Open, Stock.Cancel,
                                            ResponseType.Cancel, Stock.Open, ResponseType.Accept);
            fcd.SetCurrentFolder(_lastFolder);
            var response = (ResponseType) fcd.Run();
            if (response == ResponseType.Accept)
            {
                _lastFolder = fcd.CurrentFolder;
                RegisterReel(fcd.Filename);
            }
            fcd.Destroy();
        }

        /// <summary>
        /// Registers a media-base track; called on the main loop from
        /// OnMediaBaseReelActionActivated. Only DbException is caught, and it is passed to
        /// AppCMS.ReportError.
        /// </summary>
        void RegisterReel(TrackInfo item)
        {
            try
            
            {
                DesignData design;
                // Looks up the bundle by the track id and file name and returns its design through
                // the out parameter; a null bundle ends the call without adding anything.
                var bundle = DesignUtils.ReelUtils.GetMediabaseBundle(AppCMS.Db, AppCMS.Mediabase, item.Id.ToString(), item.FileName, out design);
                if(bundle == null)
                {
                    return;
                }
                // Duration comes from the design in milliseconds, or 0 when there is no design.
                bundle.Duration = TimeSpan.FromMilliseconds(design==null ? 0 : design.DurationMs);
                var logMessage = string.Format("Загружен ролик из медиабазы: {0} - {1} [{2}]",  item.Artist, item.Title,
                    bundle.BundleID);
                _logger.Info(logMessage);
                _logger.Debug("loaded mediabase reel {0} - {1} [{2}]", item.Artist, item.Title, bundle.BundleID);
                AddReelToList(bundle);
            }
            catch (DbException ex)
            {
                AppCMS.ReportError(ex, false);
            }
        }

        /// <summary>
        /// Registers a reel file by path and adds it to the selected playlist; only DbException is
        /// caught and reported.
        /// </summary>
        void RegisterReel(string reelName)
        {
            try
            {
                _logger.Debug("Registering reel by name {0}", reelName);
                // The bundle is looked up by a URN derived from the path, so registering the same
                // file again reuses its bundle.
                string urn = DesignUtils.DesignUtils.GetDesignURN(reelName);
                _logger.Debug("Design urn for reel {0}", urn);
                var bundle = AppCMS.Db.Bundles.GetReelByUrn(urn);
                if(bundle == null)
                {
                    var bundleId = Guid.NewGuid();
                    _logger.Debug("Bundle for reel {0} not found, creating new one [{1}]", reelName, bundleId);
                    _logger.Debug("Inserting new bundle id:{0}, urn:{1}", bundleId, urn);
                    // No bundle has this URN yet: a new bundle id is inserted, a design is created
                    // from the path as a Uri, and the bundle is read back so it carries its stored
                    // name.
                    AppCMS.Db.Bundles.InsertReel(bundleId, urn);
                    _logger.Debug("Inserting new bundle id:{0}, urn:{1} done", bundleId, urn);
                    _logger.Debug("CheckAndCreateDesign uri:{0}, id:{1}", reelName, bundleId);
                    DesignUtils.DesignUtils.CheckAndCreateDesign(AppCMS.Db, new Uri(reelName), bundleId);
                    _logger.Debug("CheckAndCreateDesign uri:{0}, id:{1} done", reelName, bundleId);
                    _logger.Debug("Loading new reel bundle from database: {0}", bundleId);
                    bundle = AppCMS.Db.Bundles.GetBundle(bundleId);
                    _logger.Debug("Loading new reel bundle from database done: {0} [{1}]", bundle.Name, bundle.BundleID);
                }
                _logger.Debug("Bundle for reel {0} [{1}]", bundle.Name, bundle.BundleID);
                _logger.Debug("Loading design for reel {0} [{1}]", bundle.Name, bundle.BundleID);

                // A null result means no design list; a design is then created from the path and
                // the query repeated.
                var designs = AppCMS.Db.Designs.GetDesignsByBundle(bundle.BundleID);
                if(designs == null)
                {
                    _logger.Debug("No design for reel {0} [{1}]", bundle.Name, bundle.BundleID);
                    _logger.Debug("CheckAndCreateDesign uri:{0}, id:{1}", reelName, bundle.BundleID);
                    DesignUtils.DesignUtils.CheckAndCreateDesign(AppCMS.Db, new Uri(reelName), bundle.BundleID);
                    _logger.Debug("CheckAndCreateDesign uri:{0}, id:{1} done", reelName, bundle.BundleID);
                    _logger.Debug("Loading new design from database: {0} [{1}]", bundle.Name, bundle.BundleID);
                    designs = AppCMS.Db.Designs.GetDesignsByBundle(bundle.BundleID);
                }
                // Sets the archive flag to false for new and existing bundles alike.
                AppCMS.Db.Bundles.UpdateArchive(bundle.BundleID, false);
                var design = designs.FirstOrDefault();
                
                if (design != null)
                {
                    _logger.Debug("Loading new design from database done: {0} [{1}] urn:{2}", design.TrackName, design.DesignID, design.URN);
                    // Duration is taken from the first design only; without one the bundle keeps
                    // the duration it was read with.
                    bundle.Duration = TimeSpan.FromMilliseconds(design.DurationMs);
                }
                var logMessage = string.Format("Для плеера [{0}] загружен ролик из файла: {1} - {2} [{3}]",
                    _activePlayerId, bundle.Name, reelName, bundle.BundleID);
                _logger.Info(logMessage);
                _logger.Debug("For player [{0}] loaded file reel {1} - {2} [{3}]", _activePlayerId, bundle.Name, reelName, bundle.BundleID);
                AddReelToList(bundle);

            }
            catch (DbException ex)
            {
                AppCMS.ReportError(ex, false);
            }
        }

        /// <summary>
        /// Shows _weekDays on the toggle bar; an empty set is first replaced by All, so the bar
        /// never shows no day at all.
        /// </summary>
        private void UpdateWeekDays()
        {
            _updatingDays = true;
            //если не определили - выставим все
            if (_weekDays == DaysOfTheWeek.Zero) _weekDays = DaysOfTheWeek.All;
            toggleMo.Active = _weekDays.HasFlag(DaysOfTheWeek.Monday);
            toggleTu.Active = _weekDays.HasFlag(DaysOfTheWeek.Tuesday);
            toggleWe.Active = _weekDays.HasFlag(DaysOfTheWeek.Wednesday);
            toggleTh.Active = _weekDays.HasFlag(DaysOfTheWeek.Thursday);
            toggleFr.Active = _weekDays.HasFlag(DaysOfTheWeek.Friday);

            toggleSa.Active = _weekDays.HasFlag(DaysOfTheWeek.Saturday);
            toggleSu.Active = _weekDays.HasFlag(DaysOfTheWeek.Sunday);
            // Group buttons are on only when all of their days are set, and the All button only
            // for exactly All.
            toggleWork.Active = (_weekDays & WorkDays) == WorkDays;
            toggleEnd.Active = (_weekDays & WeekendDays) == WeekendDays;
            toggleAll.Active = _weekDays == DaysOfTheWeek.All;

            _updatingDays = false;
        }

        protected void OnToggleAllClicked(object sender, EventArgs e)
        {
            if (!_updatingDays)
            {
                _weekDays = DaysOfTheWeek.All;
                UpdateWeekDays();
            }
        }

        /// <summary>
        /// Work button: if all of Mon-Fri are set they are cleared, keeping only weekend bits;
        /// otherwise all of them are added. From Mon|Sat one click gives Mon-Sat and a second gives
        /// Sat; from Mon-Fri alone a click leaves nothing, which UpdateWeekDays turns into All.
        /// </summary>
        protected void OnToggleWorkClicked(object sender, EventArgs e)
        {
            if (!_updatingDays)
            {
                if ((_weekDays & WorkDays) == WorkDays) _weekDays &= WeekendDays;
                else _weekDays |= WorkDays;

                UpdateWeekDays();
            }
        }

        /// <summary>
        /// Same rule for Sat-Sun: clearing the weekend from Sat|Sun alone leaves nothing and resets
        /// the set to All.
        /// </summary>
        protected void OnToggleEndClicked(object sender, EventArgs e)
        {
            if (!_updatingDays)
            {
                if ((_weekDays & WeekendDays) == WeekendDays) _weekDays &= WorkDays;
                else _weekDays |= WeekendDays;
                UpdateWeekDays();
            }
        }

        /// <summary>
        /// Single-day buttons flip one bit; flipping off the last remaining day also resets the set
        /// to All.
        /// </summary>
        protected void OnToggleMoClicked(object sender, EventArgs e)
        {
            if (!_updatingDays)
            {
                _weekDays ^= DaysOfTheWeek.Monday;
                UpdateWeekDays();
            }
        }

        protected void OnToggleTuClicked(object sender, EventArgs e)
        {
            if (!_updatingDays)
            {
                _weekDays ^= DaysOfTheWeek.Tuesday;
                UpdateWeekDays();
            }
        }

        protected void OnToggleWeClicked(object sender, EventArgs e)
        {
            if (!_updatingDays)
            {
                _weekDays ^= DaysOfTheWeek.Wednesday;
                UpdateWeekDays();
            }
        }

        protected void OnToggleThClicked(object sender, EventArgs e)
        {
            if (!_updatingDays)
            {
                _weekDays ^= DaysOfTheWeek.Thursday;
                UpdateWeekDays();
            }
        }

        protected void OnToggleFrClicked(object sender, EventArgs e)
        {
            if (!_updatingDays)
            {
                _weekDays ^= DaysOfTheWeek.Friday;
                UpdateWeekDays();
            }
        }

        protected void OnToggleSaClicked(object sender, EventArgs e)
        {
            if (!_updatingDays)
            {
                _weekDays ^= DaysOfTheWeek.Saturday;
                UpdateWeekDays();
            }
        }

        protected void OnToggleSuClicked(object sender, EventArgs e)
        {
            if (!_updatingDays)
            {
                _weekDays ^= DaysOfTheWeek.Sunday;
                UpdateWeekDays();
            }
        }

        /// <summary>
        /// Tracks are passed from a worker thread to the GTK main loop for registration, with a
        /// pulse of the progress bar for each one. The chooser is destroyed on the main loop after
        /// success, or through the fault continuation after an error. Each continuation resets the bar and sets the status through
        /// Application.Invoke.
        /// </summary>
        protected void OnMediaBaseReelActionActivated(object sender, EventArgs e)
        {
            // AddReelToList needs a selected playlist, so the chooser is not even created without
            // one.
            if (GetSelectedPlaylist() == null)
            {
                SetStatusText("<b>Не выбран плейлист</b>", "red");
                return;
            }
            // Single selection, restricted by the genre filter to tracks of the reel genre.
            var trackChooser = new TrackChooser(Gtk.SelectionMode.Single, new FilterCriteria { Genre = "Ролик" });
            trackChooser.TrackAdd += (s, a) =>
                                     {
                                         trackChooser.Hide();
                                         SetStatusText("Добавление треков");
                                         // The worker only enumerates SelectedTracks; each pulse
                                         // and each registration is posted to the main loop, so
                                         // database work and widget changes happen there, in track
                                         // order.
                                         Task task = Task.Factory.StartNew(() =>
                                         {
                                             foreach (TrackInfo track in trackChooser.SelectedTracks)
                                             {
                                                 Application.Invoke((o, args) => reelStatusProgress.Pulse());
                                                 Application.Invoke((o, args) => RegisterReel(track));
                                             }

                                             // Used to close trackchooser on the main loop, not to close it from two different threads, which will lead to an exception.
                                             Application.Invoke((o, args) => trackChooser.Destroy());
                                         });

                                         // OnlyOnRanToCompletion means this is skipped when the
                                         // worker faulted, so the success text never follows an
                                         // error.
                                         task.ContinueWith(_ =>
                                                           {
                                                               Application.Invoke((c, args) =>
                                                               {
                                                                   reelStatusProgress.Adjustment.Value = 0;
                                                                   SetStatusText("Добавление треков завершено");
                                                               });
                                                           },
                                                           TaskContinuationOptions.OnlyOnRanToCompletion);
                                         // OnlyOnFaulted: a worker that completed has already
                                         // queued the chooser's destruction, so only this path
                                         // destroys it.
                                         task.ContinueWith(_ =>
                                                           {
                                                               Application.Invoke((c, args) =>
                                                               {
                                                                   reelStatusProgress.Adjustment.Value = 0;
                                                                   SetStatusText("Ошибка добавления треков");
                                                               });
                                                               Application.Invoke((c, args) => trackChooser.Destroy());
                                                           },
                                                           TaskContinuationOptions.OnlyOnFaulted);
                                     };
        }

        /// <summary>
        /// Null when no row is selected; otherwise the TimesheetItem in column 0 of the selected
        /// row.
        /// </summary>
        private TimesheetItem GetSelectedPlaylist()
        {
            TreeIter iter;
            return !PlaylistSheet.Selection.GetSelected(out iter)
                       ? null
                       : (TimesheetItem) PlaylistSheet.Model.GetValue(iter, 0);
        }

        /// <summary>
        /// Activating a row on either calendar icon column opens the matching calendar; activations
        /// on other columns are ignored.
        /// </summary>
        protected void OnPlaylistSheetRowActivated(object o, RowActivatedArgs args)
        {
            if (args.Column == _openStartDateColumn)
            {
                PlaylistBeginDateColumnOnClicked();
            }

            if (args.Column == _openEndDateColumn)
            {
                PlaylistEndDateColumnOnClicked();
            }
        }

        /// <summary>
        /// Wraps the text in a Pango span with the given foreground colour; the text is inserted as
        /// markup, so callers can pass bold markup inside it.
        /// </summary>
        private void SetStatusText(string text, string fgColor="black")
        {
            text = string.Format("<span foreground='{0}'>{1}</span>", fgColor, text);

            reelStatusLabel.Markup = text;
        }

        /// <summary>
        /// Whether LoadData has run for the current manager; cleared by the ActivePlayerId setter
        /// when the player changes.
        /// </summary>
        private bool _loaded;
        
        /// <summary>
        /// Validates all the playlists of the program
        /// </summary>
        /// <returns>true if all data valid</returns>
        private bool IsValidPlayLists()
        {
            // Assumes the table has a model; an empty table leaves isValid true.
            bool isValid = true;

            var model = (ListStore) PlaylistSheet.Model;
            TreeIter iter;
            if (model.GetIterFirst(out iter))
            {
                // The loop condition stops at the first invalid row, so later rows are not
                // validated.
                do
                {
                    var playlist = (TimesheetItem)model.GetValue(iter, 0);
                    ValidationResult validationResult = TimesheetItemValidator.Validate(playlist);
                    isValid = isValid && validationResult.IsValid;
                }
                while (isValid && model.IterNext(ref iter));
            }
            return isValid;
        }

        /// <summary>
        /// Creates the layout: a paned with the playlist directory on the left and, on the right,
        /// the playlist toolbar, the weekday toggles beside the playlist table, the framed reel
        /// toolbar and table, a status bar with label, progress bar and generation label, and the
        /// Generate button. All actions go into one UIManager group, and both toolbars are
        /// generated from UI strings that name those actions.
        /// </summary>
        protected virtual void Build()
        {
            Stetic.Gui.Initialize(this);
            Stetic.BinContainer binContainer = Stetic.BinContainer.Attach(this);
            UIManager = new Gtk.UIManager();
            var actionGroup = new Gtk.ActionGroup("Default");
            openAction = new Gtk.Action("openAction", null, null, "gtk-open");
            actionGroup.Add(openAction, null);
            saveAction = new Gtk.Action("saveAction", null, null, "gtk-save");
            actionGroup.Add(saveAction, null);
            revertToSavedAction = new Gtk.Action("revertToSavedAction", null, null, "gtk-revert-to-saved");
            actionGroup.Add(revertToSavedAction, null);
            addAction = new Gtk.Action("addAction", null, null, "gtk-add");
            actionGroup.Add(addAction, null);
            removeReelAction = new Gtk.Action("removeReelAction", Mono.Unix.Catalog.GetString("Удалить"), null, "gtk-remove");
            removeReelAction.ShortLabel = Mono.Unix.Catalog.GetString("Удалить");
            actionGroup.Add(removeReelAction, null);
            addPlaylistAction = new Gtk.Action("addPlaylistAction", null, null, "gtk-add");
            actionGroup.Add(addPlaylistAction, null);
            removeAction = new Gtk.Action("removeAction", null, null, "gtk-remove");
            actionGroup.Add(removeAction, null);
            openAction1 = new Gtk.Action("openAction1", Mono.Unix.Catalog.GetString("Открыть из файла"), null, "gtk-open");
            openAction1.ShortLabel = Mono.Unix.Catalog.GetString("Файл");
            actionGroup.Add(openAction1, null);
            mediaBaseReelAction = new Gtk.Action("mediaBaseReelAction", Mono.Unix.Catalog.GetString("Открыть из медиабазы"), null, "gtk-select-color");
            mediaBaseReelAction.ShortLabel = Mono.Unix.Catalog.GetString("Медиабаза");
            actionGroup.Add(mediaBaseReelAction, null);
            UIManager.InsertActionGroup(actionGroup, 0);
            Name = "TorroRen.CMS.TimesheetExtWidget";

            hpaned1 = new Gtk.HPaned();
            hpaned1.CanFocus = true;
            hpaned1.Name = "hpaned1";
            // Initial width of the left pane in pixels; the directory child below does not resize
            // with the paned.
            hpaned1.Position = 201;

            playlistdirectory1 = new PlaylistDirectory();
            playlistdirectory1.Events = Gdk.EventMask.ButtonPressMask;
            playlistdirectory1.Name = "playlistdirectory1";
            hpaned1.Add(playlistdirectory1);
            var playlistDirectoryChild = (Gtk.Paned.PanedChild)hpaned1[playlistdirectory1];
            playlistDirectoryChild.Resize = false;

            MainVbox = new Gtk.VBox();
            MainVbox.Name = "MainVbox";
            MainVbox.Spacing = 6;

            // Each action attribute names an action registered in the group above, and GetWidget
            // then finds the toolbar by its path.
            UIManager.AddUiFromString("<ui><toolbar name='toolbar1'><toolitem name='addPlaylistAction' action='addPlaylistAction'/><toolitem name='removeAction' action='removeAction'/><toolitem name='saveAction' action='saveAction'/><toolitem name='revertToSavedAction' action='revertToSavedAction'/></toolbar></ui>");
            toolbar1 = (Gtk.Toolbar)UIManager.GetWidget("/toolbar1");
            toolbar1.Name = "toolbar1";
            toolbar1.ShowArrow = false;
            MainVbox.Add(toolbar1);
            var toolbar1Child = (Gtk.Box.BoxChild)MainVbox[toolbar1];
            toolbar1Child.Position = 0;
            toolbar1Child.Expand = false;
            toolbar1Child.Fill = false;

            hbox1 = new Gtk.HBox();
            hbox1.Name = "hbox1";
            hbox1.Spacing = 6;

            vbox2 = new Gtk.VBox();
            vbox2.Name = "vbox2";
            vbox2.Spacing = 6;

            toggleAll = new Gtk.ToggleButton();
            toggleAll.CanFocus = true;
            toggleAll.Name = "toggleAll";
            toggleAll.UseUnderline = true;
            toggleAll.Label = Mono.Unix.Catalog.GetString("Вся неделя");
            vbox2.Add(toggleAll);
            var toggleAllChild = (Gtk.Box.BoxChild)vbox2[toggleAll];
            toggleAllChild.Position = 0;
            toggleAllChild.Expand = false;
            toggleAllChild.Fill = false;

            toggleWork = new Gtk.ToggleButton();
            toggleWork.CanFocus = true;
            toggleWork.Name = "toggleWork";
            toggleWork.UseUnderline = true;
            toggleWork.Label = Mono.Unix.Catalog.GetString("Пн - Пт");
            vbox2.Add(toggleWork);
            var toggleWorkChild = (Gtk.Box.BoxChild)vbox2[toggleWork];
            toggleWorkChild.Position = 1;
            toggleWorkChild.Expand = false;
            toggleWorkChild.Fill = false;

            toggleEnd = new Gtk.ToggleButton();
            toggleEnd.CanFocus = true;
            toggleEnd.Name = "toggleEnd";
            toggleEnd.UseUnderline = true;
            toggleEnd.Label = Mono.Unix.Catalog.GetString("Сб, Вс");
            vbox2.Add(toggleEnd);
            var toggleEndChild = (Gtk.Box.BoxChild)vbox2[toggleEnd];
            toggleEndChild.Position = 2;
            toggleEndChild.Expand = false;
            toggleEndChild.Fill = false;

            toggleMo = new Gtk.ToggleButton();
            toggleMo.CanFocus = true;
            toggleMo.Name = "toggleMo";
            toggleMo.UseUnderline = true;
            toggleMo.Label = Mono.Unix.Catalog.GetString("Пн");
            vbox2.Add(toggleMo);
            var toggleMoChild = (Gtk.Box.BoxChild)vbox2[toggleMo];
            toggleMoChild.Position = 3;
            toggleMoChild.Expand = false;
            toggleMoChild.Fill = false;

            toggleTu = new Gtk.ToggleButton();
            toggleTu.CanFocus = true;
            toggleTu.Name = "toggleTu";
            toggleTu.UseUnderline = true;
            toggleTu.Label = Mono.Unix.Catalog.GetString("Вт");
            vbox2.Add(toggleTu);
            var toggleTuChild = (Gtk.Box.BoxChild)vbox2[toggleTu];
            toggleTuChild.Position = 4;
            toggleTuChild.Expand = false;
            toggleTuChild.Fill = false;

            toggleWe = new Gtk.ToggleButton();
            toggleWe.CanFocus = true;
            toggleWe.Name = "toggleWe";
            toggleWe.UseUnderline = true;
            toggleWe.Label = Mono.Unix.Catalog.GetString("Ср");
            vbox2.Add(toggleWe);
            var toggleWeChild = (Gtk.Box.BoxChild)vbox2[toggleWe];
            toggleWeChild.Position = 5;
            toggleWeChild.Expand = false;
            toggleWeChild.Fill = false;

            toggleTh = new Gtk.ToggleButton();
            toggleTh.CanFocus = true;
            toggleTh.Name = "toggleTh";
            toggleTh.UseUnderline = true;
            toggleTh.Label = Mono.Unix.Catalog.GetString("Чт");
            vbox2.Add(toggleTh);
            var toggleThChild = (Gtk.Box.BoxChild)vbox2[toggleTh];
            toggleThChild.Position = 6;
            toggleThChild.Expand = false;
            toggleThChild.Fill = false;

            toggleFr = new Gtk.ToggleButton();
            toggleFr.CanFocus = true;
            toggleFr.Name = "toggleFr";
            toggleFr.UseUnderline = true;
            toggleFr.Label = Mono.Unix.Catalog.GetString("Пт");
            vbox2.Add(toggleFr);
            var toggleFrChild = (Gtk.Box.BoxChild)vbox2[toggleFr];
            toggleFrChild.Position = 7;
            toggleFrChild.Expand = false;
            toggleFrChild.Fill = false;

            toggleSa = new Gtk.ToggleButton();
            toggleSa.CanFocus = true;
            toggleSa.Name = "toggleSa";
            toggleSa.UseUnderline = true;
            toggleSa.Label = Mono.Unix.Catalog.GetString("Сб");
            vbox2.Add(toggleSa);
            var toggleSaChild = (Gtk.Box.BoxChild)vbox2[toggleSa];
            toggleSaChild.Position = 8;
            toggleSaChild.Expand = false;
            toggleSaChild.Fill = false;

            toggleSu = new Gtk.ToggleButton();
            toggleSu.CanFocus = true;
            toggleSu.Name = "toggleSu";
            toggleSu.UseUnderline = true;
            toggleSu.Label = Mono.Unix.Catalog.GetString("Вс");
            vbox2.Add(toggleSu);
            var toggleSuChild = (Gtk.Box.BoxChild)vbox2[toggleSu];
            toggleSuChild.Position = 9;
            toggleSuChild.Expand = false;
            toggleSuChild.Fill = false;

            hbox1.Add(vbox2);
            var vbox2Child = (Gtk.Box.BoxChild)hbox1[vbox2];
            vbox2Child.Position = 0;
            vbox2Child.Expand = false;
            vbox2Child.Fill = false;

            GtkScrolledWindow3 = new Gtk.ScrolledWindow();
            GtkScrolledWindow3.Name = "GtkScrolledWindow3";
            GtkScrolledWindow3.ShadowType = Gtk.ShadowType.In;
            PlaylistSheet = new Gtk.TreeView();
            PlaylistSheet.CanFocus = true;
            PlaylistSheet.Name = "PlaylistSheet";
            GtkScrolledWindow3.Add(PlaylistSheet);
            hbox1.Add(GtkScrolledWindow3);
            var scrolledWindow3Child = (Gtk.Box.BoxChild)hbox1[GtkScrolledWindow3];
            scrolledWindow3Child.Position = 1;

            MainVbox.Add(hbox1);
            var hbox1Child = (Gtk.Box.BoxChild)MainVbox[hbox1];
            hbox1Child.Position = 1;
            hbox1Child.Expand = false;
            hbox1Child.Fill = false;

            frame1 = new Gtk.Frame();
            frame1.Name = "frame1";
            GtkAlignment1 = new Gtk.Alignment(0F, 0F, 1F, 1F);
            GtkAlignment1.Name = "GtkAlignment1";
            GtkAlignment1.LeftPadding = 12;
            vbox4 = new Gtk.VBox();
            vbox4.Name = "vbox4";
            vbox4.Spacing = 6;
            vbox4.BorderWidth = 4;

            // The reel toolbar is generated the same way from the same UIManager.
            UIManager.AddUiFromString("<ui><toolbar name='toolbar3'><toolitem name='mediaBaseReelAction' action='mediaBaseReelAction'/><toolitem name='openAction1' action='openAction1'/><toolitem name='removeReelAction' action='removeReelAction'/></toolbar></ui>");
            toolbar3 = (Gtk.Toolbar)UIManager.GetWidget("/toolbar3");
            toolbar3.Name = "toolbar3";
            toolbar3.ShowArrow = false;
            vbox4.Add(toolbar3);
            var toolbar3Child = (Gtk.Box.BoxChild)vbox4[toolbar3];
            toolbar3Child.Position = 0;
            toolbar3Child.Expand = false;
            toolbar3Child.Fill = false;

            GtkScrolledWindow2 = new Gtk.ScrolledWindow();
            GtkScrolledWindow2.Name = "GtkScrolledWindow2";
            GtkScrolledWindow2.ShadowType = Gtk.ShadowType.In;
            ReelsSheet = new Gtk.TreeView();
            ReelsSheet.CanFocus = true;
            ReelsSheet.Name = "ReelsSheet";
            GtkScrolledWindow2.Add(ReelsSheet);
            vbox4.Add(GtkScrolledWindow2);
            var scrolledWindow2Child = (Gtk.Box.BoxChild)vbox4[GtkScrolledWindow2];
            scrolledWindow2Child.Position = 1;

            GtkAlignment1.Add(vbox4);
            frame1.Add(GtkAlignment1);
            GtkLabel13 = new Gtk.Label();
            GtkLabel13.Name = "GtkLabel13";
            GtkLabel13.LabelProp = Mono.Unix.Catalog.GetString("Ролики");
            GtkLabel13.UseMarkup = true;
            frame1.LabelWidget = GtkLabel13;
            MainVbox.Add(frame1);
            var frame1Child = (Gtk.Box.BoxChild)MainVbox[frame1];
            frame1Child.Position = 2;

            reelStatusBar = new Gtk.Statusbar();
            reelStatusBar.Name = "reelStatusBar";
            reelStatusBar.Spacing = 6;

            reelStatusLabel = new Gtk.Label();
            reelStatusLabel.Name = "reelStatusLabel";
            reelStatusLabel.LabelProp = Mono.Unix.Catalog.GetString("----");
            reelStatusBar.Add(reelStatusLabel);
            var reelStatusLabelChild = (Gtk.Box.BoxChild)reelStatusBar[reelStatusLabel];
            reelStatusLabelChild.Position = 1;
            reelStatusLabelChild.Expand = false;
            reelStatusLabelChild.Fill = false;

            reelStatusProgress = new Gtk.ProgressBar();
            reelStatusProgress.Name = "reelStatusProgress";
            reelStatusBar.Add(reelStatusProgress);
            var reelStatusProgressChild = (Gtk.Box.BoxChild)reelStatusBar[reelStatusProgress];
            reelStatusProgressChild.Position = 2;

            PlaylistGenerateTimeLabel = new Gtk.Label();
            PlaylistGenerateTimeLabel.Name = "PlaylistGenerateTimeLabel";
            PlaylistGenerateTimeLabel.LabelProp = Mono.Unix.Catalog.GetString("Получение статуса плейлиста...");
            reelStatusBar.Add(PlaylistGenerateTimeLabel);
            var generateTimeLabelChild = (Gtk.Box.BoxChild)reelStatusBar[PlaylistGenerateTimeLabel];
            generateTimeLabelChild.Position = 3;
            generateTimeLabelChild.Expand = false;
            generateTimeLabelChild.Fill = false;

            MainVbox.Add(reelStatusBar);
            var reelStatusBarChild = (Gtk.Box.BoxChild)MainVbox[reelStatusBar];
            reelStatusBarChild.Position = 3;
            reelStatusBarChild.Expand = false;
            reelStatusBarChild.Fill = false;

            GenerateButton = new Gtk.Button();
            GenerateButton.CanFocus = true;
            GenerateButton.Name = "GenerateButton";
            GenerateButton.UseUnderline = true;
            GenerateButton.Label = Mono.Unix.Catalog.GetString("Установить");
            MainVbox.Add(GenerateButton);
            var generateButtonChild = (Gtk.Box.BoxChild)MainVbox[GenerateButton];
            generateButtonChild.Position = 4;
            generateButtonChild.Expand = false;
            generateButtonChild.Fill = false;

            hpaned1.Add(MainVbox);
            Add(hpaned1);
            // ShowAll makes every child visible, while the Hide that follows hides only the widget
            // itself until its owner shows it.
            if (Child != null)
            {
                Child.ShowAll();
            }
            binContainer.SetUiManager(UIManager);
            Hide();

            // Handlers are attached only after every widget exists; the day toggles' handlers
            // still run whenever UpdateWeekDays sets them, which the _updatingDays guard handles.
            saveAction.Activated += OnSaveActionActivated;
            revertToSavedAction.Activated += OnRevertToSavedActionActivated;
            removeReelAction.Activated += OnRemoveReelActionActivated;
            addPlaylistAction.Activated += OnAddPlaylistActionActivated;
            removeAction.Activated += OnRemoveActionActivated;
            openAction1.Activated += OnOpenAction1Activated;
            mediaBaseReelAction.Activated += OnMediaBaseReelActionActivated;
            toggleAll.Clicked += OnToggleAllClicked;
            toggleWork.Clicked += OnToggleWorkClicked;
            toggleEnd.Clicked += OnToggleEndClicked;
            toggleMo.Clicked += OnToggleMoClicked;
            toggleTu.Clicked += OnToggleTuClicked;
            toggleWe.Clicked += OnToggleWeClicked;
            toggleTh.Clicked += OnToggleThClicked;
            toggleFr.Clicked += OnToggleFrClicked;
            toggleSa.Clicked += OnToggleSaClicked;
            toggleSu.Clicked += OnToggleSuClicked;
            PlaylistSheet.CursorChanged += OnPlaylistSheetCursorChanged;
            PlaylistSheet.RowActivated += OnPlaylistSheetRowActivated;
            GenerateButton.Clicked += OnGenerateButtonClicked;
        }
    }
}
