/*
 * Provides the base for schema model objects. Each object keeps its parent and reaches the server
 * Session through it, loads extended info lazily through a delegate, and describes itself to
 * property grids through ICustomTypeDescriptor using DisplayClassName, DisplayObjectName and
 * DisplayProperties. The GetObjects helpers fill Map caches by calling an impl delegate only for
 * data that is missing, then build their results from the cache. ServerUtility, LNList and LNField
 * wrap LorvaVel functions, working lists and fields bound to the owner's Session. SchemaObject<T>
 * narrows ExtendedInfo to a typed subclass.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using LorvaVel;
using Daltavo.VisualStudio;

namespace Daltavo.VisualStudio.SchemaModel
{
    internal abstract class SchemaObject : IdentifiableObject, ICustomTypeDescriptor
    {
        /// <summary>
        /// Shared empty collection returned by GetAttributes for every instance.
        /// </summary>
        private static readonly AttributeCollection emptyAttributes = new AttributeCollection(new Attribute[0]);
        private readonly RetrieveExtendedInfoDelegate retrieveExtended;
        private readonly ServerUtility util;

        /// <summary>
        /// Static descriptors shared across all instances, which subclasses can list in
        /// DisplayProperties.
        /// </summary>
        protected static SchemaObjectPropertyDescriptor NameProperty = new SchemaObjectPropertyDescriptor(typeof(ILogicalName), "Name", Daltavo.VisualStudio.Localizable.Resources.DispLogicalName);
        protected static SchemaObjectPropertyDescriptor DescriptionProperty = new SchemaObjectPropertyDescriptor(typeof(IDescription), "Description", Daltavo.VisualStudio.Localizable.Resources.DispDescription);

        protected ServerUtility Util
        {
            get { return util; }
        }

        /// <summary>
        /// The default reads Parent.Session, so an object with no parent must override this.
        /// </summary>
        protected virtual Session Session
        {
            get
            {
                return Parent.Session;
            }
        }

        private SchemaObjectExtendedInfo extendedInfo;
        public SchemaObjectExtendedInfo ExtendedInfo
        {
            get
            {
                // Loaded on first access only when a retriever was supplied; if the retriever
                // returns null, the next access calls it again.
                if (extendedInfo == null && retrieveExtended != null)
                    extendedInfo = retrieveExtended(this);
                return extendedInfo;
            }
        }

        /// <summary>
        /// Reports only whether info is already held and never triggers loading.
        /// </summary>
        public bool IsExtendedInfoAvailable
        {
            get { return extendedInfo != null; }
        }

        private readonly SchemaObject parent;
        public virtual SchemaObject Parent
        {
            get { return parent; }
        }

        public T GetAncestor<T>()
            where T : SchemaObject
        {
            // The search starts at this object, so an object that is already a T returns itself;
            // null is returned when no object in the chain matches.
            SchemaObject t = this;
            while (t != null && !(t is T))
                t = t.Parent;
            return (T)t;
        }

        public SchemaObject(SchemaObject parent)
            : this(parent, null, null)
        { }

        /// <summary>
        /// Passing a preloaded extendedInfo means ExtendedInfo never needs to call the retriever.
        /// </summary>
        public SchemaObject(SchemaObject parent, RetrieveExtendedInfoDelegate retrieveExtended, SchemaObjectExtendedInfo extendedInfo)
        {
            this.parent = parent;
            this.retrieveExtended = retrieveExtended;
            this.extendedInfo = extendedInfo;
            // ServerUtility holds this object and resolves Session at each call rather than when
            // it is constructed.
            this.util = new ServerUtility(this);
        }

        /// <summary>
        /// Overridden to drop cached data; the repository explorer calls it on the nearest item's
        /// object when a refresh asks to reload underlying data.
        /// </summary>
        public virtual void ClearCache()
        { }

        public abstract string DisplayClassName { get; }

        public virtual string DisplayObjectName
        {
            get { return null; }
        }

        public virtual PropertyDescriptor[] DisplayProperties
        {
            get { return new PropertyDescriptor[0]; }
        }

        /// <summary>
        /// Fetches objects by name. Names are deduplicated after trimming and lower-casing. A name
        /// is requested only if it is not cached, or if extended info is wanted and the cached
        /// entry lacks it. The missing names go to impl in a new constraint, and impl fills the
        /// cache. Results are then read from the cache in the original name order. Example: for
        /// names "Cust", "cust" and "Order", with only "Order" cached and extendedInfo false, impl
        /// receives just "Cust".
        /// </summary>
        protected ICollection<T> GetObjects<T, U>(U constraint, bool extendedInfo, Map<T> cache, GetObjectsImplDelegate<U, Map<T>> impl)
            where T : SchemaObject
            where U : class, INameInConstraint
        {
            List<string> searchForName = new List<string>();
            Dictionary<string, bool> added = new Dictionary<string, bool>();
            foreach (string name in constraint.Names)
            {
                string key = name.Trim().ToLowerInvariant();
                // The first spelling of a name wins; later variants that differ only in case or
                // surrounding spaces are not requested again.
                if (added.ContainsKey(key)) continue;
                if (cache[name] != null)
                {
                    // A cached entry is skipped unless extended info is wanted and not yet loaded
                    // for it.
                    if (!extendedInfo) continue;
                    T entry = cache[name];
                    if (entry.IsExtendedInfoAvailable) continue;
                }
                searchForName.Add(name);
                added.Add(key, true);
            }
            List<T> ret = new List<T>();
            if (searchForName.Count > 0)
            {
                // The constraint builds a constraint of its own kind over just the missing names;
                // if the result is not a U, impl is skipped and only objects already cached are
                // returned.
                object x = constraint.CreateNew(searchForName);
                U newConstraint = x as U;
                if (newConstraint != null)
                    impl(newConstraint, extendedInfo, cache);
            }
            // Iterates the original names, duplicates included, so a repeated name can produce the
            // same object more than once.
            foreach (string name in constraint.Names)
            {
                T obj = cache[name.ToUpperInvariant()];
                if (obj != null)
                    ret.Add(obj);
            }
            return ret;
        }

        protected delegate void GetObjectsImplDelegate<V>(V cache, bool extendedInfo);
        protected delegate void GetObjectsImplDelegate<U, V>(U constraint, bool extendedInfo, V cache);

        /// <summary>
        /// Loads the whole collection. impl runs when the cache is not yet complete, or when
        /// extended info is requested but not loaded. After that, calls are served from the cache
        /// alone, and null values are skipped.
        /// </summary>
        protected ICollection<T> GetObjects<T>(Map<T> cache, bool extendedInfo, GetObjectsImplDelegate<Map<T>> impl)
            where T : SchemaObject
        {
            List<T> ret = new List<T>();
            if (!cache.IsComplete || (extendedInfo && !cache.HasExtendedInfo))
            {
                impl(cache, extendedInfo);
                // The flags are set only after impl returns, so if impl throws, the next call
                // tries again.
                cache.IsComplete = true;
                if (extendedInfo) cache.HasExtendedInfo = true;
            }
            foreach (T value in cache.Contents)
            {
                if (value != null) ret.Add(value);
            }
            return ret;
        }

        /// <summary>
        /// Uses the same loading rule as the overload above, then keeps only entries whose cache
        /// key starts with the letter selected by constraint.Index.
        /// </summary>
        protected ICollection<T> GetObjects<T>(IAlphaSearchConstraint constraint, Map<T> cache, bool extendedInfo, GetObjectsImplDelegate<Map<T>> impl)
            where T : SchemaObject        
        {
            List<T> ret = new List<T>();
            if (!cache.IsComplete || (extendedInfo && !cache.HasExtendedInfo))
            {
                impl(cache, extendedInfo);
                cache.IsComplete = true;
                if (extendedInfo) cache.HasExtendedInfo = true;
            }
            foreach (KeyValuePair<string, T> keyValue in cache.Entries)
            {
                if (keyValue.Value != null)
                {
                    string key = keyValue.Key.ToUpperInvariant();
                    // Index is 1-based from 'A': Index 3 gives 'C', so a key such as "customer",
                    // upper-cased to "CUSTOMER", matches.
                    string character = ((char)((constraint.Index - 1) + 'A')).ToString().ToUpperInvariant();
                    if (key.StartsWith(character))
                        ret.Add(keyValue.Value);
                }
            }
            return ret;
        }


        AttributeCollection ICustomTypeDescriptor.GetAttributes()
        {
            return emptyAttributes;
        }

        string ICustomTypeDescriptor.GetClassName()
        {
            return DisplayClassName;
        }

        string ICustomTypeDescriptor.GetComponentName()
        {
            // Falls back from an empty DisplayObjectName to ILogicalName.Name, then to
            // IDaltavoName.PhysicalName; the result can still be null or empty.
            string x = DisplayObjectName;
            if (x == null || x == "")
            {
                if (this is ILogicalName)
                    x = ((ILogicalName)this).Name;
                else if (this is IDaltavoName)
                    x = ((IDaltavoName)this).PhysicalName;
            }
            return x;
        }

        TypeConverter ICustomTypeDescriptor.GetConverter()
        {
            // Passing true stops TypeDescriptor from consulting this custom descriptor again,
            // which would otherwise loop back into this method.
            return TypeDescriptor.GetConverter(this, true);
        }

        EventDescriptor ICustomTypeDescriptor.GetDefaultEvent()
        {
            return null;
        }

        PropertyDescriptor ICustomTypeDescriptor.GetDefaultProperty()
        {
            return null;
        }

        object ICustomTypeDescriptor.GetEditor(Type editorBaseType)
        {
            return TypeDescriptor.GetEditor(this, editorBaseType, true);
        }

        EventDescriptorCollection ICustomTypeDescriptor.GetEvents(Attribute[] attributes)
        {
            return new EventDescriptorCollection(new EventDescriptor[0]);
        }

        EventDescriptorCollection ICustomTypeDescriptor.GetEvents()
        {
            return new EventDescriptorCollection(new EventDescriptor[0]);
        }

        /// <summary>
        /// The attribute filter is ignored; whatever DisplayProperties lists is returned.
        /// </summary>
        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties(Attribute[] attributes)
        {
            var y = DisplayProperties;
            PropertyDescriptorCollection x = new PropertyDescriptorCollection(y);
            return x;
        }

        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties()
        {
            // Unlike the filtered overload, this returns the reflected properties, so the two
            // overloads can expose different sets.
            return TypeDescriptor.GetProperties(this, true);
        }

        object ICustomTypeDescriptor.GetPropertyOwner(PropertyDescriptor pd)
        {
            return this;
        }

        /// <summary>
        /// Builds LorvaVel functions, fields and lists against the owner's Session, looking it up
        /// again on each call.
        /// </summary>
        protected class ServerUtility
        {
            private readonly SchemaObject owner;
            
            public ServerUtility(SchemaObject owner)
            {
                this.owner = owner;
            }

            public LorvaVel.Function Function(string name)
            {
                return owner.Session.Function(name);
            }

            public LNField<T> Field<T>(string name, LorvaVel.FieldType type, int length, int decimals)
            {
                // Defines a field with a local name, using the owner session's ShortCharCutOff.
                FieldDefinition definition = new FieldDefinition(owner.Session, name, FieldDefinition.NameType.Local, type, length, decimals, owner.Session.ShortCharCutOff);
                LNField<T> ret = new LNField<T>(definition);
                return ret;
            }

            public LNField<T> Field<T>(string name, LorvaVel.FieldType type, int length, bool isDbcs)
            {
                // Overload that takes a DBCS flag instead of decimals; the remaining definition
                // arguments are fixed empty strings and false.
                FieldDefinition definition = new FieldDefinition(owner.Session, name, FieldDefinition.NameType.Local, type, isDbcs, length, "", "", "", "", "", "", false, false, owner.Session.ShortCharCutOff);
                LNField<T> ret = new LNField<T>(definition);
                return ret;
            }

            /// <summary>
            /// Shorthand for the decimals overload with 0 decimals.
            /// </summary>
            public LNField<T> Field<T>(string name, LorvaVel.FieldType type, int length)
            {
                return Field<T>(name, type, length, 0);
            }

            public LNList List(LorvaVel.Function function, string name, params LorvaVel.Field[] fields)
            {
                return new LNList(function, name, fields);
            }
        }

        /// <summary>
        /// Cursor over a named working list that binds one field array for reading and writing
        /// records. Each MoveNext loads the next record into those fields, and Reset restarts from
        /// the first record.
        /// </summary>
        protected class LNList
        {
            private readonly WorkingList workingList;
            private readonly LorvaVel.Field[] fields;
            private bool isFirst;

            public LNList(LorvaVel.Function function, string name, LorvaVel.Field[] fields)
            {
                this.workingList = function.WorkingList(name, 9999, fields);
                this.fields = fields;
                this.isFirst = true;
            }

            /// <summary>
            /// Lets an LNList be passed wherever a WorkingList is expected.
            /// </summary>
            public static implicit operator WorkingList(LNList list)
            {
                return list.workingList;
            }

            public void Reset()
            {
                // Only re-arms the cursor; the next MoveNext calls GetFirstRecord.
                isFirst = true;
            }

            public bool MoveNext()
            {
                bool result;
                // The first call after construction or Reset reads the first record, and each
                // later call reads the next one; false signals there is no record to read.
                if (isFirst)
                {
                    result = workingList.GetFirstRecord(fields);
                    isFirst = false;
                }
                else
                {
                    result = workingList.GetNextRecord(fields);
                }
                return result;
            }

            public void Clear()
            {
                workingList.ClearList();
            }

            public void AddEntry()
            {
                // Passes the same field array that MoveNext fills, so set the fields' values
                // before adding.
                workingList.AddRecord(fields);
            }
        }

        /// <summary>
        /// Field whose Value is typed as T rather than object.
        /// </summary>
        protected class LNField<T> : LorvaVel.Field
        {
            public LNField(FieldDefinition definition)
                : base(definition)
            { }

            public T Value
            {
                get 
                {
                    object ret = base.Value;
                    // A stored value that is not already a T is converted with Convert.ChangeType;
                    // for example, a decimal 12m read through LNField<int> comes back as 12.
                    if (!(typeof(T).IsAssignableFrom(ret.GetType())))
                        ret = Convert.ChangeType(ret, typeof(T));
                    return (T)ret;
                }
                set 
                {
                    // The setter stores the value unconverted.
                    base.Value = value;
                }
            }
        }
    }

    /// <summary>
    /// Narrows ExtendedInfo to T. The cast throws InvalidCastException if the retriever returns
    /// some other SchemaObjectExtendedInfo type.
    /// </summary>
    internal abstract class SchemaObject<T> : SchemaObject
        where T : SchemaObjectExtendedInfo
    {
        public SchemaObject(SchemaObject parent) : base(parent) { }
        public SchemaObject(SchemaObject parent, RetrieveExtendedInfoDelegate retrieveExtended, SchemaObjectExtendedInfo extendedInfo) : base(parent, retrieveExtended, extendedInfo) { }

        public new T ExtendedInfo
        {
            get { return (T)base.ExtendedInfo; }
        }
    }

}
