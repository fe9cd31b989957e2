/*
 * Keeps an in-memory record of when each track was added to or deleted from one playlist, keyed by
 * track id. The constructor reads the playlist's stored deletion and addition dates from the
 * database and resolves the track ids to TrackInfo objects through the media client. It then
 * replays deletions first, then additions, into a dictionary of PlaylistHistoryEntry objects.
 * Query methods filter an entry's action list by kind and compare the last recorded dates to
 * decide whether a track counts as added or deleted. AddTrack and RemoveTrack append further
 * actions, stamped with a given date or the current time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DbLayer.Interface;
using MediaBase.Core;
using MediaBase.Core.Entities;

namespace PlaylistHistory
{
    public class PlaylistHistoryEntry
    {
        #region Properties

        public TrackInfo Track { get; private set; }
        public List<KeyValuePair<DateTime, PlaylistHistoryCore.PlaylistHistoryAction>> History { get; set; }

        #endregion

        #region Constructors

        public PlaylistHistoryEntry(TrackInfo track, List<KeyValuePair<DateTime, PlaylistHistoryCore.PlaylistHistoryAction>> history = null)
        {
            Track = track;
            // A null history becomes an empty list, so the write methods can append to History
            // right away.
            History = history ?? new List<KeyValuePair<DateTime, PlaylistHistoryCore.PlaylistHistoryAction>>();
        }

        #endregion
    }

    public class PlaylistHistoryCore
    {
        #region Enums

        /// <summary>
        ///     History action
        /// </summary>
        public enum PlaylistHistoryAction
        {
            /// <summary>
            ///     Track was added to playlist
            /// </summary>
            Added,

            /// <summary>
            ///     Track was deleted from the playlist
            /// </summary>
            Deleted
        }

        #endregion

        #region Private

        /// <summary>
        /// Maps track id to its entry. The constructor and the write methods create an entry the
        /// first time they see an id.
        /// </summary>
        private Dictionary<Guid, PlaylistHistoryEntry> _history;

        #endregion

        #region Public

        /// <summary>
        ///     Compares history actions
        /// </summary>
        /// <param name="a">Action</param>
        /// <param name="b">Action</param>
        public static int ComparePlaylistHistoryAction(PlaylistHistoryCore.PlaylistHistoryAction a, PlaylistHistoryCore.PlaylistHistoryAction b)
        {
            var result = 0;

            if (a != b)
            {
                // Added orders before Deleted: (Added, Deleted) gives -1, (Deleted, Added) gives
                // 1, and equal actions give 0.
                result = a == PlaylistHistoryCore.PlaylistHistoryAction.Added ? -1 : 1;
            }

            return result;
        }

        #endregion

        #region Get history

        public IDictionary<Guid, PlaylistHistoryEntry> History
        {
            get
            {
                return _history ?? (_history = new Dictionary<Guid, PlaylistHistoryEntry>(_history));
            }
        }

        public IList<DateTime> GetTrackAdditionHistory(Guid trackId)
        {
            if (_history.ContainsKey(trackId))
            {
                // Returns the Added dates in the order they were appended, not sorted by time, as
                // a read-only list. An unknown id yields an empty list.
                return _history[trackId].History.Where(historyAction => (historyAction.Value == PlaylistHistoryAction.Added)).Select(action => action.Key).ToList().AsReadOnly();
            }

            return new List<DateTime>().AsReadOnly();
        }

        public IList<DateTime> GetTrackDeletionHistory(Guid trackId)
        {
            if (_history.ContainsKey(trackId))
            {
                return _history[trackId].History.Where(historyAction => (historyAction.Value == PlaylistHistoryAction.Deleted)).Select(action => action.Key).ToList().AsReadOnly();
            }

            return new List<DateTime>().AsReadOnly();
        }

        public bool WasDeleted(Guid trackId)
        {
            var deletedDates = GetTrackDeletionHistory(trackId);
            // "Last" here means last appended, not latest in time. With no additions, LastAdded is
            // DateTime.MinValue, so any recorded deletion makes this true. For example, added at
            // 10:00 then deleted at 11:00 gives true. Equal dates give false both here and in
            // WasAdded.
            return deletedDates.Any() && LastDeleted(trackId) > LastAdded(trackId);
        }

        public bool WasAdded(Guid trackId)
        {
            var addedDates = GetTrackAdditionHistory(trackId);
            // With no deletions, LastDeleted is DateTime.MinValue, so any addition dated after it
            // makes this true.
            return addedDates.Any() && LastDeleted(trackId) < LastAdded(trackId);
        }

        public DateTime LastDeleted(Guid trackId)
        {
            var deletedDates = GetTrackDeletionHistory(trackId);
            // LastOrDefault on an empty list yields DateTime.MinValue, which WasDeleted and
            // WasAdded rely on for the never-happened case.
            return deletedDates.LastOrDefault();
        }

        public DateTime LastAdded(Guid trackId)
        {
            var addedDates = GetTrackAdditionHistory(trackId);
            return addedDates.LastOrDefault();
        }

        #endregion

        #region Write history

        public void AddTrack(TrackInfo track, DateTime date = default(DateTime))
        {
            if (track == null)
            {
                return;
            }

            if (!_history.ContainsKey(track.Id))
            {
                _history.Add(track.Id, new PlaylistHistoryEntry(track));
            }

            // The default date (DateTime.MinValue) stands for "now", so an explicitly passed
            // MinValue is also replaced by DateTime.Now.
            _history[track.Id].History.Add(date != DateTime.MinValue ? new KeyValuePair<DateTime, PlaylistHistoryAction>(date, PlaylistHistoryAction.Added) : new KeyValuePair<DateTime, PlaylistHistoryAction>(DateTime.Now, PlaylistHistoryAction.Added));
        }

        public void RemoveTrack(TrackInfo track)
        {
            if (track == null)
            {
                return;
            }
            if (!_history.ContainsKey(track.Id))
            {
                _history.Add(track.Id, new PlaylistHistoryEntry(track));
            }

            _history[track.Id].History.Add(new KeyValuePair<DateTime, PlaylistHistoryAction>(DateTime.Now, PlaylistHistoryAction.Deleted));
        }

        /// <summary>
        /// Keeps the stored deletion date when the constructor replays database history, unlike the
        /// public overload, which stamps DateTime.Now.
        /// </summary>
        private void RemoveTrack(TrackInfo track, DateTime deletionDate)
        {
            if (track == null)
            {
                return;
            }

            if (!_history.ContainsKey(track.Id))
            {
                _history.Add(track.Id, new PlaylistHistoryEntry(track));
            }

            _history[track.Id].History.Add(new KeyValuePair<DateTime, PlaylistHistoryAction>(deletionDate, PlaylistHistoryAction.Deleted));
        }

        #endregion

        public PlaylistHistoryCore(Guid playlistId, IDatabase db, MediaBaseClient mbClient)
        {
            _history = new Dictionary<Guid, PlaylistHistoryEntry>();
            IEnumerable<KeyValuePair<Guid, DateTime>> deletedTracks = db.Designs.GetPlaylistDeletionHistoryByBundle(playlistId);
            IEnumerable<KeyValuePair<Guid, DateTime>> addedTracks = db.Designs.GetPlaylistAdditionHistoryByBundle(playlistId);

            var addedTrackEntries = addedTracks as IList<KeyValuePair<Guid, DateTime>> ?? addedTracks.ToList();
            var removedTracksEntries = deletedTracks as IList<KeyValuePair<Guid, DateTime>> ?? deletedTracks.ToList();

            // Ids may repeat across or within the two lists; they are passed to GetTracks
            // unchanged.
            Guid[] trackIds = addedTrackEntries.Concat(removedTracksEntries).Select(x => x.Key).ToArray();
            if (!trackIds.Any())
            {
                // With no stored history, the media client is never called and the dictionary
                // stays empty.
                return;
            }
            TrackInfo[] tracks = mbClient.GetTracks(trackIds);
            // Deletions are replayed before additions, so in each entry every loaded Deleted
            // action precedes every loaded Added action. The Last* lookups therefore reflect list
            // order only within each action kind. An id missing from tracks gives null, which the
            // write methods ignore, so that history is dropped.
            foreach (var removed in removedTracksEntries)
            {
                RemoveTrack(tracks.FirstOrDefault(x => (x.Id == removed.Key)), removed.Value);
            }

            foreach (var added in addedTrackEntries)
            {
                AddTrack(tracks.FirstOrDefault(x => (x.Id == added.Key)), added.Value);
            }
        }
    }
}
