/*
 * Uploads NewPlayLog entries along with three download status ints: DownloadStatus,
 * DownloadProcessed and DownloadTotal. The file does not define how those numbers relate to each
 * other.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Agatha.Common;
using Agatha.Common.WCF;

namespace TorroRen.Common {
	[DataContract]
	public sealed class NewLibraryRequest : BaseTorroRenRequest {
		[DataMember]
		public List<NewPlayLog> PlayLogs { get; set; }

		[DataMember]
		public int DownloadStatus { get; set; }

		[DataMember]
		public int DownloadProcessed { get; set; }

		[DataMember]
		public int DownloadTotal { get; set; }

		public new static IEnumerable<Type> GetKnownTypes() {
			return KnownTypeProvider.GetKnownTypes(null);
		}
	}
}
