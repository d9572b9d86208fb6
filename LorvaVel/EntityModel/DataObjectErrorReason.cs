namespace LorvaVel.EntityModel
{
  /// <summary>
  /// Contain the possible reasons while a row error was flagged.
  /// </summary>
  public enum DataObjectErrorReason
  {
    /// <summary>
    /// Prevalidation error, the data is invalid and cannot posted to the server.
    /// </summary>
    PrevalidationError = 0,

    /// <summary>
    /// Fatal server error, something unexpected happened.
    /// </summary>
    FatalError = 1,

    /// <summary>
    /// Validation error marked by the server when post the data to the server.
    /// </summary>
    ValidationError = 2,

    /// <summary>
    /// No data was found for the object.
    /// </summary>
    NoRecord = 3,

    /// <summary>
    /// Tried to read the next record from the record source when it's allready at the end of the data source.
    /// </summary>
    EndOfFileReached = 4,

    /// <summary>
    /// Tried to read the previous record from the record source when it's allready at the start of the data source.
    /// </summary>
    BeginningOfFileReached = 5,

    /// <summary>
    /// Tried to create a new object using keys values that do not match any record.
    /// </summary>
    KeyNotFound = 6,

    /// <summary>
    /// Server side row key columns does not allow duplicate values.
    /// </summary>
    KeyAlreadyExists = 7,
  }
}
