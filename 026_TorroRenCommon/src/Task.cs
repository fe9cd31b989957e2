/*
 * Serializable record of one task instance, with a GUID instance ID, a string TaskID, a long Run
 * value, an Immediately flag and a Parameters string.
 */
using System;
using System.Runtime.Serialization;

namespace TorroRen.Common
{
	[DataContract(Namespace = "http://www.torroren.example/torrorenplayer/")]
	public sealed class Task
		: BaseDataTransferObject
	{
		[DataMember]
		public Guid TaskInstanceID { get; set; }

		[DataMember]
		public string TaskID { get; set; }

		[DataMember]
		public long Run { get; set; }

		[DataMember]
		public bool Immediately { get; set; }

		[DataMember]
		public string Parameters { get; set; }
	}
}
