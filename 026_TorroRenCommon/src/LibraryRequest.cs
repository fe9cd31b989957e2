/*
 * Uploads a list of PlayLog entries, each identified by design and booking.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Agatha.Common;
using Agatha.Common.WCF;

namespace TorroRen.Common {
	[DataContract]
	public sealed class LibraryRequest : BaseTorroRenRequest {
		[DataMember]
		public List<PlayLog> PlayLogs { get; set; }

		public new static IEnumerable<Type> GetKnownTypes() {
			return KnownTypeProvider.GetKnownTypes(null);
		}
	}
}
