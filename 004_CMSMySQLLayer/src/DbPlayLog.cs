/*
 * Reads and writes the CorePlayLog table of played entries per player, and also lists bundles and
 * maintains the table's keys. Each method takes a fresh command from the shared dbconn while
 * holding db.lockdb, so statements on that one connection never interleave. Writes are either a
 * batched multi-row INSERT IGNORE or UPDATEs that rewrite the DesignID column for one player.
 * Reads either stream rows through iterators or fill a list inside the lock and return it after
 * the lock is released. An iterator takes the lock only when enumeration begins and keeps it until
 * enumeration ends or the enumerator is disposed. DropKeys and AddKeys form a pair, because the
 * keys AddKeys creates must not already exist.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using DbLayer.DTO;
using DbLayer.Interface;

namespace CMSMySQLLayer
{
    public class DbPlayLog : DbBase, IDbPlayLog
    {
        /// <summary>
        /// Header of the batch insert. INSERT IGNORE makes MySQL skip any row that would duplicate
        /// an existing primary or unique key, instead of failing the whole statement.
        /// </summary>
        private const string SqlInsertBegin = "INSERT IGNORE INTO `CMSos`.`CorePlayLog` (`PlayerID`, `BundleID`, `URN`, `Played`) VALUES ";
        private const string SqlInsertDataFormat = "(@playerID, '{0}', '{1}', {2}),";
        private const string SqlInsertEnd = "";
        /// <summary>
        /// Unlike the other selects, this one spans all players and drops rows that have no bundle.
        /// </summary>
        private const string SqlSelectAllPlayLogData = "SELECT PlayerID, BundleID, URN, Played FROM CorePlayLog WHERE NOT BundleID IS NULL ";
        private const string SqlSelectPlayLogData = "SELECT PlayerID, BundleID, URN, Played FROM CorePlayLog WHERE (BundleID=@bid) AND (PlayerID=@pid) ORDER BY Played DESC";
        /// <summary>
        /// {0} is "" for ascending or "DESC", {1} is the offset and {2} the row count of MySQL's
        /// LIMIT offset, count. The three variants below add a lower bound, an upper bound or an
        /// inclusive BETWEEN range on Played.
        /// </summary>
        private const string SqlSelectPlayLogDataLimit = "SELECT PlayerID, BundleID, URN, Played FROM CorePlayLog WHERE (PlayerID=@pid) ORDER BY Played {0} LIMIT {1}, {2}";
        private const string SqlSelectPlayLogDataFromPlayedLimit = "SELECT PlayerID, BundleID, URN, Played FROM CorePlayLog WHERE (PlayerID=@pid) AND (Played > @fromPlayed) ORDER BY Played {0} LIMIT {1}, {2}";
        private const string SqlSelectPlayLogDataToPlayedLimit = "SELECT PlayerID, BundleID, URN, Played FROM CorePlayLog WHERE (PlayerID=@pid) AND (Played < @toPlayed) ORDER BY Played {0} LIMIT {1}, {2}";
        private const string SqlSelectPlayLogDataBetweenPlayedLimit = "SELECT PlayerID, BundleID, URN, Played FROM CorePlayLog WHERE (PlayerID=@pid) AND (Played BETWEEN @fromPlayed AND @toPlayed) ORDER BY Played {0} LIMIT {1}, {2}";
        /// <summary>
        /// IsReel = 0 is part of the ON clause, so a reel bundle still yields its play rows, just
        /// with the Bundles side empty. CoreDesigns is matched by URN.
        /// </summary>
        private const string SqlSelectPlayLogFromDateRange = "SELECT DISTINCT CorePlayLog.URN as URN,DurationMs, Played, Name, IsReel, CorePlayLog.BundleID  FROM CorePlayLog LEFT JOIN Bundles ON ((Bundles.BundleID = CorePlayLog.BundleID) and IsReel = 0) LEFT JOIN CoreDesigns ON CorePlayLog.URN = CoreDesigns.URN WHERE (Played BETWEEN @dateFrom AND @dateTo) AND (PlayerID=@pid)";
        private const string SqlSelectPlayLogArchiveFromDate = "SELECT DISTINCT URN, Played FROM CorePlayLog WHERE (Played >= @played) AND (PlayerID=@pid) ORDER BY Played LIMIT {0}, {1}";
        private const string SqlSelectPlayLogBundles = "SELECT DISTINCT Bundles.BundleID, Bundles.Name, Bundles.Shuffle, Bundles.Archived FROM Bundles WHERE (Bundles.IsReel = @isreel)   AND ((Bundles.Archived = 0) OR (@archived)); ";
        /// <summary>
        /// For each player, counts the play entries that mention the bundle. The LEFT JOIN keeps
        /// players that are missing from Players, with no name.
        /// </summary>
        private const string SqlSelectPlayers = "SELECT CorePlayLog.PlayerID, Players.Name, count(Played) as LogCount FROM CorePlayLog LEFT JOIN Players ON Players.PlayerID=CorePlayLog.PlayerID WHERE CorePlayLog.BundleID=@bid GROUP BY CorePlayLog.PlayerID";
        private const string SqlGetLastPlaytime = "SELECT MAX(Played) FROM `CMSos`.`CorePlayLog` WHERE PlayerID=@playerID";
        private const string SqlDeleteOldPlaylog = "DELETE FROM CorePlayLog WHERE Played < @playedTooOld";
        /// <summary>
        /// Drops the primary key and three secondary keys in one statement; SqlAddKey1 to
        /// SqlAddKey4 recreate keys with the same names.
        /// </summary>
        private const string SqlDropKeys = "ALTER TABLE CorePlayLog DROP PRIMARY KEY, DROP KEY fk_CorePlayLog_Players, DROP KEY idx_Played, DROP KEY idx_designid";
        private const string SqlAddKey1 = "ALTER TABLE `CorePlayLog` ADD PRIMARY KEY (`PlayerID`,`DesignID`,`BookingID`,`Played`)";
        private const string SqlAddKey2 = "ALTER TABLE `CorePlayLog` ADD KEY `fk_CorePlayLog_Players` (`PlayerID`)";
        private const string SqlAddKey3 = "ALTER TABLE `CorePlayLog` ADD KEY `idx_Played` (`Played`)";
        private const string SqlAddKey4 = "ALTER TABLE `CorePlayLog` ADD KEY `idx_designid` (`DesignID`) ";
        /// <summary>
        /// Sets a new DesignID on one player's rows that carry a given DesignID; all three values
        /// are bound parameters.
        /// </summary>
        private const string SqlBackupUrn = "UPDATE CorePlayLog SET DesignID=@newId WHERE (PlayerID=@PlayerID AND DesignID=@DesignID)";
        private const string SqlBackupMultipleUrnsHeader = "UPDATE IGNORE CorePlayLog SET DesignID=CASE DesignID ";
        private const string SqlBackupMultipleUrnsBodyTemplate = "WHEN @old THEN @new";
        private const string SqlBackupMultipleUrnsFooter = "END WHERE (PlayerID=@PlayerID AND DesignID IN (@designID))";

        public DbPlayLog(Database db)
            : base(db)
        {
        }

        public void SetUrnAsDesignId(Guid playerId, Dictionary<Guid, Guid> values)
        {
            // An empty dictionary would produce a CASE with no WHEN and an empty IN list, which is
            // not valid SQL, so nothing is sent.
            if (!values.Any())
                return;

            lock (db.lockdb)
            {
                // Replace all URNs with DesignID for a given player
                StringBuilder StBuilder = new StringBuilder(SqlBackupMultipleUrnsHeader);
                foreach (var value in values)
                {
                    // Guid.ToString yields the hyphenated hex form, which is wrapped in quotes
                    // here as a string literal.
                    string sqlCommand = SqlBackupMultipleUrnsBodyTemplate.Replace("@old", "'" + value.Key + "'");
                    sqlCommand = sqlCommand.Replace("@new", "'" + value.Value + "'");
                    // The newline from AppendLine is the only separator between WHEN clauses and
                    // before the footer.
                    StBuilder.AppendLine(sqlCommand);
                }
                string sql =    SqlBackupMultipleUrnsFooter;
                // The IN list repeats exactly the dictionary keys, each quoted and joined by
                // commas.
                sql =  sql.Replace("@designID", String.Join(",", values.Keys.Select(x => "'" + x + "'")));
                StBuilder.AppendLine(sql);

                using (IDbCommand cmd = dbconn.CreateCommand())
                {
                    cmd.CommandText = StBuilder.ToString();
                    Database.AddParam(cmd, "@PlayerID", playerId.ToString());
                    TryExecuteNonQuery(cmd);
                }
            }
        }
        /// <summary>
        /// Sets DesignID to the urn argument on every row of the player whose DesignID equals
        /// designId. It is a plain UPDATE, not UPDATE IGNORE, so a key collision makes MySQL fail
        /// the statement rather than skip the row.
        /// </summary>
        public void BackupUrn(Guid playerId, Guid designId, Guid urn)
        {
            lock (db.lockdb)
            {
                // Replace URN with DesignID for a given player
                using (IDbCommand cmd = dbconn.CreateCommand())
                {
                    cmd.CommandText = SqlBackupUrn;
                    Database.AddParam(cmd, "@PlayerID", playerId.ToString());
                    Database.AddParam(cmd, "@DesignID", designId.ToString());
                    Database.AddParam(cmd, "@newId", urn.ToString());
                    TryExecuteNonQuery(cmd);
                }
            }
        }
        public void Insert(Guid playerId, IEnumerable<PlayLog> playLogs)
        {
            var insertBuilder = new StringBuilder(SqlInsertBegin);
            // The outer Aggregate walks the entries and the inner one walks each entry's Played
            // values. AppendFormat returns the builder, so the same StringBuilder threads through
            // both as the accumulator.
            playLogs.Aggregate(insertBuilder, (insertString, playlog) =>
                playlog.Played.Aggregate(insertString, (insertSubString, playtime) =>
                    insertSubString.AppendFormat(SqlInsertDataFormat, playlog.BundleId, playlog.URN, playtime)));
            // Removes the last character, which is the comma after the last tuple when at least
            // one play time was appended.
            insertBuilder.Remove(insertBuilder.Length - 1, 1);
            insertBuilder.Append(SqlInsertEnd);

            ProcessNonQueryByID(playerId, insertBuilder.ToString(), "@playerID");
        }

        /// <summary>
        /// Returns the player's latest Played value, or 0 when the player has no rows, because MAX
        /// over no rows is NULL and arrives as DBNull. The unboxing cast needs the scalar to be a
        /// boxed long.
        /// </summary>
        public long GetLastPlaytime(Guid playerId)
        {
            lock (db.lockdb)
            {
                using (IDbCommand cmd = dbconn.CreateCommand())
                {
                    cmd.CommandText = SqlGetLastPlaytime;
                    Database.AddParam(cmd, "@playerID", playerId.ToString());
                    Object result = TryExecuteScalar(cmd);
                    return result is DBNull ? 0 : (long)result;
                }
            }
        }

        /// <summary>
        /// Streams the entries that have a bundle, across all players. As an iterator, it runs the
        /// query and takes db.lockdb only when the caller starts enumerating. Other threads needing
        /// the lock wait until enumeration finishes or the enumerator is disposed.
        /// </summary>
        public IEnumerable<PlayLogData> GetPlayLogData()
        {
            lock (db.lockdb)
            {
                using (IDbCommand dbcmd = dbconn.CreateCommand())
                {
                    dbcmd.CommandText = SqlSelectAllPlayLogData;
                    
                    using (IDataReader row = TryExecuteReader(dbcmd))
                    {
                        while (row.Read()) 
                        {
                            var playLogData = new PlayLogData
                            {
                                PlayerId = Database.GetGuid(row, true, "PlayerID"),
                                URN = Database.GetGuid(row, true, "URN"),
                                BundleId = Database.GetGuid(row, true, "BundleID"),
                                Played = Database.GetLong(row, true, "Played"),
                            };
                            yield return playLogData;
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Streams lazily in the same way, limited to one player and bundle, newest first.
        /// </summary>
        public IEnumerable<PlayLogData> GetPlayLogData(Guid playerId, Guid bundleId)
        {
            lock (db.lockdb)
            {
                using (IDbCommand dbcmd = dbconn.CreateCommand())
                {
                    dbcmd.CommandText = SqlSelectPlayLogData;
                    Database.AddParam(dbcmd, "@pid", playerId.ToString());
                    Database.AddParam(dbcmd, "@bid", bundleId.ToString());

                    using (IDataReader row = TryExecuteReader(dbcmd))
                    {
                        while (row.Read()) 
                        {
                            var playLogData = new PlayLogData
                            {
                                PlayerId = Database.GetGuid(row, true, "PlayerID"),
                                URN = Database.GetGuid(row, true, "URN"),
                                BundleId = Database.GetGuid(row, true, "BundleID"),
                                Played = Database.GetLong(row, true, "Played"),
                            };
                            yield return playLogData;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns rows with Played in the inclusive range from dateFrom to dateTo. They are read
        /// into a list inside the lock, so the result is complete before the lock is released.
        /// DISTINCT drops rows that repeat every selected column.
        /// </summary>
        public IEnumerable<PlayedTracks> GetPlayLogData(Guid playerId, long dateFrom, long dateTo)
        {
            List<PlayedTracks> logData = new List<PlayedTracks>();
            lock (db.lockdb)
            {
                using (IDbCommand dbcmd = dbconn.CreateCommand())
                {
                    dbcmd.CommandText = SqlSelectPlayLogFromDateRange;
                    Database.AddParam(dbcmd, "@pid", playerId.ToString());
                    // Both bounds are bound as the decimal strings of the long values.
                    Database.AddParam(dbcmd, "@dateFrom", dateFrom.ToString());
                    Database.AddParam(dbcmd, "@dateTo", dateTo.ToString());
                    using (IDataReader row = TryExecuteReader(dbcmd))
                    {
                        while (row.Read())
                        {
                            var playLogData = new PlayedTracks
                            {
                                Name = Database.GetString(row, true, "Name"),
                                Duration = Database.GetLong(row, true, "DurationMs"),
                                Played = Database.GetLong(row, true, "Played"),
                                IsReel = Database.GetBoolean(row, true, "isReel"),
                                Urn = Database.GetGuid(row, true, "URN")
                            };
                            logData.Add(playLogData);
                        }
                    }
                }
            }
            return logData;
        }
        
        /// <summary>
        /// Returns one page of the player's entries. Example: ascending false, fromLine 20 and
        /// numLines 10 give "ORDER BY Played DESC LIMIT 20, 10", which is the 21st to 30th newest
        /// entries. The page is collected into a list before the lock is released.
        /// </summary>
        public IEnumerable<PlayLogData> GetPlayLogData(Guid playerId, bool ascending, int fromLine, int numLines)
        {
            lock (db.lockdb)
            {
                var playlogs = new List<PlayLogData>();
                using (IDbCommand dbcmd = dbconn.CreateCommand())
                {
                    // An empty string leaves ORDER BY at its ascending default.
                    dbcmd.CommandText = string.Format(SqlSelectPlayLogDataLimit, ascending ? "" : "DESC", fromLine, numLines);
                    Database.AddParam(dbcmd, "@pid", playerId.ToString());

                    using (IDataReader row = TryExecuteReader(dbcmd))
                    {
                        while (row.Read()) 
                        {
                            var playLogData = new PlayLogData
                            {
                                PlayerId = Database.GetGuid(row, true, "PlayerID"),
                                URN = Database.GetGuid(row, true, "URN"),
                                BundleId = Database.GetGuid(row, true, "BundleID"),
                                Played = Database.GetLong(row, true, "Played"),
                            };
                            playlogs.Add(playLogData);
                        }
                    }
                }
                return playlogs;
            }
        }

        /// <summary>
        /// Same as the paged read above, but only entries with Played strictly greater than
        /// fromPlayed, so an entry at exactly fromPlayed is excluded.
        /// </summary>
        public IEnumerable<PlayLogData> GetPlayLogDataByFromPlayed(Guid playerId, long fromPlayed, bool ascending, int fromLine, int numLines)
        {
            lock (db.lockdb)
            {
                var playlogs = new List<PlayLogData>();
                using (IDbCommand dbcmd = dbconn.CreateCommand())
                {
                    dbcmd.CommandText = string.Format(SqlSelectPlayLogDataFromPlayedLimit, ascending ? "" : "DESC", fromLine, numLines);
                    Database.AddParam(dbcmd, "@pid", playerId.ToString());
                    Database.AddParam(dbcmd, "@fromPlayed", fromPlayed.ToString());

                    using (IDataReader row = TryExecuteReader(dbcmd))
                    {
                        while (row.Read()) 
                        {
                            var playLogData = new PlayLogData
                            {
                                PlayerId = Database.GetGuid(row, true, "PlayerID"),
                                URN = Database.GetGuid(row, true, "URN"),
                                BundleId = Database.GetGuid(row, true, "BundleID"),
                                Played = Database.GetLong(row, true, "Played"),
                            };
                            playlogs.Add(playLogData);
                        }
                    }
                }
                return playlogs;
            }
        }

        /// <summary>
        /// Returns entries strictly before toPlayed, so one at exactly toPlayed is excluded.
        /// </summary>
        public IEnumerable<PlayLogData> GetPlayLogDataByToPlayed(Guid playerId, long toPlayed, bool ascending, int fromLine, int numLines)
        {
            lock (db.lockdb)
            {
                var playlogs = new List<PlayLogData>();
                using (IDbCommand dbcmd = dbconn.CreateCommand())
                {
                    dbcmd.CommandText = string.Format(SqlSelectPlayLogDataToPlayedLimit, ascending ? "" : "DESC", fromLine, numLines);
                    Database.AddParam(dbcmd, "@pid", playerId.ToString());
                    Database.AddParam(dbcmd, "@toPlayed", toPlayed.ToString());

                    using (IDataReader row = TryExecuteReader(dbcmd))
                    {
                        while (row.Read()) 
                        {
                            var playLogData = new PlayLogData
                            {
                                PlayerId = Database.GetGuid(row, true, "PlayerID"),
                                URN = Database.GetGuid(row, true, "URN"),
                                BundleId = Database.GetGuid(row, true, "BundleID"),
                                Played = Database.GetLong(row, true, "Played"),
                            };
                            playlogs.Add(playLogData);
                        }
                    }
                }
                return playlogs;
            }
        }

        /// <summary>
        /// Both ends are inclusive because SQL BETWEEN includes its bounds; a fromPlayed greater
        /// than toPlayed matches nothing.
        /// </summary>
        public IEnumerable<PlayLogData> GetPlayLogDataBetweenPlayed(Guid playerId, long fromPlayed, long toPlayed, bool ascending, int fromLine, int numLines)
        {
            lock (db.lockdb)
            {
                var playlogs = new List<PlayLogData>();
                using (IDbCommand dbcmd = dbconn.CreateCommand())
                {
                    dbcmd.CommandText = string.Format(SqlSelectPlayLogDataBetweenPlayedLimit, ascending ? "" : "DESC", fromLine, numLines);
                    Database.AddParam(dbcmd, "@pid", playerId.ToString());
                    Database.AddParam(dbcmd, "@fromPlayed", fromPlayed.ToString());
                    Database.AddParam(dbcmd, "@toPlayed", toPlayed.ToString());

                    using (IDataReader row = TryExecuteReader(dbcmd))
                    {
                        while (row.Read()) 
                        {
                            var playLogData = new PlayLogData
                            {
                                PlayerId = Database.GetGuid(row, true, "PlayerID"),
                                URN = Database.GetGuid(row, true, "URN"),
                                BundleId = Database.GetGuid(row, true, "BundleID"),
                                Played = Database.GetLong(row, true, "Played"),
                            };
                            playlogs.Add(playLogData);
                        }
                    }
                }
                return playlogs;
            }
        }

        public IEnumerable<BundleData> GetReels()
        {
            // Returns reel bundles, archived ones included.
            return GetBundles(true, true);
        }

        /// <summary>
        /// Streams bundles of one kind, lazily and under the lock like the other iterators. reel
        /// selects the IsReel value, and archived decides whether archived bundles are included.
        /// </summary>
        public IEnumerable<BundleData> GetBundles(bool reel, bool archived)
        {
            lock (db.lockdb)
            {
                using (IDbCommand dbcmd = dbconn.CreateCommand())
                {
                    dbcmd.CommandText = SqlSelectPlayLogBundles;
                    Database.AddParam(dbcmd, "@isreel", (reel) ? "1" : "0");
                    Database.AddParam(dbcmd, "@archived", (archived) ? "1" : "0");

                    using (IDataReader row = TryExecuteReader(dbcmd))
                    {
                        while (row.Read()) 
                        {
                            var PlayLogBundleData = new BundleData
                            {
                                BundleID = Database.GetGuid(row, true, "BundleID"),
                                Name = Database.GetString(row, true, "Name"),
                                Shuffle = Database.GetBoolean(row, true, "Shuffle"),
                                Archived = Database.GetBoolean(row, true, "Archived")
                            };
                            yield return PlayLogBundleData;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Streams, for one bundle, each player that has play entries for it together with the
        /// number of those entries.
        /// </summary>
        public IEnumerable<PlayerLogStat> GetPlayers(Guid bundleId)
        {
            lock (db.lockdb)
            {
                using (IDbCommand dbcmd = dbconn.CreateCommand())
                {
                    // The parameter can be added before CommandText is set because it is bound by
                    // name.
                    Database.AddParam(dbcmd, "@bid", bundleId.ToString());
                    dbcmd.CommandText = SqlSelectPlayers;
                    using (IDataReader row = TryExecuteReader(dbcmd))
                    {
                        while (row.Read()) 
                        {
                            var PlayLogBundleData = new PlayerLogStat
                            {
                                PlayerId = Database.GetGuid(row, true, "PlayerID"),
                                Name = Database.GetString(row, true, "Name"),
                                LogCount = Database.GetInt(row, true, "LogCount")
                            };
                            yield return PlayLogBundleData;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Deletes all players' entries with Played strictly below uptoTime; entries at exactly
        /// uptoTime remain.
        /// </summary>
        public void DeleteOldPlaylog(long uptoTime)
        {
            lock (db.lockdb)
            {
                using (IDbCommand cmd = dbconn.CreateCommand())
                {
                    cmd.CommandText = SqlDeleteOldPlaylog;
                    Database.AddParam(cmd, "@playedTooOld", uptoTime.ToString());
                    TryExecuteNonQuery(cmd);
                }
            }
        }

        /// <summary>
        /// Removes the primary key and the three secondary keys in one ALTER TABLE. This must run
        /// before AddKeys, because MySQL refuses to add a primary key while one exists, or a key
        /// whose name is already taken.
        /// </summary>
        public void DropKeys()
        {
            lock (db.lockdb)
            {
                using (IDbCommand cmd = dbconn.CreateCommand())
                {
                    cmd.CommandText = SqlDropKeys;
                    TryExecuteNonQuery(cmd);
                }
            }
        }

        /// <summary>
        /// Recreates the primary key on (PlayerID, DesignID, BookingID, Played) and the three
        /// secondary keys, one ALTER TABLE per key, in order, all under one lock. MySQL rejects the
        /// primary key if existing rows duplicate those four columns.
        /// </summary>
        public void AddKeys()
        {
            lock (db.lockdb)
            {
                using (IDbCommand cmd = dbconn.CreateCommand())
                {
                    cmd.CommandText = SqlAddKey1;
                    TryExecuteNonQuery(cmd);
                }

                using (IDbCommand cmd = dbconn.CreateCommand())
                {
                    cmd.CommandText = SqlAddKey2;
                    TryExecuteNonQuery(cmd);
                }

                using (IDbCommand cmd = dbconn.CreateCommand())
                {
                    cmd.CommandText = SqlAddKey3;
                    TryExecuteNonQuery(cmd);
                }


                using (IDbCommand cmd = dbconn.CreateCommand())
                {
                    cmd.CommandText = SqlAddKey4;
                    TryExecuteNonQuery(cmd);
                }
            }
        }
    }
}
