namespace LorvaVel.EntityModel
{
  /// <summary>
  /// Defines the type of a row object data table column.
  /// </summary>
  public enum ColumnType
  {
    /// <summary>
    /// A real database table column.
    /// </summary>
    Real = 1,

    /// <summary>
    /// A virtual column that has a read function event.
    /// </summary>
    VirtualRead = 2,

    /// <summary>
    /// A virtual column that has a write function event.
    /// </summary>
    VirtualWrite = 3,

    /// <summary>
    /// A virtual column that has both read and write functions events.
    /// </summary>
    VirtualReadWrite = 4
  }
}
