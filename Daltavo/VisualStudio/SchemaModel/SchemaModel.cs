/*
 * Expression and system variable kinds, and a delegate that fetches extended info for a
 * SchemaObject.
 */
namespace Daltavo.VisualStudio.SchemaModel
{
    using System;
    internal enum ExpressionType
    {
        Empty = 0, StringValue = 1, NumberValue = 2, Variable = 3, Field = 4
    }

    internal enum SysVarDataType
    {
        Numeric = 0, String = 1
    }

    internal delegate SchemaObjectExtendedInfo RetrieveExtendedInfoDelegate(SchemaObject schemaObject);
}
