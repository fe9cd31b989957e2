// Stand-in for System.IdentityModel.Services (ClaimsPrincipalPermission and its attribute), which Mono lacks.
// Used by 024_TorroRenCMS (PlayerWidget, ClientsWidget, PlaylistWidget, MainWindow). Demand asks the
// ClaimsAuthorizationManager that the application config file names in
// <system.identityModel><identityConfiguration><claimsAuthorizationManager type="..."/> about
// Thread.CurrentPrincipal and throws SecurityException when refused.
using System.IO;
using System.Security;
using System.Security.Claims;
using System.Security.Permissions;
using System.Threading;
using System.Xml;

namespace System.IdentityModel.Services
{
	public sealed class ClaimsPrincipalPermission : IPermission
	{
		private static readonly object sync = new object();
		private static ClaimsAuthorizationManager manager;

		private readonly string resource;
		private readonly string action;

		public ClaimsPrincipalPermission(string resource, string action)
		{
			this.resource = resource;
			this.action = action;
		}

		/// <summary>Throws SecurityException unless the configured manager grants the action on the resource.</summary>
		public static void CheckAccess(string resource, string action)
		{
			var principal = Thread.CurrentPrincipal as ClaimsPrincipal;
			if (principal == null || !Manager.CheckAccess(new AuthorizationContext(principal, resource, action)))
				throw new SecurityException(string.Format("Access to {0}/{1} is denied", resource, action));
		}

		public void Demand()
		{
			CheckAccess(resource, action);
		}

		/// <summary>The manager named by the config file, created once; the base manager when none is named.</summary>
		private static ClaimsAuthorizationManager Manager
		{
			get
			{
				lock (sync)
				{
					if (manager == null)
					{
						var typeName = ReadManagerTypeName(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);
						manager = typeName == null
							? new ClaimsAuthorizationManager()
							: (ClaimsAuthorizationManager)Activator.CreateInstance(Type.GetType(typeName, true));
					}
					return manager;
				}
			}
		}

		private static string ReadManagerTypeName(string configFile)
		{
			if (string.IsNullOrEmpty(configFile) || !File.Exists(configFile))
				return null;
			var doc = new XmlDocument();
			doc.Load(configFile);
			var node = doc.SelectSingleNode(
				"/configuration/system.identityModel/identityConfiguration/claimsAuthorizationManager/@type");
			return node == null ? null : node.Value;
		}

		public IPermission Copy()
		{
			return new ClaimsPrincipalPermission(resource, action);
		}

		public IPermission Intersect(IPermission target)
		{
			throw new NotSupportedException();
		}

		public IPermission Union(IPermission target)
		{
			throw new NotSupportedException();
		}

		public bool IsSubsetOf(IPermission target)
		{
			throw new NotSupportedException();
		}

		public void FromXml(SecurityElement e)
		{
			throw new NotSupportedException();
		}

		public SecurityElement ToXml()
		{
			throw new NotSupportedException();
		}
	}

	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = true, Inherited = false)]
	public sealed class ClaimsPrincipalPermissionAttribute : CodeAccessSecurityAttribute
	{
		public ClaimsPrincipalPermissionAttribute(SecurityAction action)
			: base(action)
		{
		}

		public string Resource { get; set; }

		public string Operation { get; set; }

		public override IPermission CreatePermission()
		{
			return new ClaimsPrincipalPermission(Resource, Operation);
		}
	}
}
