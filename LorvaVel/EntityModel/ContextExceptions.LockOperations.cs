/*
 * Exceptions for context thread affinity and object locking. ObjectAlreadyLockedException records
 * whether the current session holds the lock, together with the owning job's info, both passed in
 * by the thrower with its own message. The other two exceptions carry only a message.
 */
using System;

namespace LorvaVel.EntityModel
{
    public class CrossThreadException : Exception
    {
        public CrossThreadException() : base("An instance of a Context can only be used in the same thread as the one it is created on.") { }
    }

    public class ObjectAlreadyLockedException : Exception
    {
        readonly bool isLockedByCurrentSession;
        readonly LockOwnerJobInfo jobInfo;

        public bool IsLockedByCurrentSession
        {
            get { return isLockedByCurrentSession; }
        }
        public LockOwnerJobInfo JobInfo
        {
            get { return jobInfo; }
        }

        /// <summary>
        /// The caller supplies the message; nothing here derives it from the flag or the job info.
        /// </summary>
        public ObjectAlreadyLockedException(bool isLockedByCurrentSession, LockOwnerJobInfo jobInfo, string message)
            : base(message)
        {
            this.jobInfo = jobInfo;
            this.isLockedByCurrentSession = isLockedByCurrentSession;
        }
    }

    public class ObjectUnlockFailException : Exception
    {
        public ObjectUnlockFailException(string message) : base(message) { }
    }
}
