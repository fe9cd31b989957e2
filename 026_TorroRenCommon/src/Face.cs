/*
 * A face is a positioned rectangle (X, Y, width, height) that contains its own list of Zone
 * entries.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace TorroRen.Common {
	[DataContract(Namespace = "http://www.player-service.example/player/")]
	public sealed class Face : BaseDataTransferObject {
		[DataMember]
		public Guid FaceID { get; set; }

		[DataMember]
		public int Height { get; set; }

		[DataMember]
		public int Width { get; set; }

		[DataMember]
		public int X { get; set; }

		[DataMember]
		public int Y { get; set; }

		[DataMember]
		public List<Zone> Zones { get; set; }
	}
}
