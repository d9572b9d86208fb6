namespace LorvaVel
{
  /// <summary>
  /// Provides constants to specify basic special field values.
  /// </summary>
  internal enum SpecialFieldValue
  {
    /// <summary>
    /// No special value. The field contains a valid value.
    /// </summary>
    None = 0,

    /// <summary>
    /// Special value representing the SQL NULL value.
    /// </summary>
    SQLNull = 1
  }
}
