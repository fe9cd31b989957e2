/*
 * Layout response listing faces. HasFaces lets callers skip both the null case and the empty case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Agatha.Common;
using Agatha.Common.WCF;

namespace TorroRen.Common {
	[DataContract]
	public sealed class LayoutResponse : BaseTorroRenResponse {
		[DataMember]
		public List<Face> Faces { get; set; }

		/// <summary>
		/// False when Faces is null or contains no entries.
		/// </summary>
		public bool HasFaces {
			get { return Faces != null && Faces.Any(); }
		}

		public new static IEnumerable<Type> GetKnownTypes() {
			return KnownTypeProvider.GetKnownTypes(null);
		}
	}
}
