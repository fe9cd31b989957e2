/*
 * Abstract base for the shared data objects: implementing IExtensibleDataObject lets
 * DataContractSerializer keep unknown incoming members in ExtensionData and write them back out.
 */
using System.Runtime.Serialization;

namespace TorroRen.Common {
	[DataContract]
	public abstract class BaseDataTransferObject : IExtensibleDataObject {
		private ExtensionDataObject extensionData;

		public ExtensionDataObject ExtensionData {
			get { return extensionData; }
			set { extensionData = value; }
		}

		protected BaseDataTransferObject() {}
	}
}
