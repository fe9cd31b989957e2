/*
 * Entry for one task instance, identified by its GUID, holding a long Ran value, an integer
 * Status, and Result and Exception strings.
 */
using System;
using System.Runtime.Serialization;

namespace TorroRen.Common
{
	public sealed class TaskLog
		: BaseDataTransferObject
	{
		[DataMember]
		public Guid TaskInstanceID { get; set; }

		[DataMember]
		public long Ran { get; set; }

		[DataMember]
		public int Status { get; set; }

		[DataMember]
		public string Result { get; set; }

		[DataMember]
		public string Exception { get; set; }
	}
}
