using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using Daltavo.Util;

namespace LorvaVel.EntityModel
{
	/// <summary>
	/// The state of a DataObject indicating what will happen when the object is submitted to the database.
	/// </summary>
	public enum DataObjectState
	{
		/// <summary>
		/// The object is not currently associated with a context. No action will be taken on the object.
		/// </summary>
		Detached = 0,

		/// <summary>
		/// The object is associated with a an open context and has not yet been submitted to the database. It will be inserted into the database when SubmitChanges is called.
		/// </summary>
		New,

		/// <summary>
		/// The object has been retrieved from the database and has not been modified. Calling SubmitChanges will not cause any action.
		/// </summary>
		Unmodified,

		/// <summary>
		/// The object has been retrieved from the database and has been modified. It will be updated when SubmitChanges is called.
		/// </summary>
		Modified,

		/// <summary>
		/// The object has been retrieved from the database and then deleted. It will be deleted from the database when SubmitChanges is called.
		/// </summary>
		Deleted,

		/// <summary>
		/// Tracking of changes for this context has been disabled. The object is associated with a context, but will not be inserted, updated, or deleted when SubmitChanges is called.
		/// </summary>
		Readonly
	}

	/// <summary>
	/// Represents a single row of a database table. Also serves as the 'champ' for the Entity model framework.
	/// </summary>
	public abstract class DataObject : ISerializable, IRowObject
	{
		/// <summary>
		/// Marks an object never stored: IsNew compares id against this value.
		/// </summary>
		const long NewObjectID = long.MinValue;
		/// <summary>
		/// Marks a stored object whose relative record number is unknown; HasIdentity is false only
		/// for this value.
		/// </summary>
		internal const long NoIdentityObjectID = long.MinValue + 1;

		/// <summary>
		/// Holds only fields that were set or retrieved; GetValue falls back to the field default
		/// for names absent here.
		/// </summary>
		Dictionary<string, object> currentValues = new Dictionary<string, object>();
		/// <summary>
		/// Maps a changed field name to its value before the first change; null or empty means
		/// Unmodified.
		/// </summary>
		Dictionary<string, object> initialValues;
		long id = NewObjectID;
		Dictionary<Type, SubListBase> relations;
		bool isDeleted;
		internal bool MarkedForAutoDelete;
		TrackingIdentity trackingID = TrackingIdentity.Empty;

		Context context;
		internal Context Context
		{
			get
			{
				return context;
			}
			set
			{
				context = value;
			}
		}

		internal string PrimaryKeysAsID
		{
			get
			{
				return BaseViewTemplate.GetDataObjectPrimaryKeysAsString(this);
			}
		}
		/// <summary>
		/// Shared empty collection returned when no sublist has been created, so Relations never
		/// returns null.
		/// </summary>
		static ICollection<SubListBase> emptyRelations = new SubListBase[0];

		internal ICollection<SubListBase> Relations
		{
			get
			{
				if (relations != null)
					return relations.Values;
				
				return emptyRelations;
			}
		}

		/// <summary>
		/// Indicates the current state of the DataObject.
		/// </summary>
		internal DataObjectState State
		{
			// Detached and Readonly take priority over the tracked state, so a deleted or modified
			// object reports Detached once it has no context.
			get
			{
				if (this.Context == null)
					return DataObjectState.Detached;

				if (!this.Context.ObjectTrackingEnabled)
					return DataObjectState.Readonly;

				return this.TrackingContextState;
			}
		}

		internal DataObjectState TrackingContextState
		{
			get
			{
				// New is checked before Deleted, so a new object marked deleted still reports New.
				if (IsNew)
					return DataObjectState.New;

				if (this.isDeleted)
					return DataObjectState.Deleted;

				if (this.initialValues != null && this.initialValues.Count > 0)
					return DataObjectState.Modified;

				return DataObjectState.Unmodified;
			}
			// Only Unmodified, New and Deleted change anything; Modified and other values are
			// ignored. Each case discards recorded original values.
			set
			{
				switch (value)
				{
					case DataObjectState.Unmodified:
						this.initialValues = null;
						this.isDeleted = false;
						break;

					case DataObjectState.New:
						// Resetting the id is what makes IsNew true; the id is not recovered
						// afterwards.
						this.id = NewObjectID;
						this.initialValues = null;
						this.isDeleted = false;
						break;

					case DataObjectState.Deleted:
						this.initialValues = null;
						this.isDeleted = true;
						break;
					default:
						break;
				}
			}
		}

		internal bool IsDeletedOrDetached
		{
			get
			{
				return State == DataObjectState.Deleted || State == DataObjectState.Detached;
			}
		}

		internal Field[] ModifiedFields
		{
			get
			{
				if (initialValues != null)
				{
					return GetFieldsFromNames(initialValues.Keys);
				}
				else
				{
					return new Field[0];
				}
			}
		}

		/// <summary>
		/// Indicates whether or not the object has been submitted to the database. While IsNew returns True, all modifications to the object will occur in memory only until SubmitChanges is called.
		/// </summary>
		internal bool IsNew
		{
			get
			{
				// initialValues is null when an object is marked as New
				return id == NewObjectID;
			}
		}

		/// <summary>
		/// Not generally used by the programmer. Provides access to the 'Relative Record Number', which is retrieved from the database as part of the initial retrieve operation. This value can be used in DirectDelete and DirectUpdate operations, as an alternative to specifying key values.
		/// </summary>
		internal long ID
		{
			get
			{
				return id;
			}
			set
			{
				id = value;
			}
		}

		/// <summary>
		/// Indicates whether or not the ID property value is available.
		/// </summary>
		internal bool HasIdentity
		{
			get
			{
				return id != NoIdentityObjectID;
			}
			// Setting true does nothing; only false changes the id.
			set
			{
				if (!value)
					id = NoIdentityObjectID;
			}
		}

		internal TrackingIdentity TrackingID
		{
			get
			{
				return trackingID;
			}
			set
			{
				trackingID = value;
			}
		}

		internal bool ContainField(string fieldName)
		{
			return currentValues.ContainsKey(fieldName);
		}

		internal bool ContainField(Field field)
		{
			return currentValues.ContainsKey(field.Name);
		}

		/// <summary>
		/// Returns true for an empty array; stops at the first missing field.
		/// </summary>
		internal bool ContainFields(Field[] fields)
		{
			bool foundAll = true;
			foreach (Field field in fields)
			{
				foundAll = currentValues.ContainsKey(field.Name);
				if (!foundAll)
					break;
			}
			return foundAll;
		}

		internal Field[] RetrievedFields
		{
			get
			{
				List<string> fieldNames;

				// With no change record every value held counts as retrieved.
				if (initialValues == null)
				{
					// all fields retrieved
					fieldNames = new List<string>(currentValues.Keys);
				}
				else
				{
					// A null original value means the field was first set without being retrieved,
					// so it is left out of the retrieved list.
					List<string> virtualPostfields = new List<string>();
					// See if we've actually retrieved any virtual postfields
					foreach(KeyValuePair<string,object> field in initialValues)
					{
						if (field.Value == null)
							virtualPostfields.Add(field.Key);
					}

					fieldNames = Utility.RemoveElements<string, string>(currentValues.Keys, virtualPostfields, null);
				}

				return GetFieldsFromNames(fieldNames);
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

		Field[] GetFieldsFromNames(IEnumerable<string> fieldNames)
		{
			List<Field> list = new List<Field>();

			foreach (string name in fieldNames)
			{
				list.Add(BaseViewTemplate.GetField(name));
			}

			return list.ToArray();
		}

		/// <summary>
		/// Uses the row id when the template allows it, otherwise the original key values; a new
		/// row yields Empty because it has no key string.
		/// </summary>
		internal TrackingIdentity GenerateTrackingIdentity()
		{
			DataObject row = this;
			
			if (row.BaseViewTemplate.UseRowIdentity(Context))
			{
				return new TrackingIdentity(row.GetType(), row.ID);
			}
			else
			{
				string primaryKeysAsID = row.PrimaryKeysAsID;
				if (primaryKeysAsID != null)
					return new TrackingIdentity(row.GetType(), primaryKeysAsID);
				else
					return TrackingIdentity.Empty;
			}
		}

		internal abstract View BaseView { get; }

		protected internal abstract ViewTemplate BaseViewTemplate { get; }

		/// <summary>
		/// Clears values, changes and sublists, then marks the object Unmodified; the id is kept.
		/// </summary>
		internal void Reset()
		{
			currentValues.Clear();
			this.initialValues = null;
			this.relations = null;
			TrackingContextState = DataObjectState.Unmodified;
		}

		/// <summary>
		/// Creates each sublist type lazily, once per object, and links it back to this row.
		/// </summary>
		protected T GetSubList<T>() where T : SubListBase, new()
		{
			if (relations == null)
				relations = new Dictionary<Type, SubListBase>();

			SubListBase subList;
			if (!relations.TryGetValue(typeof(T), out subList))
			{
				subList = new T();
				subList.ParentRow = this;
				relations.Add(typeof(T), subList);
			}

			return (T)subList;
		}

		protected internal abstract SubListBase[] AllSubLists { get; }

		/// <summary>
		/// Returns the value before the first change, or the current value when the field is
		/// unchanged.
		/// </summary>
		protected internal object GetOriginalValue(Field field)
		{
			object value;
			if (initialValues == null || (!initialValues.TryGetValue(field.Name, out value)))
				value = GetValue(field);

			return value;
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

		/// <summary>
		/// Sets the value to compare against; when it equals the current value the field stops
		/// counting as modified.
		/// </summary>
		internal void SetOriginalValue(Field field, object value)
		{
			if (initialValues != null)
				initialValues.Remove(field.Name);

			value = field.EnsureCorrectRuntimeValue(value);

			object currentValue = GetValue(field);
			if (!Utility.ValuesEqual(value, currentValue))
			{
				if (initialValues == null)
					initialValues = new Dictionary<string, object>();
				initialValues[field.Name] = value;
			}
		}

		/// <summary>
		/// Key values are matched to KeyFields by position; more values than key fields throws.
		/// </summary>
		internal void SetPrimaryKeyFieldValues(object[] keyValues, bool initialSet)
		{
            Field[] keyFields = BaseViewTemplate.KeyFields;
			
			for(int i = 0 ; i < keyValues.Length ; i++)
			{
                Field keyField = keyFields[i];
				SetValue(keyField, keyValues[i], initialSet);
			}
		}

		internal void ClearRelationChangeLists()
		{
			foreach (SubListBase subList in this.Relations)
			{
				subList.ClearChangeList();
			}
		}

		internal object GetValue(Field field)
		{
			object value;
			if (!currentValues.TryGetValue(field.Name, out value))
				value = field.GetDefaultValue();

			return value;
		}

		protected internal bool IsFieldModified(Field field)
		{
			bool isModified = false;
			if (initialValues != null)
			{
				isModified = initialValues.ContainsKey(field.Name);
			}

			return isModified;
		}

		/// <summary>
		/// A conflict only when the database value differs from both the original and the current
		/// value. Example: original 5, current 7, database 9 conflicts; database 7 does not.
		/// </summary>
		protected internal bool IsFieldValueConflicted(Field field, object databaseValue)
		{
			object originalValue = GetOriginalValue(field);
			object currentValue = GetValue(field);
			databaseValue = field.EnsureCorrectRuntimeValue(databaseValue);

			var hasConflict = !Utility.ValuesEqual(originalValue, databaseValue) && !Utility.ValuesEqual(currentValue, databaseValue);
			
			return hasConflict;
		}

		protected internal void SetValue(Field field, object newValue, bool initialSet)
		{
			object currentValue;
			string fieldName = field.Name;

			newValue = field.EnsureCorrectRuntimeValue(newValue);

			// Conversion runs first, so a bad value may throw before the deleted check.
			if (this.State == DataObjectState.Deleted)
				throw new InvalidOperationException("Object has been deleted");

			// Initial loads and untracked or new objects overwrite directly and drop any change
			// record for the field.
			if (initialSet || this.State == DataObjectState.Detached || this.State == DataObjectState.New)
			{
				currentValues[fieldName] = newValue;
				if (initialValues != null && initialValues.ContainsKey(fieldName))
					initialValues.Remove(fieldName);
			}
			else
			{
				// A missing field compares as null, and null is then stored as its original value.
				if (!currentValues.TryGetValue(fieldName, out currentValue))
					currentValue = null;

				if (!Utility.ValuesEqual(newValue, currentValue))
				{
					// If a value is being set, we may need to record the original value. 
					// We only need to store this change if it changes us from Unmodified 
					// state into the Modified state.
					if (initialValues == null)
						initialValues = new Dictionary<string, object>();

					// We put any (potentially) changed values into currentValues;
					// if it turns out that they're really not changed (they differ only by precision, perhaps)
					// then this worked too.
					currentValues[fieldName] = newValue;

					// Only the first original is kept; later edits leave it unchanged.
					object initialValue;
					if (!initialValues.TryGetValue(fieldName, out initialValue))
						initialValues.Add(fieldName, currentValue);
					else
					{
						// A null original is never cleared, so a field first set from empty stays
						// modified even when set back.
						if (initialValue != null)
						{
							// Forget this change if there is now no original value to return to...
							if (Utility.ValuesEqual(initialValue, newValue))
								initialValues.Remove(fieldName);
						}
					}
				}
			}
		}

		/// <summary>
		/// Sets the state of this DataObject to New, which will result in an INSERT SQL being issued when
		/// <see cref="Context.SubmitChanges()"/> is called.
		/// </summary>
		public void TreatAsNew()
		{
			TrackingContextState = DataObjectState.New;
		}

		/// <summary>
		/// DEBUG method, useful for debugging problems programmatically.
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();

			if (currentValues != null)
			{
				foreach (KeyValuePair<string, object> pair in currentValues)
				{
					if (sb.Length > 0)
						sb.Append(", ");

					sb.Append(pair.Key);
					sb.Append("=");

					object val = pair.Value;
					if (val is string)
					{
						sb.Append("\"");
						sb.Append(val.ToString());
						sb.Append("\"");
					}
					else if (val == null)
						sb.Append("(null)");
					else
						sb.Append(val.ToString());
				}
			}

			return "{" + sb.ToString() + "}";
		}

		/// <summary>
		/// Returns True if the specified value is the specified type's equivalent of a database NULL value.
		/// </summary>
		/// <param name="type">The type to test.</param>
		/// <param name="value">The value to test.</param>
		/// <returns>True if the specified value is the specified type's equivalent of a database NULL value.</returns>

		public bool IsDbNullValue(Type type, object value)
		{
			bool isDbNull = false;
			object dbNullValue = GetDbNullValue(type);

			if (value == null)
				isDbNull = (dbNullValue == null);
			else
				isDbNull = value.Equals(dbNullValue);

			return isDbNull;
		}

		/// <summary>
		/// Collects sublist rows recursively, fetching unloaded lists first; parent-keyed single
		/// relations are skipped because this row holds their keys.
		/// </summary>
		internal ICollection<DataObject> GetDependentObjects()
		{
			List<DataObject> dependentObjects = new List<DataObject>();

			bool addAsDependency;
			foreach (SubListBase subList in AllSubLists)
			{
				addAsDependency = true;
				if (subList is SubObject)
					addAsDependency = ((SubObject)subList).ForeignKeysLocation == RelationshipForeignKeysLocation.Child;

				if (addAsDependency)
				{
					if (!subList.IsRetrieved)
						subList.RetrieveNoColumns();

					foreach (DataObject obj in subList.AllObjects)
					{
						dependentObjects.Add(obj);
						dependentObjects.AddRange(obj.GetDependentObjects());
					}
				}
			}

			return dependentObjects;
		}

		#region IRowObject Members

		DataObjectState IRowObject.State
		{
			get { return this.State; }
		}

		bool IRowObject.HasRRN
		{
			get { return this.HasIdentity; }
		}

		long IRowObject.RRN
		{
			get { return this.ID; }
		}

		void IRowObject.SetValue(Column column, object value)
		{
			this.Val(column.Field, value);
		}

		object IRowObject.GetValue(Column column)
		{
			return this.Val(column.Field);
		}

		#endregion

		static DataObject()
		{
			DbNullValues[typeof(string)] = null;
			DbNullValues[typeof(byte[])] = null;
			DbNullValues[typeof(sbyte)] = sbyte.MaxValue;
			DbNullValues[typeof(short)] = short.MaxValue;
			DbNullValues[typeof(int)] = int.MaxValue;
			DbNullValues[typeof(long)] = long.MaxValue;
			DbNullValues[typeof(float)] = float.MaxValue;
			DbNullValues[typeof(double)] = double.MaxValue;
			DbNullValues[typeof(decimal)] = decimal.MaxValue;
			DbNullValues[typeof(DateTime)] = DateTime.MaxValue;
			DbNullValues[typeof(byte)] = byte.MaxValue;
			DbNullValues[typeof(ushort)] = ushort.MaxValue;
			DbNullValues[typeof(uint)] = uint.MaxValue;
			DbNullValues[typeof(bool)] = null;
		}

		/// <summary>
		/// Sets the value of the current instance of DataObject to the value of the specified field so as to suit the DataboObject to be used with durability.
		/// The value is filtered for database NULL values.
		/// Use of this method is restricted to entity views that support utilities
		/// </summary>
		/// <param name="field">The field that is assigned with the value newValue.</param>
		/// <param name="newValue">The object that contains value to set the specified field.</param>
		protected void Val(Field field, object newValue)
		{
			if (this.IsDbNullValue(field.ClrDataType, newValue))
			{
				newValue = DBNull.Value;
			}

			this.SetValue(field, newValue, false);
		}

		/// <summary>
		/// Gets the value of the specified field used and returns as an object to suit the DataboObject to be used with durability.
		/// The value is filtered for database NULL values.
		/// Use of this method is restricted to entity views that support utilities
		/// </summary>
		/// <returns></returns>
		protected object Val(Field field)
		{
			object value = this.GetValue(field);

			if (System.Convert.IsDBNull(value))
			{
				Type type = field.ClrDataType;
				value = this.GetDbNullValue(type);
			}

			return value;
		}

		internal static Dictionary<Type, object> DbNullValues = new Dictionary<Type, object>();

		/// <summary>
		/// A type not listed in DbNullValues throws KeyNotFoundException.
		/// </summary>
		object GetDbNullValue(Type type)
		{
			object value = DbNullValues[type];
			return value;
		}

		#region ISerializable Members

		void ISerializable.RegisterChildren(SerializationContext sc)
		{
			if (relations != null)
			{
				foreach (SubListBase subList in relations.Values)
				{
					sc.Register(subList);
				}
			}
		}

		/// <summary>
		/// Field order here must match Deserialize exactly.
		/// </summary>
		void ISerializable.Serialize(SerializationContext sc, BinaryWriter writer)
		{
			this.TrackingID.Serialize(sc, writer);
			writer.Write(this.id);
			writer.Write(this.isDeleted);
			sc.WriteSimpleDictionary(this.initialValues, writer);
			sc.WriteSimpleDictionary(this.currentValues, writer);
			sc.WriteList(this.relations != null ? this.relations.Values : null, writer);
		}

		void ISerializable.Deserialize(SerializationContext sc, BinaryReader reader)
		{
			this.trackingID = TrackingIdentity.Deserialize(sc, reader);
			this.id = reader.ReadInt64();
			this.isDeleted = reader.ReadBoolean();
			this.initialValues = sc.ReadSimpleDictionary<string, object, Dictionary<string, object>>(reader);
			this.currentValues = sc.ReadSimpleDictionary<string, object, Dictionary<string, object>>(reader);
			ICollection<SubListBase> subLists = sc.ReadList<SubListBase>(reader);
			if (subLists != null)
			{
				this.relations = new Dictionary<Type, SubListBase>();
				foreach (SubListBase subList in subLists)
				{
					// Sublists are keyed again by runtime type, matching GetSubList; two of one
					// type would throw.
					this.relations.Add(subList.GetType(), subList);	
				}
			}
			else
				this.relations = null;
		}

		#endregion
	}

	/// <summary>
	/// Represents a single row of a database table. Also serves as the 'champ' for the Entity model framework.
	/// </summary>
	/// <typeparam name="T">An entity model View type</typeparam>
	public abstract class DataObject<T> : DataObject where T : View, new()
	{
		internal override View BaseView
		{
			get { return Context.GetEntity<T>(); }
		}
	}
}
