/*
 * Models a server function inside a schema as a persistent object that owns three child
 * collections: parameters, working lists and function-local fields. Read copies the physical
 * process name and description from a SchemaModel.Function when schema reading is requested.
 * GetDefaultCollectionFor routes a new child to the collection matching its type. GetObject finds
 * the server function by combining the identifier with ProcessName.
 */
using Daltavo.VisualStudio.ComponentModel.PersistentObjectFeatures;
using IDescription = Daltavo.VisualStudio.ComponentModel.PersistentObjectFeatures.IDescription;
using Daltavo.VisualStudio.SchemaModel;
using System.ComponentModel;
using Daltavo.VisualStudio.Localizable;
using System.Runtime.Serialization;

namespace Daltavo.VisualStudio.ComponentModel.PersistentObjects
{
    [DataContract(Name = "Function")]
    class Function : PersistentObjectOfSchemaObject, IDisplayClass, IMemberOfInspectableList, IProperties, IDescription
    {
        #region XML constants

        /// <summary>
        /// The collections are created with the object, are read-only references and are exposed
        /// only through getters, so callers add to and remove from them rather than replace them.
        /// </summary>
        [DataMember(Name = "Params")]
        readonly PersistentObjectCollection<FunctionParameter> parameters = new PersistentObjectCollection<FunctionParameter>();
        [DataMember(Name = "WorkingLists")]
        readonly PersistentObjectCollection<WorkingList> workingLists = new PersistentObjectCollection<WorkingList>();
        [DataMember(Name = "LocalFields")]
        readonly PersistentObjectCollection<Field> localFields = new PersistentObjectCollection<Field>();
        [DataMember(Name = "Proc")]
        string processName = "";
        [DataMember(Name = "Desc")]
        string description = "";

        #endregion

        #region Properties

        public PersistentObjectCollection<FunctionParameter> Parameters
        {
            get { return parameters; }
        }
        public PersistentObjectCollection<WorkingList> WorkingLists
        {
            get { return workingLists; }
        }
        public PersistentObjectCollection<Field> LocalFields
        {
            get { return localFields; }
        }

        public string ProcessName
        {
            get { return processName; }
            set { this.processName = value; }
        }

        /// <summary>
        /// Despite its name, this descriptor edits ProcessName.
        /// </summary>
        static PropertyDescriptor LibraryNameProperty = new PersistentObjectProperty(typeof(Function), "ProcessName", Resources.DispFunctionProcessName, Resources.PropCategoryDaltavo, Resources.DescFunctionProcessName, PersistentObjectProperty.Behaviour.Default);

        #endregion

        #region XML persistence

        protected override void Read(SchemaModel.SchemaObject obj, ReadSchemaOptions options)
        {
            base.Read(obj, options);

            if (obj is SchemaModel.Function)
            {
                if (options.Schema)
                {
                    // The type test above guarantees that this cast yields a Function.
                    SchemaModel.Function functionInfo = obj as SchemaModel.Function;
                    processName = functionInfo.PhysicalProcessName;
                    description = functionInfo.Description;
                }
            }
        }

        /// <summary>
        /// Field children become local fields of this function. Any other child type yields null,
        /// meaning there is no default collection.
        /// </summary>
        public override PersistentObjectCollection GetDefaultCollectionFor(PersistentObject child)
        {
            PersistentObjectCollection result = null;
            if (child is FunctionParameter)
            {
                result = Parameters;
            }
            else if (child is WorkingList)
            {
                result = WorkingLists;
            }
            else if (child is Field)
            {
                result = LocalFields;
            }
            return result;
        }

        /// <summary>
        /// Local names must be unique across all TableBase and Function objects, not just among
        /// functions.
        /// </summary>
        protected override PersistentObjectProperty.ValueUniquenessConstraint LocalNameUniquenessConstraint
        {
            get
            {
                return PersistentObjectProperty.ValueUniquenessConstraint.WithinObjectsOfSpecificType(typeof(TableBase), typeof(Function));
            }
        }

        /// <summary>
        /// Unlike Field.GetObject, this does not require a UniqueKey. It needs only a Schema
        /// ancestor that the server knows.
        /// </summary>
        protected override SchemaObject GetObject(Server server)
        {
            SchemaObject info = null;

            Schema schema_info = GetAncestor<Schema>();

            if (schema_info != null)
            {
                var schema = server.GetSchema(schema_info.LogicalName);
                if (schema != null)
                {
                    // The server identifies a function by "identifier/processName". For example,
                    // "ORD/PRC1". Changing ProcessName changes which server function is matched.
                    SchemaModel.FunctionSearchConstraint fsc = new SchemaModel.FunctionSearchConstraint.NameIn(new string[] { DaltavoName + "/" + ProcessName });
                    info = Daltavo.Util.Utility.First(schema.GetFunctions(fsc));
                }
            }
            return info;
        }

        #endregion

        #region IDisplayClass Members

        string IDisplayClass.Value
        {
            get { return Resources.DispFunction; }
        }

        #endregion

        #region IProperties Members

        PropertyDescriptor[] IProperties.Properties
        {
            get 
            {
                // A new array is built on each call. The descriptors themselves are shared.
                PropertyDescriptor[] propertyDescriptors = new PropertyDescriptor[] 
				{
					LocalNameProperty, 
					LogicalNameProperty,
					LibraryNameProperty,
					PersistentObject.DescriptionProperty,
				};

                return propertyDescriptors;
            }
        }

        #endregion

        #region IDescription Members

        public string Description
        {
            // A null description reads back as an empty string.
            get { return (description != null) ? description : ""; }
            set { description = value; }
        }

        #endregion
    }
}
