using System.Collections.Generic;

namespace LorvaVel
{
    /// <summary>
    /// Base for data area access; the subclasses do the server exchange in Process.
    /// </summary>
    class IBMiDataArea
    {
        // fields for data area
        protected internal string m_Name;
        protected internal string m_Library;

        // fields for general server connection
        protected internal Session m_OwnerSession;
        protected internal List<StatusMessage> m_Messages;
        protected internal string m_ReturnCode;

        // constructor
        internal IBMiDataArea(Session session, 
            string name, string library)
        {
            m_OwnerSession = session;
            m_Name = name;
            m_Library = library;
        }

        // properties (used by all)
        public string ReturnCode
        {
            get { return m_ReturnCode; }
        }

        public List<StatusMessage> Messages
        {
            get { return m_Messages; }
        }

        // methods

        /// <summary>
        /// Perform the interaction with the server
        /// </summary>
        /// <param name="action">G=get, P=put (must be a capital)</param>
        /// <param name="lockUnlock">whether to lock on a get, or unlock on a put</param>
        protected internal virtual void Process(char action, bool lockUnlock)
        {
        }
    }
}
