namespace Telvevio.Core.Extensions
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	/// <summary>
	/// Определяет методы расширения для обработки элементов коллекции
	/// </summary>
	public static class CollectionExtensions
	{
		/// <summary>
		/// Добавляет диапазон элементов в коллекцию
		/// </summary>
		/// <typeparam name="T">Тип элементов коллекции</typeparam>
		/// <param name="collection">Коллекция</param>
		/// <param name="elements">Диапазон элементов для добавления в коллекцию</param>
		public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> elements)
		{
			if (collection == null)
			{
				throw new ArgumentNullException("collection");
			}

			if (elements == null)
			{
				throw new ArgumentNullException("elements");
			}

			// Elements are copied first, so passing the collection itself, or a query over it,
			// does not fail while items are added.
			foreach (var element in elements.ToList())
			{
				collection.Add(element);
			}
		}

		/// <summary>
		/// Удаляет диапазон элементов из коллекции
		/// </summary>
		/// <typeparam name="T">Тип элементов коллекции</typeparam>
		/// <param name="collection">Коллекция</param>
		/// <param name="elements">Диапазон элементов удаляемых из коллекции</param>
		public static void RemoveRange<T>(this ICollection<T> collection, IEnumerable<T> elements)
		{
			if (collection == null)
			{
				throw new ArgumentNullException("collection");
			}

			if (elements == null)
			{
				throw new ArgumentNullException("elements");
			}

			foreach (var element in elements.ToList())
			{
				// Remove deletes one occurrence per element; its result is ignored.
				collection.Remove(element);
			}
		}
	}
}
