using System;

namespace LorvaVel.EntityModel
{
  /// <summary>
  /// Specify attributes for the input data.
  /// </summary>
  [Flags]
  public enum InputAttributes
  {
    /// <summary>
    ///  No specific input attributes.
    /// </summary>
    None = 0,

    /// <summary>
    /// Allow database null values as input.
    /// </summary>
    AllowDbNull = 0x01,

    /// <summary>
    /// The values are sent as unsigned numbers.
    /// </summary>
    Unsigned = 0x02,

    /// <summary>
    /// The DateTime values should be stored as UTC. 
    /// </summary>
    DateTimeInUtc = 0x04,

    /// <summary>
    /// Allow lower case letters.
    /// </summary>
    AllowLowercase = 0x08,

    /// <summary>
    /// Allow null (0x00) characters.
    /// </summary>
    AllowNull = 0x10,

    /// <summary>
    /// Data that does not fill the entire length of the field is invalid.
    /// </summary>
    FullLengthFillCheck = 0x20,

    /// <summary>
    /// Validate the name structure of the value as a valid IBM i name.
    /// </summary>
    ShouldValidateName = 0x40,

    /// <summary>
    /// Allow blanks (spaces only). This shoud be used in conjunction with AllowNull.
    /// </summary>
    AllowBlanks = 0x80,

    /// <summary>
    /// Unicode is supported.
    /// </summary>
    Unicode = 0x100
  }
}
