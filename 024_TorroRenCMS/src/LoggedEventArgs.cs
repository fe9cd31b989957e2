/*
 * Carries the authenticated CmsIdentity to Logged handlers together with the MustSave flag; a null
 * identity is rejected.
 */
using System;
using TorroRen.CMS.Authorization;

namespace TorroRen.CMS
{
    public class LoggedEventArgs : EventArgs
    {
        public CmsIdentity CmsIdentity { get; }

        public bool MustSave { get; }

        public LoggedEventArgs(CmsIdentity cmsIdentity, bool mustSave)
        {
            if (cmsIdentity == null)
            {
                throw new ArgumentNullException(nameof(cmsIdentity));
            }  

            CmsIdentity = cmsIdentity;
            MustSave = mustSave;
        }
    }
}
