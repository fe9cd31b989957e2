/*
 * Serializable code and message pair that Response uses to report success or failure.
 */
using System.Runtime.Serialization;

namespace Telvevio.Core.Entities
{
    [DataContract]
	public class Status
	{
        [DataMember]
		public int Code { get; set; }

        [DataMember]
        public string Message { get; set; }
	}
}
