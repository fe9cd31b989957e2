/*
 * Serializable bundle entry with an identifier, a name and a BaseBundleID that holds another
 * bundle's Guid.
 */
using System;
using System.Runtime.Serialization;

namespace TorroRen.Common {
	[DataContract(Namespace = "http://www.player-service.example/player/")]
	public sealed class BundleInfo : BaseDataTransferObject {
		[DataMember]
		public Guid BundleID { get; set; }

		[DataMember]
		public string Name { get; set; }

		[DataMember]
		public Guid BaseBundleID { get; set; }
	}
}
