/*
 * Keeps an in-memory table of playlist nodes keyed by BundleID, filled from AppCMS.Db.Bundles and
 * refreshed at most once every five minutes unless a refresh is forced. The constructor forces the
 * first load. LoadDesigns fills a known playlist's track list from AppCMS.Db.Designs. Console-made
 * playlists can be added and removed by hand, but they only live until the next refresh replaces
 * the table.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;

using DbLayer.DTO;
using NLog;

namespace TorroRen.CMS
{
    /// <summary>
    /// Класс, отвечающий за работу с текущим списком плейлистов
    /// </summary>
    public class BundleManager
    {
        #region Fields
        readonly Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Rebuilt as a new dictionary on every refresh, so nodes registered through AddBundle
        /// since the last load are dropped.
        /// </summary>
        private Dictionary<Guid, BundleTreeNode> _Bundles = new Dictionary<Guid, BundleTreeNode>();

        /// <summary>
        /// Starts at the default DateTime (year 1), so the first unforced call is already more than
        /// five minutes late and loads.
        /// </summary>
        private DateTime lastUpdate = new DateTime();
        #endregion Fields

        #region Properties

        public IEnumerable<BundleTreeNode> Bundles
        {
            // A live view of the dictionary values, but a refresh swaps in a new dictionary, so a
            // view taken earlier keeps showing the old nodes.
            get { return _Bundles.Values; }
        }

        #endregion Properties

        #region Constructors

        public BundleManager()
        {
            UpdateBundles(true);
        }

        #endregion Constructors

        #region Methods

        public void UpdateBundles(bool forceUpdate = false)
        {
            try
            {
                // Обновление раз в 5 минут - 300 000 мс
                if ((DateTime.Now - lastUpdate) > TimeSpan.FromMinutes(5) || forceUpdate)
                {
                    _logger.Info("Обновление плейлистов...");
                    _logger.Debug("UpdateBundles (lastUpdate = {0}-{1}, force update = {2})", 
                        lastUpdate.ToShortDateString(), lastUpdate.ToShortTimeString(), forceUpdate);
                    // The table is replaced before loading. If LoadBundles raises a DbException
                    // partway through, the partly filled table stays in place and lastUpdate is
                    // not advanced, so the next call tries again.
                    _Bundles = new Dictionary<Guid, BundleTreeNode>();

                    LoadBundles();
                    _logger.Info("Обновление плейлистов завершено");
                    _logger.Debug("UpdateBundles done");

                    lastUpdate = DateTime.Now;
                }
                else
                {
                    _logger.Debug("Skip UpdateBundles, lastUpdate = {0}-{1}", 
                        lastUpdate.ToShortDateString(), lastUpdate.ToShortTimeString());
                }
            }
            catch (DbException ex)
            {
                // Only database errors are reported here. Any other exception leaves
                // UpdateBundles.
                AppCMS.ReportError(ex, false);
            }
        }

        public void LoadDesigns(Guid bundleID)
        {
            _logger.Debug("LoadDesigns for bundle {0}", bundleID);
            // Clearing first keeps a repeated load from duplicating tracks in the node.
            if (_Bundles.ContainsKey(bundleID))
            {
                _logger.Debug("Clearing designs for bundle {0}", bundleID);
                _Bundles[bundleID].DeleteDesigns();
            }

            var Designs = AppCMS.Db.Designs.GetDesignsByBundle(bundleID).ToList();
            _logger.Debug("Loading {0} designs for bundle {1}", Designs.Count, bundleID);
            foreach (var design in Designs)
                _Bundles[design.BundleID].AddDesign(new DesignTreeNode(design));
            _logger.Debug("LoadDesigns for bundle {0} done", bundleID);
        }

        /// <summary>
        /// Registers a playlist created in the console, so its tracks load and save like those of
        /// the playlists read from the database.
        /// </summary>
        public void AddBundle(BundleTreeNode bundle)
        {
            // The indexer replaces any node already stored under the same id instead of throwing.
            _Bundles[bundle.BundleID] = bundle;
        }

        /// <summary>
        /// Forgets a playlist deleted in the console, so the list no longer shows it.
        /// </summary>
        public void RemoveBundle(Guid bundleID)
        {
            _Bundles.Remove(bundleID);
        }

        public BundleTreeNode GetBundleByID(Guid bundleID)
        {
            // Returns null for an id not in the table, for example one removed through
            // RemoveBundle.
            return !_Bundles.ContainsKey(bundleID) ? null : _Bundles[bundleID];
        }

        protected virtual void LoadBundles()
        {
            var bundles = AppCMS.Db.Bundles.GetBundles().ToList();

            var msg = string.Format("Найдено {0} плейлистов, идёт загрузка...", bundles.Count);
            _logger.Info(msg);

            _logger.Debug("Loaded {0} bundles", bundles.Count);
            // Each BundleTreeNode built here runs its own linked-players query in its constructor,
            // so N playlists mean N extra queries.
            foreach (var treeNode in bundles.Select(bundle => new BundleTreeNode(bundle.BundleID, bundle.Name, bundle.Shuffle, bundle.Video, bundle.Duration, bundle.Public)))
            {
                // Dictionary.Add throws ArgumentException on a repeated BundleID. That is not a
                // DbException, so it escapes the catch in UpdateBundles.
                _Bundles.Add(treeNode.BundleID, treeNode);
            }
        }

        #endregion Methods
    }
}
