/*
 * Response to an event log upload. Logged is returned as a long.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Agatha.Common;
using Agatha.Common.WCF;

namespace TorroRen.Common {
	[DataContract]
	public sealed class EventLogResponse : BaseTorroRenResponse {
		[DataMember]
		public long Logged { get; set; }

		public new static IEnumerable<Type> GetKnownTypes() {
			return KnownTypeProvider.GetKnownTypes(null);
		}
	}
}
