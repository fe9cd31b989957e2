/*
 * Holds one playlist's schedule and options; the copy constructor clones a playlist under a new
 * identifier, optionally for another player.
 */
using System;

namespace DbLayer.DTO.Playlists
{
	public class PlaylistData
	{
		public Guid PlaylistID;
		public Guid PlayerID;
		public Guid BundleID;
		public long Start;
		public long End;
		public int StartTimeS;
		public int EndTimeS;
		public bool Shuffle;
		public DaysOfTheWeek WeekDays;
		public int Percent;
		public string Name;
		public bool Video;
		public TimeSpan Duration;

		public PlaylistData() { }

		/// <summary>
		/// Name, Video and Duration are not copied, so the copy keeps null, false and zero for
		/// them.
		/// </summary>
		public PlaylistData(PlaylistData data, Guid playerId = default(Guid))
		{
			PlaylistID = Guid.NewGuid();
			// Omitting playerId, or passing Guid.Empty, keeps the source's player.
			PlayerID = playerId == default(Guid) ? data.PlayerID : playerId;
			BundleID = data.BundleID;
			Start = data.Start;
			End = data.End;
			StartTimeS = data.StartTimeS;
			EndTimeS = data.EndTimeS;
			Shuffle = data.Shuffle;
			WeekDays = data.WeekDays;
			Percent = data.Percent;
		}
	}
}
