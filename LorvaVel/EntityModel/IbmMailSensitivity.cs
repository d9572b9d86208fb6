namespace LorvaVel.EntityModel
{
  /// <summary>
  /// Provides constants to specify IBMi email importance.
  /// </summary>
  public enum IbmMailSensitivity
  {
    /// <summary>
    /// Mail has no sensitivity.
    /// </summary>
    None = 0,

    /// <summary>
    /// Mail is personal.
    /// </summary>
    Personal = 1,

    /// <summary>
    /// Mail is private.
    /// </summary>
    Private = 2,

    /// <summary>
    /// Mail is confidential.
    /// </summary>
    Confidential = 3
  }
}
