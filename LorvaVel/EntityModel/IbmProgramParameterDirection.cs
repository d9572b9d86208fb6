namespace LorvaVel.EntityModel
{
  /// <summary>
  /// Provides constants to specify the data flow direction of a parameter.
  /// </summary>
  public enum IbmProgramParameterDirection
  {
    /// <summary>
    /// Represents the input-only mode.
    /// </summary>
    Input = 0,

    /// <summary>
    /// Represents the Output-only mode.
    /// </summary>
    Output = 1,

    /// <summary>
    /// Represents the input/output mode.
    /// </summary>
    Both = 2
  }
}
