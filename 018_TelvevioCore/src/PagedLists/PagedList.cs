namespace Telvevio.Core.PagedLists
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Linq;
	using System.Runtime.Serialization;

	/// <summary>
	/// Коллекция с поддержкой разбиения коллекции элементов T
	/// на постраничный набор данных с возможностью переключения
	/// между страницами в зависимости от интересующих данных
	/// </summary>
	/// <typeparam name="T">Тип элементов в контейнере</typeparam>
	[Serializable]
	[DataContract]
	public class PagedList<T> : IPagedList<T>
	{
		#region Current Page Info

		/// <summary>
		/// Never null: the default constructor creates it, and the setter copies any assigned
		/// sequence.
		/// </summary>
		private List<T> _items;

		/// <summary>
		/// (см. <see cref="IPagedList.Items"/>)
		/// </summary>
		[DataMember]
		public IEnumerable<T> Items
		{
			get
			{
				return this._items;
			}

			set
			{
				// ToList copies the sequence, so later changes to the source do not show in Items.
				// Assigning null throws ArgumentNullException.
				this._items = value.ToList();
			}
		}

		#endregion

		#region Navigation Details

		/// <summary>
		/// (см. <see cref="IPagedList.PageCount"/>)
		/// </summary>
		[DataMember]
		public int PageCount { get; set; }

		/// <summary>
		/// (см. <see cref="IPagedList.TotalItemCount"/>)
		/// </summary>
		[DataMember]
		public int TotalItemCount { get; set; }

		/// <summary>
		/// (см. <see cref="IPagedList.PageNumber"/>)
		/// </summary>
		[DataMember]
		public int PageNumber { get; set; }

		/// <summary>
		/// (см. <see cref="IPagedList.PageSize"/>)
		/// </summary>
		[DataMember]
		public int PageSize { get; set; }

		/// <summary>
		/// (см. <see cref="IPagedList.HasPreviousPage"/>)
		/// </summary>
		[DataMember]
		public bool HasPreviousPage { get; set; }

		/// <summary>
		/// (см. <see cref="IPagedList.HasNextPage"/>)
		/// </summary>
		[DataMember]
		public bool HasNextPage { get; set; }

		/// <summary>
		/// (см. <see cref="IPagedList.IsFirstPage"/>)
		/// </summary>
		[DataMember]
		public bool IsFirstPage { get; set; }

		/// <summary>
		/// (см. <see cref="IPagedList.IsLastPage"/>)
		/// </summary>
		[DataMember]
		public bool IsLastPage { get; set; }

		#endregion

		#region Construction

		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="PagedList{T}"/>
		/// </summary>
		public PagedList()
		{
			this._items = new List<T>();
		}

		/// <summary>
		/// Base constructor
		/// </summary>
		/// <param name="superset">
		/// The collection of items to page through
		/// </param>
		/// <param name="page">
		/// The requested page
		/// </param>
		/// <param name="size">
		/// The page size
		/// </param>
		public PagedList(IQueryable<T> superset, int page, int size)
			: this()
		{
			// Page and size are 1-based; 1 is accepted for both.
			if (page < 1)
			{
				throw new ArgumentOutOfRangeException("page", page, "Номер страницы должен быть больше 1");
			}

			if (size < 1)
			{
				throw new ArgumentOutOfRangeException("size", size, "Размер страницы должен было больше 1");
			}

			// Set source to blank list if source set not provided
			this.TotalItemCount = (superset == null) ? 0 : superset.Count();

			// Calculates pagination
			this.PageSize = size;

			this.PageNumber = page;

			// Example: 25 items with size 10 give ceil(2.5) = 3 pages. No items give 0 pages.
			this.PageCount = this.TotalItemCount > 0 ? (int)Math.Ceiling(this.TotalItemCount / (double)this.PageSize) : 0;

			this.HasPreviousPage = this.PageNumber > 1;

			this.HasNextPage = this.PageNumber < this.PageCount;

			this.IsFirstPage = this.PageNumber == 1;

			// With 0 pages every page number counts as last. A page past the end also counts as
			// last and gets no items.
			this.IsLastPage = this.PageNumber >= this.PageCount;

			// Gets a page of data from the superset
			if (superset != null && this.TotalItemCount > 0)
			{
				// Example: page 3, size 10 skips 20 and takes up to 10, i.e. items 21–25 of 25.
				// Count and the page are two separate queries on the source.
				this._items.AddRange(
					page == 1
						? superset.Skip(0).Take(size).ToList()
						: superset.Skip((page - 1) * size).Take(size).ToList());
			}
		}

		/// <summary>
		/// Base constructor
		/// </summary>
		/// <param name="superset">
		/// The collection of items to page through
		/// </param>
		/// <param name="page">
		/// The requested page
		/// </param>
		/// <param name="size">
		///  The page size.
		/// </param>
		public PagedList(IEnumerable<T> superset, int page, int size)
			: this(superset.AsQueryable(), page, size)
		{
		}

		#endregion

		#region Implementation of IEnumerable<T>

		/// <summary>
		/// Returns an enumerator that iterates through the collection.
		/// </summary>
		/// <returns>A <see cref="T:System.Collections.Generic.IEnumerator`1"/> that can be used to iterate through the collection.</returns>
		public IEnumerator<T> GetEnumerator()
		{
			return this.Items.GetEnumerator();
		}

		/// <summary>
		/// Returns an enumerator that iterates through a collection.
		/// </summary>
		/// <returns>An <see cref="T:System.Collections.IEnumerator"/> object that can be used to iterate through the collection.</returns>
		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}

		#endregion
	}
}
