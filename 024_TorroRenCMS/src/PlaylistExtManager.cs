/*
 * Holds one player's timesheet in memory between a database load and a save made in a single
 * transaction. The constructor calls LoadData, which reads reels and timesheet through
 * TimesheetLoader and records the player's background audio and video zone IDs. Clear, Add and
 * Enumerate work on that loaded list. SaveData deletes the player's stored rows and writes every
 * item and its reels back, but does nothing after a failed load.
 */
using System;
using DbLayer.DTO;
using DbLayer.DTO.Playlists;
using Playlist.Data;
using System.Collections.Generic;
using System.Linq;

using NLog;

namespace TorroRen.CMS
{
	public class PlaylistExtManager
	{
		private readonly Logger _logger = LogManager.GetCurrentClassLogger();

		private Guid _activePlayerID;
		private IList<TimesheetItem> _timesheet;
		private bool _loadFailed;
		private const int DaysPerWeek = 7;

		private Guid _bgAudioZoneID = Guid.Empty;
		private Guid _bgVideoZoneID = Guid.Empty;

		private Random _rnd = new Random();

		public void Clear()
		{
			_timesheet.Clear();
		}

		public void Add(TimesheetItem item)
		{
			_timesheet.Add(item);
		}

		/// <summary>
		/// For each week day independently build no more than 14 different bundles during 7 days
		/// </summary>
		private const int MaxNumberDifferentBundles = 14;

		public PlaylistExtManager(Guid activePlayerID)
		{
			_logger.Debug("creating");
			_activePlayerID = activePlayerID;

			_logger.Debug("load data");
			LoadData();

			_logger.Debug("created");
		}

		public IEnumerable<TimesheetItem> Enumerate()
		{
			return _timesheet;
		}

		public void LoadData()
		{
			_timesheet = new List<TimesheetItem>();
			// Stays set until the timesheet is read, so SaveData will not delete the player's
			// stored rows after a failed load. A failure while reading zones comes after the flag
			// is cleared and leaves it clear.
			_loadFailed = true;
			try {
				_timesheet          = TimesheetLoader.LoadTimesheet(AppCMS.Db, _activePlayerID, TimesheetLoader.LoadReels(AppCMS.Db, _activePlayerID));
				_loadFailed = false;
				ZoneData[] zoneDatas= AppCMS.Db.Players.GetZones(_activePlayerID).ToArray();
				foreach (var zd in zoneDatas) {
					// A later zone of the same type overwrites an earlier one, and zones of any
					// other type are ignored.
					switch (zd.Z) {
						case (int)ZoneType.Audio:
							_bgAudioZoneID = zd.ZoneID;
							break;
						case (int)ZoneType.Video:
							_bgVideoZoneID = zd.ZoneID;
							break;
					}
				}
			} catch (Exception ex) {
				_logger.Error("Невозможно получить данные", ex);
			}
		}

		public void SaveData()
		{
			if (_loadFailed) {
				_logger.Error("Timesheet was not loaded; save skipped");
				return;
			}
			// Old rows are deleted and new rows written in one transaction, so a failed write
			// should not leave the player with its rows deleted.
			AppCMS.Db.Transaction ("PlaylistEx SaveData", () => {
				AppCMS.Db.PlaylistExt.DeleteForPlayer(_activePlayerID);

				foreach (var item in _timesheet) {
					AppCMS.Db.PlaylistExt.Update(item);
					foreach (var reel in item.Reels)
						AppCMS.Db.PlaylistExt.Update(reel);
				}
			});
		}

		public void Generate()
		{
			AppCMS.Db.Players.GeneratePlaylist(Guid.Empty, _activePlayerID);
		}
	}
}
