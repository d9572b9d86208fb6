namespace LorvaVel.EntityModel
{
  /// <summary>
  /// Provides constants to specify IBMi email priority header.
  /// </summary>
  public enum IbmMailPriority
  {
    /// <summary>
    /// Mail has normal priority.
    /// </summary>
    Normal = 0,

    /// <summary>
    /// Mail has low priority.
    /// </summary>
    Low = 1,

    /// <summary>
    /// Mail has urgent priority.
    /// </summary>
    Urgent = 2,
  }
}
