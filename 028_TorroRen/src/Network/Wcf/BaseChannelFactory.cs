/*
 * Base for classes that wrap a WCF ChannelFactory for contract I. It keeps the factory in a
 * protected field alongside the endpoint the factory is built from, and subclasses decide how
 * channels are created and how the factory is shut down.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Description;
using TorroRen.Logging;

namespace TorroRen.Network.Wcf
{
    abstract class BaseChannelFactory<I> 
    {
        protected ChannelFactory<I> factory;

        protected ServiceEndpoint Endpoint { get; set; }

        protected BaseChannelFactory(){}

        protected BaseChannelFactory(ServiceEndpoint endpoint)
        {
            if (endpoint == null)
            {
                throw new ArgumentNullException("endpoint cannot be null");
            }
            this.Endpoint = endpoint;
        }

        internal abstract I GetChannel();
        internal abstract void Close();
    }
}
