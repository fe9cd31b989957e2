/*
 * Internal disposable task store contract that initialises, loads task-run logs and saves ITask
 * definitions.
 */
using TorroRen.Tasks.Objects;
using System;
using System.Collections.Generic;

namespace TorroRen.Tasks
{
	interface ITaskManager : IDisposable
	{
		void Initialise();

		IEnumerable<ITaskLog> LoadTaskLogs();

		void SaveTasks(IEnumerable<ITask> tasks);
	}
}
