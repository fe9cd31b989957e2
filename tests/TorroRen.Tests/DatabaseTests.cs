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
		/// Same text as ClaimTypes.System, so the stored claims match the ones CmsIdentity is
		/// checked against in AuthorizationTests.
		/// </summary>
		private const string SystemClaim = "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/system";
		/// <summary>
		/// Same text as ClaimTypes.Role.
		/// </summary>
		private const string RoleClaim = "http://schemas.microsoft.com/ws/2008/06/identity/claims/role";

		// An empty CMSos reaches the last version; a second Migrate changes nothing.
		[Fact]
		public void Migrate_TakesEmptyDatabaseToLastVersion_AndRerunIsNoOp()
		{
			TestDb.SignIn("SuperAdmin");
			using (var db = TestDb.Open())
			{
				// TestDb.Open already hands back a migrated database, so the version is 78 before
				// Migrate runs. Raise this number when a migration is added.
				Assert.Equal("78", TestDb.Scalar("SELECT value FROM metadata WHERE name='Schema.Version'"));
				new DbMigration(db).Migrate();
				Assert.Equal("78", TestDb.Scalar("SELECT value FROM metadata WHERE name='Schema.Version'"));
				Assert.Equal(5L, TestDb.Scalar("SELECT COUNT(*) FROM copyright_types"));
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

				// Both the password and the login must match in case: "secret123" and "Operator1"
				// each find nothing.
				Assert.Null(accounts.GetUserAccount("operator1", "secret123"));
				Assert.Null(accounts.GetUserAccount("Operator1", "Secret123"));
				Assert.Null(accounts.GetUserAccount("nobody", "Secret123"));
			}
		}
	}
}
