/*
 * Pagination arithmetic: the page total is the item count divided by the page size, rounded up.
 * For example, 45 items at 20 per page give 3 pages.
 */
namespace TorroRen.CMS
{
	public class PageInfo
	{
		public int PageNumber { get; set; }
		
		public int PageSize { get; }
		
		public long TotalItems { get; }

		public int TotalPages { get; }

		public PageInfo(int pageSize, long totalItems) {
			this.PageSize = pageSize;
			this.TotalItems = totalItems;
			this.TotalPages = (int)System.Math.Ceiling(this.TotalItems / (double)this.PageSize);
		}
	}
}
