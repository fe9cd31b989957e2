/*
 * Logging contract. Info, Warning and Debug take a format string with arguments, while Error and
 * Fatal take plain messages, exceptions, or both.
 */
using System;

namespace Telvevio.Core.Logging
{
	public interface ILogger
	{
		void Info(string format, params object[] args);
		void Warning(string format, params object[] args);
		void Debug(string format, params object[] args);
		/// <summary>
		/// EndpointBase formats its message before it calls Error(message, ex).
		/// </summary>
		void Error(string message);
		void Error(string message, Exception ex);
		void Error(Exception ex);
		void Fatal(string message);
		void Fatal(string message, Exception ex);
	}
}
