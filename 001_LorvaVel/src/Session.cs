/*
 * Holds one client connection to a remote server job. It also creates and caches the function,
 * field and file definitions used over that connection. Connection attributes are stored through
 * setters that refuse changes while connected, then handed to the XComSession in Connect, which
 * runs a licence check that also sets the short-character cut-off and the protocol version.
 * Definitions requested by name go into dictionaries and a pending queue; ResolveNames maps the
 * queue to identifiers in one batched server call, and SynchronizeFields fetches field attributes
 * in another. Lock, file-copy, file read/write and system-variable helpers each build fixed field
 * sets, call one server function and keep its return code and messages. Disconnect closes
 * communications and empties every cache, map and queue.
 */
using LorvaVel.XCom;
using System;
using System.Collections.Generic;
using System.Text;
using LorvaVel.Utilities;
using System.Windows.Forms;
using System.IO;

namespace LorvaVel
{
    /// <summary>
    /// Maintain a connection to an AS/400 server.
    /// </summary>
    internal class Session
    {
        /// <summary>
        /// Return-code strings returned by server functions. The code in this class compares
        /// results only against ReturnCodeOkay and treats any other value as failure.
        /// </summary>
        public const string ReturnCodeOkay = "OK";
        public const string ReturnCodeError = "ER";
        public const string ReturnCodeNoRecord = "IG";

        /// <summary>
        /// One pending entry for batched name mapping: the name to look up and a two-character type
        /// code, which ResolveNames sends as the LopnLTyp column of the *NAMMAP request.
        /// </summary>
        private struct NameMappingDetails
        {
            public string name;
            public string type;

            public NameMappingDetails(string _name, string _type)
            {
                name = _name;
                type = _type;
            }

            /// <summary>
            /// Type codes used when queueing: Function queues PF, File and Table queue FD, and
            /// every name-based FieldDefinition overload plus AddUnresolvedName queue DF.
            /// </summary>
            public const string TypeFunction = "PF";
            public const string TypeFile = "FD";
            public const string TypeField = "DF";

        } ;

        private string m_Name;
        private string m_ComputerName;
        private bool m_RDMLOnlyISeries;
        private int m_PortNumber;
        private bool m_TCP_NODELAYEnabled;
        private bool m_IPv6Enabled;
        private string m_Partition;
        private string m_LanguageCode;
        private Encoding m_LanguageEncoding;
        private bool m_LanguageIsDBCS;
        private bool m_CommitmentControlOnServer;
        private string m_XRunExceptionalArguments;
        private char m_DivertLocks;
        private int m_JobPriorityExecution;
        private string m_CtoSTranslationTable;
        private string m_StoCTranslationTable;
        private char m_DollarSign;
        private char m_HashSign;
        private char m_AtSign;
        private string m_LogStampFunctionName;
        /// <summary>
        /// Return code of the server function called by the most recent lock, copy, read or write
        /// helper. It stays empty until one of them runs and is not reset by Connect or Disconnect.
        /// </summary>
        private string m_ReturnCode;

        /// <summary>
        /// Connect clears and refills this list, and CheckLicence appends to it on failure. The
        /// lock and file helpers replace it with the called function's Messages list, so a
        /// reference taken earlier from the Messages property can go stale.
        /// </summary>
        private List<StatusMessage> m_Messages;
        private MultilingualString m_Strings;

        private Logger m_Log;
        /// <summary>
        /// Gate for every guarded attribute setter and for Disconnect. Connect sets it just before
        /// the licence check; Disconnect and the Connected getter clear it.
        /// </summary>
        private bool m_ConnectionEstablished;

        /// <summary>
        /// Definition caches keyed by upper-cased text. A definition requested by name and one
        /// requested by identifier share the same dictionary, so a name that equals an identifier
        /// resolves to a single entry.
        /// </summary>
        private Dictionary<string, FieldDefinition> m_Fields;
        private Dictionary<string, Function> m_Functions;
        private Dictionary<string, Table> m_Files;
        /// <summary>
        /// Filled by ResolveNames with the server-returned name as key and the identifier as value;
        /// ResolveNames(supplied, ...) reads it that way round.
        /// </summary>
        private Dictionary<string, string> m_IdentifierToName;
        /// <summary>
        /// Filled by ResolveNames with the identifier as key and the name as value. The name-based
        /// factory methods consult it as a fallback before creating a new definition.
        /// </summary>
        private Dictionary<string, string> m_NameToIdentifier;
        /// <summary>
        /// Queue of names still waiting for a server mapping. It is emptied only by a successful
        /// ResolveNames call or by Disconnect; failures leave it intact so the next call retries
        /// all entries.
        /// </summary>
        private List<NameMappingDetails> m_UnresolvedNames;

        /// <summary>
        /// Created once in the constructor and reused by every later Connect; Disconnect closes its
        /// communications but keeps the object.
        /// </summary>
        internal XComSession Comms;
        private IBMi m_IBMi;

        /// <summary>
        /// Stays 0 until CheckLicence copies the server's std_int value into it. Field definitions
        /// receive it when they are constructed, so definitions created before Connect carry 0
        /// rather than the server value.
        /// </summary>
        private short m_ShortCharCutOff;

        /// <summary>
        /// Helper bound to this session and built in the constructor; it creates uncached field
        /// definitions and list wrappers for the system-variable query.
        /// </summary>
        internal readonly Utility Util;

        internal short ShortCharCutOff
        {
            get { return m_ShortCharCutOff; }
        }

        /// <summary>
        /// Replacement for the built-in field synchronisation exchange. The handler gets the fields
        /// to synchronise and must add the name of each failed field to errorList. It may return an
        /// exception, but SynchronizeFields throws it only when errorList is non-empty.
        /// </summary>
        internal delegate void SynchronizeFieldsDelegate(Session session, ICollection<FieldDefinition> fields, List<String> errorList, out Exception exception );

        /// <summary>
        /// When this is non-null, SynchronizeFields skips its own LOSY001 call and the count check
        /// that follows it.
        /// </summary>
        internal SynchronizeFieldsDelegate SynchronizeFieldsHandler;

        /// <summary>
        /// Create a new session.
        /// </summary>
        /// <param name="name">name to identify the session.  Normally this would be the same as the database name for an IBM i session</param>
        /// <param name="strings">multilingual strings to apply to connection specific error messages</param>
        /// <param name="log">a log in which to place connection specific messages</param>
        internal Session(string name, MultilingualString strings, Logger log)
        {
            // The constructor makes no network call. It only sets defaults and allocates empty
            // caches; a connection exists only after Connect succeeds.
            m_Name  = name;

            // Default connection attributes.
            m_ComputerName  = "localhost";          // override with ComputerName property if necessary
            m_RDMLOnlyISeries       = false;        // set to true if the server iSeries RDML server does not have LorvaVel installed
            m_PortNumber            = 4545;         // override with PortNumber property if necessary
            m_TCP_NODELAYEnabled    = true;         // override with TCP_NODELAYEnabled property if necessary
            m_IPv6Enabled           = false;        // override with IPv6Enabled property if necessary
            m_Partition             = "DEM";        // override with Partition property if necessary
            m_LanguageCode          = "ENG";        // override with LanguageCode property if necessary
            m_LanguageEncoding      = Encoding.Default;     // override with LanguageEncoding property if necessary
            m_LanguageIsDBCS        = false;                // override with LanguageIsDBCS property if necessary
            m_CommitmentControlOnServer   = true;   // override with CommitmentControlOnServer property if necessary
            m_XRunExceptionalArguments    = "";     // override with XRunExceptionalArguments property if necessary
            m_DivertLocks                 = 'Z';
            m_JobPriorityExecution = 20;            // default job priority is 20
            // Both translation tables default to "*JOB" and reach the server only through
            // DefineCommunications in Connect.
            m_CtoSTranslationTable = "*JOB";
            m_StoCTranslationTable = "*JOB";
            m_DollarSign = '$';
            m_HashSign = '#';
            m_AtSign = '@';

            // Starting unconnected lets every guarded setter accept changes until Connect runs.
            m_ConnectionEstablished         = false;

            m_ReturnCode = "";
            m_LogStampFunctionName = "LorvaVel";

            m_Fields = new Dictionary<string, FieldDefinition>();
            m_Functions = new Dictionary<string, Function>();
            m_Files = new Dictionary<string, Table>();
            m_IdentifierToName = new Dictionary<string, string>();
            m_NameToIdentifier = new Dictionary<string, string>();
            m_UnresolvedNames = new List<NameMappingDetails>();

            m_Strings = strings;
            m_Log = log;

            // The communications layer writes to the same log as the session.
            Comms = new LorvaVel.XCom.XComSession(m_Log);

            // Cut-off starts at 0 and is replaced by the licence check; see m_ShortCharCutOff.
            m_ShortCharCutOff = 0;

            m_Messages = new List<StatusMessage>();

            // Util is built last because it keeps a reference to this fully initialised session.
            Util = new Utility(this);

        }

        /// <summary>
        /// Session identifier.
        /// </summary>
        public string Name
        {
            get { return m_Name; }
        }

        /// <summary>
        /// IP address or name of the server.
        /// </summary>
        /// <remarks>A name resolves to an IP address by quering the server load balancer and nameserver.
        /// default is "localhost"</remarks>
        public string ComputerName
        {
            get { return m_ComputerName; }
            set 
            { 
                // Every guarded setter below follows this pattern: values can change only while
                // disconnected and are read by the next Connect. A change attempted while
                // connected throws ConnectionAttributeException and leaves the old value.
                if(!m_ConnectionEstablished)
                    m_ComputerName = value; 
                else
                    throw new ConnectionAttributeException(m_Strings);
            }
        }

        /// <summary>
        /// Communication port number being listened on by the server program.
        /// </summary>
        /// <remarks> default 4545</remarks>
        public int PortNumber
        {
            get { return m_PortNumber; }
            set 
            {
                if (!m_ConnectionEstablished)
                    m_PortNumber = value; 
                else
                    throw new ConnectionAttributeException(m_Strings);
            }
        }

        /// <summary>
        /// Short message optimization enabled or disabled.
        /// </summary>
        /// <remarks> default: enabled</remarks>
        public bool TCP_NODELAYEnabled
        {
            get { return m_TCP_NODELAYEnabled; }
            set 
            { 
                if (!m_ConnectionEstablished)
                    m_TCP_NODELAYEnabled = value; 
                else
                    throw new ConnectionAttributeException(m_Strings);
            }
        }

        /// <summary>
        /// IP version 6 enabled (and a load balancing environment is also needed) or disabled.
        /// </summary>
        /// <remarks> default: disabled</remarks>
        public bool IPv6Enabled
        {
            get { return m_IPv6Enabled; }
            set 
            { 
                if (!m_ConnectionEstablished)
                    m_IPv6Enabled = value; 
                else
                    throw new ConnectionAttributeException(m_Strings);
            }
        }

        /// <summary>
        /// Data partition.
        /// </summary>
        /// <remarks> default "DEM"</remarks>
        public string Partition
        {
            get { return m_Partition; }
            set 
            { 
                if (!m_ConnectionEstablished)
                    m_Partition = value; 
                else
                    throw new ConnectionAttributeException(m_Strings);
            }
        }

        /// <summary>
        /// Language the client wishes to use.
        /// </summary>
        /// <remarks> default "ENG"</remarks>
        public string LanguageCode
        {
            get { return m_LanguageCode; }
            set 
            {
                if (!m_ConnectionEstablished)
                    m_LanguageCode = value; 
                else
                    throw new ConnectionAttributeException(m_Strings);
            }
        }

        /// <summary>
        /// Language Encoding
        /// </summary>
        /// <remarks> default System.Text.Encoding.Default</remarks>
        public Encoding LanguageEncoding
        {
            get { return m_LanguageEncoding; }
            set 
            { 
                if (!m_ConnectionEstablished)
                    m_LanguageEncoding = value; 
                else
                    throw new ConnectionAttributeException(m_Strings);
            }
        }

        /// <summary>
        /// Language is DBCS.
        /// </summary>
        /// <remarks> default: false</remarks>
        public bool LanguageIsDBCS
        {
            get { return m_LanguageIsDBCS; }
            // Unlike the other attributes this setter has no connection guard. A change made while
            // connected is stored, but it reaches the communications layer only at the next
            // Connect's DefineCommunications call.
            set { m_LanguageIsDBCS = value; }
        }

        /// <summary>
        /// Home partition journal enabled to support commitment control.
        /// </summary>
        /// <remarks> default: true</remarks>
        public bool CommitmentControlOnServer
        {
            get { return m_CommitmentControlOnServer; }
            set 
            { 
                if (!m_ConnectionEstablished)
                    m_CommitmentControlOnServer = value; 
                else
                    throw new ConnectionAttributeException(m_Strings);
            }
        }

        /// <summary>
        /// Passed unchanged to DefineCommunications; the default empty string adds nothing.
        /// </summary>
        public string XRunExceptionalArguments
        {
            get { return m_XRunExceptionalArguments; }
            set 
            { 
                if (!m_ConnectionEstablished)
                    m_XRunExceptionalArguments = value; 
                else
                    throw new ConnectionAttributeException(m_Strings);
            }
        }

        public char DivertLocks
        {
            get { return m_DivertLocks; }
            set 
            {
                if (!m_ConnectionEstablished)
                    m_DivertLocks = value;
                else
                    throw new ConnectionAttributeException(m_Strings);
            }
        }

        /// <summary>
        /// Backs the job priority argument passed to DefineCommunications, 20 unless changed before
        /// Connect.
        /// </summary>
        public int PriorityExecution
        {
            get { return m_JobPriorityExecution; }
            set 
            {
                if (!m_ConnectionEstablished)
                    m_JobPriorityExecution = value;
                else
                    throw new ConnectionAttributeException(m_Strings);
            }
        }

        public string CtoSTranslationTable
        {
            get { return m_CtoSTranslationTable; }
            set 
            {
                if (!m_ConnectionEstablished)
                    m_CtoSTranslationTable = value;
                else
                    throw new ConnectionAttributeException(m_Strings);
            }
        }

        public string StoCTranslationTable
        {
            get { return m_StoCTranslationTable; }
            set 
            {
                if (!m_ConnectionEstablished)
                    m_StoCTranslationTable = value;
                else
                    throw new ConnectionAttributeException(m_Strings);
            }
        }

        /// <summary>
        /// The three sign characters default to '$', '#' and '@' and are passed to
        /// DefineCommunications in that order after the translation tables.
        /// </summary>
        public char DollarSign
        {
            get { return m_DollarSign; }
            set 
            {
                if (!m_ConnectionEstablished)
                    m_DollarSign = value;
                else
                    throw new ConnectionAttributeException(m_Strings);
            }
        }

        public char HashSign
        {
            get { return m_HashSign; }
            set 
            {
                if (!m_ConnectionEstablished)
                    m_HashSign = value;
                else
                    throw new ConnectionAttributeException(m_Strings);
            }
        }

        public char AtSign
        {
            get { return m_AtSign; }
            set 
            {
                if (!m_ConnectionEstablished)
                    m_AtSign = value;
                else
                    throw new ConnectionAttributeException(m_Strings);
            }
        }

        /// <summary>
        /// Passed to Comms.Commit and Comms.Rollback on each call rather than to
        /// DefineCommunications, yet it is still guarded like the connection attributes.
        /// </summary>
        public String LogStampFunctionName
        {
            get { return m_LogStampFunctionName; }
            set 
            {
                if (!m_ConnectionEstablished)
                    m_LogStampFunctionName = value;
                else
                    throw new ConnectionAttributeException(m_Strings);
            }
        }


        /// <summary>
        /// Is the session connected to a server.
        /// </summary>
        public bool Connected
        {
            // Reading this property has a side effect. If the session thinks it is connected but
            // Comms reports the link gone, Disconnect runs, which empties every cache and map
            // before false is returned.
            get 
            {
                if (m_ConnectionEstablished && !Comms.Connected )
                    Disconnect();
                return m_ConnectionEstablished;
            }
        }

        /// <summary>
        /// Straight pass-through to the XComSession method of the same name.
        /// </summary>
        internal bool CheckPhysicazenraVexion()
        {
            return Comms.CheckPhysicazenraVexion();
        }

        /// <summary>
        /// Get details about the server.
        /// </summary>
        public IBMi IBMi
        {
            // Connect sets this to a new IBMi when Comms reports an IBM i server and to null
            // otherwise; Disconnect nulls it. The public setter lets callers replace it in
            // between.
            get { return m_IBMi; }
            set { m_IBMi = value; }
        }

        public List<StatusMessage> Messages
        {
            // Returns whichever list m_Messages currently refers to; the lock and file helpers
            // swap in the called function's list.
            get { return m_Messages; }
        }

        public string ReturnCode
        {
            get { return m_ReturnCode; }
        }

        /// <summary>
        /// Connect to the server.
        /// </summary>
        /// <param name="useKerberos">flag to indicate whether to use Kerberos for 1 way authentication</param>
        /// <param name="user">user id to check the password for.  Set to an empty string unless completing an authorization at the client end.</param>
        /// <param name="password">password for the user id.  Account must be set up without local security to authenticate a session remotely eg *USER.  Set to an empty string unless completing an authorization at the client end.</param>
        public void Connect(Boolean useKerberos, String user, String password)
        {
            // A second Connect on a live session is refused before anything is cleared or sent.
            if (m_ConnectionEstablished)
                throw new ConnectionExistsException(m_Strings.MString(MultilingualString.MessageIndex.Connected));

            try
            {
                // Clearing first means the list ends up holding only messages from this attempt:
                // licence failures from CheckLicence, then the Comms messages copied in the
                // finally block.
                m_Messages.Clear();

                // Every connection attribute is captured here in one call. Later changes are
                // blocked by the flag set below, so what is sent here holds for the whole
                // connection.
                Comms.DefineCommunications(m_ComputerName,
                    m_PortNumber, m_TCP_NODELAYEnabled, m_IPv6Enabled, m_Partition, m_LanguageCode,
                    m_LanguageIsDBCS, m_LanguageEncoding,
                    m_XRunExceptionalArguments, m_JobPriorityExecution, m_CommitmentControlOnServer,
                    m_CtoSTranslationTable, m_StoCTranslationTable, m_DollarSign, m_HashSign, m_AtSign, m_Strings);

                // Non-empty user and password are meant only for client-side authorisation; the
                // Connect documentation asks for empty strings otherwise.
                Comms.OpenCommunications(m_RDMLOnlyISeries, useKerberos, user, password);

                // The flag must be true before CheckLicence: Disconnect does nothing while it is
                // false, so a licence failure could not close the communications just opened.
                m_ConnectionEstablished = true;

                // Runs LOSY002 on the new connection. On failure it disconnects and throws
                // LicenceInvalid, so the IBMi assignment below is skipped.
                this.CheckLicence();

                // Only an IBM i server gets an IBMi helper; any other server leaves the property
                // null.
                if (Comms.ConnectedToISeries)
                    m_IBMi = new IBMi(this, m_Strings, m_Log);
                else
                    m_IBMi = null;
            }
            catch (LorvaVel.XCom.XComConnectionExistsException e)
            {
                // The two XCom exception types are re-thrown as the session's own types with the
                // same message. Any other exception, including LicenceInvalid, propagates
                // unchanged.
                throw new ConnectionExistsException(e.Message);
            }
            catch (LorvaVel.XCom.UserIdBlankException ube)
            {
                throw new UserIdBlankException(ube.Message);
            }
            finally
            {
                // The finally block runs on success and on failure, so Comms messages are appended
                // even when opening or the licence check threw. They follow any licence messages
                // CheckLicence already added.
                List<XComMessage> xcomMessages = Comms.GetMessages();

                foreach (XComMessage msg in xcomMessages)
                {
                    StatusMessage smsg = new StatusMessage(msg.MessageId,
                        msg.MessageFile, msg.Text1stLevel, msg.Text2ndLevelLength, msg.Text2ndLevel);
                    m_Messages.Add(smsg);
                }
            }
        }

        /// <summary>
        /// Disconnect from the server.
        /// </summary>
        public void Disconnect()
        {
            // Calling Disconnect on an unconnected session is a no-op, so repeated calls are
            // harmless.
            if (m_ConnectionEstablished)
            {
                // Closing and clearing happen under a lock on the session so another thread
                // locking the same object cannot see half-emptied caches.
                lock (this)
                {
                    // Communications close first; then each cached field, function and table drops
                    // its links through RemoveCyclicDependency before its dictionary is emptied.
                    // Clear empties the same dictionaries without this step.
                    Comms.CloseCommunications();

                    foreach (KeyValuePair<string, FieldDefinition> pair in m_Fields)
                    {
                        pair.Value.RemoveCyclicDependency();
                    }
                    m_Fields.Clear();

                    foreach (KeyValuePair<string, Function> pair in m_Functions)
                    {
                        pair.Value.RemoveCyclicDependency();
                    }
                    m_Functions.Clear();

                    foreach (KeyValuePair<string, Table> pair in m_Files)
                    {
                        pair.Value.RemoveCyclicDependency();
                    }
                    m_Files.Clear();

                    // Name maps and the pending queue go too, so after a reconnect every name must
                    // be resolved again through ResolveNames.
                    m_IdentifierToName.Clear();
                    m_NameToIdentifier.Clear();
                    m_UnresolvedNames.Clear();

                    // The flag is cleared last, inside the lock, after all caches are empty.
                    m_IBMi = null;
                    m_ConnectionEstablished = false;
                }
            }
        }

        /// <summary>
        /// Forwards the level to the communications layer only; the session's own Logger is not
        /// changed here.
        /// </summary>
        internal void SetLoggingLevel(LogLevel logLevel)
        {
            Comms.SetLoggingLevel(logLevel);
        }

        /// <summary>
        /// Create or access an LN function.
        /// </summary>
        /// <param name="name">name of the function being called</param>
        /// <returns>a  function definition</returns>
        public Function Function(string name)
        {
            // Returns the cached function for a name or creates one. Lookup order: the name itself
            // in m_Functions, then the name as a key of m_NameToIdentifier with the mapped value
            // tried in m_Functions, then a new Function that is cached and queued as PF.
            Function function = null;

            // Upper-casing makes the lookup case-insensitive: "cust" and "CUST" share one entry.
            name = name.ToUpper();

            if (!m_Functions.TryGetValue(name, out function))
            {
                // Check if this name is already known and resolved as an identifier
                string identifier;
                // This fallback can only succeed after ResolveNames has filled the map, so before
                // the first resolution every new name creates a new Function.
                if (m_NameToIdentifier.TryGetValue(name, out identifier))
                {
                    m_Functions.TryGetValue(identifier, out function);
                }

                if (function == null)
                {
                    // The new entry is cached under the name, not an identifier; resolving it
                    // later does not add a second key to m_Functions.
                    function = new Function(name, this, m_Strings, m_Log);
                    m_Functions.Add(name, function);

                    m_UnresolvedNames.Add(new NameMappingDetails(name, NameMappingDetails.TypeFunction));
                }
            }

            return function;
        }

        /// <summary>
        /// Identifier-based creation skips the name queue entirely: the identifier is given as both
        /// arguments of the two-string constructor and nothing is added to m_UnresolvedNames.
        /// </summary>
        public Function FunctionByIdentifier(string identifier)
        {
            Function function = null;

            identifier = identifier.ToUpper();

            if (!m_Functions.TryGetValue(identifier, out function))
            {
                function = new Function(identifier, identifier, this, m_Strings, m_Log);
                m_Functions.Add(identifier, function);
            }

            return function;
        }

        /// <summary>
        /// Create or access an LN field definition.
        /// </summary>
        /// <param name="name">name of the function field</param>
        public FieldDefinition FieldDefinition(string name)
        {
            // All name-based FieldDefinition overloads share this shape: upper-case the name, try
            // m_Fields, try the m_NameToIdentifier fallback, and only then construct, cache and
            // queue a DF entry. Type and attribute arguments matter only on creation; an existing
            // definition is returned as it is.
            FieldDefinition fieldDefinition = null;

            name = name.ToUpper();

            if (!m_Fields.TryGetValue(name, out fieldDefinition))
            {
                // Check if this name is already known and resolved as an identifier
                string identifier;
                if (m_NameToIdentifier.TryGetValue(name, out identifier))
                {
                    m_Fields.TryGetValue(identifier, out fieldDefinition);
                }

                if (fieldDefinition == null)
                {
                    // The definition is marked NameType.Name so it can resolve its identifier
                    // later; this overload passes no type, length or cut-off.
                    fieldDefinition = new FieldDefinition(this, name, LorvaVel.FieldDefinition.NameType.Name);
                    m_Fields.Add(name, fieldDefinition);
                    m_UnresolvedNames.Add(new NameMappingDetails(name, NameMappingDetails.TypeField));
                }
            }

            return fieldDefinition;
        }

        /// <summary>
        /// The identifier-based overloads never queue and never use the name maps. If the key is
        /// already cached, the stored definition is returned unchanged and any type or length
        /// arguments are ignored.
        /// </summary>
        public FieldDefinition FieldDefinitionByIdentifier(string identifier)
        {
            FieldDefinition fieldDefinition = null;

            identifier = identifier.ToUpper();

            if (!m_Fields.TryGetValue(identifier, out fieldDefinition))
            {
                fieldDefinition = new FieldDefinition(this, identifier, LorvaVel.FieldDefinition.NameType.Identifier);
                m_Fields.Add(identifier, fieldDefinition);
            }

            return fieldDefinition;
        }

        /// <summary>
        /// From this overload on, constructors also receive the current m_ShortCharCutOff, which is
        /// 0 until the licence check has run.
        /// </summary>
        public FieldDefinition FieldDefinition(string name, FieldType type, int length)
        {
            FieldDefinition fieldDefinition = null;

            name = name.ToUpper();

            if (!m_Fields.TryGetValue(name, out fieldDefinition))
            {
                // Check if this name is already known and resolved as an identifier
                string identifier;
                if (m_NameToIdentifier.TryGetValue(name, out identifier))
                {
                    m_Fields.TryGetValue(identifier, out fieldDefinition);
                }

                if (fieldDefinition == null)
                {
                    fieldDefinition = new FieldDefinition(this, name, LorvaVel.FieldDefinition.NameType.Name, type, length, m_ShortCharCutOff);
                    m_Fields.Add(name, fieldDefinition);
                    m_UnresolvedNames.Add(new NameMappingDetails(name, NameMappingDetails.TypeField));
                }
            }

            return fieldDefinition;
        }

        public FieldDefinition FieldDefinitionByIdentifier(string identifier, FieldType type, int length)
        {
            FieldDefinition fieldDefinition = null;

            identifier = identifier.ToUpper();

            if (!m_Fields.TryGetValue(identifier, out fieldDefinition))
            {
                fieldDefinition = new FieldDefinition(this, identifier, LorvaVel.FieldDefinition.NameType.Identifier, type, length, m_ShortCharCutOff);
                m_Fields.Add(identifier, fieldDefinition);
            }

            return fieldDefinition;
        }

        /// <summary>
        /// DBCS-capable variant with description, label, three column headings and a default value;
        /// the helpers in this class call its identifier twin for their Alpha fields.
        /// </summary>
        public FieldDefinition FieldDefinition(string name, FieldType type, 
            bool dbcsCapable, int length, string description, string label, 
            string columnHeading1, string columnHeading2, string columnHeading3, string defaultValue, bool allowSqlnull, bool datetimeInUTC)
        {
            FieldDefinition fieldDefinition = null;

            name = name.ToUpper();

            if (!m_Fields.TryGetValue(name, out fieldDefinition))
            {
                // Check if this name is already known and resolved as an identifier
                string identifier;
                if (m_NameToIdentifier.TryGetValue(name, out identifier))
                {
                    m_Fields.TryGetValue(identifier, out fieldDefinition);
                }

                if (fieldDefinition == null)
                {
                    fieldDefinition = new FieldDefinition(this, name, LorvaVel.FieldDefinition.NameType.Name, type,
                        dbcsCapable, length, description, label,
                        columnHeading1, columnHeading2, columnHeading3,
                        defaultValue, allowSqlnull, datetimeInUTC, m_ShortCharCutOff);
                    m_Fields.Add(name, fieldDefinition);
                    m_UnresolvedNames.Add(new NameMappingDetails(name, NameMappingDetails.TypeField));
                }
            }

            return fieldDefinition;
        }

        public FieldDefinition FieldDefinitionByIdentifier(string identifier, FieldType type, bool dbcsCapable, int length, string description, string label,
            string columnHeading1, string columnHeading2, string columnHeading3, string defaultValue, bool allowSqlnull, bool datetimeInUTC)
        {
            FieldDefinition fieldDefinition = null;

            identifier = identifier.ToUpper();

            if (!m_Fields.TryGetValue(identifier, out fieldDefinition))
            {
                fieldDefinition = new FieldDefinition(this, identifier, LorvaVel.FieldDefinition.NameType.Identifier, type, dbcsCapable,
                    length, description, label, columnHeading1, columnHeading2, columnHeading3, defaultValue, allowSqlnull, datetimeInUTC, m_ShortCharCutOff);
                m_Fields.Add(identifier, fieldDefinition);
            }

            return fieldDefinition;
        }

        /// <summary>
        /// Create or access a string based LN field definition.
        /// Used formerly for string only protocols (now obselete)
        /// </summary>
        /// <param name="name">name of the function field</param>
        public FieldDefinition FieldDefinition(String name, FieldType type, char keyboardShift, 
            int length, String description, String label, 
            String columnHeading1, String columnHeading2, String columnHeading3, 
            String defaultValue, bool allowSqlnull, bool datetimeInUTC,
            bool allowLowercase, bool allowNull, bool fullLengthFillCheck, bool validateName, bool allowBlanks)
        {
            // Variant with keyboard shift and input-editing flags. It passes false as the final
            // constructor argument; the next overload lets the caller set it as storedAsUnicode.
            FieldDefinition fieldDefinition = null;

            name = name.ToUpper();

            if (!m_Fields.TryGetValue(name, out fieldDefinition))
            {
                // Check if this name is already known and resolved as an identifier
                string identifier;
                if (m_NameToIdentifier.TryGetValue(name, out identifier))
                {
                    m_Fields.TryGetValue(identifier, out fieldDefinition);
                }

                if (fieldDefinition == null)
                {
                    fieldDefinition = new FieldDefinition(this, name, LorvaVel.FieldDefinition.NameType.Name, type, keyboardShift, 
                        length, description, label,
                        columnHeading1, columnHeading2, columnHeading3, 
                        defaultValue, allowSqlnull, datetimeInUTC, allowLowercase, allowNull, fullLengthFillCheck, validateName, allowBlanks, m_ShortCharCutOff, false);
                    m_Fields.Add(name, fieldDefinition);
                    m_UnresolvedNames.Add(new NameMappingDetails(name, NameMappingDetails.TypeField));
                }
            }

            return fieldDefinition;
        }

        public FieldDefinition FieldDefinitionByIdentifier(String identifier, FieldType type, char keyboardShift,
            int length, String description, String label,
            String columnHeading1, String columnHeading2, String columnHeading3,
            String defaultValue, bool allowSqlnull, bool datetimeInUTC,
            bool allowLowercase, bool allowNull, bool fullLengthFillCheck, bool validateName, bool allowBlanks)
        {
            FieldDefinition fieldDefinition = null;

            identifier = identifier.ToUpper();

            if (!m_Fields.TryGetValue(identifier, out fieldDefinition))
            {
                fieldDefinition = new FieldDefinition(this, identifier, LorvaVel.FieldDefinition.NameType.Identifier, type, keyboardShift,
                    length, description, label, columnHeading1, columnHeading2, columnHeading3, 
                    defaultValue, allowSqlnull, datetimeInUTC, allowLowercase, allowNull, fullLengthFillCheck, validateName, allowBlanks, m_ShortCharCutOff, false);
                m_Fields.Add(identifier, fieldDefinition);
            }

            return fieldDefinition;
        }

        public FieldDefinition FieldDefinition(String name, FieldType type, char keyboardShift,
            int length, String description, String label,
            String columnHeading1, String columnHeading2, String columnHeading3,
            String defaultValue, bool allowSqlnull, bool datetimeInUTC,
            bool allowLowercase, bool allowNull, bool fullLengthFillCheck, bool validateName, bool allowBlanks, bool storedAsUnicode)
        {
            // Same as the previous overload except storedAsUnicode comes from the caller;
            // SynchronizeFields supplies that flag from the SUNI marker.
            FieldDefinition fieldDefinition = null;

            name = name.ToUpper();

            if (!m_Fields.TryGetValue(name, out fieldDefinition))
            {
                // Check if this name is already known and resolved as an identifier
                string identifier;
                if (m_NameToIdentifier.TryGetValue(name, out identifier))
                {
                    m_Fields.TryGetValue(identifier, out fieldDefinition);
                }

                if (fieldDefinition == null)
                {
                    fieldDefinition = new FieldDefinition(this, name, LorvaVel.FieldDefinition.NameType.Name, type, keyboardShift,
                        length, description, label,
                        columnHeading1, columnHeading2, columnHeading3,
                        defaultValue, allowSqlnull, datetimeInUTC, allowLowercase, allowNull, fullLengthFillCheck, validateName, allowBlanks, m_ShortCharCutOff, storedAsUnicode);
                    m_Fields.Add(name, fieldDefinition);
                    m_UnresolvedNames.Add(new NameMappingDetails(name, NameMappingDetails.TypeField));
                }
            }

            return fieldDefinition;
        }

        public FieldDefinition FieldDefinitionByIdentifier(String identifier, FieldType type, char keyboardShift,
            int length, String description, String label,
            String columnHeading1, String columnHeading2, String columnHeading3,
            String defaultValue, bool allowSqlnull, bool datetimeInUTC,
            bool allowLowercase, bool allowNull, bool fullLengthFillCheck, bool validateName, bool allowBlanks, bool storedAsUnicode)
        {
            FieldDefinition fieldDefinition = null;

            identifier = identifier.ToUpper();

            if (!m_Fields.TryGetValue(identifier, out fieldDefinition))
            {
                fieldDefinition = new FieldDefinition(this, identifier, LorvaVel.FieldDefinition.NameType.Identifier, type, keyboardShift,
                    length, description, label, columnHeading1, columnHeading2, columnHeading3,
                    defaultValue, allowSqlnull, datetimeInUTC, allowLowercase, allowNull, fullLengthFillCheck, validateName, allowBlanks, m_ShortCharCutOff, storedAsUnicode);
                m_Fields.Add(identifier, fieldDefinition);
            }

            return fieldDefinition;
        }

        /// <summary>
        /// Create or access a real 64-bit LN field definition.
        /// </summary>
        /// <param name="name">name of the function field</param>
        public FieldDefinition FieldDefinition(String name, FieldType type, int length, int decimals)
        {
            // Numeric variant taking a decimal-position count alongside length.
            FieldDefinition fieldDefinition = null;

            name = name.ToUpper();

            if (!m_Fields.TryGetValue(name, out fieldDefinition))
            {
                // Check if this name is already known and resolved as an identifier
                string identifier;
                if (m_NameToIdentifier.TryGetValue(name, out identifier))
                {
                    m_Fields.TryGetValue(identifier, out fieldDefinition);
                }

                if (fieldDefinition == null)
                {
                    fieldDefinition = new FieldDefinition(this, name, LorvaVel.FieldDefinition.NameType.Name, type, length, decimals, m_ShortCharCutOff);
                    m_Fields.Add(name, fieldDefinition);
                    m_UnresolvedNames.Add(new NameMappingDetails(name, NameMappingDetails.TypeField));
                }
            }

            return fieldDefinition;
        }

        public FieldDefinition FieldDefinitionByIdentifier(string identifier, FieldType type, int length, int decimals)
        {
            FieldDefinition fieldDefinition = null;

            identifier = identifier.ToUpper();

            if (!m_Fields.TryGetValue(identifier, out fieldDefinition))
            {
                fieldDefinition = new FieldDefinition(this, identifier, LorvaVel.FieldDefinition.NameType.Identifier, type, length, decimals, m_ShortCharCutOff);
                m_Fields.Add(identifier, fieldDefinition);
            }

            return fieldDefinition;
        }

        /// <summary>
        /// Create or access a real 64-bit LN field definition.
        /// </summary>
        /// <param name="name">name of the function field</param>
        public FieldDefinition FieldDefinition(String name, FieldType type, int length, int decimals,
            String description, String label, 
            String columnHeading1, String columnHeading2, String columnHeading3, 
            Char editCode, String editWord, 
            String defaultValue, bool allowSqlnull)
        {
            // Numeric variant with an edit code and edit word in addition to the headings and
            // default value.
            FieldDefinition fieldDefinition = null;

            name = name.ToUpper();

            if (!m_Fields.TryGetValue(name, out fieldDefinition))
            {
                // Check if this name is already known and resolved as an identifier
                string identifier;
                if (m_NameToIdentifier.TryGetValue(name, out identifier))
                {
                    m_Fields.TryGetValue(identifier, out fieldDefinition);
                }

                if (fieldDefinition == null)
                {
                    fieldDefinition = new FieldDefinition(this, name, LorvaVel.FieldDefinition.NameType.Name, type, length, decimals,
                                        description, label, columnHeading1, columnHeading2, columnHeading3,
                                        editCode, editWord, defaultValue, allowSqlnull, m_ShortCharCutOff);
                    m_Fields.Add(name, fieldDefinition);
                    m_UnresolvedNames.Add(new NameMappingDetails(name, NameMappingDetails.TypeField));
                }
            }

            return fieldDefinition;
        }

        public FieldDefinition FieldDefinitionByIdentifier(string identifier, FieldType type, int length, int decimals,
                            string description, string label,
                            string columnHeading1, string columnHeading2, string columnHeading3,
                            char editCode, string editWord,
                            string defaultValue, bool allowSqlnull)
        {
            FieldDefinition fieldDefinition = null;

            identifier = identifier.ToUpper();

            if (!m_Fields.TryGetValue(identifier, out fieldDefinition))
            {
                fieldDefinition = new FieldDefinition(this, identifier, LorvaVel.FieldDefinition.NameType.Identifier, type, length,
                                    decimals, description, label, columnHeading1, columnHeading2, columnHeading3,
                                    editCode, editWord, defaultValue, allowSqlnull, m_ShortCharCutOff);
                m_Fields.Add(identifier, fieldDefinition);
            }

            return fieldDefinition;
        }

        public FieldDefinition FieldDefinition(String name, FieldType type, int length, int decimals,
            String description, String label,
            String columnHeading1, String columnHeading2, String columnHeading3,
            Char editCode, String editWord,
            String defaultValue, bool allowSqlnull, bool allowNull, bool fullLengthFillCheck)
        {
            // This variant adds allowNull and fullLengthFillCheck, and its constructor call takes
            // no cut-off argument, unlike the neighbouring numeric overloads.
            FieldDefinition fieldDefinition = null;

            name = name.ToUpper();

            if (!m_Fields.TryGetValue(name, out fieldDefinition))
            {
                // Check if this name is already known and resolved as an identifier
                string identifier;
                if (m_NameToIdentifier.TryGetValue(name, out identifier))
                {
                    m_Fields.TryGetValue(identifier, out fieldDefinition);
                }

                if (fieldDefinition == null)
                {
                    fieldDefinition = new FieldDefinition(this, name, LorvaVel.FieldDefinition.NameType.Name, type, length, decimals,
                                        description, label, columnHeading1, columnHeading2, columnHeading3,
                                        editCode, editWord, defaultValue, allowSqlnull, allowNull, fullLengthFillCheck);
                    m_Fields.Add(name, fieldDefinition);
                    m_UnresolvedNames.Add(new NameMappingDetails(name, NameMappingDetails.TypeField));
                }
            }

            return fieldDefinition;
        }

        public FieldDefinition FieldDefinitionByIdentifier(string identifier, FieldType type, int length, int decimals,
                            string description, string label,
                            string columnHeading1, string columnHeading2, string columnHeading3,
                            char editCode, string editWord,
                            string defaultValue, bool allowSqlnull, bool allowNull, bool fullLengthFillCheck)
        {
            FieldDefinition fieldDefinition = null;

            identifier = identifier.ToUpper();

            if (!m_Fields.TryGetValue(identifier, out fieldDefinition))
            {
                fieldDefinition = new FieldDefinition(this, identifier, LorvaVel.FieldDefinition.NameType.Identifier, type, length,
                                    decimals, description, label, columnHeading1, columnHeading2, columnHeading3,
                                    editCode, editWord, defaultValue, allowSqlnull, allowNull, fullLengthFillCheck);
                m_Fields.Add(identifier, fieldDefinition);
            }

            return fieldDefinition;
        }


        /// <summary>
        /// Create or access an integer LN field definition (the Integer Field Def for access from *.NET software)
        /// </summary>
        /// <param name="name">name of the function field</param>
        public FieldDefinition FieldDefinition(String name, int length, bool unsigned)
        {
            // Integer variant: length plus a signed/unsigned switch, with no decimal count.
            FieldDefinition fieldDefinition = null;

            name = name.ToUpper();

            if (!m_Fields.TryGetValue(name, out fieldDefinition))
            {
                // Check if this name is already known and resolved as an identifier
                string identifier;
                if (m_NameToIdentifier.TryGetValue(name, out identifier))
                {
                    m_Fields.TryGetValue(identifier, out fieldDefinition);
                }

                if (fieldDefinition == null)
                {
                    fieldDefinition = new FieldDefinition(this, name, LorvaVel.FieldDefinition.NameType.Name, length, unsigned, m_ShortCharCutOff);
                    m_Fields.Add(name, fieldDefinition);
                    m_UnresolvedNames.Add(new NameMappingDetails(name, NameMappingDetails.TypeField));
                }
            }

            return fieldDefinition;
        }

        public FieldDefinition FieldDefinitionByIdentifier(String identifier, int length, bool unsigned)
        {
            FieldDefinition fieldDefinition = null;

            identifier = identifier.ToUpper();

            if (!m_Fields.TryGetValue(identifier, out fieldDefinition))
            {
                fieldDefinition = new FieldDefinition(this, identifier, LorvaVel.FieldDefinition.NameType.Identifier, length, unsigned, m_ShortCharCutOff);
                m_Fields.Add(identifier, fieldDefinition);
            }

            return fieldDefinition;
        }

        /// <summary>
        /// Create or access an integer LN field definition (the Integer Field Def for access from *.NET software)
        /// </summary>
        /// <param name="name">name of the function field</param>
        public FieldDefinition FieldDefinition(String name, int length, bool unsigned,
            String description, String label, 
            String columnHeading1, String columnHeading2, String columnHeading3, 
            Char editCode, String editWord, 
            String defaultValue, bool allowSqlnull)
        {
            // Integer variant with the full set of descriptive attributes, edit code and edit
            // word.
            FieldDefinition fieldDefinition = null;

            name = name.ToUpper();

            if (!m_Fields.TryGetValue(name, out fieldDefinition))
            {
                // Check if this name is already known and resolved as an identifier
                string identifier;
                if (m_NameToIdentifier.TryGetValue(name, out identifier))
                {
                    m_Fields.TryGetValue(identifier, out fieldDefinition);
                }

                if (fieldDefinition == null)
                {
                    fieldDefinition = new FieldDefinition(this, name, LorvaVel.FieldDefinition.NameType.Name, length, unsigned,
                                        description, label, columnHeading1, columnHeading2, columnHeading3,
                                        editCode, editWord, defaultValue, allowSqlnull, m_ShortCharCutOff);
                    m_Fields.Add(name, fieldDefinition);
                    m_UnresolvedNames.Add(new NameMappingDetails(name, NameMappingDetails.TypeField));
                }
            }

            return fieldDefinition;
        }

        public FieldDefinition FieldDefinitionByIdentifier(string identifier, int length, bool unsigned,
                            string description, string label,
                            string columnHeading1, string columnHeading2, string columnHeading3,
                            char editCode, string editWord,
                            string defaultValue, bool allowSqlnull)
        {
            FieldDefinition fieldDefinition = null;

            identifier = identifier.ToUpper();

            if (!m_Fields.TryGetValue(identifier, out fieldDefinition))
            {
                fieldDefinition = new FieldDefinition(this, identifier, LorvaVel.FieldDefinition.NameType.Identifier, length, unsigned,
                                    description, label, columnHeading1, columnHeading2, columnHeading3,
                                    editCode, editWord, defaultValue, allowSqlnull, m_ShortCharCutOff);
                m_Fields.Add(identifier, fieldDefinition);
            }

            return fieldDefinition;
        }


        /// <summary>
        /// Create or access a file definition.
        /// </summary>
        /// <param name="name">name of the function parameter</param>
        public File File(String name)
        {
            // Using the same string as physical name means name == physical, so File(name, name)
            // queues only one FD entry.
            return File(name, name);
        }

        public File FileByIdentifier(string identifier)
        {
            // Identifier used for both the logical and physical identifier.
            return FileByIdentifier(identifier, identifier);
        }

        /// <summary>
        /// Create or access a file/table definition containing the long file name and the physical file name.
        /// </summary>
        /// <param name="name">logical file name or table name</param>
        /// <param name="physicalFileName">the physical file name of the file or the file name on the AS/400</param>
        public File File(String name, String physicalFileName)
        {
            // The result is a Table returned through its File type. The logical name is the only
            // cache key; the physical name is stored in the Table but never used as a key.
            Table table = null;

            name = name.ToUpper();
            physicalFileName = physicalFileName.ToUpper();

            if (!m_Files.TryGetValue(name, out table))
            {
                // Check if this name is already known and resolved as an identifier
                string identifier;
                if (m_NameToIdentifier.TryGetValue(name, out identifier))
                {
                    m_Files.TryGetValue(identifier, out table);
                }

                if (table == null)
                {
                    // Check if the physical filename is already known and resolved as an identifier
                    string physicalFileIdentifier;
                    // If the physical name already appears as a key in m_NameToIdentifier, its
                    // mapped value is handed to the Table as the physical identifier instead of an
                    // empty string.
                    if (m_NameToIdentifier.TryGetValue(physicalFileName, out physicalFileIdentifier))
                    {
                        table = new Table(name, "", physicalFileName, physicalFileIdentifier, this, m_Strings, m_Log);
                    }
                    else
                    {
                        // Unknown physical name: the Table starts with an empty physical
                        // identifier. The physical name is queued only when it differs from the
                        // logical name, because the logical name is queued below in any case.
                        // Example: File("CUST", "CUSTP") queues CUSTP and CUST; File("CUST")
                        // queues only CUST.
                        table = new Table(name, "", physicalFileName, "", this, m_Strings, m_Log);

                        if (name != physicalFileName)
                            m_UnresolvedNames.Add(new NameMappingDetails(physicalFileName, NameMappingDetails.TypeFile));
                    }

                    // Caching happens only when the table was newly built; a table found through
                    // the identifier fallback is returned without being cached under the name.
                    m_Files.Add(name, table);
                    m_UnresolvedNames.Add(new NameMappingDetails(name, NameMappingDetails.TypeFile));
                }
            }

            return table;
        }

        public File FileByIdentifier(string identifier, string physicalFileIdentifier)
        {
            // A null or empty identifier for either argument returns null without creating or
            // caching anything.
            if (string.IsNullOrEmpty(identifier) || string.IsNullOrEmpty(physicalFileIdentifier))
                return null;

            File file = null;

            identifier = identifier.ToUpper();
            physicalFileIdentifier = physicalFileIdentifier.ToUpper();

            Table table = null;
            if (!m_Files.TryGetValue(identifier, out table))
            {
                // The identifier fills both the name and identifier slots, and the physical
                // identifier fills both physical slots, so no name resolution is needed for this
                // Table.
                table = new Table(identifier, identifier, physicalFileIdentifier, physicalFileIdentifier, this, m_Strings, m_Log);
                m_Files.Add(identifier, table);
            }

            file = table;
            return file;
        }

        /// <summary>
        /// Table mirrors File exactly but returns the Table type directly.
        /// </summary>
        public Table Table(String name)
        {
            return Table(name, name);
        }

        public Table TableByIdentifier(string identifier)
        {
            return TableByIdentifier(identifier, identifier);
        }

        /// <summary>
        /// Create or access a file/table definition containing the long table name and the physical table name.
        /// </summary>
        /// <param name="name">logical table name</param>
        /// <param name="physicalTableName">the physical table name on the AS/400</param>
        public Table Table(String name, String physicalTableName)
        {
            // Same steps as File(name, physicalFileName): logical name as cache key, physical name
            // checked against m_NameToIdentifier, and both queued when they differ.
            Table table = null;

            name = name.ToUpper();
            physicalTableName = physicalTableName.ToUpper();

            if (!m_Files.TryGetValue(name, out table))
            {
                // Check if this name is already known and resolved as an identifier
                string identifier;
                if (m_NameToIdentifier.TryGetValue(name, out identifier))
                {
                    m_Files.TryGetValue(identifier, out table);
                }

                if (table == null)
                {
                    // Check if the physical table name is already known and resolved as an identifier
                    string physicalTableIdentifier;
                    if (m_NameToIdentifier.TryGetValue(physicalTableName, out physicalTableIdentifier))
                    {
                        table = new Table(name, "", physicalTableName, physicalTableIdentifier, this, m_Strings, m_Log);
                    }
                    else
                    {
                        table = new Table(name, "", physicalTableName, "", this, m_Strings, m_Log);

                        if (name != physicalTableName)
                            m_UnresolvedNames.Add(new NameMappingDetails(physicalTableName, NameMappingDetails.TypeFile));
                    }

                    m_Files.Add(name, table);
                    m_UnresolvedNames.Add(new NameMappingDetails(name, NameMappingDetails.TypeFile));
                }
            }

            return table;
        }

        public Table TableByIdentifier(string identifier, string physicalTableIdentifier)
        {
            // Null or empty input returns null, as in FileByIdentifier.
            if (string.IsNullOrEmpty(identifier) || string.IsNullOrEmpty(physicalTableIdentifier))
                return null;

            Table table = null;

            identifier = identifier.ToUpper();
            physicalTableIdentifier = physicalTableIdentifier.ToUpper();

            if (!m_Files.TryGetValue(identifier, out table))
            {
                table = new Table(identifier, identifier, physicalTableIdentifier, physicalTableIdentifier, this, m_Strings, m_Log);
                m_Files.Add(identifier, table);
            }

            return table;

        }

        /// <summary>
        /// Closes a cached table looked up by exact upper-cased key only, with no identifier
        /// fallback; an unknown name is silently ignored.
        /// </summary>
        public void FileClose(String name)
        {
            Table table = null;

            name = name.ToUpper();

            if (m_Files.TryGetValue(name, out table))
            {
                table.Close();
            }
        }

        /// <summary>
        /// Commit any uncommitted changes to files made.
        /// </summary>
        public void Commit()
        {
            // Commit and Rollback do no connection check of their own; the log stamp name is
            // passed with each call.
            Comms.Commit( m_LogStampFunctionName );
        }

        /// <summary>
        /// Rollback any uncommitted changes to the files made.
        /// </summary>
        public void Rollback()
        {
            Comms.Rollback( m_LogStampFunctionName );
        }

        /// <summary>
        /// Runs the server licence function and applies its outputs. It must run right after
        /// communications open: Connect calls it with the flag already true so its Disconnect calls
        /// take effect.
        /// </summary>
        private void CheckLicence()
        {
            // Fixed identifier, so no name resolution is needed before the connection is fully set
            // up.
            Function function = this.FunctionByIdentifier("LOSY002");

            // Receive layout, in order: licState (2-character alpha), std_int (integer, length 4),
            // lopn_rel (signed 3 with 1 decimal). Keys are upper-cased, so they cache as LICSTATE,
            // STD_INT and LOPN_REL.
            FieldDefinition licStateFieldDef = this.FieldDefinitionByIdentifier("licState", FieldType.Alpha, false, 2, "", "", "", "", "", "", false, false);
            LorvaVel.StringField licStateField = new StringField(licStateFieldDef);

            FieldDefinition stdIntFieldDef = this.FieldDefinitionByIdentifier("std_int", FieldType.Integer, 4, 0, "", "", "", "", "", ' ', "", "", false);
            IntegerField stdIntField = new IntegerField(stdIntFieldDef);

            // lopn_rel starts at 0 so a call that does not fill it selects the lowest version
            // below.
            FieldDefinition lopnRelFieldDef = this.FieldDefinitionByIdentifier("lopn_rel", FieldType.Signed, 3, 1, "", "", "", "", "", ' ', "", "", false);
            DecimalField lopnRelField = new DecimalField(lopnRelFieldDef);
            lopnRelField.Value = 0;

            function.ReceiveFields(new Field[3] { licStateField, stdIntField, lopnRelField });

            // The communications layer is told a session start-up call is in progress. The finally
            // block clears the flag even when Call throws.
            Comms.SetSessionInitialising(true);
            try
            {
                function.Call(true);
            }
            finally
            {
                Comms.SetSessionInitialising(false);
            }

            // A non-OK return code copies every function message into the session messages and
            // logs it as critical, then disconnects and throws LicenceInvalid.
            if (function.ReturnCode != Session.ReturnCodeOkay)
            {
                // Licence Check was unsuccessful
                foreach (StatusMessage sm in function.Messages)
                {
                    this.m_Messages.Add(sm);
                    // Both message texts are trimmed and joined with the platform newline for a
                    // two-line log entry.
                    string logMessage = string.Format("1st Level Text: {0}{1}2nd Level Text: {2}", sm.Text1stLevel.Trim(), Environment.NewLine, sm.Text2ndLevel.Trim());

                    m_Log.Log(LogLevel.Critical, "Licence Check", logMessage);
                }

                this.Disconnect();
                throw new LicenceInvalid(m_Strings.MString(MultilingualString.MessageIndex.InvalidLicence));
            }

            // Even after an OK return code, licState must equal "Y" exactly; any other value
            // disconnects and throws the non-certified licence message.
            if (licStateField.Value != "Y")
            {
                this.Disconnect();
                throw new LicenceInvalid(m_Strings.MString(MultilingualString.MessageIndex.NonCertifiedLicence));
            }

            // The server value becomes the cut-off for every field definition created from now on;
            // definitions already cached keep the value they were built with.
            m_ShortCharCutOff = (short)stdIntField.Value;

            // Protocol version from lopn_rel, for example 13.0 or higher gives 4066, 12.5 gives
            // 4042, and 11.9 or the initial 0 gives 4027.
            if (lopnRelField.Value >= 13)
                Comms.Version = 4066;
            else if (lopnRelField.Value >= 12)
                Comms.Version = 4042;
            else
                Comms.Version = 4027;
        }

        /// <summary>
        /// Resolves pending names first so identifiers exist, then sends every not-yet-synchronised
        /// definition in one SynchronizeFields batch.
        /// </summary>
        internal void SynchronizeAllFields()
        {
            ResolveNames();

            List<FieldDefinition> fields = new List<FieldDefinition>(m_Fields.Count);

            foreach (KeyValuePair<string, FieldDefinition> fd in m_Fields)
            {
                FieldDefinition fieldDef = fd.Value;
                // Definitions already synchronised are skipped, so repeated calls send only new
                // ones; an empty batch still goes to SynchronizeFields.
                if (!fieldDef.Synchronized)
                {
                    // Each definition resolves its own name before its identifier is sent, which
                    // relies on the maps filled by the ResolveNames call above.
                    fieldDef.ResolveName();
                    fields.Add(fieldDef);
                }
            }

            SynchronizeFields(fields);
        }

        /// <summary>
        /// Empties the three definition caches without calling RemoveCyclicDependency. The name
        /// maps and the pending queue stay as they are.
        /// </summary>
        internal void Clear()
        {
            m_Fields.Clear();
            m_Files.Clear();
            m_Functions.Clear();
        }

        /// <summary>
        /// Fetches server attributes for each given definition and applies them through
        /// FieldDefinition.Synchronize. Failed names are dropped from every table, function and the
        /// field cache, then reported by exception.
        /// </summary>
        public void SynchronizeFields(List<FieldDefinition> fields)
        {
            List<string> errorList = new List<string>();
            Exception syncException = null;
            // The choice is taken once, so the count check at the end applies only to the built-in
            // exchange.
            bool useHandler = (SynchronizeFieldsHandler != null);
            // Counts output records whose name matched the field at the same position; the final
            // check compares it with fields.Count.
            short counter = 0;
            Function function = null;
            
            if (useHandler)
            {
                // The handler does the whole exchange; only its errorList and exception feed the
                // shared error handling below.
                SynchronizeFieldsHandler(this, fields, errorList, out syncException);
            }
            else
            {
                
                // One-column input list carrying only identifiers.
                Field[] inputFields = new Field[1];

                Field[] outputFields = new Field[14];

                // LOSY001 comes from the function cache, so its working lists persist between
                // calls; both lists are cleared below before use.
                function = this.FunctionByIdentifier("LOSY001");

                // Output record layout by index: 0 return code, 1 name, 2 type, 3 length, 4
                // decimals, 5 description, 6 label, 7 to 9 column headings, 10 editing flags, 11
                // edit word or code, 12 default, 13 keyboard shift.
                FieldDefinition lopnRetcFieldDef = this.FieldDefinitionByIdentifier("LopnRetc", FieldType.Alpha, false, 02, "", "", "", "", "", "", false, false);
                FieldDefinition lopnNameFieldDef = this.FieldDefinitionByIdentifier("LopnName", FieldType.Alpha, false, 10, "", "", "", "", "", "", false, false);
                FieldDefinition lopnTypeFieldDef = this.FieldDefinitionByIdentifier("LopnType", FieldType.Alpha, false, 1, "", "", "", "", "", "", false, false);
                FieldDefinition lopnLengFieldDef = this.FieldDefinitionByIdentifier("LopnLeng", FieldType.Signed, 7, 0, "", "", "", "", "", ' ', "", "", false);
                FieldDefinition lopnDecPFieldDef = this.FieldDefinitionByIdentifier("LopnDecP", FieldType.Signed, 3, 0, "", "", "", "", "", ' ', "", "", false);
                FieldDefinition lopnDescFieldDef = this.FieldDefinitionByIdentifier("LopnDesc", FieldType.Alpha, true, 40, "", "", "", "", "", "", false, false);
                FieldDefinition lopnLablFieldDef = this.FieldDefinitionByIdentifier("LopnLabl", FieldType.Alpha, true, 15, "", "", "", "", "", "", false, false);
                FieldDefinition lopnCol1FieldDef = this.FieldDefinitionByIdentifier("LopnCol1", FieldType.Alpha, true, 20, "", "", "", "", "", "", false, false);
                FieldDefinition lopnCol2FieldDef = this.FieldDefinitionByIdentifier("LopnCol2", FieldType.Alpha, true, 20, "", "", "", "", "", "", false, false);
                FieldDefinition lopnCol3FieldDef = this.FieldDefinitionByIdentifier("LopnCol3", FieldType.Alpha, true, 20, "", "", "", "", "", "", false, false);
                FieldDefinition lopnInpaFieldDef = this.FieldDefinitionByIdentifier("LopnInpA", FieldType.Alpha, true, 40, "", "", "", "", "", "", false, false);
                FieldDefinition LopnEditFieldDef = this.FieldDefinitionByIdentifier("LopnEdit", FieldType.Alpha, true, 20, "", "", "", "", "", "", false, false);
                FieldDefinition LopnDeflFieldDef = this.FieldDefinitionByIdentifier("LopnDefl", FieldType.Alpha, true, 20, "", "", "", "", "", "", false, false);
                FieldDefinition LopnKeybFieldDef = this.FieldDefinitionByIdentifier("LopnKeyb", FieldType.Alpha, true, 1, "", "", "", "", "", "", false, false);

                // The LopnName field object is shared by the input and output arrays, so the name
                // read back for each output record lands in the same object used for sending.
                inputFields[0] = new StringField(lopnNameFieldDef);

                outputFields[0] = new StringField(lopnRetcFieldDef);
                outputFields[1] = inputFields[0];
                outputFields[2] = new StringField(lopnTypeFieldDef);
                outputFields[3] = new IntegerField(lopnLengFieldDef);
                outputFields[4] = new IntegerField(lopnDecPFieldDef);
                outputFields[5] = new StringField(lopnDescFieldDef);
                outputFields[6] = new StringField(lopnLablFieldDef);
                outputFields[7] = new StringField(lopnCol1FieldDef);
                outputFields[8] = new StringField(lopnCol2FieldDef);
                outputFields[9] = new StringField(lopnCol3FieldDef);
                outputFields[10] = new StringField(lopnInpaFieldDef);
                outputFields[11] = new StringField(LopnEditFieldDef);
                outputFields[12] = new StringField(LopnDeflFieldDef);
                outputFields[13] = new StringField(LopnKeybFieldDef);

                // Both lists are limited to 9999 entries.
                WorkingList workingListIn = function.WorkingList("LIST_IN",9999, inputFields);
                WorkingList workingListOut = function.WorkingList("LIST_OUT", 9999, outputFields);

                // Clearing first ensures neither list sends or returns records from an earlier
                // call on the cached function.
                workingListIn.ClearList();
                workingListOut.ClearList();

                foreach (FieldDefinition field in fields)
                {
                    // Identifiers are trimmed before sending; the comparison below trims the same
                    // way.
                    inputFields[0].Value = field.Identifier.Trim();
                    workingListIn.AddRecord(inputFields);
                }

                function.Call(true);

                counter = 0;
                // Output records are matched to fields by position, both walks in step. If records
                // run out early the loop stops, leaving later fields unsynchronised and the
                // counter short.
                bool more = workingListOut.GetFirstRecord(outputFields);

                foreach (FieldDefinition field in fields)
                {
                    if (!more)
                        break;

                    // A non-OK record adds its name to errorList and logs all of the function's
                    // messages. With several failed records the same message set is logged once
                    // per failure.
                    if (((StringField)outputFields[0]).Value != ReturnCodeOkay)
                    {
                        // record not synchronized, error occured
                        string name = ((StringField)outputFields[1]).Value;
                        errorList.Add(name);
                        string msg = "";
                        foreach (StatusMessage sm in function.Messages)
                        {
                            // Only the first Text2ndLevelLength characters of the second-level
                            // text are used.
                            msg = msg + "\n\n" + sm.MessageId + "\n" + sm.Text1stLevel + "\n" + sm.Text2ndLevel.Substring(0, sm.Text2ndLevelLength);
                        }
                        if (!String.IsNullOrEmpty(msg))
                            m_Log.Log(LogLevel.Critical, "SynchronizeFields", msg);
                    }
                    else
                    {
                        // An OK record whose name differs from the field at this position is
                        // skipped silently; it only leaves the counter short, which the final
                        // check turns into an exception.
                        if (((StringField)outputFields[1]).Value == field.Identifier.Trim())
                        {
                            counter++;
                            
                            char lopnType = ((StringField)outputFields[2]).Value[0];
                            FieldType fieldType;
                            // A plain cast turns the type character into the enum value equal to
                            // its character code, for example 'A' becomes 65; '1' is mapped by
                            // hand instead.
                            if (lopnType == '1')  // Workaround for C# incorrectly detecting the correct cast, EnumInteger(1) <> '1'
                                fieldType = FieldType.Char;
                            else
                                fieldType = (FieldType)lopnType;


                            // An empty keyboard-shift column leaves a blank shift rather than
                            // indexing an empty string.
                            char keybShift = ' ';
                            if (((StringField)outputFields[13]).Value.Length > 0)
                            {
                                keybShift = ((StringField)outputFields[13]).Value[0];
                            }

                            char editorCode = ' ';
                            string editWord = ((StringField)outputFields[11]).Value.TrimEnd();

                            // Example: an edit column of "J   " trims to "J", which becomes the
                            // edit code while the edit word is cleared; a longer value stays an
                            // edit word with code ' '.
                            if (editWord.Length == 1)
                            {
                                editorCode = editWord[0];
                                editWord = "";    // to avoid over-reading the returned length
                            }


                            string internalEditorInfo = ((StringField)outputFields[10]).Value;
                            // Two trailing spaces let two-letter flags match at the end of the
                            // string: "ASQNLC" becomes "ASQNLC  ", which contains "LC  ", so
                            // allowLowerCase is true along with allowSqlnull.
                            internalEditorInfo += "  ";
                            bool allowSqlnull = internalEditorInfo.Contains("ASQN");
                            bool serverPutUTC = internalEditorInfo.Contains("SUNS");
                            bool datetimeInUTC = internalEditorInfo.Contains("DUTC");
                            bool allowLowerCase = internalEditorInfo.Contains("LC  ");
                            // This flag works in reverse: blanks are allowed unless ME is present.
                            bool allowBlanks = !internalEditorInfo.Contains("ME  ");
                            bool fullLengthFillCheck = internalEditorInfo.Contains("MF  ");
                            bool validateName = internalEditorInfo.Contains("VN  ");
                            bool allowNull = internalEditorInfo.Contains("AB  ");
                            bool storedAsUnicode = internalEditorInfo.Contains("SUNI");

                            // Length and decimals come from integer fields cast to int; the text
                            // columns are right-trimmed before use.
                            field.Synchronize(fieldType, keybShift,
                                (int)((IntegerField)outputFields[3]).Value, (int)((IntegerField)outputFields[4]).Value,
                                ((StringField)outputFields[5]).Value.TrimEnd(), ((StringField)outputFields[6]).Value.TrimEnd(),
                                ((StringField)outputFields[7]).Value.TrimEnd(), ((StringField)outputFields[8]).Value.TrimEnd(), ((StringField)outputFields[9]).Value.TrimEnd(),
                                editorCode, editWord,
                                ((StringField)outputFields[12]).Value.TrimEnd(),
                                allowSqlnull, serverPutUTC, datetimeInUTC, allowLowerCase, allowBlanks, fullLengthFillCheck, validateName, allowNull, m_ShortCharCutOff, storedAsUnicode);
                        }
                    }
                   
                    // Advances the output list once per field, whether or not the current record
                    // matched.
                    more = workingListOut.GetNextRecord(outputFields);
                }
            }

            // Error handling is shared by both paths. Failed names are removed from every cached
            // table and function before anything is thrown.
            if (errorList.Count > 0)
            {
                foreach (Table tbl in m_Files.Values)
                    tbl.RemoveFieldReference(errorList);

                foreach (Function func in m_Functions.Values)
                    func.RemoveFieldReference(errorList);

                // A handler exception takes priority. When it is thrown, the failed definitions
                // stay in m_Fields; only the other branch removes them.
                if (syncException != null)
                    throw syncException;

                // Removal from m_Fields uses the returned name as the key, which matches only
                // entries cached under that exact string.
                string msg = "";
                foreach (string name in errorList)
                {
                    m_Fields.Remove(name);
                    msg = msg + name + ", ";
                }
                // Drops the trailing separator: errors "A" and "B" build "A, B, " and become "A,
                // B".
                msg = msg.Remove(msg.Length - 2);
                throw new FieldNotSynchronizedException(m_Strings, msg);
            }

            // Built-in path only: every sent field must have produced a matching OK record. For
            // example, 5 fields with 4 matches logs the function messages and throws even though
            // errorList is empty.
            if (!useHandler && counter != fields.Count)
            {
                string msg = m_Strings.MString(MultilingualString.MessageIndex.FieldNotSynchronized);
                foreach (StatusMessage sm in function.Messages)
                {
                    msg = msg + "\n\n" + sm.MessageId + "\n" + sm.Text1stLevel + "\n" + sm.Text2ndLevel.Substring(0, sm.Text2ndLevelLength);
                }
                m_Log.Log(LogLevel.Critical, "SynchronizeFields", msg);

                throw new FieldNotSynchronizedException(m_Strings.MString(MultilingualString.MessageIndex.FieldNotSynchronized));
            }
        }

        /// <summary>
        /// Queues a field name for the next ResolveNames call. Duplicates are not checked; a
        /// repeated name returning the same identifier is accepted there.
        /// </summary>
        internal void AddUnresolvedName(string name)
        {
            m_UnresolvedNames.Add(new NameMappingDetails(name, NameMappingDetails.TypeField));
        }

        /// <summary>
        /// Accepts either a name or an identifier. A hit in m_IdentifierToName treats the argument
        /// as the name; a hit in m_NameToIdentifier treats it as the identifier. The argument is
        /// not upper-cased, while map keys are.
        /// </summary>
        internal void ResolveNames(String suppliedName, out string name, out string identifier)
        { 
            string value;
            
            if (m_IdentifierToName.TryGetValue(suppliedName, out value))
            {
                name = suppliedName;
                identifier = value;
                return;
            }

            if (m_NameToIdentifier.TryGetValue(suppliedName, out value))
            {
                name = value;
                identifier = suppliedName;
                return;
            }

            // With names pending, one batch resolution runs and the lookup is retried. The retry
            // cannot loop again: ResolveNames either empties the queue or throws, so the second
            // pass either finds the argument or reaches the throw below.
            if (m_UnresolvedNames.Count > 0)
            {
                ResolveNames();
                ResolveNames(suppliedName, out name, out identifier);
                return;
            }

            // Nothing matched and nothing is pending, so the argument is unknown to the server
            // mappings.
            throw new NameResolutionException(m_Strings, m_Name);
        }

        /// <summary>
        /// Sends every queued name to *NAMMAP in one call and records the returned mappings. An
        /// empty queue returns at once without a server call.
        /// </summary>
        internal void ResolveNames()
        {
            if (m_UnresolvedNames.Count == 0)
                return;

            Function function = this.FunctionByIdentifier("*NAMMAP");

            // Four columns per record: name (256), type code (2), LopnLExt (10) and identifier
            // (10); the same list carries requests out and results back.
            FieldDefinition nameFieldDef = this.FieldDefinitionByIdentifier("LopnLNam", FieldType.Alpha, false, 256, "", "", "", "", "", "", false, false);
            StringField nameField = new StringField(nameFieldDef);

            FieldDefinition typeFieldDef = this.FieldDefinitionByIdentifier("LopnLTyp", FieldType.Alpha, false, 2, "", "", "", "", "", "", false, false);
            StringField typeField = new StringField(typeFieldDef);

            FieldDefinition extFieldDef = this.FieldDefinitionByIdentifier("LopnLExt", FieldType.Alpha, false, 10, "", "", "", "", "", "", false, false);
            StringField extField = new StringField(extFieldDef);

            FieldDefinition idFieldDef = this.FieldDefinitionByIdentifier("LopnLId", FieldType.Alpha, false, 10, "", "", "", "", "", "", false, false);
            StringField idField = new StringField(idFieldDef);

            Field[] fields = new Field[]{nameField, typeField, extField, idField};
            WorkingList list = function.WorkingList("LIST_IN", 9999, fields);

            // The cached function keeps its list, so it is cleared to send only the current queue.
            list.ClearList();
            foreach (NameMappingDetails nmd in m_UnresolvedNames)
            {
                // Only name and type are filled on the way out; the last two columns are sent
                // empty for the server to fill.
                fields[0].Value = nmd.name.Trim();
                fields[1].Value = nmd.type.Trim();
                fields[2].Value = "";
                fields[3].Value = "";

                list.AddRecord(fields);
            }

            function.Call(true);

            short counter = 0;
            // With a non-OK return code no records are read, the counter stays 0, and the count
            // check below throws while the queue is kept for a retry.
            if (function.ReturnCode == Session.ReturnCodeOkay)
            {
                bool more = list.GetFirstRecord(fields);
                while (more)
                {
                    // Name and identifier are right-trimmed and upper-cased to match the cache key
                    // format.
                    string name = ((StringField)fields[0]).Value.TrimEnd().ToUpper();
                    string identifier = ((StringField)fields[3]).Value.TrimEnd().ToUpper();

                    // A name seen before must map to the same identifier; a conflicting mapping is
                    // logged and aborts the batch with NameResolutionException, leaving the queue
                    // intact.
                    if (m_IdentifierToName.ContainsKey(name))
                    {
                        if (m_IdentifierToName[name] != identifier)
                        {
                            m_Log.Log(LogLevel.Critical, "ResolveNames", String.Format("Map already exists for name {0}.",name));
                            throw new NameResolutionException(m_Strings.MString(MultilingualString.MessageIndex.NameMapFailed));
                        }
                    }
                    else
                    {
                        // Both maps are written together, so every entry has its reverse in the
                        // other map.
                        m_IdentifierToName.Add(name, identifier);
                        m_NameToIdentifier.Add(identifier, name);
                    }

                    counter++;
                    more = list.GetNextRecord(fields);
                }
            }

            // Each queued entry must come back as one record. For example, 3 queued and 2 returned
            // logs the function messages and throws, and the queue is not cleared.
            if (counter != m_UnresolvedNames.Count)
            {
                string msg = m_Strings.MString(MultilingualString.MessageIndex.NameMapFailed);
                foreach (StatusMessage sm in function.Messages)
                {
                    msg = msg + "\n\n" + sm.MessageId + "\n" + sm.Text1stLevel + "\n" + sm.Text2ndLevel.Substring(0, sm.Text2ndLevelLength);
                }
                m_Log.Log(LogLevel.Critical, "ResolveNames", msg);

                throw new NameResolutionException(m_Strings.MString(MultilingualString.MessageIndex.NameMapFailed));
            }

            // Cleared only here after a full, consistent batch.
            m_UnresolvedNames.Clear();
        }

        /// <summary>
        /// Pass-through to the communications layer, which measures the value for the given field.
        /// </summary>
        internal int DataLengthOnServer(XComField field, string value)
        {
            return Comms.DataLengthOnServer(field, value);
        }


        /// <summary>
        /// Shorter overloads fill missing identifiers with empty strings and forward to the
        /// four-identifier version.
        /// </summary>
        public string ApplyLock(bool permanent, string objectType, out string lockJobName, out string lockJobUser, out string lockJobNumber)
        {
            return ApplyLock(permanent, objectType, "", "", "", "", out lockJobName, out lockJobUser, out lockJobNumber);
        }

        public string ApplyLock(bool permanent, string objectType, string identifier1, out string lockJobName, out string lockJobUser, out string lockJobNumber)
        {
            return ApplyLock(permanent, objectType, identifier1, "", "", "", out lockJobName, out lockJobUser, out lockJobNumber);
        }

        public string ApplyLock(bool permanent, string objectType, string identifier1, string identifier2, out string lockJobName, out string lockJobUser, out string lockJobNumber)
        {
            return ApplyLock(permanent, objectType, identifier1, identifier2, "", "", out lockJobName, out lockJobUser, out lockJobNumber);
        }

        public string ApplyLock(bool permanent, string objectType, string identifier1, string identifier2, string identifier3, out string lockJobName, out string lockJobUser, out string lockJobNumber)
        {
            return ApplyLock(permanent, objectType, identifier1, identifier2, identifier3, "", out lockJobName, out lockJobUser, out lockJobNumber);
        }

        /// <summary>
        /// Calls LOSY010 with action "LK". The returned string is the LopnRetc output field, while
        /// the ReturnCode property receives the function-level return code; the two can differ.
        /// </summary>
        public string ApplyLock(bool permanent, string objectType, string identifier1, string identifier2, string identifier3, string identifier4, out string lockJobName, out string lockJobUser, out string lockJobNumber)
        {
            Function function = this.FunctionByIdentifier("LOSY010");

            FieldDefinition actionFieldDef = this.FieldDefinitionByIdentifier("LopnActn", FieldType.Alpha, false, 2, "", "", "", "", "", "", false, false);
            StringField actionField = new StringField(actionFieldDef);
            // The lock and release helpers share LOSY010 and its field identifiers and differ in
            // the action code and lock level.
            actionField.Value = "LK";

            FieldDefinition objectTypeFieldDef = this.FieldDefinitionByIdentifier("LopnBTyp", FieldType.Alpha, false, 20, "", "", "", "", "", "", false, false);
            StringField objectTypeField = new StringField(objectTypeFieldDef);
            objectTypeField.Value = objectType;

            FieldDefinition identifier1FieldDef = this.FieldDefinitionByIdentifier("LopnBId1", FieldType.Alpha, false, 10, "", "", "", "", "", "", false, false);
            StringField identifier1Field = new StringField(identifier1FieldDef);
            identifier1Field.Value = identifier1;

            FieldDefinition identifier2FieldDef = this.FieldDefinitionByIdentifier("LopnBId2", FieldType.Alpha, false, 10, "", "", "", "", "", "", false, false);
            StringField identifier2Field = new StringField(identifier2FieldDef);
            identifier2Field.Value = identifier2;

            FieldDefinition identifier3FieldDef = this.FieldDefinitionByIdentifier("LopnBId3", FieldType.Alpha, false, 10, "", "", "", "", "", "", false, false);
            StringField identifier3Field = new StringField(identifier3FieldDef);
            identifier3Field.Value = identifier3;

            FieldDefinition identifier4FieldDef = this.FieldDefinitionByIdentifier("LopnBId4", FieldType.Alpha, false, 10, "", "", "", "", "", "", false, false);
            StringField identifier4Field = new StringField(identifier4FieldDef);
            identifier4Field.Value = identifier4;

            FieldDefinition lockLevelFieldDef = this.FieldDefinitionByIdentifier("LopnBLvl", FieldType.Alpha, false, 4, "", "", "", "", "", "", false, false);
            StringField lockLevelField = new StringField(lockLevelFieldDef);

            // Lock level "PERM" for a permanent lock, otherwise "JOB".
            if (permanent)
                lockLevelField.Value = "PERM";
            else
                lockLevelField.Value = "JOB";

            // LopnRetc is the same cached definition used by SynchronizeFields and the file
            // helpers.
            FieldDefinition returnCodeFieldDef = this.FieldDefinitionByIdentifier("LopnRetc", FieldType.Alpha, false, 02, "", "", "", "", "", "", false, false);
            StringField returnCodeField = new StringField(returnCodeFieldDef);

            FieldDefinition lockJobFieldDef = this.FieldDefinitionByIdentifier("LopnJob", FieldType.Alpha, false, 10, "", "", "", "", "", "", false, false);
            StringField lockJobField = new StringField(lockJobFieldDef);

            FieldDefinition lockJobUserFieldDef = this.FieldDefinitionByIdentifier("LopnBUsr", FieldType.Alpha, false, 10, "", "", "", "", "", "", false, false);
            StringField lockJobUserField = new StringField(lockJobUserFieldDef);

            FieldDefinition lockJobNumberFieldDef = this.FieldDefinitionByIdentifier("LopnBJNo", FieldType.Alpha, false, 6, "", "", "", "", "", "", false, false);
            StringField lockJobNumberField = new StringField(lockJobNumberFieldDef);

            // Pass and receive arrays are set afresh on each call, replacing what an earlier
            // helper left on the cached function.
            function.PassFields(new Field[] { actionField, objectTypeField, identifier1Field, identifier2Field, identifier3Field, identifier4Field, lockLevelField });
            function.ReceiveFields(new Field[] { returnCodeField, lockJobField, lockJobUserField, lockJobNumberField });

            function.Call(true);

            // The holder's job name, user and number are returned as received, without trimming.
            lockJobName = lockJobField.Value;
            lockJobUser = lockJobUserField.Value;
            lockJobNumber = lockJobNumberField.Value;

            // Messages is replaced by the function's own list here, not appended to.
            this.m_ReturnCode = function.ReturnCode;
            this.m_Messages = function.Messages;

            return returnCodeField.Value;
        }

        /// <summary>
        /// Release overloads pad missing identifiers with empty strings.
        /// </summary>
        public string ReleaseLock(string objectType)
        {
            return ReleaseLock(objectType, "", "", "", "");
        }

        public string ReleaseLock(string objectType, string identifier1)
        {
            return ReleaseLock(objectType, identifier1, "", "", "");
        }

        public string ReleaseLock(string objectType, string identifier1, string identifier2)
        {
            return ReleaseLock(objectType, identifier1, identifier2, "", "");
        }

        public string ReleaseLock(string objectType, string identifier1, string identifier2, string identifier3)
        {
            return ReleaseLock(objectType, identifier1, identifier2, identifier3, "");
        }

        public string ReleaseLock(string objectType, string identifier1, string identifier2, string identifier3, string identifier4)
        {
            // Same function as ApplyLock, with action "UL" and lock level "ANY".
            Function function = this.FunctionByIdentifier("LOSY010");

            FieldDefinition actionFieldDef = this.FieldDefinitionByIdentifier("LopnActn", FieldType.Alpha, false, 2, "", "", "", "", "", "", false, false);
            StringField actionField = new StringField(actionFieldDef);
            actionField.Value = "UL";

            // The Char type here only applies if this call creates the definition; when ApplyLock
            // ran first, the cached Alpha definition of LOPNBTYP is reused and this type is
            // ignored. The same holds for the identifier and level fields below.
            FieldDefinition objectTypeFieldDef = this.FieldDefinitionByIdentifier("LopnBTyp", FieldType.Char, false, 20, "", "", "", "", "", "", false, false);
            StringField objectTypeField = new StringField(objectTypeFieldDef);
            objectTypeField.Value = objectType;

            FieldDefinition identifier1FieldDef = this.FieldDefinitionByIdentifier("LopnBId1", FieldType.Char, false, 10, "", "", "", "", "", "", false, false);
            StringField identifier1Field = new StringField(identifier1FieldDef);
            identifier1Field.Value = identifier1;

            FieldDefinition identifier2FieldDef = this.FieldDefinitionByIdentifier("LopnBId2", FieldType.Char, false, 10, "", "", "", "", "", "", false, false);
            StringField identifier2Field = new StringField(identifier2FieldDef);
            identifier2Field.Value = identifier2;

            FieldDefinition identifier3FieldDef = this.FieldDefinitionByIdentifier("LopnBId3", FieldType.Char, false, 10, "", "", "", "", "", "", false, false);
            StringField identifier3Field = new StringField(identifier3FieldDef);
            identifier3Field.Value = identifier3;

            FieldDefinition identifier4FieldDef = this.FieldDefinitionByIdentifier("LopnBId4", FieldType.Char, false, 10, "", "", "", "", "", "", false, false);
            StringField identifier4Field = new StringField(identifier4FieldDef);
            identifier4Field.Value = identifier4;

            FieldDefinition lockLevelFieldDef = this.FieldDefinitionByIdentifier("LopnBLvl", FieldType.Char, false, 4, "", "", "", "", "", "", false, false);
            StringField lockLevelField = new StringField(lockLevelFieldDef);
            lockLevelField.Value = "ANY";

            FieldDefinition returnCodeFieldDef = this.FieldDefinitionByIdentifier("LopnRetc", FieldType.Alpha, false, 02, "", "", "", "", "", "", false, false);
            StringField returnCodeField = new StringField(returnCodeFieldDef);

            function.PassFields(new Field[] { actionField, objectTypeField, identifier1Field, identifier2Field, identifier3Field, identifier4Field, lockLevelField });
            // Only the return-code field is received; release gives no holder details.
            function.ReceiveFields(new Field[] { returnCodeField });

            function.Call(true);

            this.m_ReturnCode = function.ReturnCode;
            this.m_Messages = function.Messages;

            return returnCodeField.Value;
        }

        /// <summary>
        /// Two-argument forms default to binary mode.
        /// </summary>
        public string CopyFileToServer(string sourceFileName, string targetFileName)
        {
            return CopyFileToServer(sourceFileName, targetFileName, FileMode.Binary);
        }

        /// <summary>
        /// Sends a local file to the server through LOSY009. The local source path is assigned as
        /// the value of a CLOB field in text mode or a BLOB field in binary mode.
        /// </summary>
        public string CopyFileToServer(string sourceFileName, string targetFileName, FileMode mode)
        {
            Function function = this.FunctionByIdentifier("LOSY009");

            FieldDefinition actionFieldDef = this.FieldDefinitionByIdentifier("LopnActn", FieldType.Alpha, false, 2, "", "", "", "", "", "", false, false);
            StringField actionField = new StringField(actionFieldDef);

            // LopnFile holds the target path on the server, up to 256 characters.
            FieldDefinition fileNameFieldDef = this.FieldDefinitionByIdentifier("LopnFile", FieldType.Alpha, false, 256, "", "", "", "", "", "", false, false);
            StringField fileNameField = new StringField(fileNameFieldDef);
            fileNameField.Value = targetFileName;

            FieldDefinition returnCodeFieldDef = this.FieldDefinitionByIdentifier("LopnRetc", FieldType.Alpha, false, 02, "", "", "", "", "", "", false, false);
            StringField returnCodeField = new StringField(returnCodeFieldDef);

            // Text mode uses action "CP" with LopnClob; any other mode uses "BP" with LopnBlob.
            if (mode == FileMode.Text)
            {
                actionField.Value = "CP";
                FieldDefinition fileSourceFieldDef = this.FieldDefinitionByIdentifier("LopnClob", FieldType.Clob, 0);
                StringField fileSourceField = new StringField(fileSourceFieldDef);
                fileSourceField.Value = sourceFileName;

                function.PassFields(new Field[] { actionField, fileNameField, fileSourceField });
            }
            else
            {
                actionField.Value = "BP";
                FieldDefinition fileSourceFieldDef = this.FieldDefinitionByIdentifier("LopnBlob", FieldType.Blob, 0);
                StringField fileSourceField = new StringField(fileSourceFieldDef);
                fileSourceField.Value = sourceFileName;

                function.PassFields(new Field[] { actionField, fileNameField, fileSourceField });
            }

            function.ReceiveFields(new Field[] { returnCodeField });

            // After the call the ReturnCode property and Messages reflect LOSY009, and the
            // LopnRetc value is returned.
            function.Call(true);

            this.m_ReturnCode = function.ReturnCode;
            this.m_Messages = function.Messages;

            return returnCodeField.Value;
        }

        public string CopyFileToClient(string sourceFileName, string targetFileName)
        {
            return CopyFileToClient(sourceFileName, targetFileName, FileMode.Binary);
        }

        /// <summary>
        /// Fetches a server file through LOSY009. The server path goes in LopnFile, and on success
        /// a local path comes back in a CLOB or BLOB field, which is copied to targetFileName.
        /// </summary>
        public string CopyFileToClient(string sourceFileName, string targetFileName, FileMode mode)
        {
            Function function = this.FunctionByIdentifier("LOSY009");

            FieldDefinition actionFieldDef = this.FieldDefinitionByIdentifier("LopnActn", FieldType.Alpha, false, 2, "", "", "", "", "", "", false, false);
            StringField actionField = new StringField(actionFieldDef);

            FieldDefinition fileNameFieldDef = this.FieldDefinitionByIdentifier("LopnFile", FieldType.Alpha, false, 256, "", "", "", "", "", "", false, false);
            StringField fileNameField = new StringField(fileNameFieldDef);
            fileNameField.Value = sourceFileName;

            FieldDefinition returnCodeFieldDef = this.FieldDefinitionByIdentifier("LopnRetc", FieldType.Alpha, false, 02, "", "", "", "", "", "", false, false);
            StringField returnCodeField = new StringField(returnCodeFieldDef);

            // actionField is registered here and gets its value in the branch below, before Call
            // runs.
            function.PassFields(new Field[] { actionField, fileNameField });

            if (mode == FileMode.Text)
            {
                // Text mode uses action "CG" with LopnClob; otherwise "BG" with LopnBlob. The
                // received order is content field first, then return code.
                actionField.Value = "CG";
                FieldDefinition fileTargetFieldDef = this.FieldDefinitionByIdentifier("LopnClob", FieldType.Clob, 0);
                StringField fileTargetField = new StringField(fileTargetFieldDef);

                function.ReceiveFields(new Field[] { fileTargetField, returnCodeField });

                function.Call(true);

                if (returnCodeField.Value == Session.ReturnCodeOkay)
                {
                    // The copy overwrites an existing target file. The field value is then set to
                    // null; nothing is copied when the return code is not OK.
                    System.IO.File.Copy(fileTargetField.Value, targetFileName, true);
                    fileTargetField.Value = null;
                }
               
            }
            else
            {
                actionField.Value = "BG";
                FieldDefinition fileTargetFieldDef = this.FieldDefinitionByIdentifier("LopnBlob", FieldType.Blob, 0);
                StringField fileTargetField = new StringField(fileTargetFieldDef);

                function.ReceiveFields(new Field[] { fileTargetField, returnCodeField });

                function.Call(true);

                if (returnCodeField.Value == Session.ReturnCodeOkay)
                {
                    System.IO.File.Copy(fileTargetField.Value, targetFileName, true); 
                    fileTargetField.Value = null;
                }
               
            }

            // The ReturnCode property and Messages are updated whether or not the copy ran.
            this.m_ReturnCode = function.ReturnCode;
            this.m_Messages = function.Messages;

            return returnCodeField.Value;
        }

        /// <summary>
        /// Text reads default to LineFeed termination and return one string per record.
        /// </summary>
        public string ReadFileAsText(string fileName, List<string> fileContent)
        {
            return ReadFile(fileName, fileContent, null, FileMode.Text, FileLineTerminator.LineFeed);
        }

        public string ReadFileAsText(string fileName, List<string> fileContent, FileLineTerminator lineTerminator)
        {
            return ReadFile(fileName, fileContent, null, FileMode.Text, lineTerminator);
        }

        /// <summary>
        /// Binary reads can collect raw bytes into a List&lt;byte&gt; or one string per record into
        /// a List&lt;string&gt;.
        /// </summary>
        public string ReadFileAsBinary(string fileName, List<byte> fileContent)
        {
            return ReadFile(fileName, null, fileContent, FileMode.Binary, FileLineTerminator.LineFeed);
        }

        public string ReadFileAsBinary(string fileName, List<string> fileContent)
        {
            return ReadFile(fileName, fileContent, null, FileMode.Binary, FileLineTerminator.LineFeed);
        }

        public string ReadFileAsBinary(string fileName, List<byte> fileContent, FileLineTerminator lineTerminator)
        {
            return ReadFile(fileName, null, fileContent, FileMode.Binary, lineTerminator);
        }

        public string ReadFileAsBinary(string fileName, List<string> fileContent, FileLineTerminator lineTerminator)
        {
            return ReadFile(fileName, fileContent, null, FileMode.Binary, lineTerminator);
        }

        /// <summary>
        /// Reads a server file through LOSY011. Exactly one of the two content lists is expected
        /// non-null, matching the mode chosen by the public overload.
        /// </summary>
        private string ReadFile(string fileName, List<string> fileContentString, List<byte> fileContentByte, FileMode type, FileLineTerminator lineTerminator)
        {
            Function function = this.FunctionByIdentifier("LOSY011");

            FieldDefinition actionFieldDef = this.FieldDefinitionByIdentifier("LopnActn", FieldType.Alpha, false, 2, "", "", "", "", "", "", false, false);
            StringField actionField = new StringField(actionFieldDef);

            // If the lock helpers created LOPNFILE first it stays Alpha; see the note on cached
            // definitions in the identifier-based FieldDefinition overloads.
            FieldDefinition fileNameFieldDef = this.FieldDefinitionByIdentifier("LopnFile", FieldType.Char, false, 256, "", "", "", "", "", "", false, false);
            StringField fileNameField = new StringField(fileNameFieldDef);
            fileNameField.Value = fileName;

            FieldDefinition exceptionOptionFieldDef = this.FieldDefinitionByIdentifier("LopnEOpt", FieldType.Char, false, 256, "", "", "", "", "", "", false, false);
            StringField exceptionOptionField = new StringField(exceptionOptionFieldDef);

            FieldDefinition returnCodeFieldDef = this.FieldDefinitionByIdentifier("LopnRetc", FieldType.Alpha, false, 02, "", "", "", "", "", "", false, false);
            StringField returnCodeField = new StringField(returnCodeFieldDef);

            // The line terminator is sent as a "LineTerminator=" option string in LopnEOpt; for
            // example CarriageReturnLineFeed sends "LineTerminator=CRLF".
            switch (lineTerminator)
            {
                case FileLineTerminator.All:
                    exceptionOptionField.Value = "LineTerminator=ALL";
                    break;
                case FileLineTerminator.CarriageReturn:
                    exceptionOptionField.Value = "LineTerminator=CR";
                    break;
                case FileLineTerminator.CarriageReturnLineFeed:
                    exceptionOptionField.Value = "LineTerminator=CRLF";
                    break;
                case FileLineTerminator.LineFeed:
                    exceptionOptionField.Value = "LineTerminator=LF";
                    break;
                case FileLineTerminator.LineFeedCarriageReturn:
                    exceptionOptionField.Value = "LineTerminator=LFCR";
                    break;
                case FileLineTerminator.NewLine:
                    exceptionOptionField.Value = "LineTerminator=NL";
                    break;
                case FileLineTerminator.None:
                    exceptionOptionField.Value = "LineTerminator=NONE";
                    break;
                // A terminator value not listed above leaves the option field unassigned.
                default:
                    break;
            }

            // Both the text list (4096-character records) and the binary list (4096-byte records)
            // are registered and cleared whatever the mode. Both allow Int32.MaxValue entries.
            FieldDefinition textFieldDef = this.FieldDefinitionByIdentifier("LopnETxt", FieldType.Char, true, 4096, "", "", "", "", "", "", false, false);
            StringField textField = new StringField(textFieldDef);
            StringField[] inTextFields = new StringField[] { textField };
            WorkingList inWorkingListText = function.WorkingList("TEXT_DATA", Int32.MaxValue, inTextFields);
            inWorkingListText.ClearList();

            FieldDefinition binFieldDef = this.FieldDefinitionByIdentifier("LopnEBin", FieldType.Binary, false, 4096, "", "", "", "", "", "", false, false);
            ByteField binField = new ByteField(binFieldDef);
            ByteField[] inBinFields = new ByteField[] { binField };
            WorkingList inWorkingListBin = function.WorkingList("BINR_DATA", Int32.MaxValue, inBinFields);
            inWorkingListBin.ClearList();

            // Action "RT" reads text and "RB" reads binary.
            if (type == FileMode.Text)
            {
                actionField.Value = "RT";
            }
            else
            {
                actionField.Value = "RB";
            }

            function.PassFields(new Field[] { actionField, fileNameField, exceptionOptionField });

            function.ReceiveFields(new Field[] { returnCodeField });

            function.Call(true);

            this.m_ReturnCode = function.ReturnCode;
            this.m_Messages = function.Messages;

            // Content is collected only when the function-level return code is OK; otherwise the
            // lists are left untouched. The returned string is still LopnRetc.
            if (function.ReturnCode == Session.ReturnCodeOkay)
            {
                if (type == FileMode.Text)
                {
                    // Each text record becomes one entry in the caller's list, appended after
                    // anything already in it.
                    bool more = inWorkingListText.GetFirstRecord(inTextFields);
                    while (more)
                    {
                        fileContentString.Add(textField.Value);

                        more = inWorkingListText.GetNextRecord(inTextFields);
                    }
                }
                else
                {
                    // Binary records are concatenated in order into the byte list; a record with a
                    // null value adds nothing.
                    if (fileContentByte != null)
                    {
                        bool more = inWorkingListBin.GetFirstRecord(inBinFields);
                        while (more)
                        {
                            if (binField.Value != null)
                                foreach (byte b in binField.Value)
                                    fileContentByte.Add(b);

                            more = inWorkingListBin.GetNextRecord(inBinFields);
                        }
                    }
                    else
                    {
                        // Each byte becomes one char by its numeric value with no encoding, so
                        // byte 65 becomes 'A'; one string is added per record, even an empty one.
                        bool more = inWorkingListBin.GetFirstRecord(inBinFields);
                        while (more)
                        {
                            string provisional = "";
                            if (binField.Value != null)
                                foreach (byte b in binField.Value)
                                    provisional = provisional + (char)b;

                            fileContentString.Add(provisional);

                            more = inWorkingListBin.GetNextRecord(inBinFields);
                        }
                    }
                }
            }
            return returnCodeField.Value;
        }

        /// <summary>
        /// Text writes default to LineFeed, trimming on, no code page and ReadExecuteOnly
        /// authority.
        /// </summary>
        public string WriteFileAsText(string fileName, string[] fileContent, bool replaceExisting)
        {
            return WriteFile(fileName, fileContent, null, FileMode.Text, replaceExisting, FileLineTerminator.LineFeed, true, "", FileAuthority.ReadExecuteOnly);
        }

        public string WriteFileAsText(string fileName, string[] fileContent, bool replaceExisting, FileAuthority authority)
        {
            return WriteFile(fileName, fileContent, null, FileMode.Text, replaceExisting, FileLineTerminator.LineFeed, true, "", authority);
        }

        public string WriteFileAsText(string fileName, string[] fileContent, bool replaceExisting, FileLineTerminator lineTerminator, bool trim, string codePage)
        {
            return WriteFile(fileName, fileContent, null, FileMode.Text, replaceExisting, lineTerminator, trim, codePage, FileAuthority.ReadExecuteOnly);
        }

        public string WriteFileAsText(string fileName, string[] fileContent, bool replaceExisting, FileLineTerminator lineTerminator, bool trim, string codePage, FileAuthority authority)
        {
            return WriteFile(fileName, fileContent, null, FileMode.Text, replaceExisting, lineTerminator, trim, codePage, authority);
        }

        /// <summary>
        /// Binary writes send no line terminator, turn trimming off and default to ReadExecuteOnly.
        /// </summary>
        public string WriteFileAsBinary(string fileName, byte[] fileContent, bool replaceExisting)
        {
            return WriteFile(fileName, null, fileContent, FileMode.Binary, replaceExisting, FileLineTerminator.None, false, "", FileAuthority.ReadExecuteOnly);
        }

        public string WriteFileAsBinary(string fileName, byte[] fileContent, bool replaceExisting, FileAuthority authority)
        {
            return WriteFile(fileName, null, fileContent, FileMode.Binary, replaceExisting, FileLineTerminator.None, false, "", authority);
        }

        /// <summary>
        /// String content in binary mode is encoded with LanguageEncoding inside WriteFile, one
        /// record per non-empty string.
        /// </summary>
        public string WriteFileAsBinary(string fileName, string[] fileContent, bool replaceExisting)
        {
            return WriteFile(fileName, fileContent, null, FileMode.Binary, replaceExisting, FileLineTerminator.None, false, "", FileAuthority.ReadExecuteOnly);
        }

        public string WriteFileAsBinary(string fileName, string[] fileContent, bool replaceExisting, FileAuthority authority)
        {
            return WriteFile(fileName, fileContent, null, FileMode.Binary, replaceExisting, FileLineTerminator.None, false, "", authority);
        }

        public string WriteFileAsBinary(string fileName, byte[] fileContent, bool replaceExisting, string codePage)
        {
            return WriteFile(fileName, null, fileContent, FileMode.Binary, replaceExisting, FileLineTerminator.None, false, codePage, FileAuthority.ReadExecuteOnly);
        }

        public string WriteFileAsBinary(string fileName, byte[] fileContent, bool replaceExisting, string codePage, FileAuthority authority)
        {
            return WriteFile(fileName, null, fileContent, FileMode.Binary, replaceExisting, FileLineTerminator.None, false, codePage, authority);
        }

        public string WriteFileAsBinary(string fileName, string[] fileContent, bool replaceExisting, string codePage)
        {
            return WriteFile(fileName, fileContent, null, FileMode.Binary, replaceExisting, FileLineTerminator.None, false, codePage, FileAuthority.ReadExecuteOnly);
        }

        public string WriteFileAsBinary(string fileName, string[] fileContent, bool replaceExisting, string codePage, FileAuthority authority)
        {
            return WriteFile(fileName, fileContent, null, FileMode.Binary, replaceExisting, FileLineTerminator.None, false, codePage, authority);
        }

        /// <summary>
        /// Writes or appends to a server file through LOSY011. Content goes in the TEXT_DATA or
        /// BINR_DATA list and options are packed into LopnEOpt as one space-separated string.
        /// </summary>
        private string WriteFile(string fileName, string[] fileContentString, byte[] fileContentByte, FileMode type, bool replaceExisting, FileLineTerminator lineTerminator, bool trim, string codePage, FileAuthority authority)
        {
            Function function = this.FunctionByIdentifier("LOSY011");

            FieldDefinition actionFieldDef = this.FieldDefinitionByIdentifier("LopnActn", FieldType.Alpha, false, 2, "", "", "", "", "", "", false, false);
            StringField actionField = new StringField(actionFieldDef);

            FieldDefinition fileNameFieldDef = this.FieldDefinitionByIdentifier("LopnFile", FieldType.Char, false, 256, "", "", "", "", "", "", false, false);
            StringField fileNameField = new StringField(fileNameFieldDef);
            fileNameField.Value = fileName;

            FieldDefinition exceptionOptionFieldDef = this.FieldDefinitionByIdentifier("LopnEOpt", FieldType.Char, false, 256, "", "", "", "", "", "", false, false);
            StringField exceptionOptionField = new StringField(exceptionOptionFieldDef);

            FieldDefinition ethFieldDef = this.FieldDefinitionByIdentifier("LopnEAth", FieldType.Char, false, 1, "", "", "", "", "", "", false, false);
            StringField ethField = new StringField(ethFieldDef);
            // The authority enum's numeric value is sent as a single character.
            ethField.Value = ((char)authority).ToString();

            FieldDefinition returnCodeFieldDef = this.FieldDefinitionByIdentifier("LopnRetc", FieldType.Alpha, false, 02, "", "", "", "", "", "", false, false);
            StringField returnCodeField = new StringField(returnCodeFieldDef);

            // Unlike ReadFile there is no All case here; All reaches the default branch and sets
            // no terminator option.
            switch (lineTerminator)
            {
                case FileLineTerminator.CarriageReturn:
                    exceptionOptionField.Value = "LineTerminator=CR";
                    break;
                case FileLineTerminator.CarriageReturnLineFeed:
                    exceptionOptionField.Value = "LineTerminator=CRLF";
                    break;
                case FileLineTerminator.LineFeed:
                    exceptionOptionField.Value = "LineTerminator=LF";
                    break;
                case FileLineTerminator.LineFeedCarriageReturn:
                    exceptionOptionField.Value = "LineTerminator=LFCR";
                    break;
                case FileLineTerminator.NewLine:
                    exceptionOptionField.Value = "LineTerminator=NL";
                    break;
                case FileLineTerminator.None:
                    exceptionOptionField.Value = "LineTerminator=NONE";
                    break;
                default:
                    break;
            }

            // Options are appended in a fixed order: terminator, NoTrim, CodePage, then the write
            // or append label. Example: a text replace with trim off and code page 37 sends
            // "LineTerminator=LF NoTrim CodePage=37 Write Text".
            if (!trim)
                exceptionOptionField.Value = exceptionOptionField.Value + " NoTrim";

            // The code page is appended only when non-empty.
            if (!String.IsNullOrEmpty(codePage))
                exceptionOptionField.Value = exceptionOptionField.Value + " CodePage=" + codePage;

            FieldDefinition textFieldDef = this.FieldDefinitionByIdentifier("LopnETxt", FieldType.Char, true, 4096, "", "", "", "", "", "", false, false);
            StringField textField = new StringField(textFieldDef);
            StringField[] inTextFields = new StringField[] { textField };
            // Both lists are registered and cleared so no records remain from an earlier call on
            // the cached function; only the list for the chosen mode is filled.
            WorkingList inWorkingListText = function.WorkingList("TEXT_DATA", Int32.MaxValue, inTextFields);
            inWorkingListText.ClearList();

            FieldDefinition binFieldDef = this.FieldDefinitionByIdentifier("LopnEBin", FieldType.Binary, false, 4096, "", "", "", "", "", "", false, false);
            ByteField binField = new ByteField(binFieldDef);
            ByteField[] inBinFields = new ByteField[] { binField };
            WorkingList inWorkingListBin = function.WorkingList("BINR_DATA", Int32.MaxValue, inBinFields);
            inWorkingListBin.ClearList();

            // Action codes: "WT" or "AT" for text and "WB" or "AB" for binary, chosen by
            // replaceExisting.
            if (type == FileMode.Text)
            {
                if (replaceExisting)
                {
                    actionField.Value = "WT";
                    exceptionOptionField.Value = exceptionOptionField.Value + " Write Text";
                }
                else
                {
                    actionField.Value = "AT";
                    exceptionOptionField.Value = exceptionOptionField.Value + " Append Text";
                }
                
                // Null or empty strings are skipped, so blank lines in the input are not sent.
                foreach (String s in fileContentString)
                    if (!String.IsNullOrEmpty(s))
                    {
                        inTextFields[0].Value = s;
                        inWorkingListText.AddRecord(inTextFields);
                    }
             }
            else
            {
                if (replaceExisting)
                {
                    actionField.Value = "WB";
                    exceptionOptionField.Value = exceptionOptionField.Value + " Write Binary";
                }
                else
                {
                    actionField.Value = "AB";
                    exceptionOptionField.Value = exceptionOptionField.Value + " Append Binary";
                }

                if (fileContentByte != null)
                {
                    // A short is wide enough because the counter never exceeds 4096.
                    short counter = 0;
                    // Bytes are sent in 4096-byte records. The last record carries only its
                    // counter bytes, so 5000 bytes become records of 4096 and 904 bytes.
                    byte[] workingArray = new byte[4096];
                    // A buffer is flushed only when the next byte arrives, so exactly 4096 bytes
                    // stay in the buffer and are sent by the final block unresized; 8192 bytes
                    // flush the first chunk when byte 4097 arrives.
                    foreach (byte b in fileContentByte)
                    {
                        if (counter < 4096)
                        {
                            workingArray[counter++] = b;
                        }
                        else
                        {
                            inBinFields[0].Value = workingArray;
                            inWorkingListBin.AddRecord(inBinFields);

                            // Each flushed chunk gets a fresh array, so later bytes never write
                            // into an array already handed to AddRecord.
                            workingArray = new byte[4096];
                            workingArray[0] = b;
                            counter = 1;
                        }
                    }
                    // An empty byte array sends no records at all.
                    if (counter > 0)
                    {
                        // The final chunk is trimmed to the bytes actually filled so no trailing
                        // zero bytes are sent.
                        Array.Resize(ref workingArray, counter);
                        inBinFields[0].Value = workingArray;
                        inWorkingListBin.AddRecord(inBinFields);
                    }   
                }
                else
                {
                    // String content is not split into 4096-byte chunks; each non-empty string
                    // becomes one record of its encoded bytes.
                    Encoding encoder = m_LanguageEncoding;
                    foreach (String s in fileContentString)
                        if (!String.IsNullOrEmpty(s))
                        {
                            inBinFields[0].Value = encoder.GetBytes(s);
                            inWorkingListBin.AddRecord(inBinFields);
                        }
                }
                
            }

            // LopnEAth is passed only by the write path; reads send three fields.
            function.PassFields(new Field[] { actionField, fileNameField, exceptionOptionField, ethField });

            function.ReceiveFields(new Field[] { returnCodeField });

            function.Call(true);

            this.m_ReturnCode = function.ReturnCode;
            this.m_Messages = function.Messages;

            return returnCodeField.Value;
        }


        /// <summary>
        /// Queries server system variables through LOSY060 and returns one result slot per
        /// requested variable, in request order.
        /// </summary>
        public SystemVariableQueryResult[] GetSystemVariableValues(params SystemVariableInfo[] variables)
        {
            // Slots stay null when the return code is not OK or when fewer output records come
            // back than variables were requested.
            var results = new SystemVariableQueryResult[variables.Length];

            Function function = this.FunctionByIdentifier("LOSY060");

            // These fields come from Util, which builds new, uncached definitions on each call
            // instead of going through m_Fields.
            var nmField = Util.Field<string>("SYSVAR$NM", FieldType.Alpha, 20, false);
            var dataTypeField = Util.Field<string>("DATATYPE", FieldType.Alpha, 1, false);
            var lengthField = Util.Field<int>("LENGTH", FieldType.Packed, 3, 0);
            var decimalField = Util.Field<int>("DECIMAL", FieldType.Packed, 1, 0);
            var evalPgmField = Util.Field<string>("EVALPGM", FieldType.Alpha, 10, 0);
            var evalTypeField = Util.Field<string>("EVALTYPE", FieldType.Alpha, 3, 0);

            var stdFlagField = Util.Field<string>("STD_FLAG", FieldType.Alpha, 1, false);
            var lastVarField = Util.Field<string>("LASTVAR", FieldType.Alpha, 20, false);
            var retCodeField = Util.Field<string>("RETCODE", FieldType.Alpha, 2, false);

            var numericValField = Util.Field<decimal>("NUMVAL", FieldType.Packed, 30, 9);
            var alphaValField = Util.Field<string>("ALPHAVAL", FieldType.Alpha, 256, false);

            // The input list carries name, data type, length, decimals, evaluation routine name
            // and routine type for each variable.
            var inputList = Util.List(function, "LIST_IN", nmField, dataTypeField, lengthField, decimalField, evalPgmField, evalTypeField);

            // Clearing first drops any entries left on the cached function's list.
            inputList.Clear();

            for(int i=0; i < variables.Length; i++)
            {
                var variable = variables[i];
                var nm = variable.Name;
                // Names are given a leading "*" when missing, so "DATE" is sent as "*DATE";
                // "*DATE" is sent unchanged.
                if (!nm.StartsWith("*"))
                    nm = "*" + nm;

                nmField.Value = nm;
                // Numeric variables are sent as "N" and all others as "A"; routine type Function
                // becomes "FUN" and any other type "3GL".
                dataTypeField.Value = variable.DataType == SystemVariableDataType.Numeric ? "N" : "A";
                lengthField.Value = variable.Length;
                decimalField.Value = variable.Decimals;
                evalPgmField.Value = variable.EvaluationRoutineName;
                evalTypeField.Value = variable.EvaluationRoutineType == SystemVariableEvaluationRoutineType.Function ? "FUN" : "3GL";

                // AddEntry copies the current field values into a new list record, so the fields
                // can be reused for the next variable.
                inputList.AddEntry();
            }

            // nmField is shared by LIST_IN and LIST_OUT1, so each output record overwrites the
            // name sent. LIST_OUT2 holds only the alphanumeric value.
            var numericVarsOutputList = Util.List(function, "LIST_OUT1", nmField, numericValField, stdFlagField);
            var alphaVarsOutputList = Util.List(function, "LIST_OUT2", alphaValField);

            function.ReceiveFields(new Field[] { retCodeField });

            // Called without the boolean argument the other helpers pass.
            function.Call();

            // Success is judged by the RETCODE output field, not the function-level return code
            // the other helpers use.
            if (retCodeField.Value == Session.ReturnCodeOkay)
            {
                int index = 0;

                // The two output lists are walked in step, one alpha record per numeric record;
                // results are matched to requests by position, not by name.
                while (numericVarsOutputList.MoveNext())
                {
                    alphaVarsOutputList.MoveNext();

                    // The request at the same position decides whether the numeric or the alpha
                    // value is used, while the name comes from the output record.
                    var queryResult = variables[index];
                    var name = nmField.Value;

                    SystemVariableQueryResult processedResult;

                    // Only a "Y" STD_FLAG yields a value; any other flag gives a name-only result.
                    if (stdFlagField.Value == "Y")
                    {
                        if (queryResult.DataType == SystemVariableDataType.Numeric)
                            processedResult = new SystemVariableQueryResult(name, numericValField.Value);
                        else
                            processedResult = new SystemVariableQueryResult(name, alphaValField.Value);
                    }
                    else
                    {
                        processedResult = new SystemVariableQueryResult(name);
                    }

                    // Records beyond the number of requested variables are read but dropped.
                    if (index < results.Length)
                        results[index] = processedResult;

                    index++;
                }
            }

            return results;
        }


        #region Utility helpers used by IBMi

        /// <summary>
        /// Methods and settings to assist LS4i-10 and LS4i-15 based IBMi generated classes
        /// </summary>
        /// <remarks>
        /// Generated IBMi classes use a Session.[Function|Work List] to pass parameters to IBM i based functions
        /// and receive results back. The classes within the helpers null region independently strive to improve
        /// the code generated while adhereing to the LS public signature for the given LS generated class.
        /// </remarks>       
        internal class Utility
        {
            /// <summary>
            /// The session whose cut-off each new definition uses and whose Function cache the
            /// helper reaches.
            /// </summary>
            private readonly Session owner;

            public Utility(Session owner)
            {
                this.owner = owner;
            }


            /// <summary>
            /// Goes through the session's name-based lookup, so a new function name is queued for
            /// resolution.
            /// </summary>
            public Function Function(string name)
            {
                return owner.Function(name);
            }


            /// <summary>
            /// Builds a new NameType.Name definition on each call. It is neither cached in m_Fields
            /// nor queued in m_UnresolvedNames, and it takes the cut-off current at the time of the
            /// call.
            /// </summary>
            public LNField<T> Field<T>(string name, FieldType type, int length, int decimals)
            {
                var fieldDef = new FieldDefinition(owner, name, LorvaVel.FieldDefinition.NameType.Name, type, length, decimals, owner.ShortCharCutOff);
                return new LNField<T>(fieldDef);
            }


            /// <summary>
            /// Alpha variant: the boolean is the DBCS flag and all descriptive texts are empty.
            /// </summary>
            public LNField<T> Field<T>(string name, FieldType type, int length, bool isDbcs)
            {
                var fieldDef = new FieldDefinition(owner, name, LorvaVel.FieldDefinition.NameType.Name, type, isDbcs, length, "", "", "", "", "", "", false, false, owner.ShortCharCutOff);
                return new LNField<T>(fieldDef);
            }

            
            /// <summary>
            /// Wraps a named working list of the given function with a fixed field set; see LNList.
            /// </summary>
            public LNList List(Function function, string name, params Field[] fields)
            {
                return new LNList(function, name, fields);
            }
        }

        /// <summary>
        /// Simple FIFO list wrapper around Session.WorkList
        /// </summary>
        internal class LNList
        {
            private readonly WorkingList workingList;
            private readonly Field[] fields;
            /// <summary>
            /// Tracks whether the next MoveNext must fetch the first record.
            /// </summary>
            private bool isFirst;

            public LNList(Function function, string name, Field[] fields)
            {
                // Lists made through this wrapper hold at most 9999 entries.
                workingList = function.WorkingList(name, 9999, fields);
                this.fields = fields;
                isFirst = true;
            }

            /// <summary>
            /// Lets an LNList be passed wherever a WorkingList is expected.
            /// </summary>
            public static implicit operator WorkingList(LNList list) { return list.workingList; }

            /// <summary>
            /// Fills the bound fields from the next record and returns false when there are no
            /// more. The first call reads the first record and later calls read onward.
            /// </summary>
            public bool MoveNext()
            {
                bool ret;

                if (isFirst)
                {
                    ret = workingList.GetFirstRecord(fields);
                    isFirst = false;
                }
                else
                {
                    ret = workingList.GetNextRecord(fields);
                }

                return ret;
            }

            /// <summary>
            /// Clearing does not reset isFirst; the read position state is kept separate from the
            /// list contents.
            /// </summary>
            public void Clear()
            {
                workingList.ClearList();
            }

            /// <summary>
            /// Appends one record built from the bound fields' current values.
            /// </summary>
            public void AddEntry()
            {
                workingList.AddRecord(fields);
            }
        }

        /// <summary>
        /// Generic field accessor wrapping Field
        /// </summary>
        /// <remarks>
        /// Does casting to/from field for simple cases not handled correctly by core LorvaVel CLR libraries
        /// </remarks>
        /// <typeparam name="T">Requested data type for IO</typeparam>
        internal class LNField<T> : Field
        {
            /// <summary>
            /// Typed view over Field; the definition passes straight to the base constructor.
            /// </summary>
            public LNField(FieldDefinition definition) : base(definition) { }

            /// <summary>
            /// Hides the base Value with a typed one; code holding the object as Field still sees
            /// the untyped base Value.
            /// </summary>
            public new T Value
            { 
                get
                {
                    // The base value must be non-null, because its runtime type is checked before
                    // any conversion.
                    object obj = base.Value;
                    
                    // A value already of type T is returned as it is; otherwise Convert.ChangeType
                    // converts it, so a stored decimal 12 read as int yields 12.
                    if(!typeof(T).IsAssignableFrom(obj.GetType()))
                        obj = Convert.ChangeType(obj, typeof(T));
                    
                    return (T)obj;
                }

                // Assignment passes the typed value to the base setter without conversion.
                set { base.Value = value; } 
            }
        }
        #endregion

    }  // end class session

} // end namespace
