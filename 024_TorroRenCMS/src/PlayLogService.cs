/*
 * Turns play-log records from the play-log client into rows for the table. The three public
 * loaders differ only in the date bounds they send; each passes the returned items to Load. Load
 * looks up names and durations in bulk and builds one view model for each record that has design
 * data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DbLayer.DTO;
using MediaBase.Core.Entities;
using TorroRen.CMS.PlayLogsClient;

namespace TorroRen.CMS
{
    public class PlayLogService
    {
		/// <summary>
		/// Loads entries from one second after startDate onward, so an entry ending exactly at the
		/// anchor is not fetched again. SpecifyKind relabels the kind as UTC without converting the
		/// clock time.
		/// </summary>
		public IList<PlayLogViewModel> LoadByStart(Guid playerId, DateTime startDate, int count, bool ascending)
		{
			PagedList<PlayLogEntry> playLogEntries = AppCMS.PlayLogsClient.Read(new SearchParams()
			{
				DateFrom = DateTime.SpecifyKind(startDate.AddSeconds(1), DateTimeKind.Utc),
				PlayerIds = new List<Guid>() { playerId },
				ItemsPerPage = count
			});

			return Load(playLogEntries?.Items);
		}

		/// <summary>
		/// Mirrors LoadByStart: loads entries up to one second before endDate.
		/// </summary>
		public IList<PlayLogViewModel> LoadByEnd(Guid playerId, DateTime endDate, int count, bool ascending)
		{
			PagedList<PlayLogEntry> playLogEntries = AppCMS.PlayLogsClient.Read(new SearchParams()
			{
				DateTo = DateTime.SpecifyKind(endDate.AddSeconds(-1), DateTimeKind.Utc),
				PlayerIds = new List<Guid>() { playerId },
				ItemsPerPage = count
			});

			return Load(playLogEntries?.Items);
		}
		
		public IList<PlayLogViewModel> LoadBetween(Guid playerId, DateTime startDate, DateTime endDate, int count, bool ascending)
		{
			PagedList<PlayLogEntry> playLogEntries = AppCMS.PlayLogsClient.Read(new SearchParams()
			{
				DateFrom = DateTime.SpecifyKind(startDate, DateTimeKind.Utc),
				DateTo = DateTime.SpecifyKind(endDate, DateTimeKind.Utc),
				PlayerIds = new List<Guid>() { playerId },
				ItemsPerPage = count
			});

			return Load(playLogEntries?.Items);
		}

		/// <summary>
		/// Null or empty input returns an empty list. A record's name comes from the track's artist
		/// and title, then the playlist name, then the design's track name. Records with no design
		/// data are skipped.
		/// </summary>
		private IList<PlayLogViewModel> Load(IEnumerable<PlayLogEntry> playLogEntries)
		{
			if (playLogEntries == null || !playLogEntries.Any())
				return new List<PlayLogViewModel>();

			Guid[] playlistIds = playLogEntries.Select(x => x.PlaylistId).Distinct().ToArray();
			Guid[] trackIds = playLogEntries.Select(x => x.TrackId).Distinct().ToArray();

			// ToDictionary throws if a lookup returns the same key twice.
			Dictionary<Guid, string> names = AppCMS.Db.Bundles.GetBundlesPlayLogData(playlistIds).ToDictionary(x => x.BundleID, x => x.Name);
			Dictionary<Guid, DesignPlayLogData> designs = AppCMS.Db.Designs.GetDesignsPlayLogData(trackIds).ToDictionary(x => x.URN, x => x);
			Dictionary<Guid, TrackInfo> tracks = AppCMS.Mediabase.GetTracks(trackIds).ToDictionary(x => x.Id, x => x);

			var viewModels = new List<PlayLogViewModel>();

			foreach (PlayLogEntry playLog in playLogEntries)
			{
				Guid trackId = playLog.TrackId;

				if (!designs.ContainsKey(trackId))
					continue;

				DesignPlayLogData design = designs[trackId];

				string designName;
				if (tracks.ContainsKey(trackId))
				{
					if (!string.IsNullOrEmpty(tracks[trackId].Artist) && !string.IsNullOrEmpty(tracks[trackId].Title))
						designName = string.Format("{0} - {1}", tracks[trackId].Artist, tracks[trackId].Title);
					else if (!string.IsNullOrEmpty(tracks[trackId].Artist))
						designName = tracks[trackId].Artist;
					else
						designName = tracks[trackId].Title;
				}
				else if (names.ContainsKey(playLog.PlaylistId))
				{
					designName = names[playLog.PlaylistId];
				}
				else
				{
					designName = design.TrackName;
				}

				var viewModel = new PlayLogViewModel
				{
					Name = designName,
					StartDate = playLog.PlayedAt - TimeSpan.FromMilliseconds(design.DurationMs),
					EndDate = playLog.PlayedAt
				};

				viewModels.Add(viewModel);
			}

			return viewModels;
		}
		
    }
}
