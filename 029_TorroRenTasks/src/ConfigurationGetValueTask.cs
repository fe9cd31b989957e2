/*
 * Describes the task that reads a configuration value. It requires non-empty Name and Key
 * parameters and holds no logic of its own: running it calls whatever delegate a caller assigns to
 * Execute.
 */
using System;
using System.Collections.Generic;

namespace TorroRen.Tasks
{
    [TaskParameter("Name", true)]
    [TaskParameter("Key", true)]
    public class ConfigurationGetValueTask : ITask
    {
        public object ID
        {
            get { return CommonTasks.ConfigurationGetValue; }
        }

        public string DisplayName
        {
            get { return "Get Configuration Value"; }
        }

        public string Description
        {
            get { return "Retrieve the specified configuration value"; }
        }

        public Func<ITask, Dictionary<string, string>, string> Execute { get; set; }
    }
}
