using System;

namespace LorvaVel
{
  /// <summary>
  /// Provides constants to specify basic AS400 field data types.
  /// </summary>
  public enum FieldType : int
  {
    /// <summary>
    /// Type alphabetic (char).
    /// </summary>
    Alpha = 'A',

    /// <summary>
    /// Type packed decimal.
    /// </summary>
    Packed = 'P',

    /// <summary>
    /// Type zoned decimal.
    /// </summary>
    Signed = 'S',

    /// <summary>
    /// Format alphabetic (char).
    /// </summary>
    Char = 'H',

    /// <summary>
    /// Format alphabetic (char).
    /// </summary>
    String = 'H',

    /// <summary>
    /// Defines that the field will store a clob.
    /// </summary>
    Clob = '3',

    /// <summary>
    /// Defines a fixed length double-byte character field.
    /// </summary>
    NChar = '8',

    /// <summary>
    /// Defines a varying length double-byte character field.
    /// </summary>
    NVarchar = '9',

    /// <summary>
    /// Defines that the field will store a 64 bit integer number.
    /// </summary>
    Integer = 'I',

    /// <summary>
    /// Defines that the field will store a double precision number.
    /// </summary>
    Float = 'F',

    /// <summary>
    /// Defines that the field will store a yes/no indicator field.
    /// </summary>
    Boolean = 'Y',

    /// <summary>
    /// Defines that the field has a date and time format.
    /// </summary>
    Datetime = 'Z',

    /// <summary>
    /// Defines that the field has a time format.
    /// </summary>
    Time = 'M',

    /// <summary>
    /// Defines a date format field.
    /// </summary>
    Date = 'E',

    /// <summary>
    /// Defines a None character data field.
    /// </summary>
    Binary = 'B',

    /// <summary>
    /// Defines a varying None character field.
    /// </summary>
    Varbinary = '2',

    /// <summary>
    /// Defines a blob field.
    /// </summary>
    Blob = '4'
  }
}
