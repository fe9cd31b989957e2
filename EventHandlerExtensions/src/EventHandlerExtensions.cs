using System;

namespace EventHandlerExtensions
{
	/// <summary>
	/// Аргументы события, несущие одно значение.
	/// </summary>
	public class EventArgs<T> : EventArgs
	{
		public EventArgs (T parameter)
		{
			Parameter = parameter;
		}

		public T Parameter { get; private set; }
	}

	public static class EventHandlerExtensions
	{
		/// <summary>
		/// Создаёт аргументы для события обработчика <paramref name="handler"/> со значением <paramref name="parameter"/>.
		/// </summary>
		public static EventArgs<T> CreateArgs<T> (this EventHandler<EventArgs<T>> handler, T parameter)
		{
			return new EventArgs<T> (parameter);
		}
	}
}
