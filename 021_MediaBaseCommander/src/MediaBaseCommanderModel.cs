/*
 * Holds one playlist's tracks in memory and lets a caller filter the media base, then add tracks
 * to or remove tracks from that playlist. The constructor loads the playlist through the client
 * and takes two copies of its track ids: `_oldTracks` stays as loaded and `_newTracks` follows
 * every add and remove. `IsChanged` and the added and removed counts compare these two lists. Each
 * add or remove also writes to `PlaylistHistory` and to the database's design records.
 * `FilterTracks` fills a separate result list, marking tracks that history shows as deleted
 * earlier.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DbLayer.Interface;
using MediaBase.Core;
using MediaBase.Core.Entities;
using MediaBase.Core.Extensions;
using PlaylistHistory;
using TrackInfoExCore;

namespace MediaBaseCommander
{
	internal class MediaBaseCommanderModel : IMediaBaseCommanderModel
	{
		public PlaylistHistoryCore PlaylistHistory { get; }
		private readonly MediaBaseClient _mbClient;
		private readonly FilterCriteria _defaultCriteria;

		/// <summary>
		/// The comparison depends on order, so adding a track and then removing it leaves the lists
		/// equal again and this returns false.
		/// </summary>
		public bool IsChanged => !Enumerable.SequenceEqual(_oldTracks, _newTracks);

		/// <summary>
		/// Counts the ids in the current list that no loaded id matches, duplicates included: old
		/// [A,B] and new [A,B,C] give 1; the reverse call gives removed tracks.
		/// </summary>
		public int AddedTracksCount => ExceptAll(_oldTracks, _newTracks).Count;

		public int RemovedTracksCount => ExceptAll(_newTracks, _oldTracks).Count;

		private readonly IDatabase _database;
		private readonly Guid _playlistId;

		/// <summary>
		/// The loaded snapshot is never changed after the constructor, so it stays the baseline for
		/// every change count.
		/// </summary>
		private readonly List<Guid> _oldTracks;
		private readonly List<Guid> _newTracks;

		private readonly List<TrackInfoCommanderDecorator> _playlistTracks;
		private readonly List<TrackInfoCommanderDecorator> _filteredTracks;

		public MediaBaseCommanderModel(IEnumerable<Guid> urns, Guid playlistIdGuid, IDatabase db, MediaBaseClient mb, FilterCriteria defaultCriteria = null)
		{
			_database = db;
			_playlistId = playlistIdGuid;
			_mbClient = mb;
			PlaylistHistory = new PlaylistHistoryCore(playlistIdGuid, db, _mbClient);
			_defaultCriteria = defaultCriteria;

			CurrentFilter = new FilterCriteria();

			_filteredTracks = new List<TrackInfoCommanderDecorator>();

			// This must run after `PlaylistHistory` is created, because `LoadPlaylist` asks it for
			// each track's last-added date.
			_playlistTracks = LoadPlaylist(urns);
			var tempTracks = _playlistTracks.Select(x => x.Id).ToList();
			_oldTracks = new List<Guid>(tempTracks);
			_newTracks = new List<Guid>(tempTracks);
		}

		private List<TrackInfoCommanderDecorator> LoadPlaylist(IEnumerable<Guid> urns)
		{
			var result = new List<TrackInfoCommanderDecorator>();
			// Empty ids are left out of the request only; the loop below still walks the original
			// sequence, so the result keeps the caller's order and any duplicate ids.
			var urnArray = urns.Where(x => x != Guid.Empty).ToArray();

			if (urnArray.Length == 0)
				return result;

			var tracks = _mbClient.GetTracks(urnArray);
			foreach (var urn in urns)
			{
				// A linear search per id matches returned tracks to requested ids, so the client's
				// return order does not matter.
				var track = tracks.FirstOrDefault(x => x.Id == urn);
				if (track != null)
				{
					// Tracks with this genre literal are dropped entirely, so they appear neither
					// in the playlist view nor in the change baseline.
					if (track.Genre != "Ролик")
					{
						var lastAdded = PlaylistHistory.LastAdded(track.Id);
						var trackDecorator = new TrackInfoCommanderDecorator(track, lastAdded);
						result.Add(trackDecorator);
					}
				}
				else
				{
					// An id the client did not return becomes a placeholder flagged `Broken` with
					// a default date, so it still shows and can be removed.
					var broken = new TrackInfoCommanderDecorator(new TrackInfo
					{
						Id = urn,
						Artist = "Error. Broken track",
						Title = "Error. Broken track",
					}, default(DateTime))
					{
						Broken = true,
					};
					result.Add(broken);
				}
			}

			return result;
		}

		/// <summary>
		/// Multiset difference: returns each element of `second` not matched by an unused
		/// occurrence in `first`; first [A,A,B] and second [A,B,B,C] give [B,C].
		/// </summary>
		private static List<Guid> ExceptAll(List<Guid> first, List<Guid> second)
		{
			var result = new List<Guid>();
			var firstDictionary = first.GroupBy(x => x)
				.ToDictionary(x => x.Key, y => y.Count());

			foreach (var guid in second)
			{
				var count = 0;
				// A count of zero means every occurrence in `first` has already been matched, so
				// this copy counts as extra.
				if (!firstDictionary.TryGetValue(guid, out count) || count == 0)
				{
					result.Add(guid);
					continue;
				}

				firstDictionary[guid] = count - 1;
			}

			return result;
		}

		/// <summary>
		/// Both lists are returned as copies, so callers cannot change the model's internal lists.
		/// </summary>
		public IList<TrackInfoCommanderDecorator> PlaylistTracks => new List<TrackInfoCommanderDecorator>(_playlistTracks);

		public IList<TrackInfoCommanderDecorator> FilteredTracks => new List<TrackInfoCommanderDecorator>(_filteredTracks);

		public FilterCriteria CurrentFilter { get; set; }

		public FilterData CurrentFilterData
		{
			get
			{
				// Every read merges the default criteria into `CurrentFilter` before querying, so
				// the getter changes the current filter.
				if (_defaultCriteria != null)
					CurrentFilter.SyncFilterCriteria(_defaultCriteria);
				return _mbClient.GetFilterData(CurrentFilter);
			}
		}

		public void FilterTracks()
		{
			_filteredTracks.Clear();
			// The matching total is fetched first, and then one request with offset 0 asks for
			// exactly that many, so all matches arrive at once; a count of zero or less leaves the
			// result empty.
			var count = _mbClient.Count(CurrentFilter);
			if (count <= 0)
				return;

			CurrentFilter.Offset = 0;
			CurrentFilter.Count = count;

			foreach (var track in _mbClient.Filter(CurrentFilter).Where(track => track.Genre != "Ролик").Select(track => new TrackInfoCommanderDecorator(track, default(DateTime))))
			{
				// Tracks that history shows as deleted from this playlist carry their last
				// deletion date and a flag.
				if (PlaylistHistory.WasDeleted(track.Id))
				{
					track.ActionDate = PlaylistHistory.LastDeleted(track.Id);
					track.WasDeleted = true;
				}
				_filteredTracks.Add(track);
			}
		}

		public void AddTrack(TrackInfoCommanderDecorator trackInfo)
		{
			// Ids already in the playlist are ignored, so adding twice records no second history
			// entry or design.
			if (_playlistTracks.Any(x => x.Id == trackInfo.Id))
				return;

			// Only the date part of local time is stored as the action date.
			trackInfo.ActionDate = DateTime.Now.Date;
			PlaylistHistory.AddTrack(trackInfo.Track);
			_playlistTracks.Add(trackInfo);

			DesignUtils.DesignUtils.CheckAndCreateDesign(_database, trackInfo.Track, _playlistId);

			_newTracks.Add(trackInfo.Id);
		}

		public void RemoveTrack(TrackInfoCommanderDecorator trackInfo)
		{
			// Removal is skipped when no playlist entry has this id.
			if (_playlistTracks.All(x => x.Id != trackInfo.Id))
				return;

			PlaylistHistory.RemoveTrack(trackInfo.Track);
			_playlistTracks.Remove(trackInfo);
			_database.Designs.DeleteSingleDesignByUrn(_playlistId, trackInfo.Id);

			// `List.Remove` drops only the first matching id, which keeps duplicate counts right
			// for `ExceptAll`.
			_newTracks.Remove(trackInfo.Id);
		}
	}
}
