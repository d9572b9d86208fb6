using System;
using LorvaVel;

namespace LorvaVel.EntityModel
{
  /// <summary>
  /// Provides the constans to specify the database source type.
  /// </summary>
  public enum DataSourceType
  {
    /// <summary>
    /// Database source (default).
    /// </summary>
    Database = 1,

    /// <summary>
    /// Dataset source.
    /// </summary>
    Dataset = 2
  }

  /// <summary>
  /// Defines the underlying data type of a row object data table column.
  /// </summary>
  public enum DataType
  {
    /// <summary>
    /// Signed 64-bit integer.
    /// </summary>
    Int64 = 0,

    /// <summary>
    /// String value.
    /// </summary>
    String = 1,

    /// <summary>
    /// Signed double-precision floating point number.
    /// </summary>
    Double = 2,

    /// <summary>
    /// A decimal value.
    /// </summary>
    Decimal = 3,

    /// <summary>
    /// Time span and date.
    /// </summary>
    DateTime = 4,

    /// <summary>
    /// Array of bytes.
    /// </summary>
    ByteArray = 5,

    /// <summary>
    /// Signed 32-bit integer number.
    /// </summary>
    Int32 = 6,

    /// <summary>
    /// Signed 16-bit integer number.
    /// </summary>
    Int16 = 7,

    /// <summary>
    /// Signed single-precision floating point number.
    /// </summary>
    Single = 8,

    /// <summary>
    /// Unsigned 8-bit integer number.
    /// </summary>
    Byte = 9,

    /// <summary>
    /// Signed 8-bit integer number.
    /// </summary>
    SByte = 10,

    /// <summary>
    /// Unsigned 16-bit integer number.
    /// </summary>
    UInt16 = 11,

    /// <summary>
    /// Unsigned 32-bit integer number.
    /// </summary>
    UInt32 = 12,

    /// <summary>
    /// Boolean value.
    /// </summary>
    Boolean = 13
  }

  /// <summary>
  /// Provides constants to specify basic AS400 field data types.
  /// </summary>
  public enum FieldType
  {
    /// <summary>
    /// Type alphabetic (char).
    /// </summary>
    Alpha = 0,

    /// <summary>
    /// Type packed decimal.
    /// </summary>
    Packed = 1,

    /// <summary>
    /// Type zoned decimal.
    /// </summary>
    Signed = 2,

    /// <summary>
    /// Format alphabetic (char).
    /// </summary>
    String = 3,

    /// <summary>
    /// Defines that the field will store a clob.
    /// </summary>
    Clob = 4,

    /// <summary>
    /// Defines that the field will store a 64 bit integer number.
    /// </summary>
    Integer = 5,

    /// <summary>
    /// Defines that the field will store a double precision number.
    /// </summary>
    Float = 6,

    /// <summary>
    /// Defines that the field has a date and time format.
    /// </summary>
    Datetime = 7,

    /// <summary>
    /// Defines that the field has a time format.
    /// </summary>
    Time = 8,

    /// <summary>
    /// Defines a date format field.
    /// </summary>
    Date = 9,

    /// <summary>
    /// Defines a None character data field.
    /// </summary>
    Binary = 10,

    /// <summary>
    /// Defines a varying None character field.
    /// </summary>
    Varbinary = 11,

    /// <summary>
    /// Defines a blob field.
    /// </summary>
    Blob = 12,

    /// <summary>
    /// Defines a boolean field.
    /// </summary>
    Boolean = 13,

    /// <summary>
    /// Defines a fixed length double-byte character field.
    /// </summary>
    NChar = 14,

    /// <summary>
    /// Defines a varying length double-byte character field.
    /// </summary>
    NVarchar = 15
  }
}
