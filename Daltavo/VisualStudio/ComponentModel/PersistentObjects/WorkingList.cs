/*
 * Models a working list in the designer document as a collection of working-list fields plus a
 * maximum item count, both stored with the document. New WorkingListField children go into Fields.
 * The property grid shows the local name, the logical name and the editable maximum.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using Daltavo.VisualStudio.ComponentModel.PersistentObjectFeatures;
using Daltavo.VisualStudio.Localizable;
using Daltavo.VisualStudio.SchemaModel;
using SchemaObject = Daltavo.VisualStudio.SchemaModel.SchemaObject;

namespace Daltavo.VisualStudio.ComponentModel.PersistentObjects
{
 [DataContract(Name = "WorkingList")]
 class WorkingList : PersistentObjectOfSchemaObject
 , IDisplayClass
 , IProperties
 {
  [DataMember(Name = "Fields")]
  readonly PersistentObjectCollection<WorkingListField> fields = new PersistentObjectCollection<WorkingListField>();

  /// <summary>
  /// Zero for a new list; editable through MaxItemCountProperty.
  /// </summary>
  [DataMember(Name = "Max")]
  int maxItemCount;

  static readonly PersistentObjectProperty MaxItemCountProperty = new PersistentObjectProperty(
   typeof(WorkingList),
   "MaxItemCount",
   Daltavo.VisualStudio.Localizable.Resources.DispFunctionWorkingListMaxItem,
   Daltavo.VisualStudio.Localizable.Resources.PropCategoryDaltavo,
   Daltavo.VisualStudio.Localizable.Resources.DescFunctionWorkingListMax,
   PersistentObjectProperty.Behaviour.Editable
   );

  public PersistentObjectCollection<WorkingListField> Fields
  {
   get
   {
    return this.fields;
   }
  }

  public int MaxItemCount
  {
   get
   {
    return maxItemCount;
   }
   set
   {
    this.maxItemCount = value;
   }
  }

  /// <summary>
  /// Any child other than a WorkingListField gets no default collection, signalled by null.
  /// </summary>
  public override PersistentObjectCollection GetDefaultCollectionFor(PersistentObject child)
  {
   if (child is WorkingListField)
    return (this.Fields);
   else
    return null;
  }

  string IDisplayClass.Value
  {
   get
   {
    return Daltavo.VisualStudio.Localizable.Resources.DispWorkingList;
   }
  }

  /// <summary>
  /// Returns a new array on each call, ordered local name, logical name, then maximum item count.
  /// </summary>
  PropertyDescriptor[] IProperties.Properties
  {
   get
   {
    var properties = new PropertyDescriptor[]
    {
     LocalNameProperty, 
     LogicalNameProperty,
     MaxItemCountProperty, 
    };
    return properties;
   }
  }
 }
}
