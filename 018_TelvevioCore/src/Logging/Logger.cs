namespace Telvevio.Core.Logging
{
	using System;

	using log4net;
	using log4net.Config;

	/// <summary>
	/// Содержит логгер
	/// </summary>
	public class Logger : NotificationDisposableObject, ILogger
	{
		#region Constructors

		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="Logger"/>, используя имя журнала
		/// </summary>
		/// <param name="name">Имя журнала</param>
		public Logger(string name)
		{
			if (string.IsNullOrWhiteSpace(name))
			{
				throw new ArgumentException("Не задано имя журнала приложения", "name");
			}

			// Reads the log4net configuration from the application config file. This runs on every
			// construction, so each new Logger reloads it.
			XmlConfigurator.Configure();

			// log4net returns one shared logger per name, so Logger instances with equal names
			// write through the same log4net logger.
			this._logger = LogManager.GetLogger(name);
		}

		#endregion

		#region Implementation of ILogger

		/// <summary>
		/// (см. <see cref="ILogger.Info"/>)
		/// </summary>
		/// <param name="format">Формат сообщения</param>
		/// <param name="args">Параметры записи</param>
		public void Info(string format, params object[] args)
		{
			// Every method checks disposal first, so use after Dispose raises
			// ObjectDisposedException rather than a null reference.
			this.ThrowIfDisposed();

			// The format follows string.Format rules, so literal braces must be doubled.
			this._logger.InfoFormat(format, args);
		}

		/// <summary>
		/// (см. <see cref="ILogger.Debug"/>)
		/// </summary>
		/// <param name="format">Формат сообщения</param>
		/// <param name="args">Параметры записи</param>
		public void Debug(string format, params object[] args)
		{
			this.ThrowIfDisposed();

			this._logger.DebugFormat(format, args);
		}

		/// <summary>
		/// (см. <see cref="ILogger.Warning"/>)
		/// </summary>
		/// <param name="format">Формат сообщения</param>
		/// <param name="args">Параметры записи</param>
		public void Warning(string format, params object[] args)
		{
			this.ThrowIfDisposed();

			this._logger.WarnFormat(format, args);
		}

		/// <summary>
		/// (см. <see cref="ILogger.Error(String)"/>)
		/// </summary>
		/// <param name="message">Сообщение об ошибке</param>
		public void Error(string message)
		{
			this.ThrowIfDisposed();

			this._logger.Error(message);
		}

		/// <summary>
		/// (см. <see cref="ILogger.Error(String, Exception)"/>)
		/// </summary>
		/// <param name="message">Сообщение об ошибке</param>
		/// <param name="ex">Ошибка</param>
		public void Error(string message, Exception ex)
		{
			this.ThrowIfDisposed();

			this._logger.Error(message, ex);
		}

		/// <summary>
		/// (см. <see cref="ILogger.Error(Exception)"/>)
		/// </summary>
		/// <param name="ex">Ошибка</param>
		public void Error(Exception ex)
		{
			this.ThrowIfDisposed();

			this._logger.Error(ex);
		}

		/// <summary>
		/// (см. <see cref="ILogger.Fatal(String)"/>)
		/// </summary>
		/// <param name="message">Сообщение о фатальной ошибке</param>
		public void Fatal(string message)
		{
			this.ThrowIfDisposed();

			this._logger.Fatal(message);
		}

		/// <summary>
		/// (см. <see cref="ILogger.Fatal(String, Exception)"/>)
		/// </summary>
		/// <param name="message">Сообщение о фатальной ошибке</param>
		/// <param name="ex">Ошибка</param>
		public void Fatal(string message, Exception ex)
		{
			this.ThrowIfDisposed();

			this._logger.Fatal(message, ex);
		}

		#endregion

		#region Overrides of NotificationDisposableObject

		/// <summary>
		/// Освобождает неуправляемые и управляемые ресурсы объекта <see cref="T:Telvevio.Core.NotificationDisposableObject"/>.
		/// </summary>
		/// <param name="disposing">Значение true — означает, что данный метод запускается непосредственно из кода, и значение false — если вызывается из завершающих устройств.</param>
		protected override void Dispose(bool disposing)
		{
			// Only the reference is dropped. The shared log4net logger is not shut down here.
			this._logger = null;

			base.Dispose(disposing);
		}

		#endregion

		#region Statics

		private ILog _logger;

		#endregion
	}
}
