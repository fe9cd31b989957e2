/*
 * Serializable description of one design. It holds the design's ID, resource name, track name,
 * duration in milliseconds and a checksum string.
 */
using System;
using System.Runtime.Serialization;

namespace TorroRen.Common {
	[DataContract(Namespace = "http://www.player-service.example/player/")]
	public sealed class DesignInfo : BaseDataTransferObject {
		[DataMember]
		public Guid DesignID { get; set; }

		[DataMember]
		public string URN { get; set; }

		[DataMember]
		public string TrackName { get; set; }

		[DataMember]
		public int DurationMs { get; set; }

		[DataMember]
		public string Checksum { get; set; }
	}
}
