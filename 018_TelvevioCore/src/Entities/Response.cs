/*
 * Serializable result wrapper whose Status holds a numeric code and message.
 */
using System.Runtime.Serialization;

namespace Telvevio.Core.Entities
{
    [DataContract]
	public class Response
	{
        [DataMember]
		public Status Status { get; set; }

        /// <summary>
        /// A parameterless construction means success, with code 0 and the message "Success".
        /// </summary>
        public Response()
		{
			Status = new Status { Code = 0, Message = "Success" };
		}

        public Response(int code, string message)
        {
            Status = new Status { Code = code, Message = message };
        }
    }
}
