namespace Telvevio.Core.PagedLists
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	/// <summary>
	/// Определяет методы расширения коллекций <see cref="IQueryable{T}"/> и <see cref="IQueryable"/> для постраничного разбиения.
	/// </summary>
	public static class PagedListExtensions
	{
		/// <summary>
		/// Разбивает коллекцию на страницы
		/// </summary>
		/// <typeparam name="T">Тип коллекции</typeparam>
		/// <param name="superset">Коллекция элементов</param>
		/// <param name="page">Текущая страница</param>
		/// <param name="size">Размер страницы</param>
		/// <returns>Количество элементов разбитое на страницы</returns>
		public static PagedList<T> ToPagedList<T>(this IEnumerable<T> superset, int page, int size)
		{
			// A null source throws here, because the IEnumerable constructor calls AsQueryable
			// before the null check. The IQueryable overload returns an empty list instead.
			return new PagedList<T>(superset, page, size);
		}

		/// <summary>
		/// Разбивает коллекцию на страницы
		/// </summary>
		/// <typeparam name="T">Тип коллекции</typeparam>
		/// <param name="superset">Коллекция элементов</param>
		/// <param name="page">Текущая страница</param>
		/// <param name="size">Размер страницы</param>
		/// <returns>Количество элементов разбитое на страницы</returns>
		public static PagedList<T> ToPagedList<T>(this IQueryable<T> superset, int page, int size)
		{
			return new PagedList<T>(superset, page, size);
		}

		/// <summary>
		/// Разбивает коллекцию на страницы
		/// </summary>
		/// <typeparam name="TFrom">Тупи  исходной коллекции</typeparam>
		/// <typeparam name="TTo">Тип конечной коллекции</typeparam>
		/// <param name="superset">Коллекция </param>
		/// <param name="page">Текущая страница</param>
		/// <param name="size">Размер страницы</param>
		/// <param name="convertFunc">Функция преобазования элементов в постраничный список</param>
		/// <returns>Количество элементов разбитое на страницы</returns>
		public static PagedList<TTo> ToPagedList<TFrom, TTo>(this IQueryable<TFrom> superset, int page, int size, Func<TFrom, TTo> convertFunc)
		{
			// Unlike the constructor, page and size are not range-checked here.
			var result = new PagedList<TTo> { TotalItemCount = (superset != null) ? superset.Count() : 0, PageSize = size, PageNumber = page };

			result.PageCount = result.TotalItemCount > 0 ? (int)Math.Ceiling(result.TotalItemCount / (double)result.PageSize) : 0;

			result.HasPreviousPage = result.PageNumber > 1;

			result.HasNextPage = result.PageNumber < result.PageCount;

			result.IsFirstPage = result.PageNumber == 1;

			result.IsLastPage = result.PageNumber >= result.PageCount;

			if (superset != null && result.TotalItemCount > 0)
			{
				// The page is fetched and materialized first, then convertFunc runs in memory, so
				// it need not be translatable by a query provider.
				result.Items = page == 1
					? superset.Skip(0).Take(size).ToList().Select(convertFunc).ToList()
					: superset.Skip((page - 1) * size).Take(size).ToList().Select(convertFunc).ToList();
			}

			return result;
		}

		/// <summary>
		/// Разбивает коллекцию элементов на N страниц
		/// </summary>
		/// <typeparam name="T">Тип элемента</typeparam>
		/// <param name="superset">Коллекция</param>
		/// <param name="numberOfPages">Количество страниц</param>
		/// <returns>Коллекция элментов разбитая на N страниц</returns>
		public static IEnumerable<IEnumerable<T>> Split<T>(this IEnumerable<T> superset, int numberOfPages)
		{
			// Items are dealt round-robin: item i goes to group i % numberOfPages. Example: 7
			// items into 3 groups give {0,3,6}, {1,4}, {2,5}. Fewer items than groups give fewer
			// groups.
			return superset.Select((item, index) => new { index, item }).GroupBy(x => x.index % numberOfPages).Select(x => x.Select(y => y.item));
		}

		/// <summary>
		/// Количество элементов постраничного набора на страницы
		/// </summary>
		/// <param name="pagedList">Постраничный набор элементов</param>
		/// <returns>Количество элементов на странице</returns>
		public static int FirstItemOnPage(this IPagedList pagedList)
		{
			 // Returns the 1-based index of the first item on the page. Example: page 3, size 10
			 // gives 21.
			 return ((pagedList.PageNumber - 1) * pagedList.PageSize) + 1;
		}

		/// <summary>
		/// Количество элементов постраничного набора на последней странице
		/// </summary>
		/// <param name="pagedList">Постраничный набор элементов</param>
		/// <returns>Количество элементов на странице</returns>
		public static int LastItemOnPage(this IPagedList pagedList)
		{
			// Example: page 3, size 10, 25 items gives 30, clipped to 25.
			int num = pagedList.FirstItemOnPage() + pagedList.PageSize - 1;

			if (num <= pagedList.TotalItemCount)
			{
				return num;
			}

			return pagedList.TotalItemCount;
		}

		/// <summary>
		/// Конвертировать список источник в BLL список назначения.
		/// </summary>
		/// <typeparam name="TFrom">Источник</typeparam>
		/// <typeparam name="TTo">Назначение</typeparam>
		/// <param name="from">Источник</param>
		/// <param name="convertFunc">Функция конвертирования</param>
		/// <returns>Список типа назначение.</returns>
		public static PagedList<TTo> Convert<TFrom, TTo>(
			this PagedList<TFrom> from,
			Func<TFrom, TTo> convertFunc)
		{
			// The Items setter runs ToList, so convertFunc is applied immediately to every item.
			return new PagedList<TTo>
			{
				Items = from.Items.Select(convertFunc),
				PageNumber = from.PageNumber,
				PageSize = from.PageSize,
				HasNextPage = from.HasNextPage,
				HasPreviousPage = from.HasPreviousPage,
				IsFirstPage = from.IsFirstPage,
				IsLastPage = from.IsLastPage,
				TotalItemCount = from.TotalItemCount,
				PageCount = from.PageCount
			};
		}

		/// <summary>
		/// Разбить последовательность на разделы. Для использовании при создании собственных функций расширения.
		/// </summary>
		/// <typeparam name="T">Тип элемента.</typeparam>
		/// <param name="superset">Последовательность.</param>
		/// <param name="pageSize">Размер раздела (заполняется сначала).</param>
		/// <returns>Разделенная последовательность.</returns>
		public static IEnumerable<IEnumerable<T>> Partition<T>(this IEnumerable<T> superset, int pageSize)
		{
			// Because of yield return, this check runs only when enumeration starts, not at the
			// call.
			if (superset == null)
			{
				throw new ArgumentNullException("superset");
			}

			// Count enumerates the source. A source shorter than pageSize, including an empty one,
			// comes back as a single partition.
			if (superset.Count() < pageSize)
			{
				yield return superset;
			}
			else
			{
				// Example: 25 items with size 10 give partitions of 10, 10 and 5. Each partition
				// is a deferred Skip/Take that re-enumerates the source.
				var pages = Math.Ceiling(superset.Count() / (double)pageSize);

				for (var i = 0; i < pages; i++)
				{
					yield return superset.Skip(pageSize * i).Take(pageSize);
				}
			}
		}
	}
}
