/*
 * Declares reads and writes over bundles carried as BundleData; reels come back as BundleData too,
 * through GetReels, GetReelsByZone and GetReelByUrn. Single-field updates each take the bundle
 * Guid plus the new value. Settings go through their own get and set pair, and a cleanup group
 * lists, counts or deletes bundles.
 */
#region using
using System;
using System.Collections.Generic;
using DbLayer.DTO;
#endregion


namespace DbLayer.Interface
{
    public interface IDbBundles
    {
        IEnumerable<BundleData> GetBundles();
        IEnumerable<BundleData> GetAllBundles(Guid playerId);
        IEnumerable<BundleData> GetReels();
        IEnumerable<BundleData> GetReelsByZone(Guid zoneId);
        BundleData GetBundle(Guid bundleId);
        BundleData GetReelByUrn(string urn);
        IEnumerable<BundlePlayLogData> GetBundlesPlayLogData(IEnumerable<Guid> bundlesIds);
        void BatchInsert(IEnumerable<BundleData> bundles);
        void Insert(Guid bundleId, string name, bool isReel);
        void Insert(BundleData bundle);
        void Insert(Guid bundleId, string name);
        void InsertReel(Guid bundleId, string name);
        void Delete(Guid bundleId);
        void UpdateName(Guid bundleId, string name);
        void UpdateShuffle(Guid bundleId, Boolean shuffle);
        void UpdateVideo(Guid bundleId, Boolean video);
        void UpdateArchive(Guid bundleId, Boolean archived);
        /// <summary>
        /// The @ prefix lets the C# keyword public serve as the parameter name.
        /// </summary>
        void UpdatePublic(Guid bundleId, Boolean @public);

        /// <summary>
        /// Duration is an unsigned millisecond count, so a negative value cannot be passed.
        /// </summary>
        void UpdateDuration(Guid bundleId, uint milliseconds);
        BundleSettingsData GetBundleSettings(Guid bundleId);
        /// <summary>
        /// Accepts the IBundleSettingsData interface while GetBundleSettings returns the concrete
        /// BundleSettingsData, so any implementation can be written.
        /// </summary>
        void SetBundleSettings(IBundleSettingsData bundleSettings);

        IEnumerable<Guid> GetBundlesToUpdate();
        void DeleteUnusedBundles();
        int CountUnusedBundles();
    }
}
