/*
 * A zone's loop over a Start to End window, with length in seconds, fixed-spot and overbookable
 * flags, and its IZoneLoopSpot entries.
 */
using System;
using System.Collections.Generic;

namespace TorroRen.Playlist
{
	public interface IZoneLoop
	{
		Guid ZoneLoopID { get; }

		Guid ZoneID { get; }

		DateTime Start { get; }

		DateTime End { get; }

		Int32 LengthS { get; }

		Boolean FixedSpots { get; }

		Boolean Overbookable { get; }

		IEnumerable<IZoneLoopSpot> ZoneLoopSpots { get; }
	}
}
