using System;
using System.Collections;
using System.Collections.Generic;

namespace RenviNix.MXF
{
	/// <summary>
	/// Anything the exchange file writes as an element of its own. The Id is unique in its document.
	/// </summary>
	public abstract class Item
	{
		public int Id { get; private set; }

		/// <summary>
		/// True once a collection holds the item, so a reference to it is written as its Id.
		/// </summary>
		internal bool Held;

		protected Item(Document document)
		{
			Id = document.NextId();
		}
	}

	public class MXFCollection<T> : IEnumerable<T>
	{
		private readonly List<T> m_items = new List<T>();
		private readonly Document m_document;

		internal MXFCollection(Document document)
		{
			m_document = document;
		}

		public T CreateItem()
		{
			T item = (T)Activator.CreateInstance(typeof(T), m_document);
			AddItem(item);
			return item;
		}

		public void AddItem(T item)
		{
			m_items.Add(item);
			Item held = item as Item;
			if (held != null)
			{
				held.Held = true;
			}
		}

		public T GetItemAt(int index)
		{
			return m_items[index];
		}

		public int GetItemCount()
		{
			return m_items.Count;
		}

		public IEnumerator<T> GetEnumerator()
		{
			return m_items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
