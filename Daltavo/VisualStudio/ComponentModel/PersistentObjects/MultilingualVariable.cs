/*
 * Persists a multilingual variable of a Schema: a description, a resource type and one text per
 * language. At run time the texts live in an MTextRuntimeContainer, but they are stored as a
 * single string field. IOnInitializeEvent parses that string into the container, and
 * IBeforeSerializationEvent writes the container back into it. Read fills in the description and
 * the text for the server's language, and GetObject finds the matching variable on a server by its
 * logical name.
 */
using System.ComponentModel;
using System.Runtime.Serialization;

using Daltavo.Util;
using Daltavo.VisualStudio.ComponentModel.PersistentObjectFeatures;
using IDescription = Daltavo.VisualStudio.ComponentModel.PersistentObjectFeatures.IDescription;
using Daltavo.VisualStudio.ComponentModel.PersistentObjects;
using Daltavo.VisualStudio.Localizable;
using Daltavo.VisualStudio.SchemaModel;

namespace Daltavo.VisualStudio.ComponentModel.PersistentObjects
{
    [DataContract(Name = "MVar")]
    [PersistentObjectParent(typeof(Schema))]
    class MultilingualVariable : PersistentObjectOfSchemaObject,
        IDisplayClass,
        IOnInitializeEvent,
        IMemberOfInspectableList,
        IProperties,
        IDescription,
        // base features:
        IBeforeSerializationEvent
    {
        #region Methods

        protected override void Read(SchemaObject obj, ReadSchemaOptions options)
        {
            base.Read(obj, options);
            if (obj is SchemaModel.MultilingualVariable)
            {
                var mvar = (SchemaModel.MultilingualVariable)obj;
                if (options.Schema)
                {
                    this.description = mvar.Description;
                }
                // Resources is checked on its own, separate from Schema, so a read that requests
                // only resources updates the text and leaves the description alone.
                if (options.Resources)
                {
                    var schema = obj.GetAncestor<SchemaModel.Schema>();
                    // Only the entry for the ancestor schema's server language is replaced; texts
                    // for other languages stay as they were. This write needs textContainer to
                    // exist already, which the initialize handler provides.
                    textContainer[schema.Server.Language] = mvar.Value;
                }
            }
        }
        /// <summary>
        /// Returns null if the parent is not a Schema or the server has no schema with that logical
        /// name. Otherwise it returns what Utility.First gives for the search constrained to this
        /// LogicalName.
        /// </summary>
        protected override SchemaObject GetObject(SchemaModel.Server server)
        {
            SchemaObject schemaObject = null;
            var schema = Parent as Schema;
            if (schema != null)
            {
                var serverSchema = server.GetSchema(schema.LogicalName);
                if (serverSchema != null)
                {
                    var constraint = new MultilingualVarSearchConstraint.NameIn(LogicalName);
                    schemaObject = Utility.First(serverSchema.GetMultilingualVariables(constraint));
                }
            }
            return schemaObject;
        }

        #endregion
        #region IOnInitializeEvent Members

        void IOnInitializeEvent.Handle(bool isDeserialized)
        {
            // Rebuilds the container from the stored string on every initialization, whether the
            // object is new or was deserialized, and passes this object to Parse.
            this.textContainer = MTextRuntimeContainer.Parse(texts, this);
        }

        #endregion
        #region IBeforeSerializationEvent Members

        void IBeforeSerializationEvent.Handle()
        {
            // Copies the container into texts just before serialization, so the "Texts" member
            // holds the latest edits.
            texts = this.textContainer.ToString();
        }

        #endregion
        #region IDisplayClass Members

        string IDisplayClass.Value
        {
            get { return Resources.DispMVar; }
        }

        #endregion
        #region PersistentObject. Public Properties

        [DataMember(Name = "Desc")]
        private string description = "";

        /// <summary>
        /// Matches textContainer only right after the before-serialization handler has run; read
        /// TextContainer to get current values.
        /// </summary>
        [DataMember(Name = "Texts")]
        private string texts;

        [DataMember(Name = "Res")]
        private ResourceType resourceType;

        /// <summary>
        /// This field is not a DataMember; it exists only after the initialize handler has parsed
        /// texts.
        /// </summary>
        private MTextRuntimeContainer textContainer;

        public ResourceType ResourceType
        {
            get { return this.resourceType; }
            set { this.resourceType = value; }
        }

        public string Description
        {
            get { return description ?? ""; }
            set { this.description = value; }
        }


        /// <summary>
        /// There is no setter: only the initialize handler replaces this instance, and callers
        /// change texts through the container itself.
        /// </summary>
        public MTextRuntimeContainer TextContainer
        {
            get
            {
                return this.textContainer;
            }
        }
        #endregion

        #region IProperties Members

        PropertyDescriptor[] IProperties.Properties
        {
            get
            {
                // ResourceType is the only descriptor here declared in this class and marked
                // Editable; the others are shared ones from the base.
                return new PropertyDescriptor[] { LocalNameProperty, LogicalNameProperty, ResourceTypeProperty, PersistentObject.DescriptionProperty };
            }
        }

        #endregion

        #region Private Static PersistentObjectProperty

        static readonly PersistentObjectProperty ResourceTypeProperty = new PersistentObjectProperty(
            // The class in which the property exists.
            typeof(MultilingualVariable),
            // Property name.
            "ResourceType",
            // Display name.
            Resources.DispMVarResourceType,
            // Category.
            Resources.PropCategoryLocal,
            // Description.
            Resources.DescMVarResourceType,
            PersistentObjectProperty.Behaviour.Editable
            );

        #endregion
    }
}
