using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using Daltavo.VisualStudio.ComponentModel.PersistentObjectFeatures;
using IDescription = Daltavo.VisualStudio.ComponentModel.PersistentObjectFeatures.IDescription;
using Daltavo.VisualStudio.Localizable;
using Daltavo.VisualStudio.SchemaModel;

namespace Daltavo.VisualStudio.ComponentModel.PersistentObjects
{
  /// <summary>Represents a column from a primary table</summary>
  [DataContract(Name = "Column")]
  internal class Column: PersistentObjectOfSchemaObject, IDisplayName, IDisplayClass, IProperties, IDescription, IMemberOfInspectableList
  {
    private static PropertyDescriptor FieldProperty =
      new PersistentObjectProperty(typeof(Column), "Field", Resources.DispColumnField, Resources.PropCategoryDaltavo, Resources.DescColumnField, PersistentObjectProperty.Behaviour.Default);

    /// <summary>
    /// Gets or sets the unique key of the field the current column is based on
    /// </summary>
    [DataMember(Name = "Field")]
    private readonly PersistentObjectReference<Field> field = new PersistentObjectReference<Field>();

    /// <summary>Gets the parent of the current object or derived.</summary>
    public Table Parent
    {
      // This is null when the column is not owned by a Table. IsKey, KeyOrder and the display name
      // dereference it without a check.
      get { return base.Parent as Table; }
    }

    /// <summary>
    /// Gets or sets the unique key of the field the current column is based on
    /// </summary>
    public Field Field
    {
      get { return field.Value; }
      set { field.Value = value; }
    }

    /// <summary>Gets or sets columntype</summary>
    [DataMember(Name = "ColumnType")]
    private ColumnType columnType;

    private static readonly PersistentObjectProperty ColumnTypeProperty = new PersistentObjectProperty(typeof(Column), "ColumnTypeText", Resources.DispTableColumnType, Resources.PropCategoryDaltavo, Resources.DescTableColumnType, PersistentObjectProperty.Behaviour.Default);

    /// <summary>Gets or sets column type for this column (Key or not)</summary>
    public ColumnType ColumnType
    {
      get { return columnType; }
      set { columnType = value; }
    }

    /// <summary>Gets or sets access type for this column (Read,Read/Write,Write)</summary>
    [DataMember(Name = "Access")]
    private ColumnAccess columnAccess;


    /// <summary>Gets or sets no conflict detection for this column</summary>
    [DataMember(Name = "NoConflict")]
    private bool noConflictDetection;

    private static readonly PersistentObjectProperty ColumnAccessProperty = new PersistentObjectProperty(typeof(Column), "ColumnAccess", Resources.DispTableColumnAccess, Resources.PropCategoryLocal, Resources.DescTableColumnAccess, PersistentObjectProperty.Behaviour.Editable);
    private static readonly PersistentObjectProperty NoConflictDetectionProperty = new PersistentObjectProperty(typeof(Column), "NoConflictDetection", Resources.DispTableNoConflictDetection, Resources.PropCategoryLocal, Resources.DescTableNoConflictDetection, PersistentObjectProperty.Behaviour.Editable);

    /// <summary>Gets or sets col access</summary>
    public ColumnAccess ColumnAccess
    {
      get { return columnAccess; }
      set { columnAccess = value; }
    }

    /// <summary>Gets or sets no conflict detection for this column</summary>
    public bool NoConflictDetection
    {
      get { return noConflictDetection; }
      set { noConflictDetection = value; }
    }

    private static readonly PersistentObjectProperty FieldTypeProperty = new PersistentObjectProperty(typeof(Column), "FieldType", Resources.DispFieldDataType, Resources.PropCategoryDaltavo, Resources.DescFieldDataType, PersistentObjectProperty.Behaviour.Default);

    /// <summary>Gets or sets the underlying fields data type</summary>
    public FieldType FieldType
    {
      get
      {
        // With no field yet, Alpha is reported so the property grid still shows a type.
        if (Field == null)
          return FieldType.Alpha;
        else
          return Field.FieldType;
      }
    }

    private static readonly PersistentObjectProperty FieldLengthProperty = new PersistentObjectProperty(typeof(Column), "FieldLength", Resources.DispFieldLength, Resources.PropCategoryDaltavo, Resources.DescFieldLength, PersistentObjectProperty.Behaviour.Default);
    /// <summary>Gets or sets the underlying fields length</summary>
    public int FieldLength
    {
      get
      {
        if (Field == null)
          return 0;
        else
          return Field.Length;
      }
    }

    private static readonly PersistentObjectProperty FieldDecimalsProperty = new PersistentObjectProperty(typeof(Column), "FieldDecimals", Resources.DispFieldDecimals, Resources.PropCategoryDaltavo, Resources.DescFieldDecimal, PersistentObjectProperty.Behaviour.Default);
    /// <summary>Gets or sets the underlying fields decimals</summary>
    public int FieldDecimals
    {
      get
      {
        if (Field == null)
          return 0;
        else
          return Field.Decimals;
      }
    }

    private static readonly PersistentObjectProperty FieldDefaultValueProperty = new PersistentObjectProperty(typeof(Column), "FieldDefaultValueDisplay", Resources.DispFieldDefaultValue, Resources.PropCategoryDaltavo, Resources.DescFieldDefaultValue, PersistentObjectProperty.Behaviour.Default);
    /// <summary>Gets or sets the underlying fields default value</summary>
    public string FieldDefaultValueDisplay
    {
      get
      {
        if (Field == null)
          return "";
        else
          return Field.DefaultValueDisplay;
      }
    }

    private static readonly PersistentObjectProperty FieldEditMaskProperty = new PersistentObjectProperty(typeof(Column), "FieldEditMask", Resources.DispFieldEditMask, Resources.PropCategoryDaltavo, Resources.DescFieldEditMask, PersistentObjectProperty.Behaviour.Default);
    /// <summary>Gets or sets the underlying fields edit mask</summary>
    public string FieldEditMask
    {
      get
      {
        if (Field == null)
          return "";
        else
          return Field.EditMask;
      }
    }

    private static readonly PersistentObjectProperty FieldNumDataTypeProperty = new PersistentObjectProperty(typeof(Column), "FieldNumDataType", Resources.DispColumnDataType, Resources.PropCategoryLocal, Resources.DescColumnDataType, PersistentObjectProperty.Behaviour.Editable);
    /// <summary>Gets or sets the underlying fields number type</summary>
    public NumericDataType FieldNumDataType
    {
      get
      {
        if (Field == null)
          return NumericDataType.Default;
        else
          return Field.NumDataType;
      }
      set
      {
        // When there is no field to hold the value, setting it is ignored without any error.
        if (Field != null)
        {
          Field.NumDataType = value;
        }
      }
    }

    /// <summary>
    /// Whether <see cref="Field"/> is a key field in the parent table object
    /// </summary>
    public bool IsKey
    {
      get
      {
        return Parent.KeyColumns.Find(this) != null;
      }
    }

    /// <summary>
    /// Whether the current column has a key against a particular table
    /// </summary>
    /// <param name="parent">Table to check for ownership of key by current column</param>
    /// <returns>True if the table <paramref name="parent"/> has a primary key that includes the current column</returns>
    public bool IsKeyOf(TableBase parent)
    {
      return parent.KeyColumns.Find(this) != null;
    }

    /// <summary>
    /// Order in the table primary key relative to any other columns in the table key
    /// </summary>
    public int KeyOrder
    {
      get
      {
        int result = -1;
        // KeyOrder is -1 when the column is not part of the parent table's key.
        KeyColumn kc = Parent.KeyColumns.Find(this);
        if (kc != null)
          result = kc.KeyOrder;

        return result;
      }
    }

    /// <summary>
    /// Helper for column type text which includes key primary index information and just column type
    /// </summary>
    public string ColumnTypeText
    {
      get
      {
        string result = ColumnType.ToString();
        if (IsKey)
        {
          // Key order is zero-based, so the first key column is shown as "Key 1". Key columns show
          // this text in place of the column type.
          result = "Key " + (KeyOrder + 1).ToString();
        }

        return result;
      }
    }

    /// <summary>
    /// Read LorvaVel <see cref="SchemaModel.SchemaObject"/> and copy data from it required by the current object
    /// </summary>
    /// <param name="obj">Schema object to copy data from</param>
    /// <param name="options">List of resources and schema to copy the data from obj</param>
    /// <remarks>Schema data and resource data are partitioned in case we want to read sections independantly in future. Callers should set both</remarks>
    protected override void Read(SchemaObject obj, ReadSchemaOptions options)
    {
      base.Read(obj, options);
      if (obj is SchemaModel.Column)
      {
        SchemaModel.Column schemaColumn = (SchemaModel.Column)obj;
        // Field is assigned before Refresh so that the document's Field object is the one filled
        // from the schema field.
        if (options.Schema)
        {
          Field = Document.Get<Field>(schemaColumn.Field);
          ColumnType = schemaColumn.ColumnType;
          Document.Refresh(Field, schemaColumn.Field, options);
        }
      }
    }

    string IDisplayName.Value
    {
      // The display name is qualified by the table, for example "ORDERS.CUSTNO".
      get { return Parent.LocalName + "." + LocalName; }
    }

    string IDisplayClass.Value
    {
      get { return Resources.DispColumn; }
    }

    /// <summary>Gets properties that can be used in the user interface</summary>
    PropertyDescriptor[] IProperties.Properties
    {
      get
      {
        PropertyDescriptor[] props
          = new PropertyDescriptor[] {
        LocalNameProperty,
        FieldProperty,
        ColumnTypeProperty,
        ColumnAccessProperty,
        NoConflictDetectionProperty,
        PersistentObject.DescriptionProperty,
        FieldTypeProperty,
        FieldLengthProperty,
        FieldDecimalsProperty,
        FieldDefaultValueProperty,
        FieldEditMaskProperty
        };

        // The numeric data type is only offered when the underlying field is numeric, and it is
        // appended last.
        if (Field != null && Field.IsNumberDataType)
        {
          Array.Resize(ref props, props.Length + 1);
          props[props.Length - 1] = FieldNumDataTypeProperty;
        }

        return props;
      }
    }

    string IDescription.Description
    {
      get
      {
        string result = "";
        if (Field != null)
          result = Field.Description;

        return result;
      }
    }
  }
}
