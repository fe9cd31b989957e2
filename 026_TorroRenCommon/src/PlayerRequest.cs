/*
 * Player request carrying an API version string, a hardware key string and a MAC address string.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Agatha.Common;
using Agatha.Common.WCF;

namespace TorroRen.Common {
	[DataContract]
	public sealed class PlayerRequest : BaseTorroRenRequest {
		[DataMember]
		public string APIVersion { get; set; }

		[DataMember]
		public string HardwareKey { get; set; }

		[DataMember]
		public string MACAddress { get; set; }

		public new static IEnumerable<Type> GetKnownTypes() {
			return KnownTypeProvider.GetKnownTypes(null);
		}
	}
}
