namespace Telvevio.Core.Extensions
{
	using System;
	using System.Threading.Tasks;

	/// <summary>
	/// Содержит методы расширения обработчика событий.
	/// </summary>
	public static class EventHandlerExtensions
	{
		/// <summary>
		/// Вызывает обработчик событий.
		/// </summary>
		/// <param name="eh">Обработчик событий.</param>
		/// <param name="sender">Отправитель.</param>
		public static void Raise(this EventHandler eh, object sender)
		{
			// The parameter already holds a copy of the delegate, so the check and the call see
			// the same handlers.
			if (eh != null)
			{
				eh(sender, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Вызывает обработчик событий.
		/// </summary>
		/// <param name="eh">Обработчик событий.</param>
		/// <param name="sender">Отправитель.</param>
		public static async Task RaiseAsync(this EventHandler eh, object sender)
		{
			var localEh = eh;

			if (localEh != null)
			{
				// The handlers run on a thread pool thread, one after another.
				await Task.Run(() => localEh(sender, EventArgs.Empty));
			}
		}

		/// <summary>
		/// Вызывает обработчик событий.
		/// </summary>
		/// <param name="eh">Обработчик событий.</param>
		/// <param name="sender">Отправитель.</param>
		/// <param name="args">Аргументы события.</param>
		public static void Raise<T>(this EventHandler<T> eh, object sender = null, T args = null)
			where T : EventArgs
		{
			// Sender and args default to null and are passed to the handlers unchanged.
			if (eh != null)
			{
				eh(sender, args);
			}
		}

		/// <summary>
		/// Асинхронно вызывает обработчик событий.
		/// </summary>
		/// <param name="eh">Обработчик событий.</param>
		/// <param name="sender">Отправитель.</param>
		/// <param name="args">Аргументы события.</param>
		public static async Task RaiseAsync<T>(this EventHandler<T> eh, object sender = null, T args = null)
			where T : EventArgs
		{
			var localEh = eh;

			if (localEh != null)
			{
				await Task.Run(() => localEh(sender, args));
			}
		}
	}
}
