/*
 * Brings a MySQL database schema up to the newest version by running numbered migration steps in
 * order. The current version is stored as text in the metadata table under the name
 * Schema.Version. GetVersion reads it; if that read throws, it creates the metadata table, runs
 * the base schema script and reports 0. Migrate reads the version once, then calls each entry of
 * _migrators from that index to the end. Each step applies its SQL and writes its own next version
 * number. Version reads and writes take db.lockdb and use the connection and helpers inherited
 * from DbBase.
 */
using System;
using System.Collections.Generic;
using System.Data;
using CMSMySQLLayer.Properties;
using Common.Logging;
using DbLayer.Interface;

namespace CMSMySQLLayer
{
    /// <summary>
    /// Holds the whole migration chain for one database: string constants with the SQL of each
    /// step, the ordered list of step methods, and the version bookkeeping that decides where
    /// Migrate resumes. Every MigrateFromN method ends by setting Version to N + 1, so a step that
    /// completes records itself and is skipped on the next run.
    /// </summary>
    public class DbMigration : DbBase
    {
        /// <summary>
        /// One logger for the class, created from the declaring type through reflection. Migrate
        /// writes one info line per step before running it, so when a migration throws, the log
        /// shows the last step attempted.
        /// </summary>
        private static readonly ILog Logger =
            LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Key/value table that holds the schema version row. Because `name` is the primary key
        /// there is at most one row per name, which is what lets SqlUpdateVersion overwrite the
        /// version with ON DUPLICATE KEY UPDATE. GetVersion runs this only after the version query
        /// has thrown.
        /// </summary>
        private const string SqlCreateMigrationTable = "CREATE TABLE `metadata` ("
                                                       + "`name` char(50) NOT NULL,"
                                                       + "`value` varchar(1000) NOT NULL,"
                                                       + "PRIMARY KEY (`name`)) "
                                                       + "ENGINE=InnoDB DEFAULT CHARSET=utf8;";

        /// <summary>
        /// Yields the version as text from the varchar `value` column, which GetVersion casts to
        /// string and parses, so a stored '42' becomes 42.
        /// </summary>
        private const string SqlGetVersion = "SELECT value FROM metadata WHERE name='Schema.Version'";
        private const string SqlUpdateVersion = "INSERT INTO metadata (name, value) VALUES ('Schema.Version',"
                                                + "    @version) ON DUPLICATE KEY UPDATE value=@version";

        /// <summary>
        /// Table of log sources created by MigrateFrom0. It has to exist before SqlCreateEventLog
        /// runs, because the event log declares a foreign key to its SourceID.
        /// </summary>
        private const string SqlCreateEventSource =
            "CREATE TABLE CoreEventSource (" +
            " SourceID    char(36) not null," +
            " Name        varchar(1000) not null," +

            " primary key ( SourceID )" +
            ")";

        /// <summary>
        /// First form of the event log table. Its unnamed foreign key gets the InnoDB name
        /// CoreEventLog_ibfk_1, the name SqlEventlogPrepareKeys later drops. MigrateFrom62 moves
        /// this table aside to CoreEventLog_OLD and creates a new one.
        /// </summary>
        private const string SqlCreateEventLog =
            "CREATE TABLE CoreEventLog (" +
            " EventID     char(36) not null," +
            " PlayerID    char(36) not null," +
            " SourceID    char(36) not null," +
            " Log         int not null," +
            " Level       int not null," +
            " Code        int null," +
            " Data        varchar(1000) null," +
            " Exception   varchar(1000) null," +
            " LoggedUtc   bigint(20) not null," +
            " primary key ( EventID )," +
            " foreign key ( SourceID ) references CoreEventSource ( SourceID )" +
            ")";

        const string SqlClientType = "ALTER TABLE `CMSos`.`Clients` ADD COLUMN `Type` INT NOT NULL DEFAULT 0 AFTER `DisplayName`";
        /// <summary>
        /// Adds nullable ClientID and BaseRequestID columns and a Status column to requests in one
        /// ALTER; rows already present get Status 0 from the default. Run by MigrateFrom1.
        /// </summary>
        private const string SqlRequestEdit =
            "ALTER TABLE `CMSos`.`requests` ADD COLUMN `ClientID` CHAR(36) NULL AFTER `Name`, ADD "
            +"COLUMN `BaseRequestID` CHAR(36) NULL AFTER `ClientID`, ADD COLUMN `Status` INT NOT NULL default 0 ";
        /// <summary>
        /// Run by MigrateFrom2. Both columns are NOT NULL, so players already present take the
        /// fixed LastReported default and ReportDisabled 0.
        /// </summary>
        private const string SqlPlayersReported = "ALTER TABLE `CMSos`.`Players` "
                                                  + "ADD COLUMN `LastReported` DATETIME NOT NULL DEFAULT '2001-01-01' AFTER `FaceHeight`, "
                                                  + "ADD COLUMN `ReportDisabled` TINYINT(1) NOT NULL DEFAULT 0 AFTER `LastReported` ";

        /// <summary>
        /// Placed AFTER `Type`, so the Clients table must already have a Type column when
        /// MigrateFrom2 runs this. Clients already present get an empty Email.
        /// </summary>
        private const string SqlClientEmail = "ALTER TABLE `CMSos`.`Clients` ADD COLUMN `Email` VARCHAR(100) NOT NULL DEFAULT '' AFTER `Type` ";

        /// <summary>
        /// Runs one step after SqlClientEmail and is also placed AFTER `Type`, so Blocked and
        /// InvalidLoginsCount end up between Type and Email. Blocked is nullable, so clients
        /// already present start with NULL there and with a count of 0.
        /// </summary>
        private const string SqlClientInvalidLogin =
            "ALTER TABLE `CMSos`.`Clients` "
            + "ADD COLUMN `Blocked` DATETIME NULL AFTER `Type`, "
            + "ADD COLUMN `InvalidLoginsCount` INT NOT NULL DEFAULT 0 AFTER `Blocked`";

        /// <summary>
        /// Trigger created by MigrateFrom4. After any update of a Bundles row, it joins
        /// CoreZoneLoopSpots to CoreZoneLoops, finds every distinct ZoneID whose loop spots carry
        /// that BundleID, and inserts it into UpdatedZones. INSERT IGNORE skips rows that would
        /// break a key on UpdatedZones instead of failing the triggering update.
        /// </summary>
        const string SqlBundleUpdateTrigger =
            "CREATE TRIGGER savezone_bundle_update AFTER UPDATE ON Bundles FOR EACH ROW BEGIN " +
            "  INSERT IGNORE INTO UpdatedZones (ZoneID) SELECT DISTINCT ZoneID FROM CoreZoneLoopSpots LEFT JOIN CoreZoneLoops ON CoreZoneLoops.ZoneLoopID = CoreZoneLoopSpots.ZoneLoopID WHERE BundleID = NEW.BundleID; " +
            "END";

        /// <summary>
        /// MigrateFrom5 strips any current partitioning from CorePlayLog before applying the range
        /// scheme below, in the same step.
        /// </summary>
        const string SqlDisablePartitioning = "ALTER TABLE CorePlayLog REMOVE PARTITIONING";
        /// <summary>
        /// Range partitions on Played in steps of 1000000, with p30 catching every larger value. A
        /// row with Played = 1397500000 is not below 1397000000 but is below 1398000000, so it
        /// lands in p1; a value of 1426000000 or more lands in p30.
        /// </summary>
        const string SqlPlaylogPartitionByRange =
            "ALTER TABLE `CorePlayLog` PARTITION BY RANGE ( Played ) (" +
            "PARTITION p0 VALUES LESS THAN (1397000000)," +
            "PARTITION p1 VALUES LESS THAN (1398000000)," +
            "PARTITION p2 VALUES LESS THAN (1399000000)," +
            "PARTITION p3 VALUES LESS THAN (1400000000)," +
            "PARTITION p4 VALUES LESS THAN (1401000000)," +
            "PARTITION p5 VALUES LESS THAN (1402000000)," +
            "PARTITION p6 VALUES LESS THAN (1403000000)," +
            "PARTITION p7 VALUES LESS THAN (1404000000)," +
            "PARTITION p8 VALUES LESS THAN (1405000000)," +
            "PARTITION p9 VALUES LESS THAN (1406000000)," +
            "PARTITION p10 VALUES LESS THAN (1407000000)," +
            "PARTITION p11 VALUES LESS THAN (1408000000)," +
            "PARTITION p12 VALUES LESS THAN (1409000000)," +
            "PARTITION p13 VALUES LESS THAN (1410000000)," +
            "PARTITION p14 VALUES LESS THAN (1411000000)," +
            "PARTITION p15 VALUES LESS THAN (1412000000)," +
            "PARTITION p16 VALUES LESS THAN (1413000000)," +
            "PARTITION p17 VALUES LESS THAN (1414000000)," +
            "PARTITION p18 VALUES LESS THAN (1415000000)," +
            "PARTITION p19 VALUES LESS THAN (1416000000)," +
            "PARTITION p20 VALUES LESS THAN (1417000000)," +
            "PARTITION p21 VALUES LESS THAN (1418000000)," +
            "PARTITION p22 VALUES LESS THAN (1419000000)," +
            "PARTITION p23 VALUES LESS THAN (1420000000)," +
            "PARTITION p24 VALUES LESS THAN (1421000000)," +
            "PARTITION p25 VALUES LESS THAN (1422000000)," +
            "PARTITION p26 VALUES LESS THAN (1423000000)," +
            "PARTITION p27 VALUES LESS THAN (1424000000)," +
            "PARTITION p28 VALUES LESS THAN (1425000000)," +
            "PARTITION p29 VALUES LESS THAN (1426000000)," +
            "PARTITION p30 VALUES LESS THAN (MAXVALUE)" +
            ")";

        /// <summary>
        /// MySQL requires every unique key of a partitioned table, the primary key included, to
        /// contain the partitioning column, and a partitioned InnoDB table cannot carry foreign
        /// keys. MigrateFrom6 therefore runs this first: it drops the SourceID foreign key and
        /// widens the primary key to (EventID, LoggedUtc).
        /// </summary>
        const string SqlEventlogPrepareKeys = "ALTER TABLE CoreEventLog " +
                                               "DROP FOREIGN KEY `CoreEventLog_ibfk_1`, " +
                                               "DROP PRIMARY KEY, " +
                                               "ADD PRIMARY KEY (`EventID`, `LoggedUtc`) ";

        /// <summary>
        /// Same 31-partition layout as the play log, keyed on LoggedUtc instead of Played. For
        /// example, LoggedUtc = 1400200000 is not below 1400000000 but is below 1401000000, so it
        /// falls in p4.
        /// </summary>
        const string SqlEventlogPartitionByRange =
            "ALTER TABLE `CoreEventLog` PARTITION BY RANGE ( LoggedUtc ) (" +
            "PARTITION p0 VALUES LESS THAN (1397000000)," +
            "PARTITION p1 VALUES LESS THAN (1398000000)," +
            "PARTITION p2 VALUES LESS THAN (1399000000)," +
            "PARTITION p3 VALUES LESS THAN (1400000000)," +
            "PARTITION p4 VALUES LESS THAN (1401000000)," +
            "PARTITION p5 VALUES LESS THAN (1402000000)," +
            "PARTITION p6 VALUES LESS THAN (1403000000)," +
            "PARTITION p7 VALUES LESS THAN (1404000000)," +
            "PARTITION p8 VALUES LESS THAN (1405000000)," +
            "PARTITION p9 VALUES LESS THAN (1406000000)," +
            "PARTITION p10 VALUES LESS THAN (1407000000)," +
            "PARTITION p11 VALUES LESS THAN (1408000000)," +
            "PARTITION p12 VALUES LESS THAN (1409000000)," +
            "PARTITION p13 VALUES LESS THAN (1410000000)," +
            "PARTITION p14 VALUES LESS THAN (1411000000)," +
            "PARTITION p15 VALUES LESS THAN (1412000000)," +
            "PARTITION p16 VALUES LESS THAN (1413000000)," +
            "PARTITION p17 VALUES LESS THAN (1414000000)," +
            "PARTITION p18 VALUES LESS THAN (1415000000)," +
            "PARTITION p19 VALUES LESS THAN (1416000000)," +
            "PARTITION p20 VALUES LESS THAN (1417000000)," +
            "PARTITION p21 VALUES LESS THAN (1418000000)," +
            "PARTITION p22 VALUES LESS THAN (1419000000)," +
            "PARTITION p23 VALUES LESS THAN (1420000000)," +
            "PARTITION p24 VALUES LESS THAN (1421000000)," +
            "PARTITION p25 VALUES LESS THAN (1422000000)," +
            "PARTITION p26 VALUES LESS THAN (1423000000)," +
            "PARTITION p27 VALUES LESS THAN (1424000000)," +
            "PARTITION p28 VALUES LESS THAN (1425000000)," +
            "PARTITION p29 VALUES LESS THAN (1426000000)," +
            "PARTITION p30 VALUES LESS THAN (MAXVALUE)" +
            ")";

        /// <summary>
        /// Adds Players.TimeShift with default 0. SqlPlayersAddPlayerState later places State after
        /// this column, and MigrateFrom68 drops it again through SqlDropPlayersTimeShiftField.
        /// </summary>
        const string SqlAddPlayerTimestamp = "ALTER TABLE `CMSos`.`Players` ADD COLUMN `TimeShift` bigint(20) NOT NULL DEFAULT 0 AFTER `ReportDisabled`";

        /// <summary>
        /// Every license row present when this runs starts with LicenseActive 1 from the default.
        /// </summary>
        const string SqlAddLicenseState = "ALTER TABLE `CMSos`.`PlayerLicense` ADD COLUMN `LicenseActive` TINYINT(1) NOT NULL DEFAULT 1 AFTER `ExpireDate`";

        /// <summary>
        /// Holds at most one row per player, keyed on PlayerID; the cascading foreign key removes
        /// or re-keys it along with its player. Only the table is created: no rows are inserted for
        /// existing players. The default DaysOfWeekMask of 127 has its seven low bits set.
        /// </summary>
        const string SqlAddPlayerLimits = "CREATE TABLE `CMSos`.`PlayerLimits` ( " +
	"`PlayerID` CHAR(36) NOT NULL, " +
	"`LimitsEnabled` INT(1) NOT NULL DEFAULT 0, " +
	"`TimeFrom` INT(11) NOT NULL DEFAULT 0, " +
	"`TimeTo` INT(11) NOT NULL DEFAULT 86400, " +
	"`DaysOfWeekMask` INT(11) NOT NULL DEFAULT 127, " +
	"`DayLimit` BIGINT(20) NOT NULL DEFAULT 10000, " +
	"`WeekLimit` BIGINT(20) NOT NULL DEFAULT 10000, " +
	"`MonthLimit` BIGINT(20) NOT NULL DEFAULT 10000, " +
	"PRIMARY KEY (`PlayerID`), " +
	"CONSTRAINT `fk_Players` " +
	"FOREIGN KEY (`PlayerID`) " +
	"REFERENCES `CMSos`.`Players` (`PlayerID`) " +
	"ON DELETE CASCADE " +
	"ON UPDATE CASCADE);";

        /// <summary>
        /// Clients already present get an empty Prefix. Placed AFTER `Email`, so it depends on
        /// SqlClientEmail having run in MigrateFrom2.
        /// </summary>
        const string SqlAddClientPrefix = "ALTER TABLE `CMSos`.`Clients` ADD COLUMN `Prefix` VARCHAR(45) NOT NULL DEFAULT '' AFTER `Email`";

        /// <summary>
        /// Turns both contact columns into nullable VARCHAR(100) with a NULL default. CHANGE COLUMN
        /// repeats each name because only the definition changes.
        /// </summary>
        const string SqlExpandContactData = "ALTER TABLE `CMSos`.`PlayerAddress` CHANGE COLUMN `ContactEmail` `ContactEmail` VARCHAR(100) NULL DEFAULT NULL , CHANGE COLUMN `ContactPhone` `ContactPhone` VARCHAR(100) NULL DEFAULT NULL";

        /// <summary>
        /// Non-unique index on PlayerID, so lookups of the event log by player can use the index.
        /// It is named `PlayerID`, the same name SqlCreateNewEventLog later gives its key.
        /// </summary>
        const string SqlEventLogIndexPlayers = "ALTER TABLE CoreEventLog ADD INDEX `PlayerID` (`PlayerID` ASC) ";

        /// <summary>
        /// PlaylistExt rows already present get WeekDays 0. SqlPlaylistExtPercent later places
        /// Percent after this column.
        /// </summary>
        const string SqlWeekPlaylistExt = "ALTER TABLE `CMSos`.`PlaylistExt` ADD COLUMN `WeekDays` INT(11) NOT NULL DEFAULT 0 AFTER `BundleID`";

        /// <summary>
        /// Placed AFTER `Status`, which SqlRequestEdit added in MigrateFrom1. Requests already
        /// present get an empty Brand.
        /// </summary>
        const string SqlRequestsAddBrand = "ALTER TABLE `CMSos`.`requests` ADD COLUMN `Brand` VARCHAR(200) NOT NULL DEFAULT '' AFTER `Status`";

        /// <summary>
        /// Every player present when this runs gets State 1 from the default. The column is placed
        /// after TimeShift, which MigrateFrom7 added.
        /// </summary>
        const string SqlPlayersAddPlayerState = "ALTER TABLE `CMSos`.`Players` ADD COLUMN `State` TINYINT(1) NOT NULL DEFAULT '1' AFTER `TimeShift`";
        /// <summary>
        /// Index on the new State column, added in the same step so both arrive together at version
        /// 17.
        /// </summary>
        const string SqlPlayersAddIndexState = "ALTER TABLE `CMSos`.`Players` ADD INDEX `idx_state` (`State` ASC)";

        /// <summary>
        /// Anti-join: the LEFT JOIN keeps every player, and pd.PlayerID IS NULL keeps only players
        /// with no PlayerData row. Each of those gets a row with all three volumes at 100. Players
        /// that already have a row are left as they are.
        /// </summary>
        const string SqlPlayerDataApplyDefaultVolumes = "INSERT INTO `CMSos`.`PlayerData` (PlayerID, ZoneVolume, ZoneReelVolume, ZoneVideoVolume) SELECT p.PlayerID, 100, 100, 100 FROM `CMSos`.`Players` as p LEFT JOIN `CMSos`.`PlayerData` as pd ON p.PlayerID = pd.PlayerID WHERE pd.PlayerID is NULL";

        /// <summary>
        /// Per-player list of banned URNs. The composite key lets one player ban many URNs but the
        /// same URN only once.
        /// </summary>
        const string SqlCreateDesignsBanned = "CREATE TABLE `CMSos`.`designsbanned` ( `PlayerID` char(36) NOT NULL, `URN` varchar(250) NOT NULL, PRIMARY KEY (`PlayerID`,`URN`))";
        /// <summary>
        /// Same shape as designsbanned, but keyed by ClientID instead of PlayerID.
        /// </summary>
        const string SqlCreateDesignsBannedCommon = "CREATE TABLE `CMSos`.`designsbannedcommon` ( `ClientID` CHAR(36) NOT NULL, `URN` VARCHAR(250) NOT NULL, PRIMARY KEY (`ClientID`,`URN`))";

        /// <summary>
        /// Bundles already present get Video 0.
        /// </summary>
        const string SqlBundlesAddVideo = "ALTER TABLE `CMSos`.`Bundles` ADD COLUMN `Video` TINYINT(1) NOT NULL DEFAULT '0' AFTER `Shuffle`";
        /// <summary>
        /// Adds ZoneVideoID and an index on it. The fixed default gives every existing player the
        /// same value, so SqlPlayersUpdateZoneVideoId runs right after, in the same step.
        /// </summary>
        const string SqlPlayersAddVideo = "ALTER TABLE `CMSos`.`Players` ADD COLUMN `ZoneVideoID` CHAR(36) NOT NULL DEFAULT '67c21b30-65f3-11e4-9803-0800200c9a66' AFTER `ZoneID`, ADD INDEX idx_zvid (ZoneVideoID ASC)";
        /// <summary>
        /// Replaces the shared default with UUID(). MySQL evaluates UUID() once per updated row, so
        /// each matching player ends up with its own ZoneVideoID.
        /// </summary>
        const string SqlPlayersUpdateZoneVideoId = "UPDATE `CMSos`.`Players` SET ZoneVideoID = UUID() WHERE ZoneVideoID='67c21b30-65f3-11e4-9803-0800200c9a66'";

        /// <summary>
        /// PlaylistExt rows already present get Percent 50. The column is placed after WeekDays,
        /// which MigrateFrom13 added.
        /// </summary>
        const string SqlPlaylistExtPercent = "ALTER TABLE `CMSos`.`PlaylistExt` ADD COLUMN `Percent` INT(11) NOT NULL DEFAULT 50 AFTER `WeekDays`";

        /// <summary>
        /// Per-player fade settings: at most one row per player, removed or re-keyed with the
        /// player through the cascading foreign key. New rows default to 5 for FadeIn and FadeOut
        /// and 0 for FadeCross. MigrateFrom21 only creates the table; MigrateFrom22 fills it.
        /// </summary>
        const string SqlFadeData = "CREATE TABLE `CMSos`.`playerfade` ( `PlayerID` CHAR(36) NOT NULL COMMENT 'UUID of player', `FadeIn` INT(11) NOT NULL DEFAULT 5 COMMENT 'Fade in duration in seconds', `FadeOut` INT(11) NOT NULL DEFAULT 5 COMMENT 'Fade out duration in seconds', `FadeCross` INT(11) NOT NULL DEFAULT 0 COMMENT 'Intersection duration in seconds', PRIMARY KEY (`PlayerID`), CONSTRAINT `fk_player` FOREIGN KEY (`PlayerID`) REFERENCES `CMSos`.`Players` (`PlayerID`) ON DELETE CASCADE ON UPDATE CASCADE) COMMENT = 'Fade parameters for player'";
        /// <summary>
        /// Adds a playerfade row for every player, with all other columns at their defaults. INSERT
        /// IGNORE skips any player that already has a row instead of failing on the PlayerID
        /// primary key.
        /// </summary>
        const string SqlFillFadeData = "INSERT IGNORE INTO `CMSos`.`playerfade` (PlayerID) SELECT `CMSos`.`Players`.PlayerID FROM `CMSos`.`Players`";
        /// <summary>
        /// Changing a column default in MySQL does not rewrite stored rows. Fade rows made by
        /// MigrateFrom22 therefore keep FadeIn and FadeOut of 5, while rows inserted later default
        /// to 0. The two new background columns are NOT NULL with default 5, so every existing row
        /// gets 5 there.
        /// </summary>
        const string SqlFadePlayersBackground = "ALTER TABLE `CMSos`.`playerfade` CHANGE COLUMN `FadeIn` `FadeIn` INT(11) NOT NULL DEFAULT 0 COMMENT 'Fade in duration in seconds' , CHANGE COLUMN `FadeOut` `FadeOut` INT(11) NOT NULL DEFAULT 0 COMMENT 'Fade out duration in seconds' , ADD COLUMN `BgFadeIn` INT(11) NOT NULL DEFAULT 5 COMMENT 'Fade in duration in seconds while backgrounded for reels' AFTER `FadeCross`, ADD COLUMN `BgFadeOut` INT(11) NOT NULL DEFAULT 5 COMMENT 'Fade out duration in seconds while backgrounded for reels' AFTER `BgFadeIn`";

        /// <summary>
        /// Designs already present get Added set to the moment of the ALTER, through the
        /// CURRENT_TIMESTAMP default. SqlDesignArchiver later copies this column into the archive.
        /// </summary>
        const string SqlDesignAdddedTime = "ALTER TABLE `CMSos`.`CoreDesigns` ADD COLUMN `Added` DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP AFTER `TrackName`";

        /// <summary>
        /// Archive of removed designs, keyed on (DesignID, BundleID) and indexed on BundleID,
        /// DesignID and URN separately. Its rows cascade away when their bundle is deleted from
        /// Bundles.
        /// </summary>
        const string SqlDesignHistory = "CREATE TABLE `coredesigns_archive` (  `DesignID` char(36) NOT NULL, `BundleID` char(36) NOT NULL, `BundleOrder` int(11) DEFAULT NULL, `URN` varchar(250) DEFAULT NULL, `Added` DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP, `Removed` DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP, PRIMARY KEY (`DesignID`,`BundleID`), KEY `BundleID_index` (`BundleID`), KEY `DesignID_index` (`DesignID`), KEY `URN_index` (`URN`), CONSTRAINT `fk_coredesigns_archive_Bundles` FOREIGN KEY (`BundleID`) REFERENCES `Bundles` (`BundleID`) ON DELETE CASCADE ON UPDATE CASCADE ) ENGINE=InnoDB DEFAULT CHARSET=utf8;";
        /// <summary>
        /// BEFORE DELETE trigger that copies each deleted CoreDesigns row, with its Added time,
        /// into coredesigns_archive; Removed falls to its CURRENT_TIMESTAMP default. If that
        /// DesignID and BundleID pair was archived before, the insert hits the key and only Removed
        /// is set to NOW(). It needs the archive table from MigrateFrom27 and the Added column from
        /// MigrateFrom26.
        /// </summary>
        const string SqlDesignArchiver = "CREATE TRIGGER `coredesigns_BDEL` BEFORE DELETE ON `CoreDesigns` FOR EACH ROW BEGIN  INSERT INTO coredesigns_archive (DesignID, BundleID, BundleOrder, URN, Added)   VALUES (OLD.DesignID, OLD.BundleID, OLD.BundleOrder, OLD.URN, OLD.Added)   ON DUPLICATE KEY UPDATE Removed = NOW(); END";

        /// <summary>
        /// Both coordinates are nullable DOUBLE columns and start as NULL for existing addresses.
        /// They are placed after ContactPhone, which SqlExpandContactData redefined in
        /// MigrateFrom10.
        /// </summary>
        const string SqlAddPlayerCoordinates = "ALTER TABLE `PlayerAddress` ADD COLUMN `Latitude` DOUBLE NULL DEFAULT NULL AFTER `ContactPhone`, ADD COLUMN `Longitude` DOUBLE NULL DEFAULT NULL AFTER `Latitude`;";

        /// <summary>
        /// Clients already present get Disabled 0. Because it goes AFTER Type, it sits before
        /// Blocked; SqlClientReelAutoconfirmFlag is later placed right after it.
        /// </summary>
        const string SqlAddClientsDisabled = "ALTER TABLE Clients ADD COLUMN Disabled TINYINT(1) NOT NULL DEFAULT 0 AFTER Type";

        /// <summary>
        /// Bundles already present get Public 0. The column is placed after an Archived column that
        /// Bundles must already have.
        /// </summary>
        const string SqlAddBundlePublic = "ALTER TABLE Bundles ADD COLUMN Public TINYINT(1) NOT NULL DEFAULT 0 AFTER Archived";

        /// <summary>
        /// Table of playlist generation tasks, one row per task, indexed on PlayerID and on Time.
        /// Rows cascade away with their player. SqlNoDupTask later makes PlayerID unique, and
        /// SqlErrorGenTask adds an Error flag.
        /// </summary>
        const string SqlAddPlaylistTaskTable = "CREATE TABLE `playlisttask` ( `PlaylistTaskID` CHAR(36) NOT NULL COMMENT 'Unique id to delete record after generation', `PlayerID` CHAR(36) NOT NULL COMMENT 'Player to generate', `Time` DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP COMMENT 'Time of task creation', PRIMARY KEY (`PlaylistTaskID`), INDEX `fk_playlisttaskPlayers_idx` (`PlayerID` ASC), INDEX `playlisttask_time_idx` (`Time` ASC), CONSTRAINT `fk_playlisttaskPlayers` FOREIGN KEY (`PlayerID`) REFERENCES `Players` (`PlayerID`) ON DELETE CASCADE ON UPDATE CASCADE) COMMENT = 'Tasklist for playlist generation' ";

        /// <summary>
        /// IF NOT EXISTS makes the CREATE a no-op when the table is already there. The PlaylistID
        /// foreign key cascades deletes and key changes from Bundles. MigrateFrom42 renames this
        /// table to bundle_settings, and MigrateFrom43 to MigrateFrom45 reshape it.
        /// </summary>
        const string SqlCreatePlaylistSettings = "CREATE TABLE IF NOT EXISTS `playlistsettings` ( `SettingsID` CHAR(36) NOT NULL DEFAULT '00000000-0000-0000-0000-000000000000',`UpdatePeriod` TINYINT(3) UNSIGNED ZEROFILL NOT NULL DEFAULT '000',`Tags` VARCHAR(500) NULL,`UpdatesVolume` SMALLINT(5) UNSIGNED ZEROFILL NOT NULL DEFAULT '00000',`Cover` MEDIUMBLOB NULL,`SimilarArtistTracksStep` SMALLINT(5) UNSIGNED NOT NULL DEFAULT '0',`Notes` VARCHAR(1000) NULL,`PlaylistID` CHAR(36) NOT NULL,PRIMARY KEY (`SettingsID`),INDEX `fk_playlistsettings_bundles_idx` (`PlaylistID`),CONSTRAINT `fk_playlistsettings_bundles` FOREIGN KEY (`PlaylistID`) REFERENCES `Bundles` (`BundleID`) ON UPDATE CASCADE ON DELETE CASCADE) COLLATE='utf8_general_ci' ENGINE=InnoDB";
        /// <summary>
        /// Backfill for bundles whose BasePlaylistID is NULL or the all-zero GUID. Each gets a
        /// fresh UUID() as SettingsID and zeros or NULL elsewhere; bundles with any other
        /// BasePlaylistID get no row. INSERT IGNORE skips rows that would clash with a key.
        /// </summary>
        const string SqlSetDefaultPlaylistSettings = "INSERT IGNORE INTO `playlistsettings` (SettingsID, UpdatePeriod, UpdatesVolume, Cover, SimilarArtistTracksStep, Notes, PlaylistID) SELECT UUID(), 0, 0, NULL, 0, NULL, bundle.BundleID FROM `Bundles` as bundle WHERE (bundle.BasePlaylistID='00000000-0000-0000-0000-000000000000' OR bundle.BasePlaylistID IS NULL)";
        /// <summary>
        /// AFTER INSERT trigger that gives every newly inserted bundle its own settings row in
        /// playlistsettings. MigrateFrom46 drops it after the table has been renamed.
        /// </summary>
        const string SqlAddPlaylistSettingsTrigger = "CREATE TRIGGER `playlistsettingstrigger` AFTER INSERT ON `Bundles` FOR EACH ROW BEGIN   INSERT INTO playlistsettings (SettingsID, UpdatePeriod, UpdatesVolume, Cover, SimilarArtistTracksStep, Notes, PlaylistID)   VALUES (UUID(), 0, 0, NULL, 0, NULL, NEW.BundleID); END";

        /// <summary>
        /// At most one row per player, recording a Time that defaults to the moment of insert; rows
        /// cascade with Players.
        /// </summary>
        const string SqlCreateProgramUpdated = "CREATE TABLE `programupdated` (   `PlayerID` CHAR(36) NOT NULL,   `Time` DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,   PRIMARY KEY (`PlayerID`),   CONSTRAINT `fk_programupdated_playerid`     FOREIGN KEY (`PlayerID`)     REFERENCES `Players` (`PlayerID`)     ON DELETE CASCADE     ON UPDATE CASCADE);";

        /// <summary>
        /// Unique index allowing at most one playlisttask row per player. The ALTER fails if
        /// duplicates already exist when MigrateFrom35 runs, and after it succeeds a second insert
        /// for the same player fails on the key.
        /// </summary>
        const string SqlNoDupTask = "ALTER TABLE `playlisttask` ADD UNIQUE INDEX `PlayerID_UNIQUE` (`PlayerID` ASC);";

        /// <summary>
        /// One row per payment, keyed on PaymentID, indexed by client and by Date, and cascading
        /// with Clients. Amounts are DECIMAL(20,2), so they keep exactly two decimal places.
        /// </summary>
        const string SqlPaymentHistory = "CREATE TABLE `payment_hitory` ( `PaymentID` CHAR(36) NOT NULL, `PaymentSystemID` CHAR(36) NOT NULL, `ClientID` CHAR(36) NOT NULL, `InvoiceNum` VARCHAR(100) NOT NULL COMMENT 'Invoice number in payment system', `Description` VARCHAR(500) NOT NULL COMMENT 'Goods description', `Sum` DECIMAL(20,2) NOT NULL COMMENT 'Sum in Currency', `Currency` CHAR(3) NOT NULL COMMENT 'Currency char code in ISO 4217', `SumRUB` DECIMAL(20,2) NOT NULL COMMENT 'Sum in Russian Rubles', `Date` DATETIME NOT NULL, `Confirmed` TINYINT(1) NOT NULL, PRIMARY KEY (`PaymentID`), INDEX `fk_payment_client_idx` (`ClientID` ASC), INDEX `idx_payment_date` (`Date` ASC), CONSTRAINT `fk_payment_client` FOREIGN KEY (`ClientID`)   REFERENCES `Clients` (`ClientID`)   ON DELETE CASCADE   ON UPDATE CASCADE) COMMENT = 'History of payments'; ";

        /// <summary>
        /// Bundles already present get Updated set to the moment of the ALTER, through the
        /// CURRENT_TIMESTAMP default.
        /// </summary>
        const string SqlBundleUpdateDate = "ALTER TABLE `Bundles` ADD COLUMN `Updated` DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP AFTER `BasePlaylistID`;";

        /// <summary>
        /// Clients already present get ReelAutoconfirm 0. The column is placed after Disabled,
        /// which MigrateFrom30 added.
        /// </summary>
        const string SqlClientReelAutoconfirmFlag = "ALTER TABLE Clients ADD COLUMN ReelAutoconfirm TINYINT(1) NOT NULL DEFAULT 0 COMMENT 'Reels autoconfirmed for this client' AFTER Disabled ";

        /// <summary>
        /// Two statements in one string. The UPDATE joins Clients to the set of names used more
        /// than once and appends '_' plus the ClientID to every row with such a name, the first
        /// occurrence included: two clients named shop both become shop_ followed by their own
        /// ClientID. This clears the duplicates that would stop the unique index on Name from being
        /// built.
        /// </summary>
        const string SqlNoDupLogin = "UPDATE Clients c, (SELECT Name FROM Clients GROUP BY Name HAVING COUNT(Clients.Name) > 1) t SET c.Name=CONCAT(c.Name, '_', c.ClientID) WHERE c.Name = t.Name; ALTER TABLE `Clients` ADD UNIQUE INDEX `Name_UNIQUE` (`Name` ASC);";

        /// <summary>
        /// Tasks already present get Error 0.
        /// </summary>
        const string SqlErrorGenTask = "ALTER TABLE `CMSos`.`playlisttask` ADD COLUMN `Error` TINYINT(1) NOT NULL DEFAULT 0 COMMENT 'Errored task' AFTER `Time`";

        /// <summary>
        /// Drops the foreign key named fk_Bundles_Playlist, so Bundles rows are no longer checked
        /// against the table that key referenced.
        /// </summary>
        const string SqlDeleteFkBundlesPlayers = "ALTER TABLE `Bundles` DROP FOREIGN KEY `fk_Bundles_Playlist`";

        /// <summary>
        /// Renames only the table. The foreign key keeps its fk_playlistsettings_bundles name,
        /// which is why SqlBundleSettingsColumnsTuning1 can drop it by that name.
        /// </summary>
        const string SqlRenameBundleSettings = "ALTER TABLE playlistsettings RENAME TO bundle_settings";
        /// <summary>
        /// The key is dropped before the column rename in SqlBundleSettingsColumnsTuning2 and
        /// recreated on the new BundleID column by SqlBundleSettingsColumnsTuning3, each in a step
        /// of its own.
        /// </summary>
        const string SqlBundleSettingsColumnsTuning1 = "ALTER TABLE bundle_settings DROP FOREIGN KEY `fk_playlistsettings_bundles`";
        /// <summary>
        /// Removes the fixed SettingsID default, so every insert must supply an id. Drops ZEROFILL
        /// from the two counters while keeping default 0, and renames PlaylistID to BundleID.
        /// </summary>
        const string SqlBundleSettingsColumnsTuning2 = "ALTER TABLE bundle_settings CHANGE COLUMN `SettingsID` `SettingsID` CHAR(36) NOT NULL , CHANGE COLUMN `UpdatePeriod` `UpdatePeriod` TINYINT(3) UNSIGNED NOT NULL DEFAULT 0 , CHANGE COLUMN `UpdatesVolume` `UpdatesVolume` SMALLINT(5) UNSIGNED NOT NULL DEFAULT 0 , CHANGE COLUMN `PlaylistID` `BundleID` CHAR(36) NOT NULL ";
        /// <summary>
        /// Recreates the link to Bundles on the renamed BundleID column under a new name, still
        /// cascading deletes and key changes.
        /// </summary>
        const string SqlBundleSettingsColumnsTuning3 = "ALTER TABLE bundle_settings ADD CONSTRAINT `fk_bundle_settings_bundles` FOREIGN KEY (`BundleID`) REFERENCES Bundles (`BundleID`) ON DELETE CASCADE ON UPDATE CASCADE ";

        /// <summary>
        /// IF EXISTS keeps this step from failing when the trigger is already gone.
        /// </summary>
        const string SqlDropPlaylistSettingsTrigger = "DROP TRIGGER IF EXISTS playlistsettingstrigger";
        /// <summary>
        /// AFTER INSERT trigger that writes only SettingsID and BundleID, so the other columns take
        /// their defaults. MigrateFrom47 creates it and MigrateFrom48 drops it again.
        /// </summary>
        const string SqlAddBundleSettingsTrigger = "CREATE TRIGGER `bundles_AFTER_INSERT` AFTER INSERT ON `Bundles` FOR EACH ROW BEGIN   INSERT INTO bundle_settings (SettingsID, BundleID)   VALUES (UUID(), NEW.BundleID); END";
        /// <summary>
        /// Removes the trigger created one step earlier.
        /// SqlDroppingPlaylistSettingsForGeneratedPlaylists runs right after it, in the same step.
        /// </summary>
        const string SqlDroppingPlaylistSettingsTriggerIsFun = "DROP TRIGGER IF EXISTS bundles_AFTER_INSERT";

        /// <summary>
        /// Deletes the settings of every bundle whose BasePlaylistID is not NULL, leaving rows only
        /// for bundles whose BasePlaylistID is NULL.
        /// </summary>
        const string SqlDroppingPlaylistSettingsForGeneratedPlaylists = "DELETE FROM bundle_settings where bundle_settings.BundleID in (select BundleID from Bundles where Bundles.BasePlaylistID is not null)";

        /// <summary>
        /// Pin has a unique index, so no two license keys can share a PIN; the LicenseKey primary
        /// key allows one row per key.
        /// </summary>
        const string SqlCreatePinCode = "CREATE TABLE license_pin (" +
                                                                                                                                                                                                                                  "  LicenseKey CHAR(36) NOT NULL," +
                                                                                                                                                                                                                                  "  Pin INT(8) NOT NULL, " +
                                                                                                                                                                                                                                  "PRIMARY KEY (`LicenseKey`), UNIQUE " +
                                                                                                                                                                                                                                  "INDEX `Pin_UNIQUE` (`Pin` ASC))";

        /// <summary>
        /// Non-unique index on CoreZoneLoops.End, added on its own by MigrateFrom50.
        /// </summary>
        const string SqlIndexLoopEnd = "ALTER TABLE CoreZoneLoops ADD INDEX czl_end (`End` ASC); ";

        const string SqlCreateCopyrightTypes = "CREATE TABLE `copyright_types` (`Id` CHAR(36) NOT NULL, `Type` VARCHAR(100) NOT NULL DEFAULT '0', PRIMARY KEY (`Id`)) COMMENT='Copyright types for players and playlists' COLLATE='utf8_general_ci' ENGINE=InnoDB;";

        const string SqlAddDefaultCopyrightTypes = "INSERT INTO `copyright_types` (Id, Type) VALUES " +
            "('52140BF7-83FD-4C55-80E2-BA9AB9E9CAA1', 'ANY'), " +
            "('79F40A17-D77E-4859-A8CE-0BFE50D9715F', 'РАО и ВОИС'), " +
            "('32DFBE4B-3BE5-41E0-ACA9-B3224078C81F', 'SPARX'), " +
            "('E50E6DF7-150F-4691-B9F3-77D249F915FD', 'AMURCO'), " +
            "('73F4C1F0-325C-4B4A-857A-B3D9C41A50EE', 'LUMEN SOUND');";

        /// <summary>
        /// Every player present gets the default id, which SqlAddDefaultCopyrightTypes inserted one
        /// step earlier. Because that id already exists, SqlAddFkCopyrightTypeToPlayers can be
        /// added later without a dangling value.
        /// </summary>
        const string SqlAddCopyrightTypeToPlayers = "ALTER TABLE `Players` ADD COLUMN `CopyrightType` CHAR(36) NOT NULL DEFAULT '79F40A17-D77E-4859-A8CE-0BFE50D9715F' AFTER `State`;";
        /// <summary>
        /// Same default for bundle_settings. The column is placed after BundleID, the column
        /// renamed in MigrateFrom44.
        /// </summary>
        const string SqlAddCopyrightTypeToBundleSettings = "ALTER TABLE `bundle_settings` ADD COLUMN `CopyrightType` CHAR(36) NOT NULL DEFAULT '79F40A17-D77E-4859-A8CE-0BFE50D9715F' AFTER `BundleID`;";

        const string SqlAddFkCopyrightTypeToPlayers = "ALTER TABLE `Players` ADD CONSTRAINT `FK_Players_CopyrightTypes` FOREIGN KEY (`CopyrightType`) REFERENCES `copyright_types` (`Id`) ON UPDATE CASCADE;";
        const string SqlAddFkCopyrightTypeToBundleSettings = "ALTER TABLE `bundle_settings` ADD CONSTRAINT `FK_bundle_settings_CopyrightTypes` FOREIGN KEY (`CopyrightType`) REFERENCES `copyright_types` (`Id`) ON UPDATE CASCADE;";

        /// <summary>
        /// Points every settings row at the id inserted with Type 'ANY'. The column default does
        /// not change, so rows added later still start with the default id.
        /// </summary>
        const string SqlUpdateCopyrightTypeForExistingBundleSettings = "UPDATE `bundle_settings` SET `CopyrightType` = '52140BF7-83FD-4C55-80E2-BA9AB9E9CAA1'";
        /// <summary>
        /// Same reassignment to the 'ANY' id for every player row.
        /// </summary>
        const string SqlUpdateCopyrightTypeForExistingPlayers = "UPDATE `Players` SET `CopyrightType` = '52140BF7-83FD-4C55-80E2-BA9AB9E9CAA1'";

        /// <summary>
        /// Two non-negative DECIMAL(65,2) sums; 65 is the largest DECIMAL precision MySQL allows.
        /// Both start at 0 for existing players.
        /// </summary>
        const string SqlAddPayoutToPlayers = "ALTER TABLE `Players` " +
            "ADD COLUMN `PayoutRightsSum` DECIMAL(65,2) UNSIGNED NOT NULL DEFAULT '0' AFTER `CopyrightType`, " +
            "ADD COLUMN `PayoutPlayerSum` DECIMAL(65,2) UNSIGNED NOT NULL DEFAULT '0' AFTER `PayoutRightsSum`;";

        const string SqlAddCopyrighTypeGroups = "CREATE TABLE `copyright_type_groups` ( " +
                                                "    `Id` char(36) NOT NULL, " +
                                                "    `Title` varchar(256) NOT NULL, " +
                                                "    PRIMARY KEY(`Id`) " +
                                                ") ENGINE=InnoDB DEFAULT CHARSET=utf8;";

        /// <summary>
        /// Seeds three groups. SqlUpdateCopyrightTypesWithDefaultValues assigns the first of them
        /// to every type one step later, so they must exist first.
        /// </summary>
        const string SqlInsertDefaultCopyrightGroups = "INSERT INTO `cmsos`.`copyright_type_groups` (`Id`, `Title`) " +
            "VALUES ('2921ca22-8e07-4d9b-9e99-00fae0783803', 'Общедоступная музыка'), " +
            "('d4c65bb1-250a-4177-9862-c975beefb9f0', 'Lumen Sound Premium'), " +
            "('fd230c64-965b-4d7e-9d61-5d7edcdac534', 'Lumen Sound Basic');";
        /// <summary>
        /// GroupId is nullable, so existing types start without a group until
        /// SqlUpdateCopyrightTypesWithDefaultValues fills it in.
        /// </summary>
        const string SqlAlterCopyrightTypes = "ALTER TABLE `cmsos`.`copyright_types` ADD COLUMN `GroupId` CHAR(36) CHARACTER SET 'utf8' NULL DEFAULT NULL AFTER `Type`;";
        const string SqlAddCopyrightTypesFk = "ALTER TABLE `cmsos`.`copyright_types` ADD INDEX `FK_copyright_types_copyright_type_groups_idx` (`GroupId` ASC); ALTER TABLE `cmsos`.`copyright_types` ADD CONSTRAINT `FK_copyright_types_copyright_type_groups`  FOREIGN KEY(`GroupId`)    REFERENCES `cmsos`.`copyright_type_groups` (`Id`)    ON DELETE CASCADE    ON UPDATE CASCADE;";
        /// <summary>
        /// Puts every type, the five seeded ones included, into the group that
        /// SqlInsertDefaultCopyrightGroups inserted first.
        /// </summary>
        const string SqlUpdateCopyrightTypesWithDefaultValues = "UPDATE `copyright_types` SET `GroupId` = '2921ca22-8e07-4d9b-9e99-00fae0783803'";

        /// <summary>
        /// Keeps the old play log rows under CorePlayLog_OLD; nothing here copies them into the new
        /// table.
        /// </summary>
        const string SqlRenameOldPlayLog = "RENAME TABLE CorePlayLog TO CorePlayLog_OLD";
        /// <summary>
        /// Same as the play log: old event rows stay in CoreEventLog_OLD and are not copied.
        /// </summary>
        const string SqlRenameOldEventLog = "RENAME TABLE CoreEventLog TO CoreEventLog_OLD";
        /// <summary>
        /// New play log with no partitioning and no foreign keys. Its four-column primary key
        /// allows the same player, bundle, URN and Played value to be logged only once.
        /// </summary>
        const string SqlCreateNewPlayLog = "CREATE TABLE `coreplaylog` (" +
                                                                             "  `PlayerID` char(36) NOT NULL," +
                                                                             "  `BundleID` char(36) NOT NULL," +
                                                                             "  `URN` char(36) NOT NULL," +
                                                                             "  `Played` bigint(20) NOT NULL," +
                                                                             "  PRIMARY KEY(`PlayerID`, `BundleID`, `URN`, `Played`)," +
                                                                             "  KEY `idx_Played` (`Played`)," +
                                                                             "  KEY `fk_CorePlayLog_Players` (`PlayerID`)," +
                                                                             "  KEY `idx_designid` (`BundleID`)" +
                                                                             ") ENGINE = InnoDB DEFAULT CHARSET = utf8";
        /// <summary>
        /// New event log with the (EventID, LoggedUtc) key that SqlEventlogPrepareKeys introduced,
        /// but with no partitioning and no foreign key to CoreEventSource. SourceID and PlayerID
        /// get only plain indexes.
        /// </summary>
        const string SqlCreateNewEventLog = "CREATE TABLE `coreeventlog` (" +
                                                                            "  `EventID` char(36) NOT NULL," +
                                                                            "  `PlayerID` char(36) NOT NULL," +
                                                                            "  `SourceID` char(36) NOT NULL," +
                                                                            "  `Log` int(11) NOT NULL," +
                                                                            "  `Level` int(11) NOT NULL," +
                                                                            "  `Code` int(11) DEFAULT NULL," +
                                                                            "  `Data` varchar(1000) DEFAULT NULL, " +
                                                                            "  `Exception` varchar(1000) DEFAULT NULL," +
                                                                            "  `LoggedUtc` bigint(20) NOT NULL," +
                                                                            "  PRIMARY KEY(`EventID`, `LoggedUtc`)," +
                                                                            "  KEY `SourceID` (`SourceID`)," +
                                                                            "  KEY `PlayerID` (`PlayerID`)" +
                                                                            ") ENGINE=InnoDB DEFAULT CHARSET=utf8";

        /// <summary>
        /// Clients already present get ShowNotice 0. The column is placed after Prefix, which
        /// MigrateFrom10 added.
        /// </summary>
        const string SqlAddShowNoticeToClients = "ALTER TABLE `cmsos`.`clients` ADD COLUMN `ShowNotice` TINYINT(1) NOT NULL DEFAULT 0 AFTER `Prefix`";

        /// <summary>
        /// One row per bundle holding its Added time, deleted along with its bundle through the
        /// cascading key.
        /// </summary>
        const string SqlCreateBundlesArchive = "CREATE TABLE `bundles_archive` (" +
                                                                              "`BundleID` CHAR(36) NOT NULL," +
                                                                              "`Added` DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP, " +
                                                                              "PRIMARY KEY(`BundleID`), " +
                                                                              "CONSTRAINT `FK_bundles_archive_bundles` " +
                                                                              "FOREIGN KEY(`BundleID`) " +
                                                                              "REFERENCES `bundles` (`BundleID`) ON UPDATE CASCADE ON DELETE CASCADE) " +
                                                                              "COLLATE = 'utf8_general_ci' ENGINE = InnoDB";

        /// <summary>
        /// AFTER INSERT trigger that records each new bundle in bundles_archive, letting Added take
        /// the current time. It is created with the DEFINER account named in the statement, so that
        /// account must exist for the trigger to run.
        /// </summary>
        const string SqlCreateBundlesInsertTrigger = "CREATE DEFINER=`cmsserver`@`%` " +
    "TRIGGER `bundles_INS` AFTER INSERT ON `bundles` " +
    "FOR EACH ROW " +
    "BEGIN " +
    "INSERT INTO bundles_archive(BundleID) " +
     " VALUES(NEW.BundleID); " +
      "END";

        /// <summary>
        /// Backfills one row per existing bundle. Their Added value is the moment this runs, not
        /// the moment the bundle was made.
        /// </summary>
        const string SqlSetDefaultBundlesArchiveValueForExistingBundles = "INSERT INTO bundles_archive (BundleID) SELECT bundles.BundleID FROM bundles";

        /// <summary>
        /// Both new playerdata columns are nullable and start as NULL. SqlAddPlayerDefaultDuration
        /// later places DefaultDurationS after UtcOffsetMinutes.
        /// </summary>
        const string SqlAddPlayerDataLocalTimeAndOffset = "ALTER TABLE `playerdata` ADD COLUMN `LocalDateTime` DATETIME NULL DEFAULT NULL AFTER `Notes`, ADD COLUMN `UtcOffsetMinutes` INT NULL DEFAULT NULL AFTER `LocalDateTime`";

        /// <summary>
        /// Drops the TimeShift column that MigrateFrom7 added to players.
        /// </summary>
        const string SqlDropPlayersTimeShiftField = "ALTER TABLE `players` DROP COLUMN `TimeShift`";

        /// <summary>
        /// One status row per player with three download counters defaulting to 0; the row is
        /// deleted with its player.
        /// </summary>
        const string SqlCreatePlayerStatusTable = "CREATE TABLE `playerstatus` (`PlayerID` CHAR(36) NOT NULL, `DownloadStatus` INT(11) NULL DEFAULT '0', `DownloadProcessed` INT(11) NULL DEFAULT '0', `DownloadTotal` INT(11) NULL DEFAULT '0', PRIMARY KEY(`PlayerID`), CONSTRAINT `FK__players` FOREIGN KEY(`PlayerID`) REFERENCES `players` (`PlayerID`) ON UPDATE CASCADE ON DELETE CASCADE) COLLATE='utf8_general_ci' ENGINE=InnoDB;";

        /// <summary>
        /// playerdata rows already present get 10. SqlFillCoreZoneLayout copies this value into
        /// CoreZoneLayout, and SqlDropOldVolume drops the column afterwards.
        /// </summary>
        const string SqlAddPlayerDefaultDuration = "ALTER TABLE `cmsos`.`playerdata` ADD COLUMN `DefaultDurationS` INT(11) NOT NULL DEFAULT 10 COMMENT '' AFTER `UtcOffsetMinutes`";

        /// <summary>
        /// Runs first in MigrateFrom71. CoreZoneLayout keys on ZoneID alone, so players sharing one
        /// ZoneID value would make SqlFillCoreZoneLayout fail; rows holding this ZoneID are removed
        /// before the copy.
        /// </summary>
        const string SqlNormBadPlayers = "DELETE FROM Players WHERE ZoneID='00000000-0000-0000-0000-000000000000'";
        /// <summary>
        /// Gives a default playerfade row to every player that has none. FadeIn is NOT NULL in
        /// playerfade, so a NULL after the LEFT JOIN can only mean no row matched. The zone layout
        /// copy later reads the fade columns from this table.
        /// </summary>
        const string SqlNormNoFadeSet = "INSERT INTO playerfade(PlayerID) SELECT Players.PlayerID FROM Players LEFT JOIN playerfade ON playerfade.PlayerID = Players.PlayerID WHERE FadeIn IS NULL";
        /// <summary>
        /// Same update as SqlPlayersUpdateZoneVideoId, run again because players inserted after
        /// MigrateFrom19 without their own ZoneVideoID still carry the column default. Each player
        /// needs a distinct value before ZoneVideoID becomes a CoreZoneLayout key.
        /// </summary>
        const string SqlNormVideoID = "UPDATE `CMSos`.`Players` SET ZoneVideoID = UUID() WHERE ZoneVideoID = '67c21b30-65f3-11e4-9803-0800200c9a66'";

        /// <summary>
        /// One row per zone, keyed on ZoneID alone, linked to its player by a cascading foreign key
        /// and indexed on Z. The four fill statements below copy size, volume, fade and duration
        /// values into it from Players, playerfade and playerdata.
        /// </summary>
        const string SqlAddCoreZoneLayout = "CREATE TABLE CoreZoneLayout ( " +
                                                                      "    PlayerID  CHAR(36) NOT NULL, " +
                                                                      "    ZoneID    CHAR(36) NOT NULL, " +
                                                                      "    Height    INT(11) NOT NULL DEFAULT 0, " +
                                                                      "   Width     INT(11) NOT NULL DEFAULT 0, " +
                                                                      "   X         INT(11) NOT NULL DEFAULT 0, " +
                                                                      "   Y         INT(11) NOT NULL DEFAULT 0, " +
                                                                      "    Z         INT(11) NOT NULL DEFAULT 0, " +
                                                                      "    Volume    INT(11) NOT NULL DEFAULT 100, " +
                                                                      "    FadeIn    INT(11) NOT NULL DEFAULT 0 COMMENT 'Fade in duration in seconds', " +
                                                                      "    FadeOut   INT(11) NOT NULL DEFAULT 0 COMMENT 'Fade out duration in seconds', " +
                                                                      "    FadeCross INT(11) NOT NULL DEFAULT 0 COMMENT 'Intersection duration in seconds', " +
                                                                      "    BgFadeIn  INT(11) NOT NULL DEFAULT 5 COMMENT 'Fade in while reel stops duration in seconds', " +
                                                                      "    BgFadeOut INT(11) NOT NULL DEFAULT 5 COMMENT 'Fade out while reel starts duration in seconds', " +
                                                                      "    DefaultDurationS INT(11) NOT NULL DEFAULT 10 COMMENT 'Default duration while no program set', " +
                                                                      "    PRIMARY KEY ( ZoneID ), " +
                                                                      "    KEY idx_ZonesZ (Z), " +
                                                                      "    CONSTRAINT `FK_ZonesPlayers` FOREIGN KEY(`PlayerID`) REFERENCES `Players` (`PlayerID`) ON UPDATE CASCADE ON DELETE CASCADE) COMMENT='Layout and volumes for zones' COLLATE='utf8_general_ci' ENGINE=InnoDB";

        /// <summary>
        /// Main zone for each player: its ZoneID, FaceHeight and FaceWidth, position 0,0, Z 0,
        /// ZoneVolume, and its fade and duration values. The LEFT JOINs keep players that lack a
        /// playerfade or playerdata row; MigrateFrom71 and MigrateFrom17 filled those rows for the
        /// players present when they ran.
        /// </summary>
        const string SqlFillCoreZoneLayout = "INSERT INTO CoreZoneLayout (PlayerID, ZoneID, Height, Width, X, Y, Z, Volume, FadeIn, FadeOut, FadeCross, BgFadeIn, BgFadeOut, DefaultDurationS) "
                                                                   + "SELECT Players.PlayerID, ZoneID, FaceHeight, FaceWidth, 0, 0, 0, ZoneVolume, FadeIn, FadeOut, FadeCross, BgFadeIn, BgFadeOut, DefaultDurationS FROM Players "
                                                                   + "LEFT JOIN playerfade ON playerfade.PlayerID = Players.PlayerID "
                                                                   + "LEFT JOIN playerdata ON playerdata.PlayerID = Players.PlayerID ";

        /// <summary>
        /// Video zone for each player: ZoneVideoID at Z 1, with ZoneVideoVolume and the same fade
        /// values as the main zone.
        /// </summary>
        const string SqlFillCoreZoneLayoutVideo = "INSERT INTO CoreZoneLayout (PlayerID, ZoneID, Height, Width, X, Y, Z, Volume, FadeIn, FadeOut, FadeCross, BgFadeIn, BgFadeOut, DefaultDurationS) "
                                                                        + "SELECT Players.PlayerID, ZoneVideoID, FaceHeight, FaceWidth, 0, 0, 1, ZoneVideoVolume, FadeIn, FadeOut, FadeCross, BgFadeIn, BgFadeOut, DefaultDurationS FROM Players "
                                                                        + "LEFT JOIN playerfade ON playerfade.PlayerID = Players.PlayerID "
                                                                        + "LEFT JOIN playerdata ON playerdata.PlayerID = Players.PlayerID ";

        /// <summary>
        /// Reel zone for each player: ZoneReelID at Z 100, with ZoneReelVolume and all five fade
        /// values set to 0 instead of copied.
        /// </summary>
        const string SqlFillCoreZoneLayoutReel = "INSERT INTO CoreZoneLayout (PlayerID, ZoneID, Height, Width, X, Y, Z, Volume, FadeIn, FadeOut, FadeCross, BgFadeIn, BgFadeOut, DefaultDurationS) "
                                                                       + "SELECT Players.PlayerID, ZoneReelID, FaceHeight, FaceWidth, 0, 0, 100, ZoneReelVolume, 0, 0, 0, 0, 0, DefaultDurationS FROM Players "
                                                                       + "LEFT JOIN playerfade ON playerfade.PlayerID = Players.PlayerID "
                                                                       + "LEFT JOIN playerdata ON playerdata.PlayerID = Players.PlayerID ";

        /// <summary>
        /// A fourth zone for each player, with a fresh UUID() as its ZoneID, at Z 101, also using
        /// ZoneReelVolume and zero fades. Together the four inserts give each selected player rows
        /// at Z 0, 1, 100 and 101.
        /// </summary>
        const string SqlFillCoreZoneLayoutVideoReel = "INSERT INTO CoreZoneLayout (PlayerID, ZoneID, Height, Width, X, Y, Z, Volume, FadeIn, FadeOut, FadeCross, BgFadeIn, BgFadeOut, DefaultDurationS) "
                                                                            + "SELECT Players.PlayerID, UUID(), FaceHeight, FaceWidth, 0, 0, 101, ZoneReelVolume, 0, 0, 0, 0, 0, DefaultDurationS FROM Players "
                                                                            + "LEFT JOIN playerfade ON playerfade.PlayerID = Players.PlayerID "
                                                                            + "LEFT JOIN playerdata ON playerdata.PlayerID = Players.PlayerID ";

        /// <summary>
        /// Drops playerfade. Its values must already be in CoreZoneLayout, which is why this runs
        /// after MigrateFrom73.
        /// </summary>
        const string SqlDropTablePlayerFade = "DROP TABLE playerfade";
        /// <summary>
        /// Removes the playerdata columns whose values the fill statements copied into
        /// CoreZoneLayout.
        /// </summary>
        const string SqlDropOldVolume = "ALTER TABLE playerdata DROP COLUMN `DefaultDurationS`, DROP COLUMN `ZoneVideoVolume`, DROP COLUMN `ZoneReelVolume`, DROP COLUMN `ZoneVolume`";
        /// <summary>
        /// Removes the three zone id columns from Players, together with the named indexes; zone
        /// ids are then kept only in CoreZoneLayout.
        /// </summary>
        const string SqlDropPlayerZones = "ALTER TABLE Players DROP COLUMN `ZoneReelID`, DROP COLUMN `ZoneVideoID`, DROP COLUMN `ZoneID`, DROP INDEX `idx_zvid`, DROP INDEX `idx_zrid`, DROP INDEX `idx_zid`";

        /// <summary>
        /// Ordered step list: the entry at index N moves the schema from version N to N + 1, so
        /// Migrate can index it with the stored version. A new step must be appended at the end and
        /// must set Version to its index + 1. Inserting in the middle would shift every later step.
        /// </summary>
        private readonly List<Action> _migrators;

        /// <summary>
        /// This constructor only builds the step list; the schema is read and changed in Migrate.
        /// </summary>
        public DbMigration(IDatabase db) : base(db) {
            // The list holds 78 delegates, MigrateFrom0 through MigrateFrom77, so _migrators.Count
            // is 78 and a fully migrated database stores version 78.
            _migrators = new List<Action>
            {
                MigrateFrom0,
                MigrateFrom1,
                MigrateFrom2,
                MigrateFrom3,
                MigrateFrom4,
                MigrateFrom5,
                MigrateFrom6,
                MigrateFrom7,
                MigrateFrom8,
                MigrateFrom9,
                MigrateFrom10,
                MigrateFrom11,
                MigrateFrom12,
                MigrateFrom13,
                MigrateFrom14,
                MigrateFrom15,
                MigrateFrom16,
                MigrateFrom17,
                MigrateFrom18,
                MigrateFrom19,
                MigrateFrom20,
                MigrateFrom21,
                MigrateFrom22,
                MigrateFrom23,
                MigrateFrom24,
                MigrateFrom25,
                MigrateFrom26,
                MigrateFrom27,
                MigrateFrom28,
                MigrateFrom29,
                MigrateFrom30,
                MigrateFrom31,
                MigrateFrom32,
                MigrateFrom33,
                MigrateFrom34,
                MigrateFrom35,
                MigrateFrom36,
                MigrateFrom37,
                MigrateFrom38,
                MigrateFrom39,
                MigrateFrom40,
                MigrateFrom41,
                MigrateFrom42,
                MigrateFrom43,
                MigrateFrom44,
                MigrateFrom45,
                MigrateFrom46,
                MigrateFrom47,
                MigrateFrom48,
                MigrateFrom49,
                MigrateFrom50,
                MigrateFrom51,
                MigrateFrom52,
                MigrateFrom53,
                MigrateFrom54,
                MigrateFrom55,
                MigrateFrom56,
                MigrateFrom57,
                MigrateFrom58,
                MigrateFrom59,
                MigrateFrom60,
                MigrateFrom61,
                MigrateFrom62,
                MigrateFrom63,
                MigrateFrom64,
                MigrateFrom65,
                MigrateFrom66,
                MigrateFrom67,
                MigrateFrom68,
                MigrateFrom69,
                MigrateFrom70,
                MigrateFrom71,
                MigrateFrom72,
                MigrateFrom73,
                MigrateFrom74,
                MigrateFrom75,
                MigrateFrom76,
                MigrateFrom77
            };
        }

        /// <summary>
        /// Not cached: each read queries the metadata table through GetVersion, and each write
        /// upserts it through UpdateVersion.
        /// </summary>
        int Version
		{
			get { return GetVersion(); }
			set { UpdateVersion(value); }
		}

        /// <summary>
        /// Returns the stored schema version, or 0 for a database that has none yet. It holds
        /// db.lockdb for the whole read, the fallback included.
        /// </summary>
        private int GetVersion()
        {
            lock (db.lockdb)
            {
                // Any exception from the read, a missing metadata table included, sends control to
                // the catch block.
                try
                {
                    using (IDbCommand r = dbconn.CreateCommand())
                    {
                        r.CommandText = SqlGetVersion;
                        var x = TryExecuteScalar(r);
                        // A NULL in the value column comes back as DBNull and counts as version 0.
                        if (x is DBNull)
                            return 0;
                        // The value column is varchar, so the scalar is cast to string and parsed.
                        // A stored '61' gives 61, and Migrate then starts at MigrateFrom61.
                        return Int32.Parse((string)x);
                    }
                }
                catch (Exception)
                {
                    // Creates the metadata table first, then the base schema. The version row
                    // itself is written only when MigrateFrom0 completes and sets Version = 1.
                    ProcessNonQuery(SqlCreateMigrationTable);
                    // Version 0 starts from the base tables, which an empty database lacks.
                    ProcessNonQuery(Resources.base_schema);
                    // Returning 0 makes Migrate run every step, starting from MigrateFrom0.
                    return 0;
                }
            }
        }

        /// <summary>
        /// Writes the version under the same lock as GetVersion, so these two never overlap on the
        /// shared connection.
        /// </summary>
        private void UpdateVersion(int version)
        {
            lock (db.lockdb)
            {
                using (IDbCommand r = dbconn.CreateCommand())
                {
                    r.CommandText = SqlUpdateVersion;
                    // Converted with ToString because the value column is varchar; GetVersion
                    // parses it back.
                    Database.AddParam(r, "@version", version.ToString());
                    TryExecuteNonQuery(r);
                }
            }
        }

        /// <summary>
        /// Runs every step from the stored version to the end of the list. A stored version of 75
        /// runs MigrateFrom75, MigrateFrom76 and MigrateFrom77 and leaves 78; a stored version of
        /// 78 or more runs nothing. An exception from a step ends the loop, and if the step threw
        /// before setting Version, the stored number still names that step.
        /// </summary>
        public void Migrate()
        {
            // Read once; the loop does not re-read the version and relies on each step to advance
            // it by exactly one.
            var o = Version;
            for (int i = o; i < _migrators.Count; i++)
            {
                Logger.InfoFormat("Migrating database from version {0} to {1}", i, i + 1);
                _migrators[i]();
            }
        }

        /// <summary>
        /// Explicit transaction on dbconn. Both tables and the version bump are committed together,
        /// or the transaction is rolled back and the exception rethrown. MigrateFrom1 to
        /// MigrateFrom8 repeat this pattern with their own statements.
        /// </summary>
        void MigrateFrom0()
        {
            IDbTransaction transaction = dbconn.BeginTransaction();
            try
            {
                ProcessNonQuery(SqlCreateEventSource);
                ProcessNonQuery(SqlCreateEventLog);
                // Set before Commit, so the new version is part of the same transaction as the
                // schema change.
                Version = 1;
                transaction.Commit();
            }
            catch (Exception)
            {
                // Rethrowing after the rollback stops Migrate before it reaches MigrateFrom1.
                transaction.Rollback();
                throw;
            }
        }

        void MigrateFrom1()
        {
            IDbTransaction transaction = dbconn.BeginTransaction();
            try
            {
                ProcessNonQuery(SqlRequestEdit);
                Version = 2;
                transaction.Commit();
            }
            catch (Exception)
            {
                transaction.Rollback();
                throw;
            }
        }

        void MigrateFrom2()
        {
            IDbTransaction transaction = dbconn.BeginTransaction();
            try
            {
                ProcessNonQuery(SqlPlayersReported);
                ProcessNonQuery(SqlClientEmail);
                Version = 3;
                transaction.Commit();
            }
            catch (Exception)
            {
                transaction.Rollback();
                throw;
            }
        }

        void MigrateFrom3()
        {
            IDbTransaction transaction = dbconn.BeginTransaction();
            try
            {
                ProcessNonQuery(SqlClientInvalidLogin);
                Version = 4;
                transaction.Commit();
            }
            catch (Exception)
            {
                transaction.Rollback();
                throw;
            }
        }

        void MigrateFrom4()
        {
            IDbTransaction transaction = dbconn.BeginTransaction();
            try
            {
                ProcessNonQuery(SqlBundleUpdateTrigger);
                Version = 5;
                transaction.Commit();
            }
            catch (Exception)
            {
                transaction.Rollback();
                throw;
            }
        }

        void MigrateFrom5()
        {
            IDbTransaction transaction = dbconn.BeginTransaction();
            try
            {
                // Un-partitioning comes first, then the range partitioning, inside one
                // transaction.
                ProcessNonQuery(SqlDisablePartitioning);
                ProcessNonQuery(SqlPlaylogPartitionByRange);
                Version = 6;
                transaction.Commit();
            }
            catch (Exception)
            {
                transaction.Rollback();
                throw;
            }
        }

        void MigrateFrom6()
        {
            IDbTransaction transaction = dbconn.BeginTransaction();
            try
            {
                // The key change must run first, or MySQL rejects the partition step that follows.
                ProcessNonQuery(SqlEventlogPrepareKeys);
                ProcessNonQuery(SqlEventlogPartitionByRange);
                Version = 7;
                transaction.Commit();
            }
            catch (Exception)
            {
                transaction.Rollback();
                throw;
            }
        }
        void MigrateFrom7()
        {
            IDbTransaction transaction = dbconn.BeginTransaction();
            try
            {
                ProcessNonQuery(SqlAddPlayerTimestamp);
                Version = 8;
                transaction.Commit();
            }
            catch (Exception)
            {
                transaction.Rollback();
                throw;
            }
        }
        void MigrateFrom8()
        {
            IDbTransaction transaction = dbconn.BeginTransaction();
            try
            {
                ProcessNonQuery(SqlAddLicenseState);
                Version = 9;
                transaction.Commit();
            }
            catch (Exception)
            {
                transaction.Rollback();
                throw;
            }
        }

        void MigrateFrom9()
        {
            // From this step on, each migration passes its statements and the version bump to
            // db.Transaction as one delegate, together with a label describing the step.
            db.Transaction("CREATE TABLE PlayerLimits", () => {
                ProcessNonQuery(SqlAddPlayerLimits);
                Version = 10;
            });
        }

        void MigrateFrom10()
        {
            db.Transaction("AddClientPrefix, ExpandContactData", () =>
            {
                ProcessNonQuery(SqlAddClientPrefix);
                ProcessNonQuery(SqlExpandContactData);
                Version = 11;
            });
        }

        void MigrateFrom11()
        {
            db.Transaction("RequestsForeignKeys", () =>
            {
                // Resources.update12 is a script held in the project resources and run as a single
                // non-query. Later steps run update16, update25, update26 and update75 the same
                // way.
                ProcessNonQuery(Resources.update12);
                Version = 12;
            });
        }

        void MigrateFrom12()
        {
            db.Transaction("EventsIndexPlayers", () =>
            {
                ProcessNonQuery(SqlEventLogIndexPlayers);
                Version = 13;
            });
        }

        void MigrateFrom13()
        {
            db.Transaction("Weekdays for playlistext", () =>
            {
                ProcessNonQuery(SqlWeekPlaylistExt);
                Version = 14;
            });
        }

        void MigrateFrom14()
        {
            db.Transaction("Brand for requests", () =>
            {
                ProcessNonQuery(SqlRequestsAddBrand);
                Version = 15;
            });
        }

        void MigrateFrom15()
        {
            db.Transaction("Triggers for designs", () =>
            {
                ProcessNonQuery(Resources.update16);
                Version = 16;
            });
        }

        void MigrateFrom16()
        {
            db.Transaction("Add state to players", () =>
            {
                ProcessNonQuery(SqlPlayersAddPlayerState);
                ProcessNonQuery(SqlPlayersAddIndexState);
                Version = 17;
            });
        }

        void MigrateFrom17()
        {
            db.Transaction("Apply default volumes to players", () =>
            {
                ProcessNonQuery(SqlPlayerDataApplyDefaultVolumes);
                Version = 18;
            });
        }

        void MigrateFrom18()
        {
            db.Transaction("Ban tracks", () =>
            {
                ProcessNonQuery(SqlCreateDesignsBanned);
                ProcessNonQuery(SqlCreateDesignsBannedCommon);
                Version = 19;
            });
        }

        void MigrateFrom19()
        {
            db.Transaction("Support for video playlists", () =>
            {
                ProcessNonQuery(SqlBundlesAddVideo);
                ProcessNonQuery(SqlPlayersAddVideo);
                // Order matters here: the column with its shared default must exist before the
                // UPDATE can give each player its own id.
                ProcessNonQuery(SqlPlayersUpdateZoneVideoId);
                Version = 20;
            });
        }

        void MigrateFrom20() {
            db.Transaction("Playlists percent", () =>
            {
                ProcessNonQuery(SqlPlaylistExtPercent);
                Version = 21;
            });
        }

        void MigrateFrom21()
        {
            db.Transaction("Fade parameters for players", () =>
            {
                ProcessNonQuery(SqlFadeData);
                Version = 22;
            });
        }

        void MigrateFrom22()
        {
            db.Transaction("Fade data for all players", () =>
            {
                // Runs one step after the table is created and gives existing players their fade
                // row.
                ProcessNonQuery(SqlFillFadeData);
                Version = 23;
            });
        }

        void MigrateFrom23()
        {
            db.Transaction("Background fade parameters for players", () =>
            {
                ProcessNonQuery(SqlFadePlayersBackground);
                Version = 24;
            });
        }

        void MigrateFrom24()
        {
            db.Transaction("Trigger for program update on fade paramaeters change", () =>
            {
                ProcessNonQuery(Resources.update25);
                Version = 25;
            });
        }

        void MigrateFrom25()
        {
            db.Transaction("Trigger for license key protection", () =>
            {
                ProcessNonQuery(Resources.update26);
                Version = 26;
            });
        }

        void MigrateFrom26()
        {
            db.Transaction("Designs adding time", () => {
                ProcessNonQuery(SqlDesignAdddedTime);
                Version = 27;
            });
        }

        void MigrateFrom27()
        {
            db.Transaction("Designs history table", () => {
                ProcessNonQuery(SqlDesignHistory);
                Version = 28;
            });
        }

        void MigrateFrom28()
        {
            db.Transaction("Trigger for designs archive", () => {
                ProcessNonQuery(SqlDesignArchiver);
                Version = 29;
            });
        }

        void MigrateFrom29()
        {
            db.Transaction("Player coordinates", () => {
                ProcessNonQuery(SqlAddPlayerCoordinates);
                Version = 30;
            });
        }

        void MigrateFrom30()
        {
            db.Transaction("Client can be disabled", () => {
                ProcessNonQuery(SqlAddClientsDisabled);
                Version = 31;
            });
        }

        void MigrateFrom31()
        {
            db.Transaction("Playlist can be public", () => {
                ProcessNonQuery(SqlAddBundlePublic);
                Version = 32;
            });
        }

        void MigrateFrom32()
        {
            db.Transaction("Playlist creation tasklist", () =>
            {
                ProcessNonQuery(SqlAddPlaylistTaskTable);
                Version = 33;
            });
        }

        void MigrateFrom33()
        {
            db.Transaction("Adding PlaylistSettings, default PlaylistSettings row for each real Bundle, PlaylistSettings trigger", () =>
            {
                ProcessNonQuery(SqlCreatePlaylistSettings);
                // The backfill runs before the trigger is created, so bundles present now are
                // filled by the SELECT and bundles inserted afterwards by the trigger.
                ProcessNonQuery(SqlSetDefaultPlaylistSettings);
                ProcessNonQuery(SqlAddPlaylistSettingsTrigger);
                Version = 34;
            });
        }

        void MigrateFrom34()
        {
            db.Transaction("Player program last update", () =>
            {
                ProcessNonQuery(SqlCreateProgramUpdated);
                Version = 35;
            });
        }

        void MigrateFrom35()
        {
            db.Transaction("No dup task", () =>
            {
                ProcessNonQuery(SqlNoDupTask);
                Version = 36;
            });
        }

        void MigrateFrom36()
        {
            db.Transaction("Add Payment History", () =>
            {
                ProcessNonQuery(SqlPaymentHistory);
                Version = 37;
            });
        }

        void MigrateFrom37()
        {
            db.Transaction("Bundle update date", () =>
            {
                ProcessNonQuery(SqlBundleUpdateDate);
                Version = 38;
            });
        }

        void MigrateFrom38()
        {
            db.Transaction("Client autopost reels flgs", () =>
            {
                ProcessNonQuery(SqlClientReelAutoconfirmFlag);
                Version = 39;
            });
        }

        void MigrateFrom39()
        {
            db.Transaction("No dup client login", () =>
            {
                // Renaming and index creation share one statement string, so the unique index is
                // attempted only after the duplicates are renamed.
                ProcessNonQuery(SqlNoDupLogin);
                Version = 40;
            });
        }

        void MigrateFrom40()
        {
            db.Transaction("Mark tasks as errored", () =>
            {
                ProcessNonQuery(SqlErrorGenTask);
                Version = 41;
            });
        }

        void MigrateFrom41()
        {
            db.Transaction("Remove PlaylistExt foreign key from Bundles", () =>
            {
                ProcessNonQuery(SqlDeleteFkBundlesPlayers);
                Version = 42;
            });
        }

        void MigrateFrom42()
        {
            db.Transaction("Rename playlistsettings to bundle_settings", () =>
            {
                ProcessNonQuery(SqlRenameBundleSettings);
                Version = 43;
            });
        }

        void MigrateFrom43()
        {
            db.Transaction("Tune columns for bundle_settings 1/3", () =>
            {
                ProcessNonQuery(SqlBundleSettingsColumnsTuning1);
                Version = 44;
            });
        }

        void MigrateFrom44()
        {
            db.Transaction("Tune columns for bundle_settings 2/3", () =>
            {
                ProcessNonQuery(SqlBundleSettingsColumnsTuning2);
                Version = 45;
            });
        }

        void MigrateFrom45()
        {
            db.Transaction("Tune columns for bundle_settings 3/3", () =>
            {
                ProcessNonQuery(SqlBundleSettingsColumnsTuning3);
                Version = 46;
            });
        }

        void MigrateFrom46()
        {
            db.Transaction("Drop trigger for playlistsettings", () =>
            {
                ProcessNonQuery(SqlDropPlaylistSettingsTrigger);
                Version = 47;
            });
        }

        void MigrateFrom47()
        {
            db.Transaction("Add trigger for bundle_settings", () =>
            {
                ProcessNonQuery(SqlAddBundleSettingsTrigger);
                Version = 48;
            });
        }

        void MigrateFrom48()
        {
            db.Transaction("Drop trigger for playlistsettings, clear settings for generated playlists", () =>
            {
                ProcessNonQuery(SqlDroppingPlaylistSettingsTriggerIsFun);
                ProcessNonQuery(SqlDroppingPlaylistSettingsForGeneratedPlaylists);
                Version = 49;
            });
        }

        void MigrateFrom49()
        {
            db.Transaction("Create table for pin codes", () =>
            {
                ProcessNonQuery(SqlCreatePinCode);
                Version = 50;
            });
        }

        void MigrateFrom50()
        {
            db.Transaction("Playlist transfer optimization", () =>
            {
                ProcessNonQuery(SqlIndexLoopEnd);
                Version = 51;
            });
        }

        void MigrateFrom51()
        {
            // The CREATE TABLE runs before and outside the db.Transaction call, which wraps only
            // the version update. If it throws, the version stays at 51 and Migrate stops.
            // MigrateFrom53 to MigrateFrom56 follow the same shape.
            ProcessNonQuery(SqlCreateCopyrightTypes);
            db.Transaction("Creating copyright_types table", () =>
            {
                Version = 52;
            });
        }

        void MigrateFrom52()
        {
            db.Transaction("Adding default copyright types", () =>
            {
                ProcessNonQuery(SqlAddDefaultCopyrightTypes);
                Version = 53;
            });
        }

        void MigrateFrom53()
        {
            ProcessNonQuery(SqlAddCopyrightTypeToPlayers);
            db.Transaction("Appending copyright type field to Players table", () =>
            {
                Version = 54;
            });
        }

        void MigrateFrom54()
        {
            ProcessNonQuery(SqlAddCopyrightTypeToBundleSettings);
            db.Transaction("Appending copyright type field to bundle_settings table", () =>
            {
                Version = 55;
            });
        }

        void MigrateFrom55()
        {
            ProcessNonQuery(SqlAddFkCopyrightTypeToPlayers);
            db.Transaction("Referencing сopyright_types table in Players's field CopyrightType", () =>
            {
                Version = 56;
            });
        }

        void MigrateFrom56()
        {
            ProcessNonQuery(SqlAddFkCopyrightTypeToBundleSettings);
            db.Transaction("Referencing copyright_types table in bundle_settings's field CopyrightType", () =>
            {
                Version = 57;
            });
        }

        void MigrateFrom57()
        {
            db.Transaction("Setup the field CopyrigthType=ANY for existing players and playlists", () =>
            {
                // The foreign keys from MigrateFrom55 and MigrateFrom56 are already in place, so
                // these UPDATEs succeed only because SqlAddDefaultCopyrightTypes inserted the
                // 'ANY' id.
                ProcessNonQuery(SqlUpdateCopyrightTypeForExistingBundleSettings);
                ProcessNonQuery(SqlUpdateCopyrightTypeForExistingPlayers);
                Version = 58;
            });
        }

        void MigrateFrom58()
        {
            db.Transaction("Appending Players table with Payout columns", () =>
            {
                ProcessNonQuery(SqlAddPayoutToPlayers);
                Version = 59;
            });
        }

        void MigrateFrom59()
        {
            db.Transaction("Adding copyright_types_groups table and setting default values", () => {
                ProcessNonQuery(SqlAddCopyrighTypeGroups);
                ProcessNonQuery(SqlInsertDefaultCopyrightGroups);
                Version = 60;
            });
        }

        void MigrateFrom60()
        {
            db.Transaction("Adding copyright_types_groups foreign key to copyright_types table", () => {
                ProcessNonQuery(SqlAlterCopyrightTypes);
                ProcessNonQuery(SqlAddCopyrightTypesFk);
                ProcessNonQuery(SqlUpdateCopyrightTypesWithDefaultValues);
                Version = 61;
            });
        }

        void MigrateFrom61()
        {
            db.Transaction("Creating new playlogs", () => {
                // The rename comes first, so the new table can be created under the old name.
                ProcessNonQuery(SqlRenameOldPlayLog);
                ProcessNonQuery(SqlCreateNewPlayLog);
                Version = 62;
            });
        }

        void MigrateFrom62()
        {
            db.Transaction("Cleaning eventlogs", () => {
                ProcessNonQuery(SqlRenameOldEventLog);
                ProcessNonQuery(SqlCreateNewEventLog);
                Version = 63;
            });
        }

        void MigrateFrom63()
        {
            db.Transaction("Appending ShowNotice field to clients", () => {
                ProcessNonQuery(SqlAddShowNoticeToClients);
                Version = 64;
            });
        }

        void MigrateFrom64()
        {
            db.Transaction("Creating bundles_archive table", () => {
                ProcessNonQuery(SqlCreateBundlesArchive);
                Version = 65;
            });
        }

        void MigrateFrom65()
        {
            db.Transaction("Creating bundles insert trigger", () => {
                ProcessNonQuery(SqlCreateBundlesInsertTrigger);
                Version = 66;
            });
        }

        void MigrateFrom66()
        {
            db.Transaction("Setting default date of bundle creation for existing bundles", () => {
                // Runs after the insert trigger created by MigrateFrom65, so both new and existing
                // bundles end up with an archive row.
                ProcessNonQuery(SqlSetDefaultBundlesArchiveValueForExistingBundles);
                Version = 67;
            });
        }

        void MigrateFrom67()
        {
            db.Transaction("Appending playerdata with LocalTime and UtcOffset fields", () =>
            {
                ProcessNonQuery(SqlAddPlayerDataLocalTimeAndOffset);
                Version = 68;
            });
        }

        void MigrateFrom68()
        {
            db.Transaction("Dropping timeshift field from playerdata table", () =>
            {
                ProcessNonQuery(SqlDropPlayersTimeShiftField);
                Version = 69;
            });
        }

        void MigrateFrom69()
        {
            db.Transaction("Creating playerstatus table", () =>
            {
                ProcessNonQuery(SqlCreatePlayerStatusTable);
                Version = 70;
            });
        }

        void MigrateFrom70()
        {
            db.Transaction("Adding default design duration while no program", () =>
            {
                ProcessNonQuery(SqlAddPlayerDefaultDuration);
                Version = 71;
            });
        }

        void MigrateFrom71()
        {
            db.Transaction("Add universal zone support", () =>
            {
                // Three data fixes that prepare Players and playerfade for the zone layout copy
                // two steps later.
                ProcessNonQuery(SqlNormBadPlayers);
                ProcessNonQuery(SqlNormNoFadeSet);
                ProcessNonQuery(SqlNormVideoID);
                Version = 72;
            });
        }

        void MigrateFrom72()
        {
            db.Transaction("Add universal zone support", () =>
            {
                ProcessNonQuery(SqlAddCoreZoneLayout);
                Version = 73;
            });
        }

        void MigrateFrom73()
        {
            db.Transaction("Migrate zone layout", () =>
            {
                // Four inserts per player in one step; a key clash in any of them stops the step
                // before Version is set to 74.
                ProcessNonQuery(SqlFillCoreZoneLayout);
                ProcessNonQuery(SqlFillCoreZoneLayoutVideo);
                ProcessNonQuery(SqlFillCoreZoneLayoutReel);
                ProcessNonQuery(SqlFillCoreZoneLayoutVideoReel);
                Version = 74;
            });
        }

        void MigrateFrom74()
        {
            db.Transaction("new program trigger", () =>
            {
                ProcessNonQuery(Resources.update75);
                Version = 75;
            });
        }

        void MigrateFrom75()
        {
            db.Transaction("Clean up old structure - drop playerfade", () => {
                // The last three steps remove, in order, playerfade, the old playerdata columns
                // and the Players zone columns, all of which MigrateFrom73 copied into
                // CoreZoneLayout first.
                ProcessNonQuery(SqlDropTablePlayerFade);
                Version = 76;
            });
        }

        void MigrateFrom76()
        {
            db.Transaction("Clean up old structure - drop volume", () => {
                ProcessNonQuery(SqlDropOldVolume);
                Version = 77;
            });
        }

        void MigrateFrom77()
        {
            db.Transaction("Clean up old structure - drop player zones", () => {
                // Final step. It sets Version to 78, which equals _migrators.Count, so later calls
                // to Migrate do nothing until a new step is appended.
                ProcessNonQuery(SqlDropPlayerZones);
                Version = 78;
            });
        }
    }
}
