/*
 * Function keeps one function of a process as a set of trimmed, read-only names plus a
 * description, set once by a constructor and exposed through ILogicalName, IDaltavoName and
 * IDescription. Its display view and its identity both rest on the process's physical name as well
 * as its own name. Static descriptors shared by every instance pick the name, process name and
 * description for display. UniqueKey joins a fixed tag, the parent's key, the process's physical
 * name and Name, so the same function name under two processes gives two keys.
 */
using System.ComponentModel;
using Daltavo.VisualStudio.Localizable;

namespace Daltavo.VisualStudio.SchemaModel
{
    /// <summary>
    /// A function of a process in the repository (LOSY55A).
    /// </summary>
    internal class Function : SchemaObject, ILogicalName, IDaltavoName, IDescription
    {
        private readonly string name;
        private readonly string alternateName;
        private readonly string physicalName;
        private readonly string physicalAlternateName;
        private readonly string description;
        private readonly string physicalProcessName;
        private readonly string physicalProcessAlternateName;

        /// <summary>
        /// The string must match the PhysicalProcessName property declared below; the descriptor is
        /// built once per type and shared by all instances.
        /// </summary>
        private static readonly PropertyDescriptor ProcessNameProperty = new SchemaObjectPropertyDescriptor(typeof(Function), "PhysicalProcessName", Resources.DispFunctionProcessName);
        /// <summary>
        /// NameProperty and DescriptionProperty are static members inherited from the base class;
        /// only the process name descriptor is added here.
        /// </summary>
        private static readonly PropertyDescriptor[] displayProperties = { NameProperty, ProcessNameProperty, DescriptionProperty };

        /// <summary>
        /// For a function without separate alternate names: each alternate takes the matching main
        /// value, so Function(s, "Pay", "PAY01", d, "PRC") gives AlternateName "Pay" and
        /// PhysicalAlternateName "PAY01".
        /// </summary>
        public Function(Schema schema, string name, string physicalName, string description, string physicalProcessName)
            : this(schema, name, name, physicalName, physicalName, description, physicalProcessName, physicalProcessName)
        {
        }

        public Function(Schema schema, string name, string alternateName, string physicalName, string physicalAlternateName,
            string description, string physicalProcessName, string physicalProcessAlternateName)
            : base(schema)
        {
            // Every argument is trimmed, so none may be null: Trim on null throws
            // NullReferenceException. Values such as padded fixed-width text come out without
            // surrounding blanks.
            this.name = name.Trim();
            this.alternateName = alternateName.Trim();
            this.physicalName = physicalName.Trim();
            this.physicalAlternateName = physicalAlternateName.Trim();
            this.description = description.Trim();
            this.physicalProcessName = physicalProcessName.Trim();
            this.physicalProcessAlternateName = physicalProcessAlternateName.Trim();
        }

        public override string DisplayClassName
        {
            get { return Resources.DispFunction; }
        }

        public override PropertyDescriptor[] DisplayProperties
        {
            get { return displayProperties; }
        }

        public override string UniqueKey
        {
            // Parent comes from the base class and must be set before the key is read. Including
            // PhysicalProcessName keeps two functions named alike in different processes of one
            // parent apart.
            get { return CreateUniqueKey("FUNC", Parent.UniqueKey, PhysicalProcessName, Name); }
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

        public string Description
        {
            get { return description; }
        }

        public string PhysicalProcessName
        {
            get { return physicalProcessName; }
        }

        public string PhysicalProcessAlternateName
        {
            get { return physicalProcessAlternateName; }
        }
    }
}
