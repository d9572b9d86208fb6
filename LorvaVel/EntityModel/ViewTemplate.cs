/*
 * Describes an entity's fields and key fields, and derives lookups and key strings from them for
 * data objects. Name-to-field maps for all fields and for key fields are built lazily on first use
 * and then reused by every caller. Key strings are produced by
 * Context.GenerateDataObjectPrimaryKeysAsString. Their input is either a data object's original
 * key values or engine fields matched by definition name, taken in KeyFields order.
 */
#region Using
using System.Collections;
using System.Collections.Generic;

using LorvaVel;
using Daltavo.Util;

#endregion

namespace LorvaVel.EntityModel
{
    /// <summary>
    /// Serves as the base class for all entity descriptions.
    /// </summary>
    public abstract class ViewTemplate
    {
        /// <summary>
        /// Volatile, so that a map assigned under the lock is seen fully built by threads that read
        /// it without the lock.
        /// </summary>
        private volatile Dictionary<string, Field> keyFieldMap;
        private volatile Dictionary<string, Field> fieldMap;

        /// <summary>
        /// Changed from protected to protected internal to workaround no friend declaration in C#.
        /// </summary>
        protected internal abstract Field[] AllFields { get; }
        /// <summary>
        /// Changed from protected to protected internal to workaround no friend declaration in C#.
        /// </summary>
        protected internal abstract Field[] KeyFields { get; }

        /// <summary>
        /// Changed from protected to protected internal to workaround no friend declaration in C#.
        /// </summary>
        protected internal abstract ColumnContainer CreateColumnContainer(Context context);
        protected abstract bool HasIdentityColumn { get; }

        /// <summary>
        /// Columns come back in AllFields order, each looked up in the context's column container
        /// for this template.
        /// </summary>
        internal Column[] GetAllColumns(Context context)
        {
            List<Column> result = new List<Column>();
            foreach (var field in AllFields)
            {
                result.Add(GetColumn(field, context));
            }
            return result.ToArray();
        }

        internal bool UseRowIdentity(Context context)
        {
            // Row identity needs both an identity column and the RowIdentityType option set to
            // UseRelativeRecordNumberWhenAvailable.
            return HasIdentityColumn && context.Options.RowIdentityType == RowIdentityType.UseRelativeRecordNumberWhenAvailable;
        }

        internal Column GetColumn(Field field, Context context)
        {
            ColumnContainer container = context.GetColumnContainer(this);
            return container.GetColumn(field);
        }

        internal bool IsKeyField(Field field)
        {
            // Double-checked lazy build under a lock on the template. The map is filled before
            // it is assigned, so another thread never sees it partly built.
            if (keyFieldMap == null)
            {
                lock (this)
                {
                    if (keyFieldMap == null)
                    {
                        Dictionary<string, Field> map = new Dictionary<string, Field>();
                        // If two key fields share a name, the last one wins.
                        foreach (var field2 in KeyFields)
                            map[field2.Name] = field2;
                        keyFieldMap = map;
                    }
                }
            }
            return keyFieldMap.ContainsKey(field.Name);
        }
        protected internal Field GetField(string name)
        {
            // Built the same way as keyFieldMap; an unknown name makes the indexer throw
            // KeyNotFoundException.
            if (fieldMap == null)
                lock (this)
                {
                    if (fieldMap == null)
                    {
                        Dictionary<string, Field> map = new Dictionary<string, Field>();
                        foreach (Field field in AllFields)
                            map[field.Name] = field;
                        fieldMap = map;
                    }
                }
            return fieldMap[name];
        }

        /// <summary>
        /// Returns null if the object is new.
        /// </summary>
        internal string GetDataObjectPrimaryKeysAsString(DataObject obj)
        {
            // Original key values are used, so a key that was edited but not saved still yields
            // the stored identity. An empty generated string is turned into null, which is what
            // GenerateTrackingIdentity checks for.
            string result = null;
            if (!obj.IsNew)
            {
                List<object> keyValues = new List<object>();
                Field[] keyFields = KeyFields;
                foreach (Field keyField in keyFields)
                {
                    object originalValue = obj.GetOriginalValue(keyField);
                    keyValues.Add(originalValue);
                }
                result = Context.GenerateDataObjectPrimaryKeysAsString(keyValues.ToArray());
                if (result.Length == 0)
                    result = null;
            }
            return result;
        }
        internal string GetDataObjectStrID(IEnumerable<LorvaVel.Field> fields)
        {
            // Engine fields are indexed by definition name, and a key field with no matching
            // engine field throws KeyNotFoundException. Unlike the method above, an empty result
            // is returned as is.
            Dictionary<string, LorvaVel.Field> fieldMap = new Dictionary<string, LorvaVel.Field>();
            foreach (var field in fields)
                fieldMap[field.Definition.Name] = field;
            List<object> keyValues = new List<object>();
            foreach (Field keyField in KeyFields)
            {
                string keyFieldName = keyField.Name;
                LorvaVel.Field daltavoKeyFieldValue = fieldMap[keyFieldName];
                object keyFieldValue = keyField.GetRuntimeValue(daltavoKeyFieldValue);
                keyValues.Add(keyFieldValue);
            }
            string strId = Context.GenerateDataObjectPrimaryKeysAsString(keyValues.ToArray());
            return strId;
        }

        internal object[] GetDataObjectKeyOriginalValues(DataObject obj)
        {
            // Reads the same original key values as above and returns them as an array in
            // KeyFields order.
            List<object> keyValues = new List<object>();
            foreach (Field keyField in KeyFields)
            {
                object originalValue = obj.GetOriginalValue(keyField);
                keyValues.Add(originalValue);
            }
            return keyValues.ToArray();
        }
    }
}
