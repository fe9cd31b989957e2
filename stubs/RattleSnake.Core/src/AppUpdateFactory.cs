// Stand-in for RattleSnake.Core (AppUpdateFactory, FileLogger) used by TorroRen.CMS (AppCMS.AutoUpdate).
// Execute updates the program from the feed given to Update(id, feed): a folder (path or file:// URI) or an
// http(s) address whose page links the packages. Packages are named <id>.<version>.nupkg (a zip). The highest
// version above the running one (the entry assembly's version) is applied over the program's folder
// (AppDomain BaseDirectory): files under lib/<framework>/ (the assemblies; the framework folder is dropped) always
// replace the installed ones; files under content/ are added, and replace installed ones only with
// OverwriteContentFiles. Replaced files are first copied to backup/<running version>/ unless DoNotBackup. The
// package must carry the program assembly built with the package's version. After an update the program is started
// again when RelaunchSelfAfterUpdate was asked, and Execute answers true; with no newer package it answers false.
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;
using RattleSnake.Core.Interfaces;

namespace RattleSnake.Core
{
	public static class AppUpdateFactory
	{
		public static IAppUpdater Setup(Action<IUpdateConfiguration> configure)
		{
			var config = new AppUpdater();
			configure(config);
			return config;
		}

		private class AppUpdater : IUpdateConfiguration, IAppUpdater
		{
			private string _packageId;
			private string _feedUrl;
			private ILogger _logger;
			private bool _overwriteContent;
			private bool _relaunch;
			private bool _backup = true;

			public IUpdateConfiguration Update(string packageId, string feedUrl)
			{
				_packageId = packageId;
				_feedUrl = feedUrl;
				return this;
			}

			public IUpdateConfiguration OverwriteContentFiles()
			{
				_overwriteContent = true;
				return this;
			}

			public IUpdateConfiguration UseLogger(ILogger logger)
			{
				_logger = logger;
				return this;
			}

			public IUpdateConfiguration RelaunchSelfAfterUpdate()
			{
				_relaunch = true;
				return this;
			}

			public IUpdateConfiguration DoNotBackup()
			{
				_backup = false;
				return this;
			}

			/// <summary>Applies the newest package above the running version; true when one was applied.</summary>
			public bool Execute()
			{
				if (string.IsNullOrEmpty(_packageId))
				{
					throw new InvalidOperationException("No package to update: call Update(id, feed) first");
				}

				var entry = Assembly.GetEntryAssembly();
				var running = entry.GetName().Version;
				Log(Level.Info, string.Format("Looking for {0} newer than {1} in {2}", _packageId, running, _feedUrl));

				// Package file name (or link) -> its version.
				var pattern = new Regex(Regex.Escape(_packageId) + @"\.(\d+(\.\d+){1,3})\.nupkg", RegexOptions.IgnoreCase);
				Uri feedUri;
				bool web = Uri.TryCreate(_feedUrl, UriKind.Absolute, out feedUri) &&
					(feedUri.Scheme == Uri.UriSchemeHttp || feedUri.Scheme == Uri.UriSchemeHttps);
				string folder = web ? null : (feedUri != null && feedUri.IsFile ? feedUri.LocalPath : _feedUrl);
				var names = web
					? pattern.Matches(new WebClient().DownloadString(feedUri)).Cast<Match>().Select(m => m.Value)
					: Directory.GetFiles(folder).Select(Path.GetFileName);
				var newest = names
					.Select(n => new { Name = n, Match = pattern.Match(n) })
					.Where(p => p.Match.Success && p.Match.Value.Length == p.Name.Length)
					.Select(p => new { p.Name, Version = new Version(p.Match.Groups[1].Value) })
					.Where(p => p.Version > running)
					.OrderByDescending(p => p.Version)
					.FirstOrDefault();
				if (newest == null)
				{
					Log(Level.Info, "No newer package");
					return false;
				}

				string package = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".nupkg");
				if (web)
				{
					var baseUri = feedUri.AbsoluteUri.EndsWith("/") ? feedUri : new Uri(feedUri.AbsoluteUri + "/");
					new WebClient().DownloadFile(new Uri(baseUri, newest.Name), package);
				}
				else
				{
					File.Copy(Path.Combine(folder, newest.Name), package);
				}

				Log(Level.Info, string.Format("Updating {0} from {1} to {2}", _packageId, running, newest.Version));
				string programDir = AppDomain.CurrentDomain.BaseDirectory;
				try
				{
					using (var zip = ZipFile.OpenRead(package))
					{
						foreach (var file in zip.Entries.Where(e => e.Name.Length > 0))
						{
							var parts = Uri.UnescapeDataString(file.FullName).Split('/', '\\');
							bool lib = parts[0].Equals("lib", StringComparison.OrdinalIgnoreCase) && parts.Length > 2;
							bool content = parts[0].Equals("content", StringComparison.OrdinalIgnoreCase);
							if (!lib && !content)
							{
								continue;
							}

							string target = Path.Combine(programDir, Path.Combine(parts.Skip(lib ? 2 : 1).ToArray()));
							if (File.Exists(target))
							{
								if (content && !_overwriteContent)
								{
									continue;
								}

								if (_backup)
								{
									string copy = Path.Combine(programDir, "backup", running.ToString(),
										target.Substring(programDir.Length).TrimStart(Path.DirectorySeparatorChar));
									Directory.CreateDirectory(Path.GetDirectoryName(copy));
									File.Copy(target, copy, true);
								}
							}

							// A new file takes the old one's name, so a running program's mapped files stay intact.
							Directory.CreateDirectory(Path.GetDirectoryName(target));
							file.ExtractToFile(target + ".update", true);
							File.Delete(target);
							File.Move(target + ".update", target);
							Log(Level.Debug, "Updated " + target);
						}
					}
				}
				finally
				{
					File.Delete(package);
				}

				Log(Level.Info, string.Format("{0} updated to {1}", _packageId, newest.Version));
				if (_relaunch)
				{
					var args = Environment.GetCommandLineArgs().Skip(1).Select(a => "\"" + a + "\"");
					bool mono = Type.GetType("Mono.Runtime") != null;
					Process.Start(new ProcessStartInfo(
						mono ? "mono" : entry.Location,
						string.Join(" ", (mono ? new[] { "\"" + entry.Location + "\"" } : new string[0]).Concat(args)))
					{
						UseShellExecute = false
					});
				}

				return true;
			}

			private void Log(Level level, string message)
			{
				_logger?.Log(level, message);
			}
		}
	}

	/// <summary>Appends messages at or above the given level to a text file.</summary>
	public class FileLogger : ILogger
	{
		private readonly Level _minLevel;
		private readonly string _path;

		public FileLogger(Level minLevel, string path)
		{
			_minLevel = minLevel;
			// The caller names the file Windows-style (log\update.log).
			_path = path.Replace('\\', Path.DirectorySeparatorChar);
		}

		public void Log(Level level, string message)
		{
			if (level < _minLevel)
			{
				return;
			}

			string directory = Path.GetDirectoryName(_path);
			if (!string.IsNullOrEmpty(directory))
			{
				Directory.CreateDirectory(directory);
			}

			File.AppendAllText(_path, string.Format("{0:yyyy-MM-dd HH:mm:ss} {1} {2}{3}", DateTime.Now, level, message,
				Environment.NewLine));
		}
	}
}
