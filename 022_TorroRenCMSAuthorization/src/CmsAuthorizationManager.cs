/*
 * Answers access checks by taking the first resource and action claim values, building the
 * matching rule through ResourceFactory and asking it about the principal.
 */
using System;
using System.Linq;
using System.Security.Claims;
using TorroRen.CMS.Authorization.Resources;

namespace TorroRen.CMS.Authorization
{
    public class CmsAuthorizationManager : ClaimsAuthorizationManager
    {
        private readonly ResourceFactory _resourceFactory = new ResourceFactory();

        public override bool CheckAccess(AuthorizationContext context)
        {
            try
            {
                var resourceName = context.Resource.First().Value;
                var actionName = context.Action.First().Value;
                return _resourceFactory.Create(resourceName, actionName).CheckAccess(context.Principal);
            }
            catch (Exception)
            {
                // Any failure, such as an empty claim list or an unknown resource name, denies
                // access.
                return false;
            }
        }
    }
}
