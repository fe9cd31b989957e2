/*
 * Player response carrying a playlist signature and a group of limit settings. The settings cover
 * a time window, a weekday mask and day, week and month limits.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Agatha.Common;
using Agatha.Common.WCF;

namespace TorroRen.Common {
	[DataContract]
	public sealed class PlayerResponse : BaseTorroRenResponse {
		/// <summary>
		/// Order 2 and Order 3 place these members after the base members; within Order 3 members
		/// sort alphabetically.
		/// </summary>
		[DataMember(Order = 2)]
		public Guid PlaylistSignature { get; set; }

		[DataMember(Order = 3)]
		public bool LimitsEnabled { get; set; }

		[DataMember(Order = 3)]
		public int TimeFrom { get; set; }

		[DataMember(Order = 3)]
		public int TimeTo { get; set; }

		/// <summary>
		/// As an int, this mask can be read with DaysOfTheWeekExtensions.Checked or Days, where bit
		/// 1 is Monday and bit 64 is Sunday.
		/// </summary>
		[DataMember(Order = 3)]
		public int DaysOfWeekMask { get; set; }

		[DataMember(Order = 3)]
		public long DayLimit { get; set; }

		[DataMember(Order = 3)]
		public long WeekLimit { get; set; }

		[DataMember(Order = 3)]
		public long MonthLimit { get; set; }

		public new static IEnumerable<Type> GetKnownTypes() {
			return KnownTypeProvider.GetKnownTypes(null);
		}
	}
}
