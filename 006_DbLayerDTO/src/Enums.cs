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
		/// <summary>
		/// Short names of the same bits.
		/// </summary>
		Zero	= None,
		Mon		= Monday,
		Tue		= Tuesday,
		Wed		= Wednesday,
		Thu		= Thursday,
		Fri		= Friday,
		Sat		= Saturday,
		Sun		= Sunday,
	}

	public enum ZoneType
	{
		Audio = 0,
		/// <summary>
		/// The main zone of a player is its audio zone (Z 0).
		/// </summary>
		Main = Audio,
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
		HalfYear = 6,
		/// <summary>
		/// No scheduled updates: the bundles query takes only UpdatePeriod above 0.
		/// </summary>
		Endless = 0,
		/// <summary>
		/// The month-based SQL has no shorter period than one month, so a week updates monthly.
		/// </summary>
		Week = OneMonth
	}
}
