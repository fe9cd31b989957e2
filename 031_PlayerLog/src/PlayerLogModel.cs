using System;
using System.Collections.Generic;
using System.Linq;
using Common.Logging;
using DbLayer.DTO;
using DbLayer.Interface;
using MediaBase.Core;

namespace PlayerLog
{
    /// <summary>
    /// Work log of one player: the event log entries of a date range, with downloaded tracks
    /// named "Artist - Title" from the mediabase.
    /// </summary>
    public class PlayerLogModel
    {
        private static readonly ILog Logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Code of a track download entry; its Data holds the track URN.
        /// </summary>
        private const int DownloadTrackEventCode = 90210;
        /// <summary>
        /// Text of the single placeholder row of an empty period; the view leaves the other
        /// cells of such a row blank.
        /// </summary>
        private const string MsgNoData = "Нет данных за выбранный период";

        private readonly IDatabase _db;
        private readonly MediaBaseClient _mediabase;

        public Guid PlayerId { get; private set; }

        public PlayerLogModel(IDatabase db, Guid playerId, MediaBaseClient mediabase)
        {
            _db = db;
            PlayerId = playerId;
            _mediabase = mediabase;
        }

        /// <summary>
        /// Entries from the start of dateFrom to the end of dateTo, newest first; an empty period
        /// gives one placeholder row.
        /// </summary>
        public List<EventLogData> GetProtocols(DateTime dateFrom, DateTime dateTo)
        {
            var protocols = _db.EventLog.GetPlayLogDataRange(PlayerId, dateFrom, dateTo).ToList();
            if (protocols.Count == 0)
            {
                protocols.Add(new EventLogData(PlayerId, string.Empty) { Data = MsgNoData });
                return protocols;
            }
            SetTrackNames(protocols);
            return protocols;
        }

        private void SetTrackNames(List<EventLogData> protocols)
        {
            if (_mediabase == null)
                return;

            var downloads = protocols.Where(x => x.Code == DownloadTrackEventCode).ToList();
            var ids = new HashSet<Guid>();
            foreach (var log in downloads)
            {
                Guid id;
                if (Guid.TryParse(log.Data, out id))
                    ids.Add(id);
            }
            if (ids.Count == 0)
                return;

            try
            {
                var tracks = _mediabase.GetTracks(ids.ToArray()).ToDictionary(x => x.Id);
                foreach (var log in downloads)
                {
                    Guid id;
                    if (Guid.TryParse(log.Data, out id) && tracks.ContainsKey(id))
                        log.DisplayName = string.Format("{0} - {1}", tracks[id].Artist, tracks[id].Title);
                }
            }
            catch (Exception ex)
            {
                // Without the mediabase the entries keep their URNs as text.
                Logger.Error("Track names of the work log are not loaded", ex);
            }
        }
    }
}
