/*
 * Raised for task errors such as missing required parameters.
 */
using System;

namespace TorroRen.Tasks
{
    public class TaskException : Exception
    {
        public TaskException(string message)
            : base(message)
        { }
    }
}
