/*
 * Holds one reel entry of a playlist; the copy constructor clones it under a fresh record id,
 * optionally into another playlist.
 */
using System;

namespace DbLayer.DTO.Playlists
{
	public class PlaylistReelData
	{
		public Guid PlaylistReelRecordID;
		public Guid PlaylistID;
		public Guid BundleID;
		public int StartSkip;
		public int Skip;
		public string Name;

		public PlaylistReelData() { }

		public PlaylistReelData(PlaylistReelData reelData, Guid playlistId = default(Guid))
		{
			PlaylistReelRecordID = Guid.NewGuid();
			// An empty playlistId keeps the source's playlist.
			PlaylistID = playlistId == Guid.Empty ? reelData.PlaylistID : playlistId;
			BundleID = reelData.BundleID;
			StartSkip = reelData.StartSkip;
			Skip = reelData.Skip;
			Name = reelData.Name;
		}
	}
}
