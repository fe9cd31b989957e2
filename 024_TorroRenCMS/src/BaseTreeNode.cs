/*
 * Holds a node's name, starting as an empty string, and duration, starting at zero, as virtual
 * properties over protected fields.
 */
using System;

namespace TorroRen.CMS
{
    public class BaseTreeNode
    {
        protected TimeSpan _Duration;
        protected string _Name = string.Empty;

        public virtual string Name {
            get { return _Name; }
            set { _Name = value; }
        }

        public virtual TimeSpan Duration {
            get { return _Duration; }
            set { _Duration = value; }
        }
    }
}
