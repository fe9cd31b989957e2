namespace Telvevio.Core
{
	using System;
	using System.Threading.Tasks;
	using Extensions;

	/// <summary>
	/// Определяет свойства и методы для выполнения асинхронной операции
	/// </summary>
	/// <typeparam name="T">Тип сообщения отчёта</typeparam>
	public sealed class AsyncProgress<T> : IAsyncProgress<T> where T : EventArgs
	{
		#region Implementation of IAsyncProgress<T>

		/// <summary>
		/// Возвращает признак того, что операция завершилась успешно
		/// </summary>
		public bool IsCompleted { get; private set; }

		/// <summary>
		/// Возвращает или задаёт признак того, что операция была отменена
		/// </summary>
		public bool IsCanceled { get; private set; }

		/// <summary>
		/// Возвращает признак того, что операция вызвала ошибку
		/// </summary>
		public bool HasError { get; private set; }

		/// <summary>
		/// Возвращает сообщение ошибки, если таковая возникла в результате выполнения операции
		/// </summary>
		public string ErrorMessage { get; private set; }

		/// <summary>
		/// Происходит при получении отчёта о состоянии процесса выполнения операции
		/// </summary>
		public event EventHandler<T> ProgressChanged;

		/// <summary>
		/// Происходит при успешном завершении операции
		/// </summary>
		public event EventHandler Completed;

		/// <summary>
		/// Происходит при отмене операции
		/// </summary>
		public event EventHandler Canceled;

		/// <summary>
		/// Запускает операцию на выполнение
		/// </summary>
		/// <param name="action">Метод выполнения операции</param>
		public void Run(Action action)
		{
			// Run returns at once without waiting. State changes come from the action calling
			// Complete, Error or Cancel, or from Error when the action throws.
			Task.Factory.StartNew(() =>
			{
				try
				{
					action();
				}
				catch (Exception ex)
				{
					if (!IsCanceled || !(ex is OperationCanceledException))
					{
						Error(ex.Message);
					}
				}
			});
		}

		/// <summary>
		/// Отправляет отчёт о состоянии процесса выполнения операции
		/// </summary>
		/// <param name="arg">Состояние процесса выполнения операции</param>
		public void Report(T arg)
		{
			// Once canceled, Report throws OperationCanceledException instead of raising
			// ProgressChanged, so an action that reports in a loop stops at its next report.
			this.ThrowIfCanceled();

			ProgressChanged.Raise(this, arg);
		}

		/// <summary>
		/// Выполняет процедуру завершения операции
		/// </summary>
		public void Complete()
		{
			IsCompleted = true;

			Completed.Raise(this);
		}

		/// <summary>
		/// Выполняет процедуру ошибки операции
		/// </summary>
		public void Error(string message)
		{
			HasError = true;

			ErrorMessage = message;

			// An error also counts as a cancel: IsCanceled becomes true and Canceled is raised.
			// Subscribers tell the two apart by HasError.
			Cancel();
		}

		/// <summary>
		/// Выполняет процедуру отмены операции
		/// </summary>
		public void Cancel()
		{
			IsCanceled = true;

			Canceled.Raise(this);
		}

		/// <summary>
		/// Если выполнение операции было завершно вызывает исключение OperationCanceledException
		/// </summary>
		public void ThrowIfCanceled()
		{
			if (IsCanceled)
			{
				throw new OperationCanceledException("Операция была отменена");
			}
		}

		#endregion
	}
}
