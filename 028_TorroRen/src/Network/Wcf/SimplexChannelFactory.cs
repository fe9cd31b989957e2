using System;
using System.ServiceModel;
using System.ServiceModel.Description;
using TorroRen.Logging;
using System.Reflection;

namespace TorroRen.Network.Wcf
{
    class SimplexChannelFactory<I> : BaseChannelFactory<I>
    {
        static readonly ILogger logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// False until Configure runs and false again after Close; GetChannel checks it to decide
        /// whether to rebuild the factory.
        /// </summary>
        bool configured;

        internal SimplexChannelFactory(ServiceEndpoint endpoint)
            : base(endpoint)
        {
        }

        void Configure()
        {
            factory = new ChannelFactory<I>(this.Endpoint);
            // Each factory instance gets its own subscription, including one rebuilt after Close.
            factory.Faulted += new EventHandler(factory_Faulted);

            // We're configured
            this.configured = true;
        }

        void factory_Faulted(object sender, System.EventArgs e)
        {
            logger.WarnFormat("ChannelFactory<[{0}]> has faulted. The ChannelFactory will be closed.", typeof(I).FullName);
            // Closing here resets the state, so the next GetChannel creates a new factory instead
            // of reusing the faulted one.
            this.Close();
        }

        internal override I GetChannel()
        {
            if (!this.configured)
            {
                this.Configure();
            }

            return this.factory.CreateChannel();
        }
        /// <summary>
        /// Tries a graceful close and aborts if that throws; the factory is then dropped and
        /// configured is cleared, so repeated calls do nothing more until GetChannel rebuilds it.
        /// </summary>
        internal override void Close()
        {
            if (this.factory != null)
            {
                try
                {
                    this.factory.Close();
                }
                catch (Exception exc)
                {
                    logger.Warn(string.Format("Unexpected error closing ChannelFactory<[{0}]>. The ChannelFactory will be aborted.", typeof(I).FullName), exc);
                    this.factory.Abort();
                }
                this.factory = null;
            }
            this.configured = false;
        }
    }
}
