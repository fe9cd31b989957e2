/*
 * A Gtk dialog that lets the user narrow a media library with a set of editable combo boxes, loads
 * the matching tracks in the background and hands chosen tracks to subscribers of TrackAdd.
 * OnComboChanged copies the widget texts into _currentFilter and refills the other combos' lists
 * from AppCMS.Mediabase.GetFilterData. Apply then counts matches on a worker task, and
 * LoadTracksAsync fetches them and posts each one to the GUI thread with Application.Invoke. Rows
 * of _tracksStore hold only a track Id string, and every cell renderer, sort function, the quick
 * text filter and the selection lookup resolve that Id back through _allTracks, so the two must be
 * filled together. The volatile _isUpdating flag is shared by all paths: it mutes combo events
 * while lists are refilled, makes Search, Refresh and Clear ignore clicks during a load, and makes
 * Cancel cancel the token instead of closing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Gtk;
using MediaBase.Core.Entities;
using MediaBase.Core.Extensions;
using NLog;
using NLog.Fluent;

namespace TorroRen.CMS
{
	public partial class TrackChooser : Dialog
	{
		/// <summary>
		/// Filled by Add or Add All just before TrackAdd is raised; handlers read their tracks from
		/// here.
		/// </summary>
		public List<TrackInfo> SelectedTracks;
		public delegate void TrackAddHandler(object sender, EventArgs e);
		/// <summary>
		/// Raised by both add buttons with this dialog as sender and EventArgs.Empty as arguments.
		/// </summary>
		public event TrackAddHandler TrackAdd;
		/// <summary>
		/// Backing objects for the rows of _tracksStore, which stores only each track's Id. Tracks
		/// are appended on the GUI thread in step with the store and cleared together with it.
		/// </summary>
		private readonly List<TrackInfo> _allTracks;

		private Gtk.UIManager UIManager;
		private Gtk.Action mediaPlayAction;
		private Gtk.Action mediaPauseAction;
		private Gtk.Action mediaStopAction;
		private HBox hbox1;
		private Gtk.Image image53;
		private Entry entryTrackFilter;
		private Button buttonClearTrackFilter;
		private Toolbar toolbar1;
		private Frame frame1;
		private Alignment GtkAlignment2;
		private Table table1;
		private Button buttonClear;
		private Button buttonRefresh;
		private Button buttonSearch;
		private ComboBoxEntry comboTrackAlbum;
		private ComboBoxEntry comboTrackArtist;
		private ComboBoxEntry comboTrackBpmFrom;
		private ComboBoxEntry comboTrackBpmTo;
		private ComboBoxEntry comboTrackComposer;
		private ComboBoxEntry comboTrackGenre;
		private ComboBoxEntry comboTrackLicense;
		private ComboBoxEntry comboTrackMood;
		private ComboBoxEntry comboTrackName;
		private ComboBoxEntry comboTrackRemixer;
		private ComboBoxEntry comboTrackSource;
		private ComboBoxEntry comboTrackTag;
		private ComboBoxEntry comboTrackTemp;
		private ComboBoxEntry comboTrackVocal;
		private ComboBoxEntry comboTrackYearFrom;
		private ComboBoxEntry comboTrackYearTo;
		private QSWidgetLib.DatePicker datepicker1;
		private Label label1;
		private Label label10;
		private Label label11;
		private Label label12;
		private Label label13;
		private Label label14;
		private Label label15;
		private Label label16;
		private Label label17;
		private Label label2;
		private Label label3;
		private Label label4;
		private Label label5;
		private Label label6;
		private Label label7;
		private Label label8;
		private Label label9;
		private Label GtkLabel6;
		private ScrolledWindow GtkScrolledWindow;
		private TreeView treeTracksView;
		private Statusbar statusbar2;
		private Label trackFilterLabel;
		private ProgressBar trackFilterProgress;
		private Button buttonCancel;
		private Button buttonAdd;
		private Button buttonAddAll;

		/// <summary>
		/// Token source for the current load. After a cancel, the cancellation continuations swap
		/// in a new one, because a cancelled source stays cancelled and later loads would stop at
		/// once.
		/// </summary>
		CancellationTokenSource _filterCancellationTokenSource = new CancellationTokenSource();

		private void RaiseTracksAdd(EventArgs e)
		{
			// Copying to a local means the null check and the call see the same delegate even if a
			// handler is removed between them.
			var handler = TrackAdd;
			handler?.Invoke(this, e);
		}

		/// <summary>
		/// Column headers, indexed by the Columns enum, so the order here must match the enum's
		/// order.
		/// </summary>
		private readonly string[] _columnNames = {
			"Название", "Исполнитель", "Композитор", "Ремиксер", "Альбом",
			"Год", "Жанр", "Настроение", "Скорость", "Лицензия", 
			"Тип вокала", "BPM", "Длительность", "Теги", "Дата добавления", 
			"Источник файла", "Имя исходного файла"
		};

		/// <summary>
		/// Computes the next order for a clicked header. A column whose indicator already shows
		/// ascending flips to descending, and anything else goes to ascending. Example: the first
		/// click gives Ascending, the second Descending, the third Ascending again.
		/// </summary>
		SortType SetSortOrder(TreeViewColumn col)
		{
			if(col.SortIndicator)
			{
				if(col.SortOrder == SortType.Ascending)
				{
					return SortType.Descending;
				}
				return SortType.Ascending;
			}
			else
			{
				return SortType.Ascending;
			}
		}

		readonly NLog.Logger _logger = LogManager.GetCurrentClassLogger();
		/// <summary>
		/// Each value is both the index into _columnNames and the sort id registered on
		/// _tracksStore. The ids are keys for SetSortFunc, not columns of the store, which has a
		/// single string column.
		/// </summary>
		private enum Columns
		{
			Name,
			Artist,
			Compositor,
			Remixer,
			Album,
			Year,
			Genre,
			Mood,
			Speed,
			LicenseType,
			VocalType,
			Bpm,
			Duration, 
			Tags,
			AddDate,
			FileSource,
			SourceFileName
		}

		private readonly ListStore _artistsStore = new ListStore(typeof(string));
		private readonly ListStore _genresStore = new ListStore(typeof(string));
		private readonly ListStore _moodsStore = new ListStore(typeof(string));
		private readonly ListStore _temposStore = new ListStore(typeof(string));
		private readonly ListStore _albumStore = new ListStore(typeof(string));
		private readonly ListStore _compositorStore = new ListStore(typeof(string));
		private readonly ListStore _titleStore = new ListStore(typeof(string));
		private readonly ListStore _remixerStore = new ListStore(typeof(string));
		private readonly ListStore _yearFromStore = new ListStore(typeof(string));
		private readonly ListStore _yearToStore = new ListStore(typeof(string));
		private readonly ListStore _bpmFromStore = new ListStore(typeof(string));
		private readonly ListStore _bpmToStore = new ListStore(typeof(string));
		private readonly ListStore _licenseStore = new ListStore(typeof(string));
		private readonly ListStore _tagStore = new ListStore(typeof(string));
		private readonly ListStore _vocalStore = new ListStore(typeof(string));
		private readonly ListStore _sourceStore = new ListStore(typeof(string));
		/// <summary>
		/// One string per row: the track's Guid as text, in column 0.
		/// </summary>
		private readonly ListStore _tracksStore = new ListStore(typeof(string));
		/// <summary>
		/// Wraps _tracksStore and hides rows that fail the quick text filter; the tree view shows
		/// this model.
		/// </summary>
		private readonly TreeModelFilter _tracksFilter;
		/// <summary>
		/// Count starts at int.MaxValue. LoadTracksAsync later overwrites it with the counted
		/// total, and the Clear button sets it back.
		/// </summary>
		private readonly FilterCriteria _currentFilter = new FilterCriteria
		{
			Count = int.MaxValue
		};

		/// <summary>
		/// Taken by the row-to-track lookup and, per track, by the loading loop.
		/// </summary>
		private readonly object _viewLock = new object();


		/// <summary>
		/// Criteria passed to the constructor, or null. When set, they seed _currentFilter, scope
		/// the first combo fill and are merged back with SyncFilterCriteria after each combo
		/// change.
		/// </summary>
		private readonly FilterCriteria _defaultFilter;

		/// <summary>
		/// Builds the widgets, wires models and columns and fills the combo lists. The load starts
		/// straight away only if criteria are given.
		/// </summary>
		public TrackChooser(SelectionMode mode = SelectionMode.Multiple, FilterCriteria criteria = null)
		{
			try
			{
				Build();
				SelectedTracks = new List<TrackInfo>();
				_allTracks = new List<TrackInfo>();
				// The &= keeps the button disabled if it already was, and disables it in any mode
				// other than Multiple.
				buttonAddAll.Sensitive &= mode == SelectionMode.Multiple;

				if(criteria != null)
				{
					_defaultFilter = criteria;
					_currentFilter.Update(_defaultFilter);
				}

				// Quick text filter. A row is visible only if its Id resolves to a loaded track
				// whose Title or Artist starts with the text of entryTrackFilter. The comparison
				// is ordinal and so case-sensitive. An empty entry matches every resolved track,
				// since any string starts with "".
				_tracksFilter = new TreeModelFilter(_tracksStore, null)
				{
					VisibleFunc = delegate(TreeModel model, TreeIter iter)
					{
						try
						{
							TrackInfo track;
							// A missing model or the empty iterator hides the row.
							if(model != null && !iter.Equals(TreeIter.Zero))
							{
								var trackId = model.GetValue(iter, 0) as string;
								if(String.IsNullOrEmpty(trackId))
								{
									return false;
								}

								// Linear search over all loaded tracks, run once per row on each
								// Refilter.
								track = _allTracks.FirstOrDefault(t => t.Id == Guid.Parse(trackId));
							}
							else
							{
								return false;
							}

							if(track == null)
							{
								return false;
							}

							if(track.Title.StartsWith(entryTrackFilter.Text, StringComparison.Ordinal) ||
								track.Artist.StartsWith(entryTrackFilter.Text, StringComparison.Ordinal))
							{
								return true;
							}
							return false;
						}
						catch(NullReferenceException ex)
						{
							_logger.Error(ex);
							return false;
						}
					}
				};

				CreateTrackViewColumns();
				// The view gets the filter model, not _tracksStore, so row paths from the view
				// refer to the filter.
				treeTracksView.Model = _tracksFilter;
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
				treeTracksView.Selection.Mode = mode;
				// Filled after every combo has its store, because FillCombo casts entry.Model to
				// ListStore.
				FillCommonList();
				if(criteria != null)
				{
					// With preset criteria the load starts without the user pressing Search.
					Apply(_filterCancellationTokenSource.Token);
				}
				// Lets header clicks reach the Clicked handlers that sort the store.
				treeTracksView.HeadersClickable = true;

				ShowAll();
			}
			catch(Exception ex)
			{
				AppCMS.ReportError(ex, true);
				ShowAll();
				Destroy();
			}
		}

		/// <summary>
		/// Adds one text column whose cells are painted by func. Clicking its header computes the
		/// next order with SetSortOrder and sorts _tracksStore by the function registered under
		/// sortColumnId.
		/// </summary>
		private void TracksAppendTextColumn(string name, Gtk.CellLayoutDataFunc func, int sortColumnId)
		{
			var col = new TreeViewColumn
			{
				Title = name
			};
			var cell = new CellRendererText();
			col.PackStart(cell, false);

			col.SetCellDataFunc(cell, func);
			col.SortColumnId = sortColumnId;
			treeTracksView.AppendColumn(col);
			col.Clicked += delegate
			{
				col.SortOrder = SetSortOrder(col);
				col.SortIndicator = true;
				// Sorting the child store reorders the filtered view too, because the filter model
				// follows its child's row order.
				_tracksStore.SetSortColumnId(sortColumnId, col.SortOrder);
			};
		}

		/// <summary>
		/// Builds every visible column and, for all but the tags column, a matching sort function
		/// on _tracksStore. Renderers and sort functions share getTrack, which turns a row's Id
		/// string into a track.
		/// </summary>
		private void CreateTrackViewColumns()
		{
			// Returns null when the Id is empty or not a Guid, or when no loaded track has it.
			// Renderers then leave the cell as it is, and sort functions treat the pair as equal.
			Func<TreeModel, TreeIter, TrackInfo> getTrack = (treeModel, iter) =>
			{
				lock(_viewLock)
				{
					var trackId = treeModel.GetValue(iter, 0) as string;
					Guid uid;
					if(String.IsNullOrEmpty(trackId) || !Guid.TryParse(trackId, out uid))
					{
						return null;
					}
					var track = _allTracks.FirstOrDefault(t => t.Id == uid);
					return track;
				}
			};
			TracksAppendTextColumn(_columnNames[(int)Columns.Name],
				delegate(CellLayout cellLayout, CellRenderer cell, TreeModel treeModel, TreeIter iter)
				{
					var textRenderer = cell as CellRendererText;
					if(textRenderer != null)
					{
						var track = getTrack(treeModel, iter);
						if(track == null)
						{
							return;
						}
						textRenderer.Text = track.Title;
					}
				}, (int) Columns.Name);
			// Sort functions return 0 when either track cannot be resolved. Text columns compare
			// ordinally, so uppercase letters sort before lowercase ones.
			_tracksStore.SetSortFunc((int) Columns.Name, delegate(TreeModel model, TreeIter tia, TreeIter tib)
			{
				var ta = getTrack(model, tia);
				var tb = getTrack(model, tib);
				if(ta == null || tb == null)
				{
					return 0;
				}
				return String.Compare(ta.Title, tb.Title, StringComparison.Ordinal);
			});

			TracksAppendTextColumn(_columnNames[(int)Columns.Artist],
				delegate(CellLayout cellLayout, CellRenderer cell, TreeModel treeModel, TreeIter iter)
				{
					var textRenderer = cell as CellRendererText;
					if(textRenderer != null)
					{
						var track = getTrack(treeModel, iter);
						if(track == null)
						{
							return;
						}
						textRenderer.Text = track.Artist;
					}
				}, (int) Columns.Artist);
			_tracksStore.SetSortFunc((int) Columns.Artist, delegate(TreeModel model, TreeIter tia, TreeIter tib)
			{
				var ta = getTrack(model, tia);
				var tb = getTrack(model, tib);
				if(ta == null || tb == null)
				{
					return 0;
				}
				return String.Compare(ta.Artist, tb.Artist, StringComparison.Ordinal);
			});

			TracksAppendTextColumn(_columnNames[(int)Columns.Compositor],
				delegate(CellLayout cellLayout, CellRenderer cell, TreeModel treeModel, TreeIter iter)
				{
					var textRenderer = cell as CellRendererText;
					if(textRenderer != null)
					{
						var track = getTrack(treeModel, iter);
						if(track == null)
						{
							return;
						}
						textRenderer.Text = track.Compositor;
					}
				}, (int) Columns.Compositor);
			_tracksStore.SetSortFunc((int) Columns.Compositor, delegate(TreeModel model, TreeIter tia, TreeIter tib)
			{
				var ta = getTrack(model, tia);
				var tb = getTrack(model, tib);
				if(ta == null || tb == null)
				{
					return 0;
				}
				return String.Compare(ta.Compositor, tb.Compositor, StringComparison.Ordinal);
			});

			TracksAppendTextColumn(_columnNames[(int)Columns.Remixer],
				delegate(CellLayout cellLayout, CellRenderer cell, TreeModel treeModel, TreeIter iter)
				{
					var textRenderer = cell as CellRendererText;
					if(textRenderer != null)
					{
						var track = getTrack(treeModel, iter);
						if(track == null)
						{
							return;
						}
						textRenderer.Text = track.Remixer;
					}
				}, (int) Columns.Remixer);
			_tracksStore.SetSortFunc((int) Columns.Remixer, delegate(TreeModel model, TreeIter tia, TreeIter tib)
			{
				var ta = getTrack(model, tia);
				var tb = getTrack(model, tib);
				if(ta == null || tb == null)
				{
					return 0;
				}
				return String.Compare(ta.Remixer, tb.Remixer, StringComparison.Ordinal);
			});

			TracksAppendTextColumn(_columnNames[(int)Columns.Album],
				delegate(CellLayout cellLayout, CellRenderer cell, TreeModel treeModel, TreeIter iter)
				{
					var textRenderer = cell as CellRendererText;
					if(textRenderer != null)
					{
						var track = getTrack(treeModel, iter);
						if(track == null)
						{
							return;
						}
						textRenderer.Text = track.Album;
					}
				}, (int) Columns.Album);
			_tracksStore.SetSortFunc((int) Columns.Album, delegate(TreeModel model, TreeIter tia, TreeIter tib)
			{
				var ta = getTrack(model, tia);
				var tb = getTrack(model, tib);
				if(ta == null || tb == null)
				{
					return 0;
				}
				return String.Compare(ta.Album, tb.Album, StringComparison.Ordinal);
			});

			TracksAppendTextColumn(_columnNames[(int)Columns.Year],
				delegate (CellLayout cellLayout, CellRenderer cell, TreeModel treeModel, TreeIter iter)
				{
					var textRenderer = cell as CellRendererText;
					if(textRenderer != null)
					{
						var track = getTrack(treeModel, iter);
						if(track == null)
						{
							return;
						}
						// Year is nullable (see its sort function), so a track with no year
						// renders as an empty string.
						textRenderer.Text = track.Year.ToString();
					}
				}, (int) Columns.Year);
			_tracksStore.SetSortFunc((int) Columns.Year, delegate(TreeModel model, TreeIter tia, TreeIter tib)
			{
				var ta = getTrack(model, tia);
				var tb = getTrack(model, tib);
				if(ta == null || tb == null)
				{
					return 0;
				}
				// Nullable.Compare puts a missing value before any value, so ascending order lists
				// tracks without a year first, for example null, 1999, 2005.
				return Nullable.Compare(ta.Year, tb.Year);
			});

			TracksAppendTextColumn(_columnNames[(int)Columns.Genre],
				delegate (CellLayout cellLayout, CellRenderer cell, TreeModel treeModel, TreeIter iter)
				{
					var textRenderer = cell as CellRendererText;
					if(textRenderer != null)
					{
						var track = getTrack(treeModel, iter);
						if(track == null)
						{
							return;
						}
						textRenderer.Text = track.Genre;
					}
				}, (int) Columns.Genre);
			_tracksStore.SetSortFunc((int) Columns.Genre, delegate(TreeModel model, TreeIter tia, TreeIter tib)
			{
				var ta = getTrack(model, tia);
				var tb = getTrack(model, tib);
				if(ta == null || tb == null)
				{
					return 0;
				}
				return String.Compare(ta.Genre, tb.Genre, StringComparison.Ordinal);
			});

			TracksAppendTextColumn(_columnNames[(int)Columns.Mood],
				delegate (CellLayout cellLayout, CellRenderer cell, TreeModel treeModel, TreeIter iter)
				{
					var textRenderer = cell as CellRendererText;
					if(textRenderer != null)
					{
						var track = getTrack(treeModel, iter);
						if(track == null)
						{
							return;
						}
						textRenderer.Text = track.Mood;
					}
				}, (int) Columns.Mood);
			_tracksStore.SetSortFunc((int) Columns.Mood, delegate(TreeModel model, TreeIter tia, TreeIter tib)
			{
				var ta = getTrack(model, tia);
				var tb = getTrack(model, tib);
				if(ta == null || tb == null)
				{
					return 0;
				}
				return String.Compare(ta.Mood, tb.Mood, StringComparison.Ordinal);
			});

			TracksAppendTextColumn(_columnNames[(int)Columns.Speed],
				delegate (CellLayout cellLayout, CellRenderer cell, TreeModel treeModel, TreeIter iter)
				{
					var textRenderer = cell as CellRendererText;
					if(textRenderer != null)
					{
						var track = getTrack(treeModel, iter);
						if(track == null)
						{
							return;
						}
						textRenderer.Text = track.Tempo;
					}
				}, (int) Columns.Speed);
			_tracksStore.SetSortFunc((int) Columns.Speed, delegate(TreeModel model, TreeIter tia, TreeIter tib)
			{
				var ta = getTrack(model, tia);
				var tb = getTrack(model, tib);
				if(ta == null || tb == null)
				{
					return 0;
				}
				return String.Compare(ta.Tempo, tb.Tempo, StringComparison.Ordinal);
			});

			TracksAppendTextColumn(_columnNames[(int)Columns.LicenseType],
				delegate (CellLayout cellLayout, CellRenderer cell, TreeModel treeModel, TreeIter iter)
				{
					var textRenderer = cell as CellRendererText;
					if(textRenderer != null)
					{
						var track = getTrack(treeModel, iter);
						if(track == null)
						{
							return;
						}
						textRenderer.Text = track.License;
					}
				}, (int) Columns.LicenseType);
			_tracksStore.SetSortFunc((int) Columns.LicenseType, delegate(TreeModel model, TreeIter tia, TreeIter tib)
			{
				var ta = getTrack(model, tia);
				var tb = getTrack(model, tib);
				if(ta == null || tb == null)
				{
					return 0;
				}
				return String.Compare(ta.License, tb.License, StringComparison.Ordinal);
			});

			TracksAppendTextColumn(_columnNames[(int)Columns.VocalType],
				delegate (CellLayout cellLayout, CellRenderer cell, TreeModel treeModel, TreeIter iter)
				{
					var textRenderer = cell as CellRendererText;
					if(textRenderer != null)
					{
						var track = getTrack(treeModel, iter);
						if(track == null)
						{
							return;
						}
						textRenderer.Text = track.TypeOfVocal;
					}
				}, (int) Columns.VocalType);
			_tracksStore.SetSortFunc((int) Columns.VocalType, delegate(TreeModel model, TreeIter tia, TreeIter tib)
			{
				var ta = getTrack(model, tia);
				var tb = getTrack(model, tib);
				if(ta == null || tb == null)
				{
					return 0;
				}
				return String.Compare(ta.TypeOfVocal, tb.TypeOfVocal, StringComparison.Ordinal);
			});

			TracksAppendTextColumn(_columnNames[(int)Columns.Bpm],
				delegate (CellLayout cellLayout, CellRenderer cell, TreeModel treeModel, TreeIter iter)
				{
					var textRenderer = cell as CellRendererText;
					if(textRenderer != null)
					{
						var track = getTrack(treeModel, iter);
						if(track == null)
						{
							return;
						}
						textRenderer.Text = track.BeatsPerMinute.ToString();
					}
				}, (int) Columns.Bpm);
			_tracksStore.SetSortFunc((int) Columns.Bpm, delegate (TreeModel model, TreeIter tia, TreeIter tib)
			{
				var ta = getTrack(model, tia);
				var tb = getTrack(model, tib);
				if(ta == null || tb == null)
				{
					return 0;
				}
				// The same null-first rule applies to BPM.
				return Nullable.Compare(ta.BeatsPerMinute, tb.BeatsPerMinute);
			});

			TracksAppendTextColumn(_columnNames[(int)Columns.Duration],
				delegate (CellLayout cellLayout, CellRenderer cell, TreeModel treeModel, TreeIter iter)
				{
					var textRenderer = cell as CellRendererText;
					if(textRenderer != null)
					{
						var track = getTrack(treeModel, iter);
						if(track == null)
						{
							return;
						}
						// Duration is also nullable, so a missing duration gives an empty cell.
						textRenderer.Text = track.Duration.ToString();
					}
				}, (int) Columns.Duration);
			_tracksStore.SetSortFunc((int) Columns.Duration, delegate(TreeModel model, TreeIter tia, TreeIter tib)
			{
				var ta = getTrack(model, tia);
				var tb = getTrack(model, tib);
				if(ta == null || tb == null)
				{
					return 0;
				}
				return Nullable.Compare(ta.Duration, tb.Duration);
			});

			TracksAppendTextColumn(_columnNames[(int)Columns.Tags],
				delegate (CellLayout cellLayout, CellRenderer cell, TreeModel treeModel, TreeIter iter)
				{
					var textRenderer = cell as CellRendererText;
					if(textRenderer != null)
					{
						var track = getTrack(treeModel, iter);
						if(track == null)
						{
							return;
						}
						// Joins tags with ", " after trimming each one. Example: " rock" and "pop
						// " give "rock, pop". An empty tag list gives an empty string, because
						// FirstOrDefault returns null and ?? supplies "".
						textRenderer.Text = track.Tags.Skip(1).Aggregate(new StringBuilder((track.Tags.FirstOrDefault() ?? string.Empty).Trim()), (taglist, tag) => taglist.Append(", ").Append(tag.Trim()), taglist => taglist.ToString());
					}
				}, (int) Columns.Tags);

			TracksAppendTextColumn(_columnNames[(int)Columns.AddDate],
				delegate (CellLayout cellLayout, CellRenderer cell, TreeModel treeModel, TreeIter iter)
				{
					var textRenderer = cell as CellRendererText;
					if(textRenderer != null)
					{
						var track = getTrack(treeModel, iter);
						if(track == null)
						{
							return;
						}
						// ToShortDateString follows the current culture's short date format.
						textRenderer.Text = track.DateAdded.ToShortDateString();
					}
				}, (int) Columns.AddDate);
			_tracksStore.SetSortFunc((int) Columns.AddDate, delegate(TreeModel model, TreeIter tia, TreeIter tib)
			{
				var ta = getTrack(model, tia);
				var tb = getTrack(model, tib);
				if(ta == null || tb == null)
				{
					return 0;
				}
				// DateAdded is compared with CompareTo, so earlier dates come first in ascending
				// order.
				return ta.DateAdded.CompareTo(tb.DateAdded);
			});

			TracksAppendTextColumn(_columnNames[(int)Columns.FileSource],
				delegate (CellLayout cellLayout, CellRenderer cell, TreeModel treeModel, TreeIter iter)
				{
					var textRenderer = cell as CellRendererText;
					if(textRenderer != null)
					{
						var track = getTrack(treeModel, iter);
						if(track == null)
						{
							return;
						}
						textRenderer.Text = track.FileSource;
					}
				}, (int) Columns.FileSource);
			_tracksStore.SetSortFunc((int) Columns.FileSource, delegate(TreeModel model, TreeIter tia, TreeIter tib)
			{
				var ta = getTrack(model, tia);
				var tb = getTrack(model, tib);
				if(ta == null || tb == null)
				{
					return 0;
				}
				return String.Compare(ta.FileSource, tb.FileSource, StringComparison.Ordinal);
			});

			TracksAppendTextColumn(_columnNames[(int)Columns.SourceFileName],
				delegate (CellLayout cellLayout, CellRenderer cell, TreeModel treeModel, TreeIter iter)
				{
					var textRenderer = cell as CellRendererText;
					if(textRenderer != null)
					{
						var track = getTrack(treeModel, iter);
						if(track == null)
						{
							return;
						}
						textRenderer.Text = track.FileName;
					}
				}, (int)Columns.SourceFileName);
			_tracksStore.SetSortFunc((int)Columns.SourceFileName, delegate (TreeModel model, TreeIter tia, TreeIter tib)
			{
				var ta = getTrack(model, tia);
				var tb = getTrack(model, tib);
				if (ta == null || tb == null)
				{
					return 0;
				}
				return String.Compare(ta.FileName, tb.FileName, StringComparison.Ordinal);
			});
		}

		/// <summary>
		/// Fills every combo list. The name "все" matches no combo's Name, so FillAllCombo skips
		/// none. _isUpdating is raised around the fill so that change events the refill triggers
		/// are ignored by OnComboChanged.
		/// </summary>
		private void FillCommonList()
		{
			_isUpdating = true;
			// Without preset criteria the data comes from an empty FilterCriteria, otherwise from
			// the preset criteria.
			FillAllCombo("все", _defaultFilter == null ? AppCMS.Mediabase.GetFilterData(new FilterCriteria()) : AppCMS.Mediabase.GetFilterData(_defaultFilter));
			_isUpdating = false;
		}

		/// <summary>
		/// Runs inside the count continuation of Apply. It queries up to count tracks with
		/// _currentFilter on a worker task. A continuation on sched then walks the result and, for
		/// each track, posts a progress update and an append to both _allTracks and _tracksStore to
		/// the GUI thread. Separate continuations report cancellation and failures of each stage.
		/// </summary>
		private void LoadTracksAsync(int count, CancellationToken cToken, TaskScheduler sched)
		{
			cToken.ThrowIfCancellationRequested();
			_isUpdating = true;

			Application.Invoke(delegate
			{
				trackFilterLabel.Text = "Добавление треков";
			});

			// The query always starts at offset 0 and asks for as many tracks as the count stage
			// reported.
			_currentFilter.Offset = 0;
			_currentFilter.Count = count;
            var tracksFilterTask = Task.Factory.StartNew(() =>
                AppCMS.Mediabase.Filter(_currentFilter).ToList(),
                cToken);

			var trackAddTask = tracksFilterTask.ContinueWith(_ =>
			{
				// Result is ready here, because this continuation only runs after the filter task
				// ran to completion.
				foreach(var track in tracksFilterTask.Result)
				{
					lock (_viewLock)
					{
						// Checked once per track, so a cancel stops the loop between tracks.
						// Appends already posted to the GUI thread still happen.
						cToken.ThrowIfCancellationRequested();

						// _allTracks and the GTK store are changed only inside this callback, on
						// the GUI thread.
						Application.Invoke(delegate
						{
							trackFilterProgress.Adjustment.Value++;
							// Shows the 1-based position of the track in the result and the total.
							// For example, the third of 40 tracks shows "3 из 40". IndexOf
							// searches the list again for each track.
							trackFilterProgress.Text = $"{ tracksFilterTask.Result.IndexOf(track) + 1} из {count}";
							_allTracks.Add(track);
							_tracksStore.AppendValues(track.Id.ToString());
						});
					}
				}
				// Posted after the last per-track update. It clears _isUpdating, so Search,
				// Refresh and Clear work again and Cancel closes the dialog.
				Application.Invoke(delegate
				{
					treeTracksView.Model = _tracksFilter;
					_isUpdating = false;
					trackFilterProgress.Fraction = 0;
					trackFilterLabel.Text = "Треки добавлены";
				});
			}, cToken, TaskContinuationOptions.OnlyOnRanToCompletion, sched);

			// A cancel, whether by the token before the loop starts or by the per-track check,
			// ends here. A new token source is installed so the next load is not cancelled at
			// once.
			trackAddTask.ContinueWith(_ =>
			{
				_isUpdating = false;
				_filterCancellationTokenSource = new CancellationTokenSource();
				Application.Invoke(delegate
				{
					trackFilterProgress.Adjustment.Value = 0;
					trackFilterLabel.Text = "Отменено пользователем";
				});
			}, TaskContinuationOptions.OnlyOnCanceled);

			// Exceptions thrown inside the loop continuation are logged and shown on the status
			// label.
			trackAddTask.ContinueWith(_ =>
			{
				_isUpdating = false;
				Application.Invoke(delegate
				{
					trackFilterLabel.Text = "Ошибка добавления треков";
				});
				_logger.Error("Ошибка при добавлении трека", trackAddTask.Exception);
			}, TaskContinuationOptions.OnlyOnFaulted);

			// Failures of the query itself are handled here, since a faulted filter task never
			// runs the OnlyOnRanToCompletion continuation.
			tracksFilterTask.ContinueWith(_ =>
			{
				_isUpdating = false;
				_logger.Error("Ошибка при фильтрации", tracksFilterTask.Exception);
				Application.Invoke(delegate
				{
					trackFilterLabel.Text = "Ошибка добавления треков";
				});
			}, TaskContinuationOptions.OnlyOnFaulted);
		}

		/// <summary>
		/// Starts a new search. It empties the loaded tracks and then, unless the filter is empty,
		/// counts matches on a worker task and continues with LoadTracksAsync. Returns as soon as
		/// the tasks are scheduled.
		/// </summary>
		private void Apply(CancellationToken cToken)
		{
			_tracksStore.Clear();
			_allTracks.Clear();
			// Clearing here also empties SelectedTracks. After Add All it holds its own copy of
			// the tracks.
			SelectedTracks.Clear();

			trackFilterLabel.Text = "Подсчёт треков";
			// An empty filter loads nothing, so the list stays empty and _isUpdating is left as it
			// was.
			if(_currentFilter.IsEmpty())
			{
				return;
			}

			cToken.ThrowIfCancellationRequested();
			_isUpdating = true;

			var countTask = Task.Factory.StartNew(() =>
				AppCMS.Mediabase.Count(_currentFilter),
				cToken);

			// Runs only after the count succeeded. It sets the progress range on the GUI thread
			// and then hands the same token to LoadTracksAsync. Example: a count of 40 sets Upper
			// to 40, and each appended track adds 1 to Value.
			var loadTask = countTask.ContinueWith(_ =>
			{
				cToken.ThrowIfCancellationRequested();
				Application.Invoke(delegate
				{
					trackFilterProgress.Adjustment.Value = 0.0;
					trackFilterProgress.Adjustment.Lower = 0.0;
					trackFilterProgress.Adjustment.Upper = countTask.Result;
				});
				LoadTracksAsync(countTask.Result, cToken, TaskScheduler.Current);
			}, cToken, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.Current);

			// A cancel between counting and loading ends here and also installs a fresh token
			// source.
			loadTask.ContinueWith(_ =>
			{
				_isUpdating = false;
				_filterCancellationTokenSource = new CancellationTokenSource();
				Application.Invoke(delegate
				{
					trackFilterLabel.Text = "Отменено пользователем";
				});
			}, TaskContinuationOptions.OnlyOnCanceled);

			loadTask.ContinueWith(_ =>
			{
				_isUpdating = false;
				_logger.Error("Ошибка подсчёта", countTask.Exception);
				Application.Invoke(delegate
				{
					trackFilterLabel.Text = "Ошибка добавления треков";
				});
			}, TaskContinuationOptions.OnlyOnFaulted);

			// A failed count is logged and shown on the label; loadTask then never runs its body.
			countTask.ContinueWith(_ =>
			{
				_isUpdating = false;
				_logger.Error("Ошибка подсчёта в фильтре", countTask.Exception);
				Application.Invoke(delegate
				{
					trackFilterLabel.Text = "Ошибка добавления треков";
				});
			}, TaskContinuationOptions.OnlyOnFaulted);
		}

		/// <summary>
		/// Returns the dialog to its starting state: no loaded tracks, no selection, empty combo
		/// texts and a default date, and then refills the lists. The Clear button calls it inside
		/// an _isUpdating window, so resetting the texts does not rebuild the filter.
		/// </summary>
		private void Clear()
		{
			_allTracks.Clear();
			SelectedTracks.Clear();
			_tracksStore.Clear();
			ResetAllCombo();
			comboTrackArtist.Entry.Text = String.Empty;
			comboTrackGenre.Entry.Text = String.Empty;
			comboTrackMood.Entry.Text = String.Empty;
			comboTrackTemp.Entry.Text = String.Empty;
			comboTrackAlbum.Entry.Text = String.Empty;
			comboTrackComposer.Entry.Text = String.Empty;
			comboTrackName.Entry.Text = String.Empty;
			comboTrackRemixer.Entry.Text = String.Empty;
			comboTrackYearFrom.Entry.Text = String.Empty;
			comboTrackYearTo.Entry.Text = String.Empty;
			comboTrackBpmFrom.Entry.Text = String.Empty;
			comboTrackBpmTo.Entry.Text = String.Empty;
			comboTrackLicense.Entry.Text = String.Empty;
			comboTrackVocal.Entry.Text = String.Empty;
			comboTrackTag.Entry.Text = String.Empty;
			comboTrackSource.Entry.Text = String.Empty;
			// default(DateTime) is DateTime.MinValue.
			datepicker1.Date = default(DateTime);
			FillCommonList();
		}

		/// <summary>
		/// Read and written both from worker continuations and from GUI handlers; volatile makes
		/// each read see the latest write.
		/// </summary>
		volatile bool _isUpdating;  
		/// <summary>
		/// Rebuilds _currentFilter from the widgets on each change. Texts are trimmed. The four
		/// range boxes go through ParseNullableInt, so an empty box or text that is not an integer
		/// becomes null.
		/// </summary>
		private void OnComboChanged(object sender, EventArgs e)
		{
			if(_isUpdating)
			{
				return;
			}

			_currentFilter.Artist = comboTrackArtist.Entry.Text.Trim();
			_currentFilter.Genre = comboTrackGenre.Entry.Text.Trim();
			_currentFilter.Mood = comboTrackMood.Entry.Text.Trim();
			_currentFilter.Tempo = comboTrackTemp.Entry.Text.Trim();
			_currentFilter.Album = comboTrackAlbum.Entry.Text.Trim();
			_currentFilter.Compositor = comboTrackComposer.Entry.Text.Trim();
			_currentFilter.Title = comboTrackName.Entry.Text.Trim();
			_currentFilter.Remixer = comboTrackRemixer.Entry.Text.Trim();
			_currentFilter.BeginBeatsPerMinute = ParseNullableInt(comboTrackBpmFrom.Entry.Text);
			_currentFilter.EndBeatsPerMinute = ParseNullableInt(comboTrackBpmTo.Entry.Text);
			_currentFilter.BeginYear = ParseNullableInt(comboTrackYearFrom.Entry.Text);
			_currentFilter.EndYear = ParseNullableInt(comboTrackYearTo.Entry.Text);
			_currentFilter.License = comboTrackLicense.Entry.Text.Trim();
			_currentFilter.Tag = comboTrackTag.Entry.Text.Trim();
			_currentFilter.TypeOfVocal = comboTrackVocal.Entry.Text.Trim();
			_currentFilter.FileSource = comboTrackSource.Entry.Text.Trim();
			_currentFilter.BeginAddDate = datepicker1.Date;

			if(_defaultFilter != null)
			{
				// Merges the preset criteria back in after the widget values are copied.
				_currentFilter.SyncFilterCriteria(_defaultFilter);
			}

			// Only a change that comes from a combo refills lists. The sender's own list is left
			// as it is, so the list the user is picking from is not rebuilt while it is in use.
			if(!_currentFilter.IsEmpty() && sender is ComboBoxEntry)
			{
				_isUpdating = true;
				FillAllCombo(((ComboBoxEntry) sender).Name, AppCMS.Mediabase.GetFilterData(_currentFilter));
				_isUpdating = false;
			}
		}

		/// <summary>
		/// int.TryParse with the default style accepts surrounding white space and a sign.
		/// Examples: "120" and " 120 " give 120, while "" and "12a" give null.
		/// </summary>
		private static int? ParseNullableInt(string intText)
		{
			int i;
            if(!int.TryParse(intText, out i))
            {
                return null;
            }
            return i;
        } 

		/// <summary>
		/// Empties the combo list stores before FillCommonList fills them again.
		/// </summary>
		private void ResetAllCombo()
		{
			_artistsStore.Clear();
			_genresStore.Clear();
			_moodsStore.Clear();
			_temposStore.Clear();
			_albumStore.Clear();
			_titleStore.Clear();
			_remixerStore.Clear();
			_yearFromStore.Clear();
			_yearToStore.Clear();
			_bpmFromStore.Clear();
			_bpmToStore.Clear();
			_licenseStore.Clear();
			_tagStore.Clear();
			_vocalStore.Clear();
			_sourceStore.Clear();
		}

		/// <summary>
		/// Refills every combo except the one whose widget Name equals name. A name that no combo
		/// has refills all of them.
		/// </summary>
		private void FillAllCombo(string name, FilterData filter)
		{
			if(name != comboTrackArtist.Name)
			{
				FillCombo(comboTrackArtist, filter);
			}
			if(name != comboTrackGenre.Name)
			{
				FillCombo(comboTrackGenre, filter);
			}
			if(name != comboTrackMood.Name)
			{
				FillCombo(comboTrackMood, filter);
			}
			if(name != comboTrackTemp.Name)
			{
				FillCombo(comboTrackTemp, filter);
			}
			if(name != comboTrackAlbum.Name)
			{
				FillCombo(comboTrackAlbum, filter);
			}
			if(name != comboTrackComposer.Name)
			{
				FillCombo(comboTrackComposer, filter);
			}
			if(name != comboTrackName.Name)
			{
				FillCombo(comboTrackName, filter);
			}
			if(name != comboTrackRemixer.Name)
			{
				FillCombo(comboTrackRemixer, filter);
			}
			if(name != comboTrackBpmFrom.Name)
			{
				FillCombo(comboTrackBpmFrom, filter);
			}
			if(name != comboTrackBpmTo.Name)
			{
				FillCombo(comboTrackBpmTo, filter);
			}
			if (name != comboTrackYearFrom.Name)
			{
				FillCombo(comboTrackYearFrom, filter);
			}
			if (name != comboTrackYearTo.Name)
			{
				FillCombo(comboTrackYearTo, filter);
			}
			if(name != comboTrackLicense.Name)
			{
				FillCombo(comboTrackLicense, filter);
			}
			if(name != comboTrackTag.Name)
			{
				FillCombo(comboTrackTag, filter);
			}
			if(name != comboTrackVocal.Name)
			{
				FillCombo(comboTrackVocal, filter);
			}
			if(name != comboTrackSource.Name)
			{
				FillCombo(comboTrackSource, filter);
			}
		}

		/// <summary>
		/// Chooses the list by the widget's Name, so these case labels must match each combo's
		/// Name; an unknown name gives an empty list. Numeric BPM and year lists are turned into
		/// strings because each store has a single string column. The store is cleared first, so
		/// the new items replace the old ones.
		/// </summary>
		private static void FillCombo(ComboBoxEntry entry, FilterData filter)
		{
			var store = (ListStore) entry.Model;
			store.Clear();
			IEnumerable<string> items;
			switch(entry.Name)
			{
				case "comboTrackArtist":
					items = filter.Artists;
					break;
				case "comboTrackGenre":
					items = filter.Genres;
					break;
				case "comboTrackMood":
					items = filter.Moods;
					break;
				case "comboTrackTemp":
					items = filter.Tempos;
					break;
				case "comboTrackAlbum":
					items = filter.Albums;
					break;
				case "comboTrackComposer":
					items = filter.Compositors;
					break;
				case "comboTrackName":
					items = filter.Titles;
					break;
				case "comboTrackRemixer":
					items = filter.Remixers;
					break;
				case "comboTrackBpmFrom":
					items = filter.BeginBeatsPerMinutes.Select(i => i.ToString());
					break;
				case "comboTrackBpmTo":
					items = filter.EndBeatsPerMinutes.Select(i=> i.ToString());
					break;
				case "comboTrackYearFrom":
					items = filter.BeginYears.Select(i => i.ToString()); ;
					break;
				case "comboTrackYearTo":
					items = filter.EndYears.Select(i => i.ToString()); ;
					break;
				case "comboTrackLicense":
					items = filter.Licenses;
					break;
				case "comboTrackTag":
					items = filter.Tags;
					break;
				case "comboTrackVocal":
					items = filter.TypesOfVocal;
					break;
				case "comboTrackSource":
					items = filter.FileSources;
					break;
				default:
					items = new List<string>();
					break;
			}

			foreach(var item in items)
			{
				store.AppendValues(item);
			}
		}

		private void OnEntryTrackFilterChanged(object sender, EventArgs e)
		{
			// Re-runs the visible function on every row of _tracksStore; nothing is reloaded from
			// the library.
			_tracksFilter.Refilter();
		}

		/// <summary>
		/// Reloads with the current filter. Apply returns once its tasks are scheduled, so the
		/// buttons are enabled again right away, and clicks during the load are stopped by the
		/// _isUpdating check instead.
		/// </summary>
		private void OnButtonRefreshClicked(object sender, EventArgs e)
		{
			if(_isUpdating)
			{
				return;
			}
			buttonClear.Sensitive = false;
			buttonRefresh.Sensitive = false;
			_currentFilter.Update(_currentFilter);
			Apply(_filterCancellationTokenSource.Token);
			buttonClear.Sensitive = true;
			buttonRefresh.Sensitive = true;
		}

		/// <summary>
		/// Sets the filter to empty with no count limit. The dialog is cleared only when
		/// AppCMS.Mediabase.Ping() returns true; otherwise the widgets keep their values.
		/// </summary>
		private void OnButtonClearClicked(object sender, EventArgs e)
		{
			if(_isUpdating)
			{
				return;
			}
			buttonClear.Sensitive = false;
			buttonRefresh.Sensitive = false;
			_currentFilter.SetEmpty();
			_currentFilter.Count = int.MaxValue;
			if(AppCMS.Mediabase.Ping())
			{
				_isUpdating = true;
				Clear();
				_isUpdating = false;
			}
			buttonClear.Sensitive = true;
			buttonRefresh.Sensitive = true;
		}

		/// <summary>
		/// Rebuilds SelectedTracks from the view's selection. Paths come from the filter model and
		/// are walked from last to first, so with rows 0, 2 and 5 selected the list ends up holding
		/// the tracks of rows 5, 2 and 0. Rows without an Id, or whose track is not loaded, are
		/// skipped.
		/// </summary>
		private void GetSelectedTracks()
		{
			SelectedTracks.Clear();
			TreeModel model;
			TreePath[] rows = treeTracksView.Selection.GetSelectedRows(out model);
			if(rows.Length == 0)
			{
				return;
			}
			for(var i = rows.Length; i > 0; i--)
			{
				TreeIter iter;
                // The index i - 1 runs from rows.Length - 1 down to 0.
                model.GetIter(out iter, rows[i - 1]);

                var trackId = model.GetValue(iter, 0) as string;
				if (String.IsNullOrEmpty(trackId))
				{
					continue;
				}
				var track = _allTracks.FirstOrDefault(t => t.Id == Guid.Parse(trackId));
				if(track != null)
				{
					SelectedTracks.Add(track);
				}
			}
		}

		/// <summary>
		/// During a load the button cancels it and leaves the dialog open. The cancellation
		/// continuations then clear _isUpdating, so a second click closes the dialog.
		/// </summary>
		private void OnButtonCancelClicked(object sender, EventArgs e)
		{
			if(_isUpdating)
			{
				_filterCancellationTokenSource.Cancel();
				return;
			}
			Destroy();
		}

		/// <summary>
		/// Ignored during a load, so a second load does not start while one is running.
		/// </summary>
		private void OnButtonSearchClicked(object sender, EventArgs e)
		{
			if(_isUpdating)
			{
				return;
			}
			Apply(_filterCancellationTokenSource.Token);
		}

		private void OnButtonAddAllClicked(object sender, EventArgs e)
		{
			// The list is copied, so a later clear or load of the dialog's track list does not
			// change what the handler receives.
			SelectedTracks = _allTracks.ToList();
			RaiseTracksAdd(EventArgs.Empty);
		}

		/// <summary>
		/// Subscribers find the selected tracks in SelectedTracks when TrackAdd fires.
		/// </summary>
		private void OnButtonAddClicked(object sender, EventArgs e)
		{
			GetSelectedTracks();
			RaiseTracksAdd(EventArgs.Empty);
		}
	}
}
