/*
 * Describes the task that applies a configuration value. It requires non-empty Name, Key and Value
 * parameters, and its work is whatever delegate a caller assigns to Execute.
 */
using System;
using System.Collections.Generic;

namespace TorroRen.Tasks
{
    [TaskParameter("Name", true)]
    [TaskParameter("Key", true)]
    [TaskParameter("Value", true)]
    public class ConfigurationSetValueTask : ITask
    {
        public object ID
        {
            get { return CommonTasks.ConfigurationSetValue; }
        }

        public string DisplayName
        {
            get { return "Set Configuration Value"; }
        }

        public string Description
        {
            get { return "Apply the specified configuration value"; }
        }

        public Func<ITask, Dictionary<string, string>, string> Execute { get; set; }
    }
}
