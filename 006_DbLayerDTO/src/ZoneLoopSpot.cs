/*
 * Holds one spot in a zone loop: its booking and bundle, length, date range, daily window,
 * weekdays and order.
 */
namespace DbLayer.DTO
{
	public sealed class ZoneLoopSpot
	{
		public System.Guid ZoneLoopSpotID { get; set; }
		public System.Guid ZoneLoopID { get; set; }
		public System.Guid BookingID { get; set; }
		public System.Guid BundleID { get; set; }
		public int LengthS { get; set; }
		public long Start { get; set; }
		public long End { get; set; }
		public int StartTimeS { get; set; }
		public int EndTimeS { get; set; }
		public int WeekDays { get; set; }
		public int Order { get; set; }
	}
}
