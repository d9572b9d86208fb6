/*
 * Declares the handler type for events that carry a LockObjectEventArgs.
 */
namespace LorvaVel.EntityModel
{
	public delegate void LockObjectEventHandler(object sender, LockObjectEventArgs args);
}
