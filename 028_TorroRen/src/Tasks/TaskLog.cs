/*
 * Holds one run record of a task, with setters limited to the assembly, and estimates how many
 * bytes of data the record carries.
 */
using System;
using System.Text;

namespace TorroRen.Tasks
{
    internal class TaskLog : ITaskLog
    {
        public Guid TaskInstanceID
        {
            get;
            internal set;
        }

        public DateTime Ran
        {
            get;
            internal set;
        }

        public Status Status
        {
            get;
            internal set;
        }

        public string Result
        {
            get;
            internal set;
        }

        public string Exception
        {
            get;
            internal set;
        }

        internal int DataSizeInBytes
        {
            get
            {
                // Adds fixed sizes for the GUID, DateTime and Status to the UTF-16 bytes of the
                // two strings, at two per char. For example, Result "OK" with no Exception gives
                // 16+8+4+4 = 32.
                return 16 /* GUID ID */
                        + 8 /* DateTime */
                        + 4 /* Status */
                        + (string.IsNullOrEmpty(Result) ? 0 : Encoding.Unicode.GetByteCount(Result))
                        + (string.IsNullOrEmpty(Exception) ? 0 : Encoding.Unicode.GetByteCount(Exception));
            }
        }
    }
}
