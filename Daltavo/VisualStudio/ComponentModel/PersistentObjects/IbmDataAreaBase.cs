using System.ComponentModel;
using System.Runtime.Serialization;
using Daltavo.VisualStudio.ComponentModel.PersistentObjectFeatures;
using Daltavo.VisualStudio.Localizable;
using Daltavo.VisualStudio.SchemaModel;

namespace Daltavo.VisualStudio.ComponentModel.PersistentObjects
{
  /// <summary>
  /// Represents common attributes of a data area or data queue object that can be used in workstation only Daltavo transactions
  /// </summary>
  [DataContract]
  internal class IbmDataAreaBase : PersistentObject, IMemberOfInspectableList, IHasLogicalName
  {
    /// <summary>
    /// This is declared protected so derived data area types can put it in their own property
    /// lists. It reads the virtual Type property.
    /// </summary>
    protected static PropertyDescriptor TypeProperty = new PersistentObjectProperty(typeof(IbmDataAreaBase), "Type", Resources.DispDataAreaType, Resources.PropCategoryIbm, Resources.DescDtaType, PersistentObjectProperty.Behaviour.Default);
    protected static PropertyDescriptor LibraryProperty = new PersistentObjectProperty(typeof(IbmDataAreaBase), "Library", Resources.DispDataAreaLibrary, Resources.PropCategoryIbm, Resources.DescDtaLibrary, PersistentObjectProperty.Behaviour.Editable);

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

    /// <summary>Library gets library for this data area</summary>
    [DataMember(Name = "Lib")]
    private string library = "";

    /// <summary>
    /// Gets or sets the library for this data area
    /// </summary>
    public string Library
    {
      get { return library; }
      set { library = value; }
    }

    public virtual string Type
    {
      // The base type reports an empty type, and derived classes override this to name their own
      // kind.
      get { return ""; }
    }
  }
}
