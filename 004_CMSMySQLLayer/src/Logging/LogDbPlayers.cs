/*
 * Wraps another IDbPlayers, forwards every call to it, and adds an entry to the user event log
 * after many of the calls that change player data. Reads, and a number of writes, pass straight
 * through with no logging. A logged change usually runs the inner call, then fetches the player's
 * PlayerInfoStat. It writes a message built from those stats through the inherited Log, tagged
 * with the Players source, only when that lookup returns non-null. Each logged call therefore
 * costs an extra stats query plus an insert into the event log, and nothing is logged if the inner
 * call throws.
 */
using System;
using System.Collections.Generic;
using DbLayer.DTO;
using DbLayer.DTO.Players;
using DbLayer.Interface;

namespace CMSMySQLLayer.Logging
{
	internal class LogDbPlayers : LogRepository, IDbPlayers
	{
		/// <summary>
		/// The wrapped implementation that does the real work; every member delegates to it, and it
		/// is also queried for the stats text that the messages embed.
		/// </summary>
		private readonly IDbPlayers _dbPlayers;

		/// <summary>
		/// Fixes the event source to Players, so every entry written from this class carries
		/// EventSourceId 2.
		/// </summary>
		public LogDbPlayers(IDbUserEventLogs dbUserEventLogs, IDbPlayers dbPlayers)
			: base(CmsEventSource.Players, dbUserEventLogs)
		{
			_dbPlayers = dbPlayers;
		}

		/// <summary>
		/// Stats are read after the change, so the logged description reflects the player with its
		/// new client; if the lookup returns null the change has still been passed on, but no entry
		/// is written.
		/// </summary>
		public void ChangeClient(Guid playerID, Guid newClientId)
		{
			_dbPlayers.ChangeClient(playerID, newClientId);

			var playerInfoStat = _dbPlayers.GetPlayerStats(playerID);
			if (playerInfoStat != null)
			{
				Log(string.Format("Назначен клиент {0} для плеера: {1}", newClientId, playerInfoStat));
			}
		}

		public int CountPlayersByClientId(Guid clientId)
		{
			return _dbPlayers.CountPlayersByClientId(clientId);
		}

		/// <summary>
		/// Stats are taken before the delete, so the message describes the player as it stood
		/// before removal, whatever the lookup would return afterwards.
		/// </summary>
		public void Delete(Guid playerToDelete)
		{
			var playerInfoStat = _dbPlayers.GetPlayerStats(playerToDelete);
			_dbPlayers.Delete(playerToDelete);
			if (playerInfoStat != null)
			{
				Log(string.Format("Удален плеер: {0}", playerInfoStat));
			}
		}

		/// <summary>
		/// Logs unconditionally with only the client id in the text, since no single player is
		/// described; the entry is written even when no players matched.
		/// </summary>
		public void DeleteClientId(Guid clientID)
		{
			_dbPlayers.DeleteClientId(clientID);
			Log(string.Format("Удалены плееры клиента {0}", clientID));
		}

		/// <summary>
		/// Same pattern as DeleteClientId but keyed by pointID, which is the id that appears in the
		/// message.
		/// </summary>
		public void DeleteClientIdByPointId(Guid pointID)
		{
			_dbPlayers.DeleteClientIdByPointId(pointID);
			Log(string.Format("Удалены плееры клиента группы {0}", pointID));
		}

		/// <summary>
		/// Playlist generation is forwarded without any event-log entry. The same holds for the
		/// fade inserts, merging, bulk moves, playlist-task status changes, last-seen and date-time
		/// updates further down.
		/// </summary>
		public Guid GeneratePlaylist(Guid playlistTaskID, Guid player)
		{
			return _dbPlayers.GeneratePlaylist(playlistTaskID, player);
		}

		public void GeneratePlaylistForBundle(Guid bundleID)
		{
			_dbPlayers.GeneratePlaylistForBundle(bundleID);
		}

		/// <summary>
		/// Plain reads from here through GetZones are forwarded unchanged and never logged; their
		/// results, including out parameters, are exactly what the inner implementation supplies.
		/// </summary>
		public IEnumerable<PlayerInfo> GetAllPlayers()
		{
			return _dbPlayers.GetAllPlayers();
		}

		public PlayerInfoStat GetPlayerStats(Guid playerID)
		{
			return _dbPlayers.GetPlayerStats(playerID);
		}

		public IEnumerable<PlayerInfo> GetAllPlayersStats()
		{
			return _dbPlayers.GetAllPlayersStats();
		}

		public IEnumerable<PlayerInfo> GetChildrenPlayers(Guid parent)
		{
			return _dbPlayers.GetChildrenPlayers(parent);
		}

		public IEnumerable<PlayerInfo> GetFailedPlayers()
		{
			return _dbPlayers.GetFailedPlayers();
		}

		public Guid GetLicenseKeyByPin(int pin)
		{
			return _dbPlayers.GetLicenseKeyByPin(pin);
		}

		public PlayerLimits GetLimits(Guid playerID)
		{
			return _dbPlayers.GetLimits(playerID);
		}

		public void GetPlayerAddress(Guid playerID, out string placeName, out string address, out string room,
			out string name, out string email, out string phone, out double latitude, out double longitude)
		{
			_dbPlayers.GetPlayerAddress(playerID, out placeName, out address, out room, out name, out email, out phone,
				out latitude, out longitude);
		}

		public PlayerInfo GetPlayerAttributes(Guid PlayerID)
		{
			return _dbPlayers.GetPlayerAttributes(PlayerID);
		}

		public Guid GetPlayerByLicense(Guid licenseKey)
		{
			return _dbPlayers.GetPlayerByLicense(licenseKey);
		}

		public Guid GetPlayerByZoneID(Guid ZoneID)
		{
			return _dbPlayers.GetPlayerByZoneID(ZoneID);
		}

		public PlayerData GetPlayerData(Guid PlayerID)
		{
			return _dbPlayers.GetPlayerData(PlayerID);
		}

		public void GetPlayerLicense(Guid playerID, out string licenseName, out string licenseEmail, out string licenseKey,
			out int licensePeriodMonth, out long createDate, out long renewDate, out long expireDate, out bool licenseActive)
		{
			_dbPlayers.GetPlayerLicense(playerID, out licenseName, out licenseEmail, out licenseKey, out licensePeriodMonth,
				out createDate, out renewDate, out expireDate, out licenseActive);
		}

		public void GetPlayerMetrics(Guid playerID, out int width, out int height)
		{
			_dbPlayers.GetPlayerMetrics(playerID, out width, out height);
		}

		public IEnumerable<PlayerNote> GetPlayerNotes(Guid playerId)
		{
			return _dbPlayers.GetPlayerNotes(playerId);
		}

		public bool PlayerNoteExists(Guid playerNoteId)
		{
			return _dbPlayers.PlayerNoteExists(playerNoteId);
		}

		public int GetPlayerPin(Guid playerID)
		{
			return _dbPlayers.GetPlayerPin(playerID);
		}

		public Dictionary<Guid, string> GetPlayersByClientId(Guid clientId)
		{
			return _dbPlayers.GetPlayersByClientId(clientId);
		}

		public Dictionary<Guid, string> GetPlayersByPlaylist(string bundleId)
		{
			return _dbPlayers.GetPlayersByPlaylist(bundleId);
		}

		public void GetPlayerState(Guid playerID, out int state)
		{
			_dbPlayers.GetPlayerState(playerID, out state);
		}

		public void GetPlayerVolume(
			Guid playerID,
			out int zoneVolume,
			out int zoneReelVolume,
			out int zoneVideoVolume,
			out int zoneVideoReelVolume)
		{
			_dbPlayers.GetPlayerVolume(playerID, out zoneVolume, out zoneReelVolume, out zoneVideoVolume, out zoneVideoReelVolume);
		}

		public PlaylistTask GetPlaylistTaskForPlayer(Guid playerID)
		{
			return _dbPlayers.GetPlaylistTaskForPlayer(playerID);
		}

		public Guid GetProgramID(Guid playerID)
		{
			return _dbPlayers.GetProgramID(playerID);
		}

		public ProgramUpdatedData GetProgramUpdateForPlayer(Guid playerID)
		{
			return _dbPlayers.GetProgramUpdateForPlayer(playerID);
		}

		public IEnumerable<ZoneData> GetZones(Guid playerID)
		{
			return _dbPlayers.GetZones(playerID);
		}

		/// <summary>
		/// The stats lookup follows the insert so the new row can be found. The raw APIVersion,
		/// HardwareKey and MACAddress arguments are appended to the message alongside the stats
		/// text.
		/// </summary>
		public void InsertNewPlayer(Guid PlayerID, string APIVersion, string HardwareKey, string MACAddress)
		{
			_dbPlayers.InsertNewPlayer(PlayerID, APIVersion, HardwareKey, MACAddress);

			var playerInfoStat = _dbPlayers.GetPlayerStats(PlayerID);
			if (playerInfoStat != null)
			{
				Log(string.Format("Добавлен плеер: {0}, APIVersion: {1}, HardwareKey: {2}, MACAddress: {3}", playerInfoStat,
					APIVersion, HardwareKey, MACAddress));
			}
		}

		public void InsertPlayerFade(Guid player, FadeParams fade)
		{
			_dbPlayers.InsertPlayerFade(player, fade);
		}

		public void InsertPlayerVideoFade(Guid player, FadeParams fade)
		{
			_dbPlayers.InsertPlayerVideoFade(player, fade);
		}

		/// <summary>
		/// The player to describe comes from playerNote.PlayerId, and the note text is embedded in
		/// double quotes. playerNote must be non-null, because it is dereferenced again after the
		/// inner update has run.
		/// </summary>
		public void UpdatePlayerNote(PlayerNote playerNote)
		{
			_dbPlayers.UpdatePlayerNote(playerNote);

			var playerInfoStat = _dbPlayers.GetPlayerStats(playerNote.PlayerId);
			if (playerInfoStat != null)
			{
				Log(string.Format("Обновлено примечание: \"{0}\" для плеера: {1}", playerNote.Text, playerInfoStat));
			}
		}

		public void MergePlayers(Guid realPlayerID, Guid tempPlayerID)
		{
			_dbPlayers.MergePlayers(realPlayerID, tempPlayerID);
		}

		/// <summary>
		/// Only newGroupID appears in the text; newClientID is passed on but not logged, including
		/// when it is null.
		/// </summary>
		public void MovePlayer(Guid playerID, Guid newGroupID, Guid? newClientID)
		{
			_dbPlayers.MovePlayer(playerID, newGroupID, newClientID);
			var playerInfoStat = _dbPlayers.GetPlayerStats(playerID);
			if (playerInfoStat != null)
			{
				Log(string.Format("В группу {0} перемещен плеер: {1}", newGroupID, playerInfoStat));
			}
		}

		public void MovePlayers(Guid oldGroupID, Guid newGroupID)
		{
			_dbPlayers.MovePlayers(oldGroupID, newGroupID);
		}

		public PlaylistTask NextPlayerToGenerate()
		{
			return _dbPlayers.NextPlayerToGenerate();
		}

		public void SetProgramUpdateForPlayer(Guid player)
		{
			_dbPlayers.SetProgramUpdateForPlayer(player);
		}

		public void SetUpdatesPlaylistsForBundle(Guid bundleId)
		{
			_dbPlayers.SetUpdatesPlaylistsForBundle(bundleId);
		}

		public void PlaylistTaskDone(Guid playlistTaskID)
		{
			_dbPlayers.PlaylistTaskDone(playlistTaskID);
		}

		public void PlaylistTaskSetError(Guid playlistTaskID)
		{
			_dbPlayers.PlaylistTaskSetError(playlistTaskID);
		}

		/// <summary>
		/// Like Delete, this reads stats first so the permanently removed player can still be
		/// described in the message.
		/// </summary>
		public void RealDelete(Guid playerToDelete)
		{
			var playerInfoStat = _dbPlayers.GetPlayerStats(playerToDelete);
			_dbPlayers.RealDelete(playerToDelete);
			if (playerInfoStat != null)
			{
				Log(string.Format("Полностью удален плеер: {0}", playerInfoStat));
			}
		}

		/// <summary>
		/// Here the lookup follows the restore, the reverse of Delete, so the message reflects the
		/// record after it has been restored.
		/// </summary>
		public void Restore(Guid playerToRestore)
		{
			_dbPlayers.Restore(playerToRestore);
			var playerInfoStat = _dbPlayers.GetPlayerStats(playerToRestore);
			if (playerInfoStat != null)
			{
				Log(string.Format("Восстановлен плеер: {0}", playerInfoStat));
			}
		}

		/// <summary>
		/// Program-wide operations log a fixed message with no player or id attached.
		/// </summary>
		public void UpdateAllProgram()
		{
			_dbPlayers.UpdateAllProgram();
			Log("Обновлены все программы");
		}

		public void UpdateChangedProgram()
		{
			_dbPlayers.UpdateChangedProgram();
			Log("Обновлена измененная программа");
		}

		/// <summary>
		/// Logged unconditionally with both ids; ClientID fills the first placeholder and
		/// PointTreeID the second.
		/// </summary>
		public void UpdateClientIdByPointId(Guid ClientID, Guid PointTreeID)
		{
			_dbPlayers.UpdateClientIdByPointId(ClientID, PointTreeID);
			Log(string.Format("Обновлен клиент {0} для группы {1}", ClientID, PointTreeID));
		}

		public void UpdateCopyrightType(Guid playerID, Guid copyrightType)
		{
			_dbPlayers.UpdateCopyrightType(playerID, copyrightType);
			var playerInfoStat = _dbPlayers.GetPlayerStats(playerID);
			if (playerInfoStat != null)
			{
				Log(string.Format("Обновлен тип Copyright {0} для плеера: {1}", copyrightType, playerInfoStat));
			}
		}

		/// <summary>
		/// Every call writes an entry, so each progress report adds its own log row. For example,
		/// status 1 with 5 processed of 20 renders as "1 [5 из 20]" before the stats text.
		/// </summary>
		public void UpdateDownloadStatus(Guid playerId, int status, int processedItemsCount, int totalItemsCount)
		{
			_dbPlayers.UpdateDownloadStatus(playerId, status, processedItemsCount, totalItemsCount);
			var playerInfoStat = _dbPlayers.GetPlayerStats(playerId);
			if (playerInfoStat != null)
			{
				Log(string.Format("Обновлен статус загрузки {0} [{1} из {2}] для плеера: {3}", status, processedItemsCount, totalItemsCount, playerInfoStat));
			}
		}

		public bool UpdateLastSeen(Guid playerID)
		{
			return _dbPlayers.UpdateLastSeen(playerID);
		}

		/// <summary>
		/// limits is only dereferenced inside the non-null branch, after the inner update, so the
		/// six logged fields are the values passed in rather than values re-read from storage.
		/// </summary>
		public void UpdateLimits(Guid playerID, PlayerLimits limits)
		{
			_dbPlayers.UpdateLimits(playerID, limits);
			var playerInfoStat = _dbPlayers.GetPlayerStats(playerID);
			if (playerInfoStat != null)
			{
				Log(string.Format("Обновлены лимиты day:{0}, week:{1}, month:{2}, daysOfWeek:{3}, timeFrom:{4}, timeTo:{5} для плеера: {6}",
					limits.DayLimit, limits.WeekLimit, limits.MonthLimit, limits.DaysOfWeekMask, limits.TimeFrom, limits.TimeTo, playerInfoStat));
			}
		}

		public void UpdateNewPlayers(Guid newPlayerGroup)
		{
			_dbPlayers.UpdateNewPlayers(newPlayerGroup);
		}

		/// <summary>
		/// Every address field, including both coordinates, is written into the message as passed.
		/// </summary>
		public void UpdatePlayerAddress(Guid playerID, string placeName, string address, string room, string name,
			string email, string phone, double latitude, double longitude)
		{
			_dbPlayers.UpdatePlayerAddress(playerID, placeName, address, room, name, email, phone, latitude, longitude);
			var playerInfoStat = _dbPlayers.GetPlayerStats(playerID);
			if (playerInfoStat != null)
			{
				Log(string.Format("Обновлен адрес placeName:{0}, address:{1}, room:{2}, name:{3}, email:{4}, phone:{5}, [latitude:{6} x longitude:{7}] для плеера: {8}",
					placeName, address, room, name, email, phone, latitude, longitude, playerInfoStat));
			}
		}

		public void UpdatePlayerData(Guid PlayerID, string APIVersion, string HardwareKey, string MACAddress)
		{
			_dbPlayers.UpdatePlayerData(PlayerID, APIVersion, HardwareKey, MACAddress);
			var playerInfoStat = _dbPlayers.GetPlayerStats(PlayerID);
			if (playerInfoStat != null)
			{
				Log(string.Format("Обновлены данные APIVersion:{0}, HardwareKey:{1}, MACAddress:{2} для плеера: {3}",
					APIVersion, HardwareKey, MACAddress, playerInfoStat));
			}
		}

		public void UpdatePlayerDateTimeData(Guid player, DateTime playerLocal, int utcOffset)
		{
			_dbPlayers.UpdatePlayerDateTimeData(player, playerLocal, utcOffset);
		}

		/// <summary>
		/// defaultDurationS is shown in the message with a seconds suffix.
		/// </summary>
		public void UpdatePlayerDefaultDuration(Guid player, int defaultDurationS)
		{
			_dbPlayers.UpdatePlayerDefaultDuration(player, defaultDurationS);
			var playerInfoStat = _dbPlayers.GetPlayerStats(player);
			if (playerInfoStat != null)
			{
				Log(string.Format("Обновлен шаг программы по умолчанию ({0} с) для плеера: {1}", defaultDurationS, playerInfoStat));
			}
		}

		/// <summary>
		/// Unlike InsertPlayerFade and UpdatePlayerVideoFade, this update is logged, though the
		/// FadeParams values themselves are not included in the message.
		/// </summary>
		public void UpdatePlayerFade(Guid player, FadeParams fade)
		{
			_dbPlayers.UpdatePlayerFade(player, fade);
			var playerInfoStat = _dbPlayers.GetPlayerStats(player);
			if (playerInfoStat != null)
			{
				Log(string.Format("Обновились настройки затухания для плеера: {0}", playerInfoStat));
			}
		}

		public void UpdatePlayerIPAddress(Guid player, string ipAddress)
		{
			_dbPlayers.UpdatePlayerIPAddress(player, ipAddress);
			var playerInfoStat = _dbPlayers.GetPlayerStats(player);
			if (playerInfoStat != null)
			{
				Log(string.Format("Обновлен ip адрес {0} для плеера: {1}", ipAddress, playerInfoStat));
			}
		}

		/// <summary>
		/// The message carries the name, email, key and period, but not the three dates or the
		/// active flag.
		/// </summary>
		public void UpdatePlayerLicense(Guid playerID, string licenseName, string licenseEmail, string licenseKey,
			int licensePeriodMonth, long createDate, long renewDate, long expireDate, bool licenseActive)
		{
			_dbPlayers.UpdatePlayerLicense(playerID, licenseName, licenseEmail, licenseKey, licensePeriodMonth, createDate, renewDate, expireDate, licenseActive);
			var playerInfoStat = _dbPlayers.GetPlayerStats(playerID);
			if (playerInfoStat != null)
			{
				Log(string.Format("Обновлены данные лицензии licenseName:{0}, licenseEmail:{1}, licenseKey:{2}, licensePeriodMonth:{3} для плеера: {4}",
					licenseName, licenseEmail, licenseKey, licensePeriodMonth, playerInfoStat));
			}
		}

		public void UpdatePlayerMetrics(Guid player, int width, int height)
		{
			_dbPlayers.UpdatePlayerMetrics(player, width, height);
			var playerInfoStat = _dbPlayers.GetPlayerStats(player);
			if (playerInfoStat != null)
			{
				Log(string.Format("Обновлены настройки видео Ширина {0} Высота {1} для плеера: {2}", width, height, playerInfoStat));
			}
		}

		/// <summary>
		/// Stats are read before renaming, so the message pairs the new name with the player's
		/// description as it was before the change.
		/// </summary>
		public void UpdatePlayerName(Guid player, string name)
		{
			var playerInfoStat = _dbPlayers.GetPlayerStats(player);
			_dbPlayers.UpdatePlayerName(player, name);
			if (playerInfoStat != null)
			{
				Log(string.Format("Обновлено название {0} для плеера: {1}", name, playerInfoStat));
			}
		}

		public void UpdatePlayerPayouts(Guid player, decimal payoutRightsSum, decimal payoutPlayerSum)
		{
			_dbPlayers.UpdatePlayerPayouts(player, payoutRightsSum, payoutPlayerSum);
			var playerInfoStat = _dbPlayers.GetPlayerStats(player);
			if (playerInfoStat != null)
			{
				Log(string.Format("Обновлены выплаты payoutRightsSum:{0}, payoutPlayerSum:{1} для плеера: {2}",
					payoutRightsSum, payoutPlayerSum, playerInfoStat));
			}
		}

		/// <summary>
		/// The pin returned by the inner call is captured first, then logged and handed back
		/// unchanged, so the logged value is exactly the one the caller receives.
		/// </summary>
		public int UpdatePlayerPin(Guid playerID)
		{
			var playerPin = _dbPlayers.UpdatePlayerPin(playerID);
			var playerInfoStat = _dbPlayers.GetPlayerStats(playerID);
			if (playerInfoStat != null)
			{
				Log(string.Format("Обновлен PIN {0} для плеера: {1}", playerPin, playerInfoStat));
			}
			return playerPin;
		}

		public void UpdatePlayerVideoFade(Guid player, FadeParams fade)
		{
			_dbPlayers.UpdatePlayerVideoFade(player, fade);
		}

		/// <summary>
		/// Stats are read after the volume change, so the player description reflects the updated
		/// state.
		/// </summary>
		public void UpdatePlayerVolume(Guid player, int zoneVolume, int zoneReelVolume, int zoneVideoVolume, int zoneVideoReelVolume)
		{
			_dbPlayers.UpdatePlayerVolume(player, zoneVolume, zoneReelVolume, zoneVideoVolume, zoneVideoReelVolume);

			var playerInfoStat = _dbPlayers.GetPlayerStats(player);
			if (playerInfoStat != null)
			{
				Log(string.Format("Обновлена громкость аудио:{0}, видео:{1}, ролики:{2} для плеера: {3}",
					zoneVolume, zoneReelVolume, zoneVideoVolume, playerInfoStat));
			}
		}

		/// <summary>
		/// disabled picks the leading word: true gives "Отключена" and false gives "Включена". The
		/// inner result is returned whether or not an entry was written.
		/// </summary>
		public bool UpdateReportDisabled(Guid playerID, bool disabled)
		{
			var disableResult = _dbPlayers.UpdateReportDisabled(playerID, disabled);
			var playerInfoStat = _dbPlayers.GetPlayerStats(playerID);
			if (playerInfoStat != null)
			{
				var message = disabled ? "Отключена" : "Включена";
				Log(string.Format("{0} рассылка предупреждений для плеера: {1}", message, playerInfoStat));
			}
			return disableResult;
		}

		public bool UpdateReported(Guid playerID)
		{
			return _dbPlayers.UpdateReported(playerID);
		}

		/// <summary>
		/// The note text comes from the argument object rather than being re-read, so it is still
		/// available after the inner delete.
		/// </summary>
		public void DeletePlayerNote(PlayerNote playerNote)
		{
			_dbPlayers.DeletePlayerNote(playerNote);
			var playerInfoStat = _dbPlayers.GetPlayerStats(playerNote.PlayerId);
			if (playerInfoStat != null)
			{
				Log(string.Format("Удалено примечание: \"{0}\" для плеера: {1}", playerNote.Text, playerInfoStat));
			}
		}
	}
}
