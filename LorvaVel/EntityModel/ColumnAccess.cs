namespace LorvaVel.EntityModel
{
  /// <summary>
  /// Provides the allowed access to a column data or value.
  /// </summary>
  public enum ColumnAccess
  {
    /// <summary>
    /// Allow read and write access.
    /// </summary>
    ReadWrite,

    /// <summary>
    /// Allow readonly access.
    /// </summary>
    Read,

    /// <summary>
    /// Allow writeonly access.
    /// </summary>
    Write,

    /// <summary>
    /// Not allowing any access.
    /// </summary>
    None
  }
}
