/*
 * Role names the resource rules test with ClaimsPrincipal.IsInRole.
 */
namespace TorroRen.CMS.Authorization
{
    public static class CmsRoles
    {
        public const string SuperAdmin = "SuperAdmin";

        public const string Admin = "Admin";

        public const string Operator = "Operator";
       
        public const string MusicEditor = "MusicEditor";
    }
}
