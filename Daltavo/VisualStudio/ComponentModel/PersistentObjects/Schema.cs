/*
 * Models the root of a designer document as a data-contract object that owns the connection
 * settings, one collection per kind of child object, and document-wide code-generation defaults
 * such as namespace, context class name, resource types and model version. GetDefaultCollectionFor
 * routes a new child into its collection by runtime type. The initialize handler resets the
 * connection's unstored members and recreates the SVars and Flds collections when they are null.
 * Six settings reach the property grid through static PersistentObjectProperty descriptors
 * returned by IProperties.Properties, and IDisplayName and IDisplayClass supply the texts shown
 * for the document.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using Daltavo.Util;
using Daltavo.VisualStudio.ComponentModel.PersistentObjectFeatures;
using Daltavo.VisualStudio.Localizable;
using Daltavo.VisualStudio.SchemaModel;
using SchemaObject = Daltavo.VisualStudio.SchemaModel.SchemaObject;

namespace Daltavo.VisualStudio.ComponentModel.PersistentObjects
{
 [DataContract(Name = "Schema")]
 class Schema : PersistentObjectOfSchemaObject
 , IProperties
 , IDisplayClass
 , IDisplayName
 , IMemberOfInspectableList
 , IOnInitializeEvent
 {
  /// <summary>
  /// The choice stored in FldRes and MVarRes; both start as Embedded for a new schema.
  /// </summary>
  public enum ResourceType
  {
   Embedded,
   Dynamic
  }

  /// <summary>
  /// Written into every newly created schema through the initializer of fileFormatVersion.
  /// </summary>
  public const int CurrentFileFormatVersion = 1;

  /// <summary>
  /// A loaded document keeps the FormatVer value it was stored with, which can differ from
  /// CurrentFileFormatVersion; FileFormatVersion only reads it.
  /// </summary>
  [DataMember(Name = "FormatVer")]
  readonly int fileFormatVersion = CurrentFileFormatVersion;

  /// <summary>
  /// Serialized with the schema, but only its Server, Partition and Port members are kept; the rest
  /// are reset in IOnInitializeEvent.Handle.
  /// </summary>
  [DataMember(Name = "Connection")]
  readonly Connection connection = new Connection();

  [DataMember(Name = "Tables")]
  readonly PersistentObjectCollection<Table> tables = new PersistentObjectCollection<Table>();

  [DataMember(Name = "Views")]
  readonly PersistentObjectCollection<View> views = new PersistentObjectCollection<View>();

  [DataMember(Name = "Languages")]
  readonly PersistentObjectCollection<Language> languages = new PersistentObjectCollection<Language>();

  [DataMember(Name = "Functions")]
  readonly PersistentObjectCollection<Function> functions = new PersistentObjectCollection<Function>();

  [DataMember(Name = "MVars")]
  readonly PersistentObjectCollection<MultilingualVariable> multilingualVariables = new PersistentObjectCollection<MultilingualVariable>();

  /// <summary>
  /// Not readonly, unlike most collections here, because the initialize handler replaces it with a
  /// new collection when it is null.
  /// </summary>
  [DataMember(Name = "SVars")]
  PersistentObjectCollection<SystemVariable> systemVariables = new PersistentObjectCollection<SystemVariable>();

  /// <summary>
  /// Replaced the same way as systemVariables when found null.
  /// </summary>
  [DataMember(Name = "Flds")]
  PersistentObjectCollection<Field> fields = new PersistentObjectCollection<Field>();

  [DataMember(Name = "LLocks")]
  readonly PersistentObjectCollection<LogicalLock> logicalLocks = new PersistentObjectCollection<LogicalLock>();

  [DataMember(Name = "Programs")]
  readonly PersistentObjectCollection<Program> programs = new PersistentObjectCollection<Program>();

  [DataMember(Name = "SpoolFileCollections")]
  readonly PersistentObjectCollection<SpoolFileCollectionBase> spoolFileCollections = new PersistentObjectCollection<SpoolFileCollectionBase>();

  [DataMember(Name = "OSCommands")]
  readonly PersistentObjectCollection<IbmOSCommand> osCommands = new PersistentObjectCollection<IbmOSCommand>();

  [DataMember(Name = "Dta")]
  readonly PersistentObjectCollection<IbmDataAreaBase> ibmDataAreas = new PersistentObjectCollection<IbmDataAreaBase>();

  [DataMember(Name = "Dtq")]
  readonly PersistentObjectCollection<IbmDataQueue> ibmDataQueues = new PersistentObjectCollection<IbmDataQueue>();

  /// <summary>
  /// The @ prefix lets the C# keyword serve as a field name; the stored member is named Namespace.
  /// </summary>
  [DataMember(Name = "Namespace")]
  string @namespace = "Model";

  [DataMember(Name = "ContextClass")]
  string contextClass = "DataContext";

  [DataMember(Name = "FldRes")]
  ResourceType defaultFieldResourceType = ResourceType.Embedded;

  [DataMember(Name = "FldHlp")]
  bool defaultFieldIncludeHelpText = false;

  [DataMember(Name = "MVarRes")]
  ResourceType defaultMVarResourceType = ResourceType.Embedded;

  /// <summary>
  /// Model version text, editable through ModelVersionProperty; a new schema starts at 1.0.0.0.
  /// </summary>
  [DataMember(Name = "ModelVer")]
  string version = "1.0.0.0";

  public int FileFormatVersion
  {
   get
   {
    return this.fileFormatVersion;
   }
  }

  public Connection ConnectionInfo
  {
   get
   {
    return this.connection;
   }
  }

  public PersistentObjectCollection<Table> Tables
  {
   get
   {
    return this.tables;
   }
  }

  public PersistentObjectCollection<View> Views
  {
   get
   {
    return this.views;
   }
  }

  public PersistentObjectCollection<Language> Languages
  {
   get
   {
    return this.languages;
   }
  }

  public PersistentObjectCollection<Function> Functions
  {
   get
   {
    return this.functions;
   }
  }

  public PersistentObjectCollection<MultilingualVariable> MultilingualVariables
  {
   get
   {
    return this.multilingualVariables;
   }
  }

  public PersistentObjectCollection<SystemVariable> SystemVariables
  {
   get
   {
    return this.systemVariables;
   }
  }

  public PersistentObjectCollection<Field> Fields
  {
   get
   {
    return this.fields;
   }
  }

  public PersistentObjectCollection<LogicalLock> LogicalLocks
  {
   get
   {
    return this.logicalLocks;
   }
  }

  public PersistentObjectCollection<Program> IbmPrograms
  {
   get
   {
    return this.programs;
   }
  }

  public PersistentObjectCollection<SpoolFileCollectionBase> IbmSpoolFileCollections
  {
   get
   {
    return this.spoolFileCollections;
   }
  }

  public PersistentObjectCollection<IbmOSCommand> IbmOSCommands
  {
   get
   {
    return this.osCommands;
   }
  }

  public PersistentObjectCollection<IbmDataAreaBase> IbmDataAreas
  {
   get
   {
    return this.ibmDataAreas;
   }
  }

  public PersistentObjectCollection<IbmDataQueue> IbmDataQueues
  {
   get
   {
    return this.ibmDataQueues;
   }
  }

  public string Namespace
  {
   get
   {
    return this.@namespace;
   }
   set
   {
    this.@namespace = value;
   }
  }

  public string ContextClass
  {
   get
   {
    return this.contextClass;
   }
   set
   {
    this.contextClass = value;
   }
  }

  public ResourceType DefaultFieldResourceType
  {
   get
   {
    return this.defaultFieldResourceType;
   }
   set
   {
    this.defaultFieldResourceType = value;
   }
  }

  public bool DefaultFieldIncludeHelpText
  {
   get
   {
    return this.defaultFieldIncludeHelpText;
   }

   set
   {
    this.defaultFieldIncludeHelpText = value;
   }
  }

  public ResourceType DefaultMVarResourceType
  {
   get
   {
    return this.defaultMVarResourceType;
   }
   set
   {
    this.defaultMVarResourceType = value;
   }
  }

  public string Version
  {
   get
   {
    return this.version;
   }
   set
   {
    this.version = value;
   }
  }

  /// <summary>
  /// Each descriptor ties a Schema property, named by the string that matches the public property
  /// (here Namespace), to its localized display name, category and description. All six use the
  /// local category and Editable behaviour.
  /// </summary>
  static PersistentObjectProperty NamespaceProperty = new PersistentObjectProperty(
   typeof(Schema),
   "Namespace",
   Daltavo.VisualStudio.Localizable.Resources.DispSchemaNamespace,
   Daltavo.VisualStudio.Localizable.Resources.PropCategoryLocal,
   Daltavo.VisualStudio.Localizable.Resources.DescSchemaNamespace,
   PersistentObjectProperty.Behaviour.Editable
   );

  static PersistentObjectProperty FieldResourceTypeProperty = new PersistentObjectProperty(
   typeof(Schema),
   "DefaultFieldResourceType",
   Daltavo.VisualStudio.Localizable.Resources.DispSchemaDefFieldResType,
   Daltavo.VisualStudio.Localizable.Resources.PropCategoryLocal,
   Daltavo.VisualStudio.Localizable.Resources.DescSchemaFieldResourceType,
   PersistentObjectProperty.Behaviour.Editable
   );

  static PersistentObjectProperty MVarResourceTypeProperty = new PersistentObjectProperty(
   typeof(Schema),
   "DefaultMVarResourceType",
   Daltavo.VisualStudio.Localizable.Resources.DispSchemaDefMVarResType,
   Daltavo.VisualStudio.Localizable.Resources.PropCategoryLocal,
   Daltavo.VisualStudio.Localizable.Resources.DescSchemaMVarResourceType,
   PersistentObjectProperty.Behaviour.Editable
   );

  static PersistentObjectProperty ModelVersionProperty = new PersistentObjectProperty(
   typeof(Schema),
   "Version",
   Daltavo.VisualStudio.Localizable.Resources.DispSchemaVersion,
   Daltavo.VisualStudio.Localizable.Resources.PropCategoryLocal,
   Daltavo.VisualStudio.Localizable.Resources.DescSchemaModelVersion,
   PersistentObjectProperty.Behaviour.Editable
   );

  static PersistentObjectProperty ContextClassProperty = new PersistentObjectProperty(
   typeof(Schema),
   "ContextClass",
   Daltavo.VisualStudio.Localizable.Resources.DispSchemaContextClassName,
   Daltavo.VisualStudio.Localizable.Resources.PropCategoryLocal,
   Daltavo.VisualStudio.Localizable.Resources.DescSchemaContextClass,
   PersistentObjectProperty.Behaviour.Editable
   );

  static PersistentObjectProperty FieldIncludeHelpTextProperty = new PersistentObjectProperty(
   typeof(Schema),
   "DefaultFieldIncludeHelpText",
   Daltavo.VisualStudio.Localizable.Resources.DispSchemaDefIncludeFieldHelpText,
   Daltavo.VisualStudio.Localizable.Resources.PropCategoryLocal,
   Daltavo.VisualStudio.Localizable.Resources.DescSchemaFieldIncludeHelpText,
   PersistentObjectProperty.Behaviour.Editable
   );

  /// <summary>
  /// Lets the base class read the shared members from the schema model object; Schema reads none of
  /// its own members here.
  /// </summary>
  protected override void Read(SchemaObject obj, ReadSchemaOptions options)
  {
   base.Read(obj, options);
   var schema = obj as Daltavo.VisualStudio.SchemaModel.Schema;
   if (schema == null)
    return;
  }

  /// <summary>
  /// Tests the child's runtime type in a fixed order, and the first match wins; for example a Table
  /// goes to Tables and an IbmDataQueue to IbmDataQueues. Field is tested last, so a type that also
  /// passes an earlier test never lands in Fields. A child of any other type yields null, which
  /// callers must handle.
  /// </summary>
  public override PersistentObjectCollection GetDefaultCollectionFor(PersistentObject child)
  {
   var collection = default(PersistentObjectCollection);
   if (child is Table)
    collection = this.Tables;
   else if (child is View)
    collection = this.Views;
   else if (child is Language)
    collection = this.Languages;
   else if (child is Function)
    collection = this.Functions;
   else if (child is MultilingualVariable)
    collection = this.MultilingualVariables;
   else if (child is SystemVariable)
    collection = this.SystemVariables;
   else if (child is LogicalLock)
    collection = this.LogicalLocks;
   else if (child is Program)
    collection = this.IbmPrograms;
   else if (child is SpoolFileCollectionBase)
    collection = this.IbmSpoolFileCollections;
   else if (child is IbmOSCommand)
    collection = this.IbmOSCommands;
   else if (child is IbmDataAreaBase)
    collection = this.IbmDataAreas;
   else if (child is IbmDataQueue)
    collection = this.IbmDataQueues;
   else if (child is Field)
    collection = this.Fields;
   return collection;
  }

  /// <summary>
  /// Runs on initialization whether or not the schema was deserialized, because isDeserialized is
  /// not consulted. The connection's user name, password and refresh flags are therefore reset on
  /// every call.
  /// </summary>
  void IOnInitializeEvent.Handle(bool isDeserialized)
  {
   ConnectionInfo.Initialize();

   // After deserialization a collection whose member was absent from the stored data can be null.
   // The two non-readonly collections are recreated empty before anything adds to them.
   if (this.systemVariables == null)
   {
    this.systemVariables = new PersistentObjectCollection<SystemVariable>();
   }
   if (this.fields == null)
   {
    this.fields = new PersistentObjectCollection<Field>();
   }
  }

  /// <summary>
  /// Always the fixed text Document, whatever the schema's names.
  /// </summary>
  string IDisplayName.Value
  {
   get
   {
    return "Document";
   }
  }

  string IDisplayClass.Value
  {
   get
   {
    return Resources.DispSchema;
   }
  }

  /// <summary>
  /// Builds a new array from the six static descriptors on each call, so changing one returned
  /// array does not affect later calls.
  /// </summary>
  PropertyDescriptor[] IProperties.Properties
  {
   get
   {
    var properties = new PersistentObjectProperty[]
    {
     NamespaceProperty,
     FieldResourceTypeProperty,
     MVarResourceTypeProperty,
     ModelVersionProperty,
     ContextClassProperty,
     FieldIncludeHelpTextProperty
    };
    return properties;
   }
  }
 }
}
