/*
 * Allows user-account actions, ViewLogs included, only to SuperAdmin; the factory creates it
 * without an action, so every action gets the same answer.
 */
using System.Security.Claims;

namespace TorroRen.CMS.Authorization.Resources
{
    public class UserAccountsResource : IResource
    {
        public static class Actions
        {
            public const string Add = "Add";

            public const string Update = "Update";

            public const string Delete = "Delete";

            public const string ViewLogs = "ViewLogs";
        }

        public bool CheckAccess(ClaimsPrincipal principal)
        {
            if (principal.IsInRole(CmsRoles.SuperAdmin))
            {
                return true;
            }

            return false;
        }
    }
}
