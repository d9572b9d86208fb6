/*
 * DataSetObjectList<T> gives T-typed access to a list of DataObject rows owned by the data set,
 * working on that list directly rather than on a copy. Only Add asks the owner to verify the item
 * first; the other members act on the list directly.
 */
using System.Collections;
using System.Collections.Generic;
using Daltavo.Util;

namespace LorvaVel.EntityModel
{
    /// <summary>
    /// Typed view of the data set's list of T rows; changes go straight to that list.
    /// </summary>
    public class DataSetObjectList<T> : ICollection<T> where T : DataObject
    {
        readonly DataSet owner;
        readonly List<DataObject> list;

        internal DataSetObjectList(DataSet owner, List<DataObject> list)
        {
            this.owner = owner;
            this.list = list;
        }

        public int Count
        {
            get { return list.Count; }
        }

        public void Add(T item)
        {
            // Verification runs before the add, so a throwing check leaves the list unchanged.
            owner.VerifyContext(item, true);
            list.Add(item);
        }

        public bool Remove(T item)
        {
            // Remove and Clear skip verification and only drop references from the shared list.
            return list.Remove(item);
        }

        public bool Contains(T item)
        {
            return list.Contains(item);
        }

        public void Clear()
        {
            list.Clear();
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            // The array needs Count free slots from arrayIndex; otherwise an index exception is
            // thrown after earlier items were written.
            foreach (T item in this)
            {
                array[arrayIndex++] = item;
            }
        }

        bool ICollection<T>.IsReadOnly
        {
            get { return false; }
        }

        public IEnumerator<T> GetEnumerator()
        {
            return new Enumerator<T>(list);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
