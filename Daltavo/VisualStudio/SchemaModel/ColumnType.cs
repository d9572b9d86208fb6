/*
 * Schema model naming and constraint interfaces, with enums for relationship, column and field
 * kinds.
 */
namespace Daltavo.VisualStudio.SchemaModel
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using System.ComponentModel;
    using Daltavo.VisualStudio.ComponentModel.PersistentObjectFeatures;

    /// <summary>
    /// Declared in this namespace, so code inside SchemaModel resolves IDescription here rather
    /// than through the PersistentObjectFeatures using directive.
    /// </summary>
    internal interface IDescription
    {
        string Description { get; }
    }

    internal interface ILogicalName
    {
        string Name { get; }
        string AlternateName { get; }
    }

    internal interface IDaltavoName
    {
        string PhysicalName { get; }
        string PhysicalAlternateName { get; }
    }

    internal interface IAlphaSearchConstraint
    {
        int Index { get; }
    }

    internal interface INameInConstraint
    {
        System.Collections.Generic.ICollection<string> Names { get; }
        /// <summary>
        /// Builds a new constraint from the given names; Names itself has no setter in this
        /// contract.
        /// </summary>
        INameInConstraint CreateNew(System.Collections.Generic.ICollection<string> names);
    }

    internal enum RelationshipType
    {
        One = 0, Many = 1
    }

    /// <summary>
    /// Starts at 1, so default(ColumnType) is 0 and matches no named member.
    /// </summary>
    public enum ColumnType
    {
        Real = 1, VirtualRead = 2, VirtualWrite = 3, VirtualReadWrite = 4
    }

    internal enum FieldType
    {
        Alpha = 0,
        Packed = 1,
        Signed = 2,
        String = 3,
        Clob = 4,
        Integer = 5,
        Float = 6,
        Datetime = 7,
        Time = 8,
        Date = 9,
        Binary = 10,
        Varbinary = 11,
        Blob = 12,
        Boolean = 13,
        NChar = 14,
        NVarchar = 15,
        /// <summary>
        /// Stands apart at 99, leaving 16 to 98 unused.
        /// </summary>
        Unknown = 99
    }
}
