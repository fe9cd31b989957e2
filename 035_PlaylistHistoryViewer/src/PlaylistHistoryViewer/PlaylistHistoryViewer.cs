/*
 * Shows a playlist's change history in a dialog as a table of dated add and remove actions, with
 * each track's title, artist and album. The public constructor flattens the history into
 * _historyStore, one row per action, and then attaches the view through _historyFilter. That
 * filter wraps the store and hides rows whose title and artist don't start with the filter entry's
 * text. Sorting is set on the store: the initial date sort and each header click go through
 * SortColumn, which toggles or resets the order. Cell functions share one text colour through
 * _curRowForegroundColor, which the action-type column sets.
 */
using System;
using Gtk;
using System.Collections.Generic;
using MediaBase.Core.Entities;
using Common.Logging;
using PlaylistHistory;

namespace PlaylistHistoryViewer
{
	public partial class PlaylistHistoryViewer : Dialog
	{ 
	    /// <summary>
	    /// Shown in the Name, Artist and Album cells when a row has no TrackInfo.
	    /// </summary>
	    private const string NoDataMsg = "нет данных";
		/// <summary>
		/// Wraps _historyStore with no virtual root and is the model the tree view shows, while
		/// sort functions and sort order live on the store underneath.
		/// </summary>
		private readonly Gtk.TreeModelFilter _historyFilter;
        private Gtk.ScrolledWindow GtkScrolledWindow;
        private Gtk.TreeView treeHistory;
        private Gtk.HBox hbox1;
        private Gtk.Image image675;
        private Gtk.Entry entryHistoryFilter;
        private Gtk.Button buttonOk;
        /// <summary>
        /// Header titles indexed by the Columns enum, so their order must match it.
        /// </summary>
        private readonly string[] _columnNamesHistory = new [] { "Дата", "Тип операции", "Название", "Исполнитель", "Альбом" };
	    private readonly object _viewLock = new object();
        /// <summary>
        /// ActionDate and ActionType also index store columns; Name, Artist and Album only index
        /// headers and serve as sort ids, because the store keeps the whole TrackInfo in its third
        /// column.
        /// </summary>
        private enum Columns
	    {
            ActionDate = 0,
            ActionType,
            Name,
            Artist,
            Album
        }

        private readonly ILog _logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Set to green or red by the action-type cell function and read by the other columns' cell
        /// functions, which have no colour logic of their own.
        /// </summary>
        private string _curRowForegroundColor = "green";
        /// <summary>
        /// Three store columns: the time of the action, its kind and the TrackInfo it applied to.
        /// </summary>
        private readonly ListStore _historyStore = new ListStore(typeof(DateTime),
                                                                typeof(PlaylistHistoryCore.PlaylistHistoryAction),
                                                                typeof(TrackInfo));

        private PlaylistHistoryViewer()
        {
            // Build has to run first: CreateColumns and the button handler use treeHistory and
            // buttonOk, and nothing in this constructor creates them.
            Build();
            // The filter must exist before SetFilterVisibleFunc assigns its VisibleFunc and before
            // SetUiModels attaches it to the view.
            _historyFilter = new Gtk.TreeModelFilter(_historyStore, null);

            CreateColumns();

            SetFilterVisibleFunc();

            buttonOk.Clicked += (sender, args) =>
                                    {
                                        Destroy();
                                    };
        }

	    /// <summary>
	    /// Each entry of history.History carries a track and its own dated actions; every action
	    /// becomes one row holding that track.
	    /// </summary>
	    public PlaylistHistoryViewer(PlaylistHistoryCore history, string title = null)
            : this()
	    {
	        if (!string.IsNullOrEmpty(title))
            {
                // For example, a title of "Rock" gives "<current dialog title> - Rock"; null or
                // empty leaves the title unchanged.
                Title = string.Format("{0} - {1}", Title, title);
	        }

	        // A track with two recorded actions yields two rows that share the same TrackInfo
	        // object.
	        foreach (var keyValuePair in history.History)
	        {
	            var pha = keyValuePair.Value;

                foreach (KeyValuePair<DateTime, PlaylistHistoryCore.PlaylistHistoryAction> item in pha.History)
                {
                    _historyStore.AppendValues(item.Key, item.Value, pha.Track);
                }
	        }

            // The view is attached only after all rows are appended, and the date column then
            // starts ascending.
            SetUiModels();
            SortColumn(_historyStore, treeHistory.Columns[(int)Columns.ActionDate]);
        }

	    /// <summary>
	    /// Each column gets a cell function for display and a sort function registered on the store
	    /// under the same id that the column reports when clicked.
	    /// </summary>
	    private void CreateColumns()
        {
            HistoryAppendTextColumn(_columnNamesHistory[(int)Columns.ActionDate], (cellLayout, cell, treeModel, iter) =>
            {
                var cellText = cell as Gtk.CellRendererText;
                if (cellText != null)
                {
                    var date = (DateTime)treeModel.GetValue(iter, (int)Columns.ActionDate);
                    cellText.Text = date.ToShortDateString();
                    cellText.Foreground = _curRowForegroundColor;
                }
            }, (int)Columns.ActionDate);
            // Compares calendar dates only, matching the short date shown, so two actions on the
            // same day compare equal.
            _historyStore.SetSortFunc((int)Columns.ActionDate, (model, tia, tib) =>
            {
                var a = (DateTime)model.GetValue(tia, (int)Columns.ActionDate);
                var b = (DateTime)model.GetValue(tib, (int)Columns.ActionDate);
                return a.Date.CompareTo(b.Date);
            });

            HistoryAppendTextColumn(_columnNamesHistory[(int)Columns.ActionType], (cellLayout, cell, treeModel, iter) =>
                                                                                   {
                var cellText = cell as Gtk.CellRendererText;
                if (cellText != null)
                {
                    var action = (PlaylistHistory.PlaylistHistoryCore.PlaylistHistoryAction)treeModel.GetValue(iter, (int)Columns.ActionType);

                    // Any action other than Added is shown as a removal in red.
                    _curRowForegroundColor = action == PlaylistHistoryCore.PlaylistHistoryAction.Added ? "green" : "red";
                    cellText.Foreground = _curRowForegroundColor;
                    cellText.Text = action == PlaylistHistoryCore.PlaylistHistoryAction.Added ?"Добавлен трек" : "Удалён трек";
                }
            }, (int)Columns.ActionType);
            // Ordering of action kinds is left to ComparePlaylistHistoryAction.
            _historyStore.SetSortFunc((int)Columns.ActionType, (model, tia, tib) =>
            {

                var a = (PlaylistHistory.PlaylistHistoryCore.PlaylistHistoryAction)model.GetValue(tia, (int)Columns.ActionType);
                var b = (PlaylistHistory.PlaylistHistoryCore.PlaylistHistoryAction)model.GetValue(tib, (int)Columns.ActionType);
                return PlaylistHistoryCore.ComparePlaylistHistoryAction(a,b);
            });

            HistoryAppendTextColumn(_columnNamesHistory[(int)Columns.Name], (cellLayout, cell, treeModel, iter) =>
            {
                var cellText = cell as Gtk.CellRendererText;
                if (cellText != null)
                {
                    var track = GetTrack(treeModel, iter);
                    var text = NoDataMsg;
                    if (track != null) text = track.Title;

                    cellText.Text = text;
                    cellText.Foreground = _curRowForegroundColor;
                }
            }, (int)Columns.Name);
            _historyStore.SetSortFunc((int)Columns.Name, (model, tia, tib) =>
            {
                var a = GetTrack(model, tia);
                var b = GetTrack(model, tib);

                // A row without a TrackInfo compares equal to any other row, so such rows are not
                // collected at either end of the list.
                if (a == null || b == null) return 0;

                return string.Compare(a.Title, b.Title, StringComparison.InvariantCultureIgnoreCase);
            });

            HistoryAppendTextColumn(_columnNamesHistory[(int)Columns.Artist], (cellLayout, cell, treeModel, iter) =>
            {
                var cellText = cell as Gtk.CellRendererText;
                if (cellText != null)
                {
                    var track = GetTrack(treeModel, iter);
                    var text = NoDataMsg;
                    if (track != null) text = track.Artist;

                    cellText.Text = text;
                    cellText.Foreground = _curRowForegroundColor;
                }
            }, (int)Columns.Artist);
            _historyStore.SetSortFunc((int)Columns.Artist, (model, tia, tib) =>
            {
                var a = GetTrack(model, tia);
                var b = GetTrack(model, tib);

                if (a == null || b == null) return 0;

                return string.Compare(a.Artist, b.Artist, StringComparison.InvariantCultureIgnoreCase);
            });

            HistoryAppendTextColumn(_columnNamesHistory[(int)Columns.Album], (cellLayout, cell, treeModel, iter) =>
            {
                var cellText = cell as Gtk.CellRendererText;
                if (cellText != null)
                {
                    var track = GetTrack(treeModel, iter);
                    var text = NoDataMsg;
                    if (track != null) text = track.Album;

                    cellText.Text = text;
                    cellText.Foreground = _curRowForegroundColor;
                }
            }, (int)Columns.Album);
            _historyStore.SetSortFunc((int)Columns.Album, (model, tia, tib) =>
            {
                var a = GetTrack(model, tia);
                var b = GetTrack(model, tib);

                if (a == null || b == null) return 0;

                // Album uses current-culture rules, while Title and Artist compare with invariant
                // culture.
                return string.Compare(a.Album, b.Album, StringComparison.CurrentCultureIgnoreCase);
            });
        }
        /// <summary>
        /// Flips the order when column is already the store's sort column, otherwise starts
        /// ascending.
        /// </summary>
        private static void SortColumn(TreeSortable store, TreeViewColumn column)
        {
            int sortColumn;
            SortType sortOrder;

            store.GetSortColumnId(out sortColumn, out sortOrder);

            // Example: after the constructor the date column is ascending, so clicking Date gives
            // descending and clicking it again ascending; clicking Artist then starts at
            // ascending.
            if (sortColumn == column.SortColumnId)
            {
                sortOrder = sortOrder == SortType.Ascending ? SortType.Descending : SortType.Ascending;
            }
            else
            {
                sortOrder = SortType.Ascending;
            }

            column.SortOrder = sortOrder;       //! сначала назначать sortorder, потом indicator
            column.SortIndicator = true;

            store.SetSortColumnId(column.SortColumnId, sortOrder);
        }
        private void HistoryAppendTextColumn(string name, CellLayoutDataFunc func, int sortColumnId)
        {
            // Autosize keeps each column between 50 and 100 pixels wide, and the user can resize
            // it.
            var column = new TreeViewColumn
            {
                Title = name,
                Sizing = TreeViewColumnSizing.Autosize,
                Resizable = true,
                MinWidth = 50,
                MaxWidth = 100
            };


            var cell = new Gtk.CellRendererText();
            column.PackStart(cell, false);

            column.SetCellDataFunc(cell, func);
            column.SortColumnId = sortColumnId;
            // Clears every column's indicator first so only the clicked column shows a sort arrow.
            column.Clicked += (o, e) =>
            {
                foreach (var treeViewColumn in treeHistory.Columns)
                {
                    treeViewColumn.SortIndicator = false;
                }
                SortColumn(_historyStore, column);
            };

            treeHistory.AppendColumn(column);
        }

	    private void SetUiModels()
	    {
            treeHistory.Model = _historyFilter;
	    }

        /// <summary>
        /// Reads the TrackInfo from store column 2 under _viewLock; the result is null when that
        /// value is not a TrackInfo.
        /// </summary>
        private TrackInfo GetTrack(TreeModel treeModel, TreeIter iter)
        {
            TrackInfo track;
            lock (_viewLock)
            {
                track = treeModel.GetValue(iter, 2) as TrackInfo;
            }

            return track;
        }

	    /// <summary>
	    /// Makes the filter run VisibleFunc again for every store row against the entry's current
	    /// text.
	    /// </summary>
	    protected void OnEntryHistoryFilterChanged(object sender, EventArgs e)
	    {
	        _historyFilter.Refilter();
	    }

        private void SetFilterVisibleFunc()
        {
            // Example: with the entry text "be", a row titled "Believer" or by artist "Beatles"
            // stays visible, matched case-insensitively by prefix. An empty entry matches every
            // row whose title or artist is non-empty. Rows with no track, a null model or a zero
            // iter are hidden.
            _historyFilter.VisibleFunc = (model, iter) =>
            {
                try
                {
                    TrackInfo track;
                    if (model != null && !iter.Equals(TreeIter.Zero))
                    {
                        track = GetTrack(model, iter);
                    }
                    else
                    {
                        return false;
                    }

                    if (track == null) return false;

                    if (!string.IsNullOrEmpty(track.Title) && track.Title.StartsWith(entryHistoryFilter.Text, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return true;
                    }
                    if (!string.IsNullOrEmpty(track.Artist) && track.Artist.StartsWith(entryHistoryFilter.Text, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return true;
                    }

                    return false;
                }
                catch (NullReferenceException ex)
                {
                    _logger.Error(ex);
                    return false;
                }
            };
        }
	}
}
