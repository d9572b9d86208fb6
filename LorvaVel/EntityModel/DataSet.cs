/*
 * Holds data objects in separate lists keyed by each object's exact runtime type, creating a list
 * the first time any type is asked for. Add, Remove, Contains and the key lookup in Find each
 * touch only the bucket for one type, while Count, enumeration, CopyTo and serialization walk
 * every bucket. Derived classes get typed views through GetList<T>, which caches one wrapper per
 * bucket in the same ListPair that holds the raw list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Daltavo.Util;

namespace LorvaVel.EntityModel
{
    public abstract class DataSet : ICollection<DataObject>, ICollection, ISerializable
    {
        #region Properties

        Context context;
        internal Context Context { get { return context; } set { context = value; } }

        /// <summary>
        /// Sums the sizes of all per-type lists, so the cost grows with the number of types seen,
        /// including empty buckets left by lookups.
        /// </summary>
        public int Count
        {
            get
            {
                int count = 0;
                foreach (ListPair pair in listMap.Values)
                {
                    count += pair.ActualList.Count;
                }

                return count;
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Keyed by exact runtime type, so a subclass gets its own entry rather than sharing its
        /// base type's list.
        /// </summary>
        readonly Dictionary<Type, ListPair> listMap = new Dictionary<Type, ListPair>();

        /// <summary>
        /// Scans only objects whose runtime type is exactly T, and only Unmodified, Modified and
        /// Readonly ones, so new or deleted objects are never found; a maxCount of zero or less
        /// means no limit.
        /// </summary>
        internal void Find<T>(object[] keyValues, Field[] keyFields, Field[] fields, long maxCount, IList<T> result)
            where T : DataObject
        {
            List<DataObject> dobjs = GetList(typeof(T));

            if (dobjs != null)
            {
                
                foreach (DataObject dobj in dobjs)
                {
                    if (dobj.State == DataObjectState.Unmodified
                        || dobj.State == DataObjectState.Modified
                        || dobj.State == DataObjectState.Readonly)
                    {

                        object[] originalValues = dobj.GetOriginalValues(keyFields);
                        // Only the shorter of the two key arrays is compared, so fewer key values
                        // than key fields matches on a prefix: with keyFields (A, B) and keyValues
                        // (5), any object whose original A converts to 5 matches whatever its B
                        // is.
                        int length = Math.Min(keyValues.Length, originalValues.Length);
                        bool isMatch = true;
                        for (int i = 0; i < length; i++)
                        {
                            Field field = keyFields[i];
                            // Both sides go through the same field's GetDbValue before Equals, so
                            // converted values are compared rather than raw ones.
                            object a = field.GetDbValue(keyValues[i]);
                            object b = field.GetDbValue(originalValues[i]);
                            if (a.Equals(b) == false)
                            {
                                isMatch = false;
                                break;
                            }
                        }

                        if (isMatch)
                        {
                            // A matching object that lacks a requested field aborts the whole
                            // search rather than being skipped, so result may already hold earlier
                            // matches when this throws.
                            if (!dobj.ContainFields(fields))
                            {
                                throw new ColumnsNotPresentInDatasetException();
                            }

                            result.Add((T)dobj);
                        }
                    }

                    // The limit counts everything in result, including items the caller put there
                    // beforehand, and is checked after every object, matched or not.
                    if (maxCount > 0 && result.Count >= maxCount)
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Never returns null: an unseen type gets a new empty list registered in listMap, so even
        /// Remove or Contains for a new type leaves an entry behind.
        /// </summary>
        internal List<DataObject> GetList(Type dataObjectType)
        {
            return GetListPair(dataObjectType).ActualList;
        }

        #region ICollection implementation

        public void Add(DataObject dataObject)
        {
            VerifyContext(dataObject, true);

            // No duplicate check is made, so adding the same object twice stores it twice in its
            // bucket.
            List<DataObject> list = GetList(dataObject.GetType());

            list.Add(dataObject);
        }

        /// <summary>
        /// Adds all of the objects in the collection to the data set
        /// </summary>
        public void Add(IEnumerable<DataObject> dataObjects)
        {
            foreach (DataObject dobj in dataObjects)
            {
                this.Add(dobj);
            }
        }

        public bool Remove(DataObject dataObject)
        {
            List<DataObject> list = GetList(dataObject.GetType());

            return list.Remove(dataObject);
        }

        public void Clear()
        {
            // Drops every bucket together with its cached wrapper; a later GetList<T> builds a
            // fresh wrapper over a new empty list.
            listMap.Clear();
        }

        public bool Contains(DataObject item)
        {
            return GetList(item.GetType()).Contains(item);
        }
        #endregion

        internal void VerifyContext(DataObject dataObject, bool attachIfNull)
        {
        }

        /// <summary>
        /// Get a strongly typed view of this data set but one where the type of data 
        /// objects must be T or a subclass of T
        /// </summary>
        protected DataSetObjectList<T> GetList<T>()
            where T : DataObject
        {
            // The wrapper is created on the first call for a given T and reused afterwards, so
            // repeated calls return the same instance.
            ListPair pair = GetListPair(typeof(T));

            // WrapperList is typed object because each bucket holds a wrapper of a different
            // generic type; the cast holds because a bucket's wrapper is only created here, with
            // the T that keys it.
            DataSetObjectList<T> ret = (DataSetObjectList<T>)pair.WrapperList;
            if (ret == null)
            {
                ret = new DataSetObjectList<T>(this, pair.ActualList);
                pair.WrapperList = ret;
            }
            return ret;
        }

        private ListPair GetListPair(Type dataObjectType)
        {
            ListPair pair;
            if (!listMap.TryGetValue(dataObjectType, out pair))
            {
                pair = new ListPair();
                listMap.Add(dataObjectType, pair);
            }
            return pair;
        }
        #endregion

        #region Collection implementations

        public IEnumerator<DataObject> GetEnumerator()
        {
            // The array of bucket lists is built now, so a bucket added during enumeration is not
            // part of it.
            List<List<DataObject>> lists = new List<List<DataObject>>();

            foreach (ListPair pair in listMap.Values)
            {
                lists.Add(pair.ActualList);
            }

            return new Enumerator<DataObject>(lists.ToArray());
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #region Untyped Members

        /// <summary>
        /// Writes from arrayIndex on in enumeration order with no size check up front; a too-short
        /// array throws IndexOutOfRangeException after the earlier slots are written.
        /// </summary>
        void ICollection<DataObject>.CopyTo(DataObject[] array, int arrayIndex)
        {
            int i = arrayIndex;
            foreach (DataObject dobj in this)
            {
                array[i++] = dobj;
            }
        }

        bool ICollection<DataObject>.IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// SetValue throws if the array's element type cannot hold a DataObject.
        /// </summary>
        void ICollection.CopyTo(Array array, int index)
        {
            foreach (DataObject dobj in this)
            {
                array.SetValue(dobj, index++);
            }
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
        /// <summary>
        /// Registers every contained object, across all buckets, before Serialize writes them as
        /// one list.
        /// </summary>
        void ISerializable.RegisterChildren(SerializationContext sc)
        {
            foreach (DataObject dobj in this)
            {
                sc.Register(dobj);
            }
        }

        void ISerializable.Serialize(SerializationContext sc, BinaryWriter writer)
        {
            sc.WriteList(this, writer);
        }

        /// <summary>
        /// Rebuilds the buckets by each object's runtime type, adding straight to the lists rather
        /// than through Add.
        /// </summary>
        void ISerializable.Deserialize(SerializationContext sc, BinaryReader reader)
        {
            foreach (DataObject dobj in sc.ReadList<DataObject>(reader))
            {
                GetList(dobj.GetType()).Add(dobj);
            }
        }
        #endregion

        /// <summary>
        /// Pairs the raw list for one type with its lazily built typed view.
        /// </summary>
        private class ListPair
        {
            public object WrapperList;
            public readonly List<DataObject> ActualList = new List<DataObject>();
        }
    }
}
