namespace LorvaVel.EntityModel
{
  /// <summary>
  /// Contain the possible action types.
  /// </summary>
  public enum ConflictResolveMode
  {
    /// <summary>
    /// Keep the object values and move up the new RRN on the server to the object when the object is not deleted.
    /// </summary>
    KeepCurrentValues,
    /// <summary>
    /// Overwrite the objects values and move up the new RRN on the server to the object when the object is not deleted.
    /// </summary>
    OverwriteCurrentValues
  }
}
