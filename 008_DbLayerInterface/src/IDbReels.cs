/*
 * Declares reel records per player and bundle: insert, update, delete, reads, copying between
 * players, and reassigning records to a new player id.
 */
using System;
using System.Collections.Generic;
using DbLayer.DTO;

namespace DbLayer.Interface
{
    public interface IDbReels
    {
        void Insert(ReelRecordData reel);
        void Update(ReelRecordData reel);

        void Delete(Guid ReelRecordID);

        void DeleteForPlayer(Guid playerID);

        IEnumerable<ReelRecordData> GetReelRecords(Guid playerID, Guid bundleID);

        IEnumerable<ReelRecordData> GetReelRecordsByPlayer(Guid playerID);

        IEnumerable<ReelRecordData> GetAllReelRecords();

        /// <summary>
        /// append defaults to false in both copy methods; CopyFromPlayerByBundle also takes a list
        /// of bundle Guids.
        /// </summary>
        void CopyFromPlayer(Guid playerDestination, Guid playerSource, bool append = false);

        void CopyFromPlayerByBundle(Guid playerDestination, Guid playerSource, IList<Guid> bundles, bool append = false);

        void UpdatePlayerID(Guid oldPlayerID, Guid newPlayerID);
    }
}
