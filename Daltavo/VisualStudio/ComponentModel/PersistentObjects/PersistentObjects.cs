/*
 * Enums for persistent object settings: parameter directions, numeric and lock key types, column
 * access and relationship options.
 */
namespace Daltavo.VisualStudio.ComponentModel.PersistentObjects
{
    using System;
    using System.Collections.Concurrent;
    using System.ComponentModel;
    using System.Xml.Serialization;
    using Daltavo.VisualStudio.ComponentModel.PersistentObjectFeatures;
    using Daltavo.VisualStudio.SchemaModel;

    internal enum ProgramParameterDirection
	{
		In = 0, Out = 1, Both = 2
	}

	internal enum NumericDataType
	{
		Default = 0, Int16 = 1, Int32 = 2, Int64 = 3, UInt16 = 4, UInt32 = 5, Single = 6, Double = 7, Decimal = 8, Byte = 9, SByte = 10
	}

    internal enum ColumnAccess
    {
        ReadWrite = 0,
        Read = 1,
        Write = 2,
        None = 3
    }

    public enum KeyExpressionType
    {
        Field = 0,
        Value = 1,
        Variable = 2
    }

    /// <summary>
    /// No explicit values, so members number from String = 0 to Boolean = 12 in declaration order;
    /// reordering them changes the stored numbers.
    /// </summary>
    internal enum LogicalLockIdentifierDataType
	{
		String, Int16, Int32, Int64, UInt16, UInt32, UInt64, Single, Double, Decimal, Byte, Char, Boolean
	}

    internal enum FunctionParameterDirection
    {
        In = 0, Out = 1, Both = 2
    }

    /// <summary>
    /// Numbers differ from SchemaModel.RelationshipType, where One is 0 and Many is 1, so
    /// converting by integer value turns One here (1) into Many there.
    /// </summary>
    public enum RelationshipType
    {
        One = 1, Many = 2
    }

    public enum RelationshipAutoTransferForeignKeyValues
    {
        BeforeDatabaseUpdate = 0, AfterDatabaseUpdate = 1
    }

    /// <summary>
    /// All is 7, the OR of NewRelation, ExistingRelation and RemovedRelation (1 | 2 | 4); None is
    /// 0.
    /// </summary>
    [Flags]
    [Editor(typeof(Daltavo.VisualStudio.Utils.FlagEnumUIEditor), typeof(System.Drawing.Design.UITypeEditor))]
    public enum RelationshipAutoTransferForeignKeyValuesFor
    {
        None = 0, NewRelation = 1, ExistingRelation = 2, RemovedRelation = 4, All = 7
    }
    public enum RelationshipForeignKeysLocation
    {
        Child = 0, Parent = 1
    }
}
