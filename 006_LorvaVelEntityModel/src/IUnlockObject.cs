/*
 * Defines the handler signature for unlock-object events.
 */
namespace LorvaVel.EntityModel
{
    /// <summary>
    /// Follows the .NET event pattern: sender first, then event data.
    /// </summary>
    public delegate void UnlockObjectEventHandler(object sender, UnlockObjectEventArgs args);
}
