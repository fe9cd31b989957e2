// Stand-in for RattleSnake.Core (AppUpdateFactory, FileLogger) used by TorroRen.CMS (AppCMS.AutoUpdate). It records
// the requested update in the log and applies none: Execute answers false, so the console keeps running.
using System;
using System.IO;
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

			/// <summary>True would mean an update was applied and the process should exit; no update is applied here.</summary>
			public bool Execute()
			{
				if (string.IsNullOrEmpty(_packageId))
				{
					throw new InvalidOperationException("No package to update: call Update(id, feed) first");
				}

				Log(Level.Info, string.Format(
					"Update check for {0} from {1} (overwrite content: {2}, relaunch: {3}, backup: {4}): no update applied",
					_packageId, _feedUrl, _overwriteContent, _relaunch, _backup));
				return false;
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
			_path = path;
		}

		public void Log(Level level, string message)
		{
			if (level < _minLevel)
			{
				return;
			}

			File.AppendAllText(_path, string.Format("{0:yyyy-MM-dd HH:mm:ss} {1} {2}{3}", DateTime.Now, level, message,
				Environment.NewLine));
		}
	}
}
