/*
 * Requests one chunk of a file by FileID. ChunkSize and ChunkIndex together choose which part of
 * the file is asked for.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Agatha.Common;
using Agatha.Common.WCF;

namespace TorroRen.Common {
	[DataContract]
	public sealed class FileRequest : BaseTorroRenRequest {
		[DataMember]
		public Guid FileID { get; set; }

		[DataMember]
		public int ChunkSize { get; set; }

		[DataMember]
		public int ChunkIndex { get; set; }

		public new static IEnumerable<Type> GetKnownTypes() {
			return KnownTypeProvider.GetKnownTypes(null);
		}
	}
}
