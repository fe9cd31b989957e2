/*
 * Contract for a task: an identifier, display text, and a settable Execute delegate that takes the
 * task and its named parameters and returns a string.
 */
using System;
using System.Collections.Generic;

namespace TorroRen.Tasks
{
    public interface ITask
    {
        object ID
        {
            get;
        }

        string DisplayName
        {
            get;
        }

        string Description
        {
            get;
        }

        Func<ITask, Dictionary<string, string>, string> Execute { get; set; }
    }
}
