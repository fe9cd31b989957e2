/*
 * Serializable pair of long counters, Used and Total; a new instance starts with Used zero and
 * Total preset.
 */
using System.Runtime.Serialization;

namespace MediaBase.Core.Endpoints
{
    [DataContract]
    public class ClientLimit
    {
        [DataMember]
        public long Used { get; set; }

        [DataMember]
        public long Total { get; set; }

        public ClientLimit()
        {
            // The L suffix is needed because 2147483648 is int.MaxValue plus one.
            Total = 2147483648L; // 2 gig default
        }
    }
}
