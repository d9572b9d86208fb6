using System;

namespace LorvaVel.EntityModel
{
    /// <summary>
    /// Provides information about the <see cref="ContextEvents.LockObjectForUpdate"/> event.
    /// </summary>
    public class LockObjectEventArgs
    {
        /// <summary>
        /// The object being passed. This will either be an instance of a <see cref="DataContainer"/> or a <see cref="DataContainer">collection</see>.
        /// </summary>
        public object Object
        {
            get;
            private set;
        }

        /// <summary>
        /// Some information tha will be included when it calls the <see cref="ContextEvents.UnlockObjectAfterUpdate"/>. You can pass in some locking
        /// information like ID and Version numbers.
        /// </summary>
        public object Info
        {
            get;
            set;
        }

        /// <summary>
        /// Have to be set either true or false. If null, then exception is thrown.
        /// </summary>
        public bool? Successful
        {
            get;
            set;
        }

        /// <summary>
        /// Successful starts as null so a handler that does not set it can be told apart from one
        /// that reports failure.
        /// </summary>
        public LockObjectEventArgs(object obj)
        {
            this.Object = obj;
            this.Successful = null;
            this.Info = null;
        }
    }

    /// <summary>
    /// Provides information about the <see cref="ContextEvents.UnlockObjectAfterUpdate"/> event.
    /// </summary>
    public class UnlockObjectEventArgs
    {
        public object Object { get; private set; }
        public object Info { get; private set; }
        public bool Successful { get; set; }


        /// <summary>
        /// Defaults to success, so a handler only has to set Successful on failure.
        /// </summary>
        public UnlockObjectEventArgs(object obj, object lockInfo)
        {
            this.Object = obj;
            this.Successful = true;
            this.Info = lockInfo;
        }
    }
}
