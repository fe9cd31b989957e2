/*
 * Response message giving an update's URI, a Version string, an integer VersionNumber and an
 * UpdateID GUID; GetKnownTypes forwards to KnownTypeProvider with null.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Agatha.Common.WCF;

namespace TorroRen.Common
{
	[DataContract]
	public sealed class UpdateResponse
		: BaseTorroRenResponse
	{
		public static IEnumerable<System.Type> GetKnownTypes()
		{
			return KnownTypeProvider.GetKnownTypes(null);
		}

		[DataMember]
		public string URI { get; set; }

		[DataMember]
		public string Version { get; set; }

		[DataMember]
		public int VersionNumber { get; set; }

		[DataMember]
		public Guid UpdateID { get; set; }
	}
}
