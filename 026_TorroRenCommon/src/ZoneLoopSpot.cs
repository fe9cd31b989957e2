/*
 * Spot within a zone loop. It links the loop, booking and bundle, and holds long Start and End
 * values, start and end seconds, a weekday int and an order number.
 */
using System;
using System.Runtime.Serialization;

namespace TorroRen.Common {
	[DataContract(Namespace = "http://www.player-service.example/player/")]
	public sealed class ZoneLoopSpot {
		[DataMember]
		public Guid ZoneLoopSpotID { get; set; }

		[DataMember]
		public Guid ZoneLoopID { get; set; }

		[DataMember]
		public Guid BookingID { get; set; }

		[DataMember]
		public Guid BundleID { get; set; }

		[DataMember]
		public int LengthS { get; set; }

		[DataMember]
		public long Start { get; set; }

		[DataMember]
		public long End { get; set; }

		[DataMember]
		public int StartTimeS { get; set; }

		[DataMember]
		public int EndTimeS { get; set; }

		/// <summary>
		/// As an int, this value can be passed to DaysOfTheWeekExtensions.Days or Checked.
		/// </summary>
		[DataMember]
		public int WeekDays { get; set; }

		[DataMember]
		public int Order { get; set; }
	}
}
