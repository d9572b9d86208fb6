/*
 * Represents a schema language as a persistent, inspectable object holding a code page, a default
 * flag and a description. Read copies the code page and description from the matching schema-model
 * language when schema data is requested. GetObject finds that language on a server by searching
 * the server schema that has the same logical name as the parent Schema. The two static
 * descriptors, together with shared ones from the base class, make up the IProperties list, which
 * fixes the order in which the properties are offered for inspection.
 */
using System.ComponentModel;
using System.Runtime.Serialization;

using Daltavo.VisualStudio.ComponentModel.PersistentObjectFeatures;
using IDescription = Daltavo.VisualStudio.ComponentModel.PersistentObjectFeatures.IDescription;
using Daltavo.VisualStudio.Localizable;
using Daltavo.VisualStudio.SchemaModel;


namespace Daltavo.VisualStudio.ComponentModel.PersistentObjects
{

    [DataContract(Name = "Language")]
    class Language : PersistentObjectOfSchemaObject,
        IDisplayClass,
        IProperties,
        IDescription,
        IMemberOfInspectableList
    {
        #region Methods

        protected override void Read(SchemaObject obj, ReadSchemaOptions options)
        {
            // Read does not take IsDefault from the schema object, so that flag changes only
            // through its editable property or through deserialization.
            base.Read(obj, options);
            if (obj is SchemaModel.Language)
            {
                var language = (SchemaModel.Language)obj;
                if (options.Schema)
                {
                    this.codepage = language.Codepage;
                    this.description = language.Description;
                }
            }
        }
        /// <summary>
        /// Returns null if the parent is not a Schema, if the server has no schema with that
        /// logical name, or if no language matches. Otherwise it returns the first language whose
        /// ILogicalName.Name equals this LogicalName, using the ordinal, case-sensitive string ==.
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
                    foreach (var language in serverSchema.GetLanguages())
                    {
                        if (((ILogicalName)language).Name == LogicalName)
                        {
                            schemaObject = language;
                            break;
                        }
                    }
                }
            }
            return schemaObject;
        }
        #endregion

        #region IDisplayClass Members

        string IDisplayClass.Value
        {
            get { return Resources.DispLanguage; }
        }


        #endregion

        #region IProperties Members

        PropertyDescriptor[] IProperties.Properties
        {
            get
            {
                // Only IsDefault is marked Editable among the descriptors declared here; CodePage
                // uses the Default behaviour.
                return new PropertyDescriptor[] { CodePageProperty, IsDefaultProperty, PersistentObject.DescriptionProperty, LocalNameProperty, LogicalNameProperty };
            }
        }


        #endregion

        #region PersistentObject. Public Properties

        /// <summary>
        /// Starts at 1252 and is replaced by language.Codepage when Read runs with Schema on.
        /// </summary>
        [DataMember(Name = "CodePage")]
        private int codepage = 1252;

        public int CodePage
        {
            get { return this.codepage; }
            set { this.codepage = value; }
        }

        [DataMember(Name = "Default")]
        private bool isDefault = false;


        public bool IsDefault
        {
            get { return this.isDefault; }
            set { this.isDefault = value; }
        }
        [DataMember(Name = "Desc")]
        private string description = "";

        /// <summary>
        /// The getter turns a null field into "", for example after Read copied a null Description,
        /// so callers never get null.
        /// </summary>
        public string Description
        {
            get { return description ?? ""; }
            set { this.description = value; }
        }

        #endregion
        #region Private Static PersistentObjectProperty

        static private PersistentObjectProperty CodePageProperty = new PersistentObjectProperty(
            // The class in which the property exists.
            typeof(Language),
            // Property name.
            "CodePage",
            // Display name.
            Resources.DispLangCodePage,
            // Category.
            Resources.PropCategoryDaltavo,
            // Description.
            Resources.DescLangCodepage,
            PersistentObjectProperty.Behaviour.Default
            );

        static private PersistentObjectProperty IsDefaultProperty = new PersistentObjectProperty(
            // The class in which the property exists.
            typeof(Language),
            // Property name.
            "IsDefault",
            // Display name.
            Resources.DispLangDefLang,
            // Category.
            Resources.PropCategoryDaltavo,
            // Description.
            Resources.DescLangIsDefault,
            PersistentObjectProperty.Behaviour.Editable
            );
        #endregion

    }
}
