using System;

namespace DbLayer.DTO
{
	/// <summary>
	/// Bit flags; for example Monday|Friday is 1+16=17.
	/// </summary>
	[Flags]
	public enum DaysOfTheWeek
	{
		None		= 0,
		Monday		= (1<<0),
		Tuesday		= (1<<1),
		Wednesday	= (1<<2),
		Thursday	= (1<<3),
		Friday		= (1<<4),
		Saturday	= (1<<5),
		Sunday		= (1<<6),
		/// <summary>
		/// Sum of distinct bits 1 through 64, which gives 127.
		/// </summary>
		All	= Monday + Tuesday + Wednesday + Thursday + Friday + Saturday + Sunday,
	}

	public enum ZoneType
	{
		Audio = 0,
		Video = 1,
		/// <summary>
		/// Reel types start at 100, apart from the plain media types 0 and 1.
		/// </summary>
		Reel = 100,
		VideoReel = 101,
	}

	public enum BundleUpdatePeriods
	{
		/// <summary>
		/// Values are month counts, for example Quarter is 3.
		/// </summary>
		OneMonth = 1,
		TwoMonths = 2,
		Quarter = 3,
		HalfYear = 6
	}
}
