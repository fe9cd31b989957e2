/*
 * Wraps another IDbBundles and adds an event-log entry for single-bundle changes. Reads and bulk
 * operations pass straight through. Each logged write calls the inner repository first and then
 * fetches the bundle again with GetBundle, so the message shows the stored row after the change.
 * Delete does the fetch before deleting. When the fetch returns null, nothing is logged. Entries
 * are written through the LogRepository base, created with the Bundles event source and the given
 * IDbUserEventLogs.
 */
using System;
using System.Collections.Generic;
using DbLayer.DTO;
using DbLayer.Interface;

namespace CMSMySQLLayer.Logging
{
    class LogDbBundles : LogRepository, IDbBundles
    {
        /// <summary>
        /// Every call is forwarded to this inner repository, and every database access, the
        /// follow-up GetBundle reads included, goes through it.
        /// </summary>
        private readonly IDbBundles _dbBundles;

        public LogDbBundles(IDbUserEventLogs dbUserEventLogs, IDbBundles dbBundles) : base(CmsEventSource.Bundles, dbUserEventLogs)
        {
            _dbBundles = dbBundles;
        }

        public IEnumerable<BundleData> GetBundles()
        {
            return _dbBundles.GetBundles();
        }

        public IEnumerable<BundlePlayLogData> GetBundlesPlayLogData(IEnumerable<Guid> bundlesIds)
        {
            return _dbBundles.GetBundlesPlayLogData(bundlesIds);
        }

        public IEnumerable<BundleData> GetAllBundles(Guid playerId)
        {
            return _dbBundles.GetAllBundles(playerId);
        }

        public IEnumerable<BundleData> GetReels()
        {
            return _dbBundles.GetReels();
        }

        public IEnumerable<BundleData> GetReelsByZone(Guid zoneId)
        {
            return _dbBundles.GetReelsByZone(zoneId);
        }

        public BundleData GetBundle(Guid bundleId)
        {
            return _dbBundles.GetBundle(bundleId);
        }

        public BundleData GetReelByUrn(string urn)
        {
            return _dbBundles.GetReelByUrn(urn);
        }

        /// <summary>
        /// Passes through with no log entry, and so do both Insert overloads below,
        /// DeleteUnusedBundles and every read method.
        /// </summary>
        public void BatchInsert(IEnumerable<BundleData> bundles)
        {
            _dbBundles.BatchInsert(bundles);
        }

        public void Insert(Guid bundleId, string name, bool isReel)
        {
            _dbBundles.Insert(bundleId, name, isReel);
        }

        public void Insert(BundleData bundle)
        {
            _dbBundles.Insert(bundle);
        }

        /// <summary>
        /// Costs two calls on the inner repository: the insert, then GetBundle to build the
        /// message. If the bundle cannot be read back, the insert still stands but nothing is
        /// logged.
        /// </summary>
        public void Insert(Guid bundleId, string name)
        {
            _dbBundles.Insert(bundleId, name);
            BundleData bundle = _dbBundles.GetBundle(bundleId);
            if (bundle != null)
                Log($"Добавлен плейлист: {bundle}");
        }

        /// <summary>
        /// Follows the same insert-then-read pattern as Insert(Guid, string), and logs the same
        /// message text.
        /// </summary>
        public void InsertReel(Guid bundleId, string name)
        {
            _dbBundles.InsertReel(bundleId, name);
            BundleData bundle = _dbBundles.GetBundle(bundleId);
            if (bundle != null)
                Log($"Добавлен плейлист: {bundle}");
        }

        public void Delete(Guid bundleId)
        {
            // Read before the delete, because afterwards GetBundle would have no row to return and
            // the entry could not describe the removed bundle.
            BundleData bundle = _dbBundles.GetBundle(bundleId);
            _dbBundles.Delete(bundleId);
            if (bundle != null)
                Log($"Удален плейлист: {bundle}");
        }

        /// <summary>
        /// Every Update method from here on has the same shape: write, read back, then log a
        /// message that names the changed field and includes the bundle's string form.
        /// </summary>
        public void UpdateName(Guid bundleId, string name)
        {
            _dbBundles.UpdateName(bundleId, name);
            BundleData bundle = _dbBundles.GetBundle(bundleId);
            if (bundle != null)
                Log($"Обновлено имя плейлиста: {bundle}");
        }

        public void UpdateShuffle(Guid bundleId, bool shuffle)
        {
            _dbBundles.UpdateShuffle(bundleId, shuffle);
            BundleData bundle = _dbBundles.GetBundle(bundleId);
            if (bundle != null)
                Log($"Обновлен флаг \"перемешивание\" плейлиста: {bundle}");
        }

        public void UpdateVideo(Guid bundleId, bool video)
        {
            _dbBundles.UpdateVideo(bundleId, video);
            BundleData bundle = _dbBundles.GetBundle(bundleId);
            if (bundle != null)
                Log($"Обновлен флаг \"видео\" плейлиста: {bundle}");
        }

        public void UpdateArchive(Guid bundleId, bool archived)
        {
            _dbBundles.UpdateArchive(bundleId, archived);
            BundleData bundle = _dbBundles.GetBundle(bundleId);
            if (bundle != null)
                Log($"Обновлен флаг \"архив\" плейлиста: {bundle}");
        }

        public void UpdatePublic(Guid bundleId, bool @public)
        {
            _dbBundles.UpdatePublic(bundleId, @public);
            BundleData bundle = _dbBundles.GetBundle(bundleId);
            if (bundle != null)
                Log($"Обновлен флаг \"публичный\" плейлиста: {bundle}");
        }

        public void UpdateDuration(Guid bundleId, uint milliseconds)
        {
            _dbBundles.UpdateDuration(bundleId, milliseconds);
            BundleData bundle = _dbBundles.GetBundle(bundleId);
            if (bundle != null)
                Log($"Обновлена продолжительность плейлиста: {bundle}");
        }

        public BundleSettingsData GetBundleSettings(Guid bundleId)
        {
            return _dbBundles.GetBundleSettings(bundleId);
        }

        /// <summary>
        /// Logs without any read-back or null check, using the string form of the passed object.
        /// </summary>
        public void SetBundleSettings(IBundleSettingsData bundleSettings)
        {
            _dbBundles.SetBundleSettings(bundleSettings);
            // The explicit cast needs a BundleSettingsData. Any other IBundleSettingsData makes it
            // throw InvalidCastException after the settings have already been saved.
            Log($"Обновлены настройки плейлиста: {(BundleSettingsData)bundleSettings}");
        }

        public IEnumerable<Guid> GetBundlesToUpdate()
        {
            return _dbBundles.GetBundlesToUpdate();
        }

        /// <summary>
        /// Removes bundles in bulk with no log entry, so these deletions leave no per-bundle
        /// record.
        /// </summary>
        public void DeleteUnusedBundles()
        {
            _dbBundles.DeleteUnusedBundles();
        }

        public int CountUnusedBundles()
        {
            return _dbBundles.CountUnusedBundles();
        }
    }
}
