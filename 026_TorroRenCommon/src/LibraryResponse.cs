/*
 * Response to a LibraryRequest. Played is returned as a long.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Agatha.Common;
using Agatha.Common.WCF;

namespace TorroRen.Common {
	[DataContract]
	public sealed class LibraryResponse : BaseTorroRenResponse {
		[DataMember]
		public long Played { get; set; }

		public new static IEnumerable<Type> GetKnownTypes() {
			return KnownTypeProvider.GetKnownTypes(null);
		}
	}
}
