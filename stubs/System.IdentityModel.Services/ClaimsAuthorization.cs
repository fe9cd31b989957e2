// Stand-in for the claims authorization types of System.IdentityModel (ClaimsAuthorizationManager,
// AuthorizationContext), which Mono lacks. Used by 022_TorroRenCMSAuthorization (CmsAuthorizationManager)
// and by ClaimsPrincipalPermission below. Only the members those callers use.
using System.Collections.ObjectModel;

namespace System.Security.Claims
{
	/// <summary>What is asked: the principal, the resource and the action (each a ClaimTypes.Name claim).</summary>
	public class AuthorizationContext
	{
		public AuthorizationContext(ClaimsPrincipal principal, string resource, string action)
		{
			Principal = principal;
			Resource = new Collection<Claim>();
			Action = new Collection<Claim>();
			if (resource != null)
				Resource.Add(new Claim(ClaimTypes.Name, resource));
			if (action != null)
				Action.Add(new Claim(ClaimTypes.Name, action));
		}

		public ClaimsPrincipal Principal { get; }

		public Collection<Claim> Resource { get; }

		public Collection<Claim> Action { get; }
	}

	/// <summary>Decides on an AuthorizationContext; the base grants everything, derived managers decide.</summary>
	public class ClaimsAuthorizationManager
	{
		public virtual bool CheckAccess(AuthorizationContext context)
		{
			return true;
		}
	}
}
