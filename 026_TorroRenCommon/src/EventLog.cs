/*
 * One logged event: its ID, source, log, level and code numbers, a data string, an exception
 * string and the log time as a long.
 */
using System;
using System.Runtime.Serialization;

namespace TorroRen.Common {
	[DataContract(Namespace = "http://www.player-service.example/player/")]
	public sealed class EventLog : BaseDataTransferObject {
		[DataMember]
		public Guid EventID { get; set; }

		[DataMember]
		public Guid SourceID { get; set; }

		[DataMember]
		public int Log { get; set; }

		[DataMember]
		public int Level { get; set; }

		[DataMember]
		public int Code { get; set; }

		[DataMember]
		public string Data { get; set; }

		[DataMember]
		public string Exception { get; set; }

		[DataMember]
		public long LoggedUtc { get; set; }
	}
}
