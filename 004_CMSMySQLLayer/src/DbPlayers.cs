/*
 * Stores and reads player records in a MySQL database: registration with default zones, zone
 * volume and fade settings, address, license and pin, limits, notes, group and client membership,
 * soft and hard deletion, and a queue of playlist-generation tasks. Each method that issues a
 * single query builds a command from one of the SQL constants, binds values with Database.AddParam
 * and runs it through the inherited TryExecute helpers on dbconn while holding db.lockdb, so such
 * calls through the same Database object run one at a time. Multi-step operations (registration,
 * pin generation, merging, program-id refresh) run inside db.Transaction and call the single-query
 * methods from there; C# locks are reentrant, so nested lock(db.lockdb) calls on the same thread
 * do not block. Methods that yield rows keep the lock and the reader open until the caller
 * finishes or disposes the enumeration.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading;
using DbLayer.DTO;
using DbLayer.Interface;
using DbLayer.DTO.Players;
using Common.Logging;
using TorroRen.CMS.Authorization;

namespace CMSMySQLLayer
{
    public class DbPlayers : DbBase, IDbPlayers
    {
        /// <summary>
        /// Logger for this class; used only for the debug timing messages in GetPlayerAttributes
        /// and NextPlayerToGenerate.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Modulus for NextPin, so generated pins fall in 0 to 99999998, which is 99999999 possible
        /// values, all fitting in eight decimal digits.
        /// </summary>
        private const int MaxPin = 99999999;
        /// <summary>
        /// Fade set given to the main zone of a newly registered player: all five timings take
        /// _DefaultFadeS, which is 5.
        /// </summary>
        private static readonly FadeParams _DefaultFade = new FadeParams
        {
            FadeIn = _DefaultFadeS,
            FadeOut = _DefaultFadeS,
            FadeCross = _DefaultFadeS,
            BgFadeIn = _DefaultFadeS,
            BgFadeOut = _DefaultFadeS,
        };
        /// <summary>
        /// All-zero fades, used for the reel and video reel zones created by InsertNewPlayer and,
        /// through _DefaultVideoFade, for the video zone.
        /// </summary>
        private static readonly FadeParams _ZeroFade = new FadeParams
        {
            FadeIn = 0,
            FadeOut = 0,
            FadeCross = 0,
            BgFadeIn = 0,
            BgFadeOut = 0,
        };
        /// <summary>
        /// Video zones therefore start with the same all-zero timings as _ZeroFade.
        /// </summary>
        private static readonly FadeParams _DefaultVideoFade = _ZeroFade;
        /// <summary>
        /// Volume written to every zone at registration, and the value GetPlayerVolume returns for
        /// any zone row that is missing.
        /// </summary>
        private const int _DefaultVolume = 100;

        #region sql

        private const string SqlUpdateCopyrightType = "UPDATE Players SET CopyrightType = @CopyrightType WHERE PlayerID = @pid LIMIT 1";
        /// <summary>
        /// Must remain a const: static field initializers run in textual order, and _DefaultFade
        /// above is built before this line, so a static readonly field here would still read as 0
        /// when that initializer runs.
        /// </summary>
        private const int _DefaultFadeS = 5;

        /// <summary>
        /// Timestamps use the database server's NOW(), not the application clock, so LastSeen and
        /// LastReported compare consistently with the NOW() arithmetic in sqlSelectFailedPlayers.
        /// </summary>
        private const string sqlUpdateLastSeen = "UPDATE Players SET LastSeen=NOW() WHERE PlayerID = @pid LIMIT 1";
        /// <summary>
        /// Stamping LastReported keeps a player out of sqlSelectFailedPlayers until its offline
        /// timeout has elapsed again since this moment.
        /// </summary>
        private const string sqlUpdateReported = "UPDATE Players SET LastReported=NOW() WHERE PlayerID = @pid LIMIT 1";
        private const string sqlUpdateLicenseActive = "UPDATE Players SET LicenseActive=@LicenseActive WHERE PlayerID = @pid LIMIT 1";
        /// <summary>
        /// The flag is bound as the text "1" or "0"; a set flag removes the player from
        /// sqlSelectFailedPlayers.
        /// </summary>
        private const string sqlUpdateReportDisabled = "UPDATE Players SET ReportDisabled=@disabled WHERE PlayerID = @pid LIMIT 1";
        /// <summary>
        /// Overwrites the Name that sqlInsertPlayer initially filled with the MAC address.
        /// </summary>
        private const string sqlUpdatePlayerName = "UPDATE Players SET Name=@name WHERE PlayerID = @pid LIMIT 1";
        /// <summary>
        /// Changes the identifier of an existing row; used only by MergePlayers through
        /// UpdatePlayerID.
        /// </summary>
        private const string sqlUpdatePlayerID = "UPDATE Players SET PlayerID=@npid WHERE PlayerID = @opid LIMIT 1";
        /// <summary>
        /// No LIMIT: every player attached to the given tree point gets the client.
        /// </summary>
        private const string sqlUpdateClientIdByPointId = "UPDATE Players SET ClientID=@clientid WHERE PointsTreeID = @pointid";
        /// <summary>
        /// Detaches all players of one client by setting ClientID to NULL; the player rows
        /// themselves stay.
        /// </summary>
        private const string sqlDeletePlayerClientID = "UPDATE Players SET ClientID= NULL WHERE ClientID = @clientid";
        /// <summary>
        /// Same detaching, restricted to the players of one tree point.
        /// </summary>
        private const string sqlDeleteClientIdByPointId = "UPDATE Players SET ClientID = NULL WHERE PointsTreeID = @pointid";

        /// <summary>
        /// Writes width and height into a single CoreZoneLayout row chosen by player and Z;
        /// UpdatePlayerMetrics always binds Z to 1.
        /// </summary>
        private const string sqlUpdatePlayerMetrics = "UPDATE CoreZoneLayout SET Width=@width, Height=@height WHERE PlayerID = @pid AND Z=@z LIMIT 1";
        /// <summary>
        /// No LIMIT, so every zone row of the player with that Z value changes.
        /// </summary>
        private const string sqlUpdateZoneVolume = "UPDATE CoreZoneLayout SET Volume = @Volume WHERE Z = @z and PlayerID = @pid";

        /// <summary>
        /// Upsert keyed on the note's unique key; when the row already exists the user, text and
        /// time are replaced but PlayerId keeps its stored value.
        /// </summary>
        private const string sqlInsertOrUpdatePlayerNote = "INSERT INTO player_notes (Id, UserId, PlayerId, Text, CreatedTimeUtc) " +
                                                           "VALUES (@id, @userId, @playerId, @text, @createdTimeUtc) ON DUPLICATE KEY UPDATE " +
                                                           "UserId=@userId, Text=@text, CreatedTimeUtc=@createdTimeUtc";

        /// <summary>
        /// Plain UPDATE: if the player has no PlayerData row nothing is written and no row is
        /// created.
        /// </summary>
        private const string SqlUpdatePlayerDateTimeData = "UPDATE PlayerData SET LocalDateTime=@LocalDateTime, UtcOffsetMinutes = @UtcOffsetMinutes WHERE PlayerID=@pid";
        /// <summary>
        /// No Z filter, so the default duration is set on every zone row of the player.
        /// </summary>
        private const string SqlUpdatePlayerDefaultDuration = "UPDATE CoreZoneLayout SET DefaultDurationS=@DefaultDurationS WHERE PlayerID=@pid";

        /// <summary>
        /// Both sums are replaced together in one statement; GetPlayerAttributes reads them back as
        /// decimals.
        /// </summary>
        private const string sqlUpdatePlayerPayouts =
                "UPDATE Players SET PayoutRightsSum = @PayoutRightsSum, PayoutPlayerSum = @PayoutPlayerSum WHERE PlayerID = @pid LIMIT 1";

        /// <summary>
        /// Like the date/time update, this only changes an existing PlayerData row and never
        /// creates one.
        /// </summary>
        private const string sqlUpdatePlayerIPAddress =
                "UPDATE PlayerData SET IPAddress = @IPAddress WHERE PlayerID = @pid LIMIT 1";

        /// <summary>
        /// Insert-or-update, so the first save creates the PlayerAddress row and later saves
        /// overwrite every column of it.
        /// </summary>
        private const string sqlUpdatePlayerAddress =
            "INSERT INTO PlayerAddress (PlayerID, PlaceName, Address, Room, ContactName, ContactEmail, ContactPhone, Latitude, Longitude)" +
            " VALUES (@pid, @PlaceName, @Address, @Room, @ContactName, @ContactEmail, @ContactPhone, @Latitude, @Longitude)" +
            " ON DUPLICATE KEY UPDATE PlaceName=@PlaceName, Address=@Address, Room=@Room, ContactName=@ContactName, ContactEmail=@ContactEmail, ContactPhone=@ContactPhone, Latitude = @Latitude, Longitude = @Longitude";

        /// <summary>
        /// Same insert-or-update pattern for the license; every column, including LicenseActive, is
        /// replaced on each save.
        /// </summary>
        private const string sqlUpdatePlayerLicense =
            "INSERT INTO PlayerLicense (PlayerID, LicenseName, LicenseEmail, LicenseKey, LicensePeriodMonth, CreateDate, RenewDate, ExpireDate, LicenseActive)" +
            " VALUES (@pid, @LicenseName, @LicenseEmail, @LicenseKey, @LicensePeriodMonth, @CreateDate, @RenewDate, @ExpireDate, @LicenseActive)" +
            " ON DUPLICATE KEY UPDATE LicenseName=@LicenseName, LicenseEmail=@LicenseEmail, LicenseKey=@LicenseKey, LicensePeriodMonth=@LicensePeriodMonth, CreateDate=@CreateDate, RenewDate=@RenewDate, ExpireDate=@ExpireDate, LicenseActive=@LicenseActive";

        /// <summary>
        /// Stores the pin against a license key; when that key already has a row, its pin is
        /// replaced instead of a second row being added.
        /// </summary>
        private const string sqlUpdateLicensePin =
            "INSERT INTO license_pin (LicenseKey, Pin) VALUES (@lk, @pin)" +
            " ON DUPLICATE KEY UPDATE Pin = @pin";

        /// <summary>
        /// Targets one zone row by player and Z; all fade setters share this statement and differ
        /// only in the Z they bind.
        /// </summary>
        private const string sqlUpdateZoneFade = "UPDATE CoreZoneLayout SET FadeIn=@fadein, FadeOut=@fadeout, FadeCross=@fadecross, BgFadeIn=@bgfadein, BgFadeOut=@bgfadeout WHERE PlayerID=@pid AND Z=@coordz";

        /// <summary>
        /// Used before the upsert in InsertNewPlayer to tell a first registration from a repeat.
        /// </summary>
        private const string sqlHavePlayer = "SELECT count(PlayerID) FROM Players WHERE PlayerID = @pid";
        /// <summary>
        /// New rows get a server-generated FaceID, Registered = NOW() and the MAC as their initial
        /// Name; on a duplicate only APIVersion, LastSeen and MAC change, so Name, FaceID,
        /// Registered and HardwareID keep their stored values.
        /// </summary>
        private const string sqlInsertPlayer = "INSERT INTO Players (PlayerID, HardwareID, FaceID, APIVersion, MAC, Registered, LastSeen, Name) VALUES (@pid, @hwid, UUID(), @apiver, @MAC, NOW(), @lastseen, @MAC) " +
                                               "ON DUPLICATE KEY UPDATE APIVersion=@apiver, LastSeen=@lastseen, MAC=@MAC";
        /// <summary>
        /// Every zone starts at zero size and position with a fresh server-generated ZoneID; only
        /// Z, volume and fades come from the caller.
        /// </summary>
        private const string sqlInsertZone = "INSERT INTO CoreZoneLayout (`PlayerID`, `ZoneID`, `Height`, `Width`, `X`, `Y`, `Z`, `Volume`, `FadeIn`, `FadeOut`, `FadeCross`, `BgFadeIn`, `BgFadeOut`)VALUES "
            + "(@pid, UUID(), 0, 0, 0, 0, @z, @volume, @fin, @fout, @fx, @bgfin, @bgfout)";
        /// <summary>
        /// Unlike sqlInsertPlayer on a duplicate, this also overwrites HardwareID, and it leaves
        /// LastSeen alone.
        /// </summary>
        private const string sqlUpdatePlayer = "UPDATE Players SET APIVersion=@apiver, HardwareID=@hwid, MAC=@MAC WHERE PlayerID=@pid LIMIT 1";
        /// <summary>
        /// GetPlayerData takes only FaceID from this row.
        /// </summary>
        private const string sqlSelectPlayerData = "SELECT FaceID, FaceWidth, FaceHeight FROM Players WHERE Players.PlayerID = @pid LIMIT 1";
        /// <summary>
        /// Reads the Z = 0 zone only; fades of other zones are available through GetZones.
        /// </summary>
        private const string sqlSelectPlayerFade = "SELECT FadeIn, FadeOut, FadeCross, BgFadeIn, BgFadeOut FROM CoreZoneLayout WHERE PlayerID = @pid AND Z=0 LIMIT 1";
        private const string sqlSelectPlayerVolume = "SELECT ZoneVolume, ZoneReelVolume, ZoneVideoVolume FROM PlayerData WHERE PlayerID = @pid LIMIT 1";
        /// <summary>
        /// Inner join: a note whose UserId has no user_accounts row is not returned. Login comes
        /// from the account, not from the note.
        /// </summary>
        private const string sqlSelectPlayerNotes = "SELECT player_notes.Id, UserId, Login, PlayerId, Text, CreatedTimeUtc " +
                                                    " FROM player_notes JOIN user_accounts ON user_accounts.Id = player_notes.UserId WHERE PlayerID = @pid";
        /// <summary>
        /// EXISTS yields 1 or 0, which PlayerNoteExists compares against 1.
        /// </summary>
        private const string sqlPlayerNoteExists = "SELECT EXISTS(SELECT 1 FROM player_notes WHERE Id = @id LIMIT 1)";
        /// <summary>
        /// ProgramID is regenerated by sqlUpdateProgram and sqlUpdateProgramForChanged;
        /// GetProgramID reads the current value.
        /// </summary>
        private const string sqlSelectPlayerProgramID = "SELECT ProgramID FROM Players WHERE PlayerID = @pid LIMIT 1";
        private const string sqlSelectPlayerMetrics = "SELECT FaceWidth, FaceHeight FROM Players WHERE PlayerID = @pid LIMIT 1";
        private const string sqlSelectPlayerAddress = "SELECT PlaceName, Address, Room, ContactName, ContactEmail, ContactPhone, Latitude, Longitude" +
                                                      " FROM PlayerAddress WHERE PlayerID = @pid LIMIT 1";
        private const string sqlSelectPlayerLicense = "SELECT LicenseName, LicenseEmail, LicenseKey, LicensePeriodMonth, CreateDate, RenewDate, ExpireDate, LicenseActive" +
                                                      " FROM PlayerLicense WHERE PlayerID = @pid LIMIT 1";
        /// <summary>
        /// Finds the pin through the player's license key; a player without a PlayerLicense row, or
        /// whose key has no pin, yields no row.
        /// </summary>
        private const string sqlSelectPlayerPin = "SELECT Pin FROM license_pin LEFT JOIN PlayerLicense ON license_pin.LicenseKey = PlayerLicense.LicenseKey WHERE PlayerID = @pid LIMIT 1";
        /// <summary>
        /// Used by UpdatePlayerPin to test whether a candidate pin is already taken.
        /// </summary>
        private const string sqlSelectLicenseKeyByPin = "SELECT LicenseKey FROM license_pin WHERE Pin = @pin LIMIT 1";
        /// <summary>
        /// Reverse lookup from a license key to the player holding it.
        /// </summary>
        private const string sqlSelectPlayerByLicense = "SELECT PlayerID FROM PlayerLicense WHERE LicenseKey = @key LIMIT 1";
        /// <summary>
        /// State is 1 for active players and 0 after sqlDeletePlayer.
        /// </summary>
        private const string sqlSelectPlayerState = "SELECT State FROM Players WHERE PlayerID = @pid LIMIT 1";
        /// <summary>
        /// Assigns the given group to every player that has no group yet.
        /// </summary>
        private const string sqlUpdateNewPlayers = "UPDATE Players SET PointsTreeID=@group WHERE PointsTreeID IS NULL";
        /// <summary>
        /// Moves all players of one group at once.
        /// </summary>
        private const string sqlMovePlayers = "UPDATE Players SET PointsTreeID=@newgroup WHERE PointsTreeID = @oldgroup";
        /// <summary>
        /// Changes group and client of one player together.
        /// </summary>
        private const string sqlMovePlayerClient = "UPDATE Players SET PointsTreeID=@newgroup, ClientID=@newClient WHERE PlayerID = @pid";
        /// <summary>
        /// Changes only the group of one player; ClientID keeps its value.
        /// </summary>
        private const string SqlMovePlayer = "UPDATE Players SET PointsTreeID=@newgroup WHERE PlayerID = @pid";
        private const string sqlChangeClient = "UPDATE Players SET ClientID =@newClient WHERE PlayerID = @pid";
        /// <summary>
        /// End is the largest End over all loops of all the player's zones; the LEFT JOINs keep the
        /// player row even when it has no zones, license or PlayerData, leaving those columns null.
        /// </summary>
        private const string sqlSelectPlayer = "SELECT DISTINCT Players.HardwareID, Players.Name, Players.APIVersion, Players.Registered, Players.LastSeen, Players.MAC, " +
                                                "Players.FaceID, Players.PointsTreeID, Players.ClientID, MAX(End) AS End, " +
                                                "ExpireDate, LicenseKey, ReportDisabled, Players.State, CopyrightType, PayoutRightsSum, PayoutPlayerSum, " +
                                                "PlayerData.IPAddress " +
                                                "FROM Players LEFT JOIN CoreZoneLayout ON CoreZoneLayout.PlayerID = Players.PlayerID " +
                                                "LEFT JOIN CoreZoneLoops ON CoreZoneLayout.ZoneID = CoreZoneLoops.ZoneID " +
                                                "LEFT JOIN PlayerLicense ON Players.PlayerID = PlayerLicense.PlayerID " +
                                                "LEFT JOIN PlayerData ON Players.PlayerID = PlayerData.PlayerID " +
                                                "WHERE Players.PlayerID = @pid LIMIT 1";

        /// <summary>
        /// Here End is the smallest End across the player's PlaylistExt rows, grouped so each
        /// player appears once.
        /// </summary>
        private const string sqlSelectAllPlayers = "SELECT Players.PlayerID, Players.Name, Players.LastSeen, Players.MAC, " +
                                                "Players.PointsTreeID, min(End) as End, " +
                                                "ExpireDate, LicenseKey, Players.State FROM Players LEFT JOIN PlaylistExt ON Players.PlayerID = PlaylistExt.PlayerID" +
                                                " LEFT JOIN PlayerLicense ON (Players.PlayerID = PlayerLicense.PlayerID) GROUP BY Players.PlayerID";

        /// <summary>
        /// Minimal name and date columns for one player.
        /// </summary>
        private const string sqlSelectPlayerStats = "SELECT Name, Registered, LastSeen FROM Players WHERE PlayerID = @pid LIMIT 1";
        /// <summary>
        /// Same columns for every player, without the PlayerID.
        /// </summary>
        private const string sqlSelectAllPlayersStats = "SELECT Name, Registered, LastSeen FROM Players;";

        /// <summary>
        /// Maps a zone back to the player that owns it.
        /// </summary>
        private const string sqlSelectPlayerByZone = "SELECT PlayerID FROM CoreZoneLayout WHERE ZoneID = @zid LIMIT 1";

        /// <summary>
        /// Returns the players directly under one tree node, regardless of State.
        /// </summary>
        private const string sqlSelectPlayersByParent = "SELECT PlayerID, PointsTreeID, Name, State, ClientID FROM Players WHERE PointsTreeID = @parent";

        /// <summary>
        /// Physical delete, as opposed to sqlDeletePlayer, which only sets State to 0.
        /// </summary>
        private const string sqlFullDeletePlayer = "DELETE FROM Players WHERE Players.PlayerID = @pid";
        /// <summary>
        /// Soft delete: State 0 hides the player from the State = 1 filters in
        /// sqlSelectFailedPlayers and the second half of sqlSelectPlayersByPlaylist;
        /// sqlRestorePlayer sets it back to 1.
        /// </summary>
        private const string sqlDeletePlayer = "UPDATE Players SET Players.State = 0 WHERE Players.PlayerID = @pid";
        private const string sqlRestorePlayer = "UPDATE Players SET Players.State = 1 WHERE Players.PlayerID = @pid";

        /// <summary>
        /// No WHERE clause: every player gets a new ProgramID. MySQL evaluates UUID() for each row,
        /// so the values differ between players.
        /// </summary>
        private const string sqlUpdateProgram = "UPDATE Players SET ProgramID = UUID() ";
        /// <summary>
        /// Refreshes ProgramID only for players owning a zone whose ZoneID is listed in the
        /// UpdatedZones table.
        /// </summary>
        private const string sqlUpdateProgramForChanged = "UPDATE CoreZoneLayout LEFT JOIN Players ON CoreZoneLayout.PlayerID = Players.PlayerID" +
                                                          " SET Players.ProgramID = UUID() WHERE CoreZoneLayout.ZoneID IN (SELECT ZoneID FROM UpdatedZones) ";
        /// <summary>
        /// Players qualify when reports are on, they have been seen at least once, both LastSeen
        /// and LastReported are older than their own ReportPlayerOfflineTimeoutMinutes, a report
        /// email is set and State is 1. The zero-date test excludes rows still holding
        /// default(DateTime), which InsertNewPlayer writes as LastSeen. Example: timeout 30, last
        /// seen 45 minutes ago, last reported 10 minutes ago: not returned until LastReported is
        /// also more than 30 minutes old.
        /// </summary>
        private const string sqlSelectFailedPlayers = "SELECT Players.PlayerID, HardwareID, playerdata.ReportEmail as ReportEmail, Players.Name, APIVersion, Registered, LastSeen, "
            + "MAC, FaceID, PointsTreeID, Players.ClientID, ReportDisabled FROM Players left join playerdata on playerdata.PlayerID = players.PlayerID "
            + "WHERE NOT ReportDisabled AND LastSeen <> '0001-01-01 00:00:00' AND "
            + "LastSeen < DATE_SUB(NOW(),INTERVAL playerdata.ReportPlayerOfflineTimeoutMinutes MINUTE) AND "
            + "LastReported < DATE_SUB(NOW(),INTERVAL playerdata.ReportPlayerOfflineTimeoutMinutes MINUTE) "
            + "AND playerdata.ReportEmail is not null AND Players.State = 1";

        /// <summary>
        /// TimeFrom and TimeTo are stored as whole seconds; GetLimits and UpdateLimits convert them
        /// to and from TimeSpan.
        /// </summary>
        private const string sqlSelectPlayerLimits = "SELECT LimitsEnabled, TimeFrom, TimeTo, DaysOfWeekMask, DayLimit, WeekLimit, MonthLimit" +
                                                     " FROM PlayerLimits WHERE PlayerID = @pid";
        /// <summary>
        /// Upsert, so the first UpdateLimits call for a player creates the row.
        /// </summary>
        private const string sqlInsertPlayerLimits = "INSERT INTO PlayerLimits (PlayerID, LimitsEnabled, TimeFrom, TimeTo, DaysOfWeekMask, DayLimit, WeekLimit, MonthLimit) VALUES" +
                                                     " (@pid, @LimitsEnabled, @TimeFrom, @TimeTo, @DaysOfWeekMask, @DayLimit, @WeekLimit, @MonthLimit)" +
                                                     " ON DUPLICATE KEY UPDATE LimitsEnabled=@LimitsEnabled, TimeFrom=@TimeFrom, TimeTo=@TimeTo, DaysOfWeekMask=@DaysOfWeekMask, DayLimit=@DayLimit, WeekLimit=@WeekLimit, MonthLimit=@MonthLimit";

        /// <summary>
        /// Union of two paths to a bundle: spots in non-reel zone loops, and PlaylistExt rows, with
        /// only active players on the second path. Column names come from the first SELECT, so the
        /// player name is read as PlayerName from both halves. UNION drops only identical rows, so
        /// one player can still appear twice.
        /// </summary>
        private const string sqlSelectPlayersByPlaylist = "SELECT DISTINCT Players.PlayerID, Players.Name as PlayerName, Bundles.BundleID, Bundles.Name AS BundleName, Bundles.BasePlaylistID, PlaylistExt.BundleID AS BaseBundleID FROM Players JOIN CoreZoneLayout ON CoreZoneLayout.PlayerID = Players.PlayerID JOIN CoreZoneLoops ON CoreZoneLoops.ZoneID = CoreZoneLayout.ZoneID JOIN CoreZoneLoopSpots ON CoreZoneLoopSpots.ZoneLoopID = CoreZoneLoops.ZoneLoopID JOIN Bundles ON Bundles.BundleID = CoreZoneLoopSpots.BundleID LEFT JOIN PlaylistExt ON PlaylistExt.PlaylistID = Bundles.BasePlaylistID WHERE IsReel = FALSE AND Bundles.BundleID = @bundleId UNION SELECT DISTINCT Players.PlayerID, Players.Name, Bundles.BundleID, Bundles.Name AS BundleName, Bundles.BasePlaylistID, PlaylistExt.BundleID AS BaseBundleID FROM Players JOIN PlaylistExt ON PlaylistExt.PlayerID = Players.PlayerID JOIN Bundles ON PlaylistExt.BundleID = Bundles.BundleID WHERE Bundles.BundleID = @bundleId AND Players.State = 1";

        /// <summary>
        /// Keyed by task id: reusing an id moves the task to the given player, restamps Time and
        /// clears the error flag.
        /// </summary>
        private const string sqlGenerateForPlayer = "INSERT INTO playlisttask (PlaylistTaskID, PlayerID) VALUES (@ptid, @pid) "+
                                                    "ON DUPLICATE KEY UPDATE PlayerID=@pid, Time=NOW(), Error=0";
        /// <summary>
        /// Queues a task only for players of the bundle that have no playlisttask row at all,
        /// failed ones included; GROUP BY gives one new task per player even when several
        /// PlaylistExt rows match.
        /// </summary>
        private const string sqlGenerateForBundle = "INSERT INTO playlisttask (PlaylistTaskID, PlayerID) SELECT UUID(), Players.PlayerID FROM Players LEFT JOIN PlaylistExt ON Players.PlayerID=PlaylistExt.PlayerID LEFT JOIN playlisttask ON Players.PlayerID=playlisttask.PlayerID WHERE PlaylistExt.BundleID = @bid AND playlisttask.PlaylistTaskID is NULL GROUP BY PlayerID";
        /// <summary>
        /// Oldest task first; rows flagged Error = 1 are skipped until they are reset or deleted.
        /// </summary>
        private const string sqlPlayerToGenerate = "SELECT PlaylistTaskID, PlayerID, Time FROM playlisttask WHERE Error = 0 ORDER BY Time ASC LIMIT 1";
        /// <summary>
        /// Keeps the failed task row, so the player is neither picked up again nor re-queued for
        /// its bundle.
        /// </summary>
        private const string sqlPlaylistTaskSetError = "UPDATE playlisttask SET Error = 1 WHERE PlaylistTaskID=@ptid ";
        /// <summary>
        /// Removing the row frees the player to be queued again by sqlGenerateForBundle.
        /// </summary>
        private const string sqlDeletePlaylistTask = "DELETE FROM playlisttask WHERE PlaylistTaskID=@ptid ";
        /// <summary>
        /// One row per player; a repeat only refreshes Time.
        /// </summary>
        private const string sqlSetProgramUpdatedForPlayer = "INSERT INTO programupdated (PlayerID) VALUES (@pid) "+
                                                             "ON DUPLICATE KEY UPDATE PlayerID=@pid, Time=NOW()";
        /// <summary>
        /// Two statements in one command: the timestamp is taken once into a session variable so
        /// every affected player row gets the same UpdatedUTC.
        /// </summary>
        private const string sqlSetUpdatesPlaylistsForBundle = "SET @UTC_TIME = UTC_TIMESTAMP();" +
                                                               "INSERT INTO updates_playlists (PlayerId, UpdatedUTC)" +
                                                               " SELECT DISTINCT PlayerID, @UTC_TIME from PlaylistExt WHERE BundleID=@bundleID" +
                                                               " ON DUPLICATE KEY UPDATE UpdatedUTC=@UTC_TIME";
        /// <summary>
        /// Returns the task whatever its Error flag.
        /// </summary>
        private const string sqlSelectPlaylistTaskForPlayer = "SELECT PlaylistTaskID, Time, Error FROM playlisttask WHERE PlayerID = @pid LIMIT 1";
        /// <summary>
        /// Time of the last program update recorded for the player.
        /// </summary>
        private const string sqlSelectProgramUpdatedForPlayer = "SELECT Time FROM programupdated WHERE PlayerID = @pid LIMIT 1";

        /// <summary>
        /// The inner join keeps only zones that have at least one loop; DISTINCT collapses the
        /// one-row-per-loop result back to one row per zone.
        /// </summary>
        private const string sqlSelectUsedZoneData = "SELECT DISTINCT CoreZoneLayout.ZoneID, Height, Width, X, Y, Z, Volume, FadeIn, FadeOut, FadeCross, BgFadeIn, BgFadeOut, DefaultDurationS "
            +"FROM CoreZoneLayout INNER JOIN CoreZoneLoops ON CoreZoneLoops.ZoneID=CoreZoneLayout.ZoneID WHERE PlayerID=@pid";

        /// <summary>
        /// Every zone of the player, with or without loops.
        /// </summary>
        private const string sqlSelectAllZoneData = "SELECT ZoneID, Height, Width, X, Y, Z, Volume, FadeIn, FadeOut, FadeCross, BgFadeIn, BgFadeOut, DefaultDurationS FROM CoreZoneLayout WHERE PlayerID=@pid";

        /// <summary>
        /// One status row per player, created on the first report and overwritten afterwards.
        /// </summary>
        private const string SqlUpdateDownloadStatus = "INSERT INTO playerstatus (PlayerID, DownloadStatus, DownloadProcessed, DownloadTotal) VALUES " +
                                                       "(@PlayerID, @DownloadStatus, @DownloadProcessed, @DownloadTotal) " +
                                                       "ON DUPLICATE KEY UPDATE DownloadStatus=@DownloadStatus, DownloadProcessed=@DownloadProcessed, DownloadTotal=@DownloadTotal";
        /// <summary>
        /// Id and name of each player attached to the client.
        /// </summary>
        private const string SqlSelectPlayersByClientId = "select PlayerId, Name from players p where p.ClientId = @ClientId";
        /// <summary>
        /// count(*) always returns exactly one row, even when no player matches.
        /// </summary>
        private const string SqlSelectPlayersCountByClientId = "select count(*) as playersCnt from players p where p.ClientId = @ClientId";

        private const string SqlDeletePlayerNote = "DELETE FROM player_notes WHERE Id=@id";

        #endregion

        /// <summary>
        /// The base class receives db; this class uses its lockdb, Transaction, Reels and
        /// UpdatedZones members together with the inherited dbconn and TryExecute helpers.
        /// </summary>
        public DbPlayers(Database db) : base(db) { }

        /// <summary>
        /// Returns true when the statement reported an affected row, and false otherwise, as for an
        /// unknown player id.
        /// </summary>
        public bool UpdateLastSeen(Guid playerID)
        {
            int f;
            lock (db.lockdb)
            using (var c = dbconn.CreateCommand())
            {
                c.CommandText = sqlUpdateLastSeen;
                Database.AddParam(c, "@pid", playerID.ToString());
                f = TryExecuteNonQuery(c);
            }
            return f != 0;
        }

        /// <summary>
        /// Same pattern as UpdateLastSeen, stamping LastReported so the player drops out of
        /// GetFailedPlayers until its timeout passes again.
        /// </summary>
        public bool UpdateReported(Guid playerID)
        {
            int f;
            lock (db.lockdb)
            using (var c = dbconn.CreateCommand())
            {
                c.CommandText = sqlUpdateReported;
                Database.AddParam(c, "@pid", playerID.ToString());
                f = TryExecuteNonQuery(c);
            }
            return f != 0;
        }

        /// <summary>
        /// The row count is not checked, so a missing note id is not reported to the caller.
        /// </summary>
        public void DeletePlayerNote(PlayerNote playerNote)
        {
            lock (db.lockdb)
            using (var c = dbconn.CreateCommand())
            {
                c.CommandText = SqlDeletePlayerNote;
                Database.AddParam(c, "@id", playerNote.Id.ToString());
                TryExecuteNonQuery(c);
            }
        }

        /// <summary>
        /// Returns whether a row was affected, like UpdateLastSeen.
        /// </summary>
        public bool UpdateReportDisabled(Guid playerID, bool disabled)
        {
            int f;
            lock (db.lockdb)
            using (var c = dbconn.CreateCommand())
            {
                c.CommandText = sqlUpdateReportDisabled;
                Database.AddParam(c, "@pid", playerID.ToString());
                Database.AddParam(c, "@disabled", disabled ? "1" : "0");
                f = TryExecuteNonQuery(c);
            }
            return f != 0;
        }

        #region insert player

        /// <summary>
        /// Registers a player or refreshes a known one inside one transaction: count the existing
        /// row, upsert it, then create the four default zones on a first registration only.
        /// </summary>
        public void InsertNewPlayer(Guid PlayerID, string APIVersion, string HardwareKey, string MACAddress)
        {
            db.Transaction("Update player info", () =>
                {
                    // Despite its name this ends up true when no row existed yet, that is, when
                    // the player is new.
                    bool havePlayer;
                    using (var c = dbconn.CreateCommand())
                    {
                        c.CommandText = sqlHavePlayer;
                        Database.AddParam(c, "@pid", PlayerID.ToString());
                        // The count arrives boxed; the (long) unbox requires exactly a boxed Int64
                        // and throws InvalidCastException for any other type.
                        havePlayer = (long)TryExecuteScalar(c) == 0;
                    }
                    // Runs whether or not the row existed, so a repeat registration also updates
                    // APIVersion and MAC and resets LastSeen.
                    using (var c = dbconn.CreateCommand())
                    {
                        c.CommandText = sqlInsertPlayer;
                        Database.AddParam(c, "@pid", PlayerID.ToString());
                        Database.AddParam(c, "@apiver", APIVersion);
                        Database.AddParam(c, "@hwid", HardwareKey);
                        Database.AddParam(c, "@MAC", MACAddress);
                        // default(DateTime) is 0001-01-01 00:00:00, the never-seen value that
                        // sqlSelectFailedPlayers filters out; a repeat registration writes it
                        // again over any real LastSeen.
                        Database.AddParam(c, "@lastseen", default(DateTime));
                        TryExecuteNonQuery(c);
                    }
                    // Zones are added only for a new player, so repeating the registration never
                    // creates a second set.
                    if (havePlayer)
                    {
                        // The main zone gets the 5-unit default fades, reel and video reel zones
                        // none, and the video zone _DefaultVideoFade (zeros); all four start at
                        // volume 100.
                        InsertNewZone(PlayerID, ZoneType.Main, _DefaultVolume, _DefaultFade);
                        InsertNewZone(PlayerID, ZoneType.Reel, _DefaultVolume, _ZeroFade);
                        InsertNewZone(PlayerID, ZoneType.Video, _DefaultVolume, _DefaultVideoFade);
                        InsertNewZone(PlayerID, ZoneType.VideoReel, _DefaultVolume, _ZeroFade);
                    }
                });
        }

        /// <summary>
        /// No lock of its own; its only caller runs it inside InsertNewPlayer's transaction.
        /// </summary>
        private void InsertNewZone(Guid playerID, ZoneType zoneType, int Volume, FadeParams Fade)
        {
            using (var c = dbconn.CreateCommand())
            {
                c.CommandText = sqlInsertZone;
                Database.AddParam(c, "@pid", playerID);
                // ZoneType is bound as its integer value, the number stored in the Z column.
                Database.AddParam(c, "@z", (int)zoneType);
                Database.AddParam(c, "@volume", Volume);
                Database.AddParam(c, "@fin", Fade.FadeIn);
                Database.AddParam(c, "@fout", Fade.FadeOut);
                Database.AddParam(c, "@fx", Fade.FadeCross);
                Database.AddParam(c, "@bgfin", Fade.BgFadeIn);
                Database.AddParam(c, "@bgfout", Fade.BgFadeOut);
                TryExecuteNonQuery(c);
            }
        }

        #endregion

        #region update player

        /// <summary>
        /// UPDATE only: an unknown id changes nothing and nothing is inserted; LastSeen is
        /// untouched. MergePlayers uses it to copy device data onto the temporary row.
        /// </summary>
        public void UpdatePlayerData(Guid PlayerID, string APIVersion, string HardwareKey, string MACAddress)
        {
            lock (db.lockdb)
            using (var c = dbconn.CreateCommand())
            {
                c.CommandText = sqlUpdatePlayer;
                Database.AddParam(c, "@pid", PlayerID.ToString());
                Database.AddParam(c, "@apiver", APIVersion);
                Database.AddParam(c, "@hwid", HardwareKey);
                Database.AddParam(c, "@MAC", MACAddress);
                TryExecuteNonQuery(c);
            }
        }

        /// <summary>
        /// All zone rows of the player, with or without loops.
        /// </summary>
        public IEnumerable<ZoneData> GetZones(Guid playerID)
        {
            return GetZones(playerID, sqlSelectAllZoneData);
        }

        /// <summary>
        /// Only zones that have at least one loop; GetPlayerData uses this set.
        /// </summary>
        public IEnumerable<ZoneData> GetUsedZones(Guid playerID)
        {
            return GetZones(playerID, sqlSelectUsedZoneData);
        }

        /// <summary>
        /// Iterator: the lock and the data reader are taken when enumeration starts and released
        /// only when it completes or the enumerator is disposed, so callers must finish or dispose
        /// it, and any query issued from inside the loop runs while this reader is still open.
        /// </summary>
        private IEnumerable<ZoneData> GetZones(Guid playerID, string sqlZones)
        {
            lock (db.lockdb)
            using (var dbcmd = dbconn.CreateCommand())
            {
                dbcmd.CommandText = sqlZones;
                Database.AddParam(dbcmd, "@pid", playerID.ToString());
                using (var row = TryExecuteReader(dbcmd))
                {
                    while (row.Read())
                    {
                        // Columns are unboxed directly, so a NULL in any of them throws
                        // InvalidCastException instead of yielding a default.
                        var res = new ZoneData
                        {
                            ZoneID = (Guid) row["ZoneID"],
                            Height = (int) row["Height"],
                            Width = (int) row["Width"],
                            X = (int) row["X"],
                            Y = (int) row["Y"],
                            Z = (int) row["Z"],
                            Volume = (int) row["Volume"],
                            DefaultDurationS = (int) row["DefaultDurationS"],
                            Fade = new FadeParams
                            {
                                FadeIn = (int) row["FadeIn"],
                                FadeOut = (int) row["FadeOut"],
                                FadeCross = (int) row["FadeCross"],
                                BgFadeIn = (int) row["BgFadeIn"],
                                BgFadeOut = (int) row["BgFadeOut"]
                            }
                        };
                        yield return res;
                    }
                }
            }
        }

        /// <summary>
        /// Reads FaceID, then the used zones; throws ArgumentOutOfRangeException when the player
        /// row is missing.
        /// </summary>
        public PlayerData GetPlayerData(Guid playerID)
        {
            lock (db.lockdb)
            {
                PlayerData res;
                using (var dbcmd = dbconn.CreateCommand())
                {
                    dbcmd.CommandText = sqlSelectPlayerData;
                    Database.AddParam(dbcmd, "@pid", playerID.ToString());
                    using (var row = TryExecuteReader(dbcmd))
                    {
                        if (!row.Read())
                        {
                            throw new ArgumentOutOfRangeException(string.Format("No data for player {0}", playerID));
                        }
                        // Zones stays null until the reader is closed and the second query has
                        // run.
                        res = new PlayerData
                        {
                            PlayerID = playerID,
                            FaceID = Database.GetGuid(row, true, "FaceID"),
                            Zones = null,
                        };
                    }
                }
                // Called after the first reader is disposed, so the two readers never overlap on
                // dbconn; GetUsedZones re-enters db.lockdb, already held by this thread, and
                // ToList drains the iterator so its nested lock and reader are released before
                // returning.
                res.Zones = GetUsedZones(playerID).ToList();
                return res;
            }
        }

        /// <summary>
        /// Starts every output at 100 and overwrites it from each zone row whose Z is 0, 100, 1 or
        /// 101; other Z values are ignored, and when a value repeats the last row read wins.
        /// Example: a player with only a Z 0 row at volume 70 gets 70, 100, 100, 100.
        /// </summary>
        public void GetPlayerVolume(Guid playerID, out int zoneVolume, out int zoneReelVolume, out int zoneVideoVolume, out int zoneVideoReelVolume)
        {
            zoneVolume = _DefaultVolume;
            zoneReelVolume = _DefaultVolume;
            zoneVideoVolume = _DefaultVolume;
            zoneVideoReelVolume = _DefaultVolume;
            // Uses GetZones (all zones), not only used ones, so zones without loops still supply
            // their volume; foreach disposes the iterator and so releases db.lockdb.
            foreach (var z in GetZones(playerID))
            {
                switch (z.Z)
                {
                    case 0:
                        zoneVolume = z.Volume;
                        break;
                    case 100:
                        zoneReelVolume = z.Volume;
                        break;
                    case 1:
                        zoneVideoVolume = z.Volume;
                        break;
                    case 101:
                        zoneVideoReelVolume = z.Volume;
                        break;
                }
            }
        }

        /// <summary>
        /// The Read result goes to each getter instead of being checked here, so an unknown player
        /// does not throw in this method; the values come from FaceWidth and FaceHeight in Players.
        /// </summary>
        public void GetPlayerMetrics(Guid playerID, out int width, out int height)
        {
            lock (db.lockdb)
            using (var dbcmd = dbconn.CreateCommand())
            {
                dbcmd.CommandText = sqlSelectPlayerMetrics;
                Database.AddParam(dbcmd, "@pid", playerID.ToString());
                using (var row = TryExecuteReader(dbcmd))
                {
                    var read = row.Read();
                    width = Database.GetInt(row, read, "FaceWidth");
                    height = Database.GetInt(row, read, "FaceHeight");
                }
            }
        }

        /// <summary>
        /// Collected into a list inside the lock, so unlike the iterator methods the lock is
        /// released before the caller sees any note.
        /// </summary>
        public IEnumerable<PlayerNote> GetPlayerNotes(Guid playerId)
        {
            var result = new List<PlayerNote>();
            lock (db.lockdb)
            using (var dbcmd = dbconn.CreateCommand())
            {
                dbcmd.CommandText = sqlSelectPlayerNotes;
                Database.AddParam(dbcmd, "@pid", playerId.ToString());
                using (var row = TryExecuteReader(dbcmd))
                {
                    while (row.Read())
                    {
                        // SpecifyKind only relabels the stored value as UTC without shifting it,
                        // matching UpdatePlayerNote, which writes CreatedTimeUtc as given.
                        var playerNote = new PlayerNote
                        {
                            Id = Database.GetGuid(row, true, "Id"),
                            UserId = Database.GetGuid(row, true, "UserId"),
                            UserLogin = Database.GetString(row, true, "Login"),
                            PlayerId = Database.GetGuid(row, true, "PlayerId"),
                            Text = Database.GetString(row, true, "Text"),
                            CreatedTimeUtc = DateTime.SpecifyKind(Database.GetDateTime(row, true, "CreatedTimeUtc"), DateTimeKind.Utc)
                        };
                        result.Add(playerNote);
                    }
                }
            }
            return result;
        }

        public bool PlayerNoteExists(Guid playerNoteId)
        {
            lock (db.lockdb)
            using (var dbcmd = dbconn.CreateCommand())
            {
                dbcmd.CommandText = sqlPlayerNoteExists;
                Database.AddParam(dbcmd, "@id", playerNoteId.ToString());
                // Convert.ToInt32 accepts whatever numeric type the EXISTS result is boxed as.
                return Convert.ToInt32(TryExecuteScalar(dbcmd)) == 1;
            }
        }

        /// <summary>
        /// Same pattern: the Read result is passed to each getter, so a player without a
        /// PlayerAddress row does not throw here.
        /// </summary>
        public void GetPlayerAddress(Guid playerID, out string placeName, out string address, out string room, out string name, out string email, out string phone, out double latitude, out double longitude)
        {
            lock (db.lockdb)
            using (var dbcmd = dbconn.CreateCommand())
            {
                dbcmd.CommandText = sqlSelectPlayerAddress;
                Database.AddParam(dbcmd, "@pid", playerID.ToString());
                using (var row = TryExecuteReader(dbcmd))
                {
                    var read = row.Read();
                    placeName = Database.GetString(row, read, "PlaceName");
                    address = Database.GetString(row, read, "Address");
                    room = Database.GetString(row, read, "Room");
                    name = Database.GetString(row, read, "ContactName");
                    email = Database.GetString(row, read, "ContactEmail");
                    phone = Database.GetString(row, read, "ContactPhone");
                    latitude = Database.GetDouble(row, read, "Latitude");
                    longitude = Database.GetDouble(row, read, "Longitude");
                }
            }
        }

        /// <summary>
        /// Reads the license row through out parameters; UpdatePlayerPin calls it only to obtain
        /// the license key.
        /// </summary>
        public void GetPlayerLicense(Guid playerID, out string licenseName, out string licenseEmail, out string licenseKey, out int licensePeriodMonth, out long createDate, out long renewDate, out long expireDate, out bool licenseActive)
        {
            lock (db.lockdb)
            using (var dbcmd = dbconn.CreateCommand())
            {
                dbcmd.CommandText = sqlSelectPlayerLicense;
                Database.AddParam(dbcmd, "@pid", playerID.ToString());
                using (var row = TryExecuteReader(dbcmd))
                {
                    var read = row.Read();
                    licenseName = Database.GetString(row, read, "LicenseName");
                    licenseEmail = Database.GetString(row, read, "LicenseEmail");
                    licenseKey = Database.GetString(row, read, "LicenseKey");
                    // LicensePeriodMonth is read as text and parsed; text that is not an integer,
                    // including null or empty text, yields 0 instead of an exception.
                    if (!int.TryParse(Database.GetString(row, read, "LicensePeriodMonth"), out licensePeriodMonth))
                    {
                        licensePeriodMonth = 0;
                    }
                    // Dates are kept as long numbers, mirroring UpdatePlayerLicense, which writes
                    // them with long.ToString().
                    createDate = Database.GetLong(row, read, "CreateDate");
                    renewDate = Database.GetLong(row, read, "RenewDate");
                    expireDate = Database.GetLong(row, read, "ExpireDate");
                    licenseActive = Database.GetBoolean(row, read, "LicenseActive");
                }
            }
        }

        /// <summary>
        /// Pin of the player's license key, read through sqlSelectPlayerPin's join.
        /// </summary>
        public int GetPlayerPin(Guid playerID)
        {
            lock (db.lockdb)
            using (var dbcmd = dbconn.CreateCommand())
            {
                dbcmd.CommandText = sqlSelectPlayerPin;
                Database.AddParam(dbcmd, "@pid", playerID.ToString());
                using (var row = TryExecuteReader(dbcmd))
                {
                    var read = row.Read();
                    return Database.GetInt(row, read, "Pin");
                }
            }
        }

        /// <summary>
        /// UpdatePlayerPin's loop treats a Guid.Empty result as the pin not being taken.
        /// </summary>
        public Guid GetLicenseKeyByPin(int pin)
        {
            lock (db.lockdb)
            using (var dbcmd = dbconn.CreateCommand())
            {
                dbcmd.CommandText = sqlSelectLicenseKeyByPin;
                Database.AddParam(dbcmd, "@pin", pin);
                using (var row = TryExecuteReader(dbcmd))
                {
                    var read = row.Read();
                    return Database.GetGuid(row, read, "LicenseKey");
                }
            }
        }

        /// <summary>
        /// Inside one transaction: draws random pins until one is not present in license_pin, looks
        /// up the player's license key, then stores the pin under that key, replacing any older pin
        /// for it. Returns the pin written.
        /// </summary>
        public int UpdatePlayerPin(Guid playerID)
        {
            Guid key;
            var pin = 0;
            // The lambda uses rnd before Transaction returns; the generator is disposed only after
            // that.
            using (var rnd = RandomNumberGenerator.Create())
            {
                db.Transaction("Generate uniq pin", () =>
                {
                    // Retries on collision; with 99999999 possible values a repeat is rare unless
                    // license_pin holds a large share of them.
                    do
                    {
                        pin = NextPin(rnd);
                        key = GetLicenseKeyByPin(pin);
                    } while (key != Guid.Empty);
                    string licenseName, licenseEmail, licenseKey;
                    int licensePeriodMonth;
                    long createDate, renewDate, expireDate;
                    bool licenseActive;
                    // Only licenseKey is used; the other outputs exist because GetPlayerLicense
                    // returns everything through out parameters.
                    GetPlayerLicense(playerID, out licenseName, out licenseEmail, out licenseKey, out licensePeriodMonth, out createDate, out renewDate, out expireDate, out licenseActive);

                    using (var dbcmd = dbconn.CreateCommand())
                    {
                        dbcmd.CommandText = sqlUpdateLicensePin;
                        // The key is the text from GetPlayerLicense, bound as read.
                        Database.AddParam(dbcmd, "@lk", licenseKey);
                        Database.AddParam(dbcmd, "@pin", pin);
                        TryExecuteNonQuery(dbcmd);
                    }
                });
            }
            return pin;
        }

        /// <summary>
        /// Four bytes from the cryptographic generator form an unsigned 32-bit number, reduced
        /// modulo MaxPin. Example: the bytes for 4294967295 give 4294967295 % 99999999 = 94967337.
        /// Every result is below 2^31, so the int cast never overflows.
        /// </summary>
        private static int NextPin(RandomNumberGenerator rnd)
        {
            var bytes = new byte[4];
            rnd.GetBytes(bytes);
            return (int)(BitConverter.ToUInt32(bytes, 0) % MaxPin);
        }

        /// <summary>
        /// The Read result goes to the getter instead of being checked here, as in the other
        /// out-parameter readers.
        /// </summary>
        public void GetPlayerState(Guid playerID, out int state)
        {
            lock (db.lockdb)
            using (var dbcmd = dbconn.CreateCommand())
            {
                dbcmd.CommandText = sqlSelectPlayerState;
                Database.AddParam(dbcmd, "@pid", playerID.ToString());
                using (var row = TryExecuteReader(dbcmd))
                {
                    var read = row.Read();
                    state = Database.GetInt(row, read, "State");
                }
            }
        }

        /// <summary>
        /// Maps a null scalar (no license row) to Guid.Empty; a non-null value is unboxed directly,
        /// so it must be a boxed Guid, and DBNull.Value would throw InvalidCastException.
        /// </summary>
        public Guid GetPlayerByLicense(Guid licenseKey)
        {
            lock(db.lockdb)
            using (var dbcmd = dbconn.CreateCommand())
            {
                dbcmd.CommandText = sqlSelectPlayerByLicense;
                Database.AddParam(dbcmd, "@key", licenseKey.ToString());
                var d = TryExecuteScalar(dbcmd);
                return d == null ? Guid.Empty : (Guid)d;
            }
        }

        /// <summary>
        /// No null check: if TryExecuteScalar yields null, as for an unknown zone, the (Guid) unbox
        /// throws NullReferenceException instead of returning Guid.Empty as GetPlayerByLicense
        /// does.
        /// </summary>
        public Guid GetPlayerByZoneID(Guid ZoneID)
        {
            lock (db.lockdb)
            using (var dbcmd = dbconn.CreateCommand())
            {
                dbcmd.CommandText = sqlSelectPlayerByZone;
                Database.AddParam(dbcmd, "@zid", ZoneID.ToString());
                var d = (Guid)TryExecuteScalar(dbcmd);
                return d;
            }
        }

        /// <summary>
        /// Fills one PlayerInfo from the joined player, zone, license and PlayerData query, timing
        /// the locked section and logging the thread id on entry and exit at debug level.
        /// </summary>
        public PlayerInfo GetPlayerAttributes(Guid PlayerID)
        {
            Logger.DebugFormat("Entering GetPlayerAttributes in thread {0}", Thread.CurrentThread.ManagedThreadId);
            var sw = new Stopwatch();
            sw.Start();
            PlayerInfo player;
            lock (db.lockdb)
            {
                using (IDbCommand dbcmd = dbconn.CreateCommand())
                {
                    dbcmd.CommandText = sqlSelectPlayer;
                    Database.AddParam(dbcmd, "@pid", PlayerID.ToString());
                    using (IDataReader row = TryExecuteReader(dbcmd))
                    {
                        // r is handed to the getters, so a missing row is not rejected by this
                        // method.
                        bool r = row.Read();
                        player = new PlayerInfo();
                        player.HardwareID = Database.GetString(row, r, "HardwareID");
                        player.APIVersion = Database.GetString(row, r, "APIVersion");
                        player.MAC = Database.GetString(row, r, "MAC");
                        player.Registered = Database.GetDateTime(row, r, "Registered");
                        player.LastSeen = Database.GetDateTime(row, r, "LastSeen");
                        player.PointsTreeID = Database.GetGuid(row, r, "PointsTreeID");
                        player.Name = Database.GetString(row, r, "Name");
                        player.FaceID = Database.GetGuid(row, r, "FaceID");
                        player.End = Database.GetLong(row, r, "End");
                        player.ExpireDate = Database.GetLong(row, r, "ExpireDate");
                        player.LicenseKey = Database.GetString(row, r, "LicenseKey");
                        player.ClientID = Database.GetGuid(row, r, "ClientID");
                        player.ReportDisabled = Database.GetBoolean(row, r, "ReportDisabled");
                        player.IPAddress = Database.GetString(row, r, "IPAddress");
                        player.State = Database.GetInt(row, r, "State");
                        player.CopyrightTypeId = Database.GetGuid(row, true, "CopyrightType");
                        player.PayoutRightsSum = Database.GetDecimal(row, true, "PayoutRightsSum");
                        player.PayoutPlayerSum = Database.GetDecimal(row, true, "PayoutPlayerSum");
                    }
                }
            }
            sw.Stop();
            Logger.DebugFormat("Leaving GetPlayerAttributes in thread {0}, time elapsed: {1} ms",
                               Thread.CurrentThread.ManagedThreadId, sw.ElapsedMilliseconds);
            return player;
        }

        /// <summary>
        /// Reads the fades of the Z = 0 zone; throws ArgumentOutOfRangeException when that zone is
        /// missing, after the reader and command have been disposed.
        /// </summary>
        public FadeParams GetPlayerFade(Guid PlayerID)
        {
            lock (db.lockdb)
            using (var dbcmd = dbconn.CreateCommand())
            {
                dbcmd.CommandText = sqlSelectPlayerFade;
                Database.AddParam(dbcmd, "@pid", PlayerID.ToString());
                using (var row = TryExecuteReader(dbcmd))
                {
                    if (row.Read())
                    {
                        var ret = new FadeParams
                        {
                            FadeIn = Database.GetInt(row, true, "FadeIn"),
                            FadeOut = Database.GetInt(row, true, "FadeOut"),
                            FadeCross = Database.GetInt(row, true, "FadeCross"),
                            BgFadeIn = Database.GetInt(row, true, "BgFadeIn"),
                            BgFadeOut = Database.GetInt(row, true, "BgFadeOut")
                        };
                        return ret;
                    }
                }
            }
            throw new ArgumentOutOfRangeException(string.Format("No data for player {0}", PlayerID));
        }

        /// <summary>
        /// Iterator over every player, State 0 ones included; the lock and reader stay held until
        /// enumeration ends or is disposed.
        /// </summary>
        public IEnumerable<PlayerInfo> GetAllPlayers()
        {
            lock (db.lockdb)
            using (var dbcmd = dbconn.CreateCommand())
            {
                dbcmd.CommandText = sqlSelectAllPlayers;
                using (var row = TryExecuteReader(dbcmd))
                {
                    while (row.Read())
                    {
                        var r = new PlayerInfo();
                        r.PlayerID = Database.GetGuid(row, true, "PlayerID");
                        r.MAC = Database.GetString(row, true, "MAC");
                        r.LastSeen = Database.GetDateTime(row, true, "LastSeen");
                        r.PointsTreeID = Database.GetGuid(row, true, "PointsTreeID");
                        r.Name = Database.GetString(row, true, "Name");
                        r.End = Database.GetLong(row, true, "End");
                        r.ExpireDate = Database.GetLong(row, true, "ExpireDate");
                        r.LicenseKey = Database.GetString(row, true, "LicenseKey");
                        r.State = Database.GetInt(row, true, "State");
                        yield return r;
                    }
                }
            }
        }

        /// <summary>
        /// Returns null rather than throwing when the player is unknown.
        /// </summary>
        public PlayerInfoStat GetPlayerStats(Guid playerID)
        {
            lock (db.lockdb)
            using (var dbcmd = dbconn.CreateCommand())
            {
                dbcmd.CommandText = sqlSelectPlayerStats;
                Database.AddParam(dbcmd, "@pid", playerID.ToString());
                using (var row = TryExecuteReader(dbcmd))
                {
                    if (row.Read())
                    {
                        var res = new PlayerInfoStat
                        {
                            Name = Database.GetString(row, true, "Name"),
                            Registered = Database.GetDateTime(row, true, "Registered"),
                            LastSeen = Database.GetDateTime(row, true, "LastSeen")
                        };
                        return res;
                    }
                    return null;
                }
            }
        }

        /// <summary>
        /// Only Name, Registered and LastSeen are filled; PlayerID and the other fields stay at
        /// their defaults. The lock stays held while the caller enumerates.
        /// </summary>
        public IEnumerable<PlayerInfo> GetAllPlayersStats()
        {
            lock (db.lockdb)
            using (var dbcmd = dbconn.CreateCommand())
            {
                dbcmd.CommandText = sqlSelectAllPlayersStats;
                using (var row = TryExecuteReader(dbcmd))
                {
                    while (row.Read())
                    {
                        var r = new PlayerInfo();
                        r.Name = Database.GetString(row, true, "Name");
                        r.Registered = Database.GetDateTime(row, true, "Registered");
                        r.LastSeen = Database.GetDateTime(row, true, "LastSeen");                        
                        yield return r;
                    }
                }
            }
        }

        /// <summary>
        /// Affects every player with no PointsTreeID at once, not one specific player.
        /// </summary>
        public void UpdateNewPlayers(Guid newPlayerGroup)
        {
            lock (db.lockdb)
            using (var dbcmd = dbconn.CreateCommand())
            {
                dbcmd.CommandText = sqlUpdateNewPlayers;
                Database.AddParam(dbcmd, "@group", newPlayerGroup.ToString());
                TryExecuteNonQuery(dbcmd);
            }
        }

        /// <summary>
        /// Returns nothing, so an unknown player id is not reported.
        /// </summary>
        public void UpdatePlayerName(Guid player, string name)
        {
            lock (db.lockdb)
            using (var dbcmd = dbconn.CreateCommand())
            {
                dbcmd.CommandText = sqlUpdatePlayerName;
                Database.AddParam(dbcmd, "@pid", player.ToString());
                Database.AddParam(dbcmd, "@name", name);
                TryExecuteNonQuery(dbcmd);
            }
        }

        /// <summary>
        /// ZoneType is bound as its integer value to match the Z column; every row of the player
        /// with that Z changes.
        /// </summary>
        public void UpdateZoneVolume(Guid playerID, ZoneType Z, int Volume)
        {
            lock (db.lockdb)
            using (var dbcmd = dbconn.CreateCommand())
            {
                dbcmd.CommandText = sqlUpdateZoneVolume;
                Database.AddParam(dbcmd, "@pid", playerID);
                Database.AddParam(dbcmd, "@z", (int)Z);
                Database.AddParam(dbcmd, "@Volume", Volume);
                TryExecuteNonQuery(dbcmd);
            }
        }

        /// <summary>
        /// Four separate statements, each taking the lock on its own and outside any transaction,
        /// so another caller can run between them and a failure part way leaves the earlier zones
        /// changed.
        /// </summary>
        public void UpdatePlayerVolume(Guid playerID, int zoneVolume, int zoneReelVolume, int zoneVideoVolume, int zoneVideReelVolume)
        {
            UpdateZoneVolume(playerID, ZoneType.Main, zoneVolume);
            UpdateZoneVolume(playerID, ZoneType.Reel, zoneReelVolume);
            UpdateZoneVolume(playerID, ZoneType.Video, zoneVideoVolume);
            UpdateZoneVolume(playerID, ZoneType.VideoReel, zoneVideReelVolume);
        }

        /// <summary>
        /// Stores the player's reported local time and its offset in minutes; nothing is written if
        /// the PlayerData row is missing.
        /// </summary>
        public void UpdatePlayerDateTimeData(Guid player, DateTime playerLocal, int utcOffset)
        {
            lock (db.lockdb)
            using (var dbcmd = dbconn.CreateCommand())
            {
                dbcmd.CommandText = SqlUpdatePlayerDateTimeData;
                Database.AddParam(dbcmd, "@pid", player.ToString());
                Database.AddParam(dbcmd, "@LocalDateTime", playerLocal);
                Database.AddParam(dbcmd, "@UtcOffsetMinutes", utcOffset);
                TryExecuteNonQuery(dbcmd);
            }
        }

        /// <summary>
        /// Applies to every zone of the player, not to one Z.
        /// </summary>
        public void UpdatePlayerDefaultDuration(Guid player, int defaultDurationS)
        {
            lock (db.lockdb)
            using (var dbcmd = dbconn.CreateCommand())
            {
                dbcmd.CommandText = SqlUpdatePlayerDefaultDuration;
                Database.AddParam(dbcmd, "@pid", player.ToString());
                Database.AddParam(dbcmd, "@defaultDurationS", defaultDurationS);
                TryExecuteNonQuery(dbcmd);
            }
        }

        /// <summary>
        /// Decimals are bound as decimals, unlike the license and limit values, which are sent as
        /// text.
        /// </summary>
        public void UpdatePlayerPayouts(Guid player, decimal payoutRightsSum, decimal payoutPlayerSum)
        {
            lock (db.lockdb)
            using (var dbcmd = dbconn.CreateCommand())
            {
                dbcmd.CommandText = sqlUpdatePlayerPayouts;
                Database.AddParam(dbcmd, "@pid", player.ToString());
                Database.AddParam(dbcmd, "@PayoutRightsSum", payoutRightsSum);
                Database.AddParam(dbcmd, "@PayoutPlayerSum", payoutPlayerSum);
                TryExecuteNonQuery(dbcmd);
            }
        }

        /// <summary>
        /// Updates only an existing PlayerData row; the value is shown by GetPlayerAttributes as
        /// IPAddress.
        /// </summary>
        public void UpdatePlayerIPAddress(Guid player, string ipAddress)
        {
            lock (db.lockdb)
            using (var dbcmd = dbconn.CreateCommand())
            {
                dbcmd.CommandText = sqlUpdatePlayerIPAddress;
                Database.AddParam(dbcmd, "@pid", player.ToString());
                Database.AddParam(dbcmd, "@IPAddress", ipAddress);
                TryExecuteNonQuery(dbcmd);
            }
        }

        /// <summary>
        /// Upsert of the address; the first call for a player creates its PlayerAddress row.
        /// </summary>
        public void UpdatePlayerAddress(Guid playerID, string placeName, string address, string room, string name, string email, string phone, double latitude, double longitude)
        {
            lock (db.lockdb)
            using (var dbcmd = dbconn.CreateCommand())
            {
                dbcmd.CommandText = sqlUpdatePlayerAddress;
                Database.AddParam(dbcmd, "@pid", playerID.ToString());
                Database.AddParam(dbcmd, "@PlaceName", placeName);
                Database.AddParam(dbcmd, "@Address", address);
                Database.AddParam(dbcmd, "@Room", room);
                Database.AddParam(dbcmd, "@ContactName", name);
                Database.AddParam(dbcmd, "@ContactEmail", email);
                Database.AddParam(dbcmd, "@ContactPhone", phone);
                // Invariant culture keeps '.' as the decimal separator: 55.75 is sent as "55.75"
                // even where the current culture would format it as "55,75".
                Database.AddParam(dbcmd, "@Latitude", latitude.ToString(CultureInfo.InvariantCulture));
                Database.AddParam(dbcmd, "@Longitude", longitude.ToString(CultureInfo.InvariantCulture));
                TryExecuteNonQuery(dbcmd);
            }
        }

        /// <summary>
        /// Width and height are written as text to the player's zone row with Z 1.
        /// </summary>
        public void UpdatePlayerMetrics(Guid player, int width, int height)
        {
            lock (db.lockdb)
            using (var dbcmd = dbconn.CreateCommand())
            {
                dbcmd.CommandText = sqlUpdatePlayerMetrics;
                Database.AddParam(dbcmd, "@pid", player.ToString());
                Database.AddParam(dbcmd, "@width", width.ToString());
                Database.AddParam(dbcmd, "@height", height.ToString());
                Database.AddParam(dbcmd, "@z", 1);
                TryExecuteNonQuery(dbcmd);
            }
        }

        /// <summary>
        /// Upsert of the license; numbers are sent as text and the flag as "1" or "0".
        /// </summary>
        public void UpdatePlayerLicense(Guid playerID, string licenseName, string licenseEmail, string licenseKey, int licensePeriodMonth, long createDate, long renewDate, long expireDate, bool licenseActive)
        {
            lock (db.lockdb)
            using (var dbcmd = dbconn.CreateCommand())
            {
                dbcmd.CommandText = sqlUpdatePlayerLicense;
                Database.AddParam(dbcmd, "@pid", playerID.ToString());
                Database.AddParam(dbcmd, "@LicenseName", licenseName);
                Database.AddParam(dbcmd, "@LicenseEmail", licenseEmail);
                Database.AddParam(dbcmd, "@LicenseKey", licenseKey);
                Database.AddParam(dbcmd, "@LicensePeriodMonth", licensePeriodMonth.ToString());
                Database.AddParam(dbcmd, "@CreateDate", createDate.ToString());
                Database.AddParam(dbcmd, "@RenewDate", renewDate.ToString());
                Database.AddParam(dbcmd, "@ExpireDate", expireDate.ToString());
                Database.AddParam(dbcmd, "@LicenseActive", licenseActive ? "1" : "0");
                TryExecuteNonQuery(dbcmd);
            }
        }

        /// <summary>
        /// Runs the same UPDATE as UpdatePlayerFade: it changes the existing Z = 0 zone row and
        /// inserts nothing.
        /// </summary>
        public void InsertPlayerFade(Guid player, FadeParams fade)
        {
            UpdatePlayerFade(sqlUpdateZoneFade, player, fade, 0);
        }

        /// <summary>
        /// Sets the fades of the Z = 0 zone, the row GetPlayerFade reads back.
        /// </summary>
        public void UpdatePlayerFade(Guid player, FadeParams fade)
        {
            UpdatePlayerFade(sqlUpdateZoneFade, player, fade, 0);
        }

        /// <summary>
        /// Same UPDATE for the Z = 1 zone; identical in effect to UpdatePlayerVideoFade.
        /// </summary>
        public void InsertPlayerVideoFade(Guid player, FadeParams fade)
        {
            UpdatePlayerFade(sqlUpdateZoneFade, player, fade, 1);
        }

        /// <summary>
        /// Upsert of the note by its Id; for an existing id the user, text and time change but
        /// PlayerId does not.
        /// </summary>
        public void UpdatePlayerNote(PlayerNote playerNote)
        {
            lock (db.lockdb)
            using (var dbcmd = dbconn.CreateCommand())
            {
                dbcmd.CommandText = sqlInsertOrUpdatePlayerNote;
                Database.AddParam(dbcmd, "@id", playerNote.Id.ToString());
                Database.AddParam(dbcmd, "@userId", playerNote.UserId.ToString());
                Database.AddParam(dbcmd, "@playerId", playerNote.PlayerId.ToString());
                Database.AddParam(dbcmd, "@text", playerNote.Text);
                Database.AddParam(dbcmd, "@createdTimeUtc", playerNote.CreatedTimeUtc);
                
                TryExecuteNonQuery(dbcmd);
            }
        }

        /// <summary>
        /// Sets the fades of the Z = 1 zone.
        /// </summary>
        public void UpdatePlayerVideoFade(Guid player, FadeParams fade)
        {
            UpdatePlayerFade(sqlUpdateZoneFade, player, fade, 1);
        }

        /// <summary>
        /// Shared body of the four fade setters; the fade values and Z are sent as text.
        /// </summary>
        private void UpdatePlayerFade(string command, Guid player, FadeParams fade, int Z)
        {
            lock (db.lockdb)
            using (var dbcmd = dbconn.CreateCommand())
            {
                dbcmd.CommandText = command;
                Database.AddParam(dbcmd, "@pid", player.ToString());
                Database.AddParam(dbcmd, "@fadein", fade.FadeIn.ToString());
                Database.AddParam(dbcmd, "@fadeout", fade.FadeOut.ToString());
                Database.AddParam(dbcmd, "@fadecross", fade.FadeCross.ToString());
                Database.AddParam(dbcmd, "@bgfadein", fade.BgFadeIn.ToString());
                Database.AddParam(dbcmd, "@bgfadeout", fade.BgFadeOut.ToString());
                Database.AddParam(dbcmd, "@coordz", Z.ToString());
                TryExecuteNonQuery(dbcmd);
            }
        }

        /// <summary>
        /// Moves every player currently under oldGroupID to newGroupID in one statement.
        /// </summary>
        public void MovePlayers(Guid oldGroupID, Guid newGroupID)
        {
            lock (db.lockdb)
            using (var dbcmd = dbconn.CreateCommand())
            {
                dbcmd.CommandText = sqlMovePlayers;
                Database.AddParam(dbcmd, "@oldgroup", oldGroupID.ToString());
                Database.AddParam(dbcmd, "@newgroup", newGroupID.ToString());
                TryExecuteNonQuery(dbcmd);
            }
        }

        /// <summary>
        /// With no client id only the group changes and ClientID keeps its value; with one, group
        /// and client change together.
        /// </summary>
        public void MovePlayer(Guid playerId, Guid newGroupId, Guid? newClientId)
        {
            lock (db.lockdb)
            using (var dbcmd = dbconn.CreateCommand())
            {
                dbcmd.CommandText = newClientId == null ? SqlMovePlayer : sqlMovePlayerClient;
                Database.AddParam(dbcmd, "@pid", playerId);
                Database.AddParam(dbcmd, "@newGroup", newGroupId);
                if (newClientId != null)
                {
                    Database.AddParam(dbcmd, "@newclient", newClientId.Value);
                }
                TryExecuteNonQuery(dbcmd);
            }
        }

        public void ChangeClient(Guid playerID, Guid newClientId)
        {
            // Guid.Empty clears the client: it is sent as DBNull, so the column becomes NULL.
            var client = newClientId == Guid.Empty ? (object) DBNull.Value : newClientId.ToString();
            lock (db.lockdb)
            using (var dbcmd = dbconn.CreateCommand())
            {
                dbcmd.CommandText = sqlChangeClient;
                Database.AddParam(dbcmd, "@pid", playerID.ToString());
                Database.AddParam(dbcmd, "@newclient", client);
                TryExecuteNonQuery(dbcmd);
            }
        }



        /// <summary>
        /// Reverses Delete by setting State back to 1.
        /// </summary>
        public void Restore(Guid playerToRestore)
        {
            lock (db.lockdb)
            using (var dbcmd = dbconn.CreateCommand())
            {
                dbcmd.CommandText = sqlRestorePlayer;                
                Database.AddParam(dbcmd, "@pid", playerToRestore);
                TryExecuteNonQuery(dbcmd);
            }
        }

        /// <summary>
        /// Soft delete through State 0; the row and its zones remain, and RealDelete is the
        /// physical removal.
        /// </summary>
        public void Delete(Guid playerToDelete)
        {
            lock (db.lockdb)
            using (var dbcmd = dbconn.CreateCommand())
            {
                dbcmd.CommandText = sqlDeletePlayer;
                Database.AddParam(dbcmd, "@pid", playerToDelete);
                TryExecuteNonQuery(dbcmd);
            }
        }

        /// <summary>
        /// Removes only the Players row; what happens to rows in other tables that reference the id
        /// depends on the schema.
        /// </summary>
        public void RealDelete(Guid playerToDelete)
        {
            lock (db.lockdb)
            using (var dbcmd = dbconn.CreateCommand())
            {
                dbcmd.CommandText = sqlFullDeletePlayer;
                Database.AddParam(dbcmd, "@pid", playerToDelete);
                TryExecuteNonQuery(dbcmd);
            }
        }

        /// <summary>
        /// Iterator over the players under one tree node, any State; the lock is held until
        /// enumeration ends or is disposed.
        /// </summary>
        public IEnumerable<PlayerInfo> GetChildrenPlayers(Guid parent)
        {
            lock (db.lockdb)
            using (var dbcmd = dbconn.CreateCommand())
            {
                dbcmd.CommandText = sqlSelectPlayersByParent;
                Database.AddParam(dbcmd, "@parent", parent.ToString());
                using (var row = TryExecuteReader(dbcmd))
                {
                    while (row.Read())
                    {
                        var r = new PlayerInfo();
                        r.PointsTreeID = Database.GetGuid(row, true, "PointsTreeID");
                        r.PlayerID = Database.GetGuid(row, true, "PlayerID");
                        r.Name = Database.GetString(row, true, "Name");
                        r.State = Database.GetInt(row, true, "State");
                        r.ClientID = Database.GetGuid(row, true, "ClientID");
                        yield return r;
                    }
                }
            }
        }

        /// <summary>
        /// Has no transaction of its own; its only caller, MergePlayers, runs it after freeing the
        /// target id.
        /// </summary>
        private void UpdatePlayerID(Guid oldPlayerID, Guid newPlayerID)
        {
            lock (db.lockdb)
            using (var dbcmd = dbconn.CreateCommand())
            {
                dbcmd.CommandText = sqlUpdatePlayerID;
                Database.AddParam(dbcmd, "@opid", oldPlayerID.ToString());
                Database.AddParam(dbcmd, "@npid", newPlayerID.ToString());
                TryExecuteNonQuery(dbcmd);
            }
        }

        /// <summary>
        /// Every player attached to the tree point gets the client.
        /// </summary>
        public void UpdateClientIdByPointId(Guid ClientID, Guid PointTreeID)
        {
            lock (db.lockdb)
            using (var dbcmd = dbconn.CreateCommand())
            {
                dbcmd.CommandText = sqlUpdateClientIdByPointId;
                Database.AddParam(dbcmd, "@clientid", ClientID.ToString());
                Database.AddParam(dbcmd, "@pointid", PointTreeID.ToString());
                TryExecuteNonQuery(dbcmd);
            }
        }

        /// <summary>
        /// Sets ClientID to NULL on all players of the client, leaving the players in place.
        /// </summary>
        public void DeleteClientId(Guid clientID)
        {
            lock (db.lockdb)
            using (var dbcmd = dbconn.CreateCommand())
            {
                dbcmd.CommandText = sqlDeletePlayerClientID;
                Database.AddParam(dbcmd, "@clientid", clientID.ToString());
                TryExecuteNonQuery(dbcmd);
            }
        }

        /// <summary>
        /// Same detaching, limited to the players of one tree point.
        /// </summary>
        public void DeleteClientIdByPointId(Guid pointID)
        {
            lock (db.lockdb)
            using (var dbcmd = dbconn.CreateCommand())
            {
                dbcmd.CommandText = sqlDeleteClientIdByPointId;
                Database.AddParam(dbcmd, "@pointid", pointID.ToString());
                TryExecuteNonQuery(dbcmd);
            }
        }

        /// <summary>
        /// Folds a temporary player into the real id inside one transaction: the real row's
        /// APIVersion, HardwareID and MAC are copied onto the temporary row, the real row is
        /// deleted, the temporary row takes the real id, and reels are re-pointed the same way.
        /// </summary>
        public void MergePlayers(Guid realPlayerID, Guid tempPlayerID)
        {
            db.Transaction("Merge players", () =>
            {
                // Must be read before RealDelete below removes the row it comes from.
                var player = GetPlayerAttributes(realPlayerID);

                UpdatePlayerData(tempPlayerID, player.APIVersion, player.HardwareID, player.MAC); //update copy HardwareID and APIVersion in temp

                // Deleting first frees realPlayerID, so the rename that follows does not clash
                // with an existing row holding that id.
                RealDelete(realPlayerID);

                UpdatePlayerID(tempPlayerID, realPlayerID);

                // Reels still filed under tempPlayerID follow the renamed player.
                db.Reels.UpdatePlayerID(tempPlayerID, realPlayerID);
            });
        }

        /// <summary>
        /// Accepts the scalar as a Guid or a string by parsing its text; a null result becomes
        /// Guid.Empty.
        /// </summary>
        public Guid GetProgramID(Guid playerID)
        {
            lock (db.lockdb)
            using (var dbcmd = dbconn.CreateCommand())
            {
                dbcmd.CommandText = sqlSelectPlayerProgramID;
                Database.AddParam(dbcmd, "@pid", playerID.ToString());
                var id1 = TryExecuteScalar(dbcmd);
                return id1 == null ? Guid.Empty : Guid.Parse(id1.ToString());
            }
        }

        /// <summary>
        /// Gives every player a new ProgramID and then clears db.UpdatedZones, both inside one
        /// transaction.
        /// </summary>
        public void UpdateAllProgram()
        {
            db.Transaction("Update all program", () =>
                {
                    using (var dbcmd = dbconn.CreateCommand())
                    {
                        dbcmd.CommandText = sqlUpdateProgram;
                        TryExecuteNonQuery(dbcmd);
                    }
                    db.UpdatedZones.Clear();
                });
        }

        /// <summary>
        /// Regenerates ProgramID only for players with a zone in the UpdatedZones table; the UPDATE
        /// runs before db.UpdatedZones.Clear() is called.
        /// </summary>
        public void UpdateChangedProgram()
        {
            db.Transaction("Update changed program", () =>
                {
                    using (var dbcmd = dbconn.CreateCommand())
                    {
                        dbcmd.CommandText = sqlUpdateProgramForChanged;
                        TryExecuteNonQuery(dbcmd);
                    }
                    db.UpdatedZones.Clear();
                });
        }

        /// <summary>
        /// Iterator over overdue players as selected by sqlSelectFailedPlayers; calling
        /// UpdateReported for a returned player keeps it out of the next result until its timeout
        /// passes again.
        /// </summary>
        public IEnumerable<PlayerInfo> GetFailedPlayers()
        {
            lock (db.lockdb)
            using (var dbcmd = dbconn.CreateCommand())
            {
                dbcmd.CommandText = sqlSelectFailedPlayers;
                using (var row = TryExecuteReader(dbcmd))
                {
                    while (row.Read())
                    {
                        // Email is filled from PlayerData.ReportEmail, which the query requires to
                        // be non-null.
                        var r = new PlayerInfo
                        {

                            PlayerID = Database.GetGuid(row, true, "PlayerID"),
                            HardwareID = Database.GetString(row, true, "HardwareID"),
                            APIVersion = Database.GetString(row, true, "APIVersion"),
                            MAC = Database.GetString(row, true, "MAC"),
                            Registered = Database.GetDateTime(row, true, "Registered"),
                            LastSeen = Database.GetDateTime(row, true, "LastSeen"),
                            PointsTreeID = Database.GetGuid(row, true, "PointsTreeID"),
                            Name = Database.GetString(row, true, "Name"),
                            FaceID = Database.GetGuid(row, true, "FaceID"),
                            ClientID = Database.GetGuid(row, true, "ClientID"),
                            Email = Database.GetString(row, true, "ReportEmail"),
                            ReportDisabled = Database.GetBoolean(row, true, "ReportDisabled")
                        };
                        yield return r;
                    }
                }
            }
        }

        /// <summary>
        /// Builds an id-to-name map over both halves of the bundle query, skipping rows with
        /// Guid.Empty or an empty name; when a player appears more than once the first name read is
        /// kept.
        /// </summary>
        public Dictionary<Guid, string> GetPlayersByPlaylist(string bundleId)
        {
            var retVal = new Dictionary<Guid, string>();
            lock (db.lockdb)
            using (var dbcmd = dbconn.CreateCommand())
            {
                dbcmd.CommandText = sqlSelectPlayersByPlaylist;
                Database.AddParam(dbcmd, "@bundleId", bundleId);
                using (var row = TryExecuteReader(dbcmd))
                {
                    while (row.Read())
                    {
                        var playerId = Database.GetGuid(row, true, "PlayerID");
                        var playerName = Database.GetString(row, true, "PlayerName"); 
                        // The ContainsKey test avoids the ArgumentException Dictionary.Add would
                        // throw on a repeated player.
                        if (playerId != Guid.Empty && !string.IsNullOrEmpty(playerName) && !retVal.ContainsKey(playerId))
                        {
                            retVal.Add(playerId, playerName);
                        }
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// The Read result is passed to the getters, so a player without a PlayerLimits row is not
        /// rejected here. Example: TimeFrom stored as 32400 becomes a TimeSpan of 09:00.
        /// </summary>
        public PlayerLimits GetLimits(Guid playerID)
        {
            lock (db.lockdb)
            using (var dbcmd = dbconn.CreateCommand())
            {
                dbcmd.CommandText = sqlSelectPlayerLimits;
                Database.AddParam(dbcmd, "@pid", playerID.ToString());
                using (var row = TryExecuteReader(dbcmd))
                {
                    bool r = row.Read();
                    return new PlayerLimits
                    {
                        PlayerID = playerID,
                        LimitsEnabled = Database.GetBoolean(row, r, "LimitsEnabled"),
                        TimeFrom = TimeSpan.FromSeconds(Database.GetLong(row, r, "TimeFrom")),
                        TimeTo = TimeSpan.FromSeconds(Database.GetLong(row, r, "TimeTo")),
                        DaysOfWeekMask = Database.GetInt(row, r, "DaysOfWeekMask"),
                        DayLimit = Database.GetLong(row, r, "DayLimit"),
                        WeekLimit = Database.GetLong(row, r, "WeekLimit"),
                        MonthLimit = Database.GetLong(row, r, "MonthLimit")
                    };
                }
            }
        }

        /// <summary>
        /// TotalSeconds is truncated to whole seconds: 09:00:30.7 is stored as 32430 and reads back
        /// as 09:00:30. Upsert, so the first call creates the row.
        /// </summary>
        public void UpdateLimits(Guid playerID, PlayerLimits limits)
        {
            lock (db.lockdb)
            using (var dbcmd = dbconn.CreateCommand())
            {
                dbcmd.CommandText = sqlInsertPlayerLimits;
                Database.AddParam(dbcmd, "@pid", playerID.ToString());
                Database.AddParam(dbcmd, "@LimitsEnabled", limits.LimitsEnabled ? "1" : "0");
                Database.AddParam(dbcmd, "@TimeFrom", ((long)limits.TimeFrom.TotalSeconds).ToString());
                Database.AddParam(dbcmd, "@TimeTo", ((long)limits.TimeTo.TotalSeconds).ToString());
                Database.AddParam(dbcmd, "@DaysOfWeekMask", limits.DaysOfWeekMask.ToString());
                Database.AddParam(dbcmd, "@DayLimit", limits.DayLimit.ToString());
                Database.AddParam(dbcmd, "@WeekLimit", limits.WeekLimit.ToString());
                Database.AddParam(dbcmd, "@MonthLimit", limits.MonthLimit.ToString());
                TryExecuteNonQuery(dbcmd);
            }
        }

        /// <summary>
        /// Both ids are sent as their string form.
        /// </summary>
        public void UpdateCopyrightType(Guid playerID, Guid copyrightType)
        {
            lock (db.lockdb)
            using (var dbcmd = dbconn.CreateCommand())
            {
                dbcmd.CommandText = SqlUpdateCopyrightType;
                Database.AddParam(dbcmd, "@pid", playerID.ToString());
                Database.AddParam(dbcmd, "@CopyrightType", copyrightType.ToString());
                TryExecuteNonQuery(dbcmd);
            }
        }

        #endregion

        /// <summary>
        /// Queues playlist generation for a player and returns the task id used. Because the
        /// statement upserts on task id, passing an existing id re-queues that task: Time is
        /// refreshed and Error cleared.
        /// </summary>
        public Guid GeneratePlaylist(Guid playlistTaskID, Guid player)
        {
            lock (db.lockdb)
            using (var dbcmd = dbconn.CreateCommand())
            {

                dbcmd.CommandText = sqlGenerateForPlayer;
                // An empty id means a new task, so a fresh Guid is generated here.
                if (playlistTaskID == Guid.Empty)
                {
                    playlistTaskID = Guid.NewGuid();
                }
                Database.AddParam(dbcmd, "@ptid", playlistTaskID.ToString());
                Database.AddParam(dbcmd, "@pid", player.ToString());
                TryExecuteNonQuery(dbcmd);
                return playlistTaskID;
            }
        }

        /// <summary>
        /// Bulk version keyed on the bundle: adds a task for each of its players that has no task
        /// yet; players with a pending or failed task are left unchanged.
        /// </summary>
        public void GeneratePlaylistForBundle(Guid bundleID)
        {
            lock (db.lockdb)
            using (var dbcmd = dbconn.CreateCommand())
            {
                dbcmd.CommandText = sqlGenerateForBundle;
                Database.AddParam(dbcmd, "@bid", bundleID);
                TryExecuteNonQuery(dbcmd);
            }
        }

        /// <summary>
        /// Returns the oldest task with Error = 0 without removing or marking it, so the caller
        /// reports the outcome with PlaylistTaskDone or PlaylistTaskSetError.
        /// </summary>
        public PlaylistTask NextPlayerToGenerate()
        {
            Logger.DebugFormat("Entering NextPlayerToGenerate");
            var sw = new Stopwatch();
            sw.Start();
            lock (db.lockdb)
            using (var dbcmd = dbconn.CreateCommand())
            {
                dbcmd.CommandText = sqlPlayerToGenerate;
                using (var row = TryExecuteReader(dbcmd))
                {
                    // With no pending task, the false Read result goes to the getters instead of
                    // the method returning null.
                    var r = row.Read();
                    var task = new PlaylistTask
                    {
                        PlaylistTaskID = Database.GetGuid(row, r, "PlaylistTaskID"),
                        PlayerID = Database.GetGuid(row, r, "PlayerID"),
                        Time = Database.GetDateTime(row, r, "Time")
                    };
                    sw.Stop();
                    Logger.DebugFormat("Leaving NextPlayerToGenerate, time elapsed: {0} ms", sw.ElapsedMilliseconds);
                    return task;
                }
            }
        }

        /// <summary>
        /// Deletes the task, after which GeneratePlaylistForBundle may queue the player again.
        /// </summary>
        public void PlaylistTaskDone(Guid playlistTaskID)
        {
            lock (db.lockdb)
            using (var dbcmd = dbconn.CreateCommand())
            {
                dbcmd.CommandText = sqlDeletePlaylistTask; 
                Database.AddParam(dbcmd, "@ptid", playlistTaskID.ToString());
                TryExecuteNonQuery(dbcmd);
            }
        }

        /// <summary>
        /// Flags the task so NextPlayerToGenerate skips it; the row stays, so
        /// GeneratePlaylistForBundle will not queue that player again until the row is deleted or
        /// re-queued through GeneratePlaylist with the same id.
        /// </summary>
        public void PlaylistTaskSetError(Guid playlistTaskID)
        {
            lock (db.lockdb)
            using (var dbcmd = dbconn.CreateCommand())
            {
                dbcmd.CommandText = sqlPlaylistTaskSetError;
                Database.AddParam(dbcmd, "@ptid", playlistTaskID.ToString());
                TryExecuteNonQuery(dbcmd);
            }
        }

        /// <summary>
        /// Records the current time for the player, creating the row on first use.
        /// </summary>
        public void SetProgramUpdateForPlayer(Guid player)
        {
            lock (db.lockdb)
            using (var dbcmd = dbconn.CreateCommand())
            {
                dbcmd.CommandText = sqlSetProgramUpdatedForPlayer;
                Database.AddParam(dbcmd, "@pid", player.ToString());
                TryExecuteNonQuery(dbcmd);
            }
        }

        /// <summary>
        /// Stamps updates_playlists for every player that has a PlaylistExt row for this bundle.
        /// </summary>
        public void SetUpdatesPlaylistsForBundle(Guid bundleId)
        {
            lock (db.lockdb)
            using (var dbcmd = dbconn.CreateCommand())
            {
                dbcmd.CommandText = sqlSetUpdatesPlaylistsForBundle;
                Database.AddParam(dbcmd, "@bundleID", bundleId.ToString());
                TryExecuteNonQuery(dbcmd);
            }
        }

        /// <summary>
        /// Returns the player's task whether or not it is flagged as failed, or null when there is
        /// none.
        /// </summary>
        public PlaylistTask GetPlaylistTaskForPlayer(Guid playerID)
        {
            lock (db.lockdb)
            using (var dbcmd = dbconn.CreateCommand())
            {
                dbcmd.CommandText = sqlSelectPlaylistTaskForPlayer;
                Database.AddParam(dbcmd, "@pid", playerID.ToString());
                using (var row = TryExecuteReader(dbcmd))
                {
                    if (row.Read())
                    {
                        return new PlaylistTask
                        {
                            PlaylistTaskID = Database.GetGuid(row, true, "PlaylistTaskID"),
                            PlayerID = playerID,
                            Time = Database.GetDateTime(row, true, "Time"),
                            Error = Database.GetBoolean(row, true, "Error")
                        };
                    }
                    return null;
                }
            }
        }

        /// <summary>
        /// Null when the player has no programupdated row.
        /// </summary>
        public ProgramUpdatedData GetProgramUpdateForPlayer(Guid playerID)
        {
            lock (db.lockdb)
            using (var dbcmd = dbconn.CreateCommand())
            {
                dbcmd.CommandText = sqlSelectProgramUpdatedForPlayer;
                Database.AddParam(dbcmd, "@pid", playerID.ToString());
                using (var row = TryExecuteReader(dbcmd))
                {
                    bool r = row.Read();
                    if (r)
                    {
                        return new ProgramUpdatedData
                        {
                            PlayerID = playerID,
                            Time = Database.GetDateTime(row, true, "Time")
                        };
                    }
                    return null;
                }
            }
        }

        /// <summary>
        /// Upserts the status code with its processed and total counts in one statement.
        /// </summary>
        public void UpdateDownloadStatus(Guid playerId, int status, int processedItemsCount, int totalItemsCount)
        {
            lock (db.lockdb)
                using (var dbcmd = dbconn.CreateCommand())
                {
                    dbcmd.CommandText = SqlUpdateDownloadStatus;
                    Database.AddParam(dbcmd, "@PlayerID", playerId.ToString());
                    Database.AddParam(dbcmd, "@DownloadStatus", status);
                    Database.AddParam(dbcmd, "@DownloadProcessed", processedItemsCount);
                    Database.AddParam(dbcmd, "@DownloadTotal", totalItemsCount);
                    TryExecuteNonQuery(dbcmd);
                }
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException if the same PlayerId were read twice, unlike
        /// GetPlayersByPlaylist, which skips repeats.
        /// </summary>
        public Dictionary<Guid, string> GetPlayersByClientId(Guid clientId)
        {
            var playersDictionary = new Dictionary<Guid, string>();
            lock (db.lockdb)
            using (var dbcmd = dbconn.CreateCommand())
            {
                dbcmd.CommandText = SqlSelectPlayersByClientId;
                Database.AddParam(dbcmd, "@ClientId", clientId.ToString());
                using (var row = TryExecuteReader(dbcmd))
                {
                    while(row.Read())
                    {
                        var playerId = Database.GetGuid(row, true, "PlayerId");
                        var playerName = Database.GetString(row, true, "Name");
                        playersDictionary.Add(playerId, playerName);
                    }
                }
            }
            return playersDictionary;
        }

        /// <summary>
        /// Returns the number of players with that client, 0 when there are none.
        /// </summary>
        public int CountPlayersByClientId(Guid clientId)
        {
            lock (db.lockdb)
            using (var dbcmd = dbconn.CreateCommand())
            {
                dbcmd.CommandText = SqlSelectPlayersCountByClientId;
                Database.AddParam(dbcmd, "@ClientId", clientId.ToString());
                using (var row = TryExecuteReader(dbcmd))
                {
                    if (row.Read())
                    {
                        // count(*) always yields one row, so the final return 0 is reached only if
                        // Read finds no row.
                        return Database.GetInt(row, true, "playersCnt");
                    }
                }
            }
            return 0;
        }
    }
}
