/*
 * Implements the request processor by sending request batches to the SplashPlayerService endpoint,
 * opening a new channel for each call.
 */
using Agatha.Common;
using Agatha.Common.WCF;

namespace TorroRen.Network.Wcf
{
    class RequestProcessorWcfAgent : CompressableWcfAgent<IWcfRequestProcessor>, IRequestProcessor
    {
        internal override string ServiceEndpointName
        {
            get { return "SplashPlayerService"; }
        }

        public RequestProcessorWcfAgent(string baseUrl, bool useCompression)
            : base(baseUrl, useCompression)
		{
		}

        /// <summary>
        /// Opens a new channel for each batch and returns the service's responses. The finally
        /// block closes the channel whether Process succeeds or throws, and if GetChannel itself
        /// throws, client stays null and CloseChannel does nothing.
        /// </summary>
        public Response[] Process(params Request[] requests)
	    {
		    IWcfRequestProcessor client = null;
            try
            {
			    client = this.GetChannel();

                return client.Process(requests);
		    }
            finally
            {
		        this.CloseChannel(client);
		    }
        }

        /// <summary>
        /// Uses the same per-call channel pattern for one-way requests and returns nothing.
        /// </summary>
        public void ProcessOneWayRequests(params OneWayRequest[] requests)
        {
            IWcfRequestProcessor client = null;
            try
            {
                client = this.GetChannel();

                client.Process(requests);
            }
            finally
            {
                this.CloseChannel(client);
            }
        }
    }
}
