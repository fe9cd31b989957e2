/*
 * System claim value CmsIdentity requires before reporting itself authenticated.
 */
namespace TorroRen.CMS.Authorization
{
    public static class CmsSystemTypes
    {
        public const string Desktop = "Desktop";
    }
}
