using System;
using System.Collections;
using System.Collections.Generic;
using Daltavo.Util;

namespace LorvaVel.EntityModel
{
    // This class is basically an IList of rows wrapped in a custom task-specific interface.
    // SubList<T, U> implements all ICollection<T> and IList<T> methods so that when using 
    // it as an IList<T> or ICollection<T> it behaves just like a standard C# Collection but also allows
    // custom methods (to populate the list when it is a specific task.)
    public abstract class SubList<T, U> : SubList, IList<T>
        where T : DataObject, new()
        where U : View, new()
    {
        #region Properties

        /// <summary>
        /// Routes typed calls through the untyped IList members so change tracking runs in one
        /// place.
        /// </summary>
        private IList<DataObject> Base { get { return (IList<DataObject>)this; } }

        #endregion

        #region Methods

        internal override View View
        {
            get { return Context.GetEntity<U>(); }
        }

        #region Retrieve List

        protected override void RetrieveAll()
        {
            // Use view defaults.
            RetrieveList(null, null, null);
        }

        internal override void RetrieveNoColumns()
        {
            // An empty column set loads rows without data columns, so only row identity is known.
            RetrieveList(new Column<T>[0], null, null);
        }

        /// <summary>
        /// Null columns, condition or keys mean the view's defaults.
        /// </summary>
        protected void RetrieveList(IEnumerable<Column<T>> columns, BooleanExpression<T> condition, object[] keyValues)
        {
            List<T> resultTemp = new List<T>();
            View.Retrieve(columns, condition, keyValues, true, this, resultTemp);

            // When nothing comes back, rows already in the list are cleared.
            if (resultTemp.Count > 0 || rowCollection != null)
            {
                if (rowCollection == null)
                {
                    rowCollection = new List<DataObject>();
                }
                else
                {
                    rowCollection.Clear();
                }

                foreach (T temp in resultTemp)
                {
                    rowCollection.Add(temp);
                }
            }
            // Rebuilds the existing set from the rows now present.
            AfterLoadObjects();
        }

        #endregion

        #endregion

        #region IList/ICollection/IEnumerable

        #region Methods

        public T this[int index]
        {
            get
            {
                return (T)Base[index];
            }
            set
            {
                Base[index] = value;
            }
        }

        public void Add(T item)
        {
            Base.Add(item);
        }

        public bool Remove(T item)
        {
            return Base.Remove(item);
        }

        public bool Contains(T item)
        {
            return Base.Contains(item);
        }

        public int IndexOf(T item)
        {
            return Base.IndexOf(item);
        }

        public void Insert(int index, T obj)
        {
            Base.Insert(index, obj);
        }

        void ICollection<T>.CopyTo(T[] array, int arrayIndex)
        {
            Base.CopyTo(array, arrayIndex);
        }

        bool ICollection<T>.IsReadOnly
        {
            get { return Base.IsReadOnly; }
        }

        IEnumerator<T> IEnumerable<T>.GetEnumerator()
        {
            return new Enumerator<T>(Rows);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return Base.GetEnumerator();
        }
        #endregion

        #endregion
    }
}
