/*
 * Base for the logging wrappers: Log stamps a message with the calling user's identity, the
 * subclass's event source and the current UTC time, then inserts it.
 */
namespace CMSMySQLLayer.Logging
{
	using System;
	using System.Threading;
	using DbLayer.DTO;
	using DbLayer.Interface;
	using TorroRen.CMS.Authorization;

	internal class LogRepository
	{
		private readonly CmsEventSource _cmsEventSource;
		private readonly IDbUserEventLogs _dbUserEventLogs;

		public LogRepository(CmsEventSource cmsEventSource, IDbUserEventLogs dbUserEventLogs)
		{
			_cmsEventSource = cmsEventSource;
			_dbUserEventLogs = dbUserEventLogs;
		}

		protected void Log(string message)
		{
			// Requires the current principal's identity to be a CmsIdentity; otherwise cmsIdentity
			// is null and building the entry throws.
			var cmsIdentity = Thread.CurrentPrincipal.Identity as CmsIdentity;

			var eventLog = new UserEventLog
			{
				UserAccountId = cmsIdentity.Id,
				UserAccountLogin = cmsIdentity.Login,
				ClientName = cmsIdentity.ClientName,
				EventSourceId = (int) _cmsEventSource,
				Message = message,
				CreatedTimeUtc = DateTime.UtcNow
			};

			_dbUserEventLogs.InsertUserEventLog(eventLog);
		}
	}
}
