/*
 * Reads and writes rows of the CoreDesigns table in MySQL. Each row links a design ID to a bundle
 * and holds its order, URN, duration, checksum, track name and time of addition; the class also
 * reads addition and removal history per bundle. Every public method takes db.lockdb before using
 * the shared connection dbconn, so calls from different threads run one at a time. The private
 * loaders take the same lock again, which works because a C# lock is re-entrant. Player queries
 * run in two steps on one connection: PrepareLoadDesigns rebuilds the temporary table bundlelist,
 * then a grouped select joins it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Reflection;
using Common.Logging;
using DbLayer.Interface;
using DbLayer.DTO;
using Hyena;
using MySql.Data.MySqlClient;
using System.Threading;

namespace CMSMySQLLayer
{
    /// <summary>
    /// db, db.lockdb and dbconn are not declared in this class, so they come from DbBase; all
    /// commands below are created on that one connection.
    /// </summary>
    public class DbDesigns : DbBase, IDbDesigns
    {
        /// <summary>
        /// Reads every design row with no filter, so GetAllDesigns returns the whole table,
        /// including rows whose Added is NULL.
        /// </summary>
        private const string sqlSelectAllDesigns = "SELECT DesignID, BundleID, BundleOrder, URN, DurationMs, Checksum, TrackName, Added from CoreDesigns ";
        /// <summary>
        /// IF EXISTS lets the drop succeed on the first player query of a connection, when
        /// bundlelist has not been created yet.
        /// </summary>
        private const string sqlDropTempBundleList = "DROP TEMPORARY TABLE IF EXISTS bundlelist ";

        private const string sqlSelectAllDesignsByPlayerPrepare = "CREATE TEMPORARY TABLE bundlelist " +
                                                                  "SELECT DISTINCT CoreZoneLoopSpots.BundleID " +
                                                                  "FROM CoreZoneLoopSpots " +
                                                                  "INNER JOIN CoreZoneLoops ON CoreZoneLoopSpots.ZoneLoopID = CoreZoneLoops.ZoneLoopID " +
                                                                  "INNER JOIN CoreZoneLayout ON CoreZoneLoops.ZoneID = CoreZoneLayout.ZoneID " +
                                                                  "INNER JOIN Bundles ON Bundles.BundleID = CoreZoneLoopSpots.BundleID " +
                                                                  "WHERE CoreZoneLayout.PlayerID = @pid AND CoreZoneLoops.End > @old AND Bundles.Archived = 0";

        /// <summary>
        /// Grouping by DesignID returns one row per design even when it sits in several bundles of
        /// the player. MIN picks one bundle, URN, checksum and name (MariaDB has no ANY_VALUE), and MAX takes the
        /// highest order, duration, shuffle flag and addition time. URNs banned for this player, or
        /// for the player's whole client, are left out.
        /// </summary>
        private const string sqlSelectAllDesignsByPlayer = "SELECT " +
                                                                  "`CoreDesigns`.`DesignID`, " +
                                                                  "MIN(`CoreDesigns`.`BundleID`) as BundleID, " + // мы же группируем по DesignID
                                                                  "MAX(BundleOrder) as BundleOrder, " + // считаем что порядок одинаковый в разных бандлах с одинаковым DesignID
                                                                  "MIN(`CoreDesigns`.URN) as URN, " + // мы же группируем по DesignID
                                                                  "MAX(DurationMs) as DurationMs, " + // в идеале тут должны быть одинаковые
                                                                  "MIN(Checksum) as Checksum, " +// мы же группируем по DesignID
                                                                  "MAX(Shuffle) as Shuffle, " +
                                                                  "MIN(TrackName) as TrackName, " + // мы же группируем по DesignID
                                                                  "MAX(Added) as Added " +
                                                   "FROM CoreDesigns " +
                                                   "INNER JOIN bundlelist ON `CoreDesigns`.`BundleID`=`bundlelist`.`BundleID` " +
                                                   "INNER JOIN Bundles ON Bundles.BundleID = CoreDesigns.BundleID " +
                                                   "WHERE URN NOT IN ( " +
                                                                      "SELECT designsbanned.URN " +
                                                                      "FROM designsbanned " +
                                                                      "WHERE designsbanned.PlayerID = @pid " +
                                                                      " UNION  " + 
                                                                      "SELECT designsbannedcommon.URN " +
                                                                      "FROM designsbannedcommon " +
                                                                      "INNER JOIN Players ON designsbannedcommon.ClientID = Players.ClientID  " + 
                                                                      "WHERE Players.PlayerID = @pid) " +
                                                   "GROUP BY `CoreDesigns`.`DesignID` "; // операции группировки здесь в том числе и для дедупликации в DbDesignsSpecial.cs

        /// <summary>
        /// Designs of the bundle behind one zone loop spot. The WHERE on
        /// CoreZoneLoopSpots.ZoneLoopSpotID drops rows where the LEFT JOINs found nothing, so only
        /// that spot's bundle remains.
        /// </summary>
        private const string sqlSelectDesigns = "SELECT DISTINCT DesignID, `CoreDesigns`.`BundleID`, BundleOrder, URN, DurationMs, Checksum, TrackName, Added " +
                                                "from CoreDesigns LEFT JOIN Bundles ON `CoreDesigns`.`BundleID`=`Bundles`.`BundleID` LEFT JOIN CoreZoneLoopSpots ON `CoreZoneLoopSpots`.`BundleID`=`Bundles`.`BundleID` WHERE CoreZoneLoopSpots.ZoneLoopSpotID=@zlsid";

        /// <summary>
        /// Same column list and joins as sqlSelectDesigns, filtered by DesignID instead of by spot.
        /// </summary>
        private const string SqlSelectDesign = "SELECT DISTINCT DesignID, `CoreDesigns`.`BundleID`, BundleOrder, URN, DurationMs, Checksum, TrackName, Added " +
                                                "from CoreDesigns LEFT JOIN Bundles ON `CoreDesigns`.`BundleID`=`Bundles`.`BundleID` LEFT JOIN CoreZoneLoopSpots ON `CoreZoneLoopSpots`.`BundleID`=`Bundles`.`BundleID` WHERE DesignID=@DesignID";

        /// <summary>
        /// Only rows with a non-NULL Added are returned, sorted by BundleOrder and then by URN when
        /// two rows share an order.
        /// </summary>
        private const string sqlSelectDesignsByBundle = "SELECT DISTINCT DesignID, BundleID, BundleOrder, URN, DurationMs, Checksum, TrackName, Added " +
                                                "FROM CoreDesigns " +
                                                "WHERE BundleID=@bid AND CoreDesigns.Added IS NOT NULL " +
                                                "ORDER BY BundleOrder, URN";
        private const string sqlSelectURNbyID = "SELECT URN " +
                                                "FROM CoreDesigns " +
                                                "WHERE DesignID = @did " +
                                                "LIMIT 1";
        /// <summary>
        /// LIMIT 1 without ORDER BY returns one arbitrary row when several designs share a
        /// checksum; the same holds for the URN lookup below.
        /// </summary>
        private const string sqlSelectDesignByHash = "SELECT DesignID, BundleID, BundleOrder, URN, DurationMs, Checksum, TrackName, Added from CoreDesigns WHERE Checksum = @hash LIMIT 1";

        private const string sqlSelectDesignByURN = "SELECT DesignID, BundleID, BundleOrder, URN, DurationMs, Checksum, TrackName, Added from CoreDesigns WHERE URN = @urn LIMIT 1";

        private const string SqlSelectDesignsInList = "SELECT DISTINCT DesignID, BundleID, BundleOrder, URN, DurationMs, Checksum, TrackName, Added " +
                                                 "from CoreDesigns " +
                                                 "WHERE DesignID IN @list";

        /// <summary>
        /// {0} is a composite-format slot that GetDesignsPlayLogData fills with the URN text, so
        /// the value sits inside the SQL string rather than in a parameter.
        /// </summary>
        private const string SqlSelectDesignsPlayLogByURN = "SELECT URN, DurationMs, TrackName " +
                                                           "from CoreDesigns WHERE URN = '{0}' LIMIT 1";

        /// <summary>
        /// GetDesigns-style tuples of numbered parameters are appended to this prefix by
        /// BatchInsert. IGNORE makes MySQL skip rows that would break a unique key instead of
        /// failing the whole statement.
        /// </summary>
        private const string sqlInsertDesignBatchBegin = "INSERT IGNORE INTO CoreDesigns (DesignID, BundleID, BundleOrder, URN, DurationMs, Checksum, TrackName) VALUES ";
        /// <summary>
        /// On a duplicate key the existing row has every column except DesignID overwritten with
        /// the new values; IGNORE turns other row errors into warnings.
        /// </summary>
        private const string sqlInsertDesign = "INSERT IGNORE INTO CoreDesigns (DesignID, BundleID, BundleOrder, URN, DurationMs, Checksum, TrackName) "
            + "VALUES (@DesignID, @BundleID, @BundleOrder, @URN, @DurationMs, @Checksum, @TrackName) "
            + "ON DUPLICATE KEY UPDATE "
            + "BundleID = @BundleID, BundleOrder = @BundleOrder, "
            + "URN = @URN, DurationMs = @DurationMs, "
            + "Checksum = @Checksum, TrackName = @TrackName";
        private const string sqlUpdateDesignURN = "UPDATE CoreDesigns SET URN = @URN WHERE DesignID = @DesignID";

        /// <summary>
        /// UpdateOrder appends literal (DesignID, BundleID, BundleOrder) tuples here. With the
        /// suffix below, a row whose key exists only gets its BundleOrder changed; a tuple matching
        /// no row inserts a new row holding just these three columns.
        /// </summary>
        private const string sqlMassUpdateOrderBegin = "INSERT INTO CoreDesigns (DesignID, BundleID, BundleOrder) VALUES ";
        private const string sqlMassUpdateOrderEnd = " ON DUPLICATE KEY UPDATE BundleOrder = VALUES(BundleOrder)";

        private const string sqlDeleteDesign = "DELETE FROM CoreDesigns WHERE DesignID = @DesignID AND BundleID = @BundleID";
        /// <summary>
        /// Deletes the num rows of the bundle with the oldest Added values; num = 0 deletes
        /// nothing.
        /// </summary>
        private const string sqlDeleteOldDesign = "DELETE FROM CoreDesigns WHERE BundleID = @BundleID ORDER BY Added ASC LIMIT @num";
        private const string SqlDeleteDesignByUrn = "DELETE FROM CoreDesigns WHERE URN = @URN AND BundleID = @BundleID";

        private const string SqlDeleteDesignInGeneratedBundlesByUrn = "DELETE FROM CoreDesigns where CoreDesigns.DesignID in (SELECT DesignID from (SELECT DISTINCT DesignID FROM Bundles LEFT JOIN PlaylistExt on PlaylistExt.PlaylistID = Bundles.BasePlaylistID LEFT JOIN CoreDesigns on CoreDesigns.BundleID = Bundles.BundleID WHERE PlaylistExt.BundleID = @BaseBundleID and CoreDesigns.URN = @URN) x)";

        /// <summary>
        /// Matching on both the design and its current bundle moves only that one placement; copies
        /// of the design in other bundles keep their BundleID.
        /// </summary>
        private const string sqlUpdateBundle = "UPDATE CoreDesigns SET BundleID = @newBundleID WHERE DesignID = @DesignID AND BundleID = @oldBundleID";

        /// <summary>
        /// Removals are read from the archive table coredesigns_archive. DATE_ADD on CURDATE counts
        /// one year back from midnight today, not from the current time.
        /// </summary>
        private const string sqlRemovedTracksHistoryByBundle = "SELECT URN, Removed " +
                                                  "FROM coredesigns_archive " +
                                                  "WHERE BundleID = @bid AND Removed > DATE_ADD(CURDATE(), INTERVAL -1 YEAR)";

        private const string sqlAddedTracksHistoryByBundle = "SELECT URN, Added " +
                                                              "FROM CoreDesigns " +
                                                              "WHERE BundleID = @bid AND Added > DATE_ADD(CURDATE(), INTERVAL -1 YEAR)";

        /// <summary>
        /// MAX without GROUP BY always yields exactly one row, with NULL Added when the bundle has
        /// no designs.
        /// </summary>
        private const string SqlGetMaxDesignAdditionDate = "select max(Added) as Added " +
                                                      "from coredesigns " +
                                                      "where coredesigns.BundleID = @bid";

        /// <summary>
        /// Logger is named after the declaring type found through reflection, so log lines carry
        /// this class name.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);


        public DbDesigns(Database db) : base(db)
        {

        }

        /// <summary>
        /// Materialises the rows with ToList inside the using block, because LoadDesignData is lazy
        /// and the command it reads from is disposed when the block ends.
        /// </summary>
        public IEnumerable<DesignData> GetAllDesigns()
        {
            lock (db.lockdb)
            {
                using (IDbCommand dbcmd = dbconn.CreateCommand())
                {
                    return LoadDesignData(sqlSelectAllDesigns, dbcmd).ToList();
                }
            }
        }

        /// <summary>
        /// An iterator: nothing, not even the empty check or the lock, runs until the caller starts
        /// enumerating. The lock then stays held until the enumeration finishes or the enumerator
        /// is disposed.
        /// </summary>
        public IEnumerable<DesignData> GetDesigns(IEnumerable<Guid> designsId)
        {
            // Reuses the array when the input already is one, so designsId is enumerated at most
            // once.
            var designs = designsId as Guid[] ?? designsId.ToArray();

            if (!designs.Any())
                yield break;

            lock (db.lockdb)
            {
                using (IDbCommand dbcmd = dbconn.CreateCommand())
                {
                    // Guid.ToString gives the hyphenated form, so two IDs become
                    // ('a1b2…-…','c3d4…-…'); duplicates in the input only repeat an entry in the
                    // IN list.
                    var list = $"({string.Join(",", designs.Select(x => "'" + x + "'"))})";
                    dbcmd.CommandText = SqlSelectDesignsInList.Replace("@list",list);

                    using (var row = TryExecuteReader(dbcmd))
                        while (row.Read())
                            yield return ReadDesignData(row);
                }
            }
        }

        /// <summary>
        /// Sends one UNION query for all URNs. A URN with no row gives no output, and UNION removes
        /// identical rows, so the result can be shorter than urns and its order is not tied to the
        /// input.
        /// </summary>
        public IEnumerable<DesignPlayLogData> GetDesignsPlayLogData(IList<Guid> urns)
        {
            if(!urns.Any())
                yield break;

            lock (db.lockdb)
            {
                using (IDbCommand dbcmd = dbconn.CreateCommand())
                {
                    StringBuilder sbCommandText = new StringBuilder();
                    int count = urns.Count;

                    for (int i = 0; i < count; i++)
                    {
                        // The inner Format wraps the whole SELECT in parentheses; MySQL needs them
                        // for a LIMIT inside a UNION member. AppendFormat then puts urns[i] into
                        // {0}.
                        sbCommandText.AppendFormat(string.Format("({0})", SqlSelectDesignsPlayLogByURN), urns[i]);
                        
                        // UNION goes between members only. For two URNs the text is (SELECT …
                        // '1st' LIMIT 1), a newline, UNION, then (SELECT … '2nd' LIMIT 1).
                        if(i != count - 1)
                        {
                            sbCommandText.Append(Environment.NewLine);
                            sbCommandText.AppendLine("UNION");
                        }
                    }

                    dbcmd.CommandText = sbCommandText.ToString();

                    using (var row = TryExecuteReader(dbcmd))
                    {
                        while (row.Read())
                        {
                            var designPlayLogData = new DesignPlayLogData
                                                        {
                                                            DurationMs = Database.GetLong(row, true, "DurationMs"),
                                                            URN = Database.GetGuid(row, true, "URN"),
                                                            TrackName = Database.GetString(row, true, "TrackName")
                                                        };

                            yield return designPlayLogData;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns bare Design objects without TrackName or Added, one per DesignID, since the
        /// select groups by DesignID.
        /// </summary>
        public IEnumerable<Design> GetDesignsByPlayer(Guid playerID)
        {
            lock (db.lockdb)
            {
                // Loops whose End is not later than this value, one day before now, leave their
                // bundles out of bundlelist.
                long tooOld = DateTimeUtil.FromDateTime(DateTime.Now.Subtract(TimeSpan.FromDays(1)));
                // Runs under the lock taken above, so no other call can drop or refill bundlelist
                // between its creation and the select below.
                PrepareLoadDesigns(playerID, sqlSelectAllDesignsByPlayerPrepare, tooOld);
                // prepare select
                using (IDbCommand dbcmdTWO = dbconn.CreateCommand())
                {
                    Database.AddParam(dbcmdTWO, "@pid", playerID.ToString());
                    Database.AddParam(dbcmdTWO, "@old", tooOld);

                    // LoadDesigns is an iterator and takes db.lockdb again; ToList runs it here,
                    // inside this lock, which is re-entrant.
                    return LoadDesigns(sqlSelectAllDesignsByPlayer, dbcmdTWO).ToList();
                }
            }
        }

        /// <summary>
        /// Same two steps as GetDesignsByPlayer, but rows are mapped by ReadDesignData, so
        /// TrackName and Added are filled as well.
        /// </summary>
        public IEnumerable<DesignData> GetDesignsDataByPlayer(Guid playerID)
        {
            lock (db.lockdb)
            {
                long tooOld = DateTimeUtil.FromDateTime(DateTime.Now.Subtract(TimeSpan.FromDays(1)));
                PrepareLoadDesigns(playerID, sqlSelectAllDesignsByPlayerPrepare, tooOld);
                
                // prepare select
                using (IDbCommand dbcmdTWO = dbconn.CreateCommand())
                {
                    Database.AddParam(dbcmdTWO, "@pid", playerID.ToString());
                    Database.AddParam(dbcmdTWO, "@old", tooOld);

                    return LoadDesignData(sqlSelectAllDesignsByPlayer, dbcmdTWO).ToList();
                }
            }
        }

        /// <summary>
        /// Takes no lock of its own, so a caller must already hold db.lockdb and keep holding it
        /// until the select that joins bundlelist has read its rows. Each call replaces the table
        /// of the previous call.
        /// </summary>
        private void PrepareLoadDesigns(Guid playerID, string createSelect, long tooOld = 0)
        {
            // drop prev temp table IF exists
            using (IDbCommand dbcmdONE = dbconn.CreateCommand())
            {
                dbcmdONE.CommandText = sqlDropTempBundleList;
                TryExecuteNonQuery(dbcmdONE);
            }
            // create temp table
            using (IDbCommand dbcmdTWO = dbconn.CreateCommand())
            {
                Database.AddParam(dbcmdTWO, "@pid", playerID.ToString());
                Database.AddParam(dbcmdTWO, "@old", tooOld);
                dbcmdTWO.CommandText = createSelect;

                // The @old value is applied here; with the default tooOld of 0 every loop whose
                // End is above 0 passes the filter.
                TryExecuteNonQuery(dbcmdTWO);
            }
        }

        public IEnumerable<DesignData> GetDesigns(Guid zoneLoopSpotID)
        {
            lock (db.lockdb)
            {
                using (IDbCommand dbcmd = dbconn.CreateCommand())
                {
                    Database.AddParam(dbcmd, "@zlsid", zoneLoopSpotID.ToString());
                    return LoadDesignData(sqlSelectDesigns, dbcmd).ToList();
                }
            }
        }
        
        /// <summary>
        /// Returns the URN of the first row found for the ID, as a string cast from the scalar
        /// result.
        /// </summary>
        public string GetURN(Guid DesignID)
        {
            lock (db.lockdb)
            {
                using (IDbCommand dbcmd = dbconn.CreateCommand())
                {
                    dbcmd.CommandText = sqlSelectURNbyID;
                    Database.AddParam(dbcmd, "@did", DesignID.ToString());

                    return (string)TryExecuteScalar(dbcmd);
                }
            }
        }

        /// <summary>
        /// Returns the first matching row, or null when the reader has no row; the return inside
        /// the using blocks disposes the reader and command first.
        /// </summary>
        public DesignData GetDesignByHash(string fileHash)
        {
            lock (db.lockdb)
            {
                using (IDbCommand dbcmd = dbconn.CreateCommand())
                {
                    dbcmd.CommandText = sqlSelectDesignByHash;
                    Database.AddParam(dbcmd, "@hash", fileHash);

                    using (var row = TryExecuteReader(dbcmd))
                    {
                        if (row.Read())
                        {
                            return ReadDesignData(row);
                        }
                    }
                }
            }

            return null;
        }

        public DesignData GetDesignByURN(string urn)
        {
            lock (db.lockdb)
            {
                using (IDbCommand dbcmd = dbconn.CreateCommand())
                {
                    dbcmd.CommandText = sqlSelectDesignByURN;
                    Database.AddParam(dbcmd, "@urn", urn);

                    using (var row = TryExecuteReader(dbcmd))
                    {
                        if (row.Read())
                        {
                            return ReadDesignData(row);
                        }
                    }
                }
            }

            return null;
        }
        
        /// <summary>
        /// Called with the bundle ID; the order of the result comes from the ORDER BY in
        /// sqlSelectDesignsByBundle.
        /// </summary>
        public IEnumerable<DesignData> GetDesignsByBundle(Guid BundleID)
        {
            lock (db.lockdb)
            {
                using (IDbCommand dbcmd = dbconn.CreateCommand())
                {
                    Database.AddParam(dbcmd, "@bid", BundleID.ToString());
                    return LoadDesignData(sqlSelectDesignsByBundle, dbcmd).ToList();
                }
            }
        }

        public IEnumerable<KeyValuePair<Guid, DateTime>> GetPlaylistDeletionHistoryByBundle(Guid playlistId)
        {
            lock (db.lockdb)
            {
                using (IDbCommand dbcmd = dbconn.CreateCommand())
                {
                    dbcmd.CommandText = sqlRemovedTracksHistoryByBundle;
                    Database.AddParam(dbcmd, "@bid", playlistId.ToString());

                    using (var row = TryExecuteReader(dbcmd))
                        while (row.Read())
                        {
                            Guid designGuid;
                            // URNs that do not parse as a Guid (tracks added from files) are
                            // skipped, here and in the addition history below.
                            if (Guid.TryParse(Database.GetString(row, true, "URN"), out designGuid))
                                yield return new KeyValuePair<Guid, DateTime>(
                                    designGuid, Database.GetDateTime(row, true, "Removed"));
                        }
                }
            }
        }

        /// <summary>
        /// Mirrors the removal history but reads CoreDesigns itself, so only designs still in the
        /// bundle and added in the last year appear.
        /// </summary>
        public IEnumerable<KeyValuePair<Guid, DateTime>> GetPlaylistAdditionHistoryByBundle(Guid playlistId)
        {
            lock (db.lockdb)
            {
                using (IDbCommand dbcmd = dbconn.CreateCommand())
                {
                    dbcmd.CommandText = sqlAddedTracksHistoryByBundle;
                    Database.AddParam(dbcmd, "@bid", playlistId.ToString());

                    using (var row = TryExecuteReader(dbcmd))
                        while (row.Read())
                        {
                            Guid designGuid;
                            if (Guid.TryParse(Database.GetString(row, true, "URN"), out designGuid))
                                yield return new KeyValuePair<Guid, DateTime>(designGuid, Database.GetDateTime(row, true, "Added"));
                        }
                }
            }
        }

        public void BatchInsert(IEnumerable<DesignData> designs)
        {
            Logger.DebugFormat("Entering BatchInsert in thread {0}", Thread.CurrentThread.ManagedThreadId);
            var watch = new System.Diagnostics.Stopwatch();

            int num = 0;
            watch.Start();
            lock (db.lockdb)
            {
                using (IDbCommand dbcmd = dbconn.CreateCommand())
                {
                    StringBuilder sb = new StringBuilder(sqlInsertDesignBatchBegin);
                    foreach (DesignData design in designs)
                    {
                        // Pre-increment makes the first design use suffix 1, and keeps each
                        // parameter name unique within the command.
                        sb.AppendFormat("(@DesignID{0}", ++num);
                        dbcmd.Parameters.Add(new MySqlParameter("@DesignID" + num, MySqlDbType.String) { Value = design.Design.DesignID.ToString() });
                        sb.AppendFormat(",@BundleID{0}", num);
                        dbcmd.Parameters.Add(new MySqlParameter("@BundleID" + num, MySqlDbType.String) { Value = design.Design.BundleID.ToString() });
                        sb.AppendFormat(",@BundleOrder{0}", num);
                        dbcmd.Parameters.Add(new MySqlParameter("@BundleOrder" + num, MySqlDbType.Int32) { Value = design.Design.BundleOrder });
                        sb.AppendFormat(",@URN{0}", num);
                        // URNs are stored with forward slashes; the readers apply the same
                        // replacement, so both spellings end up equal.
                        dbcmd.Parameters.Add(new MySqlParameter("@URN" + num, MySqlDbType.String) { Value = design.Design.URN.Replace('\\', '/') });
                        sb.AppendFormat(",@DurationMs{0}", num);
                        dbcmd.Parameters.Add(new MySqlParameter("@DurationMs" + num, MySqlDbType.Int32) { Value = design.Design.DurationMs });
                        sb.AppendFormat(",@Checksum{0}", num);
                        dbcmd.Parameters.Add(new MySqlParameter("@Checksum" + num, MySqlDbType.String) { Value = design.Design.Checksum });
                        // Every tuple ends with "),", so the statement always ends in a comma when
                        // at least one design was added.
                        sb.AppendFormat(",@TrackName{0}),", num);
                        dbcmd.Parameters.Add(new MySqlParameter("@TrackName" + num, MySqlDbType.String) { Value = design.TrackName });
                    }
                    // Turns the final comma into ';'. For an empty input the last char is the
                    // trailing space of the prefix, which this replace leaves alone.
                    sb.Replace(',', ';', sb.Length - 1, 1); // last char in query is ';'
                    string query = sb.ToString();
                    Logger.TraceFormat("Batch Insert query: {0}", query);
                    // No tuple was appended, so the text is still just the prefix. The early
                    // return leaves the lock and using blocks normally but skips the timing log
                    // below.
                    if (query.Length == sqlInsertDesignBatchBegin.Length)
                    {
                        Logger.Warn("BatchInsert for empty list (NOT ERROR), skipping");
                        return;
                    }
                    dbcmd.CommandText = query;
                    TryExecuteNonQuery(dbcmd);
                }
            }
            watch.Stop();
            Logger.DebugFormat("Leaving BatchInsert in thread {0}, time elapsed: {1} ms", Thread.CurrentThread.ManagedThreadId, watch.ElapsedMilliseconds);
        }

        /// <summary>
        /// Writes one design as a single upsert; numeric fields are passed as strings and the URN
        /// gets the same slash replacement as in BatchInsert.
        /// </summary>
        public void Insert(DesignData design)
        {
            Logger.DebugFormat("Entering Insert in thread {0}", Thread.CurrentThread.ManagedThreadId);
            var watch = new System.Diagnostics.Stopwatch();
            watch.Start();
            lock (db.lockdb)
            {
                using (IDbCommand dbcmd = dbconn.CreateCommand())
                {
                    dbcmd.CommandText = sqlInsertDesign;
                    Database.AddParam(dbcmd, "@DesignID", design.Design.DesignID.ToString());
                    Database.AddParam(dbcmd, "@BundleID", design.Design.BundleID.ToString());
                    Database.AddParam(dbcmd, "@BundleOrder", design.Design.BundleOrder.ToString());
                    Database.AddParam(dbcmd, "@URN", design.Design.URN.Replace('\\', '/'));
                    Database.AddParam(dbcmd, "@DurationMs", design.Design.DurationMs.ToString());
                    Database.AddParam(dbcmd, "@Checksum", design.Design.Checksum);
                    Database.AddParam(dbcmd, "@TrackName", design.TrackName);

                    TryExecuteNonQuery(dbcmd);
                }
            }
            watch.Stop();
            Logger.DebugFormat("Leaving Insert in thread {0}, time elapsed: {1} ms", Thread.CurrentThread.ManagedThreadId, watch.ElapsedMilliseconds);
        }

        /// <summary>
        /// design.BundleID must be the bundle the row is in now; if no row matches that pair, the
        /// UPDATE changes nothing.
        /// </summary>
        public void UpdateBundle(DesignData design, Guid newBundle)
        {
            lock (db.lockdb)
            {
                using (IDbCommand dbcmd = dbconn.CreateCommand())
                {
                    dbcmd.CommandText = sqlUpdateBundle;
                    Database.AddParam(dbcmd, "@DesignID", design.DesignID.ToString());
                    Database.AddParam(dbcmd, "@oldBundleID", design.BundleID.ToString());
                    Database.AddParam(dbcmd, "@newBundleID", newBundle.ToString());

                    TryExecuteNonQuery(dbcmd);
                }
            }
        }

        /// <summary>
        /// listToUpdate must hold at least one item, because First() is called on it. The SQL text
        /// is built before the lock is taken, so only the execution waits for other threads.
        /// </summary>
        public void UpdateOrder(List<DesignData> listToUpdate)
        {
            StringBuilder sql = new StringBuilder(sqlMassUpdateOrderBegin);
            // Aggregate is seeded with the first tuple and appends ", ( … )" for each later item;
            // three designs give ( 'd1', 'b1', 1 ), ( 'd2', 'b2', 2 ), ( 'd3', 'b3', 3 ).
            listToUpdate.Skip(1).Aggregate(sql.AppendFormat("( '{0}', '{1}', {2} )", listToUpdate.First().DesignID, listToUpdate.First().BundleID, listToUpdate.First().BundleOrder),
                                           (f, design) => f.AppendFormat(", ( '{0}', '{1}', {2} )", design.DesignID, design.BundleID, design.BundleOrder));
            sql.Append(sqlMassUpdateOrderEnd);

            lock (db.lockdb)
            {
                using (IDbCommand dbcmd = dbconn.CreateCommand())
                {
                    dbcmd.CommandText = sql.ToString();

                    TryExecuteNonQuery(dbcmd);
                }
            }
        }

        /// <summary>
        /// Removes the design only from the bundle it is recorded in; copies in other bundles stay.
        /// </summary>
        public void DeleteDesign(DesignData design)
        {
            lock (db.lockdb)
            {
                using (IDbCommand dbcmd = dbconn.CreateCommand())
                {
                    dbcmd.CommandText = sqlDeleteDesign;
                    Database.AddParam(dbcmd, "@DesignID", design.DesignID.ToString());
                    Database.AddParam(dbcmd, "@BundleID", design.BundleID.ToString());

                    TryExecuteNonQuery(dbcmd);
                }
            }
        }

        /// <summary>
        /// Passes the Guid and uint straight to AddParam; the LIMIT uses num as the row count.
        /// </summary>
        public void DeleteOldDesigns(Guid bundleID, uint num)
        {
            lock (db.lockdb)
            {
                using (IDbCommand dbcmd = dbconn.CreateCommand())
                {
                    dbcmd.CommandText = sqlDeleteOldDesign;
                    Database.AddParam(dbcmd, "@BundleID", bundleID);
                    Database.AddParam(dbcmd, "@num", num);

                    TryExecuteNonQuery(dbcmd);
                }
            }
        }

        /// <summary>
        /// Deletes by URN in the given bundle only, using the same statement as the first step of
        /// DeleteDesignByUrn.
        /// </summary>
        public void DeleteSingleDesignByUrn(Guid bundleId, Guid urn)
        {
            lock (db.lockdb)
            {
                using (IDbCommand dbcmd = dbconn.CreateCommand())
                {
                    dbcmd.CommandText = DbDesigns.SqlDeleteDesignByUrn;
                    Database.AddParam(dbcmd, "@URN", urn.ToString());
                    Database.AddParam(dbcmd, "@BundleID", bundleId.ToString());

                    TryExecuteNonQuery(dbcmd);
                }
            }
        }

        /// <summary>
        /// Runs two deletes under one lock: first in the base bundle, then in every bundle built on
        /// it, so no other call can run in between.
        /// </summary>
        public void DeleteDesignByUrn(Guid bundleId, Guid urn)
        {
            lock (db.lockdb)
            {
                using (IDbCommand dbcmd = dbconn.CreateCommand())
                {
                    dbcmd.CommandText = DbDesigns.SqlDeleteDesignByUrn;
                    Database.AddParam(dbcmd, "@URN", urn.ToString());
                    Database.AddParam(dbcmd, "@BundleID", bundleId.ToString());

                    TryExecuteNonQuery(dbcmd);
                }

                using (IDbCommand dbcmd = dbconn.CreateCommand())
                {
                    dbcmd.CommandText = DbDesigns.SqlDeleteDesignInGeneratedBundlesByUrn;
                    Database.AddParam(dbcmd, "@URN", urn.ToString());
                    Database.AddParam(dbcmd, "@BaseBundleID", bundleId.ToString());

                    TryExecuteNonQuery(dbcmd);
                }
            }
        }

        /// <summary>
        /// Lazy: the lock, the command text and the reader are set up only on enumeration. dbcmd
        /// must still be undisposed at that time, which is why every caller calls ToList inside its
        /// using block.
        /// </summary>
        private IEnumerable<DesignData> LoadDesignData(string command, IDbCommand dbcmd)
        {
            lock (db.lockdb)
            {
                dbcmd.CommandText = command;
                using (var row = TryExecuteReader(dbcmd))
                    while (row.Read())
                        yield return ReadDesignData(row);
            }
        }

        /// <summary>
        /// Lazy like LoadDesignData and maps the same columns as LoadDesign, yielding Design
        /// objects without TrackName or Added.
        /// </summary>
        private IEnumerable<Design> LoadDesigns(string command, IDbCommand dbcmd)
        {
            lock (db.lockdb)
            {
                dbcmd.CommandText = command;

                using (var row = TryExecuteReader(dbcmd))
                {
                    while (row.Read())
                    {
                        var design = new Design
                        {
                            DesignID = Database.GetGuid(row, true, "DesignID"),
                            BundleID = Database.GetGuid(row, true, "BundleID"),
                            BundleOrder = Database.GetInt(row, true, "BundleOrder"),
                            Checksum = Database.GetString(row, true, "Checksum"),
                            DurationMs = Database.GetInt(row, true, "DurationMs"),
                            URN = Database.GetString(row, true, "URN").Replace('\\', '/') };

                        yield return design;
                    }
                }
            }
        }

        /// <summary>
        /// Overwrites the URN of every row with this DesignID, in whatever bundles it sits.
        /// </summary>
        public void UpdateURN(Design design)
        {
            lock (db.lockdb)
            {
                using (IDbCommand dbcmd = dbconn.CreateCommand())
                {
                    dbcmd.CommandText = sqlUpdateDesignURN;
                    Database.AddParam(dbcmd, "@DesignID", design.DesignID.ToString());
                    Database.AddParam(dbcmd, "@URN", design.URN);

                    TryExecuteNonQuery(dbcmd);
                }
            }
        }

        /// <summary>
        /// Reads the six Design columns from the current reader row; the URN gets backslashes
        /// replaced by forward slashes, matching how Insert and BatchInsert store it.
        /// </summary>
        private static Design LoadDesign(IDataReader row)
        {
            var design = new Design
            {
                DesignID = Database.GetGuid(row, true, "DesignID"),
                BundleID = Database.GetGuid(row, true, "BundleID"),
                BundleOrder = Database.GetInt(row, true, "BundleOrder"),
                Checksum = Database.GetString(row, true, "Checksum"),
                DurationMs = Database.GetInt(row, true, "DurationMs"),
                URN = Database.GetString(row, true, "URN").Replace('\\', '/')
            };

            return design;
        }

        /// <summary>
        /// Builds the Design part with LoadDesign and adds TrackName and Added. The row must
        /// contain every column LoadDesign reads.
        /// </summary>
        private static DesignData ReadDesignData(IDataReader row)
        {
            var designData = new DesignData()
            {
                Design = LoadDesign(row),
                TrackName = Database.GetString(row, true, "TrackName"),
                Added = Database.GetDateTime(row, true, "Added")
            };
            // If reading Removed throws IndexOutOfRangeException, Removed becomes
            // DateTime.MaxValue. None of the SELECTs in this class list a Removed column.
            try
            {
                designData.Removed = Database.GetDateTime(row, true, "Removed");
            }
            catch (IndexOutOfRangeException)
            {
                designData.Removed = DateTime.MaxValue;
            }
            return designData;
        }

        /// <summary>
        /// The aggregate query always yields one row, so the null at the end is reached only if
        /// Read fails. For a bundle with no designs, Added is NULL, and the value returned is
        /// whatever Database.GetDateTime makes of NULL.
        /// </summary>
        public DateTime? LastAddedDesignDate(Guid bundleId)
        {
            lock (db.lockdb)
            {
                using (IDbCommand dbcmd = dbconn.CreateCommand())
                {
                    dbcmd.CommandText = DbDesigns.SqlGetMaxDesignAdditionDate;
                    Database.AddParam(dbcmd, "@bid", bundleId);

                    using (var row = TryExecuteReader(dbcmd))
                        if (row.Read())
                            return Database.GetDateTime(row, true, "Added");
                }
            }
            return null;
        }
    }
}
