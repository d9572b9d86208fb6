/*
 * Models a view in the designer document, built on a referenced base Table and its own key
 * columns. Unlike Table, whether its key is unique is a stored, editable flag. Read links the view
 * to the designer Table that matches the server view's base table, refreshes that table, and then
 * refreshes the view's key columns.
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
 [DataContract(Name = "View")]
 class View : TableBase
 , IDisplayClass
 , IProperties
 , IMemberOfInspectableList
 {
  /// <summary>
  /// Stored under the short name uq; HasUniqueKey returns it directly.
  /// </summary>
  [DataMember(Name = "uq")]
  bool isKeyUnique;

  [DataMember(Name = "BaseTable")]
  readonly PersistentObjectReference<Table> baseTable = new PersistentObjectReference<Table>();

  static PropertyDescriptor HasUniqueKeyProperty = new PersistentObjectProperty(
   typeof(View),
   "IsKeyUnique",
   Daltavo.VisualStudio.Localizable.Resources.DispTableHasUniqueKey,
   Daltavo.VisualStudio.Localizable.Resources.PropCategoryDaltavo,
   Daltavo.VisualStudio.Localizable.Resources.DescTableHasUniqueKey,
   PersistentObjectProperty.Behaviour.Editable
   );

  static PropertyDescriptor BaseTableProperty = new PersistentObjectProperty(
   typeof(View),
   "BaseTable",
   Daltavo.VisualStudio.Localizable.Resources.DispLogicalTableBaseTable,
   Daltavo.VisualStudio.Localizable.Resources.PropCategoryDaltavo,
   Daltavo.VisualStudio.Localizable.Resources.DescTablePhysicalTable,
   PersistentObjectProperty.Behaviour.Default
   );

  public Table BaseTable
  {
   get
   {
    return this.baseTable.Value;
   }
   set
   {
    this.baseTable.Value = value;
   }
  }

  public bool IsKeyUnique
  {
   get
   {
    return this.isKeyUnique;
   }

   set
   {
    this.isKeyUnique = value;
   }
  }

  public override bool HasUniqueKey
  {
   get
   {
    return this.IsKeyUnique;
   }
  }

  /// <summary>
  /// Same lookup as Table.GetObject, except that it passes null instead of a library name to
  /// TableRef.
  /// </summary>
  protected override SchemaObject GetObject(Server server)
  {
   SchemaObject result = null;
   var designerSchema = this.GetAncestor<Schema>();
   if (designerSchema != null)
   {
    var schema = server.GetSchema(designerSchema.LogicalName);
    if (schema != null)
    {
     var tableRef = new TableRef(DaltavoName, null);
     var searchConstraint = new TableSearchConstraint.NameIn(true, new TableRef[] { tableRef });
     result = Utility.First(schema.GetTables(searchConstraint));
    }
   }
   return result;
  }

  protected override void Read(SchemaObject obj, ReadSchemaOptions options)
  {
   base.Read(obj, options);
   var baseObj = obj as Daltavo.VisualStudio.SchemaModel.TableBase;
   if (baseObj == null)
    return;

   // With schema reading enabled, the server object is cast to a server View, so it must be one at
   // this point.
   if (options.Schema)
   {
    var info = (Daltavo.VisualStudio.SchemaModel.View)baseObj;
    // The as cast yields null when the base table is not a server Table, and that value is passed
    // on to Document.Get and Refresh.
    var tableInfo = info.BaseTable as Daltavo.VisualStudio.SchemaModel.Table;

    if (options.Schema)
    {
     this.BaseTable = this.Document.Get<Table>(tableInfo);
    }
    // BaseTable is assigned first because this refresh works on the newly linked designer table,
    // bringing it up to date with the server's base table.
    this.Document.Refresh(this.BaseTable, (SchemaObject)tableInfo, options);

    // Key columns come from the view itself, not from the base table.
    this.Document.RefreshCollection(this.KeyColumns, baseObj.GetKeyColumns(), true, options);
   }
  }

  string IDisplayClass.Value
  {
   get
   {
    return Daltavo.VisualStudio.Localizable.Resources.DispView;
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
     BaseTableProperty,
     PersistentObject.DescriptionProperty,
     ListNameProperty 
    };
    return properties;
   }
  }
 }
}
