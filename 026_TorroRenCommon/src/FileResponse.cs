/*
 * One chunk of file data. LastChunk tells the caller whether to stop asking for further chunk
 * indexes.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Agatha.Common;
using Agatha.Common.WCF;

namespace TorroRen.Common {
	[DataContract]
	public sealed class FileResponse : BaseTorroRenResponse {
		[DataMember]
		public byte[] Bytes { get; set; }

		[DataMember]
		public int Length { get; set; }

		[DataMember]
		public bool LastChunk { get; set; }
		
		public new static IEnumerable<Type> GetKnownTypes() {
			return KnownTypeProvider.GetKnownTypes(null);
		}
	}
}
