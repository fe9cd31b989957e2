/*
 * Class-only attribute that parses a string into a Guid provider key.
 */
using System;

namespace TorroRen.Common {
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
	public class RequestResponseProviderKeyAttribute : Attribute {
		public Guid RequestResponseProviderKey { get; private set; }

		/// <summary>
		/// new Guid throws on a null or malformed string, so a bad key fails when the attribute is
		/// read.
		/// </summary>
		public RequestResponseProviderKeyAttribute(string providerKey) {
			RequestResponseProviderKey = new Guid(providerKey);
		}
	}
}
