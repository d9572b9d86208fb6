/*
 * Describes a string program parameter with a single length, serialized under the contract name
 * "PgmStrParam". It always maps to System.String and lists local name, direction and length for
 * inspection.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;


using Daltavo.VisualStudio.ComponentModel.PersistentObjectFeatures;
using Daltavo.VisualStudio.Localizable;

namespace Daltavo.VisualStudio.ComponentModel.PersistentObjects
{
    [DataContract(Name = "PgmStrParam")]
    class ProgramStringParameter : ProgramPrimitiveParameter,
        IDisplayClass,
        IProperties
    {
        #region PersistentObject. Public Properties

        /// <summary>
        /// Length starts at 0 until it is set or deserialized.
        /// </summary>
        [DataMember(Name = "Length")]
        private int length;

        public int Length
        {
            get { return this.length; }
            set { this.length = value; }
        }

        /// <summary>
        /// Unlike the numeric parameter, the type does not depend on any field: every length,
        /// including 0, maps to string.
        /// </summary>
        public override Type CLRType
        {
            get { return typeof(string); }
        }

        #endregion
        #region Static Property Descriptors

        private static readonly PropertyDescriptor LengthParameter =
            new PersistentObjectProperty(
                                typeof(ProgramStringParameter),
                                "Length",
                                Resources.DispFieldLength,
                                Resources.PropCategoryIbm,
                                Resources.DescPgmStrParmLength,
                                PersistentObjectProperty.Behaviour.EditableWhenNoPeer
                                );

        #endregion

        #region IProperties Members

        PropertyDescriptor[] IProperties.Properties
        {
            get
            {
                 // Produces LocalName, Direction, Length, in that order.
                 return IncludeDefaultParameters(LengthParameter);
            }
        }

        #endregion
        #region IDisplayClass Members

        string IDisplayClass.Value
        {
            get { return Resources.DispProgramStrParam; }
        }

        #endregion
    }
}
