using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using Daltavo.VisualStudio.ComponentModel.PersistentObjectFeatures;
using Daltavo.VisualStudio.SchemaModel;

namespace Daltavo.VisualStudio.ComponentModel
{
  /// <summary>
  /// Represents an object with a local name and a logical name
  /// Also performs basic lookup and copying of data between schema objects corresponding to standard schema object methods in LorvaVel
  /// </summary>
  [DataContract]
  [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification="Generated code")]
  abstract class PersistentObjectOfSchemaObject: PersistentObject, IHasSchemaObjectPeer, IHasLogicalName, IProperties
  {
    /// <summary>
    /// Key
    /// A key is the physical locatio of this object across all schemas in the designer
    /// Any multiple schemas that contain the same key imply the same schema object eg. field FIELD1 may occur in 3 schematables
    /// that are all physically the same field
    /// </summary>
    [DataMember(Name = "Key")]
    private string uniqueKey;

    /// <summary>
    /// Read the LorvaVel <see cref="SchemaObject"/> and copy data from it required by the current object
    /// </summary>
    /// <param name="schemaObject">The schema object used to copy data from</param>
    /// <param name="options">Options that configure what is read from the schema</param>
    protected virtual void Read(SchemaObject schemaObject, ReadSchemaOptions options)
    {
      // Both name interfaces are checked on their own, so a schema object may supply a physical
      // name, an alternate name, both or neither. A name it does not supply keeps its current
      // value rather than being cleared.
      if (schemaObject is IDaltavoName)
        DaltavoName = ((IDaltavoName)schemaObject).PhysicalName;
      if (schemaObject is ILogicalName)
        LogicalName = ((ILogicalName)schemaObject).AlternateName;
    }

    /// <summary>
    /// Gets a schema object based on all the information we have in this object and the specified schema
    /// </summary>
    /// <param name="obj">The schema that contains the object</param>
    /// <returns>The schema object if found or null</returns>
    protected virtual SchemaObject GetObject(Server obj)
    {
      // The base class cannot locate its peer and always returns null, so every subclass that
      // needs a schema lookup must override this.
      return null;
    }

    /// <summary>Return the current language from a schema object</summary>
    /// <param name="obj">Schema object to retrieve the current language from</param>
    /// <returns>Language of the schema</returns>
    protected string GetCurrentLanguage(SchemaObject obj)
    {
      // This assumes obj sits beneath a Schema whose Server is set; otherwise the next line throws
      // a NullReferenceException instead of returning a default language.
      var schema = obj.GetAncestor<Schema>();
      return schema.Server.Language;
    }

    /// <summary>
    /// UniqueKey
    /// A key is the physical locatio of this object across all schemas in the designer
    /// Any multiple schemas that contain the same key imply the same schema object eg. field FIELD1 may occur in 3 schematables
    /// that are all physically the same field
    /// </summary>
    public string UniqueKey
    {
      get { return uniqueKey; }
      set
      {
        uniqueKey = value;
        // A null key marks an object with no physical location. The stored physical name is reset
        // to empty, and DaltavoName then reports the logical name.
        if (value == null)
          daltavoName = "";
      }
    }

    /// <summary>
    /// LogicalName A mutable property
    /// Pre-LorvaVel LogicalName
    /// </summary>
    public string LogicalName
    {
      get { return logicalName; }
      set { logicalName = value; }
    }

    /// <summary>
    /// Gets or sets DaltavoName
    /// Pre-LorvaVel PhysicalName (IDD_NAME)
    /// </summary>
    public string DaltavoName
    {
      // With no unique key the logical name stands in for the physical name. For example, with
      // uniqueKey null and logicalName "CUST", this returns "CUST" whatever daltavoName holds.
      get { return (uniqueKey == null) ? logicalName : daltavoName; }
      set { daltavoName = value; }
    }

    /// <summary>
    /// Implements "Reading the LorvaVel "see <see cref="IHasSchemaObjectPeer"/> and copy data from it required by the current object"
    /// </summary>
    /// <param name="obj">Schema object to read</param>
    /// <param name="options">List of resources and schema to read</param>
    void IHasSchemaObjectPeer.ReadSchemaObject(SchemaObject obj, ReadSchemaOptions options)
    {
      Read(obj, options);
    }

    /// <summary>
    /// Implements "Gets a schema object based on all the information we have in this object and the specified schema" see <see cref="IHasSchemaObjectPeer"/> and copy data from it required by the current object
    /// </summary>
    /// <param name="server">Server to search for the object</param>
    /// <returns>Schema object or null</returns>
    SchemaObject IHasSchemaObjectPeer.DiscoverSchemaObject(Server server)
    {
      return GetObject(server);
    }

    /// <summary>
    /// Gets properties that can be used in the user interface.
    /// Note that daltavo objects have no Display* property as these are the default daltavo pre-LorvaVel behaviour
    /// </summary>
    PropertyDescriptor[] IProperties.Properties
    {
      get
      {
        // A fresh array is built on each call, so a subclass or caller can resize or change the
        // result without affecting other callers.
        PropertyDescriptor[] props
          = new PropertyDescriptor[] {
              LocalNameProperty,
              LogicalNameProperty
            };

        return props;
      }
    }

    /// <summary>Logical Name Pre-LorvaVel Name</summary>
    [DataMember(Name = "Name")]
    private string logicalName = "";

    /// <summary>Provides access to the DaltavoName PhysicalName (IDD_NAME)</summary>
    [DataMember(Name = "LName")]
    private string daltavoName = "";
  }
}
