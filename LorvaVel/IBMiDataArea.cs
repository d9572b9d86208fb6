namespace LorvaVel
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// This class represents a IBM i data area. 
    /// The base class will be derived into one class
    /// to implement the data area type of Char and another 
    /// class to implement the data type of Numeric.
  	/// A data area can either be a subclass of type IBMiDataAreaChar or IBMiDataAreaNumeric.
	/// The two subclasses will allow you to get and set the data held in the data area.
    /// </summary>
    public class IBMiDataArea
    {
		/// <summary>
		/// The data area name.
		/// </summary>
        protected internal string m_Name;
		/// <summary>
		/// The data area library.
		/// </summary>
        protected internal string m_Library;
		/// <summary>
		/// The session to use to read and write the data area.
		/// </summary>
        protected internal Session m_OwnerSession;
		/// <summary>
		/// A list of messages recorded when reading or writing the data area.
		/// </summary>
        protected internal List<StatusMessage> m_Messages;
		/// <summary>
		///  The return code from the last IBM i interaction.
		/// </summary>
        protected internal string m_ReturnCode;

		/// <summary>
		/// Initialization of a informational data variable .
		/// </summary>
		/// <param name="session">
		/// The session that will be used to read or write the data area.
		/// </param>
		/// <param name="name">
		/// The data area name
		/// </param>
		/// <param name="library">
		/// The name of the library that contains the data area.
		/// </param>
        internal IBMiDataArea(Session session, string name, string library)
        {
            // m_ReturnCode and m_Messages stay null until the first Process call, so ReturnCode
            // and Messages return null on a fresh instance.
            m_OwnerSession = session;
            m_Name = name;
            m_Library = library;
        }

		/// <summary>
		/// Gets the return code from the last process.
		/// </summary>
		/// <value>The return code.</value>
        public string ReturnCode
        {
            get { return m_ReturnCode; }
        }

		/// <summary>
		/// Gets the messages reported while reading or writing the data area.
		/// </summary>
		/// <value>The messages.</value>
        public List<StatusMessage> Messages
        {
            get { return m_Messages; }
        }

		/// <summary>
		/// Process the data area using the supplied action and lock information.
		/// </summary>
		/// <param name="action">The action, 'G' for a Get, 'P' for a put.</param>
		/// <param name="lockUnlock">If true the call will either apply or remove a lock on
		/// the data area.</param>
        protected internal virtual void Process(char   action, bool lockUnlock)
        {
        }
    }
}// end of namespace LorvaVel
