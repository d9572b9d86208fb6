/*
 * Exception reporting that an update lock could not be acquired; it keeps the object being locked
 * in Object.
 */
using System;

namespace LorvaVel.EntityModel
{
    public class AcquireUpdateLockTimeoutException : Exception
    {
        public object Object { get; private set; }

        public AcquireUpdateLockTimeoutException(object obj) : base(Res.Text("Fail to acquire update lock for the specified object"))
        {
            Object = obj;
        }
    }
}
