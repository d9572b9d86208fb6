namespace LorvaVel.EntityModel
{
  /// <summary>
  /// Specifies the level of access for an integrated file system file.
  /// </summary>
  public enum FileAuthority : int
  {
    /// <summary>
    /// Do not grant any specific authority to the stream at open time.
    /// </summary>
    None = 'N',

    /// <summary>
    /// Grant read, write and execute authorities to the stream at open time.
    /// </summary>
    FullControl = 'A',

    /// <summary>
    /// Grant read and execute authority to the stream at open time.
    /// </summary>
    ReadExecuteOnly = 'R'
  }
}
