/*
 * Request message naming a Channel string; GetKnownTypes returns KnownTypeProvider's result for a
 * null argument.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Agatha.Common.WCF;

namespace TorroRen.Common
{
	[DataContract]
	public sealed class UpdateRequest
		: BaseTorroRenRequest
	{
		public static IEnumerable<System.Type> GetKnownTypes()
		{
			return KnownTypeProvider.GetKnownTypes(null);
		}

		[DataMember]
		public string Channel { get; set; }
	}
}
