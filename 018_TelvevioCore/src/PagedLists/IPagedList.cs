/*
 * Non-generic view of one page of results, with settable page number, size, counts and position
 * flags.
 */
using System.Collections;

namespace Telvevio.Core.PagedLists
{
	public interface IPagedList : IEnumerable
	{
		int PageCount { get; set; }
		int TotalItemCount { get; set; }
		int PageNumber { get; set; }
		int PageSize { get; set; }
		bool HasPreviousPage { get; set; }
		bool HasNextPage { get; set; }
		bool IsFirstPage { get; set; }
		bool IsLastPage { get; set; }
	}
}
