/*
 * Internal record of one task run, with instance ID, run time, Status, result and exception text.
 */
using System;

namespace TorroRen.Tasks
{
	interface ITaskLog
	{
		Guid TaskInstanceID { get; }

		DateTime Ran { get; }

		Status Status { get; }

		String Result { get; }

		String Exception { get; }
	}
}
