/*
 * Reads and writes zone loops in the CoreZoneLoops table: each loop belongs to a zone and carries
 * Start, End, LengthS and two flags, and player-scoped queries reach it through the zone's rows in
 * CoreZoneLayout. Reads, single and batch inserts, updates and the deletes take the shared
 * db.lockdb lock and send parameterised commands over the one connection from DbBase, whose
 * TryExecute helpers log a failure, reopen the connection and retry once. CopyFromZone runs inside
 * db.Transaction and duplicates a zone's loops, and their spots in CoreZoneLoopSpots, under fresh
 * UUIDs, mapping old loop ids to new ones through a temporary table. Flags are written as 1 or 0
 * and GUIDs as strings.
 */
#region Usings
using CMSMySQLLayer;
using Common.Logging;
using DbLayer.DTO;
using DbLayer.Interface;
using Hyena;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Text;
using System.Threading;

#endregion

namespace CMSMySQLLayer
{
    /// <summary>
    /// Stateless apart from the inherited db; every call goes straight to the database, with no
    /// caching.
    /// </summary>
    public class DbZoneLoops :
        DbBase,
        IDbZoneLoops
    {
        #region Consts

        // Select from database
        private const string sqlSelectZoneLoops = "SELECT CoreZoneLoops.ZoneLoopID, CoreZoneLoops.ZoneID, CoreZoneLoops.Start, CoreZoneLoops.End, CoreZoneLoops.LengthS, CoreZoneLoops.FixedSpots, CoreZoneLoops.Overbookable " +
                                                    "FROM CoreZoneLoops" +
                                                    " LEFT JOIN CoreZoneLayout ON CoreZoneLayout.ZoneID=CoreZoneLoops.ZoneID" +
                                                    " WHERE CoreZoneLayout.PlayerID=@pid AND CoreZoneLoops.End > @old";

        // Select loop from database by bundle id
        private const string sqlSelectZoneLoopByBundle = "SELECT  CoreZoneLoops.ZoneLoopID, CoreZoneLoops.ZoneID, CoreZoneLoops.Start, CoreZoneLoops.End, CoreZoneLoops.LengthS, CoreZoneLoops.FixedSpots, CoreZoneLoops.Overbookable FROM CoreZoneLoops LEFT JOIN CoreZoneLoopSpots ON CoreZoneLoopSpots.ZoneLoopID=CoreZoneLoops.ZoneLoopID WHERE CoreZoneLoopSpots.BundleID=@bid LIMIT 1";

        // Select loop from database
        private const string sqlSelectZoneLoop = "SELECT  CoreZoneLoops.ZoneLoopID, CoreZoneLoops.ZoneID, CoreZoneLoops.Start, CoreZoneLoops.End, CoreZoneLoops.LengthS, CoreZoneLoops.FixedSpots, CoreZoneLoops.Overbookable FROM CoreZoneLoops WHERE ZoneLoopID = @zlid LIMIT 1";

        // Update ZoneLoops
        private const string sqlUpdateZoneLoop = "UPDATE CoreZoneLoops SET Start = @start, End = @end, LengthS = @lens, FixedSpots = @fs, Overbookable = @ovb WHERE ZoneLoopID = @zlid LIMIT 1";

        // Delete from server
        // -----------------------------------------------------------------------------------------
        private const string sqlDeletePlayer = "DELETE FROM CoreZoneLoops" +
                                                        " USING CoreZoneLoops" +
                                                        " LEFT JOIN CoreZoneLayout ON CoreZoneLayout.ZoneID = CoreZoneLoops.ZoneID" +
                                                        " WHERE CoreZoneLayout.PlayerID = @pid";

        // Delete from server
        // -----------------------------------------------------------------------------------------
        private const string sqlDeleteZone = "DELETE FROM CoreZoneLoops" +
                                                        " WHERE CoreZoneLoops.ZoneID = @zid";

        // Delete from server
        // -----------------------------------------------------------------------------------------
        private const string sqlDelete = "DELETE FROM CoreZoneLoops" +
                                                        " WHERE CoreZoneLoops.ZoneLoopID = @lid";

        // Delete from server ZoneLoops not binded to ZoneLayout
        // -----------------------------------------------------------------------------------------
        private const string sqlDeleteLoopsNotBindedToReels = "DELETE FROM CoreZoneLoops" +
                                                                            " USING CoreZoneLoops" +
                                                                            " LEFT JOIN CoreZoneLayout ON CoreZoneLayout.ZoneID = CoreZoneLoops.ZoneID" +
                                                                            " LEFT JOIN Reels ON CoreZoneLoops.ZoneLoopID = ReelRecordID" +
                                                                            " WHERE CoreZoneLayout.PlayerID=@pid AND CoreZoneLayout.Z >= 100 AND ReelRecordID IS NULL";

        // batch insert tempalte
        private const string sqlBatchInsertLoop = "INSERT INTO CMSos.CoreZoneLoops (" +
                                                    "ZoneLoopID, " +
                                                    "ZoneID, " +
                                                    "LengthS, " +
                                                    "FixedSpots, " +
                                                    "Overbookable, " +
                                                    "Start, " +
                                                    "End" +
                                                    ") VALUES ";

        // Add new ZoneLoop
        private const string sqlInsertLoop = "INSERT INTO CMSos.CoreZoneLoops (" +
                                                "ZoneLoopID, " +
                                                "ZoneID, " +
                                                "Start, " +
                                                "End, " +
                                                "LengthS, " +
                                                "FixedSpots, " +
                                                "Overbookable" +
                                                ") VALUES (" +
                                                "@ZoneLoopID, " +
                                                "@ZoneID, " +
                                                "@Start, " +
                                                "@End, " +
                                                "@LengthS, " +
                                                "@FixedSpots, " +
                                                "@Overbookable" +
                                                ") ON DUPLICATE KEY UPDATE " +
                                                "ZoneID=@ZoneID, " +
                                                "Start=@Start, " +
                                                "End=@End, " +
                                                "LengthS=@LengthS, " +
                                                "FixedSpots=@FixedSpots, " +
                                                "Overbookable=@Overbookable";

        // Here we create temporary table with new ZoneLoopID for every zone loop for zone with given ZoneId
        private const string sqlCreateZoneLoopIds = "CREATE TEMPORARY TABLE _ZoneLoopIds " +
                                                    "SELECT ZoneLoopID, UUID() AS newZoneLoopID " +
                                                    "FROM CoreZoneLoops" +
                                                    " WHERE ZoneID = @szid";

        // Copy ZoneLoops
        private const string sqlCopyFromZone = "INSERT INTO CoreZoneLoops " +
                                                "(ZoneLoopID, ZoneID, Start, End, LengthS, " +
                                                "FixedSpots, Overbookable) " +
                                                "SELECT _ZoneLoopIds.newZoneLoopID, @dzid, Start, End, " +
                                                "LengthS, FixedSpots, Overbookable FROM CoreZoneLoops " +
                                                "LEFT JOIN _ZoneLoopIds " +
                                                "ON _ZoneLoopIds.ZoneLoopID=CoreZoneLoops.ZoneLoopID " +
                                                "WHERE ZoneID = @szid";

        // Copy ZoneLoops by bundle
        private const string sqlCopyFromZoneByBundleBegin =
                                                "INSERT INTO CoreZoneLoops " +
                                                "(ZoneLoopID, ZoneID, Start, End, LengthS, " +
                                                "FixedSpots, Overbookable) " +
                                                "SELECT DISTINCT _ZoneLoopIds.newZoneLoopID, @dzid, " +
                                                "CoreZoneLoops.Start, " +
                                                "CoreZoneLoops.End, " +
                                                "CoreZoneLoops.LengthS, " +
                                                "CoreZoneLoops.FixedSpots, " +
                                                "CoreZoneLoops.Overbookable " +
                                                "FROM CoreZoneLoops " +
                                                "LEFT JOIN _ZoneLoopIds " +
                                                "ON _ZoneLoopIds.ZoneLoopID=" +
                                                "CoreZoneLoops.ZoneLoopID " +
                                                "LEFT JOIN CoreZoneLoopSpots " +
                                                "ON CoreZoneLoops.ZoneLoopID=" +
                                                "CoreZoneLoopSpots.ZoneLoopID " +
                                                "WHERE ZoneID = @szid AND (";

        private const string sqlCopyFromZoneByBundleMiddle = " ( " +
                                                "CoreZoneLoopSpots.BundleID = @bundle{0} ) OR ";

        private const string sqlCopyFromZoneByBundleEnd =
                                                " FALSE)";

        // Copy ZoneLoopSpots for specific day
        private const string sqlCopySpotsFromZone = "INSERT INTO CoreZoneLoopSpots " +
                                                    "(" +
                                                    "ZoneLoopSpotID, " +
                                                    "ZoneLoopID, " +
                                                    " BookingID, " +
                                                    "BundleID, " +
                                                    "LengthS, " +
                                                    "Start, " +
                                                    "End, " +
                                                    "StartTimeS, " +
                                                    "EndTimeS, " +
                                                    "WeekDays, " +
                                                    "PlayOrder" +
                                                    ") SELECT " +
                                                    "UUID(), " +
                                                    "_ZoneLoopIds.newZoneLoopID, " +
                                                    "CoreZoneLoopSpots.BookingID, " +
                                                    "CoreZoneLoopSpots.BundleID, " +
                                                    "CoreZoneLoopSpots.LengthS, " +
                                                    "CoreZoneLoopSpots.Start, " +
                                                    "CoreZoneLoopSpots.End, " +
                                                    "CoreZoneLoopSpots.StartTimeS, " +
                                                    "CoreZoneLoopSpots.EndTimeS, " +
                                                    "CoreZoneLoopSpots.WeekDays, " +
                                                    "CoreZoneLoopSpots.PlayOrder FROM " +
                                                    "CoreZoneLoopSpots LEFT JOIN _ZoneLoopIds " +
                                                    "ON _ZoneLoopIds.ZoneLoopID=CoreZoneLoopSpots.ZoneLoopID " +
                                                    "LEFT JOIN CoreZoneLoops" +
                                                    " ON CoreZoneLoops.ZoneLoopID = CoreZoneLoopSpots.ZoneLoopID" +
                                                    " WHERE CoreZoneLoops.ZoneID = @szid";


        private const string sqlCopySpotsFromZoneByBundleBegin = "INSERT INTO CoreZoneLoopSpots " +
                                                    "(" +
                                                    "ZoneLoopSpotID, " +
                                                    "ZoneLoopID, " +
                                                    " BookingID, " +
                                                    "BundleID, " +
                                                    "LengthS, " +
                                                    "Start, " +
                                                    "End, " +
                                                    "StartTimeS, " +
                                                    "EndTimeS, " +
                                                    "WeekDays, " +
                                                    "PlayOrder" +
                                                    ") SELECT " +
                                                    "UUID(), " +
                                                    "_ZoneLoopIds.newZoneLoopID, " +
                                                    "CoreZoneLoopSpots.BookingID, " +
                                                    "CoreZoneLoopSpots.BundleID, " +
                                                    "CoreZoneLoopSpots.LengthS, " +
                                                    "CoreZoneLoopSpots.Start, " +
                                                    "CoreZoneLoopSpots.End, " +
                                                    "CoreZoneLoopSpots.StartTimeS, " +
                                                    "CoreZoneLoopSpots.EndTimeS, " +
                                                    "CoreZoneLoopSpots.WeekDays, " +
                                                    "CoreZoneLoopSpots.PlayOrder FROM " +
                                                    "CoreZoneLoopSpots LEFT JOIN _ZoneLoopIds " +
                                                    "ON _ZoneLoopIds.ZoneLoopID=CoreZoneLoopSpots.ZoneLoopID " +
                                                    "LEFT JOIN CoreZoneLoops" +
                                                    " ON CoreZoneLoops.ZoneLoopID = CoreZoneLoopSpots.ZoneLoopID" +
                                                    " WHERE CoreZoneLoops.ZoneID = @szid AND (";

        private const string sqlCopySpotsFromZoneByBundleMiddle = " ( " +
                                                "CoreZoneLoopSpots.BundleID = @bundle{0} ) OR ";

        private const string sqlCopySpotsFromZoneByBundleEnd =
                                                " FALSE)";

        // Drop temporary table
        private const string sqlDropZoneIds = "DROP TEMPORARY TABLE IF EXISTS _ZoneLoopIds ";



        #endregion

        /// <summary>
        /// Logger for this class's entry, exit and timing messages; the logger in DbBase is private
        /// to that class.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Hands the shared Database to DbBase, which exposes its connection and lock.
        /// </summary>
        public DbZoneLoops(Database db)
            : base(db)
        {
        }

        /// <summary>
        /// Zone Loops
        /// </summary>
        /// <param name="PlayerID"></param>
        /// <returns></returns>
        public IEnumerable<ZoneLoop> GetZoneLoops(Guid PlayerID)
        {
            // As an iterator this body runs only once enumeration begins, and the lock and reader
            // are held until enumeration ends or the enumerator is disposed; the cutoff below is
            // therefore taken at that moment, not when the method is called.
            lock (db.lockdb)
            {
                // Get recent time: now minus one day
                long recentHisoryTime = DateTimeUtil.FromDateTime(
                    System.DateTime.Now.Subtract(TimeSpan.FromDays(1)));

                using (IDbCommand dbcmd = dbconn.CreateCommand())
                {
                    // The WHERE on CoreZoneLayout.PlayerID drops loops with no matching layout
                    // row, so only zones placed in this player's layout contribute; a zone listed
                    // more than once in that layout yields its loops once per layout row.
                    dbcmd.CommandText = sqlSelectZoneLoops;
                    Database.AddParam(dbcmd, "@pid", PlayerID.ToString());
                    // @old is the time one day before now, converted by DateTimeUtil.FromDateTime
                    // and compared directly with End; at noon today the cutoff is noon yesterday,
                    // so a loop that ended yesterday at 11:00 is left out while one ending today
                    // at 09:00 is returned.
                    Database.AddParam(dbcmd, "@old", recentHisoryTime);
                    using (IDataReader row = TryExecuteReader(dbcmd))
                    {
                        // Read values
                        while (row.Read())
                        {
                            var loop = new ZoneLoop();
                            // The casts unbox directly, so they need the reader to return exactly
                            // Guid, long, int and bool for these columns; a NULL or a differently
                            // typed column throws InvalidCastException in the middle of
                            // enumeration.
                            loop.ZoneLoopID = (Guid)row["ZoneLoopID"];
                            loop.ZoneID = (Guid)row["ZoneID"];
                            loop.Start = (long)row["Start"];
                            loop.End = (long)row["End"];
                            loop.LengthS = (int)row["LengthS"];
                            loop.FixedSpots = (bool)row["FixedSpots"];
                            loop.Overbookable = (bool)row["Overbookable"];

                            // Each loop is handed out as soon as it is read, so the whole result
                            // is never held in memory at once.
                            yield return loop;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Gets ZoneLoop from database based on given bundleId
        /// </summary>
        /// <param name="bundleID">The bundle identifier.</param>
        /// <returns></returns>
        public ZoneLoop GetZoneLoopByBundle(Guid bundleID)
        {
            lock (db.lockdb)
            {
                using (IDbCommand dbcmd = dbconn.CreateCommand())
                {
                    // The join to CoreZoneLoopSpots finds a loop with at least one spot carrying
                    // this bundle; LIMIT 1 without ORDER BY means that when several loops hold the
                    // bundle, the database decides which one comes back.
                    dbcmd.CommandText = sqlSelectZoneLoopByBundle;
                    Database.AddParam(dbcmd, "@bid", bundleID.ToString());
                    using (IDataReader row = TryExecuteReader(dbcmd))
                    {
                        // Read values
                        while (row.Read())
                        {
                            var loop = new ZoneLoop();
                            loop.ZoneLoopID = (Guid)row["ZoneLoopID"];
                            loop.ZoneID = (Guid)row["ZoneID"];
                            loop.Start = (long)row["Start"];
                            loop.End = (long)row["End"];
                            loop.LengthS = (int)row["LengthS"];
                            loop.FixedSpots = (bool)row["FixedSpots"];
                            loop.Overbookable = (bool)row["Overbookable"];

                            // Returns on the first row, so at most one loop is built; the null
                            // below means no spot carries the bundle.
                            return loop;
                        }
                        return null;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the ZoneLoop from CMS by given loopID
        /// </summary>
        /// <param name="loopID">The loop identifier.</param>
        /// <returns></returns>
        public ZoneLoop GetZoneLoop(Guid loopID)
        {
            lock (db.lockdb)
            {
                using (IDbCommand dbcmd = dbconn.CreateCommand())
                {
                    // Looks the loop up by ZoneLoopID alone; unlike GetZoneLoops there is no time
                    // cutoff, so loops that have already ended are returned too.
                    dbcmd.CommandText = sqlSelectZoneLoop;
                    Database.AddParam(dbcmd, "@zlid", loopID.ToString());
                    using (IDataReader row = TryExecuteReader(dbcmd))
                    {
                        // Read values
                        while (row.Read())
                        {
                            var loop = new ZoneLoop();
                            loop.ZoneLoopID = (Guid)row["ZoneLoopID"];
                            loop.ZoneID = (Guid)row["ZoneID"];
                            loop.Start = (long)row["Start"];
                            loop.End = (long)row["End"];
                            loop.LengthS = (int)row["LengthS"];
                            loop.FixedSpots = (bool)row["FixedSpots"];
                            loop.Overbookable = (bool)row["Overbookable"];

                            return loop;
                        }
                        // null when no loop has that id; the casts above behave as in
                        // GetZoneLoops.
                        return null;
                    }
                }
            }
        }


        /// <summary>
        /// Batches the insert zone loop.
        /// </summary>
        /// <param name="loops">The loops.</param>
        public void BatchInsert(ZoneLoop[] loops)
        {
            Logger.DebugFormat("Entering BatchInsert in thread {0}", Thread.CurrentThread.ManagedThreadId);
            // index is pre-incremented, so the first loop uses suffix 1; the suffix keeps every
            // row's parameter names distinct within the one command.
            int index = 0;
            // The stopwatch starts before the lock is taken, so the logged time includes waiting
            // for other queries as well as the insert itself.
            var stopwatch = new Stopwatch();
            stopwatch.Start();
            lock (db.lockdb)
            {
                using (IDbCommand dbcmd = dbconn.CreateCommand())
                {
                    // Builds one multi-row INSERT with a parenthesised group of seven placeholders
                    // per loop, in the template's column order: ZoneLoopID, ZoneID, LengthS,
                    // FixedSpots, Overbookable, Start, End. For two loops the text after VALUES
                    // becomes (@ZoneLoopID1,...,@End1),(@ZoneLoopID2,...,@End2), and then the
                    // final comma is fixed up.
                    var sb = new StringBuilder(sqlBatchInsertLoop);
                    foreach (var loop in loops)
                    {
                        sb.AppendFormat("(@ZoneLoopID{0}", ++index);
                        // Parameters are created as typed MySqlParameter objects here instead of
                        // going through Database.AddParam, so the command from dbconn has to be a
                        // MySQL command that accepts them.
                        dbcmd.Parameters.Add(
                            new MySql.Data.MySqlClient.MySqlParameter("@ZoneLoopID" + index,
                                MySql.Data.MySqlClient.MySqlDbType.String) { Value = loop.ZoneLoopID.ToString() });
                        sb.AppendFormat(",@ZoneID{0}", index);
                        dbcmd.Parameters.Add(
                            new MySql.Data.MySqlClient.MySqlParameter("@ZoneID" + index,
                                MySql.Data.MySqlClient.MySqlDbType.String) { Value = loop.ZoneID.ToString() });
                        sb.AppendFormat(",@LengthS{0}", index);
                        dbcmd.Parameters.Add(
                            new MySql.Data.MySqlClient.MySqlParameter("@LengthS" + index,
                                MySql.Data.MySqlClient.MySqlDbType.Int32) { Value = loop.LengthS });
                        sb.AppendFormat(",@FixedSpots{0}", index);
                        // The flags go in as Int16 values, 1 for true and 0 for false.
                        dbcmd.Parameters.Add(
                            new MySql.Data.MySqlClient.MySqlParameter("@FixedSpots" + index,
                                MySql.Data.MySqlClient.MySqlDbType.Int16) { Value = loop.FixedSpots ? 1 : 0 });
                        sb.AppendFormat(",@Overbookable{0}", index);
                        dbcmd.Parameters.Add(
                            new MySql.Data.MySqlClient.MySqlParameter("@Overbookable" + index,
                                MySql.Data.MySqlClient.MySqlDbType.Int16) { Value = loop.Overbookable ? 1 : 0 });
                        sb.AppendFormat(",@Start{0}", index);
                        dbcmd.Parameters.Add(
                            new MySql.Data.MySqlClient.MySqlParameter("@Start" + index,
                                MySql.Data.MySqlClient.MySqlDbType.Int64) { Value = loop.Start });

                        // Each group closes with a parenthesis and a comma; only the comma after
                        // the last group is replaced below.
                        sb.AppendFormat(",@End{0}),", index);
                        dbcmd.Parameters.Add(
                            new MySql.Data.MySqlClient.MySqlParameter("@End" + index,
                                MySql.Data.MySqlClient.MySqlDbType.Int64) { Value = loop.End });
                    }
                    // Turns the last character, the comma after the final group, into a semicolon
                    // that ends the statement. There is no ON DUPLICATE KEY clause here, so if
                    // ZoneLoopID is a key, a repeated id raises an error instead of updating the
                    // row the way Insert does.
                    sb.Replace(',', ';', sb.Length - 1, 1);
                    string batchInsert = sb.ToString();

                    // The traced text holds only placeholder names, not the values bound to them.
                    Logger.TraceFormat("Batch Insert query: {0}", batchInsert);
                    dbcmd.CommandText = batchInsert;
                    // One round trip covers all loops; if it throws, the same command with the
                    // same parameters is run once more after the connection is reopened.
                    TryExecuteNonQuery(dbcmd);
                }
            }
            stopwatch.Stop();
            Logger.DebugFormat("Leaving BatchInsert in thread {0}, time elapsed: {1} ms", Thread.CurrentThread.ManagedThreadId, stopwatch.ElapsedMilliseconds);
        }

        /// <summary>
        /// Insert zone loop
        /// </summary>
        /// <param name="loop">The loop.</param>
        public void Insert(ZoneLoop loop)
        {
            Logger.DebugFormat("Entering Insert in thread {0}", Thread.CurrentThread.ManagedThreadId);
            var stopwatch = new Stopwatch();
            stopwatch.Start();
            lock (db.lockdb)
            {
                using (IDbCommand dbcmd = dbconn.CreateCommand())
                {
                    // ON DUPLICATE KEY UPDATE turns a repeated ZoneLoopID into an update of all
                    // other columns, so calling Insert twice with the same loop leaves a single
                    // row holding the second call's values.
                    dbcmd.CommandText = sqlInsertLoop;
                    // Numbers are passed as their ToString text and flags as the strings 1 or 0,
                    // leaving the database to convert them to the column types.
                    Database.AddParam(dbcmd, "@ZoneLoopID", loop.ZoneLoopID.ToString());
                    Database.AddParam(dbcmd, "@ZoneID", loop.ZoneID.ToString());
                    Database.AddParam(dbcmd, "@LengthS", loop.LengthS.ToString());
                    Database.AddParam(dbcmd, "@FixedSpots", loop.FixedSpots ? "1" : "0");
                    Database.AddParam(dbcmd, "@Overbookable", loop.Overbookable ? "1" : "0");
                    Database.AddParam(dbcmd, "@Start", loop.Start.ToString());
                    Database.AddParam(dbcmd, "@End", loop.End.ToString());

                    TryExecuteNonQuery(dbcmd);
                }
            }
            stopwatch.Stop();
            Logger.DebugFormat("Leaving Insert in thread {0}, time elapsed: {1} ms", Thread.CurrentThread.ManagedThreadId, stopwatch.ElapsedMilliseconds);
        }


        /// <summary>
        /// Update ZoneLoop
        /// </summary>
        public void UpdateZoneLoop(ZoneLoop loop)
        {
            lock (db.lockdb)
            {
                using (IDbCommand dbcmd = dbconn.CreateCommand())
                {
                    // Rewrites Start, End, LengthS and both flags of the loop with this
                    // ZoneLoopID; ZoneID is not in the statement, so this cannot move a loop to
                    // another zone. LIMIT 1 caps the change at one row, and an unknown id changes
                    // nothing.
                    dbcmd.CommandText = sqlUpdateZoneLoop;
                    Database.AddParam(dbcmd, "@zlid", loop.ZoneLoopID.ToString());
                    Database.AddParam(dbcmd, "@start", loop.Start.ToString());
                    Database.AddParam(dbcmd, "@end", loop.End.ToString());
                    Database.AddParam(dbcmd, "@lens", loop.LengthS.ToString());
                    Database.AddParam(dbcmd, "@fs", loop.FixedSpots ? "1" : "0");
                    Database.AddParam(dbcmd, "@ovb", loop.Overbookable ? "1" : "0");
                    TryExecuteNonQuery(dbcmd);
                }
            }
        }


        /// <summary>
        /// Deletes ZoneLoops for given players
        /// </summary>
        /// <param name="playerToDelete"></param>
        /// <returns></returns>
        public void DeleteForPlayer(Guid playerToDelete)
        {
            // Multi-table DELETE that removes only CoreZoneLoops rows, namely the loops of every
            // zone with a CoreZoneLayout row for this player; the layout rows stay, and since
            // loops belong to zones, a zone also placed in another player's layout loses its loops
            // for that player too.
            ProcessNonQueryByID(playerToDelete, sqlDeletePlayer, "@pid");
        }

        /// <summary>
        /// Deletes for zone.
        /// </summary>
        /// <param name="zoneToDelete">The zone to delete.</param>
        public void DeleteForZone(Guid zoneToDelete)
        {
            Logger.DebugFormat("Entering DeleteForZone in thread {0}", Thread.CurrentThread.ManagedThreadId);
            var stopwatch = new Stopwatch();
            stopwatch.Start();
            // Removes every loop of the zone regardless of player; the logged time also covers
            // waiting for the lock inside ProcessNonQueryByID.
            ProcessNonQueryByID(zoneToDelete, sqlDeleteZone, "@zid");
            stopwatch.Stop();
            Logger.DebugFormat("Leaving DeleteForZone in thread {0}, time elapsed: {1} ms", Thread.CurrentThread.ManagedThreadId, stopwatch.ElapsedMilliseconds);
        }

        /// <summary>
        /// Deletes loop
        /// </summary>
        /// <param name="loopToDelete"></param>
        /// <returns></returns>
        public void Delete(Guid loopToDelete)
        {
            // Removes the loop with this ZoneLoopID; an unknown id is not an error.
            ProcessNonQueryByID(loopToDelete, sqlDelete, "@lid");
        }

        /// <summary>
        /// Copy complete ZoneLayout.
        /// </summary>
        /// <param name="zoneDestination">The destination.</param>
        /// <param name="zoneSource">The source.</param>
        public void CopyFromZone(Guid zoneDestination, Guid zoneSource)
        {
            // The steps must run in this order on the same connection: MySQL keeps a temporary
            // table visible only to the session that created it, both inserts read the old-to-new
            // id mapping from _ZoneLoopIds, and the drop comes last. Each UUID() in that table is
            // drawn once per source loop, so the loops and their spots agree on the new ids.
            // Whether a failing step undoes the earlier ones is up to db.Transaction.
            db.Transaction("Copy from zone", () =>
            {
                // First, create a temporary table with all ZoneLoopID's that exist.
                ProcessNonQueryByID(zoneSource, sqlCreateZoneLoopIds, "@szid");

                // Copy all the ZoneLoops with destination ZoneID using the temporary table
                using (IDbCommand dbcmd = dbconn.CreateCommand())
                {
                    // Each source loop is copied under its mapped newZoneLoopID and the
                    // destination zone id, keeping Start, End, LengthS and both flags; with three
                    // loops in the source zone this inserts three rows under @dzid with three
                    // fresh ids.
                    dbcmd.CommandText = sqlCopyFromZone;
                    Database.AddParam(dbcmd, "@dzid", zoneDestination.ToString());
                    Database.AddParam(dbcmd, "@szid", zoneSource.ToString());
                    // This step calls ExecuteNonQuery directly, so unlike the steps around it
                    // there is no reconnect and retry. The next step copies each spot of the
                    // source zone's loops with a fresh UUID(), points it at the new loop through
                    // the mapping, and keeps BookingID, BundleID, lengths, times, WeekDays and
                    // PlayOrder.
                    dbcmd.ExecuteNonQuery();
                }

                // Second, copy all ZoneLoopSpots with new ZoneLoopId's with all BookingID's and BundleID's
                ProcessNonQueryByID(zoneSource, sqlCopySpotsFromZone, "@szid");

                // Third, drop the temporary table
                ProcessNonQuery(sqlDropZoneIds);
            });
        }

        /// <summary>
        /// Deletes the loops not bound to reels.
        /// </summary>
        /// <param name="playerID">The player identifier.</param>
        public void DeleteLoopsNotBindedToReels(Guid playerID)
        {
            // Deletes loops of zones in this player's layout whose Z is at least 100 and that have
            // no Reels row with ReelRecordID equal to the loop's ZoneLoopID; the LEFT JOIN
            // combined with the IS NULL test is what picks out the unmatched loops. Loops of zones
            // with Z below 100 are kept whatever their reel state.
            ProcessNonQueryByID(playerID, sqlDeleteLoopsNotBindedToReels, "@pid");
        }
    }
}
