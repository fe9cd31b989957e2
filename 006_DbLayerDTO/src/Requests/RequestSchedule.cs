/*
 * Holds one requested reel's schedule under a request: date range, daily time window, weekday and
 * five-minute masks.
 */
using System;

namespace DbLayer.DTO.Requests
{
	public class RequestSchedule
	{
		public Guid		RequestReelID;
		/// <summery>
		/// Идентификатор изменений.
		/// </summery>
		public Guid		RequestID;

		public long		Start;
		public long		End;
		public int		StartTimeS;
		public int		EndTimeS;
		public int		WeekDays;
		public int		Min5Mask;
	}
}
