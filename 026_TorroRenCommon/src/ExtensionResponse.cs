/*
 * Generic response envelope that mirrors ExtensionRequest, with a provider key, version and string
 * payload.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Agatha.Common;
using Agatha.Common.WCF;

namespace TorroRen.Common {
	[DataContract]
	public sealed class ExtensionResponse : BaseTorroRenResponse {
		[DataMember]
		public Guid RequestResponseProviderKey { get; set; }

		[DataMember]
		public int Version { get; set; }

		[DataMember]
		public string Payload { get; set; }

		public new static IEnumerable<Type> GetKnownTypes() {
			return KnownTypeProvider.GetKnownTypes(null);
		}
	}
}
