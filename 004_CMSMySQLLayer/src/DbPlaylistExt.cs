/*
 * Stores and reads extended playlist schedules per player in PlaylistExt, and the reel entries
 * attached to them in PlaylistExtReels. Both Update overloads are upserts: ON DUPLICATE KEY UPDATE
 * turns an insert that collides with an existing key into an overwrite of the listed columns, so
 * one call either creates or edits. Every statement runs on the shared dbconn under db.lockdb.
 * GetPlaylistByPlayer returns a finished list, while GetReelsByPlayer streams its rows and holds
 * the lock while it is enumerated. Delete also passes the id to db.ZoneLoops after releasing the
 * lock.
 */
using DbLayer.DTO;
using DbLayer.DTO.Playlists;
using DbLayer.Interface;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace CMSMySQLLayer
{
    public class DbPlaylistExt : DbBase, IDbPlaylistExt
    {
        /// <summary>
        /// Each column is bound by name in both the VALUES list and the UPDATE part, so one set of
        /// parameters serves either path.
        /// </summary>
        private const string sqlUpdate = "INSERT INTO PlaylistExt (PlaylistID, PlayerID, BundleID, Start, End, StartTimeS, EndTimeS, Shuffle, WeekDays, Percent) VALUES (@PlaylistID, @PlayerID, @BundleID, @Start, @End, @StartTimeS, @EndTimeS, @Shuffle, @WeekDays, @Percent) ON DUPLICATE KEY UPDATE PlayerID=@PlayerID, BundleID=@BundleID, Start=@Start, End=@End, StartTimeS=@StartTimeS, EndTimeS=@EndTimeS, Shuffle=@Shuffle, WeekDays=@WeekDays, Percent=@Percent ";
        private const string sqlUpdateReel = "INSERT INTO PlaylistExtReels (PlaylistReelRecordID, PlaylistID, BundleID, StartSkip, Skip) VALUES (@PlaylistReelRecordID, @PlaylistID, @BundleID, @StartSkip, @Skip) ON DUPLICATE KEY UPDATE PlaylistID=@PlaylistID, BundleID=@BundleID, StartSkip=@StartSkip, Skip=@Skip ";
        private const string sqlDelete = "DELETE FROM PlaylistExt WHERE PlaylistID=@PlaylistID";
        private const string sqlDeleteForPlayer = "DELETE FROM PlaylistExt WHERE PlayerID=@pid";
        /// <summary>
        /// Returns one row per playlist with its bundle details and the summed design length in
        /// seconds. GROUP BY PlaylistID folds the one-row-per-design output of the CoreDesigns join
        /// into a single row.
        /// </summary>
        private const string sqlSelectByPlayer = "SELECT PlaylistID, PlayerID, PlaylistExt.BundleID, Start, End, StartTimeS, EndTimeS, PlaylistExt.Shuffle, WeekDays, Percent, Bundles.Name, Bundles.Video, SUM(CoreDesigns.DurationMs / 1000) AS Duration FROM PlaylistExt LEFT JOIN Bundles ON PlaylistExt.BundleID=Bundles.BundleID LEFT JOIN CoreDesigns ON PlaylistExt.BundleID=CoreDesigns.BundleID WHERE PlayerID=@PlayerID GROUP BY PlaylistID";
        /// <summary>
        /// PlayerID lives in PlaylistExt, not in the reels table, so reels are matched to a player
        /// through their playlist. The WHERE on PlayerID drops reels whose playlist row is missing,
        /// despite the LEFT JOIN.
        /// </summary>
        private const string sqlSelectReelsByPlayer = "SELECT PlaylistExtReels.PlaylistReelRecordID, PlaylistExtReels.PlaylistID, PlaylistExtReels.BundleID, PlaylistExtReels.StartSkip, PlaylistExtReels.Skip, Bundles.Name FROM PlaylistExtReels LEFT JOIN PlaylistExt ON PlaylistExt.PlaylistID = PlaylistExtReels.PlaylistID LEFT JOIN Bundles ON PlaylistExtReels.BundleID=Bundles.BundleID WHERE PlayerID=@PlayerID ";

        public DbPlaylistExt(Database db)
            : base(db)
        {
        }

        /// <summary>
        /// Upserts one playlist row. Shuffle is sent as "1" or "0", and WeekDays as the enum's
        /// integer value, which GetPlaylistByPlayer casts back to DaysOfTheWeek.
        /// </summary>
        public void Update(PlaylistData playlist)
        {
            lock (db.lockdb)
            {
                using (IDbCommand cmd = dbconn.CreateCommand())
                {
                    cmd.CommandText = sqlUpdate;
                    Database.AddParam(cmd, "@PlaylistID", playlist.PlaylistID.ToString());
                    Database.AddParam(cmd, "@PlayerID", playlist.PlayerID.ToString());
                    Database.AddParam(cmd, "@BundleID", playlist.BundleID.ToString());
                    Database.AddParam(cmd, "@Start", playlist.Start.ToString());
                    Database.AddParam(cmd, "@End", playlist.End.ToString());
                    Database.AddParam(cmd, "@StartTimeS", playlist.StartTimeS.ToString());
                    Database.AddParam(cmd, "@EndTimeS", playlist.EndTimeS.ToString());
                    Database.AddParam(cmd, "@Shuffle", playlist.Shuffle ? "1" : "0");
                    Database.AddParam(cmd, "@WeekDays", ((int)playlist.WeekDays).ToString());
                    Database.AddParam(cmd, "@Percent", playlist.Percent.ToString());

                    TryExecuteNonQuery(cmd);
                }
            }
        }

        /// <summary>
        /// Upserts one reel entry, binding each field as its string form.
        /// </summary>
        public void Update(PlaylistReelData reel)
        {
            lock (db.lockdb)
            {
                using (IDbCommand cmd = dbconn.CreateCommand())
                {
                    cmd.CommandText = sqlUpdateReel;
                    Database.AddParam(cmd, "@PlaylistReelRecordID", reel.PlaylistReelRecordID.ToString());
                    Database.AddParam(cmd, "@PlaylistID", reel.PlaylistID.ToString());
                    Database.AddParam(cmd, "@BundleID", reel.BundleID.ToString());
                    Database.AddParam(cmd, "@StartSkip", reel.StartSkip.ToString());
                    Database.AddParam(cmd, "@Skip", reel.Skip.ToString());

                    TryExecuteNonQuery(cmd);
                }
            }
        }

        /// <summary>
        /// Deletes the PlaylistExt row whose PlaylistID equals the argument. Then, outside the
        /// lock, it passes the same id to db.ZoneLoops.Delete.
        /// </summary>
        public void Delete(Guid ReelRecordID)
        {
            lock (db.lockdb)
            {
                    using (IDbCommand cmd = dbconn.CreateCommand())
                    {
                        cmd.CommandText = sqlDelete;
                        Database.AddParam(cmd, "@PlaylistID", ReelRecordID.ToString());
                        TryExecuteNonQuery(cmd);
                    }
            }
            db.ZoneLoops.Delete(ReelRecordID);
        }

        /// <summary>
        /// Removes only this player's PlaylistExt rows; the statement leaves PlaylistExtReels
        /// untouched.
        /// </summary>
        public void DeleteForPlayer(Guid playerID)
        {
            lock (db.lockdb)
            {
                using (IDbCommand cmd = dbconn.CreateCommand())
                {
                    cmd.CommandText = sqlDeleteForPlayer;
                    Database.AddParam(cmd, "@pid", playerID.ToString());
                    TryExecuteNonQuery(cmd);
                }
            }
        }

        /// <summary>
        /// Reads all of the player's playlists into a list inside the lock and returns it after the
        /// lock is released.
        /// </summary>
        public IEnumerable<PlaylistData> GetPlaylistByPlayer(Guid playerID)
        {
            List<PlaylistData> result = new List<PlaylistData>();
            lock (db.lockdb)
            {
                using (IDbCommand dbcmd = dbconn.CreateCommand())
                {
                    dbcmd.CommandText = sqlSelectByPlayer;
                    Database.AddParam(dbcmd, "@PlayerID", playerID.ToString());

                    using (IDataReader row = TryExecuteReader(dbcmd))
                    {
                        while (row.Read())
                        {
                            PlaylistData data = new PlaylistData();
                            data.PlaylistID = Database.GetGuid(row, true, "PlaylistID");
                            data.PlayerID = Database.GetGuid(row, true, "PlayerID");
                            data.BundleID = Database.GetGuid(row, true, "BundleID");
                            data.Start = Database.GetLong(row, true, "Start");
                            data.End = Database.GetLong(row, true, "End");
                            data.StartTimeS = Database.GetInt(row, true, "StartTimeS");
                            data.EndTimeS = Database.GetInt(row, true, "EndTimeS");
                            data.Shuffle = Database.GetBoolean(row, true, "Shuffle");
                            data.WeekDays = (DaysOfTheWeek)Database.GetInt(row, true, "WeekDays");
                            data.Percent = Database.GetInt(row, true, "Percent");
                            data.Name = Database.GetString(row, true, "Name");
                            data.Video = Database.GetBoolean(row, true, "Video");
                            // Duration comes from the SUM of DurationMs / 1000 over the bundle's
                            // designs. For designs of 1500 ms and 2500 ms, that is 1.5 + 2.5 = 4,
                            // giving 4 seconds.
                            data.Duration = TimeSpan.FromSeconds(Database.GetInt(row, true, "Duration"));
                            result.Add(data);
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Streams the player's reel entries. As an iterator, it runs only when enumerated and
        /// keeps db.lockdb until enumeration ends or the enumerator is disposed.
        /// </summary>
        public IEnumerable<PlaylistReelData> GetReelsByPlayer(Guid playerID)
        {
            lock (db.lockdb)
            {
                using (IDbCommand dbcmd = dbconn.CreateCommand())
                {
                    dbcmd.CommandText = sqlSelectReelsByPlayer;
                    Database.AddParam(dbcmd, "@PlayerID", playerID.ToString());

                    using (IDataReader row = TryExecuteReader(dbcmd))
                    {
                        while (row.Read())
                        {
                            PlaylistReelData data = new PlaylistReelData();
                            data.PlaylistReelRecordID = Database.GetGuid(row, true, "PlaylistReelRecordID");
                            data.PlaylistID = Database.GetGuid(row, true, "PlaylistID");
                            data.BundleID = Database.GetGuid(row, true, "BundleID");
                            data.StartSkip = Database.GetInt(row, true, "StartSkip");
                            data.Skip = Database.GetInt(row, true, "Skip");
                            data.Name = Database.GetString(row, true, "Name");
                            yield return data;
                        }
                    }
                }
            }
        }
    }
}
