/*
 * Stores playback reels (a bundle scheduled on a player by date range, daily time window, weekdays
 * and five-minute slots) in the MySQL Reels table and keeps each reel's zone loop and its spots in
 * step with it. Insert and Update write the row and then call UpdateSpots, which rebuilds the loop
 * whose ID equals the reel's ID and recreates its spots. Reads go through LoadReels, which joins
 * Bundles and CoreDesigns so that each reel row also carries bundle name, archive flag and
 * combined track data. Copying between players runs in one transaction and ends by rebuilding
 * spots for every destination reel that has no loop yet.
 */
using DbLayer.DTO;
using DbLayer.Interface;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace CMSMySQLLayer
{
    /// <summary>
    /// Shares db.lockdb with the rest of the database layer; each command is built and run while
    /// holding that lock, so calls from different threads are serialized on the single connection.
    /// </summary>
    public class DbReels : DbBase, IDbReels
    {
        #region SQL

        /// <summary>
        /// Plain insert; it fails on an existing ReelRecordID, whereas sqlUpdate below turns the
        /// same insert into an upsert.
        /// </summary>
        const string sqlInsert = "INSERT INTO Reels (ReelRecordID, BundleID, PlayerID, Start, End, StartTimeS, EndTimeS, WeekDays, PlayOrder, Min5Mask) VALUES (@ReelRecordID, @BundleID, @PlayerId, @Start, @End, @StartTimeS, @EndTimeS, @WeekDays, @PlayOrder, @Min5Mask);";
        /// <summary>
        /// Upsert keyed on the table's unique key: a new ReelRecordID creates a row, an existing
        /// one gets every other column overwritten.
        /// </summary>
        const string sqlUpdate = "INSERT INTO Reels (ReelRecordID, BundleID, PlayerID, Start, End, StartTimeS, EndTimeS, WeekDays, PlayOrder, Min5Mask) VALUES (@ReelRecordID, @BundleID, @PlayerId, @Start, @End, @StartTimeS, @EndTimeS, @WeekDays, @PlayOrder, @Min5Mask) ON DUPLICATE KEY UPDATE BundleID=@BundleID, PlayerID=@PlayerID, Start=@Start, End=@End, StartTimeS=@StartTimeS, EndTimeS=@EndTimeS, WeekDays=@WeekDays, PlayOrder=@PlayOrder, Min5Mask=@Min5Mask ";
        /// <summary>
        /// Moves every reel of one player to another player ID without touching loops or spots.
        /// </summary>
        const string sqlUpdatePlayerID = "UPDATE Reels SET PlayerID=@npid WHERE PlayerID = @opid";
        const string sqlDelete = "DELETE FROM Reels WHERE ReelRecordID=@ReelRecordID";
        const string sqlDeleteForPlayer = "DELETE FROM Reels WHERE PlayerID=@pid";
        /// <summary>
        /// One row per reel: the LEFT JOINs fan out over the bundle's designs and GROUP BY
        /// collapses them again, so TrackName and URN become comma-joined lists, DurationMs is the
        /// summed design length and BundleOrder the highest order. A reel whose bundle has no
        /// designs still appears, with NULL aggregates.
        /// </summary>
        const string sqlSelectByBundleAndPlayer = "SELECT Reels.ReelRecordID, Reels.PlayerID, Reels.BundleID, Bundles.Name, Reels.Start, Reels.End, Reels.StartTimeS, Reels.EndTimeS, Reels.WeekDays, Reels.PlayOrder, Reels.Min5Mask, Bundles.Archived, " +
                                                     " GROUP_CONCAT(CoreDesigns.TrackName) as TrackName, " +
                                                     " GROUP_CONCAT(CoreDesigns.URN) as URN, SUM(CoreDesigns.DurationMs) as DurationMs, MAX(CoreDesigns.BundleOrder) as BundleOrder FROM Reels " +
                                                     "LEFT JOIN Bundles ON Reels.BundleID = Bundles.BundleID " +
                                                     "LEFT JOIN CoreDesigns ON CoreDesigns.BundleID = Bundles.BundleID " +
                                                     "WHERE Reels.BundleID=@BundleID AND Reels.PlayerID=@PlayerID GROUP BY Reels.ReelRecordID, Bundles.BundleID " +
                                                     " ORDER BY Start, End, StartTimeS, EndTimeS, BundleOrder";


        /// <summary>
        /// Same shape as the bundle-and-player query but for all reels of a player, sorted by
        /// bundle name.
        /// </summary>
        const string sqlSelectByPlayer = "SELECT ReelRecordID, PlayerID, Reels.BundleID as BundleID, Name, Start, End, StartTimeS, EndTimeS, WeekDays, PlayOrder, Min5Mask, Bundles.Archived, " +
    " GROUP_CONCAT(CoreDesigns.TrackName) as TrackName," +
           " GROUP_CONCAT(CoreDesigns.URN) as URN, SUM(CoreDesigns.DurationMs) as DurationMs , MAX(CoreDesigns.BundleOrder) as BundleOrder FROM Reels " +
           "LEFT JOIN Bundles ON Reels.BundleID = Bundles.BundleID " +
       "LEFT JOIN CoreDesigns ON CoreDesigns.BundleID = Bundles.BundleID " +
           "WHERE PlayerID=@PlayerID GROUP BY Reels.ReelRecordID, Bundles.BundleID ORDER BY Bundles.Name, BundleOrder";

        /// <summary>
        /// Every reel of every player; PlayerID is part of the grouping so equal reel IDs on
        /// different players stay apart.
        /// </summary>
        const string sqlSelectAll = "SELECT ReelRecordID, Reels.BundleID as BundleID, Name, PlayerID, Start, End, StartTimeS, EndTimeS, WeekDays, PlayOrder, Min5Mask, Bundles.Archived, "+
    " GROUP_CONCAT(CoreDesigns.TrackName) as TrackName," +
        " GROUP_CONCAT(CoreDesigns.URN) as URN, SUM(CoreDesigns.DurationMs) as DurationMs , MAX(CoreDesigns.BundleOrder) as BundleOrder FROM Reels "+
    "LEFT JOIN Bundles ON Reels.BundleID = Bundles.BundleID " +
        "LEFT JOIN CoreDesigns ON CoreDesigns.BundleID = Bundles.BundleID " +
    "GROUP BY Reels.ReelRecordID, Bundles.BundleID, Reels.PlayerID ORDER BY Bundles.Name, BundleOrder";

        /// <summary>
        /// Reels of the player whose ReelRecordID is not yet used as a ZoneLoopID in any loop of
        /// that player's zones, that is, reels whose loop UpdateSpots has not built yet.
        /// </summary>
        const string sqlSelectNotBuildedReelsByPlayer = "SELECT ReelRecordID, PlayerID, Reels.BundleID as BundleID, Name, Start, End, StartTimeS, EndTimeS, WeekDays, PlayOrder, Min5Mask, Bundles.Archived, " +
     " GROUP_CONCAT(CoreDesigns.TrackName) as TrackName," +
            " GROUP_CONCAT(CoreDesigns.URN) as URN, SUM(CoreDesigns.DurationMs) as DurationMs , MAX(CoreDesigns.BundleOrder) as BundleOrder FROM Reels " +
            "LEFT JOIN Bundles ON Reels.BundleID = Bundles.BundleID " +
        "LEFT JOIN CoreDesigns ON CoreDesigns.BundleID = Bundles.BundleID " +
            "WHERE PlayerID=@PlayerID AND ReelRecordID not in ( "+
                "  SELECT DISTINCT ZoneLoopID "+
                "  FROM CoreZoneLoops "+
                "  LEFT JOIN CoreZoneLayout ON CoreZoneLayout.ZoneID = CoreZoneLoops.ZoneID "+
                "  WHERE CoreZoneLayout.PlayerID=@PlayerID"+
            " ) GROUP BY Reels.ReelRecordID, Bundles.BundleID, Reels.PlayerID ORDER BY Bundles.Name, BundleOrder ";

        /// <summary>
        /// UUID() gives each copied row a fresh ReelRecordID, so the copies never collide with the
        /// source reels.
        /// </summary>
        const string sqlCopyFromPlayer = "INSERT INTO Reels (ReelRecordID, BundleID, PlayerID, Start, End, StartTimeS, EndTimeS, WeekDays, PlayOrder, Min5Mask) SELECT UUID(), BundleID, @dpid, Start, End, StartTimeS, EndTimeS, WeekDays, PlayOrder, Min5Mask FROM Reels WHERE PlayerID = @spid";
        /// <summary>
        /// Opening of the bundle-filtered copy; Middle is appended once per chosen bundle index and
        /// End closes the OR chain.
        /// </summary>
        const string sqlCopyFromPlayerByBundleBegin = "INSERT INTO Reels (ReelRecordID, BundleID, PlayerID, Start, End, StartTimeS, EndTimeS, WeekDays, PlayOrder, Min5Mask) SELECT UUID(), BundleID, @dpid, Start, End, StartTimeS, EndTimeS, WeekDays, PlayOrder, Min5Mask FROM Reels WHERE PlayerID = @spid AND ( ";
        const string sqlCopyFromPlayerByBundleMiddle = " ( BundleID = @bundle{0} ) OR ";
        const string sqlCopyFromPlayerByBundleEnd = " FALSE )";

        #endregion

        public DbReels(Database db)
            : base(db)
        {
        }

        #region IDbReels

        /// <summary>
        /// Adds a new reel row and then builds its loop and spots; the row must not exist yet.
        /// </summary>
        public void Insert(ReelRecordData reel)
        {
            lock (db.lockdb)
            {
                using (IDbCommand cmd = dbconn.CreateCommand())
                {
                    cmd.CommandText = sqlInsert;

                    Database.AddParam(cmd, "@ReelRecordID", reel.ReelRecordID.ToString());
                    Database.AddParam(cmd, "@BundleID", reel.BundleID.ToString());
                    Database.AddParam(cmd, "@PlayerID", reel.PlayerID.ToString());
                    Database.AddParam(cmd, "@Start", reel.Start.ToString());
                    Database.AddParam(cmd, "@End", reel.End.ToString());
                    Database.AddParam(cmd, "@StartTimeS", reel.StartTimeS.ToString());
                    Database.AddParam(cmd, "@EndTimeS", reel.EndTimeS.ToString());
                    Database.AddParam(cmd, "@WeekDays", reel.Weekdays.ToString());
                    Database.AddParam(cmd, "@PlayOrder", reel.PlayOrder.ToString());
                    Database.AddParam(cmd, "@Min5Mask", reel.Min5Mask.ToString());

                    // The write finishes and the lock is released before the spots are built,
                    // because UpdateSpots reaches other tables through their own db helpers.
                    TryExecuteNonQuery(cmd);
                }
            }

            UpdateSpots(reel);
        }

        /// <summary>
        /// Creates or overwrites the reel row and then rebuilds its loop and spots from the new
        /// schedule.
        /// </summary>
        public void Update(ReelRecordData reel)
        {
            lock (db.lockdb)
            {
                using (IDbCommand cmd = dbconn.CreateCommand())
                {
                    cmd.CommandText = sqlUpdate;

                    Database.AddParam(cmd, "@ReelRecordID", reel.ReelRecordID.ToString());
                    Database.AddParam(cmd, "@BundleID", reel.BundleID.ToString());
                    Database.AddParam(cmd, "@PlayerID", reel.PlayerID.ToString());
                    Database.AddParam(cmd, "@Start", reel.Start.ToString());
                    Database.AddParam(cmd, "@End", reel.End.ToString());
                    Database.AddParam(cmd, "@StartTimeS", reel.StartTimeS.ToString());
                    Database.AddParam(cmd, "@EndTimeS", reel.EndTimeS.ToString());
                    Database.AddParam(cmd, "@WeekDays", reel.Weekdays.ToString());
                    Database.AddParam(cmd, "@PlayOrder", reel.PlayOrder.ToString());
                    Database.AddParam(cmd, "@Min5Mask", reel.Min5Mask.ToString());

                    TryExecuteNonQuery(cmd);
                }
            }

            UpdateSpots(reel);
        }

        /// <summary>
        /// Removes the reel and then the zone loop that shares its ID.
        /// </summary>
        public void Delete(Guid ReelRecordID)
        {
            lock (db.lockdb)
            {
                using (IDbCommand cmd = dbconn.CreateCommand())
                {
                    cmd.CommandText = sqlDelete;

                    Database.AddParam(cmd, "@ReelRecordID", ReelRecordID.ToString());

                    TryExecuteNonQuery(cmd);
                }
            }
            db.ZoneLoops.Delete(ReelRecordID);
        }

        /// <summary>
        /// Removes every reel of the player and then the player's zone loops.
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
            db.ZoneLoops.DeleteForPlayer(playerID);
        }


        /// <summary>
        /// Returns the player's reels for one bundle, ordered by date range, time window and
        /// BundleOrder; ToList runs the query while the command and lock are still held.
        /// </summary>
        public IEnumerable<ReelRecordData> GetReelRecords(Guid playerID, Guid bundleID)
        {
            lock (db.lockdb)
            {
                using (IDbCommand cmd = dbconn.CreateCommand())
                {
                    Database.AddParam(cmd, "@playerID", playerID.ToString());
                    Database.AddParam(cmd, "@bundleID", bundleID.ToString());

                    return LoadReels(sqlSelectByBundleAndPlayer, cmd).ToList();
                }
            }

        }

        /// <summary>
        /// Returns all reels of the player sorted by bundle name; the list is filled before the
        /// command is disposed.
        /// </summary>
        public IEnumerable<ReelRecordData> GetReelRecordsByPlayer(Guid playerID)
        {
            lock (db.lockdb)
            {
                using (IDbCommand cmd = dbconn.CreateCommand())
                {
                    Database.AddParam(cmd, "@PlayerID", playerID.ToString());

                    return LoadReels(sqlSelectByPlayer, cmd).ToList();
                }
            }

        }

        /// <summary>
        /// Returns every reel in the table as a list filled before the command is disposed.
        /// </summary>
        public IEnumerable<ReelRecordData> GetAllReelRecords()
        {
            lock (db.lockdb)
            {
                using (IDbCommand cmd = dbconn.CreateCommand())
                {
                    return LoadReels(sqlSelectAll, cmd).ToList();
                }
            }

        }

        /// <summary>
        /// Copies all of the source player's reels by collecting their bundle IDs and passing them
        /// to CopyFromPlayerByBundle; append is passed through unchanged.
        /// </summary>
        public void CopyFromPlayer(Guid playerDestination, Guid playerSource, bool append = false)
        {
            List<Guid> bundles = GetReelRecordsByPlayer(playerSource).Select(reel => reel.BundleID).ToList();
            CopyFromPlayerByBundle(playerDestination, playerSource, bundles, append);
        }

        /// <summary>
        /// Copies the source player's reels for the given bundles onto the destination player
        /// inside one transaction, then builds loops and spots for the new reels. Only the first
        /// source reel per bundle is checked. Bundles with no source reel, or, when appending,
        /// whose destination reel has an equal schedule, are left out.
        /// </summary>
        public void CopyFromPlayerByBundle(Guid playerDestination, Guid playerSource, IList<Guid> bundles, bool append = false)
        {
            db.Transaction("Copy from player by bundle", () =>
            {

            // Both lists are read before any delete, so in the append case the destination's
            // current schedules can be compared with the source.
            List<ReelRecordData> reelsDest = GetReelRecordsByPlayer(playerDestination).ToList();
            List<ReelRecordData> reelsSource = GetReelRecordsByPlayer(playerSource).ToList();

            // Without append the destination's reels are removed first, so it ends up with only
            // the copied reels.
            if (!append)
            {
                using (IDbCommand cmd = dbconn.CreateCommand())
                {
                    cmd.CommandText = sqlDeleteForPlayer;
                    Database.AddParam(cmd, "@pid", playerDestination.ToString());

                    TryExecuteNonQuery(cmd);
                }
            }

            using (IDbCommand cmd = dbconn.CreateCommand())
            {
                StringBuilder queryString = new StringBuilder(sqlCopyFromPlayerByBundleBegin);

                for (int i = 0; i < bundles.Count; ++i)
                {
                    // Only a bundle that has a source reel is copied; the SQL then copies every
                    // source reel of that bundle, not just this first one.
                    ReelRecordData recordSrc = reelsSource.FirstOrDefault(r => r.BundleID == bundles[i]);
                    if (recordSrc == null)
                        continue;

                    ReelRecordData recordDest = reelsDest.FirstOrDefault(r => r.BundleID == bundles[i]);

                    // Without append every bundle with a source reel is copied; with append a
                    // bundle is copied only when the destination lacks it or its first destination
                    // reel's schedule differs.
                    if (!append || recordDest == null || !recordDest.ScheduleEquals(recordSrc))
                    {
                        queryString.AppendFormat(sqlCopyFromPlayerByBundleMiddle, i);
                        // The parameter name uses the loop index i, so it matches the placeholder
                        // appended just before it.
                        Database.AddParam(cmd, string.Format("@bundle{0}", i), bundles[i].ToString());
                    }
                }

                queryString.Append(sqlCopyFromPlayerByBundleEnd);

                cmd.CommandText = queryString.ToString();

                Database.AddParam(cmd, "@dpid", playerDestination.ToString());
                Database.AddParam(cmd, "@spid", playerSource.ToString());


                cmd.ExecuteNonQuery();

            }

            // Runs inside the same transaction, so the new reels get their loops and spots before
            // it commits.
            RebuildReelSpots(playerDestination);
            }
            );
        }

        /// <summary>
        /// First calls DeleteLoopsNotBindedToReels for the player, then builds a loop and spots for
        /// each reel that GetNotBuildedReels returns.
        /// </summary>
        private void RebuildReelSpots(Guid playerDestination)
        {
            // Rebuid spots
            db.ZoneLoops.DeleteLoopsNotBindedToReels(playerDestination);
            // The ToList here reads all the reels before UpdateSpots issues its own commands.
            foreach (ReelRecordData reel in GetNotBuildedReels(playerDestination).ToList())
            {
                UpdateSpots(reel);
            }
        }

        /// <summary>
        /// Returns the player's reels whose loop does not exist yet, using the subquery on
        /// CoreZoneLoops and CoreZoneLayout.
        /// </summary>
        private IEnumerable<ReelRecordData> GetNotBuildedReels(Guid playerID)
        {
            lock (db.lockdb)
            {
                using (IDbCommand cmd = dbconn.CreateCommand())
                {
                    Database.AddParam(cmd, "@PlayerID", playerID.ToString());

                    return LoadReels(sqlSelectNotBuildedReelsByPlayer, cmd);
                }
            }

        }

        #endregion IDbReels

        #region Private Helpers

        /// <summary>
        /// Iterator that sets the command text, runs it, and yields one ReelRecordData per row,
        /// holding the lock until enumeration ends; callers supply the parameters.
        /// </summary>
        private IEnumerable<ReelRecordData> LoadReels(string command, IDbCommand dbcmd)
        {
            lock (db.lockdb)
            {
                dbcmd.CommandText = command;

                using (IDataReader row = TryExecuteReader(dbcmd))
                {
                    while (row.Read())
                    {
                        var reel = new ReelRecordData();
                        reel.ReelRecordID = Database.GetGuid(row, true, "ReelRecordID");
                        reel.BundleID = Database.GetGuid(row, true, "BundleID");
                        reel.Name = Database.GetString(row, true, "Name");
                        reel.PlayerID = Database.GetGuid(row, true, "PlayerID");
                        reel.Start = Database.GetLong(row, true, "Start");
                        reel.End = Database.GetLong(row, true, "End");
                        reel.StartTimeS = Database.GetInt(row, true, "StartTimeS");
                        reel.EndTimeS = Database.GetInt(row, true, "EndTimeS");

                        reel.PlayOrder = Database.GetInt(row, true, "PlayOrder");
                        reel.Weekdays = Database.GetInt(row, true, "Weekdays");
                        reel.Min5Mask = Database.GetInt(row, true, "Min5Mask");
                        reel.Archived = Database.GetBoolean(row, true, "Archived");
                        // SUM over the designs comes back as a decimal, so it is read as decimal
                        // and cast to milliseconds as a long.
                        reel.DurationMs = (long)Database.GetDecimal(row, true, "DurationMs");
                        // Backslashes in the joined URN list become forward slashes.
                        reel.URN = Database.GetString(row, true, "URN").Replace('\\', '/');
                        reel.TrackName = Database.GetString(row, true, "TrackName");

                        yield return reel;
                    }
                }
            }

        }

        

        /// <summary>
        /// Rebuilds one reel's zone loop and spots: it finds the default zone, creates the loop (ID
        /// equal to the reel ID) if it is missing, writes the loop, deletes its spots and inserts a
        /// spot for each selected five-minute slot in each hour of the time window.
        /// </summary>
        void UpdateSpots(ReelRecordData reel)
        {
            // Spot length is the first design's duration rounded up to whole seconds, e.g. 12500
            // ms gives 12.5 s and then 13; First throws if the bundle has no designs.
            int length = (int)Math.Ceiling( TimeSpan.FromMilliseconds(db.Designs.GetDesignsByBundle(reel.BundleID).First().DurationMs).TotalSeconds);
            bool video = db.Bundles.GetBundle(reel.BundleID).Video;
            // First throws InvalidOperationException when the player has no zone with that Z
            // value.
            ZoneData zone = db.Players.GetZones(reel.PlayerID).First(z=>z.Z == (video?101:100)); // 100 or 101 for videos - default zones!
            ZoneLoop loop = db.ZoneLoops.GetZoneLoop(reel.ReelRecordID);
            if (loop == null)
            {
                // A new loop goes into the default zone with fixed spots and no overbooking; an
                // existing loop keeps its zone and flags.
                loop = new ZoneLoop
                {
                    ZoneID = zone == null ? Guid.Empty : zone.ZoneID,
                    ZoneLoopID = reel.ReelRecordID,
                    FixedSpots = true,
                    Overbookable = false
                };
            }
            loop.Start = reel.Start;
            loop.End = reel.End;
            loop.LengthS = length;
            // The loop is written on every call, whether it was just created or already existed,
            // so its date range and length follow the reel.
            db.ZoneLoops.Insert(loop);
            // All old spots of the loop are deleted first, so spots from the previous schedule
            // never remain.
            db.ZoneLoopSpots.DeleteLoop(loop.ZoneLoopID);
            int mask = 1;
            TimeSpan ts = TimeSpan.FromSeconds(reel.StartTimeS);
            TimeSpan tsh = TimeSpan.FromHours(ts.TotalHours);
            TimeSpan startMinutes = ts + ts.Subtract(tsh);
            // Twelve passes, i = 0, 300, …, 3300 seconds, one per five-minute slot of an hour;
            // mask doubles each pass so bit k of Min5Mask selects the slot at offset 300·k. For
            // example Min5Mask = 5 (bits 0 and 2) selects offsets 0 and 600 s.
            for (int i = 0; i < 3600; i += 300)
            {
                if ((reel.Min5Mask & mask) == mask)
                {
                    TimeSpan start5m = startMinutes.Add(TimeSpan.FromSeconds(i));
                    if (start5m < ts) start5m.Add(TimeSpan.FromHours(1));
                    // From the slot's first time, one spot per hour while the start stays before
                    // EndTimeS; each spot lasts the zone's DefaultDurationS and carries the reel's
                    // dates, weekdays and play order.
                    for (int tts = (int)start5m.TotalSeconds; tts < reel.EndTimeS; tts += 3600)
                    {
                        ZoneLoopSpot spot = new ZoneLoopSpot();
                        spot.ZoneLoopSpotID = Guid.NewGuid();
                        spot.ZoneLoopID = loop.ZoneLoopID;
                        spot.BookingID = reel.ReelRecordID;
                        spot.BundleID = reel.BundleID;
                        spot.Start = reel.Start;
                        spot.End = reel.End;
                        spot.StartTimeS = tts;
                        spot.EndTimeS = tts +zone.DefaultDurationS;
                        spot.LengthS = length;
                        spot.Order = reel.PlayOrder;
                        spot.WeekDays = reel.Weekdays;
                        db.ZoneLoopSpots.Insert(spot);
                    }
                }
                mask <<= 1;
            }
        }

        #endregion Private Helpers



        /// <summary>
        /// Moves every reel of one player to another player ID; loops and spots are left unchanged.
        /// </summary>
        public void UpdatePlayerID(Guid oldPlayerID, Guid newPlayerID)
        {
            lock (db.lockdb)
            {
                using (IDbCommand cmd = dbconn.CreateCommand())
                {
                    cmd.CommandText = sqlUpdatePlayerID;
                    Database.AddParam(cmd, "@opid", oldPlayerID.ToString());
                    Database.AddParam(cmd, "@npid", newPlayerID.ToString());

                    TryExecuteNonQuery(cmd);
                }
            }
        }
    }
}
