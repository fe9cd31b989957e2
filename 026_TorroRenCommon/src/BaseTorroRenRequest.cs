/*
 * Common base for every player request sent through Agatha. It adds the player's identity, UTC
 * offset, local time and an empty flag as serialized members. It keeps ExtensionData so members
 * from a newer contract survive a round trip.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Agatha.Common;
using Agatha.Common.WCF;

namespace TorroRen.Common {
	[DataContract(Namespace = "http://www.player-service.example/player/")]
	public abstract class BaseTorroRenRequest : Request, IExtensibleDataObject {
		private ExtensionDataObject extensionData;

		[DataMember]
		public Guid PlayerID { get; set; }

		[DataMember]
		public int UtcOffset { get; set; }

		[DataMember]
		public long PlayerLocal { get; set; }

		[DataMember]
		public bool IsEmpty { get; set; }

		public ExtensionDataObject ExtensionData {
			get { return extensionData; }
			set { extensionData = value; }
		}

		/// <summary>
		/// Declared new so it hides Request.GetKnownTypes. It hands back whatever Agatha's
		/// KnownTypeProvider reports for a null argument, so subclasses share one known-type list.
		/// </summary>
		public static new IEnumerable<Type> GetKnownTypes() {
			return KnownTypeProvider.GetKnownTypes(null);
		}

		protected BaseTorroRenRequest() {}
	}
}
