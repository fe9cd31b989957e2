/*
 * Reads and writes CoreZoneLoopSpots rows, each holding booking and bundle ids, a length, Start
 * and End values, a daily time window, a WeekDays value and a play order. The three readers are
 * iterator methods. Each one takes db.lockdb and opens its reader only when enumeration starts,
 * yields one ZoneLoopSpot per row, and keeps the lock until enumeration finishes or is disposed.
 * Writes insert one spot, insert many in a single multi-row statement, rewrite play orders through
 * an insert-or-update, or delete by player, loop or spot id.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Common.Logging;
using DbLayer.DTO;
using DbLayer.Interface;
using MySql.Data.MySqlClient;
using Hyena;

namespace CMSMySQLLayer
{
	public class DbZoneLoopSpots : DbBase, IDbZoneLoopSpots
	{
        private static readonly ILog Logger =
            LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private const string sqlSelectAllZoneLoopSpots = "SELECT ZoneLoopSpotID, `CoreZoneLoopSpots`.`ZoneLoopID`, BookingID, BundleID, `CoreZoneLoopSpots`.LengthS, `CoreZoneLoopSpots`.Start, `CoreZoneLoopSpots`.End, StartTimeS, EndTimeS, WeekDays, PlayOrder FROM CoreZoneLoopSpots LEFT JOIN CoreZoneLoops ON `CoreZoneLoops`.`ZoneLoopID`=`CoreZoneLoopSpots`.`ZoneLoopID` LEFT JOIN CoreZoneLayout ON CoreZoneLayout.ZoneID=CoreZoneLoops.ZoneID WHERE CoreZoneLayout.PlayerID = @pid AND CoreZoneLoops.End > @old";
		/// <summary>
		/// ZoneLoopID is not selected because the reader fills it from the argument. ORDER BY
		/// PlayOrder returns the spots in play order.
		/// </summary>
		private const string sqlSelectZoneLoopSpots = "SELECT ZoneLoopSpotID, BookingID, BundleID, LengthS, Start, End, StartTimeS, EndTimeS, WeekDays, PlayOrder FROM CoreZoneLoopSpots WHERE ZoneLoopID=@lid ORDER BY PlayOrder";
        /// <summary>
        /// Sorted by StartTimeS, and by PlayOrder among spots with the same start time.
        /// </summary>
        private const string sqlSelectZoneLoopSpotsByBundle = "SELECT ZoneLoopSpotID, ZoneLoopID, BookingID, BundleID, LengthS, Start, End, StartTimeS, EndTimeS, WeekDays, PlayOrder FROM CoreZoneLoopSpots WHERE BundleID=@bid ORDER BY StartTimeS, PlayOrder";
		
		/// <summary>
		/// Only the head of the statement; BatchInsert appends one parenthesised value list per
		/// spot.
		/// </summary>
		private const string sqlBatchInsertSpot = "INSERT INTO CoreZoneLoopSpots (ZoneLoopSpotID, ZoneLoopID,  BookingID, BundleID, LengthS, Start, End, StartTimeS, EndTimeS, WeekDays, PlayOrder) VALUES ";
        private const string sqlInsertSpot = "INSERT INTO CoreZoneLoopSpots (ZoneLoopSpotID, ZoneLoopID,  BookingID, BundleID, LengthS, Start, End, StartTimeS, EndTimeS, WeekDays, PlayOrder) VALUES (@ZoneLoopSpotID, @ZoneLoopID, @BookingID, @BundleID, @LengthS, @Start, @End, @StartTimeS, @EndTimeS, @WeekDays, @PlayOrder)";

		/// <summary>
		/// Together with sqlMassUpdateOrderEnd this forms an insert-or-update. A row whose
		/// ZoneLoopSpotID already exists only has its PlayOrder replaced by the value from the
		/// VALUES list.
		/// </summary>
		private const string sqlMassUpdateOrderBegin = "INSERT INTO CoreZoneLoopSpots (ZoneLoopSpotID, PlayOrder) VALUES ";
		private const string sqlMassUpdateOrderEnd = " ON DUPLICATE KEY UPDATE PlayOrder = VALUES(PlayOrder)";
		
		/// <summary>
		/// A multi-table DELETE that removes only CoreZoneLoopSpots rows: those reachable from the
		/// player's layout zones through their loops. Rows in CoreZoneLayout and CoreZoneLoops
		/// stay.
		/// </summary>
		private const string sqlDeletePlayer = "DELETE FROM CoreZoneLoopSpots USING CoreZoneLayout LEFT JOIN CoreZoneLoops ON CoreZoneLoops.ZoneID = CoreZoneLayout.ZoneID LEFT JOIN CoreZoneLoopSpots ON CoreZoneLoops.ZoneLoopID=CoreZoneLoopSpots.ZoneLoopID WHERE CoreZoneLayout.PlayerID = @pid";
		private const string sqlDeleteLoop = "DELETE FROM CoreZoneLoopSpots WHERE ZoneLoopID = @lid";
        private const string sqlDelete = "DELETE FROM CoreZoneLoopSpots WHERE ZoneLoopSpotID = @sid";

		public DbZoneLoopSpots(Database db)
			: base(db)
		{
		}

		/// <summary>
		/// Because of yield return, nothing runs until the caller enumerates. The lock and the
		/// reader stay held between items, so callers must enumerate to the end or dispose the
		/// enumerator (foreach does this) to release db.lockdb.
		/// </summary>
		public IEnumerable<ZoneLoopSpot> GetAllZoneLoopSpots(Guid playerID )
		{
			lock (db.lockdb)
			{
				using (IDbCommand dbcmd = dbconn.CreateCommand())
				{                    

                    // The cutoff is one day before the current local time, converted with
                    // DateTimeUtil.FromDateTime so it can be compared with CoreZoneLoops.End.
                    var old = DateTimeUtil.FromDateTime(DateTime.Now.Subtract(TimeSpan.FromDays(1)));
		
					dbcmd.CommandText = sqlSelectAllZoneLoopSpots;
					Database.AddParam(dbcmd, "@pid", playerID.ToString());
					Database.AddParam(dbcmd, "@old", old);

					using (IDataReader row = TryExecuteReader(dbcmd))
					{
						while (row.Read())
						{
							var spot = new ZoneLoopSpot();
							// These are unboxing casts, so the provider must return exactly Guid,
							// int and Int64 for these columns. Any other runtime type throws
							// InvalidCastException.
							spot.ZoneLoopSpotID = (Guid) row["ZoneLoopSpotID"];
							spot.ZoneLoopID= (Guid) row["ZoneLoopID"];
							spot.BookingID = (Guid) row["BookingID"];
							spot.BundleID = (Guid) row["BundleID"];
							spot.LengthS = (int) row["LengthS"];
							spot.Start = (Int64) row["Start"];
							spot.End = (Int64) row["End"];
							spot.StartTimeS = (int) row["StartTimeS"];
							spot.EndTimeS = (int) row["EndTimeS"];
							spot.WeekDays = (int) row["WeekDays"];
							spot.Order = (int) row["PlayOrder"];

							yield return spot;
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns the spots of one loop in play order. The same lazy lock-and-reader rules apply
		/// as in GetAllZoneLoopSpots.
		/// </summary>
		public IEnumerable<ZoneLoopSpot> GetZoneLoopSpots(Guid zoneLoopID)
		{
			lock (db.lockdb)
			{
				using (IDbCommand dbcmd = dbconn.CreateCommand())
				{
					dbcmd.CommandText = sqlSelectZoneLoopSpots;
					Database.AddParam(dbcmd, "@lid", zoneLoopID.ToString());

					using (IDataReader row = TryExecuteReader(dbcmd))
					{
						while (row.Read())
						{
							var spot = new ZoneLoopSpot();
							spot.ZoneLoopSpotID = (Guid)row["ZoneLoopSpotID"];
							// Copied from the argument, since the query does not select the
							// column.
							spot.ZoneLoopID= zoneLoopID;
							spot.BookingID = (Guid)row["BookingID"];
							spot.BundleID = (Guid)row["BundleID"];
							spot.LengthS = (int)row["LengthS"];
							spot.Start = (Int64)row["Start"];
							spot.End = (Int64)row["End"];
							spot.StartTimeS = (int)row["StartTimeS"];
							spot.EndTimeS = (int)row["EndTimeS"];
							spot.WeekDays = (int)row["WeekDays"];
							spot.Order = (int)row["PlayOrder"];

							yield return spot;
						}
					}
				}
			}
		}

        /// <summary>
        /// Spots of one bundle across all loops, ordered by daily start time and then play order.
        /// Evaluated lazily under db.lockdb.
        /// </summary>
        public IEnumerable<ZoneLoopSpot> GetZoneLoopSpotsByBundle(Guid bundleID)
        {
            lock (db.lockdb)
            {
                using (IDbCommand dbcmd = dbconn.CreateCommand())
                {
                    dbcmd.CommandText = sqlSelectZoneLoopSpotsByBundle;
                    Database.AddParam(dbcmd, "@bid", bundleID.ToString());

                    using (IDataReader row = TryExecuteReader(dbcmd))
                    {
                        while (row.Read())
                        {
                            var spot = new ZoneLoopSpot();
                            spot.ZoneLoopSpotID = (Guid)row["ZoneLoopSpotID"];
                            spot.ZoneLoopID = (Guid)row["ZoneLoopID"];
                            spot.BookingID = (Guid)row["BookingID"];
                            spot.BundleID = (Guid)row["BundleID"];
                            spot.LengthS = (int)row["LengthS"];
                            spot.Start = (Int64)row["Start"];
                            spot.End = (Int64)row["End"];
                            spot.StartTimeS = (int)row["StartTimeS"];
                            spot.EndTimeS = (int)row["EndTimeS"];
                            spot.WeekDays = (int)row["WeekDays"];
                            spot.Order = (int)row["PlayOrder"];

                            yield return spot;
                        }
                    }
                }
            }
        }

		public void BatchInsert(IEnumerable<ZoneLoopSpot> spots)
		{
		    Logger.DebugFormat("Entering BatchInsert in thread {0}", Thread.CurrentThread.ManagedThreadId);
			int index = 0;

			Stopwatch timer = new Stopwatch();
			timer.Start();
			
			lock (db.lockdb)
			{
				using (IDbCommand dbcmd = dbconn.CreateCommand())
				{
					StringBuilder sb = new StringBuilder(sqlBatchInsertSpot);

					foreach (var activatedSpot in spots)
					{
						// ++index runs first, so numbering starts at 1. The later appends in this
						// iteration reuse the same index.
						sb.AppendFormat("(@ZoneLoopSpotID{0}", ++index);
						dbcmd.Parameters.Add(new MySqlParameter("@ZoneLoopSpotID" + index, MySqlDbType.String) { Value = activatedSpot.ZoneLoopSpotID.ToString() });

						sb.AppendFormat(",@ZoneLoopID{0}", index);
						dbcmd.Parameters.Add(new MySqlParameter("@ZoneLoopID" + index, MySqlDbType.String) { Value = activatedSpot.ZoneLoopID.ToString() });

						sb.AppendFormat(",@BookingID{0}", index);
						dbcmd.Parameters.Add(new MySqlParameter("@BookingID" + index, MySqlDbType.String) { Value = activatedSpot.BookingID.ToString() });

						sb.AppendFormat(",@BundleID{0}", index);
						dbcmd.Parameters.Add(new MySqlParameter("@BundleID" + index, MySqlDbType.String) { Value = activatedSpot.BundleID.ToString() });

						sb.AppendFormat(",@LengthS{0}", index);
						dbcmd.Parameters.Add(new MySqlParameter("@LengthS" + index, MySqlDbType.Int32) { Value = activatedSpot.LengthS });

						sb.AppendFormat(",@Start{0}", index);
						dbcmd.Parameters.Add(new MySqlParameter("@Start" + index, MySqlDbType.Int64) { Value = activatedSpot.Start });

						sb.AppendFormat(",@End{0}", index);
						dbcmd.Parameters.Add(new MySqlParameter("@End" + index, MySqlDbType.Int64) { Value = activatedSpot.End });

						sb.AppendFormat(",@StartTimeS{0}", index);
						dbcmd.Parameters.Add(new MySqlParameter("@StartTimeS" + index, MySqlDbType.Int32) { Value = activatedSpot.StartTimeS });

						sb.AppendFormat(",@EndTimeS{0}", index);
						dbcmd.Parameters.Add(new MySqlParameter("@EndTimeS" + index, MySqlDbType.Int32) { Value = activatedSpot.EndTimeS });

						sb.AppendFormat(",@WeekDays{0}", index);
						dbcmd.Parameters.Add(new MySqlParameter("@WeekDays" + index, MySqlDbType.Int32) { Value = activatedSpot.WeekDays });

						// Each tuple ends with '),' so the next tuple can follow directly. The
						// last trailing comma is dealt with after the loop.
						sb.AppendFormat(",@Order{0}),", index);
						dbcmd.Parameters.Add(new MySqlParameter("@Order" + index, MySqlDbType.Int32) { Value = activatedSpot.Order });
					}

					// Checks only the final character and replaces it only if it is a comma. This
					// turns the last tuple's trailing ',' into the terminating ';'.
					sb.Replace(',', ';', sb.Length - 1, 1);
					var sql = sb.ToString();
					Logger.TraceFormat("Batch Insert query: {0}", sql);

					dbcmd.CommandText = sql;
					TryExecuteNonQuery(dbcmd);
				}
			}
			timer.Stop();
            Logger.DebugFormat("Leaving BatchInsert in thread {0}, time elapsed: {1} ms", Thread.CurrentThread.ManagedThreadId, timer.ElapsedMilliseconds);
		}

		/// <summary>
		/// Inserts a single row with the same columns. Numeric fields are passed as their string
		/// forms, unlike the typed parameters in BatchInsert.
		/// </summary>
		public void Insert(ZoneLoopSpot spot)
		{
            Logger.DebugFormat("Entering Insert in thread {0}", Thread.CurrentThread.ManagedThreadId);

			Stopwatch timer = new Stopwatch();
			timer.Start();
			
			lock (db.lockdb)
			{
				using (IDbCommand dbcmd = dbconn.CreateCommand())
				{
					dbcmd.CommandText = sqlInsertSpot;
					Database.AddParam(dbcmd, "@ZoneLoopSpotID", spot.ZoneLoopSpotID.ToString());
					Database.AddParam(dbcmd, "@ZoneLoopID", spot.ZoneLoopID.ToString());
					Database.AddParam(dbcmd, "@BookingID", spot.BookingID.ToString());
					Database.AddParam(dbcmd, "@BundleID", spot.BundleID.ToString());
                    Database.AddParam(dbcmd, "@LengthS", spot.LengthS.ToString());
					Database.AddParam(dbcmd, "@Start", spot.Start.ToString());
					Database.AddParam(dbcmd, "@End", spot.End.ToString());
					Database.AddParam(dbcmd, "@StartTimeS", spot.StartTimeS.ToString());
					Database.AddParam(dbcmd, "@EndTimeS", spot.EndTimeS.ToString());
					Database.AddParam(dbcmd, "@WeekDays", spot.WeekDays.ToString());
					Database.AddParam(dbcmd, "@PlayOrder", spot.Order.ToString());
					TryExecuteNonQuery(dbcmd);
				}
			}
			timer.Stop();
            Logger.DebugFormat("Leaving Insert in thread {0}, time elapsed: {1} ms", Thread.CurrentThread.ManagedThreadId, timer.ElapsedMilliseconds);
		}

		/// <summary>
		/// Sends all new play orders in one statement. For spots A (order 1) and B (order 2) the
		/// text is "INSERT INTO CoreZoneLoopSpots (ZoneLoopSpotID, PlayOrder) VALUES ( 'A', 1 ), (
		/// 'B', 2 ) ON DUPLICATE KEY UPDATE PlayOrder = VALUES(PlayOrder)".
		/// </summary>
		public void UpdateOrder(IEnumerable<ZoneLoopSpot> spotsToUpdate)
		{
			var sbOrders = new StringBuilder(sqlMassUpdateOrderBegin);

			// Materialises the input once, because it is read by both First and Skip.
			IList<ZoneLoopSpot> updateList = spotsToUpdate as IList<ZoneLoopSpot> ?? new List<ZoneLoopSpot>(spotsToUpdate);
			// Aggregate is seeded with the builder after the first tuple has been appended, then
			// each remaining spot appends ', ( id, order )'. An empty input makes First throw
			// InvalidOperationException before any SQL runs.
			updateList.Skip(1).Aggregate(sbOrders.AppendFormat("( '{0}', {1} )", updateList.First().ZoneLoopSpotID,
					updateList.First().Order), (sb, spot) => sb.AppendFormat(", ( '{0}', {1} )", spot.ZoneLoopSpotID, spot.Order));
			sbOrders.Append(sqlMassUpdateOrderEnd);

			// The text is built outside the lock; only execution holds db.lockdb.
			lock (db.lockdb)
			{
				using (IDbCommand dbcmd = dbconn.CreateCommand())
				{
					dbcmd.CommandText = sbOrders.ToString();
					TryExecuteNonQuery(dbcmd);
				}
			}
		}
		
		public void DeleteForPlayer(Guid playerToDelete)
		{
            ProcessNonQueryByID(playerToDelete, sqlDeletePlayer, "@pid");
		}

	    public void DeleteLoop(Guid loopToDelete)
	    {
            ProcessNonQueryByID(loopToDelete, sqlDeleteLoop, "@lid");
	    }

        public void Delete(Guid spotToDelete)
        {
            ProcessNonQueryByID(spotToDelete, sqlDelete, "@sid");
        }
	   
	}
}
