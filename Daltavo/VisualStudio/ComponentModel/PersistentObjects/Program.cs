/*
 * Persists a program with a logical name and a collection of parameters, and exposes it for
 * inspection. GetDefaultCollectionFor sends every ProgramParameterBase child, whether numeric or
 * string, into Parameters. DaltavoName just passes LogicalName through.
 */
using System.ComponentModel;
using System.Runtime.Serialization;

using Daltavo.Util;
using Daltavo.VisualStudio.ComponentModel.PersistentObjectFeatures;
using Daltavo.VisualStudio.Localizable;
using Daltavo.VisualStudio.SchemaModel;

namespace Daltavo.VisualStudio.ComponentModel.PersistentObjects
{
    [DataContract(Name = "Program")]
    class Program : PersistentObject,
        IDisplayClass,
        IHasLogicalName,
        IProperties,
        IMemberOfInspectableList
    {
        #region Methods

        /// <summary>
        /// A child that does not derive from ProgramParameterBase gets null, meaning this program
        /// offers no default collection for it.
        /// </summary>
        public override PersistentObjectCollection GetDefaultCollectionFor(PersistentObject child)
        {
            PersistentObjectCollection collection = null;
            if (child is ProgramParameterBase)
            {
                collection = this.Parameters;
            }
            return collection;
        }

        #endregion

        #region IDisplayClass Members

        string IDisplayClass.Value
        {
            get { return Resources.DispProgram; }
        }

        #endregion

        #region PersistentObject. Public Properties

        [DataMember(Name = "Name")]
        private string logicalName = "";

        public string LogicalName
        {
            get { return this.logicalName; }
            set { this.logicalName = value; }
        }


        /// <summary>
        /// The collection is readonly and created inline, so the getter always returns the same
        /// instance and callers add parameters through it.
        /// </summary>
        [DataMember(Name = "Params")]
        private readonly PersistentObjectCollection<ProgramParameterBase> parameters = new PersistentObjectCollection<ProgramParameterBase>();

        public PersistentObjectCollection<ProgramParameterBase> Parameters
        {
            get { return this.parameters; }
        }

        /// <summary>
        /// Reads LogicalName on each call, so assigning LogicalName also changes DaltavoName.
        /// </summary>
        public string DaltavoName { get { return this.LogicalName; } }
        #endregion
        #region IProperties Members

        PropertyDescriptor[] IProperties.Properties
        {
            get
            {
                // Only these two descriptors are offered; LogicalName is not among them.
                return new PropertyDescriptor[] { IbmObjectNameProperty, LocalNameProperty };
            }
        }

        #endregion
    }
}
