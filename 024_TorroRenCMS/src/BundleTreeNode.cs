/*
 * Represents one playlist: its settings, the players linked to it and its ordered list of tracks.
 * The track list is loaded lazily through AppCMS.Bm.LoadDesigns. _Dirty marks pending changes:
 * adding or removing tracks sets it, which makes the next Designs read reload and re-sort the list
 * and lets Duration recompute its total. Whether the playlist is outdated is asked once from
 * PlaylistLastAdditionStateProvider and then cached.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using DbLayer.DTO;
using TorroRen.CMS.StateProviders;

namespace TorroRen.CMS
{
    /// <summary>
    /// Узел данных о плейлисте
    /// </summary>
    public class BundleTreeNode : BaseTreeNode
    {
        #region Fields

        /// <summary>
        /// Empty for playlists built with the default constructor. The full constructor replaces it
        /// with the query result, which readonly allows inside a constructor.
        /// </summary>
        private readonly Dictionary<Guid, string> _linkedPlayersList = new Dictionary<Guid, string>();

        private readonly List<DesignTreeNode> _Designs = new List<DesignTreeNode>();

        private Guid _BundleID;
        private const string BUNDLE_DEFAULT_NAME = "Плейлист";

        /// <summary>
        /// Set by AddDesign, DeleteDesigns and DeleteDesign when they change the list. Cleared by
        /// Update and by the Designs getter.
        /// </summary>
        private bool _Dirty;

        /// <summary>
        /// Null means the state provider has not been asked yet.
        /// </summary>
        private bool? _isPlaylistOutdated;

        #endregion Fields

        #region Constructors

        public BundleTreeNode() : base()
        {
            // A new playlist gets a fresh id, so it cannot collide with one already loaded.
            _BundleID = Guid.NewGuid();
            Name = BUNDLE_DEFAULT_NAME;
            Shuffle = true;
            Video = false;
        }

        public BundleTreeNode(Guid id, string name, bool shuffle, bool video, TimeSpan duration, bool isPublic)
        {
            _BundleID = id;
            _Name = name;
            Shuffle = shuffle;
            Video = video;
            _Duration = duration;
            // One players query per node. The playlist id is passed as its string form.
            _linkedPlayersList = AppCMS.Db.Players.GetPlayersByPlaylist(id.ToString());
            Public = isPublic;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets the linked players list
        /// </summary>
        public IDictionary<Guid, string> LinkedPlayersList
        {
            get { return _linkedPlayersList; }
        }

        public Guid BundleID
        {
            get { return _BundleID; }
        }

        public IList<DesignTreeNode> Designs
        {
            get
            {
                // An empty playlist counts as unloaded, so a playlist with no tracks reloads on
                // every read.
                if (_Dirty || _Designs.Count == 0)
                {
                    Update();
                    _Dirty = false;
                }

                return _Designs;
            }
        }

        public override TimeSpan Duration
        {
            get
            {
                // The sum is recomputed only while changes are pending; once
                // Update clears the flag, the last computed or loaded value is returned. Tracks of
                // 1000 and 2500 ms give 3.5 s.
                if (_Dirty)
                {
                    _Duration = TimeSpan.FromMilliseconds(
                        _Designs.Sum(
                            d => d.DesignData.DurationMs));
                }

                return _Duration;
            }
            set
            {
                // Any assignment throws. The value comes only from the constructor or from summing
                // the tracks.
                throw new AccessViolationException("Can't set duration");
            }
        }

        public bool Shuffle
        {
            get;
            set;
        }

        public bool Video
        {
            get;
            set;
        }

        public bool Public
        {
            get;
            set;
        }

        /// <summary>
        /// Плейлист устарел, надо напомнить клиенту об обновлении плейлиста.
        /// </summary>
        public bool IsPlaylistOutdated
        {
            get
            {
                // Проверяем значение, только один раз
                if (!_isPlaylistOutdated.HasValue)
                {
                    // Asked once per node. Later changes are not seen until a new node is built,
                    // for example by the next bundle refresh.
                    _isPlaylistOutdated = PlaylistLastAdditionStateProvider.IsPlaylistOutdated(BundleID, 30);
                }

                return _isPlaylistOutdated.Value;
            }
        }

        #endregion Properties

        #region Methods

        public void AddDesign(DesignTreeNode design)
        {
            _Designs.Add(design);

            // Stamps this playlist's id onto the track data, so adding a track also moves it into
            // this playlist.
            design.DesignData.BundleID = this.BundleID;

            _Dirty = true;
        }

        public void DeleteDesigns()
        {
            _Designs.Clear();
            _Dirty = true;
        }

        public int DeleteDesign(DesignTreeNode design)
        {
            // A track matches only when both DesignID and BundleID agree. Every match is removed,
            // and the count is returned.
            var result = _Designs.RemoveAll(d => d.DesignData.DesignID == design.DesignData.DesignID && d.DesignData.BundleID == design.DesignData.BundleID);

            if (result > 0)
            {
                // The dirty flag is set only when something was removed, so a call that misses
                // causes no reload.
                _Dirty = true;
            }

            return result;
        }

        public void Update()
        {
            AppCMS.Bm.LoadDesigns(this._BundleID);
            // Sorts ascending by BundleOrder. Tracks with orders 3, 1, 2 end up as 1, 2, 3.
            _Designs.Sort(
                (x, y) => x.DesignData.BundleOrder - y.DesignData.BundleOrder);
            _Dirty = false;
        }

        public string GetLinkedPlayersNames(int maxPlayers = 0)
        {
            var result = new System.Text.StringBuilder();
            // Names are sorted without regard to case. With five names and maxPlayers 3, the first
            // three sorted names are kept. With maxPlayers 0 or less, or with too few names, all
            // names are kept.
            var list = maxPlayers > 0 && LinkedPlayersList.Values.Count() > maxPlayers
                           ? LinkedPlayersList.Values.OrderBy(str => str, StringComparer.OrdinalIgnoreCase).Take(maxPlayers).ToList()
                           : LinkedPlayersList.Values.OrderBy(str => str, StringComparer.OrdinalIgnoreCase).ToList();

            if (maxPlayers > 0 && LinkedPlayersList.Values.Count() > maxPlayers)
                list.Add("\n......");

            foreach (var str in list)
            {
                result.AppendLine(str);
            }

            return result.ToString();
        }

        #endregion Methods
    }
}
