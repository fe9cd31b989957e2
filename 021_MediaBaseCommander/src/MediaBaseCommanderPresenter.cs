/*
 * Connects a view to a model: it subscribes to the view's events, turns each event into model
 * calls, and writes the results back as track lists, counts and durations. Column layout comes
 * from a stored configuration and is saved again when the view closes or the preferences window is
 * destroyed. During filter updates, handlers are detached so that changes pushed to the view do
 * not call back into the presenter. Track playback builds a media address from a base URI and a
 * track id, and hands it to an external player.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using ColumnDataCore;
using EventHandlerExtensions;
using ExternalMediaPlayerCore;
using MediaBase.Core.Entities;
using PlaylistHistoryViewer;
using TrackInfoExCore;

namespace MediaBaseCommander
{
	public class MediaBaseCommanderPresenter : IDisposable
	{
		private IMediaBaseCommanderModel _model;
		private IMediaBaseCommanderView _view;
		private MediaBaseCommanderSettingsView _settingsView;
		private MediaBaseCommanderSettingsPresenter _settingsPresenter;
		private MediabaseCommanderSettingsModel _settingsModel =
			new MediabaseCommanderSettingsModel();
		private readonly MediabaseCommanderConfiguration _viewConfiguration;

		private readonly ExternalMediaPlayer _mediaPlayer;
		private readonly string _baseMediaUri;
		private bool _isUpdating;

		public event EventHandler<EventArgs> Closed;

		/// <summary>
		/// Setting true detaches all view handlers and setting false attaches them again, so every
		/// true must be followed by exactly one false.
		/// </summary>
		private bool IsUpdating
		{
			get { return _isUpdating; }
			set
			{
				_isUpdating = value;
				if (_isUpdating)
				{
					DetachEventHandlers();
				}
				else
				{
					AttachEventHandlers();
				}
			}
		}

		public MediaBaseCommanderPresenter(IMediaBaseCommanderModel model, IMediaBaseCommanderView view, string baseMediaUri,
			string mediaPlayerPath)
		{
			_viewConfiguration = new MediabaseCommanderConfiguration();
			_viewConfiguration.Initialize(null);
			// Stored columns take precedence; an empty stored list falls back to a freshly created
			// default set.
			_settingsModel.Columns = _viewConfiguration.Columns.Count > 0 ? _viewConfiguration.Columns : ColumnsCreator.CreateColumns();

			_model = model;
			_view = view;

			// A trailing slash is ensured because play requests append the track id directly to
			// this base.
			if (!baseMediaUri.EndsWith("/", StringComparison.Ordinal))
				baseMediaUri += "/";
			_baseMediaUri = baseMediaUri;
			_mediaPlayer = new ExternalMediaPlayer(mediaPlayerPath, baseMediaUri);

			AttachEventHandlers();

			UpdateView();

			_view.TotalPlaylistTracksCount = _model.PlaylistTracks.Count.ToString();
			var timeSpan = TimeSpan.FromMilliseconds(model.PlaylistTracks.Sum(x => x.Duration.TotalMilliseconds));
			_view.TotalPlaylistTracksDuration = FormatTimeSpan(timeSpan);

			// This forwarding handler is added only here and is not removed by
			// `DetachEventHandlers`, so `Closed` is still raised while updating.
			_view.ViewClosed +=
				(sender, args) =>
				{
					var handler = Closed;
					if (handler != null)
						handler(sender, args);
				};
		}

		private void AttachEventHandlers()
		{
			_view.AllFilterChanged += ViewOnRaiseAllFilterChanged;
			_view.FilterChanged += ViewOnRaiseFilterChanged;
			_view.FilterRequested += ViewOnRaiseFilterRequested;

			_view.TracksAdded += ViewOnRaiseTracksAdded;
			_view.TracksRemoved += ViewOnRaiseTracksRemoved;
			_view.HistoryWindowRequested += ViewOnRaiseHistoryWindowRequested;
			_view.PreferencesWindowRequested += ViewOnRaisePreferencesWindowRequested;

			_view.FilterTracksSelectionChanged += ViewOnRaiseFilterTracksSelectionChanged;
			_view.PlaylistTracksSelectionChanged += ViewOnRaisePlaylistTracksSelectionChanged;
			_view.TrackPlayRequested += ViewOnRaiseTrackPlayRequested;

			_view.ViewClosed += ViewOnRaiseViewClosed;
		}

		private void ViewOnRaiseViewClosed(object sender, EventArgs eventArgs)
		{
			// Saves the view's current column layout whenever the view closes.
			_viewConfiguration.Columns = _view.Columns;
			_viewConfiguration.Write();
		}

		private void DetachEventHandlers()
		{
			_view.AllFilterChanged -= ViewOnRaiseAllFilterChanged;
			_view.FilterChanged -= ViewOnRaiseFilterChanged;
			_view.FilterRequested -= ViewOnRaiseFilterRequested;

			_view.TracksAdded -= ViewOnRaiseTracksAdded;
			_view.TracksRemoved -= ViewOnRaiseTracksRemoved;
			_view.HistoryWindowRequested -= ViewOnRaiseHistoryWindowRequested;
			_view.PreferencesWindowRequested -= ViewOnRaisePreferencesWindowRequested;

			_view.FilterTracksSelectionChanged -= ViewOnRaiseFilterTracksSelectionChanged;
			_view.PlaylistTracksSelectionChanged -= ViewOnRaisePlaylistTracksSelectionChanged;
			_view.TrackPlayRequested -= ViewOnRaiseTrackPlayRequested;

			_view.ViewClosed -= ViewOnRaiseViewClosed;
		}

		/// <summary>
		/// Item1 names the filter property that changed; the view uses it together with fresh
		/// filter data to refresh its combo boxes.
		/// </summary>
		private void ViewOnRaiseFilterChanged(object sender, EventArgs<Tuple<string, FilterCriteria>> eventArgs)
		{
			IsUpdating = true;

			var changedProperty = eventArgs.Parameter.Item1;
			_model.CurrentFilter = eventArgs.Parameter.Item2;
			_view.UpdateAllCombo(changedProperty, _model.CurrentFilterData);

			IsUpdating = false;
		}

		private void ViewOnRaiseTrackPlayRequested(object sender, EventArgs<TrackInfoCommanderDecorator> eventArgs)
		{
			_mediaPlayer.MediaPath = _baseMediaUri + eventArgs.Parameter.Id;
			_mediaPlayer.Play();
		}

		private void ViewOnRaisePlaylistTracksSelectionChanged(object sender,
			EventArgs<System.Collections.Generic.IEnumerable<TrackInfoCommanderDecorator>> eventArgs)
		{
			// The selection is copied into an array once, so the sequence is not walked separately
			// for the count and the duration sum.
			var tracks = eventArgs.Parameter.ToArray();
			_view.SelectedPlaylistTracksCount = tracks.Length.ToString();
			var timeSpan = TimeSpan.FromMilliseconds(tracks.Sum(x => x.Duration.TotalMilliseconds));
			_view.SelectedPlaylistTracksDuration = FormatTimeSpan(timeSpan);
		}

		private void ViewOnRaiseFilterTracksSelectionChanged(object sender,
			EventArgs<System.Collections.Generic.IEnumerable<TrackInfoCommanderDecorator>> eventArgs)
		{
			var tracks = eventArgs.Parameter.ToArray();
			_view.SelectedFilterTracksCount = tracks.Length.ToString();
			var timeSpan = TimeSpan.FromMilliseconds(tracks.Sum(x => x.Duration.TotalMilliseconds));
			_view.SelectedFilterTracksDuration = FormatTimeSpan(timeSpan);
		}

		private void ViewOnRaisePreferencesWindowRequested(object sender, EventArgs eventArgs)
		{
			_settingsView = new MediaBaseCommanderSettingsView();
			// The settings window edits a new settings model built from the current columns; when
			// that window is destroyed, the columns go to the main view and are saved.
			_settingsModel = new MediabaseCommanderSettingsModel(_settingsModel.Columns);
			_settingsPresenter = new MediaBaseCommanderSettingsPresenter(_settingsModel, _settingsView);
			_settingsView.Destroyed +=
				(s, a) =>
				{
					_view.Columns = _settingsModel.Columns;
					_viewConfiguration.Columns = _settingsModel.Columns;
					_viewConfiguration.Write();
				};
		}

		private void ViewOnRaiseHistoryWindowRequested(object sender, EventArgs eventArgs)
		{
			new PlaylistHistoryViewer.PlaylistHistoryViewer(_model.PlaylistHistory, null).ShowAll();
		}

		private void ViewOnRaiseTracksAdded(object sender, EventArgs<System.Collections.Generic.IEnumerable<TrackInfoCommanderDecorator>> eventArgs)
		{
			foreach (var trackInfo in eventArgs.Parameter)
			{
				// Each track's check mark is cleared before it moves into the playlist.
				trackInfo.Checked = false;
				
				_model.AddTrack(trackInfo);
			}

			// The playlist view and totals are refreshed once after the whole batch rather than
			// once per track.
			ShowPlaylistTracks();
		}

		private void ViewOnRaiseTracksRemoved(object sender, EventArgs<System.Collections.Generic.IEnumerable<TrackInfoCommanderDecorator>> eventArgs)
		{
			foreach (var trackInfo in eventArgs.Parameter)
			{
				_model.RemoveTrack(trackInfo);
			}

			ShowPlaylistTracks();
		}

		/// <summary>
		/// Shows the model's playlist with its total count and duration.
		/// </summary>
		private void ShowPlaylistTracks()
		{
			_view.PlaylistTracks = _model.PlaylistTracks;
			_view.TotalPlaylistTracksCount = _model.PlaylistTracks.Count.ToString();
			var timeSpan = TimeSpan.FromMilliseconds(_model.PlaylistTracks.Sum(x => x.Duration.TotalMilliseconds));
			_view.TotalPlaylistTracksDuration = FormatTimeSpan(timeSpan);
		}

		private void ViewOnRaiseFilterRequested(object sender, EventArgs<FilterCriteria> eventArgs)
		{
			// The whole filter pass runs with handlers detached: the model fetches the matches,
			// then the view gets the list, the count and the total duration.
			IsUpdating = true;
			_model.CurrentFilter = eventArgs.Parameter;
			_model.FilterTracks();
			_view.FilterTracks = _model.FilteredTracks;
			_view.TotalFilterTracksCount = _model.FilteredTracks.Count.ToString();
			var timeSpan = TimeSpan.FromMilliseconds(_model.FilteredTracks.Sum(x => x.Duration.TotalMilliseconds));
			_view.TotalFilterTracksDuration = FormatTimeSpan(timeSpan);
			IsUpdating = false;
		}

		private void ViewOnRaiseAllFilterChanged(object sender, EventArgs<FilterCriteria> eventArgs)
		{
			IsUpdating = true;
			_model.CurrentFilter = eventArgs.Parameter;
			_view.UpdateAllCombo(_model.CurrentFilterData);
			IsUpdating = false;
		}

		/// <summary>
		/// Pushes columns, both track lists and the filter choices into the view; at construction
		/// the filtered list is still empty.
		/// </summary>
		private void UpdateView()
		{
			_view.Columns = _settingsModel.Columns;
			_view.PlaylistTracks = _model.PlaylistTracks;
			_view.FilterTracks = _model.FilteredTracks;

			_view.CurrentFilterData = _model.CurrentFilterData;
		}

		/// <summary>
		/// Hours come from the whole span, so spans over a day still show as hours: 90,061,000 ms
		/// gives "25:01:01".
		/// </summary>
		private static string FormatTimeSpan(TimeSpan timeSpan)
		{
			return $@"{(int) timeSpan.TotalHours:00}:{timeSpan.Minutes:00}:{timeSpan.Seconds:00}";
		}

		/// <summary>
		/// Only the references are dropped; the event subscriptions on the view are not removed
		/// here.
		/// </summary>
		public void Dispose()
		{
			_model = null;
			_view = null;
		}
	}
}
