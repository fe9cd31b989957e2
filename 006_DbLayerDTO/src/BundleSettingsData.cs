using System;
using System.Collections.Generic;
using System.Drawing;


namespace DbLayer.DTO
{
    public class BundleSettingsData : IBundleSettingsData
    {
        /// <summary>
        /// The two identifiers can be set only inside this class or a subclass, so through the
        /// interface they are read-only.
        /// </summary>
        public Guid SettingsId { get; protected set; }
        public Guid BundleId { get; protected set; }
        public string Name { get; set; }
        public bool Shuffle { get; set; }
        public bool Video { get; set; }
        public bool Public { get; set; }
        public bool Shared { get; set; }
        public BundleUpdatePeriods UpdatePeriod { get; set; }
        public IList<string> Tags { get; set; }
        public UInt32 UpdatesVolume { get; set; }
        public Bitmap Cover { get; set; }
        public UInt32 SimilarArtistTracksStep { get; set; }
        public string Notes { get; set; }
        public Guid CopyrightTypeId { get; set; }
        public Guid? ClientId { get; set; }

        public BundleSettingsData()
        {
            // new Guid() equals Guid.Empty, so the check in the playlist constructor passes and
            // that constructor generates a fresh id.
            SettingsId = new Guid();
            BundleId = Guid.Empty;
            Name = string.Empty;
            Notes = string.Empty;
            UpdatePeriod = BundleUpdatePeriods.OneMonth;
            Tags = new List<string>();
            // These defaults (10 and 3) differ from the full-argument constructor, where omitted
            // arguments give 0 for both.
            UpdatesVolume = 10;
            Cover = null;
            SimilarArtistTracksStep = 3;
        }

        public BundleSettingsData(Guid playlistId)
            :this()
        {
            BundleId = playlistId;
            if (SettingsId == Guid.Empty)
                SettingsId = Guid.NewGuid();
        }

        public BundleSettingsData(
            Guid settingsId,
            Guid playlistId,
            string name,
            bool shuffle,
            bool video,
            bool publicFlag,
            bool shared,
            BundleUpdatePeriods updatePeriod = BundleUpdatePeriods.OneMonth,
            UInt32 updatesVolume = 0,
            Bitmap cover = null,
            UInt32 similarArtistTracksStep = 0,
            Guid? clientId = default(Guid?))
        {
            if (name == null)
                name = string.Empty;
            SettingsId = settingsId;
            BundleId = playlistId;
            Name = name;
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

        public BundleSettingsData(IBundleSettingsData copyFrom)
            :this(copyFrom.SettingsId,
            copyFrom.BundleId,
            copyFrom.Name,
            copyFrom.Shuffle,
            copyFrom.Video,
            copyFrom.Public,
            copyFrom.Shared,
            copyFrom.UpdatePeriod,
            copyFrom.UpdatesVolume,
            copyFrom.Cover,
            copyFrom.SimilarArtistTracksStep,
            copyFrom.ClientId)
        {
            // Tags get a new list, so later edits to either object's list don't affect the other;
            // a null source keeps the empty list. Cover still points to the same Bitmap as the
            // source.
            if (copyFrom.Tags != null)
                Tags = new List<string>(copyFrom.Tags);
            Notes = copyFrom.Notes;
            CopyrightTypeId = copyFrom.CopyrightTypeId;
        }

        public override string ToString()
        {
            // Only the name and four of the flags are included.
            return "имя:" + Name + ",перемешивание:" + (Shuffle ? "да" : "нет") + ",видео:" + (Video ? "да" : "нет") + ",публичный:" + (Public ? "да" : "нет") + ",общий:" + (Shared ? "да" : "нет");
        }
    }
}
