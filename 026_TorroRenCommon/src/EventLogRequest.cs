/*
 * Request that uploads event sources and event log entries together. FormatVersion is a plain int
 * carried alongside them.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Agatha.Common;
using Agatha.Common.WCF;

namespace TorroRen.Common {
	[DataContract]
	public sealed class EventLogRequest : BaseTorroRenRequest {
		[DataMember]
		public List<EventSource> EventSources { get; set; }

		[DataMember]
		public List<EventLog> EventLogs { get; set; }

		[DataMember]
		public int FormatVersion { get; set; }

		public new static IEnumerable<Type> GetKnownTypes() {
			return KnownTypeProvider.GetKnownTypes(null);
		}
	}
}
