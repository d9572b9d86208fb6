namespace LorvaVel
{
  /// <summary>
  /// Represents the field value validation status.
  /// </summary>
  public enum FieldFormatStatus
  {
    /// <summary>
    /// The validation process for the field has succeeded.
    /// </summary>
    Ok = 0,

    /// <summary>
    /// The field does not allow NULL as a value.
    /// </summary>
    SQLNullNotAllowed = 1,

    /// <summary>
    /// The field value contains lower case letters.
    /// </summary>
    ContainsLowerCase = 2,

    /// <summary>
    /// The field value contains NULL values (0x00).
    /// </summary>
    ContainsNull = 3,

    /// <summary>
    /// The field value does not have the full length.
    /// </summary>
    FieldNotFullLength = 4,

    /// <summary>
    /// The field value is not a valid IBM i name.
    /// </summary>
    InvalidIBMiName = 5,

    /// <summary>
    /// The field does not allow negative numbers as a value.
    /// </summary>
    NegativeNumberNotAllowed = 6,

    /// <summary>
    /// The field value contains DBCS characters.
    /// </summary>
    DBCSCharactersNotAllowed = 7,

    /// <summary>
    /// The field value contains SBCS characters.
    /// </summary>
    SBCSCharactersNotAllowed = 8,

    /// <summary>
    /// The field value contains mixed byte characters.
    /// </summary>
    MixedByteCharactersNotAllowed = 9,

    /// <summary>
    /// The field value is too large
    /// </summary>
    ValueTooLarge = 10,

    /// <summary>
    /// The field data have too many decimals.
    /// </summary>
    TooManyDecimals = 11,

    /// <summary>
    /// The field data does not have the proper format for the base data type.
    /// </summary>
    InvalidFormatForBaseType = 12
  }
}
