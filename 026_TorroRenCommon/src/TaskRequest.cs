/*
 * Request message carrying a list of TaskLog entries; GetKnownTypes returns KnownTypeProvider's
 * result for a null argument.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Agatha.Common.WCF;

namespace TorroRen.Common
{
	[DataContract]
	public sealed class TaskRequest
		: BaseTorroRenRequest
	{
		public static IEnumerable<System.Type> GetKnownTypes()
		{
			return KnownTypeProvider.GetKnownTypes(null);
		}

		[DataMember]
		public List<TaskLog> TaskLogs { get; set; }
	}
}
