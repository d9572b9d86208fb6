using System.Collections.Generic;

namespace LorvaVel.EntityModel
{
	/// <summary>
	/// Define error constants specified by errors
	/// </summary>
	public enum BasicValidationError
	{
		/// <summary>
		/// No error condition
		/// </summary>
		None = 0,

		/// <summary>
		/// When field that defined as NOT NULL has been specified a null value then this error will be produced
		/// </summary>
		SQLNullNotAllowed = 1,

		/// <summary>
		/// Value that contain unsupported lower case or doesn't allow 
		/// lower case value
		/// </summary>
		ContainsLowerCase = 2,

		ContainsNull = 3,
		
		/// <summary>
		/// When length of the text is not equal to the value that defined FullLengthFill Check at 
		/// field definition
		/// </summary>
		FieldNotFullLength = 4,

		/// <summary>
		/// Name of the field doesn't follow IBM I rule
		/// </summary>
		InvalidIBMiName = 5,

		/// <summary>
		/// Negative value is not allowed
		/// </summary>
		NegativeNumberNotAllowed = 6,

		/// <summary>
		/// DBCS character is not supported
		/// </summary>
		DBCSCharactersNotAllowed = 7,

		/// <summary>
		/// SBCS character is not supported
		/// </summary>
		SBCSCharactersNotAllowed = 8,

		/// <summary>
		/// MIXED BYTE character is not supported
		/// </summary>
		MixedByteCharactersNotAllowed = 9,

		/// <summary>
		/// Check to ensure all numeric value which is assigned to the field, haven't been larger than allowed
		/// </summary>
		ValueTooLarge = 10,

		/// <summary>
		/// When decimap digits are specified exceed the maximum digit from field declaration
		/// </summary>
		TooManyDecimals = 11,

		/// <summary>
		/// The settings( from Field definition) which is inappropriate for 
		/// the type of field
		/// </summary>
		InvalidFormatForBaseType = 12,


		// Application level error from this part onwards
		/// <summary>
		/// Datatype haven't been specified
		/// </summary>
		DataTypeNotSupported = 10001,
		/// <summary>
		/// An invalid Data file path, maybe invalid folder exist in the path
		/// </summary>
		InvalidDataFilePath = 10002
	}

	/// <summary>Metadata for a database table used by EntityModel.</summary>
	public abstract class ViewTemplate
	{
		protected internal abstract Field[] AllFields { get; }

		internal Column[] GetAllColumns(Context context)
		{
			List<Column> list = new List<Column>();
			foreach (Field field in this.AllFields)
			{
				list.Add(this.GetColumn(field, context));
			}
			return list.ToArray();
		}

		protected internal abstract Field[] KeyFields { get; }

		protected internal abstract ColumnContainer CreateColumnContainer(Context context);

		protected abstract bool HasIdentityColumn { get; }

		/// <summary>
		/// Rows are identified by record number only when the table has one and the options ask for
		/// it.
		/// </summary>
		internal bool UseRowIdentity(Context context)
		{
			return this.HasIdentityColumn && context.Options.RowIdentityType == RowIdentityType.UseRelativeRecordNumberWhenAvailable;
		}

		internal Column GetColumn(Field field, Context context)
		{
			return context.GetColumnContainer(this).GetColumn(field);
		}

		volatile Dictionary<string, Field> keyFieldMap;

		/// <summary>
		/// Builds the map once under a lock with double-checked initialisation; later calls read it
		/// without locking.
		/// </summary>
		internal bool IsKeyField(Field field)
		{
			if (keyFieldMap == null)
			{
				lock (this)
				{
					if (keyFieldMap == null)
					{
						Dictionary<string, Field> map = new Dictionary<string, Field>();
						foreach(Field keyField in this.KeyFields)
						{
							map[keyField.Name] = keyField;
						}
						keyFieldMap = map;
					}
				}
			}

			return keyFieldMap.ContainsKey(field.Name);
		}


		volatile Dictionary<string, Field> fieldMap;

		/// <summary>
		/// Throws KeyNotFoundException for an unknown name.
		/// </summary>
		protected internal Field GetField(string name)
		{
			if (fieldMap == null)
			{
				lock (this)
				{
					if (fieldMap == null)
					{
						Dictionary<string, Field> map = new Dictionary<string, Field>();
						foreach (Field field in this.AllFields)
						{
							map[field.Name] = field;
						}
						fieldMap = map;
					}
				}
			}

			return fieldMap[name];
		}

		/// <summary>
		/// Returns null for new objects and when the key string is empty, so callers can treat both
		/// as no identity.
		/// </summary>
		internal string GetDataObjectPrimaryKeysAsString(DataObject obj)
		{
			string str = null;
			if (!obj.IsNew)
			{
				List<object> objList = new List<object>();
				foreach (Field field in this.KeyFields)
				{
					object originalValue = obj.GetOriginalValue(field);
					objList.Add(originalValue);
				}
				str = Context.GenerateDataObjectPrimaryKeysAsString(objList.ToArray());
				if (str.Length == 0)
				{
					str = null;
				}
			}
			return str;
		}

		/// <summary>
		/// Every key field must be present in fields, otherwise the lookup throws.
		/// </summary>
		internal string GetDataObjectStrID(IEnumerable<LorvaVel.Field> fields)
		{
			Dictionary<string, LorvaVel.Field> map = new Dictionary<string, LorvaVel.Field>();
			foreach (LorvaVel.Field field in fields)
			{
				map[field.Definition.Name] = field;
			}

			List<object> values = new List<object>();
			foreach (Field keyField in this.KeyFields)
			{
				string name = keyField.Name;
				LorvaVel.Field lnsField = map[name];
				object value = keyField.GetRuntimeValue(lnsField);
				values.Add(value);
			}

			string strId = Context.GenerateDataObjectPrimaryKeysAsString(values.ToArray());
			return strId;
		}

		internal object[] GetDataObjectKeyOriginalValues(DataObject obj)
		{
			List<object> list = new List<object>();
			foreach (Field keyField in this.KeyFields)
			{
				object originalValue = obj.GetOriginalValue(keyField);
				list.Add(originalValue);
			}
			return list.ToArray();
		}
	}
}
