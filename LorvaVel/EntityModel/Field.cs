/*
 * Describes one field's metadata and converts its values between three shapes: runtime CLR values,
 * database values and LorvaVel.Field objects. Incoming, GetRuntimeValue reads a DataRow cell or a
 * LorvaVel.Field and converts it to ClrDataType, parsing date strings. Outgoing, GetDbValue turns
 * date and time values into strings and ToDaltavoTableField writes the result into a table field,
 * optionally through ValidateAndSetDaltavoFieldValue, whose FieldFormatStatus is translated by
 * Map. FormatValue and ParseString work on a throwaway field from ToDaltavoField. Type changes go
 * through ConvertType, which lets OverflowException through and turns other failures into
 * InvalidDataTypeException.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;

namespace LorvaVel.EntityModel {
	public class Field 
	{
		private readonly FieldType fieldType;
		private readonly DataType dataType;
		private readonly string name;
		private readonly int resourceId;
		private readonly int length;
		private readonly int decimals;
		private readonly string editMask;
		private readonly bool isLocal;
		private readonly InputAttributes inputAttributes;
		private readonly char keyboardShift;
		public readonly object defaultValue;

		public FieldType FieldType { get { return this.fieldType; } }
		public DataType DataType { get { return this.dataType; } }
		/// <summary>
		/// Throws KeyNotFoundException for any DataType not entered in DataTypeMap.
		/// </summary>
		public Type ClrDataType { get { return DataTypeMap[DataType]; } }
		public string Name { get { return this.name; } }
		public int ResourceId { get { return this.resourceId; } }
		public int Length { get { return this.length; } }
		public int Decimals { get { return this.decimals; } }
		public string EditMask { get { return this.editMask; } }
		public bool IsLocal { get { return this.isLocal; } }
		internal InputAttributes InputAttributes { get { return this.inputAttributes; } }
		public char KeyboardShift { get { return this.keyboardShift; } }
		public object DefaultValue { get { return defaultValue; } }

		/// <summary>
		/// inputAttributes arrives as a raw int and is cast to the InputAttributes flags without
		/// checks, so any bit combination is kept.
		/// </summary>
		public Field(bool isLocal, string name, FieldType fieldType, DataType dataType, int resourceId, int length, int decimals, string editMask, object defaultValue, char keyboardShift, int inputAttributes)
		{
			this.isLocal = isLocal;
			this.name = name;
			this.fieldType = fieldType;
			this.dataType = dataType;
			this.resourceId = resourceId;
			this.length = length;
			this.decimals = decimals;
			// A null mask is stored as "", so EditMask is never null and GetEditCodeAndWord can
			// call Trim and index it without a null check.
			this.editMask = (editMask??"").Trim();
			this.defaultValue = defaultValue;
			this.keyboardShift = keyboardShift;
			this.inputAttributes = (InputAttributes)inputAttributes;
		}

		/// <summary>
		/// Normalizes a value for this field: null becomes DBNull, DBNull passes through, and
		/// anything else is converted to ClrDataType; for an Int32 field the string "42" becomes
		/// the int 42. Conversion failures throw OverflowException or InvalidDataTypeException from
		/// ConvertType.
		/// </summary>
		public object EnsureCorrectRuntimeValue(object value) 
		{
			if (value == null) 
			{
				value = DBNull.Value;
			} 
			else if (!(value is DBNull))
			{
				value = Field.ConvertType(this.ClrDataType, value);
			}

			return value;
		}

		public object GetDefaultValue() 
		{
			return DefaultValues.Get(this.ClrDataType);
		}

        /// <summary>
        /// Thrown by ToDaltavoTableField when validation is requested and fails; Reason carries the
        /// error that Map produced.
        /// </summary>
        public class FieldValidationFailException: Exception 
		{
			public readonly BasicValidationError Reason;
			public FieldValidationFailException(BasicValidationError reason)
			{
				this.Reason = reason;
			}
		}

		/// <summary>
		/// Filled once by the static constructor and read by ClrDataType.
		/// </summary>
		public static readonly Dictionary<DataType, Type> DataTypeMap;
		static Field()
		{
			DataTypeMap = new System.Collections.Generic.Dictionary<DataType, Type>();
			DataTypeMap[DataType.ByteArray] = typeof(byte[]);
			DataTypeMap[DataType.Decimal] = typeof(decimal);
			DataTypeMap[DataType.Double] = typeof(double);
			DataTypeMap[DataType.Int64] = typeof(long);
			DataTypeMap[DataType.String] = typeof(string);
			DataTypeMap[DataType.DateTime] = typeof(DateTime);
			DataTypeMap[DataType.Single] = typeof(float);
			DataTypeMap[DataType.Int16] = typeof(short);
			DataTypeMap[DataType.Int32] = typeof(int);
			DataTypeMap[DataType.Byte] = typeof(byte);
			DataTypeMap[DataType.SByte] = typeof(sbyte);
			DataTypeMap[DataType.UInt16] = typeof(ushort);
			DataTypeMap[DataType.UInt32] = typeof(uint);
			DataTypeMap[DataType.Boolean] = typeof(bool);
		}

		/// <summary>
		/// Reads the value out of a LorvaVel.Field, honoring its SqlNull flag.
		/// </summary>
		public object GetRuntimeValue(LorvaVel.Field daltavoField) 
		{
			return GetRuntimeValue(daltavoField, null);
		}
		
		/// <summary>
		/// Reads the raw cell of the named column; a column name the row does not have throws from
		/// the DataRow indexer.
		/// </summary>
		public object GetRuntimeValue(DataRow row, string column) 
		{
			return GetRuntimeValue(null, row[column]);
		}

		private object GetRuntimeValue(LorvaVel.Field daltavoField, object dbValue) 
		{
			object result = null;
			
			// When a LorvaVel.Field is given it replaces dbValue: SqlNull means DBNull, otherwise
			// its Value is used.
			if (daltavoField != null) 
			{
				if (daltavoField.SqlNull) 
				{
					dbValue = DBNull.Value;
				} 
				else 
				{
					dbValue = daltavoField.Value;
				}
			}
			
			// Both null and DBNull come back as DBNull, so callers see a single null marker.
			if (dbValue == null || dbValue is System.DBNull) {

				result = DBNull.Value;
			
			} else if (this.DataType == DataType.DateTime) {
				
				if (dbValue is string) {
					
					string stringValue = dbValue as string;
					
					// The pattern is set on FullDateTimePattern of a fresh format info; an
					// unparsable string leaves TryParse's output at DateTime.MinValue and raises
					// no error.
					DateTimeFormatInfo dateTimeFormat = new DateTimeFormatInfo();
					dateTimeFormat.FullDateTimePattern = "yyyy-MM-dd HH:mm:ss";
					
					if (this.FieldType == FieldType.Time) {
						// Time values carry no date, so "13:45:00" gets the fixed date prefix and
						// parses to that time on DateTime.MinValue's date.
						stringValue = "0001-01-01" + " " + stringValue;
					}
					
					DateTime dateTimeValue;
					DateTime.TryParse(stringValue, dateTimeFormat, DateTimeStyles.None, out dateTimeValue);
					
					result = dateTimeValue;
				
				}
				
			} else {
			
				Type clrType = this.ClrDataType;
				
				try {
					result = ConvertType(clrType, dbValue);
				} catch (OverflowException) {
					
					string message = "Value overflow: value {1} of field '{0}' is too big for data type {2}";
					message = string.Format(message, this.Name, dbValue, clrType);
					
					// Rethrown with context, e.g. "Value overflow: value 300 of field 'QTY' is too
					// big for data type System.Byte".
					throw new OverflowException(message);
				}
			}
			
			return result;
		}

		public object GetDbValue(object runtimeValue)
		{
			return GetDbValue(runtimeValue, FieldType);
		}

		/// <summary>
		/// Prepares a runtime value for storage: DBNull stays DBNull, DateTime values of Date, Time
		/// and Datetime fields become strings in yyyy-MM-dd, HH:mm:ss or yyyy-MM-dd HH:mm:ss form,
		/// the same layout GetRuntimeValue parses back, and values of other field types pass
		/// through unchanged.
		/// </summary>
		public static object GetDbValue(object runtimeValue, FieldType fieldType) 
		{
			object result = null;
			
			if (runtimeValue is DBNull) 
			{
				result = DBNull.Value;
			} 
			else 
			{
				if (fieldType == FieldType.Date || fieldType == FieldType.Time || fieldType == FieldType.Datetime) 
				{
					if (runtimeValue is DateTime) 
					{
						
						DateTime dateTimeValue = (DateTime)runtimeValue;
						
						switch (fieldType) 
						{
							case FieldType.Date:
								result = dateTimeValue.ToString("yyyy-MM-dd");
								break;
							case FieldType.Time:
								result = dateTimeValue.ToString("HH:mm:ss");
								break;
							case FieldType.Datetime:
								result = dateTimeValue.ToString("yyyy-MM-dd HH:mm:ss");
								break;
						}
					}
				} 
				else 
				{
					result = runtimeValue;
				}
			}
			
			return result;
		}

		/// <summary>
		/// Splits EditMask into an edit code and an edit word. A quoted mask such as 'ABC' gives
		/// editWord ABC, and because the first character is taken as well, editCode is the quote;
		/// an unquoted mask Z gives editCode Z and an empty editWord; an empty mask gives a space
		/// and an empty word.
		/// </summary>
		private void GetEditCodeAndWord(out char editCode, out string editWord) 
		{
			string editMask = this.EditMask.Trim();

			editCode = ' ';
			editWord = "";

			if (editMask.Length >= 2 && editMask.StartsWith("'") && editMask.EndsWith("'")) 
			{
				editWord = editMask.Substring(1, editMask.Length-2);
			}
			
			if (editMask.Length > 0) 
			{
				editCode = editMask[0];
			}
		}
		
		/// <summary>
		/// True when any bit of attr is set, so a combined mask matches if either of its flags is
		/// present.
		/// </summary>
		private bool HasInputAttr(InputAttributes attr) 
		{
			return ((this.InputAttributes & attr) != 0);
		}

		/// <summary>
		/// Local fields get a new definition with the upper-cased name and blank edit settings.
		/// Other fields take the session's definition by name and copy this field's type, keyboard
		/// shift, sizes, edit code and word, and input attribute flags into it, but only while it
		/// reports itself unsynchronized; otherwise it is returned as found.
		/// </summary>
		internal FieldDefinition CreateDaltavoFieldDefinition(Session session) 
		{
			FieldDefinition daltavoFieldDefinition;

			if (this.IsLocal) 
			{
				daltavoFieldDefinition = new FieldDefinition(
					session, 
					this.Name.ToUpperInvariant(),
					FieldDefinition.NameType.Local,
					ToDaltavoFieldType(this.FieldType),
					this.Length,
					this.Decimals,
					"",
					"",
					"",
					"",
					"",
					' ',
					"",
					"",
					true,
					session.ShortCharCutOff);
			} else {
				
				daltavoFieldDefinition = session.FieldDefinition(this.Name);
				
				if (!daltavoFieldDefinition.Synchronized) 
				{
					char editCode; 
					string editWord;
					
					this.GetEditCodeAndWord(out editCode, out editWord);

					daltavoFieldDefinition.Synchronize(
						ToDaltavoFieldType(this.FieldType),
						this.KeyboardShift,
						this.Length,
						this.Decimals,
						"",
						"",
						"",
						"",
						"",
						editCode,
						editWord,
						"",
						this.HasInputAttr(InputAttributes.AllowDbNull),
						this.HasInputAttr(InputAttributes.Unsigned),
						this.HasInputAttr(InputAttributes.DateTimeInUtc),
						this.HasInputAttr(InputAttributes.AllowLowercase),
						this.HasInputAttr(InputAttributes.AllowNull),
						this.HasInputAttr(InputAttributes.FullLengthFillCheck),
						this.HasInputAttr(InputAttributes.ShouldValidateName),
			 			this.HasInputAttr(InputAttributes.AllowBlanks),
						session.ShortCharCutOff,
						this.HasInputAttr(InputAttributes.Unicode));
				}
			}

			return daltavoFieldDefinition;
		}

		internal object RetrieveDefaultValue(Context context) 
		{
			return DefaultValues.Get(this.ClrDataType);
		}

		/// <summary>
		/// Chooses the storage type of the LorvaVel.Field: every integer type widens to long, both
		/// floating types to double, and DateTime is held as a string, which is why GetDbValue
		/// formats dates. A DataType not listed returns null.
		/// </summary>
		internal Type GetDaltavoRawFieldType() 
		{
			Type type = null;
			
			switch (this.DataType) 
			{
				case DataType.String:
				case DataType.DateTime:
					type = typeof(string);
					break;
				case DataType.Int64:
				case DataType.Int32:
				case DataType.Int16:
				case DataType.Byte:
				case DataType.SByte:
				case DataType.UInt16:
				case DataType.UInt32:
					type = typeof(long);
					break;
				case DataType.Double:
				case DataType.Single:
					type = typeof(double);
					break;
				case DataType.Decimal:
					type = typeof(decimal);
					break;
				case DataType.ByteArray:
					type = typeof(byte[]);
					break;
				case DataType.Boolean:
					type = typeof(bool);
					break;
			}
			
			return type;
		}

		/// <summary>
		/// Builds a standalone field set to its defaults, used for formatting, parsing and
		/// validation outside any table.
		/// </summary>
		internal LorvaVel.Field ToDaltavoField(Session session) 
		{
			FieldDefinition daltavoFieldDefinition = this.CreateDaltavoFieldDefinition(session);

			Type type = this.GetDaltavoRawFieldType();

			LorvaVel.Field daltavoField = new LorvaVel.Field(daltavoFieldDefinition, type);
			daltavoField.SetDefaultValue();
			return daltavoField;
		}

		internal LorvaVel.Field ToDaltavoTableField(File table, Session session)
		{
			return ToDaltavoTableField(table, session, null);
		}
		
		internal LorvaVel.Field ToDaltavoTableField(File table, Session session, object runtimeFieldValue) 
		{
			return ToDaltavoTableField(table, session, runtimeFieldValue, false);
		}
		
		/// <summary>
		/// Reuses the table's existing field with this name, resets its type, null flag and
		/// default, then writes the value if one is given. For non-local fields, building the
		/// definition first synchronizes the session's definition.
		/// </summary>
		internal LorvaVel.Field ToDaltavoTableField(File table, Session session, object runtimeFieldValue, bool validate) 
		{

			LorvaVel.Field daltavoField = null;
			
			FieldDefinition daltavoFieldDefinition = this.CreateDaltavoFieldDefinition(session);

			daltavoField = table.Field(this.Name);

			daltavoField.Type = GetDaltavoRawFieldType();
			daltavoField.SqlNull = false;
			daltavoField.SetDefaultValue();

			// Here null means leave the default in place, unlike EnsureCorrectRuntimeValue, which
			// turns null into DBNull.
			if (runtimeFieldValue != null) {
				
				object dbValue = this.GetDbValue(runtimeFieldValue);
				
				if (validate) 
				{
					BasicValidationError error = ValidateAndSetDaltavoFieldValue(daltavoField, dbValue);
					
					if (error != BasicValidationError.None) 
					{
						// Validation errors surface as exceptions here, while
						// ValidateAndSetDaltavoFieldValue itself only returns them.
						throw new FieldValidationFailException(error);
					}
				} 
				else 
				{
					if (dbValue is DBNull) 
					{
						daltavoField.SqlNull = true;
					} 
					else 
					{
						// Unvalidated values are converted to the raw storage type, so the runtime
						// Int32 7 is stored as the long 7.
						daltavoField.Value = ConvertType(daltavoField.Type, dbValue);
					}
				}

			}
			
			return daltavoField;
		}

		/// <summary>
		/// Rebuilds the lookup on every call; String maps to Char, and an unlisted FieldType throws
		/// KeyNotFoundException.
		/// </summary>
		internal static LorvaVel.FieldType ToDaltavoFieldType(FieldType fieldType)
		{
			Dictionary<FieldType, LorvaVel.FieldType> map =new Dictionary<FieldType, LorvaVel.FieldType>();
			
			map[FieldType.Alpha] = LorvaVel.FieldType.Alpha;
			map[FieldType.Binary] = LorvaVel.FieldType.Binary;
			map[FieldType.Blob] = LorvaVel.FieldType.Blob;
			map[FieldType.Boolean] = LorvaVel.FieldType.Boolean;
			map[FieldType.Clob] = LorvaVel.FieldType.Clob;
			map[FieldType.Date] = LorvaVel.FieldType.Date;
			map[FieldType.Datetime] = LorvaVel.FieldType.Datetime;
			map[FieldType.Float] = LorvaVel.FieldType.Float;
			map[FieldType.Integer] = LorvaVel.FieldType.Integer;
			map[FieldType.NChar] = LorvaVel.FieldType.NChar;
			map[FieldType.Packed] = LorvaVel.FieldType.Packed;
			map[FieldType.Signed] = LorvaVel.FieldType.Signed;
			map[FieldType.String] = LorvaVel.FieldType.Char;
			map[FieldType.Time] = LorvaVel.FieldType.Time;
			map[FieldType.Varbinary] = LorvaVel.FieldType.Varbinary;
			map[FieldType.NVarchar] = LorvaVel.FieldType.NVarchar;
			
			return map[fieldType];
		}

		/// <summary>
		/// Returns "" for null or DBNull; other values are converted to the raw storage type on a
		/// throwaway field and formatted by it.
		/// </summary>
		internal string FormatValue(object value, Session session) 
		{
			string formatted = "";
			
			if (value != null && !(value is DBNull)) 
			{
				LorvaVel.Field field = this.ToDaltavoField(session);
				Type clrType = this.GetDaltavoRawFieldType();

				field.Value = ConvertType(clrType, value);
				formatted = field.GetFormattedValue();
			}

			return formatted;
		}

		internal static T ConvertType<T>(object value) 
		{
			return (T)ConvertType(typeof(T), value);
		}

		/// <summary>
		/// OverflowException is rethrown unchanged so GetRuntimeValue can add the field name; any
		/// other failure, such as an unparsable string or null for a value type, becomes
		/// InvalidDataTypeException.
		/// </summary>
		internal static object ConvertType(Type type, object value) 
		{
			try 
			{
				return Convert.ChangeType(value, type);
			} 
			catch (OverflowException) 
			{
				throw;
			}
			catch 
			{
				throw new InvalidDataTypeException();
			}
		}

		/// <summary>
		/// ToDaltavoTableField passes it the output of GetDbValue. DBNull goes through the field's
		/// own SQL-null check; Blob and Clob values are file paths, stored only if the file exists;
		/// other values are checked by the typed field matching the raw storage type.
		/// </summary>
		internal BasicValidationError ValidateAndSetDaltavoFieldValue(LorvaVel.Field field, object value) 
		{
			// Pre-FieldFormatStatus error
			FieldFormatStatus status = FieldFormatStatus.Ok;

			// Converted FieldFormatStatus error
			BasicValidationError validationResult = BasicValidationError.None;

			if (value is DBNull) 
			{
				validationResult = Map(field.ValidateAndSetSQLNull(), false);
			} 
			else if (field.Definition.Type == LorvaVel.FieldType.Blob || field.Definition.Type == LorvaVel.FieldType.Clob) 
			{
				string pathStr = value as string;
				if (pathStr != null) 
				{
					if (System.IO.File.Exists(pathStr)) 
					{
						field.Value = value;
						validationResult = BasicValidationError.None;
					} 
					else 
					{
						validationResult = BasicValidationError.InvalidDataFilePath;
					}
				}
			}
			else 
			{
				// Raw types outside these four, such as bool and byte[], skip the typed check,
				// keep status Ok and are assigned directly.
				Type type = this.GetDaltavoRawFieldType();

				if (type == typeof(Int64)) 
				{
					status = field.Cast<IntegerField>().ValidateAndSetValue(ConvertType<Int64>(value));
				} 
				else if (type == typeof(Double)) 
				{
					status = field.Cast<DoubleField>().ValidateAndSetValue(ConvertType<Double>(value));
				} 
				else if (type == typeof(Decimal)) 
				{
					status = field.Cast<DecimalField>().ValidateAndSetValue(ConvertType<Decimal>(value));
				} 
				else if (type == typeof(string)) 
				{
					status = field.Cast<StringField>().ValidateAndSetValue(ConvertType<string>(value));
				} 

				if (status == FieldFormatStatus.Ok) 
				{
					// The value is assigned only on Ok, converted to the field's own Type.
					field.Value = ConvertType(field.Type, value);
				}

				validationResult = Map(status, false);
			}

			return validationResult;
		}

		/// <summary>
		/// Parses user text into a value of type U. Numeric raw types go through the typed field's
		/// SetFormattedValue, strings are copied, and other raw types report DataTypeNotSupported.
		/// A null text leaves the field at its default, which is then converted to U. On any
		/// failure result receives DefaultValues.Get for U instead of a partial value.
		/// </summary>
		internal BasicValidationError ParseString<U>(string text, out object result, Session session) 
		{
			// Pre-FieldFormatStatus error
			FieldFormatStatus status = FieldFormatStatus.Ok;

			LorvaVel.Field field = this.ToDaltavoField(session);
			
			bool notSupportedError = false;
			
			if (text != null) 
			{
				Type type = this.GetDaltavoRawFieldType();

				if (type == typeof(long)) 
				{
					IntegerField f = field.Cast<IntegerField>();
					status = f.SetFormattedValue(text);
					// Keeps the typed instance Cast returned, so field.Value below reads the
					// parsed value.
					field = f;
				} 
				else if (type == typeof(double)) 
				{
					DoubleField f = field.Cast<DoubleField>();
					status = f.SetFormattedValue(text);
					field = f;
				} 
				else if (type == typeof(decimal)) 
				{
					DecimalField f = field.Cast<DecimalField>();
					status = f.SetFormattedValue(text);
					field = f;
				} 
				else if (type == typeof(string)) 
				{
					field.Value = text;
				} 
				else 
				{
					notSupportedError = true;
				}
			}
			
			if (status != FieldFormatStatus.Ok || notSupportedError) 
			{
				result = DefaultValues.Get(typeof(U));
			} 
			else 
			{
				result = ConvertType<U>(field.Value);
			}

			return Map(status, notSupportedError);
		}

		/// <summary>
		/// Every FieldFormatStatus must be listed here; an unlisted one throws
		/// NotSupportedException. A set notSupportedError argument yields DataTypeNotSupported.
		/// </summary>
		internal static BasicValidationError Map(FieldFormatStatus status, bool notSupportedError) 
		{
			if (notSupportedError) 
			{
				return BasicValidationError.DataTypeNotSupported;
			}

			switch (status) 
			{
				case FieldFormatStatus.ContainsLowerCase:
					return BasicValidationError.ContainsLowerCase;
				case FieldFormatStatus.ContainsNull:
					return BasicValidationError.ContainsNull;
				case FieldFormatStatus.DBCSCharactersNotAllowed:
					return BasicValidationError.DBCSCharactersNotAllowed;
				case FieldFormatStatus.FieldNotFullLength:
					return BasicValidationError.FieldNotFullLength;
				case FieldFormatStatus.InvalidFormatForBaseType:
					return BasicValidationError.InvalidFormatForBaseType;
				case FieldFormatStatus.InvalidIBMiName:
					return BasicValidationError.InvalidIBMiName;
				case FieldFormatStatus.MixedByteCharactersNotAllowed:
					return BasicValidationError.MixedByteCharactersNotAllowed;
				case FieldFormatStatus.NegativeNumberNotAllowed:
					return BasicValidationError.NegativeNumberNotAllowed;
				case FieldFormatStatus.Ok:
					return BasicValidationError.None;
				case FieldFormatStatus.SBCSCharactersNotAllowed:
					return BasicValidationError.SBCSCharactersNotAllowed;
				case FieldFormatStatus.SQLNullNotAllowed:
					return BasicValidationError.SQLNullNotAllowed;
				case FieldFormatStatus.TooManyDecimals:
					return BasicValidationError.TooManyDecimals;
				case FieldFormatStatus.ValueTooLarge:
					return BasicValidationError.ValueTooLarge;
				default:
					throw new NotSupportedException();
			}
		}
	}

}
