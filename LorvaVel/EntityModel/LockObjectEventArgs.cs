namespace LorvaVel.EntityModel
{
  /// <summary>
  /// Represents the method that will handle an event for which one or more
  /// locked objects are recovered or deleted on the server.
  /// </summary>
  public delegate void LockObjectEventHandler(object sender, LockObjectEventArgs args);
}
