using System;
using System.Security.Claims;
using System.Threading;
using CMSMySQLLayer;
using MySql.Data.MySqlClient;
using TorroRen.CMS.Authorization;

namespace TorroRen.Tests
{
	/// <summary>
	/// The private test MariaDB (scripts/mariadb.sh start 33061): the first Open of a test run drops and
	/// recreates CMSos and migrates it to the last version; every Open returns a new connected Database,
	/// which the test disposes (using).
	/// </summary>
	public static class TestDb
	{
		public const string Server = "127.0.0.1";
		public static readonly string Port = Environment.GetEnvironmentVariable("TEST_DB_PORT") ?? "33061";
		public const string User = "cmsserver";
		public const string Password = "cmsserver";

		private static readonly object sync = new object();
		private static bool migrated;

		public static Database Open()
		{
			lock (sync)
			{
				if (!migrated)
				{
					Recreate();
					var first = new Database(Server, "CMSos", User, Password, Port);
					new DbMigration(first).Migrate();
					migrated = true;
					return first;
				}
			}
			return new Database(Server, "CMSos", User, Password, Port);
		}

		/// <summary>
		/// Signs a desktop user with the role in on this thread, as LoginWindow and AppCMS.OnLogged do;
		/// the audit decorators of the repositories write the journal under this identity.
		/// </summary>
		public static CmsIdentity SignIn(string role)
		{
			var identity = new CmsIdentity(Guid.NewGuid(), "Тестовый " + role, "Тестовый клиент", new[]
			{
				new Claim(ClaimTypes.System, CmsSystemTypes.Desktop),
				new Claim(ClaimTypes.Role, role),
			}) { Login = "test-" + role.ToLowerInvariant() };
			Thread.CurrentPrincipal = new ClaimsPrincipal(identity);
			return identity;
		}

		/// <summary>A plain query on the test database, for checks the repositories do not offer.</summary>
		public static object Scalar(string sql, params object[] args)
		{
			using (var connection = new MySqlConnection(ConnectionString("CMSos")))
			using (var command = new MySqlCommand(sql, connection))
			{
				connection.Open();
				for (int i = 0; i < args.Length; i++)
					command.Parameters.AddWithValue("@p" + i, args[i]);
				return command.ExecuteScalar();
			}
		}

		private static void Recreate()
		{
			using (var connection = new MySqlConnection(ConnectionString(null)))
			using (var command = new MySqlCommand("DROP DATABASE IF EXISTS CMSos; CREATE DATABASE CMSos CHARACTER SET utf8 COLLATE utf8_general_ci", connection))
			{
				connection.Open();
				command.ExecuteNonQuery();
			}
		}

		private static string ConnectionString(string database)
		{
			return "Server=" + Server + ";Port=" + Port + ";User ID=" + User + ";Password=" + Password +
				(database == null ? "" : ";Database=" + database) + ";Pooling=false;CharSet=utf8";
		}
	}
}
