/*
 * Describes one entity field and converts its values between three forms. Runtime values use
 * DBNull for null and DateTime for dates. Database values hold dates as formatted strings. Backend
 * LorvaVel.Field objects hold the raw value. Backend fields are built from a FieldDefinition that
 * is created for local fields, or fetched from the Session and synchronized from this field's
 * settings for other fields. Parsing, validation and formatting all run through a backend field
 * whose storage type comes from GetDaltavoRawFieldType, and Map turns backend status codes into
 * BasicValidationError. ConvertType is the shared conversion step and turns every failure except
 * overflow into InvalidDataTypeException.
 */
using LorvaVel.XCom;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;

namespace LorvaVel.EntityModel
{
    public class Field
    {
        /// <summary>
        /// Thrown by ToDaltavoTableField when validation is requested and the value fails; Reason
        /// carries the mapped error.
        /// </summary>
        public class FieldValidationFailException : Exception
        {
            /// <summary>
            /// ToDaltavoTableField throws only for a result other than None, so Reason is never
            /// None there.
            /// </summary>
            public readonly BasicValidationError Reason;

            public FieldValidationFailException(BasicValidationError reason)
            {
                this.Reason = reason;
            }
        }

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

        public FieldType FieldType { get { return this.fieldType; } }
        public DataType DataType { get { return this.dataType; } }


        /// <summary>
        /// ClrDataType indexes this map directly, so a DataType missing here throws
        /// KeyNotFoundException wherever ClrDataType is read.
        /// </summary>
        public static readonly Dictionary<DataType, Type> DataTypeMap = new Dictionary<DataType, Type>
        {
            {DataType.ByteArray, typeof (byte[])},
            {DataType.Decimal, typeof (decimal)},
            {DataType.Double, typeof (double)},
            {DataType.Int64, typeof (Int64)},
            {DataType.String, typeof (string)},
            {DataType.DateTime, typeof (DateTime)},
            {DataType.Single, typeof (float)},
            {DataType.Int16, typeof (Int16)},
            {DataType.Int32, typeof (Int32)},
            {DataType.Byte, typeof (byte)},
            {DataType.SByte, typeof (sbyte)},
            {DataType.UInt16, typeof (UInt16)},
            {DataType.UInt32, typeof (UInt32)},
            {DataType.Boolean, typeof (bool)}
        };

        public Type ClrDataType { get { return DataTypeMap[this.DataType]; } }
        public string Name { get { return this.name; } }
        public int ResourceId { get { return resourceId; } }
        public int Length { get { return this.length; } }
        public int Decimals { get { return this.decimals; } }
        public string EditMask { get { return this.editMask; } }
        public bool IsLocal { get { return this.isLocal; } }
        internal InputAttributes InputAttributes { get { return this.inputAttributes; } }
        public char KeyboardShift { get { return this.keyboardShift; } }

        public readonly object defaultValue;

        public object DefaultValue { get { return defaultValue; } }

        /// <summary>
        /// A null edit mask becomes empty before trimming. inputAttributes is a bit set cast to the
        /// InputAttributes flags and later tested through HasInputAttr.
        /// </summary>
        public Field(bool isLocal, string name, FieldType fieldType, DataType dataType, int resourceId, int length,
            int decimals, string editMask, object defaultValue, char keyboardShift, int inputAttributes)
        {
            this.isLocal = isLocal;
            this.name = name;
            this.fieldType = fieldType;
            this.dataType = dataType;
            this.resourceId = resourceId;
            this.length = length;
            this.decimals = decimals;
            this.editMask = (editMask ?? "").Trim();
            this.defaultValue = defaultValue;
            this.keyboardShift = keyboardShift;
            this.inputAttributes = (InputAttributes)inputAttributes;
        }

        /// <summary>
        /// DBNull is our "correct" null value
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public object EnsureCorrectRuntimeValue(object value)
        {
            // Null becomes DBNull and DBNull passes through; anything else is converted to
            // ClrDataType. For example, the string "42" on an Int32 field returns the int 42, and
            // an unconvertible value throws InvalidDataTypeException.
            if (value == null)
            {
                value = DBNull.Value;
            }
            else
            {
                if (!(Convert.IsDBNull(value)))
                {
                    value = ConvertType(this.ClrDataType, value);
                }
            }

            return value;
        }

        /// <summary>
        /// The default comes from DefaultValues for the CLR type, not from the DefaultValue given
        /// to the constructor.
        /// </summary>
        public object GetDefaultValue()
        {
            return DefaultValues.Get(ClrDataType);
        }

        public object GetRuntimeValue(LorvaVel.Field daltavoField)
        {
            return GetRuntimeValue(daltavoField, null);
        }

        /// <summary>
        /// A DataRow gives DBNull for an empty column, so this path ends in the DBNull branch for
        /// it.
        /// </summary>
        public object GetRuntimeValue(DataRow row, string column)
        {
            return GetRuntimeValue(null, row[column]);
        }

        /// <summary>
        /// Takes the value either from a backend field (when daltavoField is set, dbValue is
        /// ignored) or from a raw column value.
        /// </summary>
        private object GetRuntimeValue(LorvaVel.Field daltavoField, object dbValue)
        {
            // DBNull is our "correct" null value. 

            object runtimeValue = null;

            // A backend field in SQL null state counts as DBNull; otherwise its Value replaces
            // whatever dbValue was passed.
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

            if (dbValue == null || Convert.IsDBNull(dbValue))
            {
                runtimeValue = DBNull.Value;
            }
            else if (DataType == DataType.DateTime)
            {
                // Only a string value is parsed here; a value of any other type leaves the result
                // null. For a Time field the date part is prefixed, so "13:45:00" parses as 13:45
                // on 0001-01-01. A failed TryParse leaves DateTime.MinValue.
                if (dbValue is string)
                {
                    var str = (string)dbValue;

                    var format = new DateTimeFormatInfo { FullDateTimePattern = "yyyy-MM-dd HH:mm:ss" };

                    if (FieldType == FieldType.Time)
                    {
                        str = "0001-01-01 " + str;
                    }

                    DateTime parse;
                    DateTime.TryParse(str, format, DateTimeStyles.None, out parse);
                    runtimeValue = parse;
                }
            }
            else
            {
                var type = this.ClrDataType;
                // An overflow is rethrown with the field name, value and target type. For example,
                // 70000 for an Int16 field named QTY gives "Value overflow: value 70000 of field
                // 'QTY' is too big for data type System.Int16".
                try
                {
                    runtimeValue = ConvertType(type, dbValue);
                }
                catch (OverflowException)
                {
                    var message = "Value overflow: value {1} of field '{0}' is too big for data type {2}";

                    message = string.Format(message, this.Name, dbValue, type);

                    throw new OverflowException(message);
                }
            }

            return runtimeValue;
        }

        public object GetDbValue(object runtimeValue)
        {
            return GetDbValue(runtimeValue, this.FieldType);
        }

        /// <summary>
        /// From runtime to db
        /// </summary>
        /// <param name="runtimeValue"></param>
        /// <param name="fieldType"></param>
        /// <returns></returns>
        public static object GetDbValue(object runtimeValue, FieldType fieldType)
        {
            // Date, Time and Datetime fields become strings in the forms yyyy-MM-dd, HH:mm:ss or
            // yyyy-MM-dd HH:mm:ss, and a value that is not a DateTime yields null for them. DBNull
            // stays DBNull, and every other field type returns the value unchanged.
            object dbValue = null;

            if (Convert.IsDBNull(runtimeValue))
            {
                dbValue = DBNull.Value;
            }
            else
            {
                if (fieldType == FieldType.Date || fieldType == FieldType.Time || fieldType == FieldType.Datetime)
                {
                    if (runtimeValue is DateTime)
                    {
                        var value = (DateTime)runtimeValue;

                        switch (fieldType)
                        {
                            case FieldType.Date:
                                dbValue = value.ToString("yyyy-MM-dd");
                                break;
                            case FieldType.Time:
                                dbValue = value.ToString("HH:mm:ss");
                                break;
                            case FieldType.Datetime:
                                dbValue = value.ToString("yyyy-MM-dd HH:mm:ss");
                                break;
                        }
                    }
                }
                else
                {
                    dbValue = runtimeValue;
                }
            }

            return dbValue;
        }

        /// <summary>
        /// The first character of the trimmed mask is the edit code, and any text between enclosing
        /// single quotes is the edit word, so both can be set. "'ABC'" gives the quote character as
        /// code and ABC as word. "Z" gives code Z and an empty word. An empty mask gives a blank
        /// code and an empty word.
        /// </summary>
        private void GetEditCodeAndWord(out char editCode, out string editWord)
        {
            string editPattern = this.EditMask.Trim();
            editCode = ' ';
            editWord = "";

            if (editPattern.Length >= 2 && editPattern.StartsWith("'") && editPattern.EndsWith("'"))
            {
                editWord = editPattern.Substring(1, editPattern.Length - 2);
            }

            if (editPattern.Length > 0)
            {
                editCode = editPattern[0];
            }
        }

        /// <summary>
        /// True when any bit of attr is set in this field's attributes.
        /// </summary>
        private bool HasInputAttr(InputAttributes attr)
        {
            return !((this.InputAttributes & attr) == InputAttributes.None);
        }

        /// <summary>
        /// Local fields get a new definition under the upper-cased name, treated as a physical file
        /// field name, with only type, length and decimals filled in. Other fields reuse the
        /// session's definition for Name. When it reports that it is not Synchronized, this method
        /// pushes into it the type, keyboard shift, length, decimals, edit code and word, and the
        /// attribute flags.
        /// </summary>
        internal FieldDefinition CreateDaltavoFieldDefinition(Session session)
        {
            FieldDefinition field;

            if (this.IsLocal)
            {
                field = new FieldDefinition(session, this.Name.ToUpperInvariant(), FieldDefinition.NameType.PhysicalFileFieldName,
                    ToDaltavoFieldType(FieldType), Length, Decimals, "", "", "", "", "", ' ', "", "",
                    true, session.ShortCharCutOff);
            }
            else
            {
                field = session.FieldDefinition(this.Name);
                if (!field.Synchronized)
                {
                    char editCode;
                    string editWord;
                    GetEditCodeAndWord(out editCode, out editWord);
                    field.Synchronize(ToDaltavoFieldType(FieldType), KeyboardShift, Length, Decimals, "", "", "", "",
                        "", editCode, editWord, "", HasInputAttr(InputAttributes.AllowDbNull),
                        HasInputAttr(InputAttributes.Unsigned), HasInputAttr(InputAttributes.DateTimeInUtc),
                        HasInputAttr(InputAttributes.AllowLowercase), HasInputAttr(InputAttributes.AllowNull),
                        HasInputAttr(InputAttributes.FullLengthFillCheck), HasInputAttr(InputAttributes.ShouldValidateName),
                        HasInputAttr(InputAttributes.AllowBlanks), session.ShortCharCutOff,
                        HasInputAttr(InputAttributes.Unicode));
                }
            }

            return field;
        }

        /// <summary>
        /// Gives the same result as GetDefaultValue.
        /// </summary>
        internal object RetrieveDefaultValue(Context context)
        {
            return DefaultValues.Get(this.ClrDataType);
        }

        /// <summary>
        /// The backend's storage type: DateTime is held as a string, every integer type as long,
        /// and Single as double. Every DataType in DataTypeMap has a case, so null comes back only
        /// for a value outside them.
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
        /// A standalone backend field with the raw type and its default value set; FormatValue,
        /// ParseString and GlobalField.ValidateValue all work on such fields.
        /// </summary>
        internal LorvaVel.Field ToDaltavoField(Session session)
        {
            FieldDefinition fieldDefinition = CreateDaltavoFieldDefinition(session);
            Type rawFieldType = GetDaltavoRawFieldType();

            var field = new LorvaVel.Field(fieldDefinition, rawFieldType);

            field.SetDefaultValue();

            return field;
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
        /// Binds the table's field named Name and resets its raw type, SQL null flag and default
        /// before any value is applied, so a null runtimeFieldValue leaves the default in place.
        /// With validate, the value goes through ValidateAndSetDaltavoFieldValue and a non-None
        /// result throws FieldValidationFailException. Without validate, DBNull sets SqlNull and
        /// any other value is converted to the raw type; a Date field's DateTime is stored as its
        /// yyyy-MM-dd string.
        /// </summary>
        internal LorvaVel.Field ToDaltavoTableField(File table, Session session, object runtimeFieldValue, bool validate)
        {
            LorvaVel.Field field = null;
            FieldDefinition fieldDefinition = CreateDaltavoFieldDefinition(session); // for synchronization purposes

            field = table.Field(Name);
            field.Type = GetDaltavoRawFieldType();
            field.SqlNull = false;
            field.SetDefaultValue();

            if (runtimeFieldValue != null)
            {
                // From runtime to db
                object dbFieldValue = GetDbValue(runtimeFieldValue);

                if (validate)
                {
                    BasicValidationError validationError = ValidateAndSetDaltavoFieldValue(field, dbFieldValue);

                    if (validationError != BasicValidationError.None)
                    {
                        throw new FieldValidationFailException(validationError);
                    }
                }
                else
                {
                    if (Convert.IsDBNull(dbFieldValue))
                    {
                        field.SqlNull = true;
                    }
                    else
                    {
                        field.Value = ConvertType(field.Type, dbFieldValue);
                    }
                }
            }

            return field;
        }

        internal static LorvaVel.FieldType ToDaltavoFieldType(EntityModel.FieldType fieldType)
        {
            // The map is rebuilt on every call; a FieldType not in it throws KeyNotFoundException.
            var ft2lft = new Dictionary<EntityModel.FieldType, LorvaVel.FieldType>
            {
                {EntityModel.FieldType.Alpha, LorvaVel.FieldType.Alpha},
                {EntityModel.FieldType.Binary, LorvaVel.FieldType.Binary},
                {EntityModel.FieldType.Blob, LorvaVel.FieldType.Blob},
                {EntityModel.FieldType.Boolean, LorvaVel.FieldType.Boolean},
                {EntityModel.FieldType.Clob, LorvaVel.FieldType.Clob},
                {EntityModel.FieldType.Date, LorvaVel.FieldType.Date},
                {EntityModel.FieldType.Datetime, LorvaVel.FieldType.Datetime},
                {EntityModel.FieldType.Float, LorvaVel.FieldType.Float},
                {EntityModel.FieldType.Integer, LorvaVel.FieldType.Integer},
                {EntityModel.FieldType.NChar, LorvaVel.FieldType.NChar},
                {EntityModel.FieldType.Packed, LorvaVel.FieldType.Packed},
                {EntityModel.FieldType.Signed, LorvaVel.FieldType.Signed},
                {EntityModel.FieldType.String, LorvaVel.FieldType.String},
                {EntityModel.FieldType.Time, LorvaVel.FieldType.Time},
                {EntityModel.FieldType.Varbinary, LorvaVel.FieldType.Varbinary},
                {EntityModel.FieldType.NVarchar, LorvaVel.FieldType.NVarchar},
            };

            return ft2lft[fieldType];
        }

        /// <summary>
        /// Null or DBNull gives an empty string. Otherwise the value is converted to the raw type,
        /// put into a fresh backend field and formatted by that field.
        /// </summary>
        internal string FormatValue(object value, Session session)
        {
            string result = "";

            if (value != null && !Convert.IsDBNull(value))
            {
                LorvaVel.Field field = ToDaltavoField(session);
                Type type = GetDaltavoRawFieldType();
                field.Value = ConvertType(type, value);

                result = field.GetFormattedValue();
            }

            return result;
        }

        internal static T ConvertType<T>(object value)
        {
            return (T)ConvertType(typeof(T), value);
        }

        /// <summary>
        /// Converts type with exceptions conversion
        /// </summary>
        /// <param name="type"></param>
        /// <param name="value"></param>
        /// <returns></returns>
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
        /// DBNull goes through the field's SQL null validation. Blob and Clob values must be the
        /// path of an existing file, otherwise the result is InvalidDataFilePath; a non-string
        /// value for them returns None and sets nothing. Other values are validated by the typed
        /// field for long, double, decimal or string raw types. Bool and byte[] values have no
        /// validator here, so their status stays None and they are stored directly.
        /// </summary>
        internal BasicValidationError ValidateAndSetDaltavoFieldValue(LorvaVel.Field field, object value)
        {
            FieldFormatStatus fieldFormatStatus = FieldFormatStatus.None;

            BasicValidationError validationError = BasicValidationError.None;
            
            if (Convert.IsDBNull(value))
            {
                validationError = Map(field.ValidateAndSetSQLNull(), false);
            }
            // BLOB and CLOB are basically strings but they represent a file path value so we have a special treatment
            else if (field.Definition.Type == LorvaVel.FieldType.Blob || field.Definition.Type == LorvaVel.FieldType.Clob)
            {
                var path = value as string;

                if (path != null)
                {
                    if (System.IO.File.Exists(path))
                    {
                        field.Value = value;
                        validationError = BasicValidationError.None;
                    }
                    else
                    {
                        validationError = BasicValidationError.InvalidDataFilePath;
                    }
                }
            }
            else
            {
                var fieldType = GetDaltavoRawFieldType();

                if (fieldType == typeof(long))
                {
                    // ConvertType runs before validation, so "12x" for an integer field throws
                    // InvalidDataTypeException instead of returning a status.
                    fieldFormatStatus = field.Cast<IntegerField>().ValidateAndSetValue(ConvertType<long>(value));
                }
                else if (fieldType == typeof(double))
                {
                    fieldFormatStatus = field.Cast<DoubleField>().ValidateAndSetValue(ConvertType<double>(value));
                }
                else if (fieldType == typeof(decimal))
                {
                    fieldFormatStatus = field.Cast<DecimalField>().ValidateAndSetValue(ConvertType<decimal>(value));
                }
                else if (fieldType == typeof(string))
                {
                    fieldFormatStatus = field.Cast<StringField>().ValidateAndSetValue(ConvertType<string>(value));
                }

                // The value is stored only when the status is None; any other status is returned
                // mapped and the value is not stored.
                if (fieldFormatStatus == FieldFormatStatus.None)
                {
                    field.Value = ConvertType(field.Type, value);
                }

                validationError = Map(fieldFormatStatus, false);
            }

            return validationError;
        }

        /// <summary>
        /// For long, double and decimal raw types the text goes through the backend field's
        /// SetFormattedValue, and string text is taken as is; other raw types report
        /// DataTypeNotSupported. On a failed or unsupported parse the result is the DefaultValues
        /// entry for U; otherwise it is the field value converted to U. Null text parses nothing,
        /// so the fresh field's default converted to U comes back with None.
        /// </summary>
        internal BasicValidationError ParseString<U>(string text, out object result, Session session)
        {
            var status = FieldFormatStatus.None;
            bool notSupportedError = false;
            LorvaVel.Field field = ToDaltavoField(session);

            if (text != null)
            {
                Type fieldType = GetDaltavoRawFieldType();

                if (fieldType == typeof(long))
                {
                    var integerField = field.Cast<IntegerField>();

                    status = integerField.SetFormattedValue(text);
                    field = integerField;
                }
                else if (fieldType == typeof(double))
                {
                    var doubleField = field.Cast<DoubleField>();

                    status = doubleField.SetFormattedValue(text);
                    field = doubleField;
                }
                else if (fieldType == typeof(decimal))
                {
                    var decimalField = field.Cast<DecimalField>();

                    status = decimalField.SetFormattedValue(text);
                    field = decimalField;
                }
                else if (fieldType == typeof(string))
                {
                    field.Value = text;
                }
                else
                {
                    notSupportedError = true;
                }
            }

            if (status != FieldFormatStatus.None || notSupportedError)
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
        /// notSupportedError takes precedence over any status. Each listed status maps to its
        /// like-named error, with InvalidFormat going to InvalidFormatForBaseType and ContainsNulls
        /// to ContainsNull; an unlisted status throws NotSupportedException.
        /// </summary>
        internal static BasicValidationError Map(FieldFormatStatus status, bool notSupportedError)
        {
            if (notSupportedError)
            {
                return BasicValidationError.DataTypeNotSupported;
            }

            switch (status)
            {
                case FieldFormatStatus.ContainsLowerCase: return BasicValidationError.ContainsLowerCase;
                case FieldFormatStatus.ContainsNulls: return BasicValidationError.ContainsNull;
                case FieldFormatStatus.DBCSCharactersNotAllowed: return BasicValidationError.DBCSCharactersNotAllowed;
                case FieldFormatStatus.FieldNotFullLength: return BasicValidationError.FieldNotFullLength;
                case FieldFormatStatus.InvalidFormat: return BasicValidationError.InvalidFormatForBaseType;
                case FieldFormatStatus.InvalidIBMiName: return BasicValidationError.InvalidIBMiName;
                case FieldFormatStatus.MixedByteCharactersNotAllowed: return BasicValidationError.MixedByteCharactersNotAllowed;
                case FieldFormatStatus.NegativeNumberNotAllowed: return BasicValidationError.NegativeNumberNotAllowed;
                case FieldFormatStatus.None: return BasicValidationError.None;
                case FieldFormatStatus.SBCSCharactersNotAllowed: return BasicValidationError.SBCSCharactersNotAllowed;
                case FieldFormatStatus.SQLNullNotAllowed: return BasicValidationError.SQLNullNotAllowed;
                case FieldFormatStatus.TooManyDecimals: return BasicValidationError.TooManyDecimals;
                case FieldFormatStatus.ValueTooLarge: return BasicValidationError.ValueTooLarge;
                default: throw new NotSupportedException();
            }
        }
    }
}
