using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Claims;
using System.Threading;
using DbLayer.DTO;
using Gtk;
using TorroRen.CMS;
using Xunit;
using static TorroRen.Tests.Widgets;

namespace TorroRen.Tests
{
	/// <summary>
	/// 024: the start of the console and the login window, under Xvfb (DISPLAY).
	/// </summary>
	public class ConsoleStartTests
	{
		private static readonly Assembly Cms = typeof(LoginWindow).Assembly;

		private static string Run(string file, string args)
		{
			var p = Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = true });
			string output = p.StandardOutput.ReadToEnd();
			p.WaitForExit();
			return output;
		}

		/// <summary>A desktop user (or one without the Desktop claim) in the test database, which AppCMS uses.</summary>
		private static string NewUser(string password, bool desktop)
		{
			Application.Init();
			TestDb.SignIn("SuperAdmin");
			var db = TestDb.Open();
			Cms.GetType("TorroRen.CMS.AppCMS").GetField("_db", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, db);
			var id = Guid.NewGuid();
			var login = "u" + id.ToString("N").Substring(0, 8);
			var claims = new[] { new UserClaim { Id = Guid.NewGuid(), UserId = id, Type = ClaimTypes.Role, Value = "Operator" } };
			if (desktop)
				claims = claims.Concat(new[] { new UserClaim { Id = Guid.NewGuid(), UserId = id, Type = ClaimTypes.System, Value = "Desktop" } }).ToArray();
			db.UserAccounts.InsertUserAccount(new UserAccount { Id = id, Login = login, Name = "Пользователь " + login, Password = password, UserClaims = claims });
			return login;
		}

		private static LoggedEventArgs Login(string login, string password, out string error)
		{
			var window = new LoginWindow(login, password);
			LoggedEventArgs logged = null;
			window.Logged += (s, e) => logged = e;
			Find<Button>(window, "LoginButton").Click();
			var errorView = Find<Widget>(window, "ErrorView");
			error = errorView != null && errorView.Visible ? Find<TextView>(errorView, "Textview").Buffer.Text : null;
			window.Destroy();
			return logged;
		}

		// The right password lets a desktop user in, with the identity the rest of the session uses.
		[Fact]
		public void Login_RightPassword_RaisesLoggedWithIdentity()
		{
			var login = NewUser("Secret123", true);
			string error;
			var logged = Login(login, "Secret123", out error);
			Assert.Null(error);
			Assert.NotNull(logged);
			Assert.True(logged.CmsIdentity.IsAuthenticated);
			Assert.Equal("Пользователь " + login, logged.CmsIdentity.Name);
			Assert.True(logged.MustSave);
		}

		// A wrong password, a user without the Desktop claim and an empty password are refused with the
		// program's message, and nobody is logged in.
		[Theory]
		[InlineData("Wrong1234", true, "Неверный логин или пароль")]
		[InlineData("Secret123", false, "Не является Desktop пользователем")]
		[InlineData(" ", true, "Поле \"Пароль\" не может быть пустым")]
		public void Login_Refused_ShowsMessage(string typed, bool desktop, string message)
		{
			var login = NewUser("Secret123", desktop);
			string error;
			var logged = Login(login, typed, out error);
			Assert.Null(logged);
			Assert.Equal(message, error);
		}

		// Started from its build output (024_TorroRenCMS/bin/Debug/net48), the console connects to the database, migrates it and shows the
		// login window. The run uses the test database: a copy of the configuration points it at port 33061.
		[Fact]
		public void Start_ReachesLoginWindow()
		{
			(TestDb.Open() as IDisposable)?.Dispose();
			string bin = Path.GetDirectoryName(new Uri(typeof(ConsoleStartTests).Assembly.CodeBase).LocalPath);
			while (!Directory.Exists(Path.Combine(bin, "024_TorroRenCMS")))
				bin = Path.GetDirectoryName(bin);
			bin = Path.Combine(bin, "024_TorroRenCMS", "bin", "Debug", "net48");
			string dir = Path.Combine(Path.GetTempPath(), "cms-start-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			// The exe is copied (Mono reads the configuration beside the real file), the rest linked.
			foreach (var file in Directory.GetFiles(bin).Where(f => !f.EndsWith(".exe") && !f.EndsWith(".exe.config")))
				Mono.Unix.UnixFileSystemInfo.GetFileSystemEntry(file).CreateSymbolicLink(Path.Combine(dir, Path.GetFileName(file)));
			File.Copy(Path.Combine(bin, "TorroRen.CMS.exe"), Path.Combine(dir, "TorroRen.CMS.exe"));
			File.WriteAllText(Path.Combine(dir, "TorroRen.CMS.exe.config"),
				File.ReadAllText(Path.Combine(bin, "TorroRen.CMS.exe.config")).Replace("value=\"33062\"", "value=\"" + TestDb.Port + "\""));

			var process = Process.Start(new ProcessStartInfo("mono", "TorroRen.CMS.exe")
				{ WorkingDirectory = dir, UseShellExecute = false, RedirectStandardError = true });
			try
			{
				bool found = false;
				for (int i = 0; i < 60 && !found && !process.HasExited; i++)
				{
					Thread.Sleep(500);
					// Window titles are read with xprop: xdotool's --name does not match UTF-8 titles reliably.
					found = Run("xdotool", "search --onlyvisible --pid " + process.Id).Split('\n')
						.Where(w => w.Trim() != "")
						.Any(w => Run("xprop", "-id " + w.Trim() + " _NET_WM_NAME").Contains("\"Авторизация\""));
				}
				Assert.False(process.HasExited, "the console ended: " + (process.HasExited ? process.StandardError.ReadToEnd() : ""));
				Assert.True(found, "no login window");
			}
			finally
			{
				if (!process.HasExited)
					process.Kill();
				Directory.Delete(dir, true);
			}
		}
	}
}
