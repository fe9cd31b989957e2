/*
 * Holds one reel schedule record for a player and bundle: date range, daily time window, weekdays
 * and five-minute mask, plus a comparison of two records' schedules.
 */
using System;

namespace DbLayer.DTO
{
	public class ReelRecordData
	{
		public Guid ReelRecordID;
		public Guid BundleID;
		public Guid PlayerID;

		/// <summery>
		/// Наименование роли.
		/// </summery>
		public string Name;

		public long Start;
		public long End;
		public int StartTimeS;
		public int EndTimeS;
		public int PlayOrder;
		public int Weekdays;

		/// <summary>
		/// Назначение роли 5-ти минутыми сегментами, например:
		/// 00000111110000000000000000000000	утренний сегмент на 2 часа (8-10)
		/// 00000000000000000000111111000000	дневной сегмент на 5 часов (20-25)
		/// 01111100000111111000011111111110	сложный случай
		/// </summary>
		public int Min5Mask;

		public bool Archived;
		public string URN;
		public long DurationMs;
		public string TrackName;

		/// <summary>
		/// Null or another runtime type gives false, the same instance gives true, and otherwise
		/// the typed overload decides.
		/// </summary>
		public bool ScheduleEquals(object objReel)
		{
			if (objReel == null)
				return false;

			if (this == objReel)
				return true;

			if (GetType() != objReel.GetType())
				return false;

			return ScheduleEquals((ReelRecordData)objReel);
		}

		public bool ScheduleEquals(ReelRecordData reel)
		{
			if (reel == null)
				return false;

			if (this == reel)
				return true;

			if (GetType() != reel.GetType())
				return false;

			// Only schedule fields count; identifiers, name, play order, archive flag and track
			// data are ignored, so reels of different bundles can match.
			return	Start == reel.Start && End == reel.End &&
					StartTimeS == reel.StartTimeS && EndTimeS == reel.EndTimeS &&
					Weekdays == reel.Weekdays && Min5Mask == reel.Min5Mask;
		}
	}
}
