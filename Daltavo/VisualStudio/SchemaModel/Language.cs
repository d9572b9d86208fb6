/*
 * Holds one language defined in a schema as a read-only schema object: name, physical name, code
 * page, description and default flag, all fixed by the constructor. Its unique key joins the
 * parent schema's key with the language name. A static list of property descriptors decides what a
 * property grid shows and in what order.
 */
using System.ComponentModel;
using Daltavo.VisualStudio.SchemaModel.DaltavoParser;
using Daltavo.VisualStudio.Localizable;

namespace Daltavo.VisualStudio.SchemaModel
{
    internal class Language : SchemaObject, ILogicalName, IDaltavoName, IDescription
    {
        private readonly string name;
        private readonly string alternateName;
        private readonly string physicalName;
        private readonly string physicalAlternateName;
        private readonly int codePage;
        private readonly string description;
        private bool isDefault;

        public override string DisplayClassName
        {
            get { return Resources.DispLanguage; }
        }

        public override string UniqueKey
        {
            get
            {
                return CreateUniqueKey("LANG", Parent.UniqueKey, this.Name);
            }
        }

        public string Name
        {
            get { return name; }
        }

        public string AlternateName
        {
            get { return alternateName; }
        }

        public string PhysicalName
        {
            get { return physicalName; }
        }

        public string PhysicalAlternateName
        {
            get { return physicalAlternateName; }
        }

        public int Codepage
        {
            get { return codePage; }
        }

        public string Description
        {
            get { return description; }
        }

        public bool IsDefault
        {
            get { return isDefault; }
        }

        /// <summary>
        /// The string arguments must match the public property names Codepage and IsDefault
        /// exactly, because each descriptor finds its value by that name; renaming either property
        /// breaks the display.
        /// </summary>
        private static readonly PropertyDescriptor CodepageProperty = new SchemaObjectPropertyDescriptor(typeof(Language), "Codepage", Resources.DispLangCodePage);
        private static readonly PropertyDescriptor IsDefaultProperty = new SchemaObjectPropertyDescriptor(typeof(Language), "IsDefault", Resources.DispLangDefLang);
        /// <summary>
        /// Array order is display order: name, code page, default flag, then description.
        /// </summary>
        private static readonly PropertyDescriptor[] displayProperties = { NameProperty, CodepageProperty, IsDefaultProperty, DescriptionProperty };

        public override PropertyDescriptor[] DisplayProperties
        {
            get { return displayProperties; }
        }

        public Language(Schema schema, string name, string physicalName, string description, int codePage, bool isDefault)
            : base(schema)
        {
            this.name = name;
            // The alternate name starts out equal to the name.
            this.alternateName = name;
            this.description = description;
            this.physicalName = physicalName;
            this.codePage = codePage;
            this.isDefault = isDefault;
        }
    }
}
