/*
 * Reads and writes playlist and reel rows in the MySQL Bundles table and their rows in
 * bundle_settings, mapping each result row to BundleData, BundlePlayLogData or BundleSettingsData.
 * Every public method builds its command on the shared dbconn while holding db.lockdb, except
 * SetBundleSettings, which runs its three statements inside db.Transaction. The listing methods
 * are iterators, so their SQL runs only once the caller starts enumerating, and the lock stays
 * held between yields until enumeration finishes or the enumerator is disposed. Playlists whose
 * BasePlaylistID is NULL or the all-zero GUID are treated as base playlists, and any other value
 * marks a derived playlist.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Common.Logging;
using DbLayer.DTO;
using DbLayer.Interface;
using BundleSettings;
using MySql.Data.MySqlClient;

namespace CMSMySQLLayer
{
	/// <summary>
	/// Data-access class for bundles: it inherits the connection (dbconn), the shared Database (db)
	/// and the TryExecute helpers from DbBase, and implements IDbBundles on top of them.
	/// </summary>
	public class DbBundles : DbBase, IDbBundles
	{
		#region STATIC

		/// <summary>
		/// One logger for the class, named after the declaring type through reflection, so this
		/// line stays correct if the class is renamed.
		/// </summary>
		private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Base playlists that are not reels, with total length from their designs. The LEFT JOIN
		/// keeps a bundle that has no designs, giving it a NULL sum, and GROUP BY BundleID folds
		/// one row per design into one row per bundle.
		/// </summary>
		private const string sqlSelectBundles = @"SELECT Bundles.BundleID, Bundles.Name, Bundles.Shuffle, Bundles.Video, Bundles.Archived, 
			Bundles.IsReel, SUM(CoreDesigns.DurationMs / 1000) AS Duration, Bundles.Public, Bundles.Shared 
			FROM Bundles 
				LEFT JOIN CoreDesigns ON CoreDesigns.BundleID = Bundles.BundleID 
			WHERE IsReel = FALSE AND (BasePlaylistID='00000000-0000-0000-0000-000000000000' OR BasePlaylistID IS NULL) GROUP BY BundleID";

		/// <summary>
		/// Format string with no parameters: {0} receives a ready-made comma-separated list of
		/// quoted GUIDs, for example '...a1','...b2'.
		/// </summary>
		private const string sqlSelectIsReelBundlesInList = @"SELECT BundleID, Name FROM Bundles WHERE IsReel = TRUE AND BundleID IN ({0}) ";

		/// <summary>
		/// The first half collects bundles placed in any zone-loop spot of the player's zones. The
		/// second adds bundles listed in PlaylistExt for that player. UNION drops duplicate rows,
		/// and both halves resolve BaseBundleID by looking up the base playlist in PlaylistExt.
		/// </summary>
		private const string sqlSelectAllBundlesByPlayer = @"SELECT DISTINCT Bundles.BundleID, Bundles.Name, Bundles.Shuffle, Bundles.Video, Bundles.Archived, 
			Bundles.IsReel, Bundles.Public, Bundles.Shared, Bundles.BasePlaylistID, PlaylistExt.BundleID AS BaseBundleID 
			FROM Bundles 
				RIGHT JOIN CoreZoneLoopSpots ON CoreZoneLoopSpots.BundleID = Bundles.BundleID
				RIGHT JOIN CoreZoneLoops ON CoreZoneLoops.ZoneLoopID = CoreZoneLoopSpots.ZoneLoopID 
				RIGHT JOIN CoreZoneLayout ON CoreZoneLayout.ZoneID = CoreZoneLoops.ZoneID 
				LEFT JOIN PlaylistExt ON PlaylistExt.PlaylistID = Bundles.BasePlaylistID
			WHERE IsReel = FALSE AND CoreZoneLayout.PlayerID=@pid 
			UNION 
			SELECT DISTINCT Bundles.BundleID, Bundles.Name, Bundles.Shuffle, Bundles.Video, Bundles.Archived, 
			Bundles.IsReel, Bundles.Public, Bundles.Shared, Bundles.BasePlaylistID, PlaylistExt.BundleID AS BaseBundleID 
			FROM Bundles 
				LEFT JOIN PlaylistExt ON PlaylistExt.PlaylistID = Bundles.BasePlaylistID
			WHERE Bundles.BundleID IN (SELECT BundleID FROM PlaylistExt WHERE PlayerID=@pid)";

		private const string sqlSelectReels = @"SELECT Bundles.BundleID, Bundles.Name, Bundles.Shuffle, Bundles.Video, Bundles.Archived, 
			Bundles.IsReel, Bundles.Public, Bundles.Shared, SUM(CoreDesigns.DurationMs / 1000) AS Duration 
			FROM Bundles 
				LEFT JOIN CoreDesigns ON CoreDesigns.BundleID = Bundles.BundleID 
			WHERE IsReel = TRUE GROUP BY BundleID";

		/// <summary>
		/// Reads a single bundle by id, including ClientId, which may be NULL.
		/// </summary>
		private const string sqlSelectBundle = @"SELECT Name, Shuffle, Video, Archived, IsReel, Public, Shared, ClientId FROM Bundles 
		WHERE BundleID = @BundleID LIMIT 1";

		/// <summary>
		/// LEFT JOINs, but the WHERE on CoreZoneLoops.ZoneID drops every bundle that has no loop
		/// spot in the zone, and DISTINCT collapses a reel used in several spots.
		/// </summary>
		private const string sqlSelectReelsByZone = @"SELECT DISTINCT Bundles.BundleID, Name, Shuffle, Video, Archived, IsReel, Public, Shared 
			FROM Bundles 
				LEFT JOIN CoreZoneLoopSpots ON CoreZoneLoopSpots.BundleID = Bundles.BundleID 
				LEFT JOIN CoreZoneLoops ON CoreZoneLoops.ZoneLoopID = CoreZoneLoopSpots.ZoneLoopID 
			WHERE (IsReel = TRUE) AND (CoreZoneLoops.ZoneID = @zid) 
			ORDER BY Name";

		/// <summary>
		/// URN is matched through the joined CoreDesigns rows; if several reels match, LIMIT 1
		/// returns only one of them.
		/// </summary>
		private const string sqlSelectReelByURN = @"SELECT Bundles.BundleID, Bundles.Name, Bundles.Shuffle, Video, Bundles.Archived, IsReel, Bundles.Public, Bundles.Shared 
			FROM Bundles 
				LEFT JOIN CoreDesigns ON CoreDesigns.BundleID = Bundles.BundleID 
			WHERE (IsReel = TRUE) AND (URN = @URN) 
			LIMIT 1";

		/// <summary>
		/// Header of the multi-row INSERT that BatchInsert extends with one parenthesised tuple per
		/// bundle; it ends in a space, which BatchInsert relies on.
		/// </summary>
		private const string sqlInsertBatchBegin = @"INSERT INTO Bundles (BundleID, Name, IsReel, Shuffle, Video, Archived, Public, Shared, BasePlaylistID) VALUES ";

		/// <summary>
		/// The same column list as the batch header, but for one row. Insert(BundleData) and
		/// Insert(Guid, string, bool) both use it.
		/// </summary>
		private const string sqlInsert = @"INSERT INTO Bundles (BundleID, Name, IsReel, Shuffle, Video, Archived, Public, Shared, BasePlaylistID) 
		VALUES (@bundleID, @name, @reel, @shuffle, @video, @archived, @public, @shared, @BasePlaylistID)";

		/// <summary>
		/// The settings row a new playlist or reel needs for its settings dialog; no trigger makes it
		/// after version 49.
		/// </summary>
		private const string sqlInsertDefaultSettings = @"INSERT IGNORE INTO bundle_settings (SettingsID, BundleID) VALUES (UUID(), @BundleID)";

		private const string sqlDeleteBundle = @"DELETE FROM Bundles WHERE BundleID=@bundleID";

		private const string sqlUpdateBundle = @"UPDATE Bundles SET Name=@Name WHERE BundleID=@BundleID LIMIT 1";

		/// <summary>
		/// Writes the bundle fields that the settings dialog edits. SetBundleSettings uses it to
		/// keep Bundles in step with bundle_settings.
		/// </summary>
		private const string sqlUpdateBundleExt = @"UPDATE Bundles SET Name=@Name, Shuffle=@Shuffle, Video=@Video, Public=@Public, Shared=@Shared WHERE BundleID=@BundleID LIMIT 1";

		private const string sqlUpdateBundleShuffle = @"UPDATE Bundles SET Shuffle=@Shuffle WHERE BundleID=@BundleID LIMIT 1";

		const string sqlUpdateBundleVideo = @"UPDATE Bundles SET Video=@Video WHERE BundleID=@BundleID LIMIT 1";

		const string sqlUpdateBundleArchived = @"UPDATE Bundles SET Archived=@Archived WHERE BundleID=@BundleID LIMIT 1";

		const string sqlUpdateBundlePublic = @"UPDATE Bundles SET Public=@Public WHERE BundleID=@BundleID LIMIT 1";

		const string sqlUpdateBundlePlaylistDurationMs = @"UPDATE Bundles SET PlaylistDurationMs=@PlaylistDurationMs WHERE BundleID=@BundleID LIMIT 1";

		/// <summary>
		/// Inner JOIN: a bundle without a bundle_settings row yields no row, and GetBundleSettings
		/// then returns null.
		/// </summary>
		private const string SqlGetBundleSettings = @"SELECT SettingsID, Bundles.Name, Bundles.Shuffle, Bundles.Video, Bundles.Public, Bundles.Shared, UpdatePeriod, UpdatesVolume, Cover, Tags, SimilarArtistTracksStep, Notes, CopyrightType, 
			bundle_settings.BundleID, Bundles.ClientId FROM bundle_settings 
			JOIN Bundles ON bundle_settings.BundleID = Bundles.BundleID 
			WHERE bundle_settings.BundleID = @BundleID LIMIT 1";

		private const string SqlSetBundleSettingsDefault = @"INSERT IGNORE INTO bundle_settings (SettingsID, UpdatePeriod, UpdatesVolume, Tags, Cover, SimilarArtistTracksStep, Notes, BundleID) 
		VALUES (@SettingsID, @UpdatePeriod, @UpdatesVolume, @Tags, @Cover, @SimilarArtistTracksStep, @Notes, @BundleID) ON DUPLICATE KEY UPDATE UpdatePeriod = @UpdatePeriod, UpdatesVolume = @UpdatesVolume, Tags = @Tags, Cover = @Cover, SimilarArtistTracksStep = @SimilarArtistTracksStep, Notes = @Notes, BundleID = @BundleID";
		
		private const string SqlSetBundleSettings = @"INSERT IGNORE INTO bundle_settings (SettingsID, UpdatePeriod, UpdatesVolume, Tags, Cover, SimilarArtistTracksStep, Notes, BundleID, CopyrightType) 
		VALUES (@SettingsID, @UpdatePeriod, @UpdatesVolume, @Tags, @Cover, @SimilarArtistTracksStep, @Notes, @BundleID, @CopyrightType) ON DUPLICATE KEY UPDATE UpdatePeriod = @UpdatePeriod, UpdatesVolume = @UpdatesVolume, Tags = @Tags, Cover = @Cover, SimilarArtistTracksStep = @SimilarArtistTracksStep, Notes = @Notes, BundleID = @BundleID, CopyrightType = @CopyrightType";

		/// <summary>
		/// Lists base, non-reel playlists with automatic updates switched on (UpdatePeriod and
		/// UpdatesVolume above 0) whose newest design is older than UpdatePeriod months. Example:
		/// newest design added 3 months ago with UpdatePeriod 2 is due. With no designs maxadd is
		/// NULL, the HAVING test is NULL, and the playlist is skipped.
		/// </summary>
		private const string sqlSelectBundlesToUpdate = @"SELECT Bundles.BundleID, Bundles.Name, max(CoreDesigns.added) as maxadd, max(UpdatePeriod) as UpdatePeriod 
			FROM Bundles 
				LEFT JOIN CoreDesigns on CoreDesigns.BundleID=Bundles.BundleID 
				LEFT JOIN bundle_settings on bundle_settings.BundleID=Bundles.BundleID 
			WHERE (BasePlaylistID is null or BasePlaylistID='00000000-0000-0000-0000-000000000000') and IsReel=0 and UpdatePeriod>0 and UpdatesVolume>0 
			GROUP BY Bundles.BundleID HAVING maxadd + interval UpdatePeriod month < NOW()";

		/// <summary>
		/// Removes derived playlists that no zone-loop spot and no play-log row refer to, at most
		/// 1000 per statement, so a large backlog needs repeated calls.
		/// </summary>
		private const string SqlDeleteUnusedBundles = @"DELETE FROM Bundles WHERE Bundles.BundleID NOT IN 
  (SELECT BundleID 
  FROM CoreZoneLoopSpots 
  WHERE CoreZoneLoopSpots.BundleID IS NOT NULL) AND 
BasePlaylistID IS NOT NULL AND BasePlaylistID<>'00000000-0000-0000-0000-000000000000' AND 
( Bundles.BundleID NOT IN (SELECT BundleID FROM CorePlayLog))
LIMIT 1000";

		/// <summary>
		/// Each bundle without a loop spot gives exactly one joined row with ZoneLoopSpotID NULL.
		/// Unlike the delete, this count does not look at CorePlayLog.
		/// </summary>
		private const string SqlCountUnusedBundles = "SELECT COUNT(*) AS count FROM Bundles LEFT JOIN CoreZoneLoopSpots ON " +
		                                             "CoreZoneLoopSpots.BundleID = Bundles.BundleID WHERE NOT BasePlaylistID IS NULL AND BasePlaylistID<>'00000000-0000-0000-0000-000000000000' AND ZoneLoopSpotID IS NULL";

		/// <summary>
		/// Sets or clears the owning client of a playlist. SetBundleSettings calls it as its last
		/// step.
		/// </summary>
		const string sqlUpdatePlaylistClient = @"UPDATE Bundles SET ClientId=@ClientId WHERE BundleID=@BundleID LIMIT 1";

		#endregion

		/// <summary>
		/// All connection and lock state comes from the given Database through DbBase.
		/// </summary>
		public DbBundles(Database db) : base(db) { }

		/// <summary>
		/// Yields one BundleData per base playlist. Seconds from the Duration column become a
		/// TimeSpan.
		/// </summary>
		public IEnumerable<BundleData> GetBundles()
		{
			lock (db.lockdb)
			{
				using (var dbcmd = dbconn.CreateCommand())
				{
					dbcmd.CommandText = sqlSelectBundles;

					using (IDataReader row = TryExecuteReader(dbcmd))
					{
						while (row.Read())
						{
							var data = new BundleData
							{
								BundleID = Database.GetGuid(row, true, "BundleID"),
								Name = Database.GetString(row, true, "Name"),
								Shuffle = Database.GetBoolean(row, true, "Shuffle"),
								Video = Database.GetBoolean(row, true, "Video"),
								Archived = Database.GetBoolean(row, true, "Archived"),
								IsReel = Database.GetBoolean(row, true, "IsReel"),
								Duration = TimeSpan.FromSeconds(Database.GetInt(row, true, "Duration")),
								Public = Database.GetBoolean(row, true, "Public"),
								Shared = Database.GetBoolean(row, true, "Shared")
							};

							yield return data;
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns only the ids from the list that belong to reels, paired with their names; ids
		/// that are not reels or do not exist are dropped.
		/// </summary>
		public IEnumerable<BundlePlayLogData> GetBundlesPlayLogData(IEnumerable<Guid> bundlesIds)
		{
			// Because this is an iterator, the empty check also runs only on the first MoveNext.
			// Returning early avoids building "IN ()", which MySQL rejects as a syntax error.
			if (!bundlesIds.Any())
			{
				yield break;
			}

			lock (db.lockdb)
			{
				using (var dbcmd = dbconn.CreateCommand())
				{
					// Each Guid is formatted by Guid.ToString and wrapped in single quotes, then
					// joined with commas into the IN list.
					dbcmd.CommandText = String.Format(sqlSelectIsReelBundlesInList, String.Join(",", bundlesIds.Select(x => ("'" + x + "'"))));

					using (IDataReader row = TryExecuteReader(dbcmd))
					{
						while (row.Read())
						{
							var data = new BundlePlayLogData
							{
								BundleID = Database.GetGuid(row, true, "BundleID"),
								Name = Database.GetString(row, true, "Name")
							};

							yield return data;
						}
					}
				}
			}
		}

		/// <summary>
		/// Yields every non-reel bundle the player uses, through its zone layout or PlaylistExt.
		/// BasePlaylistID and BaseBundleID are read so that callers can link a derived playlist to
		/// its base.
		/// </summary>
		public IEnumerable<BundleData> GetAllBundles(Guid playerId)
		{
			lock (db.lockdb)
			{
				using (var dbcmd = dbconn.CreateCommand())
				{
					dbcmd.CommandText = sqlSelectAllBundlesByPlayer;
					Database.AddParam(dbcmd, "@pid", playerId.ToString());

					using (IDataReader row = TryExecuteReader(dbcmd))
					{
						while (row.Read())
						{
							BundleData data = new BundleData();
							data.BundleID = Database.GetGuid(row, true, "BundleID");
							data.Name = Database.GetString(row, true, "Name");
							data.Shuffle = Database.GetBoolean(row, true, "Shuffle");
							data.Video = Database.GetBoolean(row, true, "Video");
							data.Archived = Database.GetBoolean(row, true, "Archived");
							data.IsReel = Database.GetBoolean(row, true, "IsReel");
							data.Public = Database.GetBoolean(row, true, "Public");
							data.Shared = Database.GetBoolean(row, true, "Shared");
							data.BasePlaylistID = Database.GetGuid(row, true, "BasePlaylistID");
							data.BaseBundleID = Database.GetGuid(row, true, "BaseBundleID");
							yield return data;
						}
					}
				}
			}
		}

		/// <summary>
		/// Yields every reel with its summed design duration. Archived reels are not filtered out.
		/// </summary>
		public IEnumerable<BundleData> GetReels()
		{
			lock (db.lockdb)
			{
				using (var dbcmd = dbconn.CreateCommand())
				{
					dbcmd.CommandText = sqlSelectReels;

					using (IDataReader row = TryExecuteReader(dbcmd))
					{
						while (row.Read())
						{
							BundleData data = new BundleData();
							data.BundleID = Database.GetGuid(row, true, "BundleID");
							data.Name = Database.GetString(row, true, "Name");
							data.Shuffle = Database.GetBoolean(row, true, "Shuffle");
							data.Video = Database.GetBoolean(row, true, "Video");
							data.Archived = Database.GetBoolean(row, true, "Archived");
							data.IsReel = Database.GetBoolean(row, true, "IsReel");
							data.Public = Database.GetBoolean(row, true, "Public");
							data.Shared = Database.GetBoolean(row, true, "Shared");
							data.Duration = TimeSpan.FromSeconds(Database.GetInt(row, true, "Duration"));
							yield return data;
						}
					}
				}
			}
		}

		/// <summary>
		/// Yields the reels placed in any loop of the given zone, sorted by name.
		/// </summary>
		public IEnumerable<BundleData> GetReelsByZone(Guid zoneId)
		{
			lock (db.lockdb)
			{
				using (var dbcmd = dbconn.CreateCommand())
				{
					dbcmd.CommandText = sqlSelectReelsByZone;
					Database.AddParam(dbcmd, "@zid", zoneId.ToString());

					using (IDataReader row = TryExecuteReader(dbcmd))
					{
						while (row.Read())
						{
							BundleData data = new BundleData();
							data.BundleID = Database.GetGuid(row, true, "BundleID");
							data.Name = Database.GetString(row, true, "Name");
							data.Shuffle = Database.GetBoolean(row, true, "Shuffle");
							data.Video = Database.GetBoolean(row, true, "Video");
							data.Archived = Database.GetBoolean(row, true, "Archived");
							data.IsReel = Database.GetBoolean(row, true, "IsReel");
							data.Public = Database.GetBoolean(row, true, "Public");
							data.Shared = Database.GetBoolean(row, true, "Shared");
							yield return data;
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns null when no bundle has this id. The id is copied from the argument rather than
		/// read back from the row.
		/// </summary>
		public BundleData GetBundle(Guid bundleId)
		{
			lock (db.lockdb)
			{
				using (var dbc = dbconn.CreateCommand())
				{
					dbc.CommandText = sqlSelectBundle;
					Database.AddParam(dbc, "@BundleID", bundleId.ToString());

					using (IDataReader row = TryExecuteReader(dbc))
					{
						if (row.Read())
						{
							BundleData data = new BundleData
							{
								BundleID = bundleId,
								Name = Database.GetString(row, true, "Name"),
								Shuffle = Database.GetBoolean(row, true, "Shuffle"),
								Video = Database.GetBoolean(row, true, "Video"),
								Archived = Database.GetBoolean(row, true, "Archived"),
								IsReel = Database.GetBoolean(row, true, "IsReel"),
								Public = Database.GetBoolean(row, true, "Public"),
								Shared = Database.GetBoolean(row, true, "Shared"),
								ClientId = Database.GetNullableGuid(row, true, "ClientId")
							};
							return data;
						}
						else
						{
							return null;
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns the reel whose design carries this URN, or null when none does.
		/// </summary>
		public BundleData GetReelByUrn(string urn)
		{
			lock (db.lockdb)
			{
				using (var dbc = dbconn.CreateCommand())
				{
					dbc.CommandText = sqlSelectReelByURN;
					Database.AddParam(dbc, "@URN", urn);

					using (IDataReader row = TryExecuteReader(dbc))
					{
						if (row.Read())
						{
							BundleData data = new BundleData
							{
								BundleID = Database.GetGuid(row, true, "BundleID"),
								Name = Database.GetString(row, true, "Name"),
								Shuffle = Database.GetBoolean(row, true, "Shuffle"),
								Video = Database.GetBoolean(row, true, "Video"),
								Archived = Database.GetBoolean(row, true, "Archived"),
								IsReel = Database.GetBoolean(row, true, "IsReel"),
								Public = Database.GetBoolean(row, true, "Public"),
								Shared = Database.GetBoolean(row, true, "Shared")
							};
							return data;
						}
						else
						{
							return null;
						}
					}
				}
			}
		}

		/// <summary>
		/// Creates a base playlist or reel with every flag off and a NULL BasePlaylistID, and its
		/// default settings row.
		/// </summary>
		public void Insert(Guid bundleId, string name, bool isReel)
		{
			// Both inserts run under one lock hold, so no other command on this connection can run
			// between the Bundles row and its settings row.
			lock (db.lockdb)
			{
				using (var dbc = dbconn.CreateCommand())
				{
					dbc.CommandText = sqlInsert;
					Database.AddParam(dbc, "@BundleID", bundleId.ToString());
					Database.AddParam(dbc, "@Name", name);
					Database.AddParam(dbc, "@Reel", isReel ? "1" : "0");
					Database.AddParam(dbc, "@Shuffle", "0");
					Database.AddParam(dbc, "@Video", "0");
					Database.AddParam(dbc, "@Archived", "0");
					Database.AddParam(dbc, "@Public", "0");
					Database.AddParam(dbc, "@Shared", "0");
					Database.AddParam(dbc, "@BasePlaylistID", null);
					TryExecuteNonQuery(dbc);
				}
				// INSERT IGNORE with a fresh UUID() SettingsID: when a settings row for this
				// bundle already exists, this statement leaves it unchanged.
				using (var dbc = dbconn.CreateCommand())
				{
					dbc.CommandText = sqlInsertDefaultSettings;
					Database.AddParam(dbc, "@BundleID", bundleId.ToString());
					TryExecuteNonQuery(dbc);
				}
			}
		}

		/// <summary>
		/// Writes all bundles in one INSERT statement. Unlike Insert(Guid, string, bool), it
		/// creates no bundle_settings rows. Each row's values come from numbered parameters that
		/// share one command.
		/// </summary>
		public void BatchInsert(IEnumerable<BundleData> bundles)
		{
			Logger.DebugFormat("Entering BatchInsert in thread {0}", Thread.CurrentThread.ManagedThreadId);
			var sw = new Stopwatch();
			sw.Start();
			int rowcount = 0;
			lock (db.lockdb)
			{
				using (var dbcmd = dbconn.CreateCommand())
				{
					// For two bundles the text grows to "... VALUES
					// (@BundleID1,...,@BasePlaylistID1),(@BundleID2,...,@BasePlaylistID2),". The
					// final comma is then replaced below.
					StringBuilder sb = new StringBuilder(sqlInsertBatchBegin);

					foreach (BundleData b in bundles)
					{
						// Pre-increment, so the first row's parameters end in 1. The suffix keeps
						// parameter names unique across rows.
						sb.AppendFormat("(@BundleID{0}", ++rowcount);
						dbcmd.Parameters.Add(new MySqlParameter("@BundleID" + rowcount, MySqlDbType.VarChar) { Value = b.BundleID.ToString() });
						sb.AppendFormat(",@Name{0}", rowcount);
						dbcmd.Parameters.Add(new MySqlParameter("@Name" + rowcount, MySqlDbType.VarChar) { Value = b.Name });
						sb.AppendFormat(",@Reel{0}", rowcount);
						dbcmd.Parameters.Add(new MySqlParameter("@Reel" + rowcount, MySqlDbType.Int16) { Value = b.IsReel ? 1 : 0 });
						sb.AppendFormat(",@Shuffle{0}", rowcount);
						dbcmd.Parameters.Add(new MySqlParameter("@Shuffle" + rowcount, MySqlDbType.Int16) { Value = b.Shuffle ? 1 : 0 });
						sb.AppendFormat(",@Video{0}", rowcount);
						dbcmd.Parameters.Add(new MySqlParameter("@Video" + rowcount, MySqlDbType.Int16) { Value = b.Video ? 1 : 0 });
						sb.AppendFormat(",@Archived{0}", rowcount);
						dbcmd.Parameters.Add(new MySqlParameter("@Archived" + rowcount, MySqlDbType.Int16) { Value = b.Archived ? 1 : 0 });
						sb.AppendFormat(",@Public{0}", rowcount);
						dbcmd.Parameters.Add(new MySqlParameter("@Public" + rowcount, MySqlDbType.Int16) { Value = b.Public ? 1 : 0 });
						sb.AppendFormat(",@Shared{0}", rowcount);
						dbcmd.Parameters.Add(new MySqlParameter("@Shared" + rowcount, MySqlDbType.Int16) { Value = b.Shared ? 1 : 0 });
						sb.AppendFormat(",@BasePlaylistID{0}),", rowcount);
						dbcmd.Parameters.Add(new MySqlParameter("@BasePlaylistID" + rowcount, MySqlDbType.VarChar) { Value = b.BasePlaylistID.ToString() });
					}
					// Turns the trailing comma after the last tuple into a terminating semicolon.
					// With no bundles, the last character is the space at the end of the header,
					// so nothing changes.
					sb.Replace(',', ';', sb.Length - 1, 1);
					String cmdText = sb.ToString();
					Logger.TraceFormat("Batch Insert query: {0}", cmdText);
					// The text only keeps the header's length when the loop added no tuples. In
					// that case the method returns without executing anything and without writing
					// the "Leaving" debug line.
					if (cmdText.Length == sqlInsertBatchBegin.Length)
					{
						Logger.Warn("BatchInsert for empty list (NOT ERROR), skipping");
						return;
					}
					dbcmd.CommandText = cmdText;
					TryExecuteNonQuery(dbcmd);
				}
			}//lock
			sw.Stop();
			Logger.DebugFormat("Leaving BatchInsert in thread {0}, time elapsed: {1} ms", Thread.CurrentThread.ManagedThreadId, sw.ElapsedMilliseconds);
		}

		/// <summary>
		/// Inserts one bundle with every flag and BasePlaylistID taken from the DTO. No
		/// bundle_settings row is created here.
		/// </summary>
		public void Insert(BundleData bundle)
		{
			Logger.DebugFormat("Entering Insert in thread {0}", Thread.CurrentThread.ManagedThreadId);
			var sw = new Stopwatch();
			sw.Start();
			lock (db.lockdb)
			{
				using (var dbcmd = dbconn.CreateCommand())
				{
					dbcmd.CommandText = sqlInsert;
					Database.AddParam(dbcmd, "@BundleID", bundle.BundleID.ToString());
					Database.AddParam(dbcmd, "@Name", bundle.Name);
					Database.AddParam(dbcmd, "@Reel", bundle.IsReel ? "1" : "0");
					Database.AddParam(dbcmd, "@Shuffle", bundle.Shuffle ? "1" : "0");
					Database.AddParam(dbcmd, "@Video", bundle.Video ? "1" : "0");
					Database.AddParam(dbcmd, "@Archived", bundle.Archived ? "1" : "0");
					Database.AddParam(dbcmd, "@Public", bundle.Public ? "1" : "0");
					Database.AddParam(dbcmd, "@Shared", bundle.Shared ? "1" : "0");
					Database.AddParam(dbcmd, "@BasePlaylistID", bundle.BasePlaylistID.ToString());
					TryExecuteNonQuery(dbcmd);
				}
			}
			sw.Stop();
			Logger.DebugFormat("Leaving Insert in thread {0}, time elapsed: {1} ms", Thread.CurrentThread.ManagedThreadId, sw.ElapsedMilliseconds);
		}

		/// <summary>
		/// Shortcut for a playlist that is not a reel; it also creates the default settings row.
		/// </summary>
		public void Insert(Guid bundleId, string name)
		{
			Insert(bundleId, name, false);
		}

		public void InsertReel(Guid bundleId, string name)
		{
			Insert(bundleId, name, true);
		}

		/// <summary>
		/// Removes only the Bundles row. Whether related rows go with it depends on the schema.
		/// </summary>
		public void Delete(Guid bundleId)
		{
			lock (db.lockdb)
			{
				using (var dbc = dbconn.CreateCommand())
				{
					dbc.CommandText = sqlDeleteBundle;
					Database.AddParam(dbc, "@BundleID", bundleId.ToString());
					TryExecuteNonQuery(dbc);
				}
			}
		}

		public void UpdateName(Guid bundleId, string name)
		{
			lock (db.lockdb)
			{
				using (var dbc = dbconn.CreateCommand())
				{
					dbc.CommandText = sqlUpdateBundle;
					Database.AddParam(dbc, "@BundleID", bundleId.ToString());
					Database.AddParam(dbc, "@Name", name);
					TryExecuteNonQuery(dbc);
				}
			}
		}

		public void UpdateShuffle(Guid bundleId, Boolean shuffle)
		{
			lock (db.lockdb)
			{
				using (var dbc = dbconn.CreateCommand())
				{
					dbc.CommandText = sqlUpdateBundleShuffle;
					Database.AddParam(dbc, "@BundleID", bundleId.ToString());
					Database.AddParam(dbc, "@Shuffle", shuffle ? "1" : "0");
					TryExecuteNonQuery(dbc);
				}
			}
		}

		public void UpdateVideo(Guid bundleId, Boolean video)
		{
			lock (db.lockdb)
			{
				using (var dbc = dbconn.CreateCommand())
				{
					dbc.CommandText = sqlUpdateBundleVideo;
					Database.AddParam(dbc, "@BundleID", bundleId.ToString());
					Database.AddParam(dbc, "@Video", video ? "1" : "0");
					TryExecuteNonQuery(dbc);
				}
			}
		}

		public void UpdateArchive(Guid bundleId, Boolean archived)
		{
			lock (db.lockdb)
			{
				using (var dbc = dbconn.CreateCommand())
				{
					dbc.CommandText = sqlUpdateBundleArchived;
					Database.AddParam(dbc, "@BundleID", bundleId.ToString());
					Database.AddParam(dbc, "@Archived", archived ? "1" : "0");
					TryExecuteNonQuery(dbc);
				}
			}
		}

		public void UpdatePublic(Guid bundleId, Boolean @public)
		{
			lock (db.lockdb)
			{
				using (var dbc = dbconn.CreateCommand())
				{
					dbc.CommandText = sqlUpdateBundlePublic;
					Database.AddParam(dbc, "@BundleID", bundleId.ToString());
					Database.AddParam(dbc, "@Public", @public ? "1" : "0");
					TryExecuteNonQuery(dbc);
				}
			}
		}

		/// <summary>
		/// Stores the playlist length in milliseconds in PlaylistDurationMs. The listing queries do
		/// not read this column; they compute Duration from CoreDesigns.
		/// </summary>
		public void UpdateDuration(Guid bundleId, uint milliseconds)
		{
			lock (db.lockdb)
			{
				using (var dbc = dbconn.CreateCommand())
				{
					dbc.CommandText = sqlUpdateBundlePlaylistDurationMs;
					Database.AddParam(dbc, "@BundleID", bundleId.ToString());
					Database.AddParam(dbc, "@PlaylistDurationMs", milliseconds);
					TryExecuteNonQuery(dbc);
				}
			}
		}

		/// <summary>
		/// Retrieves playlist settings
		/// </summary>
		public BundleSettingsData GetBundleSettings(Guid bundleId)
		{
			lock (db.lockdb)
			{
				using (IDbCommand dbc = dbconn.CreateCommand())
				{
					dbc.CommandText = SqlGetBundleSettings;
					Database.AddParam(dbc, "@BundleID", bundleId.ToString());
					using (IDataReader row = TryExecuteReader(dbc))
					{
						if (row.Read())
						{
							// SettingsID is read as a string and parsed, so a value that is not a
							// GUID makes this constructor throw FormatException.
							Guid settingsId = new Guid(Database.GetString(row, true, "SettingsID"));
							string name = Database.GetString(row, true, "Name");
							bool shuffle = Database.GetBoolean(row, true, "Shuffle");
							bool video = Database.GetBoolean(row, true, "Video");
							bool @public = Database.GetBoolean(row, true, "Public");
							bool shared = Database.GetBoolean(row, true, "Shared");
							Guid? clientId = Database.GetNullableGuid(row, true, "ClientId");
							// The constructor receives placeholder values (Endless, zeros, nulls),
							// and the initializer then overwrites them with the stored columns.
							// The stored integers are cast directly to the enum and to uint.
							BundleSettingsData data = new BundleSettingsData(settingsId, bundleId, name, shuffle, video, @public, shared, BundleUpdatePeriods.Endless, 0, null, 0, null)
							{
								Notes = Database.GetString(row, true, "Notes"),
								UpdatePeriod = (BundleUpdatePeriods)Database.GetInt(row, true, "UpdatePeriod"),
								UpdatesVolume = (uint)Database.GetInt(row, true, "UpdatesVolume"),
								SimilarArtistTracksStep = (uint)Database.GetInt(row, true, "SimilarArtistTracksStep"),
								Tags = new List<string>(),
								CopyrightTypeId = Database.GetGuid(row, true, "CopyrightType"),
								ClientId = clientId
							};

							// A NULL or empty Cover gives a length of 0, so Cover stays unset.
							// Otherwise the whole blob is copied into a buffer of exactly that
							// size.
							int coverSize = Database.GetDataLength(row, true, "Cover");
							if (coverSize > 0)
							{
								byte[] buffer = new byte[coverSize];
								row.GetBytes(row.GetOrdinal("Cover"), 0, buffer, 0, coverSize);
								// The stream is not disposed, because GDI+ needs a Bitmap's source
								// stream to stay open for the Bitmap's lifetime.
								MemoryStream ms = new MemoryStream(buffer);
								data.Cover = new Bitmap(ms);
							}

							// Tags are stored as one comma-joined string. Empty and
							// whitespace-only entries are dropped, but entries are not trimmed:
							// "rock, ,jazz" gives "rock" and "jazz", and "a, b" gives "a" and "
							// b".
							foreach (var tagToken in Database.GetString(row, true, "Tags").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
																.Where(tagToken => !String.IsNullOrEmpty(tagToken) && !String.IsNullOrWhiteSpace(tagToken)))
							{
								data.Tags.Add(tagToken);
							}
							return data;
						}
						else
						{
							return null;
						}
					}
				}
			}
		}

		/// <summary>
		/// Saves the dialog in three statements run through db.Transaction: upsert the settings
		/// row, copy name and flags to Bundles, then set ClientId.
		/// </summary>
		public void SetBundleSettings(IBundleSettingsData bundleSettings)
		{
			db.Transaction(String.Format("Updating settings for playlist {0} [{1}]", bundleSettings.Name, bundleSettings.BundleId),
				() =>
				{
					using (var dbcmd = dbconn.CreateCommand())
					{
						dbcmd.CommandText = bundleSettings.CopyrightTypeId != Guid.Empty
												? SqlSetBundleSettings
												: SqlSetBundleSettingsDefault;
						Database.AddParam(dbcmd, "@SettingsID", bundleSettings.SettingsId);
						Database.AddParam(dbcmd, "@BundleID", bundleSettings.BundleId);
						Database.AddParam(dbcmd, "@PlaylistName", bundleSettings.Name);
						Database.AddParam(dbcmd, "@Notes", bundleSettings.Notes);
						// The image is encoded in its own RawFormat, and GetBundleSettings later
						// decodes it with new Bitmap. No cover gives a null parameter.
						byte[] cov = bundleSettings.Cover != null ? bundleSettings.Cover.ToByteArray(bundleSettings.Cover.RawFormat) : null;
						Database.AddParam(dbcmd, "@Cover", cov);
						// Joined with commas to match the split in GetBundleSettings. A tag that
						// itself contains a comma therefore comes back as two tags.
						string tags = bundleSettings.Tags.Count > 0 ? String.Join(",", bundleSettings.Tags) : String.Empty;
						Database.AddParam(dbcmd, "@Tags", tags);
						Database.AddParam(dbcmd, "@SimilarArtistTracksStep", bundleSettings.SimilarArtistTracksStep);
						Database.AddParam(dbcmd, "@UpdatePeriod", (int)bundleSettings.UpdatePeriod);
						Database.AddParam(dbcmd, "@UpdatesVolume", bundleSettings.UpdatesVolume);
						if (bundleSettings.CopyrightTypeId != Guid.Empty)
						{
							Database.AddParam(dbcmd, "@CopyrightType", bundleSettings.CopyrightTypeId);
						}
						TryExecuteNonQuery(dbcmd);
					}

					// Bundles holds its own copy of name, shuffle, video, public and shared, and
					// this statement keeps that copy equal to the settings just saved.
					using (var dbc = dbconn.CreateCommand())
					{
						dbc.CommandText = sqlUpdateBundleExt;
						Database.AddParam(dbc, "@Name", bundleSettings.Name);
						Database.AddParam(dbc, "@BundleID", bundleSettings.BundleId);
						Database.AddParam(dbc, "@Shuffle", bundleSettings.Shuffle);
						Database.AddParam(dbc, "@Video", bundleSettings.Video);
						Database.AddParam(dbc, "@Public", bundleSettings.Public);
						Database.AddParam(dbc, "@Shared", bundleSettings.Shared);
						TryExecuteNonQuery(dbc);
					}

					// ClientId is written whatever its value, so a null ClientId is written too.
					using (var dbc = this.dbconn.CreateCommand())
					{
						dbc.CommandText = sqlUpdatePlaylistClient;
						Database.AddParam(dbc, "@BundleID", bundleSettings.BundleId);
						Database.AddParam(dbc, "@ClientId", bundleSettings.ClientId);
						this.TryExecuteNonQuery(dbc);
					}
				});
		}

		/// <summary>
		/// Retrieves all playlists for automatic and hybrid update
		/// </summary>
		/// <returns>Playlist ids</returns>
		public IEnumerable<Guid> GetBundlesToUpdate()
		{
			lock (db.lockdb)
			{
				using (var dbcmd = dbconn.CreateCommand())
				{
					// Yields only ids. The other selected columns exist for the GROUP BY and
					// HAVING test.
					dbcmd.CommandText = sqlSelectBundlesToUpdate;

					using (IDataReader row = TryExecuteReader(dbcmd))
					{
						while (row.Read())
						{
							yield return Database.GetGuid(row, true, "BundleID");
						}
					}
				}
			}
		}

		/// <summary>
		/// One call deletes at most 1000 rows; compare CountUnusedBundles with the result to decide
		/// whether to run it again.
		/// </summary>
		public void DeleteUnusedBundles()
		{
			Logger.DebugFormat("Entering DeleteUnusedBundles in thread {0}", Thread.CurrentThread.ManagedThreadId);
			var sw = new Stopwatch();
			sw.Start();
			lock (db.lockdb)
			{
				using (var dbcmd = dbconn.CreateCommand())
				{
					dbcmd.CommandText = SqlDeleteUnusedBundles;
					TryExecuteNonQuery(dbcmd);
				}
			}
			sw.Stop();
			Logger.DebugFormat("Leaving DeleteUnusedBundles in thread {0}, time elapsed: {1} ms", Thread.CurrentThread.ManagedThreadId, sw.ElapsedMilliseconds);
		}

		/// <summary>
		/// Returns 0 when the query yields no row. The value counts derived bundles without a loop
		/// spot, including ones still in CorePlayLog, so it can exceed what DeleteUnusedBundles
		/// removes.
		/// </summary>
		public int CountUnusedBundles()
		{
			var count = 0;
			lock (db.lockdb)
			{
				using (var dbcmd = dbconn.CreateCommand())
				{
					dbcmd.CommandText = SqlCountUnusedBundles;
					using (IDataReader row = TryExecuteReader(dbcmd))
					{
						if (row.Read())
						{
							count = Database.GetInt(row, true, "count");
						}
					}
				}
			}
			return count;
		}

	}
}
