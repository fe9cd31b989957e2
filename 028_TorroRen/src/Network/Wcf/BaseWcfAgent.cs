/*
 * Client-side base for a WCF service with contract I. It validates and normalizes a base URL, and
 * on the first GetChannel call it builds the service address, binding and endpoint and hands them
 * to a SimplexChannelFactory. Each channel it hands out is watched for faults and aborted if one
 * occurs, while CloseChannel tries a graceful close before falling back to Abort. Subclasses
 * supply the endpoint name and the binding, and disposing the agent closes the channel factory.
 */
using System;
using Hyena;
using System.Xml;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using TorroRen.ServiceStack;
using TorroRen.Logging;
using System.Reflection;


namespace TorroRen.Network.Wcf
{
    abstract class BaseWcfAgent<I> : IDisposable
    {
        protected static readonly ILogger logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        protected Uri endpointAddress;
        SimplexChannelFactory<I> channelFactory;
        /// <summary>
        /// Set by Configure; GetChannel checks it so the endpoint and channel factory are built
        /// only once.
        /// </summary>
        bool configured;
        bool disposed;

        internal abstract string ServiceEndpointName { get; }
        protected abstract Binding CreateBinding(Uri endpointAddress);

        protected BaseWcfAgent(string baseUrl)
        {
            if (baseUrl == null)
            {
                throw new ArgumentNullException("baseUrl cannot be null");
            }
            if (baseUrl == string.Empty)
            {
                throw new ArgumentException("baseUrl cannot be empty");
            }
            if (baseUrl.EndsWith("/"))
            {
                baseUrl = baseUrl.Trim().TrimEnd('/');
            }
            if (!Uri.TryCreate(baseUrl, UriKind.Absolute, out endpointAddress))
            {
                throw new ArgumentException("baseUrl must be a valid absolute URI");
            }
        }
        /// <summary>
        /// The finalizer passes false, so the channel factory is not touched during finalization.
        /// </summary>
        ~BaseWcfAgent()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// Builds the endpoint from the contract of I, the address from CreateServiceAddress and
        /// the binding from CreateBinding; the address comes first because CreateBinding receives
        /// it.
        /// </summary>
        void Configure()
        {
            // Service URL
            Uri serviceAddress = this.CreateServiceAddress();

            // Use relevant binding
            Binding binding = this.CreateBinding(serviceAddress);

            // Create endpoint description
            ServiceEndpoint endpoint = new ServiceEndpoint(ContractDescription.GetContract(typeof(I)), binding, new EndpointAddress(serviceAddress));

            // Set network buffers for each operation
            foreach (OperationDescription operation in endpoint.Contract.Operations)
            {
                // For the moment, we allow the max number of items in the complex type (if any returned from IWcfRequestProcessor)
                DataContractSerializerOperationBehavior dbehavior = operation.Behaviors.Find<DataContractSerializerOperationBehavior>() as DataContractSerializerOperationBehavior;
                if (dbehavior != null)
                {
                    // Lifts the limit on how many objects the data contract serializer may handle
                    // per message for this operation.
                    dbehavior.MaxItemsInObjectGraph = Int32.MaxValue;
                }
            }

            // Channel factory
            channelFactory = new SimplexChannelFactory<I>(endpoint);

            // We're configured
            configured = true;
        }

        /// <summary>
        /// Reader quotas come from the TorroRen.Network.Wcf configuration section, with defaults
        /// 16384, 4096 and 8192; a non-numeric configured value makes Convert.ToInt32 throw. The
        /// method is virtual, so derived agents can set other quotas on the encoder.
        /// </summary>
        protected virtual void SetReaderQuotas(XmlDictionaryReaderQuotas quotas)
        {
            quotas.MaxArrayLength = Convert.ToInt32(ServiceManager.ConfigurationService.GetValue("TorroRen.Network.Wcf", "BaseWcfAgent.BinaryMessageEncoding.ReaderQuotas.MaxArrayLength", "16384"));
            quotas.MaxBytesPerRead = Convert.ToInt32(ServiceManager.ConfigurationService.GetValue("TorroRen.Network.Wcf", "BaseWcfAgent.BinaryMessageEncoding.ReaderQuotas.MaxBytesPerRead", "4096"));
            quotas.MaxStringContentLength = Convert.ToInt32(ServiceManager.ConfigurationService.GetValue("TorroRen.Network.Wcf", "BaseWcfAgent.BinaryMessageEncoding.ReaderQuotas.MaxStringContentLength", "8192"));
        }

        protected virtual Uri CreateServiceAddress()
        {
            return new Uri(string.Format("{0}/{1}", endpointAddress.ToString(), ServiceEndpointName.EndsWith(".svc") ? ServiceEndpointName : ServiceEndpointName + ".svc"));
        }

        /// <summary>
        /// Configures on first use; every call returns a new channel from the shared factory, which
        /// callers in this code pass back to CloseChannel.
        /// </summary>
        protected I GetChannel()
        {
            if (!configured)
            {
                Configure();
            }

            I ret = channelFactory.GetChannel();

            // Hook up to the Faulted event of the underlying ICommunicationObject.  
            // See https://docs.microsoft.com/en-us/dotnet/framework/wcf/samples/channel-factory-recovery-sample 
            // "In addition to being used by the client code and the protocol channels, ICommunicationObject interface instances are also used to manage services:..."
            ((ICommunicationObject)ret).Faulted += new EventHandler(ICommunicationObject_Faulted);
 
            return ret;
        }

        protected void CloseChannel(I clientProxy)
        {
            // A null proxy, e.g. when GetChannel threw, gives null here and nothing is closed.
            var communicationObject = clientProxy as ICommunicationObject;
            if (communicationObject != null)
            {
                try
                {
                    communicationObject.Close();
                }
                catch (Exception exc)
                {
                    logger.Warn("Unexpected error closing WCF channel. The channel will be aborted.", exc);
                    // Close can throw, for example on a faulted channel or a timeout; Abort then
                    // releases the channel without a graceful shutdown.
                    communicationObject.Abort();
                }
            }
        }

        void ICommunicationObject_Faulted(object sender, System.EventArgs e)
        {
            ICommunicationObject communicationObject = sender as ICommunicationObject;
            if (communicationObject != null)
            {
                logger.Warn("WCF channel has faulted. The channel will be aborted.");
                // unsubscribe from the Faulted event
                communicationObject.Faulted -= new EventHandler(ICommunicationObject_Faulted);
                // Abort is used rather than Close, because a faulted communication object cannot
                // be closed gracefully.
                communicationObject.Abort();
            }
        }


        #region IDisposable Members 

        public void Dispose()
        {
            this.Dispose(true);
            // The finalizer is not needed once cleanup has already run.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposed flag makes repeated calls no-ops; only an explicit Dispose, with disposing
        /// true, closes the channel factory, and the flag is set either way.
        /// </summary>
        public void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }

            if (disposing && channelFactory != null)
            {
                channelFactory.Close();
            }

            disposed = true;
        }
       #endregion
    }
}
