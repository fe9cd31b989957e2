/*
 * Response to a designs request. It carries design and bundle lists, with Bundles given Order 2.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Agatha.Common;
using Agatha.Common.WCF;

namespace TorroRen.Common {
	[DataContract]
	public sealed class DesignsResponse : BaseTorroRenResponse {
		[DataMember]
		public List<DesignInfo> Designs { get; set; }

		/// <summary>
		/// Order 2 places Bundles after members with no explicit order when serialized.
		/// </summary>
		[DataMember(Order = 2)]
		public List<BundleInfo> Bundles { get; set; }

		/// <summary>
		/// False for both a null list and an empty list.
		/// </summary>
		public bool HasDesigns {
			get { return Designs != null && Designs.Any(); }
		}

		public new static IEnumerable<Type> GetKnownTypes() {
			return KnownTypeProvider.GetKnownTypes(null);
		}
	}
}
