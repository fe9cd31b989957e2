/*
 * Request message carrying an integer Pin; GetKnownTypes returns KnownTypeProvider's result for a
 * null argument.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Agatha.Common.WCF;

namespace TorroRen.Common
{
	[DataContract]
	public sealed class PinRequest
		: BaseTorroRenRequest
	{
		public static IEnumerable<System.Type> GetKnownTypes()
		{
			return KnownTypeProvider.GetKnownTypes(null);
		}

		[DataMember]
		public int Pin { get; set; }
	}
}
