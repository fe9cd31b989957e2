using System;

namespace DbLayer.DTO.Players
{
	public class PlayerLimits
	{
		public System.Guid PlayerID;
		
		//Включить лимит.
		public bool LimitsEnabled;
		//Время дня в которое применяется лимит.
		public TimeSpan TimeFrom;
		/// <summary>
		/// Together with TimeFrom, this sets the time of day in which the limit is applied.
		/// </summary>
		public TimeSpan TimeTo;
		//Дни недели к которым применяется лимит.
		public int DaysOfWeekMask;
		//Лимит времени на проигрывание:
		public long DayLimit;
		/// <summary>
		/// The day, week and month limits are separate long values; the units are set where the
		/// limits are checked.
		/// </summary>
		public long WeekLimit;
		public long MonthLimit;
	}
}
