/*
 * Declares play log storage per player: inserting PlayLog batches, reading the last play time and
 * history filtered by bundle, time span or page, and pruning by time. It also reads bundles, reels
 * and per-bundle player stats, rewrites URNs, and exposes DropKeys and AddKeys as a pair.
 */
#region using
using System;
using System.Collections.Generic;
using DbLayer.DTO;
#endregion

namespace DbLayer.Interface
{
    public interface IDbPlayLog
    {
        void SetUrnAsDesignId(Guid playerId, Dictionary<Guid, Guid> values);
        void BackupUrn(Guid playerId, Guid designId, Guid urn);

        void Insert(Guid playerId, IEnumerable<PlayLog> playLogs);

        long GetLastPlaytime(Guid playerId);

        IEnumerable<PlayLogData> GetPlayLogData();
        IEnumerable<PlayLogData> GetPlayLogData(Guid playerId, Guid bundleId);
        /// <summary>
        /// This overload takes its range as long values, like GetLastPlaytime, and returns
        /// PlayedTracks instead of PlayLogData.
        /// </summary>
        IEnumerable<PlayedTracks> GetPlayLogData(Guid playerId, long dateFrom, long dateTo);
        IEnumerable<PlayLogData> GetPlayLogData(Guid playerId, bool ascending, int fromLine, int numLines);
        
        IEnumerable<BundleData> GetReels();
        IEnumerable<BundleData> GetBundles(Boolean reel, Boolean archived);
        
        IEnumerable<PlayerLogStat> GetPlayers(Guid bundleId);

        void DeleteOldPlaylog(Int64 uptoTime);
        void DropKeys();
        void AddKeys();
    }
}
