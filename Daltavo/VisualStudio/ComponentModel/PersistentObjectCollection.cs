/*
 * A non-generic base lets code count, find, add, remove and reorder items without knowing their
 * element type; the generic subclass stores them in a List<T>. Every add, remove and clear also
 * updates each item's ParentCollection and the containers it is referenced by, which can register
 * or unregister the item with its Document. Items that are not of type T are ignored by the
 * non-generic Add, Remove, Contains and MoveBy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Daltavo.VisualStudio.ComponentModel.PersistentObjectFeatures;

namespace Daltavo.VisualStudio.ComponentModel
{
	/// A non-generic base class that allows us to call functions on any collection without knowing its type.
	/// This is useful for copying collections which can be done using IList.CopyTo
	/// 
	internal abstract class PersistentObjectCollection : PersistentObjectContainer
	{
        public abstract int Count { get; }
        public abstract bool Contains(PersistentObject obj);
        /// <summary>
        /// Matches on IHasSchemaObjectPeer.UniqueKey through Find(string).
        /// </summary>
        public abstract bool Contains(string uniqueKey);
        public abstract bool IsReadOnly { get; }
        public abstract void CopyTo(PersistentObject[] array, int arrayIndex);

        public abstract PersistentObject Find(Predicate<PersistentObject> p);

        /// <summary>
        /// Shifts an item by deltaIndex positions and clamps the result to the ends of the list.
        /// </summary>
        public abstract void MoveBy(PersistentObject obj, int deltaIndex);
	}

    internal class PersistentObjectCollection<T> : PersistentObjectCollection, ICollection<T> where T : PersistentObject
    {
		/// <summary>
		/// Order matters: MoveBy changes it, and enumeration and the indexer follow it.
		/// </summary>
		private readonly List<T> list = new List<T>();

		#region Operations that exhibit list semantics

		public T this[int index] {
			get { return list[index]; }
		}

		public virtual T Find(string key) {
			// Each item is cast to IHasSchemaObjectPeer, so every item must implement it; the
			// first match wins, and null means no item has the key.
			T result = list.Find(delegate(T obj) { return key == ((IHasSchemaObjectPeer)obj).UniqueKey; });
			return result;
		}

		public virtual T Find(Predicate<T> predicate) {
			T result = list.Find(predicate);
			return result;
		}

        public override PersistentObject Find(Predicate<PersistentObject> p)
        {
            // Wraps the untyped predicate so that the typed List.Find does the search.
            return Find(delegate(T item) { return p(item); });
        }

        public override void Add( PersistentObject obj )
        {
            // Objects of other types are ignored without an error.
            if (obj is T)
                Add((T)obj);
        }

        public override bool Remove( PersistentObject obj )
        {
            bool removed = false;
            if (obj is T)
                removed = Remove((T)obj);
            return removed;
        }

        public override bool Contains( PersistentObject obj )
        {
            bool contains = false;
            if (obj is T)
                contains = list.Contains((T)obj);
            return contains;
        }

        public override bool Contains( string key )
		{
			return Find( key ) != null;
		}

		#endregion

		#region ICollection<T>

		public virtual void Add(T item) {
			// Duplicates are not rejected: the list can hold an item twice, while AddReferencedBy
			// records this collection only once.
			list.Add(item);
            item.ParentCollection = this;
            // This can register the item with its Document when this collection's owner is in the
            // document.
            item.AddReferencedBy(this);
		}

		public override void Clear() {
			// Each item is unlinked before the list is emptied, so its registration status is
			// rechecked while the item is still reachable here.
			foreach(var t in list) {
				t.ParentCollection = null;
                t.RemoveReferencedBy(this);
			}
			list.Clear();
		}

		public virtual bool Contains(T item) {
			return list.Contains(item);
		}

		public virtual void CopyTo(T[] array, int arrayIndex) {
			list.CopyTo(array, arrayIndex);
		}

		public override int Count {
			get { return list.Count; }
		}

		public override bool IsReadOnly {
			get { return false; }
		}

		public virtual bool Remove(T item) {
			// The item is unlinked before the list removal, even when the list does not contain it
			// and false is returned.
			item.ParentCollection = null;
            item.RemoveReferencedBy(this);
			return list.Remove(item);
		}

		public virtual void RemoveAt(int index) {
			// An invalid index throws here, before any item is unlinked.
			var item = (PersistentObject)list[index];
			item.ParentCollection = null; // sync the objects to have a bidirectional connection
            item.RemoveReferencedBy(this);
			list.RemoveAt(index);
		}

		public virtual ReadOnlyCollection<T> AsReadOnly() {
			return list.AsReadOnly();
		}

		public override IEnumerable<PersistentObject> AsPersistentObjects()
		{
			// ConvertAll builds a new list, so enumerating through PersistentObjectContainer walks
			// a snapshot that later changes don't affect.
			return list.ConvertAll(item => (PersistentObject)item);
		}

		public override void CopyTo(PersistentObject[] array, int arrayIndex)
		{
			((ICollection)list).CopyTo(array, arrayIndex);
		}


        public IEnumerator<T> GetEnumerator()
        {
            return (IEnumerator<T>)list.GetEnumerator();
        }

		#endregion
		#region other
		
		/// <summary>
		/// The index is computed after the item is taken out. Example: in [a,b,c], moving a by +1
		/// gives [b,a,c]; by +5 it appends, giving [b,c,a]; moving c by -5 clamps to 0, giving
		/// [c,a,b]. Items not in the list are left alone.
		/// </summary>
		public override void MoveBy(PersistentObject persistentObject, int deltaIndex)
		{
            if( persistentObject is T )
            {
                T t = (T)persistentObject;
                int index = list.IndexOf(t);
                if (index >= 0)
                {
                    list.RemoveAt(index);
                    index += deltaIndex;
                    if (index >= list.Count)
                    {
                        list.Add(t);
                        return;
                    }
                    if (index < 0) index = 0;
                    list.Insert(index, t);
                }
            }
		}
		#endregion
    }
}
