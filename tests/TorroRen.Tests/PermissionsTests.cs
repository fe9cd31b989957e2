using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security;
using System.Threading;
using Gtk;
using TorroRen.CMS;
using Xunit;

namespace TorroRen.Tests
{
	/// <summary>
	/// 024: the console refuses what the role may not do, and updates itself at start.
	/// </summary>
	public class PermissionsTests
	{
		private static readonly Assembly Cms = typeof(LoginWindow).Assembly;

		// An operator's clicks on the user-account buttons end in the SecurityException that AppCMS's GLib
		// handler turns into "Недостаточно прав…", and nothing is written; a SuperAdmin gets the registration window.
		[Fact]
		public void ClientsWidget_OperatorRefused_SuperAdminOpensRegistration()
		{
			Application.Init();
			var clientId = Guid.NewGuid();
			(TestDb.Open() as IDisposable)?.Dispose();
			TestDb.Scalar("INSERT INTO clients (ClientID, Name, DisplayName) VALUES (@p0, @p1, @p1)", clientId.ToString(), "perm-" + clientId.ToString("N"));
			var appCms = Cms.GetType("TorroRen.CMS.AppCMS");
			appCms.GetField("_db", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, TestDb.Open());
			appCms.GetField("_cm", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, new ClientsManager());
			var widget = new ClientsWidget();
			var tree = (TreeView)typeof(ClientsWidget).GetField("ClientsTreeView", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(widget);
			TreeIter iter;
			tree.Model.GetIterFirst(out iter);
			while (!clientId.Equals(tree.Model.GetValue(iter, 1)))
				tree.Model.IterNext(ref iter);
			tree.Selection.SelectIter(iter);

			Exception raised = null;
			GLib.UnhandledExceptionHandler handler = args => raised = (Exception)args.ExceptionObject;
			GLib.ExceptionManager.UnhandledException += handler;
			try
			{
				TestDb.SignIn("Operator");
				foreach (var name in new[] { "UserAccountsAddButton", "UserAccountsDeleteButton", "JournalButton" })
				{
					raised = null;
					((Button)typeof(ClientsWidget).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(widget)).Click();
					Assert.IsType<SecurityException>(raised?.InnerException);
				}
				Assert.Empty(Window.ListToplevels().OfType<RegisterWindow>());
				Assert.Equal(0L, Convert.ToInt64(TestDb.Scalar("SELECT COUNT(*) FROM user_accounts WHERE ClientId = @p0", clientId.ToString())));

				TestDb.SignIn("SuperAdmin");
				raised = null;
				((Button)typeof(ClientsWidget).GetField("UserAccountsAddButton", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(widget)).Click();
				Assert.Null(raised);
				var register = Window.ListToplevels().OfType<RegisterWindow>().Single();
				register.Destroy();
			}
			finally
			{
				GLib.ExceptionManager.UnhandledException -= handler;
				widget.Destroy();
			}
		}

		// Each attributed method demands its resource and operation before it touches anything, so a role
		// the rules refuse is stopped at the top of the method.
		[Theory]
		[InlineData("MainWindow", "DeleteGroupOrPlayer", "Operator")]
		[InlineData("MainWindow", "OnRenamePlayerOrGroupActivated", "MusicEditor")]
		[InlineData("PlaylistWidget", "AddPlaylist", "Operator")]
		[InlineData("PlaylistWidget", "CreateMbCommander", "Operator")]
		[InlineData("PlaylistWidget", "DeletePlaylistItem", "Operator")]
		[InlineData("PlaylistWidget", "ShowBundleSettings", "Operator")]
		[InlineData("ClientsWidget", "OnUserAccountsUpdateButtonClicked", "Admin")]
		public void AttributedMethod_RefusedRole_Throws(string type, string method, string role)
		{
			TestDb.SignIn(role);
			var target = FormatterServices.GetUninitializedObject(Cms.GetType("TorroRen.CMS." + type));
			var info = target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance);
			var ex = Assert.Throws<TargetInvocationException>(() => info.Invoke(target, new object[info.GetParameters().Length]));
			Assert.IsType<SecurityException>(ex.InnerException);
		}

		/// <summary>
		/// A program folder in the temp directory as AutoUpdate sees it: the exe copied (Mono reads the configuration
		/// beside the real file), the rest linked; AutoUpdate on, the feed a folder beside it.
		/// </summary>
		private static string ProgramWithFeed(out string feed)
		{
			string bin = Path.GetDirectoryName(new Uri(typeof(PermissionsTests).Assembly.CodeBase).LocalPath);
			while (!Directory.Exists(Path.Combine(bin, "024_TorroRenCMS")))
				bin = Path.GetDirectoryName(bin);
			bin = Path.Combine(bin, "024_TorroRenCMS", "bin", "Debug", "net48");
			string root = Path.Combine(Path.GetTempPath(), "cms-update-" + Guid.NewGuid().ToString("N"));
			string dir = Path.Combine(root, "app");
			feed = Path.Combine(root, "feed");
			Directory.CreateDirectory(dir);
			Directory.CreateDirectory(feed);
			foreach (var file in Directory.GetFiles(bin).Where(f => !f.EndsWith(".exe") && !f.EndsWith(".exe.config")))
				Mono.Unix.UnixFileSystemInfo.GetFileSystemEntry(file).CreateSymbolicLink(Path.Combine(dir, Path.GetFileName(file)));
			File.Copy(Path.Combine(bin, "TorroRen.CMS.exe"), Path.Combine(dir, "TorroRen.CMS.exe"));
			File.WriteAllText(Path.Combine(dir, "TorroRen.CMS.exe.config"),
				File.ReadAllText(Path.Combine(bin, "TorroRen.CMS.exe.config"))
					.Replace("value=\"33062\"", "value=\"" + TestDb.Port + "\"")
					.Replace("key=\"AutoUpdate\" value=\"false\"", "key=\"AutoUpdate\" value=\"true\"")
					.Replace("key=\"NuGetUpdateUrl\" value=\"\"", "key=\"NuGetUpdateUrl\" value=\"" + feed + "\""));
			// An older package of the program and a newer one of another id are never taken.
			Package(feed, "TorroRen.CMS.0.9.nupkg", "content/old.txt", null);
			Package(feed, "TorroRen.CMS.Tools.9.0.0.nupkg", "content/tools.txt", null);
			return dir;
		}

		private static void Package(string feed, string name, string entry, string file)
		{
			using (var zip = ZipFile.Open(Path.Combine(feed, name), ZipArchiveMode.Create))
			{
				zip.CreateEntry(entry);
				if (file != null)
					zip.CreateEntryFromFile(file, "lib/net48/TorroRen.CMS.exe");
			}
		}

		private static Process Start(string dir)
		{
			return Process.Start(new ProcessStartInfo("mono", "TorroRen.CMS.exe") { WorkingDirectory = dir, UseShellExecute = false });
		}

		// With a newer TorroRen.CMS package in the feed, the start puts its files over the program's folder,
		// exits and the new program is started.
		[Fact]
		public void AutoUpdate_NewerPackage_ReplacesFilesAndRelaunches()
		{
			string feed;
			string dir = ProgramWithFeed(out feed);
			try
			{
				// The new program: version 2.0, it leaves a mark when started.
				string source = Path.Combine(feed, "v2.cs");
				File.WriteAllText(source, "[assembly: System.Reflection.AssemblyVersion(\"2.0.0.0\")] static class P { static void Main() { System.IO.File.WriteAllText(\"started\", \"2.0\"); } }");
				Process.Start("mcs", "-out:" + source + ".exe " + source).WaitForExit();
				Package(feed, "TorroRen.CMS.2.0.0.nupkg", "content/docs/notes.txt", source + ".exe");

				var process = Start(dir);
				Assert.True(process.WaitForExit(60000));
				Assert.Equal(0, process.ExitCode);
				Assert.Equal(new Version(2, 0, 0, 0), AssemblyName.GetAssemblyName(Path.Combine(dir, "TorroRen.CMS.exe")).Version);
				Assert.True(File.Exists(Path.Combine(dir, "docs", "notes.txt")));
				Assert.False(File.Exists(Path.Combine(dir, "old.txt")) || File.Exists(Path.Combine(dir, "tools.txt")));
				for (int i = 0; i < 40 && !File.Exists(Path.Combine(dir, "started")); i++)
					Thread.Sleep(250);
				Assert.Equal("2.0", File.ReadAllText(Path.Combine(dir, "started")));
			}
			finally
			{
				Directory.Delete(Path.GetDirectoryName(dir), true);
			}
		}
	}
}
