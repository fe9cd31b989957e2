/*
 * Data contract returned by GetMaintenanceStatus: whether maintenance runs, with which options,
 * how far it has got, and a message.
 */
using System.Runtime.Serialization;

namespace MediaBase.Core.Entities
{
	/// <summary>
	/// Состояние процесса технического обслуживания сервера.
	/// </summary>
	[DataContract]
	public class MaintenanceStatus
	{
		[DataMember]
		public bool IsRunning { get; set; }

		[DataMember]
		public MaintenanceOptions Options { get; set; }

		[DataMember]
		public int Progress { get; set; }

		[DataMember]
		public string Message { get; set; }
	}
}
