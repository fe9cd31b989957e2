/*
 * Event data for a check-in result, carrying a failure flag and an optional exception that only
 * this assembly can set and that stay read-only afterwards.
 */
using System;
using TorroRen.Common.Events;
using TorroRen.ServiceStack;
using Agatha.Common;
using TorroRen.Tasks;
using System.Xml.Serialization;
using TorroRen.Common;
using TorroRen.Logging;
using TorroRen.Network;

namespace TorroRen.Network
{
    public class CheckedInEventArgs : EventArgs {
        public bool HasError {
            get;
            private set;
        }
        public Exception Error {
            get;
            private set;
        }
        /// <summary>
        /// With only the flag given, Error stays null even when hasError is true.
        /// </summary>
        internal CheckedInEventArgs (bool hasError) : this(hasError, null) {}
        internal CheckedInEventArgs (bool hasError, Exception error) {
            HasError = hasError;
            Error = error;
        }
    }
}
