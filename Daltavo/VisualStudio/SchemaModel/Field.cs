/*
 * Holds the repository definitions of fields and converts them to the LorvaVel runtime's types.
 * Field keeps trimmed names, type, size and an optional reference to another field, with extended
 * details handled by its base class. ToDaltavoField builds a runtime field on a file,
 * ToRuntimeDataType picks a .NET type from type and size, and ConvertType and ToRuntimeFieldType
 * map between the repository and runtime enums. GetReferencedField and GetHelpText query the
 * schema and session anew on every call. FieldExtendedInfo turns null inputs into empty strings
 * and packs attribute codes into a flag integer.
 */
using System;
using System.ComponentModel;
using Daltavo.VisualStudio.Localizable;

namespace Daltavo.VisualStudio.SchemaModel
{
    /// <summary>
    /// A field of the repository (LOSY56A), with its extended details loaded on demand.
    /// </summary>
    internal class Field : SchemaObject<FieldExtendedInfo>, ILogicalName, IDaltavoName, IDescription
    {
        private readonly string name;
        private readonly string alternateName;
        private readonly string physicalName;
        private readonly string physicalAlternateName;
        private readonly string description;
        private readonly FieldType fieldType;
        private readonly int length;
        private readonly int decimals;
        /// <summary>
        /// Never null after construction: a null argument becomes "".
        /// </summary>
        private readonly string referenceField;

        private static readonly PropertyDescriptor FieldTypeProperty = new SchemaObjectPropertyDescriptor(typeof(Field), "FieldType", Resources.DispFieldDataType);
        private static readonly PropertyDescriptor LengthProperty = new SchemaObjectPropertyDescriptor(typeof(Field), "Length", Resources.DispFieldLength);
        private static readonly PropertyDescriptor DecimalsProperty = new SchemaObjectPropertyDescriptor(typeof(Field), "Decimals", Resources.DispFieldDecimals);
        private static readonly PropertyDescriptor ReferenceFieldProperty = new SchemaObjectPropertyDescriptor(typeof(Field), "ReferenceField", Resources.DispFieldReferencedField);
        private static readonly PropertyDescriptor[] displayProperties = { NameProperty, DescriptionProperty, FieldTypeProperty, LengthProperty, DecimalsProperty, ReferenceFieldProperty };

        /// <summary>
        /// Every string argument except referenceField is trimmed directly, so a null one throws
        /// NullReferenceException.
        /// </summary>
        public Field(Schema schema, string name, string alternateName, string physicalName, string physicalAlternateName, string description,
            FieldType fieldType, int length, int decimals, string referenceField, RetrieveExtendedInfoDelegate retrieveExtended, FieldExtendedInfo extendedInfo)
            : base(schema, retrieveExtended, extendedInfo)
        {
            this.name = name.Trim();
            this.alternateName = alternateName.Trim();
            this.physicalName = physicalName.Trim();
            this.physicalAlternateName = physicalAlternateName.Trim();
            this.description = description.Trim();
            this.fieldType = fieldType;
            this.length = length;
            this.decimals = decimals;
            this.referenceField = (referenceField ?? "").Trim();
        }

        public override string DisplayClassName
        {
            get { return Resources.DispField; }
        }

        public override PropertyDescriptor[] DisplayProperties
        {
            get { return displayProperties; }
        }

        public override string UniqueKey
        {
            // The parent is the Schema passed to the constructor, the same object
            // GetReferencedField casts to Schema.
            get { return CreateUniqueKey("FLD", Parent.UniqueKey, Name); }
        }

        public string Name
        {
            get { return name; }
        }

        public string AlternateName
        {
            get { return alternateName; }
        }

        public string PhysicalName
        {
            get { return physicalName; }
        }

        public string PhysicalAlternateName
        {
            get { return physicalAlternateName; }
        }

        public string Description
        {
            get { return description; }
        }

        public FieldType FieldType
        {
            get { return fieldType; }
        }

        public int Length
        {
            get { return length; }
        }

        public int Decimals
        {
            get { return decimals; }
        }

        /// <summary>
        /// Name of the field this one is defined as a reference to, or "".
        /// </summary>
        public string ReferenceField
        {
            get { return referenceField; }
        }

        /// <summary>
        /// The field this one refers to, or null when it is defined by itself.
        /// </summary>
        public Field GetReferencedField()
        {
            // No lookup when there is no reference or the field names itself, compared ignoring
            // case; for example name "CUSTNO" with referenceField "custno" returns null.
            if (referenceField.Length == 0 || string.Compare(referenceField, name, StringComparison.OrdinalIgnoreCase) == 0)
                return null;
            FieldSearchInfo info = new FieldSearchConstraint.NameIn(referenceField);
            // Asks for the referenced field to come back with its extended details.
            info.RetrieveExtended = true;
            return Daltavo.Util.Utility.First(((Schema)Parent).GetFields(info));
        }

        /// <summary>
        /// The server's help text of the field, one line per text line.
        /// </summary>
        public string GetHelpText()
        {
            // Looked up by the physical name rather than Name; a null line array yields "" instead
            // of throwing.
            string[] lines = Session.FieldDefinitionByIdentifier(PhysicalName).HelpText();
            return lines == null ? "" : string.Join(Environment.NewLine, lines);
        }

        /// <summary>
        /// A runtime field of the file for this repository field.
        /// </summary>
        public LorvaVel.Field ToDaltavoField(LorvaVel.File file)
        {
            switch (fieldType)
            {
                case FieldType.Packed:
                case FieldType.Signed:
                    // Packed and signed fields with no decimals and at most 9 digits become
                    // integer fields: length 9, decimals 0 gives IntegerField; length 10 or
                    // decimals 2 gives DecimalField. The cast gives both branches of the
                    // conditional a common type.
                    return decimals == 0 && length <= 9 ? (LorvaVel.Field)file.IntegerField(Name) : file.DecimalField(Name);
                case FieldType.Integer:
                    return file.IntegerField(Name);
                case FieldType.Float:
                    return file.DoubleField(Name);
                case FieldType.Boolean:
                    return file.BooleanField(Name);
                case FieldType.Binary:
                case FieldType.Varbinary:
                case FieldType.Blob:
                    return file.ByteField(Name);
                // Every other type, including Alpha, Date, Datetime and Time, becomes a string
                // field, unlike ToRuntimeDataType, which maps the date types to DateTime.
                default:
                    return file.StringField(Name);
            }
        }

        /// <summary>
        /// A runtime field of the file holding the given value (DBNull gives a null value).
        /// </summary>
        public LorvaVel.Field ToDaltavoField(LorvaVel.File file, object value)
        {
            LorvaVel.Field field = ToDaltavoField(file);
            // DBNull.Value is stored as null; any other value is assigned unchanged.
            field.Value = value == DBNull.Value ? null : value;
            return field;
        }

        /// <summary>
        /// The repository type of a runtime field type; null for a type the repository has no name for.
        /// </summary>
        public static FieldType? ConvertType(LorvaVel.FieldType type)
        {
            switch (type)
            {
                case LorvaVel.FieldType.Alpha: return FieldType.Alpha;
                case LorvaVel.FieldType.Packed: return FieldType.Packed;
                case LorvaVel.FieldType.Signed: return FieldType.Signed;
                case LorvaVel.FieldType.String: return FieldType.String;
                case LorvaVel.FieldType.Clob: return FieldType.Clob;
                case LorvaVel.FieldType.NChar: return FieldType.NChar;
                case LorvaVel.FieldType.NVarchar: return FieldType.NVarchar;
                case LorvaVel.FieldType.Integer: return FieldType.Integer;
                case LorvaVel.FieldType.Float: return FieldType.Float;
                case LorvaVel.FieldType.Boolean: return FieldType.Boolean;
                case LorvaVel.FieldType.Datetime: return FieldType.Datetime;
                case LorvaVel.FieldType.Time: return FieldType.Time;
                case LorvaVel.FieldType.Date: return FieldType.Date;
                case LorvaVel.FieldType.Binary: return FieldType.Binary;
                case LorvaVel.FieldType.Varbinary: return FieldType.Varbinary;
                case LorvaVel.FieldType.Blob: return FieldType.Blob;
                // Null for any runtime type without a case above.
                default: return null;
            }
        }

        /// <summary>
        /// The .NET data type that generated code uses for a field of the given type and size.
        /// </summary>
        public static LorvaVel.EntityModel.DataType ToRuntimeDataType(FieldType type, int length, int decimals)
        {
            switch (type)
            {
                case FieldType.Packed:
                case FieldType.Signed:
                    // Decimals or more than 18 digits need Decimal; otherwise the digit count
                    // picks the type: 1–4 gives Int16, 5–9 Int32, 10–18 Int64. For example length
                    // 12, decimals 0 gives Int64, while ToDaltavoField makes that field a
                    // DecimalField.
                    if (decimals > 0 || length > 18)
                        return LorvaVel.EntityModel.DataType.Decimal;
                    if (length <= 4)
                        return LorvaVel.EntityModel.DataType.Int16;
                    return length <= 9 ? LorvaVel.EntityModel.DataType.Int32 : LorvaVel.EntityModel.DataType.Int64;
                case FieldType.Integer:
                    // Length 4 or less gives Int32 and anything longer Int64; length 8, for
                    // example, gives Int64.
                    return length > 4 ? LorvaVel.EntityModel.DataType.Int64 : LorvaVel.EntityModel.DataType.Int32;
                case FieldType.Float:
                    return LorvaVel.EntityModel.DataType.Double;
                case FieldType.Datetime:
                case FieldType.Date:
                case FieldType.Time:
                    return LorvaVel.EntityModel.DataType.DateTime;
                case FieldType.Binary:
                case FieldType.Varbinary:
                case FieldType.Blob:
                    return LorvaVel.EntityModel.DataType.ByteArray;
                case FieldType.Boolean:
                    return LorvaVel.EntityModel.DataType.Boolean;
                default:
                    return LorvaVel.EntityModel.DataType.String;
            }
        }

        /// <summary>
        /// The runtime's name of a repository field type (the two enums share names and values).
        /// </summary>
        public static LorvaVel.EntityModel.FieldType ToRuntimeFieldType(FieldType type)
        {
            // Matches by member name, not numeric value; Enum.Parse throws ArgumentException when
            // the runtime enum lacks that name.
            return (LorvaVel.EntityModel.FieldType)Enum.Parse(typeof(LorvaVel.EntityModel.FieldType), type.ToString());
        }
    }

    /// <summary>
    /// The details of a field that LOSY56A returns on request: edit code, default value, label,
    /// column headings, keyboard shift and input attributes.
    /// </summary>
    internal class FieldExtendedInfo : SchemaObjectExtendedInfo
    {
        private readonly string editMask;
        private readonly string defaultValue;
        private readonly string label;
        private readonly string[] columnHeadings;
        private readonly char keyboardShift;
        private readonly int inputAttributes;

        public FieldExtendedInfo(string editCode, string defaultValue, string label, string columnHeading1, string columnHeading2,
            string columnHeading3, string keyboardShift, string inputAttributes)
        {
            // The edit code is stored under the name EditMask.
            this.editMask = (editCode ?? "").Trim();
            this.defaultValue = (defaultValue ?? "").Trim();
            this.label = (label ?? "").Trim();
            // Always three entries, with "" for each heading not given.
            this.columnHeadings = new[] { (columnHeading1 ?? "").Trim(), (columnHeading2 ?? "").Trim(), (columnHeading3 ?? "").Trim() };
            // Only the first character is kept; null or empty becomes a space.
            this.keyboardShift = string.IsNullOrEmpty(keyboardShift) ? ' ' : keyboardShift[0];
            this.inputAttributes = ParseInputAttributes(inputAttributes ?? "");
        }

        public string EditMask
        {
            get { return editMask; }
        }

        public string DefaultValue
        {
            get { return defaultValue; }
        }

        public string Label
        {
            get { return label; }
        }

        public string[] ColumnHeadings
        {
            get { return columnHeadings; }
        }

        public char KeyboardShift
        {
            get { return keyboardShift; }
        }

        /// <summary>
        /// The attributes as the flags of LorvaVel.EntityModel.InputAttributes.
        /// </summary>
        public int InputAttributes
        {
            get { return inputAttributes; }
        }

        /// <summary>
        /// Reads the four-character attribute codes the way the runtime's field synchronisation does.
        /// </summary>
        private static int ParseInputAttributes(string codes)
        {
            // The two spaces let a two-letter code at the end still match its padded form such as
            // "LC  ". Contains matches anywhere in the string, not only on four-character
            // boundaries. For example "ASQNLC" becomes "ASQNLC  ", which gives 1 for ASQN and 8
            // for LC, plus 16 because ME is absent, for 25 in all.
            codes += "  ";
            int flags = 0;
            if (codes.Contains("ASQN")) flags |= 1;     // AllowDbNull
            if (codes.Contains("SUNS")) flags |= 2;     // Unsigned
            if (codes.Contains("DUTC")) flags |= 4;     // DateTimeInUtc
            if (codes.Contains("LC  ")) flags |= 8;     // AllowLowercase
            // Inverted test: AllowNull is set unless "ME  " appears, so empty input ends up as 16.
            if (!codes.Contains("ME  ")) flags |= 16;   // AllowNull
            if (codes.Contains("MF  ")) flags |= 32;    // FullLengthFillCheck
            if (codes.Contains("VN  ")) flags |= 64;    // ShouldValidateName
            if (codes.Contains("AB  ")) flags |= 128;   // AllowBlanks
            if (codes.Contains("SUNI")) flags |= 256;   // Unicode
            return flags;
        }
    }
}
