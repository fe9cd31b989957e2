/*
 * Weekday bit flags combined with OR; All (127) sets all seven days.
 */
using System;

namespace TorroRen.Common
{
	[Flags]
	public enum DaysOfTheWeek
	{
		None = 0,
		Monday = 1,
		Tuesday = 2,
		Wednesday = 4,
		Thursday = 8,
		Friday = 16,
		Saturday = 32,
		Sunday = 64,
		All = 127
	}
}
