/*
 * Zone loop tied to a ZoneID. It holds long Start and End values, a length in seconds, and
 * FixedSpots and Overbookable flags.
 */
using System;
using System.Runtime.Serialization;

namespace TorroRen.Common {
	[DataContract(Namespace = "http://www.player-service.example/player/")]
	public sealed class ZoneLoop : BaseDataTransferObject {
		[DataMember]
		public Guid ZoneLoopID { get; set; }

		[DataMember]
		public Guid ZoneID { get; set; }

		[DataMember]
		public long Start { get; set; }

		[DataMember]
		public long End { get; set; }

		[DataMember]
		public int LengthS { get; set; }

		[DataMember]
		public bool FixedSpots { get; set; }

		[DataMember]
		public bool Overbookable { get; set; }
	}
}
