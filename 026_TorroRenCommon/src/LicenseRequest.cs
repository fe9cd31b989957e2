/*
 * Request message carrying a license key string; GetKnownTypes returns whatever KnownTypeProvider
 * reports for a null argument.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Agatha.Common.WCF;

namespace TorroRen.Common
{
	[DataContract]
	public sealed class LicenseRequest
		: BaseTorroRenRequest
	{
		public static IEnumerable<System.Type> GetKnownTypes()
		{
			return KnownTypeProvider.GetKnownTypes(null);
		}

		[DataMember]
		public string LicenseKey { get; set; }
	}
}
