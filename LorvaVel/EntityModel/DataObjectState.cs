namespace LorvaVel.EntityModel
{
  /// <summary>
  /// Represent the possible row object states.
  /// </summary>
  public enum DataObjectState
  {
    /// <summary>
    /// Really is Unknown State, not stored,  the state could not be determined.
    /// </summary>
    Detached = 0,

    /// <summary>
    /// The object is newly created and only reside on the client.
    /// </summary>
    New = 1,

    /// <summary>
    /// The object is unmodified, is stored on the server
    /// </summary>
    Unmodified = 2,

    /// <summary>
    /// The object has been modified since last update to the server
    /// </summary>
    Modified = 3,

    /// <summary>
    /// The object has been marked for deletion, but lives on the client until updated to the server.
    /// </summary>
    Deleted = 4,

    /// <summary>
    /// The data object is in readonly view mode, not in edit mode.
    /// </summary>
    Readonly = 5
  }
}
