using System.ComponentModel;
using System.Runtime.Serialization;
using Daltavo.VisualStudio.ComponentModel.PersistentObjectFeatures;
using Daltavo.VisualStudio.Localizable;
using Daltavo.VisualStudio.SchemaModel;

namespace Daltavo.VisualStudio.ComponentModel.PersistentObjects
{
  /// <summary>
  /// Represents a data queue object that can be used in workstation only Daltavo transactions
  /// </summary>
  [DataContract(Name = "DQ")]
  internal class IbmDataQueue : PersistentObject, IDisplayClass, IProperties, IHasLogicalName, IMemberOfInspectableList
  {
    /// <summary>
    /// MaxLength is declared Editable, and nothing here checks its range. A new queue starts with a
    /// length of 1.
    /// </summary>
    private static PropertyDescriptor MaxLengthProperty = new PersistentObjectProperty(typeof(IbmDataQueue), "MaxLength", Resources.DispDataQueueMaxLength, Resources.PropCategoryIbm, Resources.DescDtaQMaxLength, PersistentObjectProperty.Behaviour.Editable);

    /// <summary>Logical Name Pre-LorvaVel Name</summary>
    [DataMember(Name = "Name")]
    private string logicalName = "";

    /// <summary>
    /// Gets or sets the name of the object which may have a local daltavo name and an alternate logical name
    /// </summary>
    public string LogicalName
    {
      get { return logicalName; }
      set { logicalName = value; }
    }

    /// <summary>Max Length Pre-LorvaVel Length</summary>
    [DataMember(Name = "Length")]
    private int maxLength = 1;

    /// <summary>
    /// Gets or sets the maximum length of the data in the queue
    /// </summary>
    public int MaxLength
    {
      get { return maxLength; }
      set { maxLength = value; }
    }

    string IDisplayClass.Value
    {
      get { return Resources.DispDataQueue; }
    }

    /// <summary>
    /// Gets properties that can be used in the user interface.
    /// </summary>
    PropertyDescriptor[] IProperties.Properties
    {
      get
      {
        // The queue shows IbmObjectNameProperty in place of LogicalNameProperty, so its logical
        // name is edited under that descriptor.
        PropertyDescriptor[] props
          = new PropertyDescriptor[] {
        LocalNameProperty,
        IbmObjectNameProperty,
        MaxLengthProperty
      };

        return props;
      }
    }
  }
}
