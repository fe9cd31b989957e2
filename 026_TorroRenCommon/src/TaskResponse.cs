/*
 * Response message carrying a list of Task items and a long Logged value; HasTasks lets callers
 * test for tasks without checking for null.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Agatha.Common.WCF;

namespace TorroRen.Common
{
	[DataContract]
	public sealed class TaskResponse
		: BaseTorroRenResponse
	{
		public static IEnumerable<System.Type> GetKnownTypes()
		{
			return KnownTypeProvider.GetKnownTypes(null);
		}

		[DataMember]
		public List<Task> Tasks { get; set; }

		[DataMember]
		public long Logged { get; set; }

		public bool HasTasks
		{
			get
			{
				// A null list and an empty list both give false.
				return Tasks != null && Tasks.Any();
			}
		}
	}
}
