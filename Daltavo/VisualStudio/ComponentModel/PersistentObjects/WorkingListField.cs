/*
 * Models one entry of a working list. The entry refers to a Field through a stored
 * PersistentObjectReference and shows its name qualified by the parent's local name.
 */
using System.Windows.Forms;
using System.Runtime.Serialization;
using System.ComponentModel;
using Daltavo.VisualStudio.ComponentModel.PersistentObjectFeatures;
using Daltavo.VisualStudio.Localizable;

namespace Daltavo.VisualStudio.ComponentModel.PersistentObjects
{
 [DataContract(Name = "WorkingListField")]
 class WorkingListField : PersistentObject
 , IDisplayName
 , IDisplayClass
 , IProperties
 {
  /// <summary>
  /// Holds the reference rather than the Field itself; the Field property reads and writes its
  /// Value.
  /// </summary>
  [DataMember(Name = "Field")]
  PersistentObjectReference<Field> field = new PersistentObjectReference<Field>();

  static readonly PersistentObjectProperty FieldProperty = new PersistentObjectProperty(
   typeof(WorkingListField),
   "Field",
   Daltavo.VisualStudio.Localizable.Resources.DispWorkingListColumnField,
   Daltavo.VisualStudio.Localizable.Resources.PropCategoryDaltavo,
   Daltavo.VisualStudio.Localizable.Resources.DescWListColField,
   PersistentObjectProperty.Behaviour.Default
   );

  public Field Field
  {
   get
   {
    return this.field.Value;
   }
   set
   {
    this.field.Value = value;
   }
  }

  /// <summary>
  /// Joins the parent's local name and this entry's with a dot; for example parent Orders and entry
  /// Qty give Orders.Qty.
  /// </summary>
  string IDisplayName.Value
  {
   get
   {
    return Parent.LocalName + "." + LocalName;
   }
  }

  string IDisplayClass.Value
  {
   get
   {
    return Daltavo.VisualStudio.Localizable.Resources.DispWorkingListColumn;
   }
  }

  PropertyDescriptor[] IProperties.Properties
  {
   get
   {
    var properties = new PersistentObjectProperty[]
    {
     LocalNameProperty, 
     FieldProperty,
    };
    return properties;
   }
  }
 }
}
