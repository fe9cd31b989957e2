/*
 * Typed paged list; the covariant T exposes the page's elements through Items.
 */
using System.Collections.Generic;

namespace Telvevio.Core.PagedLists
{
	public interface IPagedList<out T> : IPagedList, IEnumerable<T>
	{
		IEnumerable<T> Items { get; }
	}
}
