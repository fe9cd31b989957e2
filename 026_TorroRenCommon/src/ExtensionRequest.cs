/*
 * Generic request envelope: the provider key Guid, version and string payload travel unchanged.
 * RequestResponseProviderKeyAttribute produces Guids of the same kind.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Agatha.Common;
using Agatha.Common.WCF;

namespace TorroRen.Common {
	[DataContract]
	public sealed class ExtensionRequest : BaseTorroRenRequest {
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
