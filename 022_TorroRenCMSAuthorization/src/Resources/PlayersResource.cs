/*
 * Grants or denies one player action, fixed at construction, by role: each check below only
 * denies, and anything that no check rejects is allowed.
 */
using System.Security.Claims;

namespace TorroRen.CMS.Authorization.Resources
{
    public class PlayersResource : IResource
    {
        private readonly string _actionName;

        public PlayersResource(string actionName)
        {
            _actionName = actionName;
        }

        public static class Actions
        {
            public const string Add = "Add";

            public const string Rename = "Rename";

            public const string Delete = "Delete";

            public const string UpdateNote = "UpdateNote";

            public const string DeleteNote = "DeleteNote";
        }

        public bool CheckAccess(ClaimsPrincipal principal)
        {
            // An Admin who is also a MusicEditor is still denied, because any matching role
            // denies.
            if (_actionName == Actions.Rename && principal.IsInRole(CmsRoles.MusicEditor))
            {
                return false;
            }

            if (_actionName == Actions.Delete)
            {
                if (principal.IsInRole(CmsRoles.Operator) || principal.IsInRole(CmsRoles.MusicEditor))
                {
                    return false;
                }
            }
            if (_actionName == Actions.UpdateNote || _actionName == Actions.DeleteNote)
            {
                // Literal role name, equal to CmsRoles.SuperAdmin.
                if (!principal.IsInRole("SuperAdmin"))
                {
                    return false;
                }
            }

            // Add, unknown action names and a null action all fall through to here.
            return true;
        }
    }
}
