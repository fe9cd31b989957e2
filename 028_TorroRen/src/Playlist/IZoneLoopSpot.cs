/*
 * One booked entry in a zone loop, linked by loop, booking and bundle IDs, with its length, date
 * window, StartTimeS and EndTimeS, a WeekDays integer, an ordering and its designs.
 */
using System;
using System.Collections.Generic;

namespace TorroRen.Playlist
{
	public interface IZoneLoopSpot
	{
		Guid ZoneLoopSpotID { get; }

		Guid ZoneLoopID { get; }

		Guid BookingID { get; }

		Guid BundleID { get; }

		Int32 LengthS { get; }

		DateTime Start { get; }

		DateTime End { get; }

		Int32 StartTimeS { get; }

		Int32 EndTimeS { get; }

		Int32 WeekDays { get; }

		Int32 Order { get; }

		IEnumerable<IDesign> Bundle { get; }
	}
}
