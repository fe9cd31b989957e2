/*
 * Response that also carries a typed Data payload alongside the status.
 */
using System.Runtime.Serialization;

namespace Telvevio.Core.Entities
{
    [DataContract]
	public class DataResponse<T> : Response
	{
        [DataMember]
        public T Data { get; set; }

		public DataResponse(T data)
		{
			Data = data;
        }

        /// <summary>
        /// Failure constructor, reached from EndpointBase through Activator. Data stays at the
        /// default for T.
        /// </summary>
        public DataResponse(int code, string message) :
            base(code, message)
        {
            Data = default(T);
        }
    }
}
