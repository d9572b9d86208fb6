/*
 * Concatenates any number of non-generic collections into one typed sequence. The enumerator walks
 * the collections in order, draining each one's enumerator before opening the next, and casts
 * every element to T when it is read.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Daltavo.Util
{
	class Enumerable<T> : IEnumerable<T>
	{
		readonly IEnumerable[] collections;

		public Enumerable(params IEnumerable[] collections)
		{
			this.collections = collections;
		}

		#region IEnumerable Members

		IEnumerator IEnumerable.GetEnumerator()
		{
			return new Enumerator<T>(collections);
		}

		#endregion

		#region IEnumerable<T> Members

		public IEnumerator<T> GetEnumerator()
		{
			return new Enumerator<T>(collections);
		}

		#endregion
	}

	class Enumerator<T> : IEnumerator<T>
	{
		readonly IEnumerator<IEnumerable> collections;
		IEnumerator currentEnumerator;

		public Enumerator(params IEnumerable[] collections)
		{
			this.collections = ((IEnumerable<IEnumerable>)collections).GetEnumerator();
		}
		#region IEnumerator<T> Members

		public T Current
		{
			get { return (T)currentEnumerator.Current; }
		}

		#endregion
		#region IDisposable Members

		public void Dispose()
		{
		}

		#endregion
		#region IEnumerator Members

		object IEnumerator.Current
		{
			get { return this.Current; }
		}

		/// <summary>
		/// The loop skips empty collections, so for {}, {a}, {} the first call yields a and the
		/// second returns false. Current throws when an element cannot be cast to T.
		/// </summary>
		public bool MoveNext()
		{
			bool hasMoreItems = false;

			if (currentEnumerator != null)
			{
				hasMoreItems = currentEnumerator.MoveNext();
			}

			while (!hasMoreItems && collections.MoveNext())
			{
				currentEnumerator = collections.Current.GetEnumerator();
				hasMoreItems = currentEnumerator.MoveNext();
			}

			return hasMoreItems;
		}

		public void Reset()
		{
			// Clearing currentEnumerator keeps MoveNext from resuming the old inner collection
			// after the outer position restarts.
			currentEnumerator = null;
			collections.Reset();
		}

		#endregion
	}
}
