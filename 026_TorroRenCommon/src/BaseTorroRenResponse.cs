/*
 * Common base for every player response. It adds the server's UTC time and keeps unknown members
 * in ExtensionData. HasError exposes the exception field that Agatha's Response already carries.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Agatha.Common;
using Agatha.Common.WCF;

namespace TorroRen.Common {
	[DataContract(Namespace = "http://www.player-service.example/player/")]
	public abstract class BaseTorroRenResponse : Response, IExtensibleDataObject {
		private ExtensionDataObject extensionData;

		[DataMember]
		public long ServerUtc { get; set; }

		/// <summary>
		/// True exactly when the base Response has an Exception set; a response with no exception
		/// counts as successful.
		/// </summary>
		public bool HasError {
			get { return Exception != null; }
		}

		public ExtensionDataObject ExtensionData {
			get { return extensionData; }
			set { extensionData = value; }
		}

		public static new IEnumerable<Type> GetKnownTypes() {
			return KnownTypeProvider.GetKnownTypes(null);
		}

		protected BaseTorroRenResponse() {}
	}
}
