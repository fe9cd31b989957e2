/*
 * Contract for bundle settings: callers can read and write every member except SettingsId and
 * BundleId, which they can only read.
 */
using System;
using System.Collections.Generic;
using System.Drawing;


namespace DbLayer.DTO
{
    public interface IBundleSettingsData
    {
        Guid SettingsId { get; }

        Guid BundleId { get; }

        string Name { get; set; }

        bool Shuffle { get; set; }

        bool Video { get; set; }

        bool Public { get; set; }

        bool Shared { get; set; }

        BundleUpdatePeriods UpdatePeriod { get; set; }

        /// <summary>
        /// The whole list can be replaced, even with null, and BundleSettingsData's copy
        /// constructor allows for that.
        /// </summary>
        IList<string> Tags { get; set; }

        UInt32 UpdatesVolume { get; set; }

        Bitmap Cover { get; set; }

        UInt32 SimilarArtistTracksStep { get; set; }

        string Notes { get; set; }

        Guid CopyrightTypeId { get; set; }

        Guid? ClientId { get; set; }
    }
}
