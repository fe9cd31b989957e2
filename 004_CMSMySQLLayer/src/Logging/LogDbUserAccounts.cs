/*
 * Wraps another IDbUserAccounts and forwards every call to it, logging inserts, updates and
 * deletes under the UserAccounts source. Lookups, including the password-taking overloads, are
 * passed straight through and never logged.
 */
using System;
using System.Collections.Generic;
using DbLayer.DTO;
using DbLayer.Interface;

namespace CMSMySQLLayer.Logging
{
	internal class LogDbUserAccounts : LogRepository, IDbUserAccounts
	{
		private readonly IDbUserAccounts _dbUserAccounts;

		public LogDbUserAccounts(IDbUserEventLogs dbUserEventLogs, IDbUserAccounts dbUserAccounts)
			: base(CmsEventSource.UserAccounts, dbUserEventLogs)
		{
			_dbUserAccounts = dbUserAccounts;
		}

		public UserAccount GetUserAccount(Guid id)
		{
			return _dbUserAccounts.GetUserAccount(id);
		}

		public UserAccount GetUserAccount(Guid id, string password)
		{
			return _dbUserAccounts.GetUserAccount(id, password);
		}

		public UserAccount GetUserAccount(string login, string password)
		{
			return _dbUserAccounts.GetUserAccount(login, password);
		}

		public UserAccount GetUserAccount(string login)
		{
			return _dbUserAccounts.GetUserAccount(login);
		}

		public IEnumerable<UserAccount> GetUserAccounts(Guid clientId)
		{
			return _dbUserAccounts.GetUserAccounts(clientId);
		}

		/// <summary>
		/// Logged unconditionally after the insert; the account text comes from the object's
		/// ToString.
		/// </summary>
		public void InsertUserAccount(UserAccount userAccount)
		{
			_dbUserAccounts.InsertUserAccount(userAccount);
			Log(string.Format("Добавлен пользователь: {0}", userAccount));
		}

		public void UpdateUserAccount(UserAccount userAccount, bool changePassword)
		{
			_dbUserAccounts.UpdateUserAccount(userAccount, changePassword);
			Log(string.Format("Обновлен пользователь: {0}", userAccount));
		}

		public void DeleteUserAccount(Guid id)
		{
			// The account is fetched before deletion so it can still be described; if it is not
			// found, the delete still goes through but nothing is logged.
			var userAccount = _dbUserAccounts.GetUserAccount(id);
			_dbUserAccounts.DeleteUserAccount(id);
			if (userAccount != null)
			{
				Log(string.Format("Удален пользователь: {0}", userAccount));
			}
		}
	}
}
