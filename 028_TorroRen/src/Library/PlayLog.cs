/*
 * Records one play event: which item, in which bundle, and when, set once through the constructor.
 */
using System;

namespace TorroRen.Library
{
    public class PlayLog : TorroRen.Entities.IPlayLog
    {
        public Guid URN { get; private set; }
        public Guid BundleId { get; private set; }
        public DateTime Played { get; private set; }

        /// <summary>
        /// The bundle ID comes first, then the URN.
        /// </summary>
        public PlayLog(Guid bundleId, Guid urn, DateTime played)
        {
            BundleId = bundleId;
            URN = urn;
            Played = played;
        }
    }
}
