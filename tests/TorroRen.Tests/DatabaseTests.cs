/*
 * Exercises the database layer against the private MariaDB, one scenario per test: schema
 * migration, the login lookup, journal deletion and batch insert of zone loops. Each test signs in
 * as SuperAdmin before TestDb.Open and disposes the database at the end of its using block. Checks
 * go through the layer's own readers or through raw SQL run by TestDb.Scalar. Test data is keyed
 * by fresh GUIDs or a separate event source, so earlier rows in the shared database do not disturb
 * the checks.
 */
using System;
using System.Linq;
using CMSMySQLLayer;
using DbLayer.DTO;
using Xunit;

namespace TorroRen.Tests
{
	/// <summary>
	/// 004 against the private MariaDB (port 33061): migration and the login lookup.
	/// </summary>
	public class DatabaseTests
	{
		/// <summary>
		/// Same text as ClaimTypes.System and ClaimTypes.Role, so the stored claims match what the
		/// rest of the program compares against.
		/// </summary>
		private const string SystemClaim = "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/system";
		private const string RoleClaim = "http://schemas.microsoft.com/ws/2008/06/identity/claims/role";

		// An empty CMSos reaches the last version; a second Migrate changes nothing.
		[Fact]
		public void Migrate_TakesEmptyDatabaseToLastVersion_AndRerunIsNoOp()
		{
			TestDb.SignIn("SuperAdmin");
			using (var db = TestDb.Open())
			{
				// The version is checked before Migrate too: Open must already hand out a database
				// at 78, so the second check proves a rerun leaves it there.
				Assert.Equal("78", TestDb.Scalar("SELECT value FROM metadata WHERE name='Schema.Version'"));
				new DbMigration(db).Migrate();
				Assert.Equal("78", TestDb.Scalar("SELECT value FROM metadata WHERE name='Schema.Version'"));
				// COUNT(*) comes back from MySQL as a 64-bit value, so the expected value must be
				// a long; a plain 5 would not equal the boxed result.
				Assert.Equal(5L, TestDb.Scalar("SELECT COUNT(*) FROM copyright_types"));
				// The states are sorted first because the reader promises no order.
				Assert.Equal(new[] { 0, 1, 2, 3, 4 }, db.DbPlayerServiceState.GetAvailablePlayerServiceStates().OrderBy(x => x).ToArray());
			}
		}

		private static UserAccount NewUser(string login, string password, Guid clientId, string role)
		{
			var id = Guid.NewGuid();
			return new UserAccount
			{
				Id = id,
				ClientId = clientId,
				Login = login,
				Name = "Пользователь " + login,
				Password = password,
				UserClaims = new[]
				{
					new UserClaim { Id = Guid.NewGuid(), UserId = id, Type = SystemClaim, Value = "Desktop" },
					new UserClaim { Id = Guid.NewGuid(), UserId = id, Type = RoleClaim, Value = role },
				}
			};
		}

		// The login lookup matches login and password exactly (case-sensitive) and brings the claims.
		[Fact]
		public void LoginLookup_RightPasswordFindsUserWithClaims_WrongOrOtherCaseFindsNothing()
		{
			TestDb.SignIn("SuperAdmin");
			using (var db = TestDb.Open())
			{
				var accounts = new DbUserAccounts(db);
				accounts.InsertUserAccount(NewUser("operator1", "Secret123", Guid.Empty, "Operator"));

				var found = accounts.GetUserAccount("operator1", "Secret123");
				Assert.NotNull(found);
				Assert.Equal("Пользователь operator1", found.Name);
				Assert.Contains(found.UserClaims, c => c.Type == SystemClaim && c.Value == "Desktop");
				Assert.Contains(found.UserClaims, c => c.Type == RoleClaim && c.Value == "Operator");

				// Each lookup changes one thing: password case, login case, unknown login; all
				// must miss.
				Assert.Null(accounts.GetUserAccount("operator1", "secret123"));
				Assert.Null(accounts.GetUserAccount("Operator1", "Secret123"));
				Assert.Null(accounts.GetUserAccount("nobody", "Secret123"));
			}
		}

		// A journal entry is deleted by its numeric id; the other entries stay.
		[Fact]
		public void UserEventLog_DeletedById_OthersStay()
		{
			TestDb.SignIn("SuperAdmin");
			using (var db = TestDb.Open())
			{
				// A fixed timestamp, with source 9 kept for this test, lets a window of one second
				// either side catch exactly these two entries.
				var at = new DateTime(2001, 2, 3, 4, 5, 6);
				foreach (var message in new[] { "удалить", "оставить" })
					db.UserEventLogs.InsertUserEventLog(new UserEventLog { UserAccountId = Guid.NewGuid(), UserAccountLogin = "log", ClientName = "", EventSourceId = 9, Message = message, CreatedTimeUtc = at });
				var logs = db.UserEventLogs.GetUserEventLogs(9, at.AddSeconds(-1), at.AddSeconds(1), 0, 10).ToList();
				// Single also checks that the query returned the "удалить" entry only once.
				db.UserEventLogs.DeleteUserEventLog(logs.Single(l => l.Message == "удалить").Id);
				Assert.Equal(new[] { "оставить" }, db.UserEventLogs.GetUserEventLogs(9, at.AddSeconds(-1), at.AddSeconds(1), 0, 10).Select(l => l.Message));
			}
		}

		// Loops inserted in one batch read back with every field in its place.
		[Fact]
		public void ZoneLoops_BatchInsert_ReadBackAsWritten()
		{
			TestDb.SignIn("SuperAdmin");
			using (var db = TestDb.Open())
			{
				var pid = Guid.NewGuid();
				db.Players.InsertNewPlayer(pid, "1.0", "HW-" + pid, "MAC-" + pid);
				// The new player must already have a zone; First throws if InsertNewPlayer made
				// none.
				var zone = db.Players.GetZones(pid).First().ZoneID;
				var loops = new[]
				{
					new ZoneLoop { ZoneLoopID = Guid.NewGuid(), ZoneID = zone, Start = 1000, End = 5000, LengthS = 60, FixedSpots = true, Overbookable = false },
					new ZoneLoop { ZoneLoopID = Guid.NewGuid(), ZoneID = zone, Start = 7000, End = 9000, LengthS = 30, FixedSpots = false, Overbookable = true },
				};
				new DbZoneLoops(db).BatchInsert(loops);
				foreach (var loop in loops)
				{
					var read = db.ZoneLoops.GetZoneLoop(loop.ZoneLoopID);
					// Object arrays compare element by element, so one assert checks all six
					// fields and shows which field differs.
					Assert.Equal(new object[] { zone, loop.Start, loop.End, loop.LengthS, loop.FixedSpots, loop.Overbookable },
						new object[] { read.ZoneID, read.Start, read.End, read.LengthS, read.FixedSpots, read.Overbookable });
				}
			}
		}
	}
}
