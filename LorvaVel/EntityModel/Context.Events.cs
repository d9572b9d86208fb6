namespace LorvaVel.EntityModel
{
    /// <summary>
    /// Provide event handlers for the <see cref="Context"/> object.
    /// </summary>
    /// <remarks>
    /// When you assign your own event handler method to the <see cref="LockObjectForUpdate"/> event, your function will be called when EM
    /// locks and retrieves a <see cref="DataContainer" /> object for update.
    /// The event handler methos signatures should match <seealso cref="LorvaVel.EntityModel.ContextEvents.LockObjectForUpdate"/>.<br />
    /// </remarks>
    public class ContextEvents
    {
        public event  LockObjectEventHandler LockObjectForUpdate;
        public event UnlockObjectEventHandler UnlockObjectAfterUpdate;


        /// <summary>
        /// Returns null when no handler is attached, so the caller can tell that from a handler's
        /// false; with several handlers only the last one's result and info remain.
        /// </summary>
        internal bool? InvokeLockObject(object obj, out object lockInfo)
        {
            bool? success = null;
            lockInfo = null;
            if (LockObjectForUpdate != null)
            {
                var ea = new LockObjectEventArgs(obj);
                LockObjectForUpdate(this, ea);

                success = ea.Successful;
                lockInfo = ea.Info;
            }
            return success;
        }

        /// <summary>
        /// With no handler the unlock is reported as successful.
        /// </summary>
        internal bool InvokeUnlockObject(object obj, object lockInfo)
        {
            bool success = true;
            if (UnlockObjectAfterUpdate != null)
            {
                var ea = new UnlockObjectEventArgs(obj, lockInfo);
                UnlockObjectAfterUpdate(this, ea);
                success = ea.Successful;
            }
            return success;
        }
    }
}
