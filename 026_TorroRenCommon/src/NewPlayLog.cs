/*
 * Play record keyed by BundleID and a Guid URN, holding a list of long Played values.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace TorroRen.Common {
	[DataContract(Namespace = "http://www.player-service.example/player/")]
	public sealed class NewPlayLog : BaseDataTransferObject {
		[DataMember]
		public Guid BundleID { get; set; }
		
		[DataMember]
		public Guid URN { get; set; }

		[DataMember]
		public List<long> Played { get; set; }
	}
}
