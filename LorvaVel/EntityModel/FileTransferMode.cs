namespace LorvaVel.EntityModel
{
  /// <summary>
  /// Provides constants to specify file transfer mode for sending files to IBM i.
  /// </summary>
  public enum FileTransferMode
  {
    /// <summary>
    /// Send file is text mode.
    /// </summary>
    Text,

    /// <summary>
    /// Send file as a block of bytes (binary mode).
    /// </summary>
    Binary,
  }
}
