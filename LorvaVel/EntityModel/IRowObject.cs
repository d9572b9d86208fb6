namespace LorvaVel.EntityModel
{
  /// <summary>
  /// Representation of a row object in a data table.
  /// </summary>
  public interface IRowObject
  {
    DataObjectState State { get; }
    /// <summary>
    /// Check HasRRN before reading RRN.
    /// </summary>
    bool HasRRN { get; }
    long RRN { get; }
    /// <summary>
    /// Acts on State, which reports the row's position in the New, Modified and Deleted lifecycle.
    /// </summary>
    void TreatAsNew();

    /// <summary>
    /// Insert a value into the specified column bypassing any event delegates.
    /// </summary>
    void SetValue(Column column, object value);

    /// <summary>
    /// Retrieve the value of the specified column.
    /// </summary>
    object GetValue(Column column);
  }
}
