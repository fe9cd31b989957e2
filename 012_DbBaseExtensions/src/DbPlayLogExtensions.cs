/*
 * Declares a static class that holds only a Common.Logging logger.
 */
using System.Reflection;
using Common.Logging;

namespace DbBaseExtensions
{
    public static class DbPlayLogExtensions
    {
        /// <summary>
        /// The initializer runs inside the static constructor, so the logger is named for this
        /// class.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
    }
}
