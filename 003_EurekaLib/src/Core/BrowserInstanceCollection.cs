/*
 * Holds browser instances in a typed list built on CollectionBase, with a hand-written enumerator
 * that walks it by index. The indexer casts each stored item to IBrowserInstance, and the
 * enumerator reads items back through that same indexer, so it sees changes made to the collection
 * during a loop. Dispose passes the call on to every element.
 */
using System;
using System.Collections;
using Eureka.Lib.Interfaces;

namespace Eureka.Lib.Core
{
	public class BrowserInstanceEnumerator : IEnumerator
	{
		private BrowserInstanceCollection collection;
		/// <summary>
		/// Starts before the first item, so Current throws until MoveNext has been called.
		/// </summary>
		private int pos = -1;

		public BrowserInstanceEnumerator(BrowserInstanceCollection collection)
		{
			this.collection = collection;
		}

		#region IEnumerator Members

		public void Reset()
		{
			pos = -1;
		}

		public object Current {
			get {
				return collection[pos];
			}
		}

		public bool MoveNext()
		{
			// With Count 2, pos goes from -1 to 0 to 1 and both calls return true; the third call
			// returns false and leaves pos at 1.
			if (pos < collection.Count - 1) {
				pos++;
				return true;
			}
			return false;
		}

		#endregion
	}

	[Serializable()]
	public class BrowserInstanceCollection : CollectionBase
	{
		#region Constructors

		public BrowserInstanceCollection() { }

		public BrowserInstanceCollection(BrowserInstanceCollection values)
		{
			this.AddRange(values);
		}

		public BrowserInstanceCollection(IBrowserInstance[] values)
		{
			this.AddRange(values);
		}

		#endregion

		public IBrowserInstance this[int index] {
			get {
				return ((IBrowserInstance) (List[index]));
			}
			set {
				List[index] = value;
			}
		}

		public void Add(IBrowserInstance value)
		{
			List.Add(value);
		}

		public void AddRange(IBrowserInstance[] values)
		{
			for (int i = 0; i < values.Length; i++) {
				this.Add(values[i]);
			}
		}

		public void AddRange(BrowserInstanceCollection values)
		{
			for (int i = 0; i < values.Count; i++) {
				this.Add(values[i]);
			}
		}

		public void Insert(int index, IBrowserInstance value)
		{
			List.Insert(index, value);
		}

		public void Remove(IBrowserInstance value)
		{
			List.Remove(value);
		}

		public bool Contains(IBrowserInstance value)
		{
			// If value is not of type BrowserInstance, this will return false.
			return (List.Contains(value));
		}

		public int IndexOf(IBrowserInstance value)
		{
			// If value is not of type BrowserInstance, this will return -1.
			return (List.IndexOf(value));
		}

		public void CopyTo(IBrowserInstance[] array)
		{
			List.CopyTo(array, 0);
		}

		public void CopyTo(IBrowserInstance[] array, int index)
		{
			List.CopyTo(array, index);
		}

		/// <summary>
		/// Hides the enumerator from CollectionBase and returns the index-based one.
		/// </summary>
		public new IEnumerator GetEnumerator()
		{
			return new BrowserInstanceEnumerator(this);
		}

		public void Dispose()
		{
			// Elements are disposed but stay in the list.
			for (int i = 0; i < List.Count; i++)
			{
				this[i].Dispose();
			}
			GC.SuppressFinalize(this);
		}

	}
}
