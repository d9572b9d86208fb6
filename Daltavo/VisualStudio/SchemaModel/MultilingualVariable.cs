/*
 * Holds one multilingual variable of a schema, a named text value, as a read-only schema object.
 * The constructor copies the name and the physical name into their alternate forms. The unique key
 * joins the parent schema's key with the name. The value doubles as the description, so code
 * reading IDescription gets the text itself.
 */
using System.ComponentModel;
using Daltavo.VisualStudio.SchemaModel.DaltavoParser;
using Daltavo.VisualStudio.Localizable;

namespace Daltavo.VisualStudio.SchemaModel
{
    internal class MultilingualVariable : SchemaObject, ILogicalName, IDaltavoName, IDescription
    {
        private readonly string name;
        private readonly string alternateName;
        private readonly string physicalName;
        private readonly string physicalAlternateName;
        private readonly string value;

        /// <summary>
        /// Finds its value through the string "Value", so renaming the Value property breaks what
        /// the property grid shows for this object.
        /// </summary>
        private static readonly PropertyDescriptor TextProperty = new SchemaObjectPropertyDescriptor(typeof(MultilingualVariable), "Value", Resources.DispMVarValue);
        private static readonly PropertyDescriptor[] displayProperties = { NameProperty, TextProperty };

        public override string DisplayClassName
        {
            get { return Resources.DispMVar; }
        }

        public override PropertyDescriptor[] DisplayProperties
        {
            get { return displayProperties; }
        }

        public override string UniqueKey
        {
            get
            {
                return CreateUniqueKey("MVAR", Parent.UniqueKey, this.Name);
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

        public string Value
        {
            get { return value; }
        }

        public MultilingualVariable(Schema schema, string name, string physicalName, string value)
            : base(schema)
        {
            this.name = name;
            this.alternateName = name;
            this.physicalName = physicalName;
            this.physicalAlternateName = physicalName;
            this.value = value;
        }

        #region IDescription Members

        /// <summary>
        /// Returns the variable's text, so no separate description is stored or loaded.
        /// </summary>
        public string Description
        {
            get { return Value; }
        }

        #endregion
    }
}
