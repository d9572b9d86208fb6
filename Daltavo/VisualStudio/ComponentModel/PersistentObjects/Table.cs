/*
 * Models a physical table in the designer document: its columns, relationships, inherited key
 * columns, a row-number flag and a library name. GetObject finds the matching table on a server
 * through the enclosing Schema. Read copies the library name, columns and key columns from that
 * server object, plus relationships when some already exist. HasUniqueKey is computed from the key
 * columns rather than stored.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using Daltavo.Util;
using Daltavo.VisualStudio.ComponentModel.PersistentObjectFeatures;
using Daltavo.VisualStudio.Localizable;
using Daltavo.VisualStudio.SchemaModel;
using SchemaObject = Daltavo.VisualStudio.SchemaModel.SchemaObject;

namespace Daltavo.VisualStudio.ComponentModel.PersistentObjects
{
 [DataContract(Name = "Table")]
 class Table : TableBase
 , IDisplayClass
 , IProperties
 , IMemberOfInspectableList
 {
  [DataMember(Name = "Columns")]
  readonly PersistentObjectCollection<Column> columns = new PersistentObjectCollection<Column>();

  [DataMember(Name = "Relationships")]
  readonly PersistentObjectCollection<Relationship> relationships = new PersistentObjectCollection<Relationship>();

  /// <summary>
  /// Stored as HasRRN and true for a new table; editable through HasRRNProperty.
  /// </summary>
  [DataMember(Name = "HasRRN")]
  bool hasRRN = true;

  /// <summary>
  /// Filled from the server's physical library name when Read runs with schema reading enabled, and
  /// used by GetObject to narrow the lookup.
  /// </summary>
  [DataMember(Name = "Lib")]
  string libraryName = "";

  /// <summary>
  /// Describes HasUniqueKey, which has only a getter here, with Default behaviour rather than
  /// Editable.
  /// </summary>
  static PropertyDescriptor HasUniqueKeyProperty = new PersistentObjectProperty(
   typeof(Table),
   "HasUniqueKey",
   Daltavo.VisualStudio.Localizable.Resources.DispTableHasUniqueKey,
   Daltavo.VisualStudio.Localizable.Resources.PropCategoryDaltavo,
   Daltavo.VisualStudio.Localizable.Resources.DescTableHasUniqueKey,
   PersistentObjectProperty.Behaviour.Default
   );

  static PropertyDescriptor HasRRNProperty = new PersistentObjectProperty(
   typeof(Table),
   "HasRRN",
   Daltavo.VisualStudio.Localizable.Resources.DispTableHasRRN,
   Daltavo.VisualStudio.Localizable.Resources.PropCategoryDaltavo,
   Daltavo.VisualStudio.Localizable.Resources.DescTableHasRRNColumn,
   PersistentObjectProperty.Behaviour.Editable
   );

  static PropertyDescriptor LibraryNameProperty = new PersistentObjectProperty(
   typeof(Table),
   "LibraryName",
   Daltavo.VisualStudio.Localizable.Resources.DispTableLibraryName,
   Daltavo.VisualStudio.Localizable.Resources.PropCategoryDaltavo,
   Daltavo.VisualStudio.Localizable.Resources.DescTableLibraryName,
   PersistentObjectProperty.Behaviour.Default
   );

  public PersistentObjectCollection<Column> Columns
  {
   get
   {
    return this.columns;
   }
  }

  public PersistentObjectCollection<Relationship> Relationships
  {
   get
   {
    return this.relationships;
   }
  }

  public bool HasRRN
  {
   get
   {
    return this.hasRRN;
   }
   set
   {
    this.hasRRN = value;
   }
  }

  public string LibraryName
  {
   get
   {
    return this.libraryName;
   }
   set
   {
    this.libraryName = value;
   }
  }

  /// <summary>
  /// True as soon as one key column exists; for example a table with key columns A and B reports
  /// true, and one with none reports false.
  /// </summary>
  public override bool HasUniqueKey
  {
   get
   {
    return this.KeyColumns.Count > 0;
   }
  }

  /// <summary>
  /// Returns null when the table has no Schema ancestor or the server has no schema under that
  /// ancestor's LogicalName. Otherwise it searches that schema for DaltavoName in LibraryName and
  /// takes the first result.
  /// </summary>
  protected override SchemaModel.SchemaObject GetObject(SchemaModel.Server server)
  {
   SchemaModel.SchemaObject result = null;
   var designerSchema = this.GetAncestor<Schema>();
   if (designerSchema != null)
   {
    var schema = server.GetSchema(designerSchema.LogicalName);
    if (schema != null)
    {
     var tableRef = new TableRef(DaltavoName, LibraryName);
     var searchConstraint = new TableSearchConstraint.NameIn(true, new TableRef[] { tableRef });
     result = Utility.First(schema.GetTables(searchConstraint));
    }
   }
   return result;
  }

  protected override void Read(SchemaObject obj, ReadSchemaOptions options)
  {
   base.Read(obj, options);
   var info = obj as Daltavo.VisualStudio.SchemaModel.Table;
   if (info == null)
    return;

   // Nothing below runs unless the options ask for the schema, so a read without it only changes
   // what the base classes read.
   if (options.Schema)
   {
    this.libraryName = info.LibraryPhysicalName;
    var columnInfos = info.GetColumns(ColumnSearchConstraint.None);
    var keyColumnInfos = info.GetKeyColumns();
    // Null entries are dropped before refreshing. Key columns also need a BaseColumn, so a key
    // column without one is left out of KeyColumns.
    columnInfos = Utility.Filter(columnInfos, c => c != null);
    keyColumnInfos = Utility.Filter(keyColumnInfos, c => c != null && c.BaseColumn != null);

    Document.RefreshCollection(this.Columns, columnInfos, true, options);
    Document.RefreshCollection(this.KeyColumns, keyColumnInfos, true, options);

    // Relationships are refreshed only when the table already holds some, and with false instead
    // of true. A table with no relationships still has none after a read.
    if (this.Relationships.Count > 0)
    {
     Document.RefreshCollection(this.Relationships, info.GetRelationships(RelationshipSearchConstraint.None), false, options);
    }
   }
  }

  /// <summary>
  /// Columns and relationships go to their own collections; anything else falls back to TableBase,
  /// which handles key columns and otherwise returns null.
  /// </summary>
  public override PersistentObjectCollection GetDefaultCollectionFor(PersistentObject child)
  {
   var collection = default(PersistentObjectCollection);
   if (child is Column)
    collection = this.Columns;
   else if (child is Relationship)
    collection = this.Relationships;
   else
    collection = base.GetDefaultCollectionFor(child);
   return collection;
  }

  string IDisplayClass.Value
  {
   get
   {
    return Daltavo.VisualStudio.Localizable.Resources.DispTable;
   }
  }

  PropertyDescriptor[] IProperties.Properties
  {
   get
   {
    var properties = new PropertyDescriptor[]
    {
     LocalNameProperty, 
     LogicalNameProperty, 
     HasUniqueKeyProperty, 
     HasRRNProperty,
     ListNameProperty, 
     PersistentObject.DescriptionProperty,
     LibraryNameProperty,
    };
    return properties;
   }
  }
 }
}
