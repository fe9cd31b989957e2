/*
 * Layout request that sends the player's displays. Displays is typed as IEnumerable rather than
 * List.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Agatha.Common;
using Agatha.Common.WCF;

namespace TorroRen.Common {
	[DataContract]
	public sealed class LayoutRequest : BaseTorroRenRequest {
		[DataMember]
		public IEnumerable<Display> Displays { get; set; }

		public new static IEnumerable<Type> GetKnownTypes() {
			return KnownTypeProvider.GetKnownTypes(null);
		}
	}
}
