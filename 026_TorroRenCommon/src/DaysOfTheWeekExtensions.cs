/*
 * Extension helpers that read an int as a seven-bit weekday mask, Monday first. Bit 1 is Monday
 * and bit 64 is Sunday, and the helpers test, list or print the set days.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace TorroRen.Common {
	public static class DaysOfTheWeekExtensions {
		public static bool Checked(this int dayMask, DayOfWeek day) {
			// DayOfWeek counts from Sunday = 0, so Sunday maps to 64 and every other day maps to
			// 2^(day-1). For example, Wednesday (3) maps to 4.
			int dm = day == DayOfWeek.Sunday ? 64 : (int)Math.Pow(2, (int)day - 1);
			return (dayMask & dm) > 0;
		}

		/// <summary>
		/// Yields each set day in mask order, then yields All once if any of the low seven bits is
		/// set. For example, mask 5 yields Monday, Wednesday, All, and mask 0 yields nothing.
		/// </summary>
		public static IEnumerable<DaysOfTheWeek> Days(this int dayMask) {
			if ((dayMask & 1) > 0) yield return DaysOfTheWeek.Monday;
			if ((dayMask & 2) > 0) yield return DaysOfTheWeek.Tuesday;
			if ((dayMask & 4) > 0) yield return DaysOfTheWeek.Wednesday;
			if ((dayMask & 8) > 0) yield return DaysOfTheWeek.Thursday;
			if ((dayMask & 16) > 0) yield return DaysOfTheWeek.Friday;
			if ((dayMask & 32) > 0) yield return DaysOfTheWeek.Saturday;
			if ((dayMask & 64) > 0) yield return DaysOfTheWeek.Sunday;
			if ((dayMask & 127) > 0) yield return DaysOfTheWeek.All;
		}

		/// <summary>
		/// Walks bits 1 through 64 and appends the matching short label plus a space. It then trims
		/// the final space, so a mask of 3 gives two labels joined by one space, and an empty mask
		/// gives "".
		/// </summary>
		public static string ToStringShort(this DaysOfTheWeek dayMask) {
			var days = new string[] { "Пн", "Вт", "Ср", "Чт", "Пт", "Сб", "Вс" };
			var sb = new StringBuilder();
			int x = 1;
			for (int i = 0; i < 7; i++) {
				if (((int)dayMask & x) == x) {
					sb.Append(days[i]);
					sb.Append(" ");
				}
				x <<= 1;
			}
			if (sb.Length > 0) {
				sb.Remove(sb.Length - 1, 1);
			}
			return sb.ToString();
		}
	}
}
