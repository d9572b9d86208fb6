/*
 * Describes a numeric program parameter by its length and number of decimals, and is serialized
 * under the contract name "PgmNumParam". The number of decimals decides which CLR type the
 * parameter maps to. Its property list is the base defaults (local name and direction) followed by
 * Length and Decimals. Both of these use the EditableWhenNoPeer behaviour.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;


using Daltavo.VisualStudio.ComponentModel.PersistentObjectFeatures;
using Daltavo.VisualStudio.Localizable;

namespace Daltavo.VisualStudio.ComponentModel.PersistentObjects
{
    [DataContract(Name = "PgmNumParam")]
    class ProgramNumericParameter : ProgramPrimitiveParameter,
        // Features:
        IProperties,
        IDisplayClass
    {
        #region PersistentObject. Public Properties

        /// <summary>
        /// Both fields have no initializer, so they are 0 until set or deserialized, which means a
        /// new parameter maps to Int64.
        /// </summary>
        [DataMember(Name = "Length")]
        private int length;
        [DataMember(Name = "Decimals")]
        private int decimals;

        public int Length
        {
            get { return this.length; }
            set { this.length = value; }
        }

        public int Decimals
        {
            get { return this.decimals; }
            set { this.decimals = value; }
        }
        /// <summary>
        /// Zero decimals gives Int64, and any other value, even a negative one, gives Decimal. For
        /// example, Length 9 with Decimals 0 maps to long, and Length 9 with Decimals 2 maps to
        /// decimal. Length plays no part in the choice.
        /// </summary>
        public override Type CLRType
        {
            get {
                return this.Decimals == 0 ? typeof(System.Int64) : typeof(System.Decimal);
            }
        }

        #endregion
        #region Static Property Descriptors

        private static readonly PropertyDescriptor LengthParameter =
            new PersistentObjectProperty(
                                typeof(ProgramNumericParameter),
                                "Length",
                                Resources.DispFieldLength,
                                Resources.PropCategoryIbm,
                                Resources.DescPgmNumParmLength,
                                PersistentObjectProperty.Behaviour.EditableWhenNoPeer
                                );

        private static readonly PropertyDescriptor DecimalsParameter =
            new PersistentObjectProperty(
                                typeof(ProgramNumericParameter),
                                "Decimals",
                                Resources.DispFieldDecimals,
                                Resources.PropCategoryIbm,
                                Resources.DescPgmNumParmDec,
                                PersistentObjectProperty.Behaviour.EditableWhenNoPeer
                                );
        #endregion
        #region IProperties Members

        PropertyDescriptor[] IProperties.Properties
        {
            get
            {
                // Produces LocalName, Direction, Length, Decimals, in that order.
                return IncludeDefaultParameters(LengthParameter, DecimalsParameter);
            }
        }

        #endregion

        #region IDisplayClass Members

        string IDisplayClass.Value
        {
            get { return Resources.DispProgramNumParam; }
        }

        #endregion
    }
}
