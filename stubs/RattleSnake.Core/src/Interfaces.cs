// Stand-in for RattleSnake.Core.Interfaces (the self-updater's configuration and logger contracts) used by
// TorroRen.CMS (AppCMS.AutoUpdate).
namespace RattleSnake.Core.Interfaces
{
	public enum Level
	{
		Debug,
		Info,
		Warn,
		Error
	}

	public interface ILogger
	{
		void Log(Level level, string message);
	}

	public interface IUpdateConfiguration
	{
		IUpdateConfiguration Update(string packageId, string feedUrl);

		IUpdateConfiguration OverwriteContentFiles();

		IUpdateConfiguration UseLogger(ILogger logger);

		IUpdateConfiguration RelaunchSelfAfterUpdate();

		IUpdateConfiguration DoNotBackup();
	}

	public interface IAppUpdater
	{
		bool Execute();
	}
}
