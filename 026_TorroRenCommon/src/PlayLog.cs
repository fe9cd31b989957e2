/*
 * Play record keyed by DesignID and BookingID, holding a list of long Played values.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace TorroRen.Common {
	[DataContract(Namespace = "http://www.player-service.example/player/")]
	public sealed class PlayLog : BaseDataTransferObject {
		[DataMember]
		public Guid DesignID { get; set; }

		[DataMember]
		public Guid BookingID { get; set; }

		[DataMember]
		public List<long> Played { get; set; }
	}
}
