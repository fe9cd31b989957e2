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
				// BeginInvoke accepts only a delegate with a single target. A handler with several
				// subscribers throws ArgumentException.
				await Task.Factory.FromAsync(localEh.BeginInvoke, localEh.EndInvoke, sender, EventArgs.Empty, null);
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
				await Task.Factory.FromAsync(localEh.BeginInvoke, localEh.EndInvoke, sender, args, null);
			}
		}
	}
}
