/*
 * Checks two things in the role rules. Each theory row asks CmsAuthorizationManager directly
 * whether a desktop principal holding a single role may perform an action on a resource. The fact
 * checks that CmsIdentity counts as authenticated only when the desktop system claim is present.
 */
using System;
using System.Security.Claims;
using TorroRen.CMS.Authorization;
using Xunit;

namespace TorroRen.Tests
{
	/// <summary>
	/// 022: who may do what, and who counts as a desktop user.
	/// </summary>
	public class AuthorizationTests
	{
		/// <summary>
		/// Builds a principal with one role claim and, unless desktop is false, the desktop system
		/// claim. The theory always uses the default, so its rows differ only in role, resource and
		/// action.
		/// </summary>
		private static ClaimsPrincipal As(string role, bool desktop = true)
		{
			var claims = desktop
				? new[] { new Claim(ClaimTypes.System, CmsSystemTypes.Desktop), new Claim(ClaimTypes.Role, role) }
				: new[] { new Claim(ClaimTypes.Role, role) };
			return new ClaimsPrincipal(new CmsIdentity(Guid.NewGuid(), "u", "c", claims));
		}

		[Theory]
		[InlineData("UserAccountsResource", "Add", "SuperAdmin", true)]
		[InlineData("UserAccountsResource", "ViewLogs", "Admin", false)]
		[InlineData("PlayersResource", "Rename", "MusicEditor", false)]
		[InlineData("PlayersResource", "Rename", "Operator", true)]
		[InlineData("PlayersResource", "Delete", "Operator", false)]
		[InlineData("PlayersResource", "Delete", "Admin", true)]
		[InlineData("PlayersResource", "UpdateNote", "Admin", false)]
		[InlineData("PlayersResource", "DeleteNote", "SuperAdmin", true)]
		[InlineData("PlaylistsResource", "Edit", "Operator", false)]
		[InlineData("PlaylistsResource", "Settings", "MusicEditor", true)]
		[InlineData("ReportsResource", "Add", "SuperAdmin", false)]
		public void CmsAuthorizationManager_AppliesRoleRules(string resource, string action, string role, bool allowed)
		{
			// The manager is asked directly, so neither Thread.CurrentPrincipal nor a config file
			// takes part.
			var context = new AuthorizationContext(As(role), resource, action);
			Assert.Equal(allowed, new CmsAuthorizationManager().CheckAccess(context));
		}

		[Fact]
		public void CmsIdentity_IsAuthenticatedOnlyWithDesktopClaim()
		{
			Assert.True(As("Operator").Identity.IsAuthenticated);
			// Same role as the line above; only the missing desktop claim turns authentication
			// off.
			Assert.False(As("Operator", desktop: false).Identity.IsAuthenticated);
		}
	}
}
