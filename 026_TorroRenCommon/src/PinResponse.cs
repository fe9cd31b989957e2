/*
 * Response message whose only data member is a LicenseKey string; GetKnownTypes forwards to
 * KnownTypeProvider with null.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Agatha.Common.WCF;

namespace TorroRen.Common
{
	[DataContract]
	public sealed class PinResponse
		: BaseTorroRenResponse
	{
		public static IEnumerable<System.Type> GetKnownTypes()
		{
			return KnownTypeProvider.GetKnownTypes(null);
		}

		[DataMember]
		public string LicenseKey { get; set; }
	}
}
