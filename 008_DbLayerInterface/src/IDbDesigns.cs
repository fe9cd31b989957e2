/*
 * Declares storage for designs, read as DesignData or Design and grouped by bundle, zone-loop spot
 * or player. Designs are also looked up by id, URN or file hash. Writes cover single and batch
 * inserts, moving to another bundle, reordering, URN updates and several deletes. Two playlist
 * history queries return pairs of Guid and DateTime.
 */
using System;
using System.Collections.Generic;
using DbLayer.DTO;

namespace DbLayer.Interface
{
    public interface IDbDesigns
    {
        IEnumerable<DesignData> GetAllDesigns();
        IEnumerable<DesignData> GetDesigns(IEnumerable<Guid> designsId);
        /// <summary>
        /// URNs are passed as Guids here and in the delete methods, while GetURN returns and
        /// GetDesignByURN takes a string.
        /// </summary>
        IEnumerable<DesignPlayLogData> GetDesignsPlayLogData(IList<Guid> urns);
        IEnumerable<Design> GetDesignsByPlayer(Guid playerID);
        IEnumerable<DesignData> GetDesignsDataByPlayer(Guid playerID);
        IEnumerable<DesignData> GetDesigns(Guid zoneLoopSpotID);
        string GetURN(Guid DesignID);
        DesignData GetDesignByHash(string fileHash);
        DesignData GetDesignByURN(string urn);
        IEnumerable<DesignData> GetDesignsByBundle(Guid BundleID);
        IEnumerable<KeyValuePair<Guid, DateTime>> GetPlaylistDeletionHistoryByBundle(Guid playlistId);
        IEnumerable<KeyValuePair<Guid, DateTime>> GetPlaylistAdditionHistoryByBundle(Guid playlistId);
        void Insert(DesignData design);
        void BatchInsert(IEnumerable<DesignData> designs);
        void UpdateBundle(DesignData design, Guid newBundle);
        
        void UpdateOrder(List<DesignData> listToUpdate);
        
        void DeleteDesign(DesignData design);

        void DeleteOldDesigns(Guid bundleID, uint num);

        void DeleteDesignByUrn(Guid bundleId, Guid urn);
        
        void DeleteSingleDesignByUrn(Guid bundleId, Guid urn);
        
        void UpdateURN(Design design);

        /// <summary>
        /// Returns a nullable DateTime, so callers must handle a null result.
        /// </summary>
        DateTime? LastAddedDesignDate(Guid bundleId);
    }
}
