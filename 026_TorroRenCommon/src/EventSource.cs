/*
 * Event source entry that pairs a Guid with a name.
 */
using System;
using System.Runtime.Serialization;

namespace TorroRen.Common {
	[DataContract(Namespace = "http://www.player-service.example/player/")]
	public sealed class EventSource : BaseDataTransferObject {
		[DataMember]
		public Guid SourceID { get; set; }

		[DataMember]
		public string Name { get; set; }
	}
}
