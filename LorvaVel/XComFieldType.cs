using System;

namespace LorvaVel
{
  internal enum XComFieldType : sbyte
  {
    /// <summary>
    /// AlphaLower and Long both use 'L', so those two members are equal and cannot be told apart
    /// from a stored value.
    /// </summary>
    Alpha = (sbyte)'A',
    Packed = (sbyte)'P',
    Signed = (sbyte)'S',
    Char = (sbyte)'H',
    ShortChar = (sbyte)'U',
    Varchar = (sbyte)'1',
    Clob = (sbyte)'3',
    AlphaLower = (sbyte)'L',
    CharLower = (sbyte)'K',
    NChar = (sbyte)'8',
    NVarchar = (sbyte)'9',
    Integer = (sbyte)'I',
    /// <summary>
    /// Shares the value 'L' with AlphaLower.
    /// </summary>
    Long = (sbyte)'L',
    Float = (sbyte)'F',
    Double = (sbyte)'D',
    Decimal = (sbyte)'5',
    Datetime = (sbyte)'Z',
    Time = (sbyte)'M',
    Date = (sbyte)'E',
    Binary = (sbyte)'B',
    Varbinary = (sbyte)'2',
    Blob = (sbyte)'4',
    Boolean = (sbyte)'Y',
    Component = (sbyte)'C',
    Variant = (sbyte)'6',
    Tmap = (sbyte)'T',
    Ignore = (sbyte)'X',
    LL2 = (sbyte)'Q',
    /// <summary>
    /// Character year; XComField maps it to ShortChar like Char. The letter is not taken by any
    /// other type.
    /// </summary>
    CharYear = (sbyte)'G'
  }
}
