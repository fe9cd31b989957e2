/*
 * Zone inside a face. It holds position, size, depth, volume, fade timings and a default duration
 * in seconds.
 */
using System;
using System.Runtime.Serialization;

namespace TorroRen.Common {
	[DataContract]
	public sealed class Zone : BaseDataTransferObject {
		[DataMember]
		public Guid ZoneID { get; set; }

		[DataMember]
		public int Height { get; set; }

		[DataMember]
		public int Width { get; set; }

		[DataMember]
		public int X { get; set; }

		[DataMember]
		public int Y { get; set; }

		[DataMember]
		public int Z { get; set; }

		[DataMember]
		public int Volume { get; set; }

		/// <summary>
		/// Order 2, 3 and 4 groups follow the unordered members, so later additions serialize last.
		/// </summary>
		[DataMember(Order = 2)]
		public int FadeIn { get; set; }

		[DataMember(Order = 2)]
		public int FadeOut { get; set; }

		[DataMember(Order = 2)]
		public int FadeCross { get; set; }

		[DataMember(Order = 3)]
		public int BgFadeIn { get; set; }

		[DataMember(Order = 3)]
		public int BgFadeOut { get; set; }

		/// <summary>
		/// DataContractSerializer skips initializers, so if the incoming data lacks this member it
		/// stays 0 instead of 10.
		/// </summary>
		[DataMember(Order = 4)]
		public int DefaultDurationS { get; set; } = 10;
	}
}
