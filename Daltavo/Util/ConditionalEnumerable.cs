/*
 * Wraps a sequence so that enumeration yields only the items the predicate accepts, filtering
 * lazily as MoveNext advances. Each GetEnumerator call starts a fresh ConditionalEnumerator over a
 * new enumerator of the wrapped sequence, so the predicate runs again on every pass.
 */
using System;
using System.Collections.Generic;

namespace Daltavo.Util
{
	class ConditionalEnumerable<T> : IEnumerable<T>
	{
		readonly IEnumerable<T> list;
		readonly Predicate<T> predicate;

		public ConditionalEnumerable(IEnumerable<T> list, Predicate<T> predicate)
		{
			this.list = list;
			this.predicate = predicate;
		}

		#region IEnumerable<T> Members

		public IEnumerator<T> GetEnumerator()
		{
			return new ConditionalEnumerator<T>(list, predicate);
		}

		#endregion

		#region IEnumerable Members

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return new ConditionalEnumerator<T>(list, predicate);
		}

		#endregion
	}

	class ConditionalEnumerator<T> : IEnumerator<T>
	{
		readonly Predicate<T> predicate;
		IEnumerator<T> enumerator;

		public ConditionalEnumerator(IEnumerable<T> list, Predicate<T> predicate)
		{
			this.predicate = predicate;
			this.enumerator = list.GetEnumerator();
		}
		#region IEnumerator<T> Members

		public T Current
		{
			get { return enumerator.Current; }
		}

		#endregion
		#region IDisposable Members

		public void Dispose()
		{
		}

		#endregion
		#region IEnumerator Members

		object System.Collections.IEnumerator.Current
		{
			get { return this.Current; }
		}

		/// <summary>
		/// Advances the inner enumerator until it reaches an accepted item or runs out; e.g. over
		/// 1,2,3,4 with an is-even predicate, successive calls return true at 2, true at 4, then
		/// false.
		/// </summary>
		public bool MoveNext()
		{
			bool hasMoreItems;

			do
			{
				hasMoreItems = enumerator.MoveNext();
			} while (hasMoreItems && !predicate(enumerator.Current));

			return hasMoreItems;
		}

		public void Reset()
		{
			enumerator.Reset();
		}

		#endregion
	}
}
