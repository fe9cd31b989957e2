using System;

namespace DbLayer.DTO
{
    /// <summary>
    /// Event as forwarded for one player; the fields marked as forwarded match EventLog.
    /// </summary>
    public class EventLogData
    {
		public Guid PlayerId { get; set; }

		public string DisplayName { get; set; }

		//Пересылается
		public Guid EventID { get; set; }
		//Пересылается
		public int Log { get; set; }
		//Пересылается
		public int Level { get; set; }
		//Пересылается
		public int Code { get; set; }
		//Пересылается
		public string Data { get; set; }
		//Пересылается
		public string Exception { get; set; }
		//Пересылается
		public long LoggedUtc { get; set; }

		/// <summary>
		/// The event source as shown in the work log (the page query reads the source name into it).
		/// </summary>
		public string SourceID { get; set; }

		/// <summary>
		/// Sets only player and name; every forwarded field stays at its default until filled.
		/// </summary>
		public EventLogData(Guid playerId, string displayName)
		{
			PlayerId = playerId;
			DisplayName = displayName;
		}
		/// <summary>
		/// Uses Guid.Empty and an empty string instead of null so readers of these fields need no
		/// null check.
		/// </summary>
		public EventLogData()
		{
			PlayerId = Guid.Empty;
			DisplayName = String.Empty;
		}
    }
}
