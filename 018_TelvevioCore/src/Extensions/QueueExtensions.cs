namespace Telvevio.Core.Extensions
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// Определяет методы расширения для обработки элементов очереди
	/// </summary>
	public static class QueueExtensions
	{
		/// <summary>
		/// Добавляет диапазон элементов в конец очереди
		/// </summary>
		/// <typeparam name="T">Тип элементов очереди</typeparam>
		/// <param name="queue">Очередь</param>
		/// <param name="elements">Диапазон элементов очереди</param>
		public static void EnqueueRange<T>(this Queue<T> queue, IEnumerable<T> elements)
		{
			if (queue == null)
			{
				throw new ArgumentNullException("queue");
			}

			if (elements == null)
			{
				throw new ArgumentNullException("elements");
			}

			// Not copied first: passing the queue itself throws InvalidOperationException once it
			// changes during enumeration.
			foreach (var element in elements)
			{
				queue.Enqueue(element);
			}
		}
	}
}
