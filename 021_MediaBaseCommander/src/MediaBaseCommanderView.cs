/*
 * A Gtk window for building a playlist from a filtered track catalogue. Its combo-entry filter
 * fields take their suggestion lists from a FilterData. Every edit rebuilds a FilterCriteria and
 * raises AllFilterChanged, and the search button raises FilterRequested. Two tree views, the
 * catalogue and the playlist, each show a ListStore of TrackInfoCommanderDecorator objects through
 * a TreeModelFilter that applies the quick-text entry and the hide toggles. Each decorator's
 * Checked flag serves as the selection for both tick clicks and row clicks, and the add and delete
 * buttons only raise events carrying the ticked tracks. Columns are built by reflection from a
 * shared ColumnData list, and reordering columns in one view rebuilds the other to match.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using ColumnDataCore;
using Common.Logging;
using EventHandlerExtensions;
using Gtk;
using Gtk.ContainerExtensions;
using Gtk.TreeViewExtensions;
using MediaBase.Core.Entities;
using QSWidgetLib;
using Action = Gtk.Action;
using Application = Gtk.Application;
using CellLayoutDataFunc = Gtk.CellLayoutDataFunc;
using CellRenderer = Gtk.CellRenderer;
using Container = Gtk.Container;
using MediaBaseCommander;

namespace MediaBaseCommander
{	
	public partial class MediaBaseCommanderView : Gtk.Window, IMediaBaseCommanderView
	{
		
		/// <summary>
		/// Shared by both tree views. Each entry's Name must be a public property of
		/// TrackInfoCommanderDecorator, and its Index doubles as the sort-column id on both stores.
		/// </summary>
		private List<ColumnDataCore.ColumnData> _columns = new List<ColumnData>();
		private FilterData _currentFilterData;
		private readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		private readonly ListStore _artistsStore = new ListStore(typeof (string));
		private readonly ListStore _genresStore = new ListStore(typeof (string));
		private readonly ListStore _moodsStore = new ListStore(typeof (string));
		private readonly ListStore _temposStore = new ListStore(typeof (string));
		private readonly ListStore _albumStore = new ListStore(typeof (string));
		private readonly ListStore _compositorStore = new ListStore(typeof (string));
		private readonly ListStore _titleStore = new ListStore(typeof (string));
		private readonly ListStore _remixerStore = new ListStore(typeof (string));
		private readonly ListStore _yearFromStore = new ListStore(typeof (string));
		private readonly ListStore _yearToStore = new ListStore(typeof (string));
		private readonly ListStore _bpmFromStore = new ListStore(typeof (string));
		private readonly ListStore _bpmToStore = new ListStore(typeof (string));
		private readonly ListStore _licenseStore = new ListStore(typeof (string));
		private readonly ListStore _tagStore = new ListStore(typeof (string));
		private readonly ListStore _vocalStore = new ListStore(typeof (string));
		private readonly ListStore _sourceStore = new ListStore(typeof (string));
		private readonly ListStore _tonalityStore = new ListStore(typeof (string));
		private readonly ListStore _languageStore = new ListStore(typeof (string));
		/// <summary>
		/// Both track stores hold one column, the decorator object itself. Every cell is drawn from
		/// that object's properties by reflection, not from extra model columns.
		/// </summary>
		private readonly ListStore _tracksStore = new ListStore(typeof (TrackInfoExCore.TrackInfoCommanderDecorator));
		private readonly ListStore _playlistStore = new ListStore(typeof (TrackInfoExCore.TrackInfoCommanderDecorator));
		/// <summary>
		/// The views are bound to these filter models, not to the stores, so Refilter changes which
		/// rows are visible. Paths reported by the views are in filter coordinates.
		/// </summary>
		private readonly TreeModelFilter _tracksFilter;
		private readonly TreeModelFilter _playlistFilter;
		/// <summary>
		/// Replaced with a fresh instance by OnComboChanged on each edit. Emptied in place by the
		/// clear button, and sent as-is by the search button.
		/// </summary>
		private FilterCriteria _currentFilterCriteria = new FilterCriteria();
		/// <summary>
		/// Mirror the two toggle buttons and are read on every call of the tracks VisibleFunc.
		/// </summary>
		private bool _hideRemovedTracks;
		private bool _hideAlreadyAddedTracks;
		private bool _hideBrokenTracks;
		/// <summary>
		/// Set by a tick-cell toggle handler after it has already flipped Checked. The next
		/// selection-change handler reads it and resets it, so the clicked row is not flipped a
		/// second time.
		/// </summary>
		private bool _filterUpdatedManually = false;
		private bool _playlistUpdatedManually = false;

		private Gtk.UIManager UIManager;
		private Gtk.Action preferencesAction;
		private Gtk.VBox vbox2;
		private Gtk.Toolbar toolbar1;
		private Gtk.Expander expander1;
		private Gtk.Table table1;
		private Gtk.Button buttonClear;
		private Gtk.Button buttonRefresh;
		private Gtk.Button buttonSearch;
		private Gtk.ComboBoxEntry comboTrackAlbum;
		private Gtk.ComboBoxEntry comboTrackArtist;
		private Gtk.ComboBoxEntry comboTrackBpmFrom;
		private Gtk.ComboBoxEntry comboTrackBpmTo;
		private Gtk.ComboBoxEntry comboTrackComposer;
		private Gtk.ComboBoxEntry comboTrackGenre;
		private Gtk.ComboBoxEntry comboTrackLanguage;
		private Gtk.ComboBoxEntry comboTrackLicense;
		private Gtk.ComboBoxEntry comboTrackMood;
		private Gtk.ComboBoxEntry comboTrackName;
		private Gtk.ComboBoxEntry comboTrackRemixer;
		private Gtk.ComboBoxEntry comboTrackSource;
		private Gtk.ComboBoxEntry comboTrackTag;
		private Gtk.ComboBoxEntry comboTrackTemp;
		private Gtk.ComboBoxEntry comboTrackTonality;
		private Gtk.ComboBoxEntry comboTrackVocal;
		private Gtk.ComboBoxEntry comboTrackYearFrom;
		private Gtk.ComboBoxEntry comboTrackYearTo;
		private QSWidgetLib.DatePicker datepicker1;
		private Gtk.Label label1;
		private Gtk.Label label10;
		private Gtk.Label label11;
		private Gtk.Label label12;
		private Gtk.Label label13;
		private Gtk.Label label14;
		private Gtk.Label label15;
		private Gtk.Label label16;
		private Gtk.Label label17;
		private Gtk.Label label2;
		private Gtk.Label label22;
		private Gtk.Label label23;
		private Gtk.Label label3;
		private Gtk.Label label4;
		private Gtk.Label label5;
		private Gtk.Label label6;
		private Gtk.Label label7;
		private Gtk.Label label8;
		private Gtk.Label label9;
		private Gtk.Label GtkLabel13;
		private Gtk.HPaned hpaned1;
		private Gtk.VBox vbox5;
		private Gtk.Label label18;
		private Gtk.ScrolledWindow GtkScrolledWindow;
		private Gtk.TreeView treeTracksView;
		private Gtk.HBox hbox6;
		private Gtk.Label label21;
		private Gtk.Label labelSelectedTracksCount;
		private Gtk.Label label25;
		private Gtk.Label labelAllTracksCount;
		private Gtk.Label label28;
		private Gtk.Label labelSelectedTracksDuration;
		private Gtk.Label label20;
		private Gtk.Label labelAllTracksDuration;
		private Gtk.Label label29;
		private Gtk.HBox hbox2;
		private Gtk.Image image53;
		private Gtk.Entry entryTrackFilter;
		private Gtk.Button buttonClearTrackFilter;
		private Gtk.HButtonBox hbuttonbox3;
		private Gtk.Button btnAddAll;
		private Gtk.Button btnAdd;
		private Gtk.ToggleButton toggleRemovedTracksVisible;
		private Gtk.ToggleButton toggleHideAdded;
		private Gtk.VBox vbox6;
		private Gtk.Label label19;
		private Gtk.ScrolledWindow GtkScrolledWindow1;
		private Gtk.TreeView treePlaylistView;
		private Gtk.HBox hbox7;
		private Gtk.Label label24;
		private Gtk.Label labelSelectedPlaylistCount;
		private Gtk.Label label30;
		private Gtk.Label labelPlaylistCount;
		private Gtk.Label label31;
		private Gtk.Label labelSelectedPlaylistDuration;
		private Gtk.Label label32;
		private Gtk.Label labelAllPlaylistDuration;
		private Gtk.Label label33;
		private Gtk.HBox hbox4;
		private Gtk.Image image54;
		private Gtk.Entry entryPlaylistFilter;
		private Gtk.Button buttonClearPlaylistFilter;
		private Gtk.HButtonBox hbuttonbox4;
		private Gtk.Button btnHistory;
		private Gtk.Button btnDelete;
		private Gtk.Statusbar statusbar1;
		private Gtk.Label trackFilterLabel;
		private Gtk.ProgressBar trackFilterProgress;
		
		/// <summary>
		/// Raised on every combo or date edit and by the clear and refresh buttons. FilterRequested
		/// is raised only by the search button.
		/// </summary>
		public event EventHandler<EventHandlerExtensions.EventArgs<FilterCriteria>> AllFilterChanged;
        
        public event EventHandler<EventHandlerExtensions.EventArgs<Tuple<string, FilterCriteria>>> FilterChanged;
        
        public event EventHandler<EventHandlerExtensions.EventArgs<FilterCriteria>> FilterRequested;
        
        public event EventHandler<EventArgs> HistoryWindowRequested;
        
        public event EventHandler<EventArgs> PreferencesWindowRequested;
        
        public event EventHandler<EventHandlerExtensions.EventArgs<IEnumerable<TrackInfoExCore.TrackInfoCommanderDecorator>>> TracksAdded;
        
        public event EventHandler<EventHandlerExtensions.EventArgs<IEnumerable<TrackInfoExCore.TrackInfoCommanderDecorator>>> TracksRemoved;
        
        public event EventHandler<EventHandlerExtensions.EventArgs<IEnumerable<TrackInfoExCore.TrackInfoCommanderDecorator>>> FilterTracksSelectionChanged;
        
        public event EventHandler<EventHandlerExtensions.EventArgs<IEnumerable<TrackInfoExCore.TrackInfoCommanderDecorator>>> PlaylistTracksSelectionChanged;
        
        public event EventHandler<EventHandlerExtensions.EventArgs<TrackInfoExCore.TrackInfoCommanderDecorator>> TrackPlayRequested;
        
        public event EventHandler<EventArgs> ViewClosed;
        
		/// <summary>
		/// The setter queues the change on the Gtk main loop through Application.Invoke, so it can
		/// be called from a worker thread. A get right after a set may still return the old text.
		/// </summary>
		public string StatusText
        {
			get
			{
				return trackFilterProgress.Text;
			}
			set
			{
				Application.Invoke((sender, e) =>  trackFilterProgress.Text = value);
			}
		}

		/// <summary>
		/// Same pattern as StatusText, but it drives the progress bar's adjustment value. It is
		/// queued on the main loop, and the getter reads the current value directly.
		/// </summary>
		public double PercentText
		{
			get
			{
				return trackFilterProgress.Adjustment.Value;
			}
			set
			{
				Application.Invoke((sender, e) =>  trackFilterProgress.Adjustment.Value = value);
			}
		}

		public List<ColumnData> Columns
		{
			get
			{
				return _columns;
			}
			// ColumnsChanged handlers are detached while columns are rebuilt. Otherwise every
			// RemoveColumn and Append would fire them and rewrite Index values mid-rebuild. The
			// rebuild methods attach them again, once, when they end.
			set
			{
				DisableColumnMovedEventHandlers();

				_columns = value;
				CreateColumns();
			}
		}

		/// <summary>
		/// The getter walks the unfiltered store, so it returns every playlist track, including
		/// rows hidden by the playlist text filter, as a read-only snapshot.
		/// </summary>
		public IList<TrackInfoExCore.TrackInfoCommanderDecorator> PlaylistTracks
		{
			get
			{
				var result = new List<TrackInfoExCore.TrackInfoCommanderDecorator>();
				// Returning false from the Foreach callback keeps the walk going, so every row is
				// visited.
				_playlistStore.Foreach((treeModel, path, iter) =>
				                       {
					                       var o = treeModel.GetValue(iter, 0) as TrackInfoExCore.TrackInfoCommanderDecorator;
					                       if (o != null)
					                       {
						                       result.Add(o);
					                       }

					                       return false;
				                       });

				return result.AsReadOnly();
			}
			// Replaces the whole playlist. Rows appended here show up at once through
			// _playlistFilter, because the filter wraps this store.
			set
			{
				_playlistStore.Clear();
				foreach (var trackDbView in value)
				{
					_playlistStore.AppendValues(trackDbView);
				}
			}
		}

		/// <summary>
		/// Same contract as PlaylistTracks, but for the catalogue store. The getter ignores the
		/// quick filter and the hide toggles.
		/// </summary>
		public IList<TrackInfoExCore.TrackInfoCommanderDecorator> FilterTracks
		{
			get
			{
				var result = new List<TrackInfoExCore.TrackInfoCommanderDecorator>();
				_tracksStore.Foreach((treeModel, path, iter) =>
				                     {
					                     var o = treeModel.GetValue(iter, 0) as TrackInfoExCore.TrackInfoCommanderDecorator;
					                     if (o != null)
					                     {
						                     result.Add(o);
					                     }

					                     return false;
				                     });

				return result.AsReadOnly();
			}
			set
			{
				_tracksStore.Clear();
				foreach (var trackDbView in value)
				{
					_tracksStore.AppendValues(trackDbView);
				}
			}
		}
		public string TotalFilterTracksCount
		{
			get { return labelAllTracksCount.Text; }
			set { labelAllTracksCount.Text = value; }
		}

		public string SelectedFilterTracksCount
		{
			get { return labelSelectedTracksCount.Text; }
			set { labelSelectedTracksCount.Text = value; }
		}

		public string TotalFilterTracksDuration
		{
			get { return labelAllTracksDuration.Text; }
			set { labelAllTracksDuration.Text = value; }
		}

		public string SelectedFilterTracksDuration
		{
			get { return labelSelectedTracksDuration.Text; }
			set { labelSelectedTracksDuration.Text = value; }
		}

		public string TotalPlaylistTracksCount
		{
			get { return labelPlaylistCount.Text; }
			set { labelPlaylistCount.Text = value; }
		}

		public string SelectedPlaylistTracksCount
		{
			get { return labelSelectedPlaylistCount.Text; }
			set { labelSelectedPlaylistCount.Text = value; }
		}

		public string TotalPlaylistTracksDuration
		{
			get { return labelAllPlaylistDuration.Text; }
			set { labelAllPlaylistDuration.Text = value; }
		}

		public string SelectedPlaylistTracksDuration
		{
			get { return labelSelectedPlaylistDuration.Text; }
			set { labelSelectedPlaylistDuration.Text = value; }
		}

		/// <summary>
		/// Setting the data refills the suggestion list of every combo from it, through
		/// UpdateAllCombo.
		/// </summary>
		public FilterData CurrentFilterData
		{
			get { return _currentFilterData; }
			set
			{
				_currentFilterData = value;
				UpdateAllCombo(_currentFilterData);
			}
		}
		/// <summary>
		/// An optional title is appended to the window title, so a Build-set title "Commander" with
		/// title "Rock" becomes "Commander - Rock".
		/// </summary>
		public MediaBaseCommanderView(string title = null): base(WindowType.Toplevel)
		{
			try
			{
				// Every later step reads widget fields, so Build runs first.
				Build();
				if (!string.IsNullOrEmpty(title))
				{
					Title = string.Format("{0} - {1}", Title, title);
				}

				// The filters must exist before SetFilterVisibleFunc and SetUiModels, which attach
				// functions to them and bind them to the views.
				_tracksFilter = new TreeModelFilter(_tracksStore, null);
				_playlistFilter = new TreeModelFilter(_playlistStore, null);
				// Only the removed-tracks flag is seeded from its toggle, so the first filter pass
				// matches that button's initial state.
				_hideRemovedTracks = toggleRemovedTracksVisible.Active;
				trackFilterLabel.Text = "----";


				// The catalogue view allows one selected row at a time, and the playlist view
				// allows many. The selection handlers rely on this difference.
				treeTracksView.Selection.Mode = SelectionMode.Single;
				treePlaylistView.Selection.Mode = SelectionMode.Multiple;
				SetFilterVisibleFunc();
				SetUiModels();

				// Any edit in any filter combo, or in the date picker, leads to OnComboChanged,
				// which rebuilds the whole criteria from all fields.
				foreach ( var combo in this.GetAllChildWidgetsOfType<ComboBoxEntry>())
				{
					combo.Changed += OnComboChanged;
				}

				datepicker1.DateChanged += OnComboChanged;

				// args.Path is a filter path, so the track is read through _tracksFilter rather
				// than the store. A double-click or Enter on a row asks listeners to play that
				// track.
				treeTracksView.RowActivated += (o, args) =>
				                               {
					                               var item = _tracksFilter.GetValue<TrackInfoExCore.TrackInfoCommanderDecorator>(args.Path, 0);
					                               if (item != null)
					                               {
						                               TrackPlayRequested?.Invoke(o, TrackPlayRequested.CreateArgs(item));
					                               }
				                               };

				treePlaylistView.RowActivated += (o, args) =>
				                                 {
					                                 var item = _playlistFilter.GetValue<TrackInfoExCore.TrackInfoCommanderDecorator>(args.Path, 0);
					                                 if (item != null)
					                                 {
						                                 TrackPlayRequested?.Invoke(o, TrackPlayRequested.CreateArgs(item));
					                                 }
				                                 };

				// On close, the catalogue view's current column order is written back into
				// ColumnData.Index before ViewClosed is raised, so listeners see the final order.
				// Columns whose title matches no DisplayName are skipped and take no index. Titles
				// A, X, B with X unknown give A=0 and B=1.
				Destroyed += (s, e) =>
				             {
					             var index = 0;
					             foreach (var column in treeTracksView.Columns.Select(viewColumn => Columns.FirstOrDefault(x => x.DisplayName == viewColumn.Title)).Where(column => column != null))
					             {
						             column.Index = index;
						             index++;
					             }

					             ViewClosed?.Invoke(s, e);
				             };
			}
			catch (Exception ex)
			{
				// A failure while building is logged as fatal, the half-built window is destroyed
				// and the exception is passed on to the caller.
				_logger.Fatal(ex);
				Destroy();
				throw;
			}
		}

		/// <summary>
		/// Installs the row predicates for both filter models. Gtk calls them for each row on every
		/// Refilter and when rows are added.
		/// </summary>
		private void SetFilterVisibleFunc()
		{
			_tracksFilter.VisibleFunc = (model, iter) =>
			                            {
				                            try
				                            {
					                            TrackInfoExCore.TrackInfoCommanderDecorator track;
					                            // A null model or the zero iter hides the row
					                            // instead of reading from it.
					                            if (model != null && !iter.Equals(TreeIter.Zero))
					                            {
						                            track = model.GetValue(iter, 0) as TrackInfoExCore.TrackInfoCommanderDecorator;
					                            }
					                            else
					                            {
						                            return false;
					                            }
					                            
					                            if (track == null)
					                            {
						                            return false;
					                            }

					                            // The checks run in order: deleted tracks when
					                            // hidden, then tracks already in the playlist when
					                            // hidden, then the quick-text match.
					                            if (_hideRemovedTracks && track.WasDeleted)
					                            {
						                            return false;
					                            }
					                            
					                            // This reads PlaylistTracks, which walks the whole
					                            // playlist store once for each catalogue row tested.
					                            // Ids are compared, so another decorator with the
					                            // same Id also counts as added.
					                            if (_hideAlreadyAddedTracks && PlaylistTracks.Any(x => x.Id == track.Id))
					                            {
						                            return false;
					                            }
					                            // A row is shown when its title or artist starts
					                            // with the entry text, ignoring case. An empty entry
					                            // matches any non-empty title or artist, so only
					                            // tracks with neither are hidden. For example, "be"
					                            // matches the title "Beat It" but not "Maybe".
					                            if(!string.IsNullOrEmpty(track.Title) && track.Title.StartsWith(entryTrackFilter.Text, StringComparison.InvariantCultureIgnoreCase))
					                            {
						                            return true;
					                            }

					                            if (!string.IsNullOrEmpty(track.Artist) && track.Artist.StartsWith(entryTrackFilter.Text, StringComparison.InvariantCultureIgnoreCase))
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
			// The playlist predicate does not apply the hide flags. It only matches title or
			// artist prefix against the playlist entry text.
			_playlistFilter.VisibleFunc = (model, iter) =>
			                      {
										try
										{
											TrackInfoExCore.TrackInfoCommanderDecorator track;
											if (model != null && !iter.Equals(TreeIter.Zero))
											{
												track = model.GetValue(iter, 0) as TrackInfoExCore.TrackInfoCommanderDecorator;
											}
											else
											{
												return false;
											}
											if (track == null)
											{
												return false;
											}

											// Title and Artist are not null-checked here. A null
											// Title raises NullReferenceException, which the catch
											// below logs before hiding the row.
											return track.Title.StartsWith(entryPlaylistFilter.Text, StringComparison.InvariantCultureIgnoreCase) || track.Artist.StartsWith(entryPlaylistFilter.Text, StringComparison.InvariantCultureIgnoreCase);
										}
										catch (NullReferenceException ex)
										{
											_logger.Error(ex);
											return false;
										}
			                      };
		}
		
		/// <summary>
		/// Turns combo text into an optional number. "120" gives 120, " 120 " also gives 120
		/// because int.TryParse accepts surrounding whitespace, and "", "12.5" or "abc" give null,
		/// meaning no bound.
		/// </summary>
		private static int? ParseNullableInt(string intText)
		{
			int result;
			if (!int.TryParse(intText, out result))
			{
				return null;
			}

			return result;
		}

		/// <summary>
		/// Pairs with DisableColumnMovedEventHandlers. The rebuild methods always detach before
		/// attaching, so each view keeps exactly one subscription after a rebuild.
		/// </summary>
		private void EnableColumnMovedEventHandlers()
		{
			treeTracksView.ColumnsChanged += TreeTracksViewOnColumnsChanged;
			treePlaylistView.ColumnsChanged += TreePlaylistViewOnColumnsChanged;
		}

		/// <summary>
		/// Runs after a column drag in the playlist view. It copies the playlist column order into
		/// ColumnData.Index, then rebuilds the catalogue view's columns so both views follow the
		/// new order.
		/// </summary>
		private void TreePlaylistViewOnColumnsChanged(object sender, EventArgs eventArgs)
		{
			var index = 0;
			// The position counter advances even for columns with no matching DisplayName, so
			// indexes keep view positions. Titles A, X, B give A=0 and B=2, unlike the compact
			// numbering in the Destroyed handler.
			foreach (var column in treePlaylistView.Columns.Select(treeViewColumn => Columns.FirstOrDefault(x => x.DisplayName == treeViewColumn.Title)))
			{
				if (column != null)
				{
					column.Index = index;
				}
				index++;
			}

			// CreateTrackViewColumns detaches both ColumnsChanged handlers while it removes and
			// appends columns. Without that, the rebuild would call back into this method.
			CreateTrackViewColumns();
		}

		/// <summary>
		/// The mirror of TreePlaylistViewOnColumnsChanged. A column drag in the catalogue view
		/// rewrites the indexes and rebuilds the playlist view's columns.
		/// </summary>
		private void TreeTracksViewOnColumnsChanged(object sender, EventArgs eventArgs)
		{
			var index = 0;
			foreach (var column in treeTracksView.Columns.Select(treeViewColumn => Columns.FirstOrDefault(x => x.DisplayName == treeViewColumn.Title)))
			{
				if (column != null)
				{
					column.Index = index;
				}
				index++;
			}

			CreatePlaylistViewColumns();
		}

		private void DisableColumnMovedEventHandlers()
		{
			treeTracksView.ColumnsChanged -= TreeTracksViewOnColumnsChanged;
			treePlaylistView.ColumnsChanged -= TreePlaylistViewOnColumnsChanged;
		}

		/// <summary>
		/// Called once from SetUiModels. Each handler below removes and re-adds itself, so it keeps
		/// only one subscription.
		/// </summary>
		private void HandleTreeSelectionChanged()
		{
			treeTracksView.Selection.Changed += FilterSelectionChanged;
			treePlaylistView.Selection.Changed += PlaylistSelectionChanged;
		}

		/// <summary>
		/// Turns row clicks into tick toggles on the decorators' Checked flags. It then reports the
		/// set of ticked tracks, not the Gtk row selection.
		/// </summary>
		private void FilterSelectionChanged(object sender, EventArgs e)
		{
			// Detaching first stops the SelectPath and UnselectPath calls below from re-entering
			// this handler. It is re-attached at the end.
			treeTracksView.Selection.Changed -= FilterSelectionChanged;
			TreeModel list;
			// The paths are in _tracksFilter coordinates, and list is that filter, so the values
			// are read through it. Because this view is in Single mode, at most one path comes
			// back.
			var selectedRows = treeTracksView.Selection.GetSelectedRows(out list);
			var selectedRowsCount = selectedRows.Length;
			// A plain single click with nothing ticked falls through untouched, so ordinary single
			// selection does not tick a track. Once any track is ticked and a row is selected, or
			// more than one row is selected, clicks act as tick toggles.
			if (FilterTracks.Any(x => x.Checked) && selectedRowsCount > 0 || selectedRowsCount > 1)
			{
				TrackInfoExCore.TrackInfoCommanderDecorator be;
				// Every selected row except the last is ticked and kept selected. With the
				// catalogue's single selection this loop has nothing to do, and the one selected
				// row is handled below as the last.
				for (var i = 0; i < selectedRows.Length-1; i++)
				{
					be = list.GetValue<TrackInfoExCore.TrackInfoCommanderDecorator>(selectedRows[i], 0);
					be.Checked = true;
					treeTracksView.Selection.SelectPath(selectedRows[i]);
				}
				// If a tick-cell click has just flipped this row's flag, the flag is only consumed
				// here. For example, clicking an empty tick box sets Checked to true and sets the
				// flag. This pass then clears the flag instead of setting Checked back to false.
				if (_filterUpdatedManually)
				{
					_filterUpdatedManually = false;
				}
				else
				{
					// The last selected path is taken as the clicked row. Its flag is flipped, and
					// the row is selected or unselected to match, so a second click on a ticked
					// row unticks it and drops its highlight.
					var row = selectedRows[selectedRows.Length - 1];
					be = list.GetValue<TrackInfoExCore.TrackInfoCommanderDecorator>(row, 0);
					if (be != null)
					{
						be.Checked = !be.Checked;
						if (!be.Checked)
						{
							treeTracksView.Selection.UnselectPath(row);
						}
						else
						{
							treeTracksView.Selection.SelectPath(row);
						}
					}

				}
			}
			// Listeners always receive all ticked catalogue tracks, including rows the quick
			// filter hides, because SelectedFilterTracks walks the store.
			FilterTracksSelectionChanged?.Invoke(sender, FilterTracksSelectionChanged.CreateArgs(SelectedFilterTracks));
			treeTracksView.Selection.Changed += FilterSelectionChanged;
		}
		
		/// <summary>
		/// The playlist version of FilterSelectionChanged. The view allows multiple selection, so
		/// the loop below does real work.
		/// </summary>
		private void PlaylistSelectionChanged(object sender, EventArgs e)
		{
			treePlaylistView.Selection.Changed -= PlaylistSelectionChanged;
			TreeModel list;
			var selectedRows = treePlaylistView.Selection.GetSelectedRows(out list);
			var selectedRowsCount = selectedRows.Length;
			// For example, when three playlist rows are selected with Shift, the first two are
			// ticked and selected, and the third, last in the returned order, has its tick
			// toggled.
			if (PlaylistTracks.Any(x => x.Checked) && selectedRowsCount > 0 || selectedRowsCount > 1)
			{
				TrackInfoExCore.TrackInfoCommanderDecorator be;
				for (var i = 0; i < selectedRows.Length - 1; i++)
				{
					be = list.GetValue<TrackInfoExCore.TrackInfoCommanderDecorator>(selectedRows[i], 0);
					be.Checked = true;
					treePlaylistView.Selection.SelectPath(selectedRows[i]);
				}

				// Consumes the flag set by the playlist tick-cell handler, for the same reason as
				// _filterUpdatedManually.
				if (_playlistUpdatedManually)
				{
					_playlistUpdatedManually = false;
				}
				else
				{
					var row = selectedRows[selectedRows.Length - 1];
					be = list.GetValue<TrackInfoExCore.TrackInfoCommanderDecorator>(row, 0);
					if (be != null)
					{
						be.Checked = !be.Checked;
						if (!be.Checked)
						{
							treePlaylistView.Selection.UnselectPath(row);
						}
						else
						{
							treePlaylistView.Selection.SelectPath(row);
						}
					}

				}
			}
			PlaylistTracksSelectionChanged?.Invoke(sender, PlaylistTracksSelectionChanged.CreateArgs(SelectedPlaylistTracks));
			treePlaylistView.Selection.Changed += PlaylistSelectionChanged;
		}

		/// <summary>
		/// Binds each view to its filter model and each filter combo to its own single-column
		/// string store. UpdateComboModel and ClearAllComboModel depend on that store type.
		/// </summary>
		private void SetUiModels()
		{
			// Reorderable lets users drag rows within a view.
			treeTracksView.Reorderable = true;
			treePlaylistView.Reorderable = true;
			
			treeTracksView.Model = _tracksFilter;
			treePlaylistView.Model = _playlistFilter;
			comboTrackArtist.Model = _artistsStore;
			comboTrackGenre.Model = _genresStore;
			comboTrackMood.Model = _moodsStore;
			comboTrackTemp.Model = _temposStore;
			comboTrackAlbum.Model = _albumStore;
			comboTrackComposer.Model = _compositorStore;
			comboTrackName.Model = _titleStore;
			comboTrackRemixer.Model = _remixerStore;
			comboTrackYearFrom.Model = _yearFromStore;
			comboTrackYearTo.Model = _yearToStore;
			comboTrackBpmFrom.Model = _bpmFromStore;
			comboTrackBpmTo.Model = _bpmToStore;
			comboTrackLicense.Model = _licenseStore;
			comboTrackTag.Model = _tagStore;
			comboTrackVocal.Model = _vocalStore;
			comboTrackSource.Model = _sourceStore;
			comboTrackTonality.Model = _tonalityStore;
			comboTrackLanguage.Model = _languageStore;


			// Selection handlers are attached only after the models are set.
			HandleTreeSelectionChanged();
		}


		/// <summary>
		/// Refills every combo's suggestions except the one whose widget Name equals
		/// exceptComboName. That combo's list and text are left as they are.
		/// </summary>
		public void UpdateAllCombo(string exceptComboName, FilterData filter)
		{
			foreach ( var combo in this.GetAllChildWidgetsOfType<ComboBoxEntry>().Where(x=>x.Name != exceptComboName))
			{
				UpdateComboModel(combo, filter);
			}
		}
		
		public void UpdateAllCombo(FilterData filter)
		{
			foreach ( var combo in this.GetAllChildWidgetsOfType<ComboBoxEntry>())
			{
				UpdateComboModel(combo, filter);
			}
		}

		/// <summary>
		/// Picks the FilterData list to show by the combo's widget Name, so renaming a combo widget
		/// breaks its mapping. An unknown name falls to the default and leaves the list empty.
		/// </summary>
		public void UpdateComboModel(ComboBox entry, FilterData filter)
		{
			// The cast assumes the combo's model is a ListStore, as SetUiModels sets. The list is
			// cleared before the lookup, so it is emptied even when no data matches.
			var treeModel = (ListStore)entry.Model;
			treeModel.Clear();
			IEnumerable<string> data;
			switch (entry.Name)
			{
				case "comboTrackArtist":
					data = filter.Artists;
					break;
				case "comboTrackGenre":
					data = filter.Genres;
					break;
				case "comboTrackMood":
					data = filter.Moods;
					break;
				case "comboTrackTemp":
					data = filter.Tempos;
					break;
				case "comboTrackAlbum":
					data = filter.Albums;
					break;
				case "comboTrackComposer":
					data = filter.Compositors;
					break;
				case "comboTrackName":
					data = filter.Titles;
					break;
				case "comboTrackRemixer":
					data = filter.Remixers;
					break;
				case "comboTrackBpmFrom":
					// Numeric bounds are turned into text with ToString, so 120 is listed as "120"
					// and ParseNullableInt reads it back.
					data = filter.BeginBeatsPerMinutes.Select(i=>i.ToString());
					break;
				case "comboTrackBpmTo":
					data = filter.EndBeatsPerMinutes.Select(i=>i.ToString());
					break;
				case "comboTrackYearFrom":
					data = filter.BeginYears.Select(i=>i.ToString());
					break;
				case "comboTrackYearTo":
					data = filter.EndYears.Select(i=>i.ToString());
					break;
				case "comboTrackLicense":
					data = filter.Licenses;
					break;
				case "comboTrackTag":
					data = filter.Tags;
					break;
				case "comboTrackVocal":
					data = filter.TypesOfVocal;
					break;
				case "comboTrackSource":
					data = filter.FileSources;
					break;
				case "comboTrackTonality":
					data = filter.Tonalities;
					break;
				case "comboTrackLanguage":
					data = filter.Languages;
					break;
				default:
					data = new List<string>();
					break;
			}

			foreach ( var langValue in data)
			{
				treeModel.AppendValues(langValue);
			}
		}

		
		/// <summary>
		/// Empties the combo suggestion lists, the catalogue store and every filter field. The
		/// playlist store is left as is.
		/// </summary>
		public void ClearAllModel()
		{
			ClearAllComboModel();
			_tracksStore.Clear();

			foreach (var combo in this.GetAllChildWidgetsOfType<ComboBoxEntry>())
			{
				combo.Entry.Text = string.Empty;
			}
			// new DateTime() is DateTime.MinValue, the value used to mean no date elsewhere in
			// this view.
			datepicker1.Date = new DateTime();
			
		}

		/// <summary>
		/// OfType skips any combo whose model is not a ListStore instead of failing on the cast.
		/// </summary>
		public void ClearAllComboModel()
		{
			foreach (var comboModel in this.GetAllChildWidgetsOfType<ComboBoxEntry>().Select(combo => combo.Model).OfType<ListStore>())
			{
				comboModel.Clear();
			}
		}

		/// <summary>
		/// Total order for sorting mixed property values. Non-comparable values sort first: null
		/// against 5 gives -1, and two nulls give 0. Values of the same type use CompareTo, so 3
		/// against 7 gives -1. Values of different types are ordered by the hash codes of their
		/// types, then by type name when those hashes are equal.
		/// </summary>
		private static int CompareObjects(object valueX, object valueY)
		{
			var comparableX = valueX as IComparable;
			var comparableY = valueY as IComparable;
			if (comparableX == null)
			{
				return comparableY != null ? -1 : 0;
			}

			if (comparableY == null)
			{
				return 1;
			}

			var typeX = valueX.GetType();
			var typeY = valueY.GetType();
			if (typeX == typeY)
			{
				return comparableX.CompareTo(comparableY);
			}

			var xtype = typeX.GetHashCode().CompareTo(typeY.GetHashCode());
			return xtype == 0 ? string.CompareOrdinal(typeX.Name,typeY.Name) : xtype;
		}

		/// <summary>
		/// Tracks count as selected by their Checked flag, not by row selection. The whole store is
		/// walked, so ticked rows hidden by the playlist text filter are still included.
		/// </summary>
		private IEnumerable<TrackInfoExCore.TrackInfoCommanderDecorator> SelectedPlaylistTracks
		{
			get
			{
				var selectedTracks = new List<TrackInfoExCore.TrackInfoCommanderDecorator>();
				_playlistStore.Foreach((treeModel, path, iter) =>
				                       {
					                       var track = treeModel.GetValue(iter, 0) as TrackInfoExCore.TrackInfoCommanderDecorator;
					                       if (track != null && track.Checked)
					                       {
						                       selectedTracks.Add(track);
					                       }

					                       return false;
				                       });

				return selectedTracks.AsReadOnly();
			}
		}

		/// <summary>
		/// Used by the add-all button. It ignores the quick text and the hide-added toggle and only
		/// drops deleted tracks when they are being hidden.
		/// </summary>
		private IEnumerable<TrackInfoExCore.TrackInfoCommanderDecorator> AllFilterTracks
		{
			get
			{
				var allTracks = new List<TrackInfoExCore.TrackInfoCommanderDecorator>();
				_tracksStore.Foreach((model, path, iter) =>
				                     {
					                     var track = model.GetValue(iter, 0) as TrackInfoExCore.TrackInfoCommanderDecorator;
					                     // A track is kept unless it is deleted while deleted
					                     // tracks are hidden.
					                     if (track != null && (!track.WasDeleted || !_hideRemovedTracks))
					                     {
						                     allTracks.Add(track);
					                     }

					                     return false;
				                     });
				return allTracks;
			}
		}

		/// <summary>
		/// The ticked catalogue tracks, read from the full store in store order.
		/// </summary>
		private IEnumerable<TrackInfoExCore.TrackInfoCommanderDecorator> SelectedFilterTracks
		{
			get
			{
				var selectedTracks = new List<TrackInfoExCore.TrackInfoCommanderDecorator>();
				_tracksStore.Foreach((treeModel, path, iter) =>
				                     {
					                     var track = treeModel.GetValue(iter, 0) as TrackInfoExCore.TrackInfoCommanderDecorator;
					                     if (track != null && track.Checked)
					                     {
						                     selectedTracks.Add(track);
					                     }

					                     return false;
				                     });

				return selectedTracks.AsReadOnly();
			}
		}

		/// <summary>
		/// Rebuilds both views from Columns, catalogue first.
		/// </summary>
		private void CreateColumns()
		{
			CreateTrackViewColumns();
			CreatePlaylistViewColumns();
		}

		/// <summary>
		/// Removes every column of the catalogue view and adds one per ColumnData, keeping
		/// ColumnsChanged detached until it is done.
		/// </summary>
		private void CreateTrackViewColumns()
		{
			DisableColumnMovedEventHandlers();
			foreach (var column in treeTracksView.Columns)
			{
				treeTracksView.RemoveColumn(column);
			}

			foreach (var column in Columns)
			{
				var localColumn = column;
				// The property type decides the column kind. A bool property gets a tick toggle
				// and any other type gets text. GetProperty returns null for an unknown Name, and
				// reading PropertyType from that throws.
				if (typeof(TrackInfoExCore.TrackInfoCommanderDecorator).GetProperty(localColumn.Name).PropertyType != typeof(bool))
				{
					treeTracksView.AppendTextColumn(_tracksStore, localColumn,
					                                (cellLayout, cell, treeModel, iter) =>
					                                {
						                                var treeData = cell as CellRendererText;
														if (treeData == null)
														{
															return;
														}
						                                var track = treeModel.GetValue<TrackInfoExCore.TrackInfoCommanderDecorator>(iter, 0);
						                                if (track == null)
						                                {
															return;
														}
						                                // The value is read by reflection on every cell
						                                // draw. When it is null the renderer's text is not
						                                // set for this row.
						                                var rawValue = track.GetType().GetProperty(localColumn.Name).GetValue(track, null);
					                                    if (rawValue == null)
					                                    {
						                                    return;
					                                    }
						                                // A string is not an IEnumerable<string>, so plain
						                                // strings fall through to ToString. A list such as
						                                // ["pop", "rock"] is shown as "pop,rock".
						                                var value = rawValue as IEnumerable<string>;
														if (value != null)
						                                {
							                                treeData.Text = string.Join(",", value);
						                                }
						                                else if (rawValue is DateTime)
						                                {
							                                var dateTimeValue = (DateTime) rawValue;
							                                // DateTime.MinValue is shown as an empty cell, and
							                                // any other date as a short date.
							                                treeData.Text = dateTimeValue != DateTime.MinValue ? dateTimeValue.ToShortDateString() : string.Empty;
						                                }
						                                else
						                                {
							                                treeData.Text = rawValue.ToString();
						                                }
														// In the catalogue, tracks marked deleted are shown
														// in red.
														treeData.Foreground = track.WasDeleted ? "red" : "black";
					                                });
				}
				else
				{
					// A bool column draws a toggle from the property value, and its toggled
					// handler flips the track's Checked flag.
					treeTracksView.AppendBoolColumn(_tracksStore, localColumn,
						(cellLayout, cell, treeModel, iter) =>
						{
							var treeData = cell as CellRendererToggle;
							if (treeData != null)
							{
								var track = treeModel.GetValue<TrackInfoExCore.TrackInfoCommanderDecorator>(iter, 0);
								if (track == null)
								{
									return;
								}
								var value = track.GetType().GetProperty(localColumn.Name).GetValue(track, null);
								if (value == null)
								{
									return;
								}

								treeData.Active = (bool)value;
							}
						}, (o, args) =>
						{
							// The handler flips Checked whichever bool column was clicked, then
							// sets the manual flag that the selection handler consumes.
							if (_tracksStore != null && args.Path != null)
							{
								var treePath = new TreePath(args.Path);
								// args.Path comes from the filtered view, so it is mapped to the
								// store's path. If store rows 1 and 2 are hidden, visible row "1"
								// maps to store row 3.
								var convertedPath = _tracksFilter.ConvertPathToChildPath(treePath);
								var item = _tracksStore.GetValue<TrackInfoExCore.TrackInfoCommanderDecorator>(convertedPath, 0);
								if (item != null)
								{
									item.Checked = !item.Checked;
									_filterUpdatedManually = true;
									FilterTracksSelectionChanged?.Invoke(o, FilterTracksSelectionChanged.CreateArgs(SelectedFilterTracks));
								}
							}
						});
				}


				// Registers a sort function on the unfiltered store under the column's Index.
				// Pairs where either row has no track compare equal, and other pairs are ordered
				// by CompareObjects on the column's property.
				_tracksStore.SetSortFunc(localColumn.Index, (model, tia, tib)
					=>
					{
						var xValue = model.GetValue<TrackInfoExCore.TrackInfoCommanderDecorator>(tia, 0);
						var yValue = model.GetValue<TrackInfoExCore.TrackInfoCommanderDecorator>(tib, 0);
						if (xValue == null || yValue == null)
						{
							return 0;
						}

						var valueX = xValue.GetType().GetProperty(localColumn.Name).GetValue(xValue, null);
						var valueY = yValue.GetType().GetProperty(localColumn.Name).GetValue(yValue, null);

						return CompareObjects(valueX, valueY);
					});
			}

			EnableColumnMovedEventHandlers();
		}

		/// <summary>
		/// Same rebuild as CreateTrackViewColumns, but for the playlist view and store, with two
		/// differences in how text cells are drawn.
		/// </summary>
		private void CreatePlaylistViewColumns()
		{
			DisableColumnMovedEventHandlers();

			foreach (var column in treePlaylistView.Columns)
			{
				treePlaylistView.RemoveColumn(column);
			}

			foreach (var column in Columns)
			{
				var localColumn = column;
				if (typeof(TrackInfoExCore.TrackInfoCommanderDecorator).GetProperty(localColumn.Name).PropertyType != typeof(bool))
				{
					treePlaylistView.AppendTextColumn(_playlistStore, localColumn,
					                                (cellLayout, cell, treeModel, iter) =>
					                                {
						                                var treeData = cell as CellRendererText;
														if (treeData == null)
														{
															return;
														}
						                                var track = treeModel.GetValue<TrackInfoExCore.TrackInfoCommanderDecorator>(iter, 0);
						                                if (track == null)
						                                {
															return;
														}
						                                var rawValue = track.GetType().GetProperty(localColumn.Name).GetValue(track, null);
					                                    if (rawValue == null)
					                                    {
						                                    // Unlike the catalogue view, a null property value
						                                    // in the playlist is shown as the literal text
						                                    // "Error".
						                                    treeData.Text = "Error";
						                                    return;
					                                    }
						                                var value = rawValue as IEnumerable<string>;
						                                if (value != null)
						                                {
							                                treeData.Text = string.Join(",", value);
						                                }
						                                else if (rawValue is DateTime)
						                                {
							                                var dateTimeValue = (DateTime)rawValue;
							                                treeData.Text = dateTimeValue != DateTime.MinValue ? dateTimeValue.ToShortDateString() : string.Empty;
						                                }
						                                else
						                                {
							                                treeData.Text = rawValue.ToString();
						                                }
														// In the playlist, red marks broken tracks rather
														// than deleted ones.
														treeData.Foreground = track.Broken ? "red" : "black";

					                                });
				}
				else
				{
					treePlaylistView.AppendBoolColumn(_playlistStore, localColumn,
						(cellLayout, cell, treeModel, iter) =>
						{
							var treeData = cell as CellRendererToggle;
							if (treeData != null)
							{
								var track = treeModel.GetValue<TrackInfoExCore.TrackInfoCommanderDecorator>(iter, 0);
								if (track == null)
								{
									return;
								}
								var value = track.GetType().GetProperty(localColumn.Name).GetValue(track, null);
								if (value == null)
								{
									return;
								}

								treeData.Active = (bool)value;
							}
						}, (o, args) =>
						{
							if (_playlistStore != null && args.Path != null)
							{
								var treePath = new TreePath(args.Path);
								// The filter path is turned into a store path here, as in the
								// catalogue handler, before the track is read.
								var item = _playlistStore.GetValue<TrackInfoExCore.TrackInfoCommanderDecorator>(_playlistFilter.ConvertPathToChildPath(treePath), 0);
								if (item != null)
								{
									item.Checked = !item.Checked;
									_playlistUpdatedManually = true;
									PlaylistTracksSelectionChanged?.Invoke(o, PlaylistTracksSelectionChanged.CreateArgs(SelectedPlaylistTracks));
								}
							}
						});
				}


				// Sorts the playlist store by the same rules as the catalogue store.
				_playlistStore.SetSortFunc(localColumn.Index, (model, tia, tib)
					=>
					{
						var xValue = model.GetValue<TrackInfoExCore.TrackInfoCommanderDecorator>(tia, 0);
						var yValue = model.GetValue<TrackInfoExCore.TrackInfoCommanderDecorator>(tib, 0);
						if (xValue == null || yValue == null)
						{
							return 0;
						}

						var valueX = xValue.GetType().GetProperty(localColumn.Name).GetValue(xValue, null);
						var valueY = yValue.GetType().GetProperty(localColumn.Name).GetValue(yValue, null);

						return CompareObjects(valueX, valueY);
					});
			}

			EnableColumnMovedEventHandlers();
		}

		
		/// <summary>
		/// Rebuilds the criteria from every field at once, so the order of edits does not matter.
		/// Text fields are trimmed, numeric bounds go through ParseNullableInt, and the date comes
		/// from the picker.
		/// </summary>
		private void OnComboChanged(object sender, EventArgs e)
		{
			_currentFilterCriteria = new FilterCriteria
			 {
				 Artist = comboTrackArtist.Entry.Text.Trim(),
				 Genre = comboTrackGenre.Entry.Text.Trim(),
				 Mood = comboTrackMood.Entry.Text.Trim(),
				 Tempo = comboTrackTemp.Entry.Text.Trim(),
				 Album = comboTrackAlbum.Entry.Text.Trim(),
				 Compositor = comboTrackComposer.Entry.Text.Trim(),
				 Title = comboTrackName.Entry.Text.Trim(),
				 Remixer = comboTrackRemixer.Entry.Text.Trim(),
				 BeginBeatsPerMinute = ParseNullableInt(comboTrackBpmFrom.Entry.Text),
				 EndBeatsPerMinute = ParseNullableInt(comboTrackBpmTo.Entry.Text),
				 BeginYear = ParseNullableInt(comboTrackYearFrom.Entry.Text),
				 EndYear = ParseNullableInt(comboTrackYearTo.Entry.Text),
				 License = comboTrackLicense.Entry.Text.Trim(),
				 Tag = comboTrackTag.Entry.Text.Trim(),
				 TypeOfVocal = comboTrackVocal.Entry.Text.Trim(),
				 FileSource = comboTrackSource.Entry.Text.Trim(),
				 Tonality = comboTrackTonality.Entry.Text.Trim(),
				 Language = comboTrackLanguage.Entry.Text.Trim(),
				 BeginAddDate = datepicker1.Date
			 };

			// This only reports the change. Results are requested separately with the search
			// button.
			AllFilterChanged?.Invoke(sender, AllFilterChanged.CreateArgs(_currentFilterCriteria));
		}

		/// <summary>
		/// Refilter runs the VisibleFunc again for every catalogue row with the new entry text.
		/// </summary>
		private void OnEntryTrackFilterChanged(object sender, EventArgs e)
		{
			_tracksFilter.Refilter();
		}

		private void OnEntryPlaylistFilterChanged(object sender, EventArgs e)
		{
			_playlistFilter.Refilter();
		}

		/// <summary>
		/// Only resets the entry text. Refiltering is left to the entry's change handler.
		/// </summary>
		private void OnButtonClearPlaylistFilterClicked(object sender, EventArgs e)
		{
			entryPlaylistFilter.Text = string.Empty;
		}

		private void OnButtonClearTrackFilterClicked(object sender, EventArgs e)
		{
			entryTrackFilter.Text = string.Empty;
		}

		/// <summary>
		/// Both buttons are disabled while AllFilterChanged listeners run on this thread and
		/// enabled again afterwards. The event is raised only when there are subscribers.
		/// </summary>
		private void OnButtonRefreshClicked(object sender, EventArgs e)
		{
			buttonClear.Sensitive = false;
			buttonRefresh.Sensitive = false;
			if(AllFilterChanged != null )
			{
				_currentFilterCriteria.Update(_currentFilterCriteria);
				AllFilterChanged(sender, AllFilterChanged.CreateArgs(_currentFilterCriteria));
			}
			buttonClear.Sensitive = true;
			buttonRefresh.Sensitive = true;
		}

		/// <summary>
		/// Resets every filter field and the date, empties the current criteria in place, then
		/// reports the empty criteria.
		/// </summary>
		private void OnButtonClearClicked(object sender, EventArgs e)
		{
			buttonClear.Sensitive = false;
			buttonRefresh.Sensitive = false;
			foreach (var combo in this.GetAllChildWidgetsOfType<ComboBoxEntry>())
			{
				combo.Entry.Text = string.Empty;
			}
			datepicker1.Date = new DateTime();
			_currentFilterCriteria.SetEmpty();
			AllFilterChanged?.Invoke(sender, AllFilterChanged.CreateArgs(_currentFilterCriteria));
			buttonClear.Sensitive = true;
			buttonRefresh.Sensitive = true;
		}

		/// <summary>
		/// Sends the criteria last built by OnComboChanged or emptied by the clear button.
		/// </summary>
		private void OnButtonSearchClicked(object sender, EventArgs e)
		{
			FilterRequested?.Invoke(sender, FilterRequested.CreateArgs(_currentFilterCriteria));
		}

		/// <summary>
		/// Passes the ticked playlist tracks to listeners. The catalogue is refiltered afterwards
		/// because the hide-added rule depends on what the playlist holds.
		/// </summary>
		private void OnBtnDeleteClicked(object sender, EventArgs e)
		{
			var tracksForRemoving = SelectedPlaylistTracks;
			TracksRemoved?.Invoke(sender, TracksRemoved.CreateArgs(tracksForRemoving));
			_tracksFilter.Refilter();
		}

		/// <summary>
		/// Hides or shows deleted catalogue tracks according to the toggle's state. The catalogue
		/// is refiltered either way.
		/// </summary>
		private void OnToggleRemovedTracksVisibleToggled(object sender, EventArgs e)
		{
			var button = sender as ToggleButton;
			if (button != null)
			{
				_hideRemovedTracks = button.Active;
			}

			_tracksFilter.Refilter();
		}

		private void OnBtnHistoryClicked(object sender, System.EventArgs e)
		{
			HistoryWindowRequested?.Invoke(sender, e);
		}

		/// <summary>
		/// Sends every catalogue track except deleted ones when those are hidden, regardless of the
		/// quick filter.
		/// </summary>
		private void OnBtnAddAllClicked(object sender, System.EventArgs e)
		{
			TracksAdded?.Invoke(sender, TracksAdded.CreateArgs(AllFilterTracks));
		}

		/// <summary>
		/// Sends only the ticked catalogue tracks, including ticked rows the quick filter currently
		/// hides.
		/// </summary>
		private void OnBtnAddClicked(object sender, System.EventArgs e)
		{
			TracksAdded?.Invoke(sender, TracksAdded.CreateArgs(SelectedFilterTracks));
		}

		private void OnPreferencesActionActivated(object sender, System.EventArgs e)
		{
			PreferencesWindowRequested?.Invoke(sender, e);
		}

		/// <summary>
		/// Turning this on hides catalogue tracks whose Id already appears in the playlist.
		/// </summary>
		private void OnToggleHideAddedToggled(object sender, System.EventArgs e)
		{
			var button = sender as ToggleButton;
			if (button != null)
			{
				_hideAlreadyAddedTracks = button.Active;
			}

			_tracksFilter.Refilter();
		}
	}
}
