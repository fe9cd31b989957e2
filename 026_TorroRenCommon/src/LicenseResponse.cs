/*
 * Response message whose only data member is the LicenseGood flag; GetKnownTypes forwards to
 * KnownTypeProvider with null.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Agatha.Common.WCF;

namespace TorroRen.Common
{
	[DataContract]
	public sealed class LicenseResponse
		: BaseTorroRenResponse
	{
		public static IEnumerable<System.Type> GetKnownTypes()
		{
			return KnownTypeProvider.GetKnownTypes(null);
		}

		[DataMember]
		public bool LicenseGood { get; set; }
	}
}
