using System.ComponentModel;
using System.Runtime.Serialization;
using Daltavo.Util;
using Daltavo.VisualStudio.ComponentModel.PersistentObjectFeatures;
using IDescription = Daltavo.VisualStudio.ComponentModel.PersistentObjectFeatures.IDescription;
using Daltavo.VisualStudio.Localizable;
using Daltavo.VisualStudio.SchemaModel;

namespace Daltavo.VisualStudio.ComponentModel.PersistentObjects
{
  /// <summary>
  /// Represents a system variable or runtime constant.
  /// Examples: *DATE, *TIME
  /// </summary>
  [PersistentObjectParent(typeof(Schema))]
  [DataContract(Name = "SVar")]
  internal class SystemVariable: PersistentObjectOfSchemaObject, IDisplayClass, IMemberOfInspectableList, IProperties, IDescription
  {
    /// <summary>
    /// Gets or the system variable description (from fixed daltavo designer meta info structure)
    /// </summary>
    [DataMember(Name = "Desc")]
    private string description = "";

    /// <summary>
    /// Gets or the system variable description (from fixed daltavo designer meta info structure)
    /// </summary>
    public string Description
    {
      get { return description; }
      set { description = value; }
    }

    private static readonly PersistentObjectProperty DataTypeProperty = new PersistentObjectProperty(typeof(SystemVariable), "DataType", Resources.DispSysVarDataType, Resources.PropCategoryDaltavo, "", PersistentObjectProperty.Behaviour.Default);

    /// <summary>
    /// Gets or sets system variable data type
    /// </summary>
    [DataMember(Name = "DataType")]
    private SysVarDataType dataType;

    /// <summary>
    /// The data type of the system variable
    /// </summary>
    public SysVarDataType DataType
    {
      get { return dataType; }
      set { dataType = value; }
    }

    private static readonly PersistentObjectProperty LengthProperty = new PersistentObjectProperty(typeof(SystemVariable), "Length", Resources.DispSysVarLength, Resources.PropCategoryDaltavo, "", PersistentObjectProperty.Behaviour.Default);

    /// <summary>
    /// Gets or sets system variable length
    /// </summary>
    [DataMember(Name = "Len")]
    private int length;

    /// <summary>
    /// The length of the system variable
    /// </summary>
    public int Length
    {
      get { return length; }
      set { length = value; }
    }

    private static readonly PersistentObjectProperty DecimalsProperty = new PersistentObjectProperty(typeof(SystemVariable), "Decimals", Resources.DispSysVarDecimals, Resources.PropCategoryDaltavo, "", PersistentObjectProperty.Behaviour.Default);

    /// <summary>
    /// Gets or sets system variable decimals
    /// </summary>
    [DataMember(Name = "Dec")]
    private int decimals;

    /// <summary>
    /// The decimal places of the system variable
    /// </summary>
    public int Decimals
    {
      get { return decimals; }
      set { decimals = value; }
    }

    private static readonly PersistentObjectProperty IsDynamicProperty = new PersistentObjectProperty(typeof(SystemVariable), "IsDynamic", Resources.DispSysVarIsDynamic, Resources.PropCategoryDaltavo, "", PersistentObjectProperty.Behaviour.Default);

    /// <summary>
    /// Gets or sets system variable is dynamic
    /// </summary>
    [DataMember(Name = "Dyn")]
    private bool isDynamic;

    /// <summary>
    /// Whether the system variable is dynamically evaluated like date or time allowing values to vary from exec to exec
    /// </summary>
    public bool IsDynamic
    {
      get { return isDynamic; }
      set { isDynamic = value; }
    }

    /// <summary>
    /// Gets or sets the program name to use get the value of the system variable, i.e. GETDATE or GETTIME
    /// </summary>
    [DataMember(Name = "Pgm")]
    private string programName = "";

    /// <summary>
    /// Program name to use map with fields in the fromat GETDATE(&amp;DATE *CURDATE) where DATE and *CURTIME are fields of a standard windoze lib
    /// </summary>
    public string ProgramName
    {
      get { return programName; }
      set { programName = value; }
    }

    /// <summary>
    /// Gets or sets whether the system variable is grouped underneath Functions or Language
    /// </summary>
    [DataMember(Name = "Func")]
    private bool isDaltavoFunction;

    /// <summary>
    /// Whether the system variable is grouped as a function or language item in Designer
    /// </summary>
    public bool IsDaltavoFunction
    {
      get { return isDaltavoFunction; }
      set { isDaltavoFunction = value; }
    }

    /// <summary>
    /// Implements read from LorvaVel <see cref="SchemaModel.SchemaObject"/> and copy data from it required by the current object
    /// </summary>
    /// <param name="obj">Schema object to copy data from</param>
    /// <param name="options">List of resources and schema to copy the data from obj</param>
    /// <remarks>Schema data and resource data are partitioned in case we want to read sections independantly in future. Callers should set both</remarks>
    protected override void Read(SchemaObject obj, ReadSchemaOptions options)
    {
      base.Read(obj, options);
      if (obj is SchemaModel.SystemVariable)
      {
        SchemaModel.SystemVariable schemaSystemVariable = (SchemaModel.SystemVariable)obj;
        if (options.Schema)
        {
          // All metadata is copied only when options.Schema is set. Otherwise only the names from
          // base.Read are updated.
          description = schemaSystemVariable.Description;
          dataType = schemaSystemVariable.DataType;
          length = schemaSystemVariable.Length;
          decimals = schemaSystemVariable.Decimals;
          isDynamic = schemaSystemVariable.IsDynamic;
          programName = schemaSystemVariable.ProgramName;
          isDaltavoFunction = schemaSystemVariable.IsDaltavoFunction;
        }
      }
    }

    /// <summary>
    /// Gets the source object (from in the <see cref="LogicalName"/>)
    /// </summary>
    /// <param name="server">Server object containing the data</param>
    /// <returns>Schema object or null if the server does not know the object in the context of the application environment</returns>
    protected override SchemaObject GetObject(Server server)
    {
      SchemaObject result = null;
      // The lookup requires a Schema parent. Without one, null is returned and the server is never
      // queried.
      Schema schema = Parent as Schema;
      if (schema != null)
      {
        // The schema is matched by its logical name on the server, and then the variable is
        // matched by its own LogicalName.
        SchemaModel.Schema schemaSchema = server.GetSchema(schema.LogicalName);
        if (schemaSchema != null)
        {
          SysVarSearchConstraint constraint = new SysVarSearchConstraint.NameIn(LogicalName);
          // This takes the first match, or null when no variable has that name.
          result = Utility.First(schemaSchema.GetSystemVariables(constraint));
        }
      }

      return result;
    }

    string IDisplayClass.Value
    {
      get { return Resources.DispSysVar; }
    }

    /// <summary>
    /// Gets the properties that can be displayed in a user interface
    /// </summary>
    PropertyDescriptor[] IProperties.Properties
    {
      get
      {
        // ProgramName and IsDaltavoFunction are kept and read from the schema but are not shown
        // as editable properties here.
        PropertyDescriptor[] props
          = new PropertyDescriptor[] {
              LocalNameProperty,
              LogicalNameProperty,
              PersistentObject.DescriptionProperty,
              DataTypeProperty,
              LengthProperty,
              DecimalsProperty,
              IsDynamicProperty
          };

        return props;
      }
    }
  }
}
