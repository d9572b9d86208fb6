/*
 * Holds what tables and views share: key columns, a plural list name and a description. It also
 * sets the uniqueness rule for local names across TableBase and Function objects. Read fills the
 * description from the server object when the options ask for the schema.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using Daltavo.VisualStudio.ComponentModel.PersistentObjectFeatures;
using IDescription = Daltavo.VisualStudio.ComponentModel.PersistentObjectFeatures.IDescription;
using Daltavo.VisualStudio.Localizable;
using Daltavo.VisualStudio.SchemaModel;
using SchemaObject = Daltavo.VisualStudio.SchemaModel.SchemaObject;

namespace Daltavo.VisualStudio.ComponentModel.PersistentObjects
{
 [DataContract]
 abstract class TableBase : PersistentObjectOfSchemaObject
 , IDescription
 {
  protected TableBase()
  {
  }

  [DataMember(Name = "KeyColumns")]
  readonly KeyColumnCollection keyColumns = new KeyColumnCollection();

  [DataMember(Name = "ListName")]
  string listName = "";

  [DataMember(Name = "Desc")]
  string description = "";

  protected static PropertyDescriptor ListNameProperty = new PersistentObjectProperty(
   typeof(TableBase),
   "ListName",
   Daltavo.VisualStudio.Localizable.Resources.DispPluralName,
   Daltavo.VisualStudio.Localizable.Resources.PropCategoryLocal,
   Daltavo.VisualStudio.Localizable.Resources.DescPluralRowName,
   PersistentObjectProperty.Behaviour.Editable
   );

  /// <summary>
  /// Null when the parent is not a Schema.
  /// </summary>
  public Schema Parent
  {
   get
   {
    return (base.Parent as Schema);
   }
  }

  public KeyColumnCollection KeyColumns
  {
   get
   {
    return this.keyColumns;
   }
  }

  public string ListName
  {
   get
   {
    return this.listName;
   }

   set
   {
    this.listName = value;
   }
  }

  /// <summary>
  /// Never returns null; a null stored description reads as an empty string.
  /// </summary>
  public string Description
  {
   get
   {
    return (this.description ?? "");
   }

   set
   {
    this.description = value;
   }
  }

  public abstract bool HasUniqueKey { get; }

  /// <summary>
  /// Local names are checked for uniqueness within objects of the types TableBase and Function, not
  /// within one type alone.
  /// </summary>
  protected override PersistentObjectProperty.ValueUniquenessConstraint LocalNameUniquenessConstraint
  {
   get
   {
    return (PersistentObjectProperty.ValueUniquenessConstraint.WithinObjectsOfSpecificType(new Type[] { typeof(TableBase), typeof(Function) }));
   }
  }

  /// <summary>
  /// Only KeyColumn children have a default collection here; Table uses this as its fallback.
  /// </summary>
  public override PersistentObjectCollection GetDefaultCollectionFor(PersistentObject child)
  {
   if (child is KeyColumn)
    return (this.KeyColumns);
   else
    return null;
  }

  protected override void Read(SchemaObject obj, ReadSchemaOptions options)
  {
   base.Read(obj, options);

   var tableInfo = obj as Daltavo.VisualStudio.SchemaModel.TableBase;
   if (tableInfo == null)
    return;

   // The description is overwritten only when the schema is read.
   if (options.Schema)
   {
    this.description = tableInfo.Description;
   }
  }
 }
}
