namespace LorvaVel.EntityModel
{
  /// <summary>
  /// Provides constants to specify IBMi email importance.
  /// </summary>
  public enum IbmMailImportance
  {
    /// <summary>
    /// Mail has normal importance sensitivity.
    /// </summary>
    Normal = 0,

    /// <summary>
    /// Mail has low importance sensitivity.
    /// </summary>
    Low = 1,

    /// <summary>
    ///  Mail has high importance sensitivity.
    /// </summary>
    High = 2,
  }
}
