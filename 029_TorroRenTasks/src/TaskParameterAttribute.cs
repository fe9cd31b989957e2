/*
 * Declares one named parameter on a task class, and a class may carry several.
 * Task.ValidateTaskParameters rejects a missing or empty value when Required is set.
 */
using System;

namespace TorroRen.Tasks
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public sealed class TaskParameterAttribute : Attribute
    {
        public string Name { get; private set; }
        public bool Required { get; private set; }

        public TaskParameterAttribute(string name, bool required)
        {
            this.Name = name;
            this.Required = required;
        }
    }
}
