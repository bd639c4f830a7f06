/*
 * Collection of page dimensions keyed by page number rather than by list position. The indexer,
 * IndexOf, Insert and RemoveAt all treat an index as a PageDimension.Page value. Add and Insert
 * first remove any entry with the same page, so at most one entry per page is kept and the newest
 * wins. Enumeration and CopyTo follow the order in which entries were added to the underlying
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PdfLib.data
{
	public class PageDimensions : IList<PageDimension>
	{
		public int Count { get { return this.values.Count; } }
		public bool IsReadOnly { get { return false; } }

		public PageDimension this[int index]
		{
			get
			{
				// Throws IndexOutOfRangeException when no entry has this page number, even if
				// Count is larger than the index.
				return FindByPage(index);
			}
			set 
			{
				throw new NotSupportedException();
			}
		}
		private PageDimension FindByPage(int page)
		{
			var result = values.Where(val => val.Page == page).FirstOrDefault();
			if (result == null)
			{
				throw new IndexOutOfRangeException();
			}
			return result;
		}


		readonly List<PageDimension> values = new List<PageDimension>();

		/// <summary>
		/// Keeps a reference to the given list, so later changes to that list are visible here and
		/// changes made here are visible to the caller.
		/// </summary>
		public PageDimensions(List<PageDimension> values)
		{
			this.values = values;
		}

		public PageDimensions()
		{
		}


		public int IndexOf(PageDimension item)
		{
			if (values.Contains(item)) return item.Page;
			return -1;
		}

		public void Insert(int index, PageDimension item)
		{
			if (item.Page != index) throw new ArgumentException("item.Page != index");
			RemoveAt(index);
			values.Add(item);
		}

		public void RemoveAt(int index)
		{
			var item = values.Where(val => val.Page == index).FirstOrDefault();
			if (item != null) values.Remove(item);
		}

		public void Add(PageDimension item)
		{
			RemoveAt(item.Page);
			values.Add(item);
		}

		public void Clear()
		{
			values.Clear();
		}

		public bool Contains(PageDimension item)
		{
			return values.Contains(item);
		}

		public void CopyTo(PageDimension[] array, int arrayIndex)
		{
			values.CopyTo(array, arrayIndex);
		}

		public bool Remove(PageDimension item)
		{
			return values.Remove(item);
		}

		public IEnumerator<PageDimension> GetEnumerator()
		{
			return this.values.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return this.values.GetEnumerator();
		}



	}
}
