/*
 * Holds one row's field values by field name and tracks changes to them, along with child
 * sub-lists and a serialized form. currentValues keeps the present values, while initialValues
 * keeps, for modified fields only, the value each had before its first change. The reported state
 * is derived from the Context, the id sentinel, the deleted flag and whether initialValues has
 * entries. SetValue feeds that change record, GetOriginalValue and the template's key-string
 * methods read it, and Reset or a TrackingContextState assignment clears it. Serialize and
 * Deserialize handle the fields in one fixed order.
 */
#region Using
using System;
using System.Collections;
using System.Text;
using System.Collections.Generic;

using LorvaVel;
using Daltavo.Util;


#endregion

namespace LorvaVel.EntityModel
{
    using Utility = Daltavo.Util.Utility;

    /// <summary>
    /// Serves as the base class for all generated data objects.
    /// In a normal multi-usage pattern this will be invariably referred to by its derived typename, e.g. CustomerRow.
    /// </summary>
    public abstract class DataObject : ISerializable, IRowObject
    {
        /// <summary>
        /// Sentinel id meaning the object has never been stored; IsNew compares against it and
        /// TreatAsNew restores it.
        /// </summary>
        private const long NewObjectID = long.MinValue;
        /// <summary>
        /// A separate sentinel for an object without a row identity, so HasIdentity and IsNew can
        /// be told apart.
        /// </summary>
        internal const long NoIdentityObjectID = long.MinValue + 1;
        private Dictionary<string, object> currentValues = new Dictionary<string, object>();
        /// <summary>
        /// Null until a tracked change is recorded; maps a field name to its pre-change value, for
        /// modified fields only.
        /// </summary>
        private Dictionary<string, object> initialValues;
        
        /// <summary>
        /// Created on the first GetSubList call or by Deserialize, and keyed by the sub-list's
        /// type.
        /// </summary>
        private Dictionary<Type, SubListBase> relations;
        private long id = NewObjectID;
        private bool isDeleted;
        internal bool MarkedForAutoDelete = false;
        private Context context;
        private TrackingIdentity trackingID = TrackingIdentity.Empty;
        
        

        // static
        private static ICollection<SubListBase> emptyRelations = new SubListBase[0];

        /// <summary>
        /// Maps each listed CLR type to the value that Val treats as database null: the type's
        /// maximum for the numeric types and DateTime, and null for string, byte[] and bool.
        /// </summary>
        internal static Dictionary<Type, object> DbNullValues = new Dictionary<Type, object>();
        static DataObject()
        {
            Dictionary<Type, object> values = DbNullValues;
            values[typeof(string)] = null;
            values[typeof(byte[])] = null;
            values[typeof(Int16)] = Int16.MaxValue;
            values[typeof(Int32)] = Int32.MaxValue;
            values[typeof(Int64)] = Int64.MaxValue;
            values[typeof(float)] = float.MaxValue;
            values[typeof(double)] = double.MaxValue;
            values[typeof(decimal)] = decimal.MaxValue;
            values[typeof(DateTime)] = DateTime.MaxValue;
            values[typeof(byte)] = byte.MaxValue;
            values[typeof(SByte)] = SByte.MaxValue;
            values[typeof(UInt16)] = UInt16.MaxValue;
            values[typeof(UInt32)] = UInt32.MaxValue;
            values[typeof(bool)] = null;
        }
        /// <summary>
        /// Indexes the map directly, so a type that is not listed, such as Guid, raises
        /// KeyNotFoundException.
        /// </summary>
        private object GetDbNullValue(Type type)
        {
            return DbNullValues[type];
        }

        // Designed to be overridden
        internal abstract View BaseView { get; }
        /// <summary>
        /// Changed from protected to protected internal to workaround no friend declaration in C#.
        /// </summary>
        protected internal abstract ViewTemplate BaseViewTemplate { get; }

        /// <summary>
        /// Changed from protected to protected internal to workaround no friend declaration in C#.
        /// </summary>
        protected internal abstract SubListBase[] AllSubLists { get; }

        // Properties
        internal Context Context { get { return context; } set { context = value; } }

        internal string PrimaryKeysAsID
        {
            get
            {
                return BaseViewTemplate.GetDataObjectPrimaryKeysAsString(this);
            }
        }
        internal ICollection<SubListBase> Relations
        {
            get
            {
                // Returns a shared empty collection when no sub-list has been created, so callers
                // can iterate without a null check.
                return (relations != null ? relations.Values : emptyRelations);
            }
        }
        internal DataObjectState State
        {
            get
            {
                // The object is Detached when it has no Context and Readonly when its Context has
                // tracking switched off, whatever its change record holds.
                if (Context == null)
                    return DataObjectState.Detached;
                else if (!Context.ObjectTrackingEnabled)
                    return DataObjectState.Readonly;
                else
                    return TrackingContextState;
            }
        }

        internal DataObjectState TrackingContextState
        {
            get
            {
                // The checks run in this order, so a new object reports New even if it is flagged
                // deleted or has recorded changes.
                if (IsNew)
                    return DataObjectState.New;
                else if (isDeleted)
                    return DataObjectState.Deleted;
                else
                {
                    if (initialValues != null && initialValues.Count > 0)
                        return DataObjectState.Modified;
                    else
                        return DataObjectState.Unmodified;
                }
            }
            set
            {

                // Assigning Unmodified or Deleted leaves id untouched, so an object whose id is
                // still NewObjectID keeps reporting New. Modified needs no action because that
                // state comes only from entries in initialValues.
                switch (value)
                {
                    case DataObjectState.Unmodified:
                        initialValues = null;
                        isDeleted = false;
                        break;
                    case DataObjectState.New:
                        id = NewObjectID;
                        initialValues = null;
                        isDeleted = false;
                        break;
                    case DataObjectState.Deleted:
                        initialValues = null;
                        isDeleted = true;
                        break;
                    case DataObjectState.Modified:
                        break;
                }
            }
        }

        internal bool IsDeletedOrDetached { get { return (State == DataObjectState.Deleted || State == DataObjectState.Detached); } }
        internal Field[] ModifiedFields
        {
            get
            {
                Field[] result;
                // The modified fields are exactly the keys of initialValues, resolved to Field
                // objects through the template.
                if (initialValues != null)
                {
                    result = GetFieldsFromNames(initialValues.Keys);
                }
                else
                    result = new Field[0];
                return result;
            }
        }
        internal bool IsNew { get { return id == NewObjectID; } }
        internal long ID
        {
            get { return id; }
            set { id = value; }
        }
        internal bool HasIdentity
        {
            get
            {
                return (id != NoIdentityObjectID);
            }
            set
            {
                if (!value)
                    id = NoIdentityObjectID;
            }
        }
        internal TrackingIdentity TrackingID { get { return trackingID; } set { trackingID = value; } }
        internal bool ContainField(string fieldName)
        {
            return currentValues.ContainsKey(fieldName);
        }
        internal bool ContainField(Field field)
        {
            return currentValues.ContainsKey(field.Name);
        }
        internal bool ContainFields(Field[] fields)
        {
            // Returns true for an empty array and stops at the first field that has no current
            // value.
            bool containsAll = true;
            foreach (Field field in fields)
            {
                containsAll = currentValues.ContainsKey(field.Name);
                if (!containsAll)
                    break;
            }
            return containsAll;
        }
        internal Field[] RetrievedFields
        {
            get
            {
                List<string> nonNullFieldNames;
                // Without a change record, every field with a current value counts. Otherwise,
                // fields whose recorded pre-change value was null are left out; for example, a
                // field changed from null to 5 is not returned.
                if (initialValues == null)
                {
                    nonNullFieldNames = new List<string>(currentValues.Keys);
                }
                else
                {
                    List<string> nullFieldNames = new List<string>();
                    foreach (KeyValuePair<string, object> entry in initialValues)
                    {
                        if (entry.Value == null)
                            nullFieldNames.Add(entry.Key);
                    }
                    nonNullFieldNames = Utility.RemoveElements<string, string>(currentValues.Keys, nullFieldNames, null);
                }
                return GetFieldsFromNames(nonNullFieldNames);
            }
        }
        internal Field[] AvailableFields
        {
            get
            {
                List<string> fieldNames = new List<string>(currentValues.Keys);
                return GetFieldsFromNames(fieldNames);
            }
        }
        /// <summary>
        /// Each name goes through BaseViewTemplate.GetField, which throws KeyNotFoundException for
        /// a name the template does not define.
        /// </summary>
        Field[] GetFieldsFromNames(IEnumerable<string> fieldNames)
        {
            List<Field> fields = new List<Field>();
            foreach (string fieldName in fieldNames)
            {
                fields.Add(BaseViewTemplate.GetField(fieldName));
            }
            return fields.ToArray();
        }
        internal TrackingIdentity GenerateTrackingIdentity()
        {
            DataObject self = this;
            // Row-number identity is used when the template has an identity column and the context
            // options ask for it. Otherwise the original primary key values form the identity, and
            // a new object, whose key string is null, gets TrackingIdentity.Empty.
            if (self.BaseViewTemplate.UseRowIdentity(this.Context))
                return new TrackingIdentity(self.GetType(), self.ID);
            string tableAndKeyFields = self.PrimaryKeysAsID;
            if (!string.IsNullOrEmpty(tableAndKeyFields))
                return new TrackingIdentity(self.GetType(), tableAndKeyFields);
            else
                return TrackingIdentity.Empty;
        }

        /// <summary>
        /// Indicates that this object has newly committed data to its Table, so that its state should be reset to as if it had just been retrieved.
        /// </summary>
        internal void Reset()
        {
            // Current values are cleared as well, so after Reset the object reports field defaults
            // until values are loaded again.
            currentValues.Clear();
            initialValues = null;
            relations = null;
            TrackingContextState = DataObjectState.Unmodified;
        }
        protected T GetSubList<T>() where T : SubListBase, new()
        {
            // Each sub-list type is created once per object and linked back through ParentRow;
            // later calls return that same instance.
            if (relations == null)
                relations = new Dictionary<Type, SubListBase>();
            SubListBase result;
            if (!relations.TryGetValue(typeof(T), out result))
            {
                result = new T();
                result.ParentRow = this;
                relations.Add(typeof(T), result);
            }
            return (T)result;
        }
        protected internal object GetOriginalValue(Field field)
        {
            // Returns the recorded pre-change value when the field is modified, including a
            // recorded null; otherwise it returns the current value, or the field default when
            // there is none.
            object result;
            if (initialValues == null ||
                !initialValues.TryGetValue(field.Name, out result))
                result = GetValue(field);
            return result;
        }

        internal object[] GetOriginalValues(Field[] fields)
        {
            object[] values = new object[fields.Length];
            for (int i = 0; i < fields.Length; i++)
            {
                values[i] = GetOriginalValue(fields[i]);
            }
            return values;
        }
        internal object[] GetValues(Field[] fields)
        {
            object[] values = new object[fields.Length];
            for (int i = 0; i < fields.Length; i++)
            {
                values[i] = GetValue(fields[i]);
            }
            return values;
        }

        internal void SetOriginalValue(Field field, object value)
        {
            // Rewrites the recorded original: any old record is dropped, and a new one is kept
            // only if it differs from the current value. With a current value of 7, passing 5
            // records 5 and the field reads as modified, while passing 7 leaves it unmodified.
            if (initialValues != null)
                initialValues.Remove(field.Name);
            value = field.EnsureCorrectRuntimeValue(value);
            object originalValue = GetValue(field);
            if (!Utility.ValuesEqual(value, originalValue))
            {
                if (initialValues == null)
                    initialValues = new Dictionary<string, object>();
                initialValues[field.Name] = value;
            }
        }

        internal void SetPrimaryKeyFieldValues(object[] keyValues, bool initialSet)
        {
            Field[] keyFields = BaseViewTemplate.KeyFields;
            // Values are paired with KeyFields by position, and the length of keyValues decides
            // how many are set.
            for (int i = 0; i < keyValues.Length; i++)
            {
                Field field = keyFields[i];
                SetValue(field, keyValues[i], initialSet);
            }
        }
        internal void ClearRelationChangeLists()
        {
            foreach (SubListBase subList in Relations)
                subList.ClearChangeList();
        }

        internal object GetValue(Field field)
        {
            object result;
            // A field with no stored value yields its default rather than null.
            if (!currentValues.TryGetValue(field.Name, out result))
            {
                result = field.GetDefaultValue();
            }
            return result;
        }
        protected internal bool IsFieldModified(Field field)
        {
            bool result = false;
            if (initialValues != null)
            {
                result = initialValues.ContainsKey(field.Name);
            }
            return result;

        }
        protected internal bool IsFieldValueConflicted(Field field, object databaseValue)
        {
            // A conflict exists only when the database value differs from both the original and
            // the current value. With original 5 and current 7, a database value of 6 conflicts,
            // while 5 (not changed by anyone else) or 7 (the same change) does not.
            object originalValue = GetOriginalValue(field);
            object currentValue = GetValue(field);
            databaseValue = field.EnsureCorrectRuntimeValue(databaseValue);
            bool hasConflict = (!Utility.ValuesEqual(originalValue, databaseValue) && !Utility.ValuesEqual(currentValue, databaseValue));
            return hasConflict;
        }

        protected internal void SetValue(Field field, object newValue, bool initialSet)
        {
            string fieldName = field.Name;
            newValue = field.EnsureCorrectRuntimeValue(newValue);
            object currentValue;
            // Writes to a deleted object are rejected before anything is stored.
            if (State == DataObjectState.Deleted)
                throw new InvalidOperationException("Object has been deleted");

            if (initialSet || State == DataObjectState.Detached || State == DataObjectState.New)
            {
                // An initial set is done directly into the currentValues collection.                
                // If this field had an initial value, we remove it because the initial set is taken to be the initial value.
                currentValues[fieldName] = newValue;
                if (initialValues != null && initialValues.ContainsKey(fieldName))
                    initialValues.Remove(fieldName);
                return;
            }
            // get the current value.  If not present, the object doesn't have this field - in that case, it is taken as null.
            if (!currentValues.TryGetValue(fieldName, out currentValue))
            {
                currentValue = null;
            }
            // do nothing if somehow the new value is the same as the one it is being set to
            if (!Utility.ValuesEqual(newValue, currentValue))
            {
                // Add the previous value to the initial list (if its not already in there - we don't overwrite an existing initial value).
                if (initialValues == null)
                    initialValues = new Dictionary<string, object>();
                // The first recorded value wins. Setting A from 1 to 2 records 1, a later set to 3
                // keeps 1, and setting it back to 1 removes the record, so the field is unmodified
                // again. A recorded null is never removed this way, because the comparison
                // requires a non-null initial value.
                object initialValue;
                if (!initialValues.TryGetValue(fieldName, out initialValue))
                    initialValues.Add(fieldName, currentValue);
                // Reset as Unmodified if new value we want to set is the same as the original value
                else if (initialValue != null && Utility.ValuesEqual(initialValue, newValue))
                    initialValues.Remove(fieldName);

                currentValues[fieldName] = newValue;
            }
        }

        public void TreatAsNew()
        {
            // Resets id to NewObjectID and, through the state setter, clears the change record and
            // the deleted flag.
            TrackingContextState = DataObjectState.New;
        }

        public override string ToString()
        {
            // Produces text such as {Name="Ann", Count=3, Note=(null)}, quoting strings and
            // listing fields in the order currentValues enumerates them.
            StringBuilder sb = new StringBuilder();
            if (currentValues != null)
            {
                foreach (var item in currentValues)
                {
                    if (sb.Length > 0)
                        sb.Append(", ");
                    sb.Append(item.Key);
                    sb.Append("=");
                    object value = item.Value;
                    if (value is string)
                    {
                        sb.Append("\"");
                        sb.Append(value.ToString());
                        sb.Append("\"");
                    }
                    else if (value == null)
                        sb.Append("(null)");
                    else
                        sb.Append(value.ToString());
                }
            }
            return "{" + sb.ToString() + "}";
        }

        /// <summary>
        /// Returns true if the value is the "database null" value of the type. Also returns
        /// true if the value is null and the type's "database null" value is null.
        /// </summary>
        public bool IsDbNullValue(Type type, object value)
        {
            // For string, byte[] and bool the sentinel is null, so only null matches; for Int32
            // only Int32.MaxValue matches, and 0 does not.
            bool result = false;
            object dbNullValue = GetDbNullValue(type);
            if (value == null)
                result = (dbNullValue == null);
            else
                result = value.Equals(dbNullValue);
            return result;
        }
        internal ICollection<DataObject> GetDependentObjects()
        {
            List<DataObject> result = new List<DataObject>();
            // Collects objects depth first, each child followed by its own dependents. Plain
            // sub-lists always count, and a SubObject counts only when the foreign keys sit on the
            // child side. Lists not yet retrieved are loaded with RetrieveNoColumns before their
            // objects are read.
            SubListBase[] lists = AllSubLists;
            foreach (SubListBase list in lists)
            {
                bool dependent = true;
                if (list is SubObject)
                    dependent = ((SubObject)list).ForeignKeysLocation == RelationshipForeignKeysLocation.Child;
                if (dependent)
                {
                    if (!list.IsRetrieved)
                        list.RetrieveNoColumns();
                    foreach (DataObject obj in list.AllObjects)
                    {
                        result.Add(obj);
                        result.AddRange(obj.GetDependentObjects());
                    }
                }
            }
            return result;
        }
        #region IRow members
        DataObjectState IRowObject.State { get { return State; } }
        bool IRowObject.HasRRN { get { return HasIdentity; } }
        long IRowObject.RRN { get { return ID; } }
        void IRowObject.SetValue(Column column, object value)
        {
            // Row-level access goes through Val, so sentinels are translated to and from
            // DBNull.Value and the write is tracked as an ordinary change.
            this.Val(column.Field, value);
        }
        object IRowObject.GetValue(Column column)
        {
            return this.Val(column.Field);
        }
        protected void Val(Field field, object newValue)
        {
            // A sentinel becomes DBNull.Value: writing Int32.MaxValue to an Int32 field stores
            // DBNull.Value, and reading it back through Val returns Int32.MaxValue.
            if (IsDbNullValue(field.ClrDataType, newValue))
                newValue = DBNull.Value;
            SetValue(field, newValue, false);
        }
        protected object Val(Field field)
        {
            object value = GetValue(field);
            if (Convert.IsDBNull(value))
            {
                Type ClrType = field.ClrDataType;
                value = GetDbNullValue(ClrType);
            }
            return value;
        }
        #endregion
        #region Serialization
        void ISerializable.RegisterChildren(SerializationContext sc)
        {
            // Registers each sub-list with the serialization context; nothing is registered when
            // no sub-list was created.
            if (relations != null)
            {
                foreach (var subList in relations.Values)
                {
                    sc.Register(subList);
                }
            }
        }
        void ISerializable.Serialize(SerializationContext sc, System.IO.BinaryWriter writer)
        {
            // The write order is tracking ID, id, deleted flag, initial values, current values and
            // sub-lists, and Deserialize reads back in exactly this order. The Context is not
            // written.
            TrackingID.Serialize(sc, writer);
            writer.Write(id);
            writer.Write(isDeleted);
            sc.WriteSimpleDictionary<string, object>(initialValues, writer);
            sc.WriteSimpleDictionary<string, object>(currentValues, writer);

            sc.WriteList<SubListBase>(relations != null ? relations.Values : null, writer);
        }

        void ISerializable.Deserialize(SerializationContext sc, System.IO.BinaryReader reader)
        {
            DataObject self = this;
            trackingID = TrackingIdentity.Deserialize(sc, reader);
            self.id = reader.ReadInt64();

            self.isDeleted = reader.ReadBoolean();

            initialValues = sc.ReadSimpleDictionary<string, object, Dictionary<string, object>>(reader);
            currentValues = sc.ReadSimpleDictionary<string, object, Dictionary<string, object>>(reader);
            ICollection<SubListBase> children = sc.ReadList<SubListBase>(reader);
            if (children != null)
            {
                // Relations are rebuilt keyed by each sub-list's runtime type, matching the
                // typeof(T) keys that GetSubList uses.
                relations = new Dictionary<Type, SubListBase>();
                foreach (SubListBase subList in children)
                {
                    // Dictionary.Add throws ArgumentException if two deserialized sub-lists share
                    // a type.
                    relations.Add(subList.GetType(), subList);
                }
            }
            else
            {
                relations = null;
            }
        }
        #endregion
    }
}
