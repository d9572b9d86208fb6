/*
 * Keeps the child row list of a parent row, loading it lazily on first access and reporting each
 * add and remove to the change tracking in SubListBase. Typed and untyped list members go through
 * Rows, so any access, even Count, can trigger the load when auto-load is on. Serialization writes
 * the base tracking state first and the rows after it, and reads them back in that order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;

namespace LorvaVel.EntityModel
{
    // This class is basically an IList of rows wrapped in a custom task-specific interface.
    // SubList implements all ICollection and IList methods so that when using 
    // it as an IList or ICollection it behaves just like a standard C# Collection but also allows
    // custom methods (to populate the list when it is a specific task.)
    public abstract class SubList : SubListBase, IList<DataObject>, IList, ISerializable
    {
        #region Properties

        /// <summary>
        /// Null means the rows have never been touched; IsRetrieved and serialization depend on
        /// telling that apart from an empty list.
        /// </summary>
        protected List<DataObject> rowCollection;
        protected abstract void RetrieveAll();
        protected List<DataObject> Rows
        {
            get
            {
                // The list is assigned before RetrieveAll runs, so when the load reaches back into
                // Rows, for example through AfterLoadObjects reading AllObjects, it gets this list
                // instead of starting another load. With auto-load off the list stays empty, yet
                // IsRetrieved still becomes true.
                if (rowCollection == null)
                {
                    rowCollection = new List<DataObject>();

                    bool autoLoadEnabled = this.Context.Options.ListAutoLoadEnabled;

                    if (autoLoadEnabled)
                    {
                        RetrieveAll();
                    }
                }
                return rowCollection;
            }
        }

        internal override ICollection<DataObject> AllObjects { get { return Rows; } }
        internal override bool IsRetrieved { get { return rowCollection != null; } }

        #endregion

        #region IList Members

        #region Methods

        public int Count
        {
            get { return Rows.Count; }
        }

        public void RemoveAt(int index)
        {
            // Captured before removal so the removed object can be handed to change tracking.
            DataObject dataObject = Rows[index];
            Rows.RemoveAt(index);
            OnObjectRemoved(dataObject);
        }


        public bool Remove(DataObject item)
        {
            bool ret = Rows.Remove(item);
            if (ret)
            {
                OnObjectRemoved(item);
            }
            return ret;
        }

        public int IndexOf(DataObject item)
        {
            return Rows.IndexOf(item);
        }

        public void Insert(int index, DataObject obj)
        {
            // Null and objects already present are ignored without error, so Insert never creates
            // duplicates.
            if ((obj != null) && !Rows.Contains(obj))
            {
                Rows.Insert(index, obj);
                OnObjectAdded(obj);
            }
        }

        public DataObject this[int index]
        {
            get
            {
                return Rows[index];
            }
            // Replaces the row in place without calling OnObjectAdded or OnObjectRemoved.
            set
            {
                Rows[index] = value;
            }
        }

        public void Add(DataObject item)
        {
            if (!Rows.Contains(item))
            {
                Rows.Add(item);
                OnObjectAdded(item);
            }
        }

        public void Clear()
        {
            // Every row is reported as removed before the list is emptied, so rows added since the
            // last load drop out of the new list and the rest are recorded as deleted.
            foreach (DataObject removed in Rows)
            {
                OnObjectRemoved(removed);
            }
            Rows.Clear();
        }

        public bool Contains(DataObject item)
        {
            return Rows.Contains(item);
        }

        void ICollection<DataObject>.CopyTo(DataObject[] array, int arrayIndex)
        {
            Rows.CopyTo(array, arrayIndex);
        }

        bool ICollection<DataObject>.IsReadOnly
        {
            get { return false; }
        }

        public IEnumerator<DataObject> GetEnumerator()
        {
            return Rows.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return Rows.GetEnumerator();
        }



        #endregion

        #region Untyped members

        int IList.Add(object value)
        {
            // Unlike Add(DataObject), no duplicate check is made here; List's untyped Add throws
            // ArgumentException for a value that is not a DataObject.
            int ret = ((IList)Rows).Add(value);
            if (ret >= 0)
            {
                OnObjectAdded((DataObject)value);
            }
            return ret;
        }

        bool IList.Contains(object value)
        {
            return this.Contains((DataObject)value);
        }

        int IList.IndexOf(object value)
        {
            return IndexOf((DataObject)value);
        }

        void IList.Insert(int index, object value)
        {
            Insert(index, (DataObject)value);
        }

        bool IList.IsFixedSize
        {
            get { return false; }
        }

        bool IList.IsReadOnly
        {
            get { return ((ICollection<DataObject>)this).IsReadOnly; }
        }

        void IList.Remove(object value)
        {
            this.Remove((DataObject)value);
        }

        object IList.this[int index]
        {
            get
            {
                return this[index];
            }
            set
            {
                this[index] = (DataObject)value;
            }
        }

        void ICollection.CopyTo(Array array, int index)
        {
            ((ICollection)Rows).CopyTo(array, index);
        }

        bool ICollection.IsSynchronized
        {
            get { return false; }
        }

        object ICollection.SyncRoot
        {
            get { return this; }
        }
        #endregion

        #endregion

        #region Serialization

        void ISerializable.RegisterChildren(SerializationContext sc)
        {
            this.RegisterChildren(sc);
            // Tests the field rather than Rows so that registering does not trigger a lazy load of
            // a list never touched.
            if (rowCollection != null)
            {
                foreach (DataObject dobj in Rows)
                {
                    sc.Register(dobj);
                }
            }
        }

        void ISerializable.Serialize(SerializationContext sc, BinaryWriter writer)
        {
            Serialize(sc, writer);
            // Must follow the base Serialize call, since Deserialize reads the base state before
            // this list.
            sc.WriteList(rowCollection, writer);
        }

        void ISerializable.Deserialize(SerializationContext sc, BinaryReader reader)
        {
            this.Deserialize(sc, reader);

            ICollection<DataObject> temp = sc.ReadList<DataObject>(reader);
            // When no list comes back, rowCollection stays null, so the rows load lazily on next
            // access.
            if (temp != null)
            {
                rowCollection = new List<DataObject>(temp);
            }
        }
        #endregion
    }
}
