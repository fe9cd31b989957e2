/*
 * Internal scheduled-task record with an instance ID, task ID, run time, an Immediately flag and a
 * parameters string.
 */
using TorroRen.ServiceStack;
using System;

namespace TorroRen.Tasks.Objects
{
	interface ITask
	{
		Guid TaskInstanceID { get; }

		String TaskID { get; }

		DateTime Run { get; }

		Boolean Immediately { get; }

		String Parameters { get; }
	}
}
