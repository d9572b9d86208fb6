namespace LorvaVel.EntityModel
{
  /// <summary>
  /// Provides constants to specify basic data validation error types.
  /// </summary>
  public enum BasicValidationError
  {
    /// <summary>
    /// No error.
    /// </summary>
    None = 0,

    /// <summary>
    /// The field does not allow NULL as a value.
    /// </summary>
    SQLNullNotAllowed = (int)FieldFormatStatus.SQLNullNotAllowed,

    /// <summary>
    /// The field value contains lower case letters.
    /// </summary>
    ContainsLowerCase = (int)FieldFormatStatus.ContainsLowerCase,

    /// <summary>
    /// The field value contains NULL values (0x00).
    /// </summary>
    ContainsNull = (int)FieldFormatStatus.ContainsNull,

    /// <summary>
    /// The field value does not have the full length.
    /// </summary>
    FieldNotFullLength = (int)FieldFormatStatus.FieldNotFullLength,

    /// <summary>
    /// The field value is not a valid IBM i name.
    /// </summary>
    InvalidIBMiName = (int)FieldFormatStatus.InvalidIBMiName,

    /// <summary>
    /// The field does not allow negative numbers as a value.
    /// </summary>
    NegativeNumberNotAllowed = (int)FieldFormatStatus.NegativeNumberNotAllowed,

    /// <summary>
    /// The field value contains DBCS characters.
    /// </summary>
    DBCSCharactersNotAllowed = (int)FieldFormatStatus.DBCSCharactersNotAllowed,

    /// <summary>
    /// The field value contains SBCS characters.
    /// </summary>
    SBCSCharactersNotAllowed = (int)FieldFormatStatus.SBCSCharactersNotAllowed,

    /// <summary>
    /// The field value contains mixed byte characters.
    /// </summary>
    MixedByteCharactersNotAllowed = (int)FieldFormatStatus.MixedByteCharactersNotAllowed,

    /// <summary>
    /// The field value is too large.
    /// </summary>
    ValueTooLarge = (int)FieldFormatStatus.ValueTooLarge,

    /// <summary>
    /// The field data have too many decimals.
    /// </summary>
    TooManyDecimals = (int)FieldFormatStatus.TooManyDecimals,

    /// <summary>
    /// The field data does not have the proper format for the base data type.
    /// </summary>
    InvalidFormatForBaseType = (int)FieldFormatStatus.InvalidFormatForBaseType,

    //Additional validation options:
    #region Additional Validation Errors
    /// <summary>
    /// Representation of a data type not supported.
    /// </summary>
    DataTypeNotSupported = 10001,

    /// <summary>
    /// The file path of the column data source engine is invalid.
    /// </summary>
    InvalidDataFilePath = 10002,
    #endregion //Additional Validation Errors
  }
}
