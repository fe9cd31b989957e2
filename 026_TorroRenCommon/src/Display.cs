/*
 * Screen geometry and name sent by the player. It does not derive from BaseDataTransferObject, so
 * unknown members are not preserved.
 */
using System.Runtime.Serialization;

namespace TorroRen.Common {
	[DataContract(Namespace = "http://www.player-service.example/player/")]
	public sealed class Display {
		[DataMember]
		public int Height { get; set; }

		[DataMember]
		public int Width { get; set; }

		[DataMember]
		public int X { get; set; }

		[DataMember]
		public int Y { get; set; }

		[DataMember]
		public string DeviceName { get; set; }

		[DataMember]
		public bool Primary { get; set; }
	}
}
