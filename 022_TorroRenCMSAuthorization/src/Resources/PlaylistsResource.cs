/*
 * Denies every playlist action to Operator and allows all other principals, including those with
 * no role; no action name is passed in, so Actions only names the operations.
 */
using System.Security.Claims;

namespace TorroRen.CMS.Authorization.Resources
{
    public class PlaylistsResource : IResource
    {
        public static class Actions
        {
            public const string Add = "Add";

            public const string Settings = "Settings";

            public const string Edit = "Edit";

            public const string Delete = "Delete";
        }

        public bool CheckAccess(ClaimsPrincipal principal)
        {
            if (principal.IsInRole(CmsRoles.Operator))
            {
                return false;
            }

            return true;
        }
    }
}
