/*
 * Extends the WCF agent with a binary-encoded custom binding over HTTP, HTTPS or TCP, optionally
 * wrapped in a compression element. Compression is honoured only on Windows; elsewhere the request
 * is logged and turned off. When compression is on, the service address gets an extra "7z"
 * segment, so compressed and plain traffic go to different addresses.
 */
using System;
using Hyena;
using System.ServiceModel.Channels;
using TorroRen.ServiceStack;

using System.IO;

namespace TorroRen.Network.Wcf
{
    abstract class CompressableWcfAgent<I> : BaseWcfAgent<I>
	{
        bool useCompression;

        protected bool UseCompression
		{
			get { return this.useCompression; }
			// The setter is private, so the platform check is applied once, from the constructor.
			private set
			{
				if (PlatformDetection.IsWindows)
				{
					this.useCompression = value;
				}
				else
				{
                    logger.Info("Ignoring request to use compression due to platform unsupported yet");
					this.useCompression = false;
				}
			}
		}

        protected CompressableWcfAgent(string baseUrl, bool useCompression)
            : base(baseUrl)
		{
			this.UseCompression = useCompression;
		}

        protected override Uri CreateServiceAddress()
        {
            Uri ret = base.CreateServiceAddress();

            if (this.UseCompression)
            {
                // Only the compressed endpoint gets the extra "7z" segment after the service
                // address.
                ret = new Uri(Path.Combine(ret.ToString(), "7z"), UriKind.Absolute);
            }

            return ret;
        }

        protected override Binding CreateBinding(Uri endpointAddress)
        {
            var encoding = new BinaryMessageEncodingBindingElement();
            this.SetReaderQuotas(encoding.ReaderQuotas);

            TransportBindingElement transport;
            // The transport follows the address scheme; any scheme other than http, https or
            // net.tcp throws NotSupportedException.
            switch(endpointAddress.Scheme)
            {
                case "http":
                    transport = new HttpTransportBindingElement();
                    break;
                case "https":
		            transport = new HttpsTransportBindingElement();
                    break;
                case "net.tcp":
		            // TCP also gets a connection buffer of 0x100000 bytes, which is 1,048,576.
		            transport = new TcpTransportBindingElement();
                    ((TcpTransportBindingElement)transport).ConnectionBufferSize = 0x100000;
                    break;
                default:
                    throw new NotSupportedException(string.Format("The URI scheme [{0}] is not supported", endpointAddress.Scheme));
            }
	        // Sets the largest accepted message from configuration, with a 65536-byte default; a
	        // non-numeric value makes Convert.ToInt32 throw.
	        transport.MaxReceivedMessageSize = Convert.ToInt32(ServiceManager.ConfigurationService.GetValue("TorroRen.Network.Wcf", "BaseWcfAgent.Transport.MaxReceivedMessageSize", "65536"));


            var bec = new BindingElementCollection();
			// The compression element wraps the encoder and takes its place ahead of the
			// transport; without compression the plain binary encoder is used. The encoding
			// element must precede the transport in the collection.
			bec.Add(useCompression ? new Compression.CompressionBindingElement(encoding) : (BindingElement)encoding);
			bec.Add(transport);
			return new CustomBinding(bec);
        }
    }
}
