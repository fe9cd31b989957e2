/*
 * Access rule for one resource; true lets the principal proceed.
 */
using System.Security.Claims;

namespace TorroRen.CMS.Authorization.Resources
{
    public interface IResource
    {
        bool CheckAccess(ClaimsPrincipal principal);
    }
}
