// Stand-in for the Agatha request/response library (Agatha.Common, Agatha.Common.WCF), which no registry serves.
// Only what 026_TorroRenCommon uses: the Request and Response base classes (Response.Exception) and
// KnownTypeProvider.GetKnownTypes, which lists the request and response types of the loaded assemblies for WCF.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace Agatha.Common
{
	[DataContract]
	public abstract class Request
	{
	}

	[DataContract]
	public abstract class Response
	{
		/// <summary>Set when the request failed on the server.</summary>
		[DataMember]
		public ExceptionInfo Exception { get; set; }
	}

	[DataContract]
	public class ExceptionInfo
	{
		[DataMember]
		public string Message { get; set; }
	}
}

namespace Agatha.Common.WCF
{
	public static class KnownTypeProvider
	{
		/// <summary>
		/// Every concrete Request and Response type in the loaded assemblies.
		/// </summary>
		public static IEnumerable<Type> GetKnownTypes (ICustomAttributeProvider provider)
		{
			var result = new List<Type> ();
			foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies ()) {
				Type[] types;
				try {
					types = assembly.GetTypes ();
				} catch (ReflectionTypeLoadException e) {
					types = e.Types.Where (t => t != null).ToArray ();
				}
				result.AddRange (types.Where (t => !t.IsAbstract
					&& (typeof(Agatha.Common.Request).IsAssignableFrom (t) || typeof(Agatha.Common.Response).IsAssignableFrom (t))));
			}
			return result;
		}
	}
}
