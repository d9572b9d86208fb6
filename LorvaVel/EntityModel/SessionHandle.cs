using System;

namespace LorvaVel.EntityModel
{
    /// <summary>
    /// A runtime session handed out by the ConnectionPool. The root context keeps it until
    /// Disconnect, which gives it back to the pool; callers only borrow it in using blocks, so
    /// Dispose leaves the session as it is.
    /// </summary>
    internal class SessionHandle : IDisposable
    {
        readonly Session session;

        internal SessionHandle(Session session)
        {
            this.session = session;
        }

        public bool IsConnected
        {
            get { return session.Connected; }
        }

        /// <summary>
        /// The runtime creates its IBMi services only when the connected server runs on an IBM i.
        /// </summary>
        public bool IsConnectedToIbmSystem
        {
            get { return session.Connected && session.IBMi != null; }
        }

        public void Dispose()
        {
        }

        public static implicit operator Session(SessionHandle handle)
        {
            return handle.session;
        }

        public static explicit operator IBMi(SessionHandle handle)
        {
            return handle.session.IBMi;
        }
    }
}
