/*
 * Checks a parameter dictionary against the TaskParameter attributes on the task's class. It
 * throws TaskException for a missing or empty required parameter, and logs every declared name and
 * value at debug level.
 */
using System.Collections.Generic;
using System.Reflection;
using TorroRen.Logging;
using TorroRen.Utils;

namespace TorroRen.Tasks
{
    public class Task
    {
        private static readonly ILogger logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private Task()
        { }

        public static void ValidateTaskParameters(ITask task, Dictionary<string, string> parameters)
        {
            var attributes = Reflection.GetCustomAttributes<TaskParameterAttribute>(task.GetType());
            
            if (null != attributes)
            {
                var debug = string.Empty;

                attributes.ForEach(tpa =>
                {
                    // For example, a ConfigurationGetValueTask given only a "Name" of "db" throws
                    // "Required parameter [Key] not found"; an empty-string value also fails.
                    if (tpa.Required &&
                       (!parameters.ContainsKey(tpa.Name) || string.IsNullOrEmpty(parameters[tpa.Name])))
                    {
                        throw new TaskException(string.Format("Required parameter [{0}] not found", tpa.Name));
                    }

                    string value;
                    // An absent optional parameter leaves value null, which logs as empty
                    // brackets.
                    parameters.TryGetValue(tpa.Name, out value);
                    debug += string.Format("Task Parameter: [{0}] - [{1}] ([{2}]) ", tpa.Name, value, tpa.Required);
                });

                logger.DebugFormat("Task [{0}] ([{1}])", task.DisplayName, debug);
            }
        }
    }
}
