/*
 * Reads the update channel name from appSettings when Initialise runs and exposes it through
 * UpdateChannel, which is null until then.
 */
using System.Configuration;

namespace TorroRen.Update
{
    public class UpdateManager : IUpdateManager
    {
        private string channelName;
        private const string UpdateChannelName = "TorroRen.UpdateChannel";
        private const string DefaultChannel = "release";

        public UpdateManager()
        {
            
        }

        private string ReadUpdateChannelName()
        {
            string channelName = ConfigurationManager.AppSettings[UpdateChannelName];
            // Only a missing setting falls back to "release"; an empty value is kept as it is.
            if(channelName == null)
            {
                channelName = DefaultChannel;
            }
            return channelName;
        }

        #region IDisposable

        public void Dispose()
        {
        }

        #endregion

        #region IUpdateManager

        public void Initialise()
        {
            channelName = ReadUpdateChannelName();
        }

        /// <summary>
        /// Returns the value read by the latest Initialise call.
        /// </summary>
        public string UpdateChannel { get { return channelName; } }


        #endregion
    }
}
