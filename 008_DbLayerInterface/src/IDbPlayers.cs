/*
 * Declares the player repository. It covers creation, renaming, moving between groups and clients,
 * merging, and deletion by Delete or RealDelete with Restore. It also holds per-player settings
 * such as address, license, metrics, volume, fades, pin and limits. Playlist generation works
 * through PlaylistTask values and program update flags. Several getters return their fields
 * through out parameters in the same order that the matching Update method takes them, so a
 * read-modify-write can pass them straight back.
 */
using System;
using System.Collections.Generic;
using DbLayer.DTO;
using DbLayer.DTO.Players;

namespace DbLayer.Interface
{
    public interface IDbPlayers
    {

        void ChangeClient(Guid playerID, Guid newClientId);

        int CountPlayersByClientId(Guid clientId);

        void Delete(Guid playerToDelete);

        void DeleteClientId(Guid clientID);

        void DeleteClientIdByPointId(Guid pointID);

        /// <summary>
        /// Takes a playlist task id and a player id and returns a Guid.
        /// </summary>
        Guid GeneratePlaylist(Guid playlistTaskID, Guid player);

        void GeneratePlaylistForBundle(Guid bundleID);

        IEnumerable<PlayerInfo> GetAllPlayers();
        IEnumerable<PlayerInfo> GetAllPlayersStats();
        IEnumerable<PlayerInfo> GetChildrenPlayers(Guid parent);
        IEnumerable<PlayerInfo> GetFailedPlayers();

        /// <summary>
        /// Looks a license key up by an int pin; GetPlayerPin also returns an int, and
        /// UpdatePlayerPin takes only the player id and returns an int.
        /// </summary>
        Guid GetLicenseKeyByPin(int pin);
        PlayerLimits GetLimits(Guid playerID);

        /// <summary>
        /// Eight out values, from placeName through longitude, matching UpdatePlayerAddress
        /// parameter for parameter.
        /// </summary>
        void GetPlayerAddress(Guid playerID, out string placeName, out string address, out string room, out string name, out string email, out string phone, out double latitude, out double longitude);

        PlayerInfo GetPlayerAttributes(Guid PlayerID);

        Guid GetPlayerByLicense(Guid licenseKey);

        Guid GetPlayerByZoneID(Guid ZoneID);
        PlayerData GetPlayerData(Guid PlayerID);

        /// <summary>
        /// The create, renew and expire dates come back as Int64 values, not DateTime; the out list
        /// mirrors UpdatePlayerLicense in order.
        /// </summary>
        void GetPlayerLicense(Guid playerID, out string licenseName, out string licenseEmail, out string licenseKey, out int licensePeriodMonth, out Int64 createDate, out Int64 renewDate, out Int64 expireDate, out bool licenseActive);

        /// <summary>
        /// Width and height come out in the order UpdatePlayerMetrics takes them.
        /// </summary>
        void GetPlayerMetrics(Guid playerID, out int width, out int height);
        IEnumerable<PlayerNote> GetPlayerNotes(Guid playerID);

        bool PlayerNoteExists(Guid playerNoteId);

        PlayerInfoStat GetPlayerStats(Guid playerID);

        int GetPlayerPin(Guid playerID);

        Dictionary<Guid, String> GetPlayersByClientId(Guid clientId);

        /// <summary>
        /// Takes the bundle id as a string, unlike the Guid ids used elsewhere, and returns the
        /// same Guid-to-String map as GetPlayersByClientId.
        /// </summary>
        Dictionary<Guid, String> GetPlayersByPlaylist(string bundleId);

        /// <summary>
        /// Returns the state through a single out int rather than a return value.
        /// </summary>
        void GetPlayerState(Guid playerID, out int state);
        /// <summary>
        /// Four out volumes in the same order UpdatePlayerVolume takes them.
        /// </summary>
        void GetPlayerVolume(Guid playerID, out int zoneVolume, out int zoneReelVolume, out int zoneVideoVolume, out int zoneVideoReelVolume);

        PlaylistTask GetPlaylistTaskForPlayer(Guid playerID);

        Guid GetProgramID(Guid playerID);
        ProgramUpdatedData GetProgramUpdateForPlayer(Guid playerID);

        IEnumerable<ZoneData> GetZones(Guid playerID);

        void InsertNewPlayer(Guid PlayerID, string APIVersion, string HardwareKey, string MACAddress);

        /// <summary>
        /// Plain and video fades each have an Insert and an Update method taking a FadeParams.
        /// </summary>
        void InsertPlayerFade(Guid player, FadeParams fade);

        void InsertPlayerVideoFade(Guid player, FadeParams fade);

        void MergePlayers(Guid realPlayerID, Guid tempPlayerID);

        /// <summary>
        /// newClientID is nullable, so callers may pass null here, unlike ChangeClient, which
        /// requires a Guid.
        /// </summary>
        void MovePlayer(Guid playerID, Guid newGroupID, Guid? newClientID);

        void MovePlayers(Guid oldGroupID, Guid newGroupID);
        
        /// <summary>
        /// Returns a PlaylistTask; GeneratePlaylist, PlaylistTaskDone and PlaylistTaskSetError each
        /// take a playlistTaskID Guid.
        /// </summary>
        PlaylistTask NextPlayerToGenerate();

        void SetUpdatesPlaylistsForBundle(Guid bundleId);

        void SetProgramUpdateForPlayer(Guid player);

        void PlaylistTaskDone(Guid playlistTaskID);
        
        void PlaylistTaskSetError(Guid playlistTaskID);

        void RealDelete(Guid playerToDelete);

        void Restore(Guid playerToRestore);

        void UpdateAllProgram();

        void UpdateChangedProgram();

        void UpdateClientIdByPointId(Guid ClientID, Guid PointTreeID);

        void UpdateCopyrightType(Guid playerID, Guid copyrightType);
        /// <summary>
        /// Status, processed count and total count are all passed as Int32.
        /// </summary>
        void UpdateDownloadStatus(Guid playerId, Int32 status, Int32 processedItemsCount, Int32 totalItemsCount);

        /// <summary>
        /// Returns bool rather than void, as UpdateReportDisabled and UpdateReported also do, so
        /// callers get a result from each update.
        /// </summary>
        bool UpdateLastSeen(Guid playerID);

        void UpdateLimits(Guid playerID, PlayerLimits limits);
        void UpdateNewPlayers(Guid newPlayerGroup);

        void UpdatePlayerAddress(Guid playerID, string placeName, string address, string room, string name, string email, string phone, double latitude, double longitude);

        void UpdatePlayerData(Guid PlayerID, string APIVersion, string HardwareKey, string MACAddress);

        void UpdatePlayerDateTimeData(Guid player, DateTime playerLocal, int utcOffset);

        void UpdatePlayerDefaultDuration(Guid player, int defaultDurationS);

        void UpdatePlayerFade(Guid player, FadeParams fade);

        void UpdatePlayerIPAddress(Guid player, string ipAddress);

        void UpdatePlayerLicense(Guid playerID, string licenseName, string licenseEmail, string licenseKey, int licensePeriodMonth, Int64 createDate, Int64 renewDate, Int64 expireDate, bool licenseActive);

        void UpdatePlayerMetrics(Guid player, int width, int height);
        void UpdatePlayerName(Guid player, string name);

        void UpdatePlayerNote(PlayerNote playerNote);

        void DeletePlayerNote(PlayerNote playerNote);

        /// <summary>
        /// Both payout sums are decimal values.
        /// </summary>
        void UpdatePlayerPayouts(Guid player, decimal payoutRightsSum, decimal payoutPlayerSum);

        int UpdatePlayerPin(Guid playerID);

        void UpdatePlayerVideoFade(Guid player, FadeParams fade);

        void UpdatePlayerVolume(Guid player, int zoneVolume, int zoneReelVolume, int zoneVideoVolume, int zoneVideoReelVolume);

        bool UpdateReportDisabled(Guid playerID, bool disabled);

        bool UpdateReported(Guid playerID);
    }
}
