/*
 * These types let the schema model hold system variables and describe searches for them and for
 * fields. SystemVariable is built once with trimmed text and plain type, size and flag values, and
 * exposes them read-only for display and for name lookups. SysVarSearchConstraint and
 * FieldSearchConstraint each offer a shared None instance and two nested kinds, an index-based
 * Alpha and a name-list NameIn. FieldSearchInfo wraps a field constraint so it can be passed where
 * retrieval settings are expected. ServerConnectException carries a failed connection's cause as
 * its inner exception.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Daltavo.VisualStudio.Localizable;

namespace Daltavo.VisualStudio.SchemaModel
{
    /// <summary>
    /// A system variable of the repository (LOSY061), e.g. *DATE.
    /// </summary>
    internal class SystemVariable : SchemaObject, ILogicalName, IDaltavoName, IDescription
    {
        private readonly string name;
        private readonly string physicalName;
        private readonly string description;
        private readonly SysVarDataType dataType;
        private readonly int length;
        private readonly int decimals;
        private readonly bool isDynamic;
        private readonly string programName;
        private readonly bool isDaltavoFunction;

        /// <summary>
        /// Each descriptor names a property of this class by string, so the strings must match the
        /// property names below.
        /// </summary>
        private static readonly PropertyDescriptor DataTypeProperty = new SchemaObjectPropertyDescriptor(typeof(SystemVariable), "DataType", Resources.DispSysVarDataType);
        private static readonly PropertyDescriptor LengthProperty = new SchemaObjectPropertyDescriptor(typeof(SystemVariable), "Length", Resources.DispSysVarLength);
        private static readonly PropertyDescriptor DecimalsProperty = new SchemaObjectPropertyDescriptor(typeof(SystemVariable), "Decimals", Resources.DispSysVarDecimals);
        private static readonly PropertyDescriptor IsDynamicProperty = new SchemaObjectPropertyDescriptor(typeof(SystemVariable), "IsDynamic", Resources.DispSysVarIsDynamic);
        /// <summary>
        /// Six descriptors, two of them inherited from the base class, shared by every
        /// SystemVariable.
        /// </summary>
        private static readonly PropertyDescriptor[] displayProperties = { NameProperty, DescriptionProperty, DataTypeProperty, LengthProperty, DecimalsProperty, IsDynamicProperty };

        public SystemVariable(Schema schema, string name, string physicalName, string description, SysVarDataType dataType,
            int length, int decimals, bool isDynamic, string programName, bool isDaltavoFunction)
            : base(schema)
        {
            // Blanks are trimmed first, then every leading asterisk, so " *DATE " becomes "DATE"
            // and "**X" becomes "X"; the physical name keeps its text apart from blanks. A null
            // argument to any Trim call throws NullReferenceException.
            this.name = name.Trim().TrimStart('*');
            this.physicalName = physicalName.Trim();
            this.description = description.Trim();
            this.dataType = dataType;
            this.length = length;
            this.decimals = decimals;
            this.isDynamic = isDynamic;
            this.programName = programName.Trim();
            this.isDaltavoFunction = isDaltavoFunction;
        }

        public override string DisplayClassName
        {
            get { return Resources.DispSysVar; }
        }

        public override PropertyDescriptor[] DisplayProperties
        {
            get { return displayProperties; }
        }

        public override string UniqueKey
        {
            // The key uses Name after the asterisk was stripped, so "*DATE" and "DATE" under one
            // parent give the same key.
            get { return CreateUniqueKey("SVAR", Parent.UniqueKey, Name); }
        }

        public string Name
        {
            get { return name; }
        }

        /// <summary>
        /// A system variable has a single name, so both alternate names give back the main values.
        /// </summary>
        public string AlternateName
        {
            get { return name; }
        }

        public string PhysicalName
        {
            get { return physicalName; }
        }

        public string PhysicalAlternateName
        {
            get { return physicalName; }
        }

        public string Description
        {
            get { return description; }
        }

        public SysVarDataType DataType
        {
            get { return dataType; }
        }

        public int Length
        {
            get { return length; }
        }

        public int Decimals
        {
            get { return decimals; }
        }

        /// <summary>
        /// True when the value is worked out each time it is used (a derived variable).
        /// </summary>
        public bool IsDynamic
        {
            get { return isDynamic; }
        }

        /// <summary>
        /// The program that works out the value.
        /// </summary>
        public string ProgramName
        {
            get { return programName; }
        }

        public bool IsDaltavoFunction
        {
            get { return isDaltavoFunction; }
        }
    }

    /// <summary>
    /// None is one shared plain instance; a search without constraint can compare against it by
    /// reference.
    /// </summary>
    internal class SysVarSearchConstraint
    {
        public static readonly SysVarSearchConstraint None = new SysVarSearchConstraint();

        public class Alpha : SysVarSearchConstraint, IAlphaSearchConstraint
        {
            private readonly int index;

            /// <summary>
            /// The index is stored as given, with no range check.
            /// </summary>
            public Alpha(int index)
            {
                this.index = index;
            }

            public int Index
            {
                get { return index; }
            }
        }

        public class NameIn : SysVarSearchConstraint, INameInConstraint
        {
            private readonly ICollection<string> names;

            /// <summary>
            /// The params array itself is stored; as an ICollection&lt;string&gt; an array rejects
            /// Add and Remove with NotSupportedException.
            /// </summary>
            public NameIn(params string[] names)
            {
                this.names = names;
            }

            /// <summary>
            /// The collection is kept by reference, so later changes by the caller show through
            /// Names.
            /// </summary>
            public NameIn(ICollection<string> names)
            {
                this.names = names;
            }

            public ICollection<string> Names
            {
                get { return names; }
            }

            /// <summary>
            /// Lets code that holds only an INameInConstraint make a new constraint of the same
            /// kind with another name list.
            /// </summary>
            public INameInConstraint CreateNew(ICollection<string> names)
            {
                return new NameIn(names);
            }
        }
    }

    /// <summary>
    /// Mirrors SysVarSearchConstraint for fields, so the two kinds of search cannot be mixed up by
    /// type.
    /// </summary>
    internal class FieldSearchConstraint
    {
        public static readonly FieldSearchConstraint None = new FieldSearchConstraint();

        public class Alpha : FieldSearchConstraint, IAlphaSearchConstraint
        {
            private readonly int index;

            public Alpha(int index)
            {
                this.index = index;
            }

            public int Index
            {
                get { return index; }
            }
        }

        public class NameIn : FieldSearchConstraint, INameInConstraint
        {
            private readonly ICollection<string> names;

            public NameIn(params string[] names)
            {
                this.names = names;
            }

            public NameIn(ICollection<string> names)
            {
                this.names = names;
            }

            public ICollection<string> Names
            {
                get { return names; }
            }

            public INameInConstraint CreateNew(ICollection<string> names)
            {
                return new NameIn(names);
            }
        }
    }

    internal class FieldSearchInfo : RetrieveObjectsInfo<FieldSearchConstraint>
    {
        /// <summary>
        /// Only Constraint is set; every other setting of RetrieveObjectsInfo keeps its default.
        /// </summary>
        public static implicit operator FieldSearchInfo(FieldSearchConstraint constraint)
        {
            return new FieldSearchInfo { Constraint = constraint };
        }
    }

    /// <summary>
    /// Connecting to a server failed; the inner exception tells why.
    /// </summary>
    internal class ServerConnectException : System.Exception
    {
        /// <summary>
        /// Both values go straight to System.Exception, which keeps the cause as InnerException.
        /// </summary>
        public ServerConnectException(string message, System.Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
