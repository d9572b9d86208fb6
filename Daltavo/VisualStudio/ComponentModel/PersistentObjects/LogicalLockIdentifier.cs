using System.ComponentModel;
using System.Runtime.Serialization;
using Daltavo.VisualStudio.ComponentModel.PersistentObjectFeatures;
using Daltavo.VisualStudio.Localizable;
using Daltavo.VisualStudio.SchemaModel;

namespace Daltavo.VisualStudio.ComponentModel.PersistentObjects
{
  /// <summary>Represents an identifier is a logical unit of record locking.</summary>
  [DataContract(Name = "LLockId")]
  internal class LogicalLockIdentifier: PersistentObject, IDisplayClass, IProperties
    {
      /// <summary>
      /// Gets or sets the DataType property
      /// </summary>
      [DataMember(Name = "DataType")]
      private LogicalLockIdentifierDataType dataType;

      /// <summary>
      /// Gets or sets the DataType property
      /// </summary>
      public LogicalLockIdentifierDataType DataType
      {
        get { return dataType; }
        set { dataType = value; }
      }

      string IDisplayClass.Value
      {
        get { return Resources.DispLogicalLockIdentifier; }
      }

      /// <summary>
      /// This is marked Editable, so the identifier's data type can be changed in the property
      /// grid.
      /// </summary>
      private static readonly PropertyDescriptor DataTypeProperty = new PersistentObjectProperty(typeof(LogicalLockIdentifier), "DataType", Resources.DispLogicalLockIdentifierType, Resources.PropCategoryDaltavo, Resources.DescLLockIDDataType, PersistentObjectProperty.Behaviour.Editable);

      /// <summary>
      /// Gets the properties that can be displayed in a user interface
      /// </summary>
      PropertyDescriptor[] IProperties.Properties
      {
        get
        {
          // An identifier has no logical name, so only the local name and the data type are shown.
          PropertyDescriptor[] props 
            = new PropertyDescriptor[] { 
              LocalNameProperty,
              DataTypeProperty
            };

          return props;
        }
      }
    }
}
