/*
 * Serializable data contract for one design within a bundle, placed by its BundleOrder, with a
 * URN, a duration in milliseconds and a checksum string.
 */
using System;
using System.Runtime.Serialization;

namespace TorroRen.Common
{
	[DataContract(Namespace = "http://www.torroren.example/torrorenplayer/")]
	public sealed class Design
		: BaseDataTransferObject
	{
		[DataMember]
		public Guid DesignID { get; set; }

		[DataMember]
		public Guid BundleID { get; set; }

		[DataMember]
		public int BundleOrder { get; set; }

		[DataMember]
		public string URN { get; set; }

		[DataMember]
		public int DurationMs { get; set; }

		[DataMember]
		public string Checksum { get; set; }
	}
}
