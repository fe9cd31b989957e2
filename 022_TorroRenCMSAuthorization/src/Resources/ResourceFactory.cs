/*
 * Maps a resource name to its access rule by exact, case-sensitive match; only PlayersResource
 * receives the action.
 */
using System;

namespace TorroRen.CMS.Authorization.Resources
{
    public class ResourceFactory
    {
        public IResource Create(string resourceName, string actionName)
        {
            switch (resourceName)
            {
                case "UserAccountsResource":
                    return new UserAccountsResource();
                case "PlayersResource":
                    return new PlayersResource(actionName);
                case "PlaylistsResource":
                    return new PlaylistsResource();
                default:
                    // An unknown or null name throws here, which CmsAuthorizationManager turns
                    // into a denial.
                    throw new ArgumentException("resourceName");
            }

        }
    }
}
