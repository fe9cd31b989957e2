/*
 * Declares the two contracts of the media-base commander screen. The model side holds the playlist
 * and filtered track lists, the added and removed counts, a playlist history and the current
 * filter. The view side takes display strings, column layouts and track lists, and raises events
 * for user actions such as filtering, adding, removing, selecting and playing tracks.
 */
using System;
using System.Collections.Generic;
using ColumnDataCore;
using EventHandlerExtensions;
using MediaBase.Core.Entities;
using PlaylistHistory;
using TrackInfoExCore;
using Gtk;

namespace MediaBaseCommander
{
	public interface IMediaBaseCommanderModel
	{
		bool IsChanged { get; }

		/// <summary>
		/// These counts are separate from the list sizes, so they can differ from
		/// PlaylistTracks.Count.
		/// </summary>
		int AddedTracksCount { get; }
		int RemovedTracksCount { get; }

		IList<TrackInfoCommanderDecorator> PlaylistTracks { get; }
		IList<TrackInfoCommanderDecorator> FilteredTracks { get; }
		
		PlaylistHistoryCore PlaylistHistory { get; }

		/// <summary>
		/// Only the criteria can be assigned from outside; the matching FilterData is read-only
		/// here.
		/// </summary>
		FilterCriteria CurrentFilter { get; set; }
		FilterData CurrentFilterData { get; }

		void FilterTracks();

		void AddTrack(TrackInfoCommanderDecorator trackInfo);
		void RemoveTrack(TrackInfoCommanderDecorator trackInfo);
	}

	public interface IMediaBaseCommanderView
	{
		string StatusText { get; set; }
		/// <summary>
		/// This is a double, not a string, unlike the other text members.
		/// </summary>
		double PercentText { get; set; }

		List<ColumnData> Columns { get; set; }

		IList<TrackInfoCommanderDecorator> PlaylistTracks { get; set; }
		IList<TrackInfoCommanderDecorator> FilterTracks { get; set; }

		/// <summary>
		/// Counts and durations cross this boundary as ready-made strings, so any formatting is
		/// done before they are assigned.
		/// </summary>
		string TotalFilterTracksCount { get; set; }
		string SelectedFilterTracksCount { get; set; }
		string TotalFilterTracksDuration { get; set; }
		string SelectedFilterTracksDuration { get; set; }

		string TotalPlaylistTracksCount { get; set; }
		string SelectedPlaylistTracksCount { get; set; }
		string TotalPlaylistTracksDuration { get; set; }
		string SelectedPlaylistTracksDuration { get; set; }

		FilterData CurrentFilterData { get; set; }

		event EventHandler<EventArgs<FilterCriteria>> AllFilterChanged;
		/// <summary>
		/// Unlike AllFilterChanged, this event pairs a string with the criteria.
		/// </summary>
		event EventHandler<EventArgs<Tuple<string, FilterCriteria>>> FilterChanged;
		event EventHandler<EventArgs<FilterCriteria>> FilterRequested;
		event EventHandler<System.EventArgs> HistoryWindowRequested;
		event EventHandler<System.EventArgs> PreferencesWindowRequested;
		/// <summary>
		/// Track events carry sequences, so one action can add, remove or select several tracks at
		/// once.
		/// </summary>
		event EventHandler<EventArgs<IEnumerable<TrackInfoCommanderDecorator>>> TracksAdded;
		event EventHandler<EventArgs<IEnumerable<TrackInfoCommanderDecorator>>> TracksRemoved;
		event EventHandler<EventArgs<IEnumerable<TrackInfoCommanderDecorator>>> FilterTracksSelectionChanged;
		event EventHandler<EventArgs<IEnumerable<TrackInfoCommanderDecorator>>> PlaylistTracksSelectionChanged;
		event EventHandler<EventArgs<TrackInfoCommanderDecorator>> TrackPlayRequested;
		event EventHandler<System.EventArgs> ViewClosed;
		void UpdateAllCombo(FilterData filter);
		void UpdateAllCombo(string exceptComboName, FilterData filter);
		/// <summary>
		/// This member takes a Gtk ComboBox, which ties any implementation of the view to GTK
		/// widgets.
		/// </summary>
		void UpdateComboModel(ComboBox entry, FilterData filter);

		void ClearAllModel();
		void ClearAllComboModel();
	}
}
