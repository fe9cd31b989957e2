/*
 * Stores one identity and later reads it back.
 */
namespace TorroRen.CMS.Authorization
{
    public interface ICmsIdentityStorageService
    {
        void Save(CmsIdentity cmsIdentity);

        CmsIdentity Load();
    }
}
