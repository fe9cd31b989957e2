/*
 * Reports a playlist as outdated when its last added design is more than 30 days old by calendar
 * date. With no design at all, it is not outdated.
 */
namespace TorroRen.CMS.StateProviders { 
    using System;
    
    internal class PlaylistLastAdditionStateProvider {
        private const int DefaultOutdateWarningDays = 30;

        public static bool IsPlaylistOutdated(Guid bundleId, int outdateWarningDays = DefaultOutdateWarningDays) {
            var lastAddedDesignDate = AppCMS.Db.Designs.LastAddedDesignDate(bundleId);
            return lastAddedDesignDate.HasValue  &&  (DateTime.Now.Date - lastAddedDesignDate.Value.Date) .Days > outdateWarningDays;
        }
    }
}
