using System;
using System.Collections.Generic;
using System.Drawing;
using DbLayer.DTO;
using System.Linq;
using DbLayer.Interface;
using MediaBase.Core;

namespace BundleSettings
{
    /// <summary>
    /// Модель обеспечивает использование плейлистов в Mediabase.
    /// </summary>
    /// <remarks>Модель пополняет BundleSettingsData информацией необходимой для доступа к Mediabase.</remarks>
    public class BundleSettingsModel : BundleSettingsData, IDbSynchronized, IMediaBaseSynchronized
    {
        private Dictionary<Guid, string> _avalibleCopyrightTypes;

        /// <summary>
        /// Filled by ReadFromDb or the copy constructor; it is null when the model was built
        /// without a database.
        /// </summary>
        public Dictionary<Guid, string> AvalibleCopyrightTypes
        {
            get { return _avalibleCopyrightTypes; }
            private set { }
        }

        /// <summary>
        /// Maps ClientID to display name; null when the model was built without a database.
        /// </summary>
        public Dictionary<Guid, string> AvailableClients { get; private set; }

        /// <summary>
        /// Same as WriteToDb, so it does nothing when the model has no database.
        /// </summary>
        public void Save()
        {
            WriteToDb();
        }

        /// <summary>
        /// Доступные для использования теги.
        /// </summary>
        public IEnumerable<string> AvalibleTags
        {
            // Recomputed on each read; with no MediaBase client an empty list is returned instead
            // of a query.
            get
            {
                return MediaBase == null ? 
                    new List<string>() : 
                    MediaBase.GetDirectoryItems("Tags");
            }
        }

        #region Синхронизируемые объекты

        private readonly IDatabase _db;

        /// <summary>
        /// Обеспечивает связь с mediabase.
        /// </summary>
        public IMediaBaseClient MediaBase { get; private set; }
        
        #endregion

        #region Конструкторы

        /// <summary>
        /// Defaults used when the database has no settings row; SettingsId starts as Guid.Empty,
        /// which the public constructor checks after reading.
        /// </summary>
        private BundleSettingsModel()
        {
            MediaBase = null;

            SettingsId = default(Guid);
            BundleId = Guid.Empty;
            Name = string.Empty;
            Notes = string.Empty;
            UpdatePeriod = BundleUpdatePeriods.Week;
            Tags = new List<string>();
            UpdatesVolume = 10;
            Cover = null;
            SimilarArtistTracksStep = 3;
            CopyrightTypeId = Guid.Empty;
        }

        public BundleSettingsModel(Guid bundleId, IDatabase db, IMediaBaseClient mbClient)
            : this()
        {
            _db = db;

            MediaBase = mbClient;

            BundleId = bundleId;

            // Needs _db and BundleId set first, because it queries by BundleId and returns early
            // without a database.
            ReadFromDb();

            // Still empty when no settings row was found or there is no database, so a new id is
            // generated; nothing is stored until WriteToDb.
            if (SettingsId == Guid.Empty)
            {
                SettingsId = Guid.NewGuid();
            }
        }

        private BundleSettingsModel(Guid settingsId, IDatabase db, Guid bundleId, IMediaBaseClient mbClient, string name, bool shuffle, bool video, bool publicFlag, bool shared, BundleUpdatePeriods updatePeriod, uint updatesVolume, Bitmap cover, uint similarArtistTracksStep, Guid? clientId)
        {
            _db = db;

            MediaBase = mbClient;
            
            SettingsId = settingsId;
            BundleId = bundleId;
            Name = name ?? string.Empty;
            Shuffle = shuffle;
            Video = video;
            Public = publicFlag;
            Shared = shared;
            UpdatePeriod = updatePeriod;
            Tags = new List<string>();
            UpdatesVolume = updatesVolume;
            Cover = cover;
            SimilarArtistTracksStep = similarArtistTracksStep;
            ClientId = clientId;
        }

        public BundleSettingsModel(BundleSettingsModel copyFrom) : 
            this(copyFrom.SettingsId, copyFrom._db, copyFrom.BundleId, copyFrom.MediaBase, copyFrom.Name, copyFrom.Shuffle, copyFrom.Video, copyFrom.Public, copyFrom.Shared, copyFrom.UpdatePeriod, copyFrom.UpdatesVolume, copyFrom.Cover, copyFrom.SimilarArtistTracksStep, copyFrom.ClientId)
        {
            // A new list, so tag edits on the copy do not change the source; the two dictionaries
            // below are the same instances as the source's.
            Tags = copyFrom.Tags != null ? new List<string>(copyFrom.Tags) : new List<string>();
            Notes = copyFrom.Notes ?? string.Empty;
            CopyrightTypeId = copyFrom.CopyrightTypeId;
            _avalibleCopyrightTypes = copyFrom._avalibleCopyrightTypes;
            AvailableClients = copyFrom.AvailableClients;
        }

        #endregion

        public void ReadFromDb()
        {
            if (_db == null) return;

            var bundleSettings = _db.Bundles.GetBundleSettings(BundleId);

            if (bundleSettings != null)
            {
                SettingsId = bundleSettings.SettingsId;
                Name = bundleSettings.Name;
                Shuffle = bundleSettings.Shuffle;
                Video = bundleSettings.Video;
                Public = bundleSettings.Public;
                Shared = bundleSettings.Shared;
                UpdatePeriod = bundleSettings.UpdatePeriod;
                Tags = bundleSettings.Tags;
                UpdatesVolume = bundleSettings.UpdatesVolume;
                // A missing stored cover keeps the current Cover, which is null after the defaults
                // constructor.
                if (bundleSettings.Cover != null)
                {
                    Cover = bundleSettings.Cover;
                }
                SimilarArtistTracksStep = bundleSettings.SimilarArtistTracksStep;
                Notes = bundleSettings.Notes;
                CopyrightTypeId = bundleSettings.CopyrightTypeId;
                ClientId = bundleSettings.ClientId;
            }
            else
            {
                var bundleData = _db.Bundles.GetBundle(BundleId);
                if (bundleData != null)
                {
                    Name = bundleData.Name;
                    Shuffle = bundleData.Shuffle;
                    Video = bundleData.Video;
                    Public = bundleData.Public;
                    Shared = bundleData.Shared;
                    ClientId = bundleData.ClientId;
                }
            }

            // Loaded on every read, whichever branch ran; the new dictionary is a copy, so later
            // changes to the returned source are not seen here.
            _avalibleCopyrightTypes = new Dictionary<Guid, string>(_db.CopyrightTypes.GetCopyrightTypes());

            var clients = _db.Clients.GetClients().ToArray();

            // ToDictionary throws if two clients share a ClientID.
            AvailableClients = clients.ToDictionary(x => x.ClientID, x => x.DisplayName);
        }

        public void WriteToDb()
        {
            if (_db == null) return;

            _db.Bundles.SetBundleSettings(this);

            //Now we must to update all playlists for active players
            _db.Players.SetUpdatesPlaylistsForBundle(BundleId);
        }
    }
}
