using System.ComponentModel;
using System.Runtime.Serialization;
using Daltavo.VisualStudio.ComponentModel.PersistentObjectFeatures;
using Daltavo.VisualStudio.Localizable;
using Daltavo.VisualStudio.SchemaModel;

namespace Daltavo.VisualStudio.ComponentModel.PersistentObjects
{
  /// <summary>
  /// Represents a lock grouping to prevent concurrent users from updating the same record
  /// simulaneously
  /// </summary>
  [DataContract(Name = "LLock")]
  internal class LogicalLock : PersistentObject, IDisplayClass, IProperties, IHasLogicalName, IMemberOfInspectableList
  {
    /// <summary>
    /// The logical name of the current object which locks are identified in database.
    /// Pre-LorvaVel Locks were called names and were identified by callers
    /// </summary>
    [DataMember(Name = "Name")]
    private string logicalName = "";

    /// <summary>
    /// Gets or sets the Logical name
    /// </summary>
    public string LogicalName
    {
      get { return logicalName; }
      set { logicalName = value; }
    }

    /// <summary>
    /// Gets or sets the persistence concurrency lifetime. TRUE = <see cref="Daltavo.VisualStudio.SchemaModel.LockDuration.Committed"/>
    /// </summary>
    [DataMember(Name = "Persistent")]
    private bool isPersistent;

    /// <summary>
    /// Gets the IsPersistent property
    /// </summary>
    public bool IsPersistent
    {
      get { return isPersistent; }
      set { isPersistent = value; }
    }

    /// <summary>
    /// Gets the collection of identifiers which comprise the lock
    /// </summary>
    [DataMember(Name = "Ids")]
    private readonly PersistentObjectCollection<LogicalLockIdentifier> identifiers = new PersistentObjectCollection<LogicalLockIdentifier>();

    /// <summary>
    /// Gets the collection of identifiers (tables) which comprise the lock
    /// </summary>
    public PersistentObjectCollection<LogicalLockIdentifier> Identifiers
    {
      get { return identifiers; }
    }

    /// <summary>
    /// Gets the appropriate collection for a child object type
    /// </summary>
    /// <param name="child">Object that will have a relationship with current object</param>
    /// <returns>Collection to put the child into</returns>
    public override PersistentObjectCollection GetDefaultCollectionFor(PersistentObject child)
    {
      PersistentObjectCollection result = null;
      // Only LogicalLockIdentifier children have a home. Any other child type gets null, so the
      // caller must deal with having no collection.
      if (child is LogicalLockIdentifier)
        result = Identifiers;

      return result;
    }

    string IDisplayClass.Value
    {
      get { return Resources.DispLogicalLock; }
    }

    /// <summary>
    /// This is shown in the same grid as the name properties and is marked editable.
    /// </summary>
    private static readonly PropertyDescriptor IsPersistentProperty = new PersistentObjectProperty(typeof(LogicalLock), "IsPersistent", Resources.DispLogicalLockIsPersistent, Resources.PropCategoryDaltavo, Resources.DescLLockIsPersistent, PersistentObjectProperty.Behaviour.Editable);

    /// <summary>
    /// Gets the properties that can be displayed in a user interface
    /// </summary>
    PropertyDescriptor[] IProperties.Properties
    {
      get
      {
        PropertyDescriptor[] props 
          = new PropertyDescriptor[] { 
              LocalNameProperty,
              LogicalNameProperty,
              IsPersistentProperty
            };

        return props;
      }
    }
  }
}
