/*
 * Holds one client connection's settings, its caches of field definitions, functions and tables,
 * and the server calls built on them. Connection settings can only change before Connect. Connect
 * pushes them into the XComSession, opens it, runs a licence check, and sets the short-character
 * cut-off and the channel version from the result. The lookup methods upper-case the requested
 * string, then either reuse a cached object or create one; name-based lookups also queue the name
 * for ResolveNames, which fills two maps from one batched server call. SynchronizeFields and the
 * lock, file-transfer, file read/write and system-variable methods each build fixed field layouts
 * and call one server program, and Disconnect closes the channel and empties every cache and map.
 */
using System;
using System.Text;
using System.Data.SqlTypes;
using System.Collections.Generic;
using System.Reflection;
using System.Net.Sockets;
using System.IO;

namespace LorvaVel
{
    /// <summary>
    /// Every setter that feeds the connection throws ConnectionAttributeException once
    /// m_ConnectionEstablished is true. Set all of them before calling Connect, because Connect
    /// reads them only once, when it calls DefineCommunications.
    /// </summary>
    public class Session
    {
        /// <summary>
        /// These are two-character codes compared with a function's ReturnCode and with the retc
        /// fields that server programs return. "OK" is the only value this class tests for as
        /// success.
        /// </summary>
        public const string ReturnCodeOkay = "OK";
        public const string ReturnCodeError = "ER";
        public const string ReturnCodeNoRecord = "IG";

        /// <summary>
        /// One pending entry for the name-mapping call: the name plus a two-letter kind code that
        /// is sent as LopnLTyp. The name-based lookups and AddUnresolvedName queue these entries,
        /// and ResolveNames() drains them.
        /// </summary>
        private struct NameMappingDetails
        {
            /// <summary>
            /// DF marks field definitions, FD marks both files and tables, and PF marks functions.
            /// The server receives these codes exactly as written.
            /// </summary>
            public const string TypeField = "DF";
            public const string TypeFile = "FD";
            public const string TypeFunction = "PF";

            public string name;
            public string type;

            public NameMappingDetails(string _name, string _type)
            {
                name = _name;
                type = _type;
            }
        }

        /// <summary>
        /// Set once by the constructor and exposed read-only through Name.
        /// </summary>
        private string m_Name;

        private string m_ComputerName;

        /// <summary>
        /// Set only in the constructor and handed to OpenCommunications on each Connect.
        /// </summary>
        private bool m_RDMLOnlyISeries;
        private int m_PortNumber;
        private bool m_TCP_NODELAYEnabled;
        private bool m_IPv6Enabled;
        private string m_Partition;

        /// <summary>
        /// The language settings are copied into Comms by Connect. WriteFile also uses
        /// m_LanguageEncoding to turn string lines into bytes for binary writes.
        /// </summary>
        private string m_LanguageCode;
        private Encoding m_LanguageEncoding;
        private bool m_LanguageIsDBCS;

        private bool m_CommitmentControlOnServer;

        /// <summary>
        /// Like the connection fields above, these reach Comms only through the
        /// DefineCommunications call in Connect.
        /// </summary>
        private string m_XRunExceptionalArguments;
        private char m_DivertLocks;
        private int m_JobPriorityExecution;
        private string m_CtoSTranslationTable;
        private string m_StoCTranslationTable;
        private char m_DollarSign;
        private char m_HashSign;
        private char m_AtSign;

        /// <summary>
        /// Sent with every Commit and Rollback request; it can only be changed while disconnected.
        /// </summary>
        private string m_LogStampFunctionName;

        /// <summary>
        /// Hold the return code and messages of the latest lock, file copy or file read/write call.
        /// m_Messages is replaced by the called function's own list, so a reference taken from
        /// Messages earlier may no longer be the session's list.
        /// </summary>
        private string m_ReturnCode;
        private List<StatusMessage> m_Messages;

        private MultilingualString m_Strings;

        private Logger m_Log;

        /// <summary>
        /// True from just before the licence check in Connect until Disconnect. It gates every
        /// connection setter and the cleanup work in Disconnect.
        /// </summary>
        private bool m_ConnectionEstablished;

        /// <summary>
        /// These caches are keyed by the upper-cased string a caller first used. m_Files serves
        /// both File and Table lookups, so File("X") and Table("X") return the same object.
        /// </summary>
        private Dictionary<string, FieldDefinition> m_Fields;
        private Dictionary<string, Function> m_Functions;
        private Dictionary<string, Table> m_Files;
        /// <summary>
        /// Filled only by ResolveNames(). m_IdentifierToName is keyed by the returned LopnLNam
        /// value and holds the LopnLId value; m_NameToIdentifier holds the same pair reversed.
        /// </summary>
        private Dictionary<string, string> m_IdentifierToName;
        private Dictionary<string, string> m_NameToIdentifier;
        /// <summary>
        /// Names waiting for mapping. ResolveNames() sends them in one batch and clears the list
        /// only when every entry came back mapped.
        /// </summary>
        private List<NameMappingDetails> m_UnresolvedNames;

        /// <summary>
        /// The channel to the server, created once in the constructor and reused across Connect and
        /// Disconnect cycles.
        /// </summary>
        internal XComSession Comms;

        private IBMi m_IBMi;

        /// <summary>
        /// Zero until CheckLicence copies in the std_int value returned by the licence program.
        /// Each definition created through this class captures the value that was current when it
        /// was created.
        /// </summary>
        private short m_ShortCharCutOff;

        /// <summary>
        /// When SynchronizeFieldsHandler is set, SynchronizeFields calls it instead of the server
        /// program. The handler must add failing field names to the error list, and it may hand
        /// back an exception that is rethrown after cleanup.
        /// </summary>
        internal delegate void SynchronizeFieldsDelegate(Session session, ICollection<FieldDefinition> fields, List<string> errorList, out Exception exception);

        internal SynchronizeFieldsDelegate SynchronizeFieldsHandler;

        internal short ShortCharCutOff
        {
            get { return m_ShortCharCutOff; }
        }

        /// <summary>
        /// Helper for building uncached fields and lists. It is created last in the constructor
        /// because it keeps a reference to this session.
        /// </summary>
        internal readonly Utility Util;

        /// <summary>
        /// Only sets defaults and creates empty caches; no connection is opened until Connect. Each
        /// default can be overridden through its property while still disconnected.
        /// </summary>
        internal Session(string name, MultilingualString strings, Logger log)
        {
            m_Name = name;
            m_ComputerName = "localhost";
            m_RDMLOnlyISeries = false;
            m_PortNumber = 4545;
            m_TCP_NODELAYEnabled = true;
            m_IPv6Enabled = false;
            m_Partition = "DEM";
            m_LanguageCode = "ENG";
            m_LanguageEncoding = Encoding.Default;
            m_LanguageIsDBCS = false;
            m_CommitmentControlOnServer = true;
            m_XRunExceptionalArguments = "";
            m_DivertLocks = 'Z';
            m_JobPriorityExecution = 20;
            m_CtoSTranslationTable = "*JOB";
            m_StoCTranslationTable = "*JOB";
            m_DollarSign = '$';
            m_HashSign = '#';
            m_AtSign = '@';
            m_ConnectionEstablished = false;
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

            Comms = new XComSession(m_Log);
            // Stays 0 until CheckLicence runs, so the definitions created during the licence call
            // itself receive 0.
            m_ShortCharCutOff = 0;
            m_Messages = new List<StatusMessage>();
            Util = new Utility(this);
        }

        public string Name
        {
            get { return m_Name; }
        }

        public string ComputerName
        {
            get { return m_ComputerName; }
            // Throws while connected, because the value is read only when Connect hands the
            // settings to Comms. Every gated setter below follows the same rule.
            set
            {
                if (!m_ConnectionEstablished)
                {
                    m_ComputerName = value;
                }
                else
                {
                    throw new ConnectionAttributeException(m_Strings);
                }
            }
        }

        public int PortNumber
        {
            get { return m_PortNumber; }
            set
            {
                if (!m_ConnectionEstablished)
                {
                    m_PortNumber = value;
                }
                else
                {
                    throw new ConnectionAttributeException(m_Strings);
                }
            }
        }

        public bool TCP_NODELAYEnabled
        {
            get { return m_TCP_NODELAYEnabled; }
            set
            {
                if (!m_ConnectionEstablished)
                {
                    m_TCP_NODELAYEnabled = value;
                }
                else
                {
                    throw new ConnectionAttributeException(m_Strings);
                }
            }
        }

        public bool IPv6Enabled
        {
            get { return m_IPv6Enabled; }
            set
            {
                if (!m_ConnectionEstablished)
                {
                    m_IPv6Enabled = value;
                }
                else
                {
                    throw new ConnectionAttributeException(m_Strings);
                }
            }
        }

        public string Partition
        {
            get { return m_Partition; }
            set
            {
                if (!m_ConnectionEstablished)
                {
                    m_Partition = value;
                }
                else
                {
                    throw new ConnectionAttributeException(m_Strings);
                }
            }
        }

        public string LanguageCode
        {
            get { return m_LanguageCode; }
            set
            {
                if (!m_ConnectionEstablished)
                {
                    m_LanguageCode = value;
                }
                else
                {
                    throw new ConnectionAttributeException(m_Strings);
                }
            }
        }

        public Encoding LanguageEncoding
        {
            get { return m_LanguageEncoding; }
            set
            {
                if (!m_ConnectionEstablished)
                {
                    m_LanguageEncoding = value;
                }
                else
                {
                    throw new ConnectionAttributeException(m_Strings);
                }
            }
        }

        public bool LanguageIsDBCS
        {
            get { return m_LanguageIsDBCS; }
            // Not gated like the other settings, so it can change while connected. Comms still
            // receives only the value that was in effect at Connect.
            set { m_LanguageIsDBCS = value; }
        }

        public bool CommitmentControlOnServer
        {
            get { return m_CommitmentControlOnServer; }
            set
            {
                if (!m_ConnectionEstablished)
                {
                    m_CommitmentControlOnServer = value;
                }
                else
                {
                    throw new ConnectionAttributeException(m_Strings);
                }
            }
        }

        public string XRunExceptionalArguments
        {
            get { return m_XRunExceptionalArguments; }
            set
            {
                if (!m_ConnectionEstablished)
                {
                    m_XRunExceptionalArguments = value;
                }
                else
                {
                    throw new ConnectionAttributeException(m_Strings);
                }
            }
        }

        public char DivertLocks
        {
            get { return m_DivertLocks; }
            set
            {
                if (!m_ConnectionEstablished)
                {
                    m_DivertLocks = value;
                }
                else
                {
                    throw new ConnectionAttributeException(m_Strings);
                }
            }
        }

        public int PriorityExecution
        {
            get { return m_JobPriorityExecution; }
            set
            {
                if (!m_ConnectionEstablished)
                {
                    m_JobPriorityExecution = value;
                }
                else
                {
                    throw new ConnectionAttributeException(m_Strings);
                }
            }
        }

        public string CtoSTranslationTable
        {
            get { return m_CtoSTranslationTable; }
            set
            {
                if (!m_ConnectionEstablished)
                {
                    m_CtoSTranslationTable = value;
                }
                else
                {
                    throw new ConnectionAttributeException(m_Strings);
                }
            }
        }

        public string StoCTranslationTable
        {
            get { return m_StoCTranslationTable; }
            set
            {
                if (!m_ConnectionEstablished)
                {
                    m_StoCTranslationTable = value;
                }
                else
                {
                    throw new ConnectionAttributeException(m_Strings);
                }
            }
        }

        public char DollarSign
        {
            get { return m_DollarSign; }
            set
            {
                if (!m_ConnectionEstablished)
                {
                    m_DollarSign = value;
                }
                else
                {
                    throw new ConnectionAttributeException(m_Strings);
                }
            }
        }

        public char HashSign
        {
            get { return m_HashSign; }
            set
            {
                if (!m_ConnectionEstablished)
                {
                    m_HashSign = value;
                }
                else
                {
                    throw new ConnectionAttributeException(m_Strings);
                }
            }
        }

        public char AtSign
        {
            get { return m_AtSign; }
            set
            {
                if (!m_ConnectionEstablished)
                {
                    m_AtSign = value;
                }
                else
                {
                    throw new ConnectionAttributeException(m_Strings);
                }
            }
        }

        public string LogStampFunctionName
        {
            get { return m_LogStampFunctionName; }
            set
            {
                if (!m_ConnectionEstablished)
                {
                    m_LogStampFunctionName = value;
                }
                else
                {
                    throw new ConnectionAttributeException(m_Strings);
                }
            }
        }

        public bool Connected
        {
            // Reading this property has a side effect. When the flag says connected but Comms
            // reports the link gone, Disconnect runs, every cache is emptied, and the property
            // then returns false.
            get
            {
                // try and let the system know if the connection has been broken
                if (m_ConnectionEstablished == true && !Comms.Connected)
                {
                    Disconnect();
                }

                return m_ConnectionEstablished;
            }
        }

        /// <summary>
        /// Delegates straight to Comms.
        /// </summary>
        internal bool CheckPhysicazenraVexion()
        {
            return Comms.CheckPhysicazenraVexion();
        }

        /// <summary>
        /// Connect sets this to a new IBMi object only when Comms reports ConnectedToISeries, and
        /// to null otherwise. Disconnect resets it to null.
        /// </summary>
        public IBMi IBMi
        {
            get { return m_IBMi; }
            set { m_IBMi = value; }
        }

        public List<StatusMessage> Messages
        {
            get { return m_Messages; }
        }

        public string ReturnCode
        {
            get { return m_ReturnCode; }
        }

        /// <summary>
        /// The order matters: push the settings, open the channel, set the flag, and only then
        /// check the licence. CheckLicence calls Disconnect on failure, and Disconnect does nothing
        /// unless the flag is already true, so a licence failure leaves the session disconnected
        /// with m_IBMi unset.
        /// </summary>
        public void Connect(bool useKerberos, string user, string password)
        {
            // A second Connect on a live session throws before any state is touched, so the
            // existing messages stay as they were.
            if (m_ConnectionEstablished == true)
            {
                throw new ConnectionExistsException(m_Strings.MString(1));
            }

            try
            {
                // Old messages are dropped so that afterwards Messages holds only what this
                // attempt produced.
                m_Messages.Clear();

                Comms.DefineCommunications(m_ComputerName, m_PortNumber, m_TCP_NODELAYEnabled, m_IPv6Enabled, m_Partition, m_LanguageCode, m_LanguageIsDBCS, m_LanguageEncoding, m_XRunExceptionalArguments, m_JobPriorityExecution, m_CommitmentControlOnServer, m_CtoSTranslationTable, m_StoCTranslationTable, m_DollarSign, m_HashSign, m_AtSign, m_Strings);

                // Opening uses the RDML-only flag, the Kerberos choice and the supplied user and
                // password. Everything else was fixed by the DefineCommunications call above.
                Comms.OpenCommunications(m_RDMLOnlyISeries, useKerberos, user, password);

                m_ConnectionEstablished = true;
                this.CheckLicence();

                // m_IBMi is only reached after a successful licence check, because CheckLicence
                // throws on failure.
                if (Comms.ConnectedToISeries == true)
                {
                    m_IBMi = new IBMi(this, m_Strings, m_Log);
                }
                else
                {
                    m_IBMi = null;
                }
            }
            catch (XComConnectionExistsException ex)
            {
                throw new ConnectionExistsException(ex.Message);
            }
            catch (XComUserIdBlankException ex)
            {
                throw new UserIdBlankException(ex.Message);
            }
            finally
            {
                // Runs on success and on failure, so the server's connection messages are visible
                // in Messages even when Connect throws. Only the two channel exceptions caught
                // above are translated into public types; any other exception, including
                // LicenceInvalid, propagates as thrown.
                List<XComMessage> connectMessages = Comms.GetMessages();

                foreach (XComMessage thisMessage in connectMessages)
                {
                    StatusMessage statusMessage = new StatusMessage(thisMessage.MessageId, thisMessage.MessageFile, thisMessage.Text1stLevel, thisMessage.Text2ndLevelLength, thisMessage.Text2ndLevel);
                    m_Messages.Add(statusMessage);
                }
            }
        }

        /// <summary>
        /// Does nothing when not connected. Otherwise it closes the channel, calls
        /// RemoveCyclicDependency on each cached field, function and table before clearing that
        /// cache, and resets both maps, the pending names and m_IBMi. The flag is cleared last,
        /// inside the lock on this instance.
        /// </summary>
        public void Disconnect()
        {
            if (m_ConnectionEstablished == true)
            {
                lock (this)
                {
                    Comms.CloseCommunications();

                    foreach (var thisField in m_Fields)
                    {
                        thisField.Value.RemoveCyclicDependency();
                    }

                    m_Fields.Clear();

                    foreach (var thisFunction in m_Functions)
                    {
                        thisFunction.Value.RemoveCyclicDependency();
                    }

                    m_Functions.Clear();

                    foreach (var thisFile in m_Files)
                    {
                        thisFile.Value.RemoveCyclicDependency();
                    }

                    m_Files.Clear();

                    m_IdentifierToName.Clear();
                    m_NameToIdentifier.Clear();
                    m_UnresolvedNames.Clear();

                    m_IBMi = null;

                    m_ConnectionEstablished = false;
                }
            }
        }

        internal void SetLoggingLevel(LogLevel logLevel)
        {
            Comms.SetLoggingLevel(logLevel);
        }

        /// <summary>
        /// Lookup order: the upper-cased name as a direct key, then the value paired with it in
        /// m_NameToIdentifier, and finally a new Function stored under the name and queued as PF.
        /// For example, Function("ord01") with no map entry creates ORD01 and queues it, while a
        /// second call returns the same object without queuing again.
        /// </summary>
        public Function Function(string name)
        {
            Function lnFunction = null;

            name = name.ToUpper();
            bool ok = m_Functions.TryGetValue(name, out lnFunction);

            if (ok == false)
            {
                string identifier;
                ok = m_NameToIdentifier.TryGetValue(name, out identifier);

                if (ok == true)
                {
                    ok = m_Functions.TryGetValue(identifier, out lnFunction);
                }

                if (ok == false)
                {
                    lnFunction = new Function(name, this, m_Strings, m_Log);

                    m_Functions.Add(name, lnFunction);
                    m_UnresolvedNames.Add(new NameMappingDetails(name, NameMappingDetails.TypeFunction));
                }
            }

            return lnFunction;
        }

        /// <summary>
        /// Identifier lookups check only the cache, bypass the maps and queue nothing. A new
        /// Function gets the identifier as both constructor strings. Every server program this
        /// class calls is obtained here, so none of them waits on name resolution.
        /// </summary>
        public Function FunctionByIdentifier(string identifier)
        {
            Function lnFunction = null;

            identifier = identifier.ToUpper();
            bool ok = m_Functions.TryGetValue(identifier, out lnFunction);

            if (ok == false)
            {
                lnFunction = new Function(identifier, identifier, this, m_Strings, m_Log);
                m_Functions.Add(identifier, lnFunction);
            }

            return lnFunction;
        }

        /// <summary>
        /// All name-based FieldDefinition overloads follow the same path as Function: direct key,
        /// then mapped value, else create with NameType.Name, cache under the name and queue a DF
        /// entry. The type, length and descriptive arguments only matter on creation; a cached
        /// definition comes back unchanged even if they differ.
        /// </summary>
        public FieldDefinition FieldDefinition(string name)
        {
            FieldDefinition lnField = null;

            name = name.ToUpper();
            bool ok = m_Fields.TryGetValue(name, out lnField);

            if (ok == false)
            {
                string identifier;
                ok = m_NameToIdentifier.TryGetValue(name, out identifier);

                if (ok == true)
                {
                    ok = m_Fields.TryGetValue(identifier, out lnField);
                }

                if (ok == false)
                {
                    lnField = new FieldDefinition(this, name, LorvaVel.FieldDefinition.NameType.Name);

                    m_Fields.Add(name, lnField);
                    m_UnresolvedNames.Add(new NameMappingDetails(name, NameMappingDetails.TypeField));
                }
            }

            return lnField;
        }

        /// <summary>
        /// Identifier overloads check only the cache. On a miss they create a definition with
        /// NameType.Identifier, store it under the upper-cased identifier and queue nothing.
        /// </summary>
        public FieldDefinition FieldDefinitionByIdentifier(string identifier)
        {
            FieldDefinition lnField = null;

            identifier = identifier.ToUpper();
            bool ok = m_Fields.TryGetValue(identifier, out lnField);

            if (ok == false)
            {
                lnField = new FieldDefinition(this, identifier, LorvaVel.FieldDefinition.NameType.Identifier);
                m_Fields.Add(identifier, lnField);
            }

            return lnField;
        }

        /// <summary>
        /// Passes the current m_ShortCharCutOff, so the cut-off in effect at creation is fixed into
        /// this definition for as long as it stays cached.
        /// </summary>
        public FieldDefinition FieldDefinition(string name, FieldType type, int length)
        {
            FieldDefinition lnField = null;

            name = name.ToUpper();
            bool ok = m_Fields.TryGetValue(name, out lnField);

            if (ok == false)
            {
                string identifier;
                ok = m_NameToIdentifier.TryGetValue(name, out identifier);

                if (ok == true)
                {
                    ok = m_Fields.TryGetValue(identifier, out lnField);
                }

                if (ok == false)
                {
                    lnField = new FieldDefinition(this, name, LorvaVel.FieldDefinition.NameType.Name, type, length, m_ShortCharCutOff);

                    m_Fields.Add(name, lnField);
                    m_UnresolvedNames.Add(new NameMappingDetails(name, NameMappingDetails.TypeField));
                }
            }

            return lnField;
        }

        public FieldDefinition FieldDefinitionByIdentifier(string identifier, FieldType type, int length)
        {
            FieldDefinition lnField = null;

            identifier = identifier.ToUpper();
            bool ok = m_Fields.TryGetValue(identifier, out lnField);

            if (ok == false)
            {
                lnField = new FieldDefinition(this, identifier, LorvaVel.FieldDefinition.NameType.Identifier, type, length, m_ShortCharCutOff);
                m_Fields.Add(identifier, lnField);
            }

            return lnField;
        }

        /// <summary>
        /// The dbcsCapable variant. Its twelve-argument identifier form is the one the server calls
        /// below use to declare their alpha work fields.
        /// </summary>
        public FieldDefinition FieldDefinition(string name, FieldType type, bool dbcsCapable, int length, string description, string label, string columnHeading1, string columnHeading2, string columnHeading3, string defaultValue, bool allowSqlnull, bool datetimeInUTC)
        {
            FieldDefinition lnField = null;

            name = name.ToUpper();
            bool ok = m_Fields.TryGetValue(name, out lnField);

            if (ok == false)
            {
                string identifier;
                ok = m_NameToIdentifier.TryGetValue(name, out identifier);

                if (ok == true)
                {
                    ok = m_Fields.TryGetValue(identifier, out lnField);
                }

                if (ok == false)
                {
                    lnField = new FieldDefinition(this, name, LorvaVel.FieldDefinition.NameType.Name, type, dbcsCapable, length, description, label, columnHeading1, columnHeading2, columnHeading3, defaultValue, allowSqlnull, datetimeInUTC, m_ShortCharCutOff);
                    m_Fields.Add(name, lnField);
                    m_UnresolvedNames.Add(new NameMappingDetails(name, NameMappingDetails.TypeField));
                }
            }

            return lnField;
        }

        public FieldDefinition FieldDefinitionByIdentifier(string identifier, FieldType type, bool dbcsCapable, int length, string description, string label, string columnHeading1, string columnHeading2, string columnHeading3, string defaultValue, bool allowSqlnull, bool datetimeInUTC)
        {
            FieldDefinition lnField = null;

            identifier = identifier.ToUpper();
            bool ok = m_Fields.TryGetValue(identifier, out lnField);

            if (ok == false)
            {
                lnField = new FieldDefinition(this, identifier, LorvaVel.FieldDefinition.NameType.Identifier, type, dbcsCapable, length, description, label, columnHeading1, columnHeading2, columnHeading3, defaultValue, allowSqlnull, datetimeInUTC, m_ShortCharCutOff);
                m_Fields.Add(identifier, lnField);
            }

            return lnField;
        }

        /// <summary>
        /// The keyboardShift variant. It passes false as the constructor's final argument, whereas
        /// the next overload lets the caller choose storedAsUnicode.
        /// </summary>
        public FieldDefinition FieldDefinition(string name, FieldType type, char keyboardShift, int length, string description, string label, string columnHeading1, string columnHeading2, string columnHeading3, string defaultValue, bool allowSqlnull, bool datetimeInUTC, bool allowLowercase, bool allowNull, bool fullLengthFillCheck, bool validateName, bool allowBlanks)
        {
            FieldDefinition lnField = null;

            name = name.ToUpper();
            bool ok = m_Fields.TryGetValue(name, out lnField);

            if (ok == false)
            {
                string identifier;
                ok = m_NameToIdentifier.TryGetValue(name, out identifier);

                if (ok == true)
                {
                    ok = m_Fields.TryGetValue(identifier, out lnField);
                }

                if (ok == false)
                {
                    lnField = new FieldDefinition(this, name, LorvaVel.FieldDefinition.NameType.Name, type, keyboardShift, length, description, label, columnHeading1, columnHeading2, columnHeading3, defaultValue, allowSqlnull, datetimeInUTC, allowLowercase, allowNull, fullLengthFillCheck, validateName, allowBlanks, m_ShortCharCutOff, false);
                    m_Fields.Add(name, lnField);
                    m_UnresolvedNames.Add(new NameMappingDetails(name, NameMappingDetails.TypeField));
                }
            }

            return lnField;
        }

        public FieldDefinition FieldDefinitionByIdentifier(string identifier, FieldType type, char keyboardShift, int length, string description, string label, string columnHeading1, string columnHeading2, string columnHeading3, string defaultValue, bool allowSqlnull, bool datetimeInUTC, bool allowLowercase, bool allowNull, bool fullLengthFillCheck, bool validateName, bool allowBlanks)
        {
            FieldDefinition lnField = null;

            identifier = identifier.ToUpper();
            bool ok = m_Fields.TryGetValue(identifier, out lnField);

            if (ok == false)
            {
                lnField = new FieldDefinition(this, identifier, LorvaVel.FieldDefinition.NameType.Identifier, type, keyboardShift, length, description, label, columnHeading1, columnHeading2, columnHeading3, defaultValue, allowSqlnull, datetimeInUTC, allowLowercase, allowNull, fullLengthFillCheck, validateName, allowBlanks, m_ShortCharCutOff, false);
                m_Fields.Add(identifier, lnField);
            }

            return lnField;
        }

        public FieldDefinition FieldDefinition(string name, FieldType type, char keyboardShift, int length, string description, string label, string columnHeading1, string columnHeading2, string columnHeading3, string defaultValue, bool allowSqlnull, bool datetimeInUTC, bool allowLowercase, bool allowNull, bool fullLengthFillCheck, bool validateName, bool allowBlanks, bool storedAsUnicode)
        {
            FieldDefinition lnField = null;

            name = name.ToUpper();
            bool ok = m_Fields.TryGetValue(name, out lnField);

            if (ok == false)
            {
                string identifier;
                ok = m_NameToIdentifier.TryGetValue(name, out identifier);

                if (ok == true)
                {
                    ok = m_Fields.TryGetValue(identifier, out lnField);
                }

                if (ok == false)
                {
                    lnField = new FieldDefinition(this, name, LorvaVel.FieldDefinition.NameType.Name, type, keyboardShift, length, description, label, columnHeading1, columnHeading2, columnHeading3, defaultValue, allowSqlnull, datetimeInUTC, allowLowercase, allowNull, fullLengthFillCheck, validateName, allowBlanks, m_ShortCharCutOff, storedAsUnicode);
                    m_Fields.Add(name, lnField);
                    m_UnresolvedNames.Add(new NameMappingDetails(name, NameMappingDetails.TypeField));
                }
            }

            return lnField;
        }

        public FieldDefinition FieldDefinitionByIdentifier(string identifier, FieldType type, char keyboardShift, int length, string description, string label, string columnHeading1, string columnHeading2, string columnHeading3, string defaultValue, bool allowSqlnull, bool datetimeInUTC, bool allowLowercase, bool allowNull, bool fullLengthFillCheck, bool validateName, bool allowBlanks, bool storedAsUnicode)
        {
            FieldDefinition lnField = null;

            identifier = identifier.ToUpper();
            bool ok = m_Fields.TryGetValue(identifier, out lnField);

            if (ok == false)
            {
                lnField = new FieldDefinition(this, identifier, LorvaVel.FieldDefinition.NameType.Identifier, type, keyboardShift, length, description, label, columnHeading1, columnHeading2, columnHeading3, defaultValue, allowSqlnull, datetimeInUTC, allowLowercase, allowNull, fullLengthFillCheck, validateName, allowBlanks, m_ShortCharCutOff, storedAsUnicode);
                m_Fields.Add(identifier, lnField);
            }

            return lnField;
        }

        /// <summary>
        /// Adds decimals to the length-only form and still passes the session cut-off.
        /// </summary>
        public FieldDefinition FieldDefinition(string name, FieldType type, int length, int decimals)
        {
            FieldDefinition lnField = null;

            name = name.ToUpper();
            bool ok = m_Fields.TryGetValue(name, out lnField);

            if (ok == false)
            {
                string identifier;
                ok = m_NameToIdentifier.TryGetValue(name, out identifier);

                if (ok == true)
                {
                    ok = m_Fields.TryGetValue(identifier, out lnField);
                }

                if (ok == false)
                {
                    lnField = new FieldDefinition(this, name, LorvaVel.FieldDefinition.NameType.Name, type, length, decimals, m_ShortCharCutOff);
                    m_Fields.Add(name, lnField);
                    m_UnresolvedNames.Add(new NameMappingDetails(name, NameMappingDetails.TypeField));
                }
            }

            return lnField;
        }

        public FieldDefinition FieldDefinitionByIdentifier(string identifier, FieldType type, int length, int decimals)
        {
            FieldDefinition lnField = null;

            identifier = identifier.ToUpper();
            bool ok = m_Fields.TryGetValue(identifier, out lnField);

            if (ok == false)
            {
                lnField = new FieldDefinition(this, identifier, LorvaVel.FieldDefinition.NameType.Identifier, type, length, decimals, m_ShortCharCutOff);
                m_Fields.Add(identifier, lnField);
            }

            return lnField;
        }

        /// <summary>
        /// defaultValue is cast to object, which selects the constructor overload that takes an
        /// object default.
        /// </summary>
        public FieldDefinition FieldDefinition(string name, FieldType type, int length, int decimals, string description, string label, string columnHeading1, string columnHeading2, string columnHeading3, char editCode, string editWord, string defaultValue, bool allowSqlnull)
        {
            FieldDefinition lnField = null;

            name = name.ToUpper();
            bool ok = m_Fields.TryGetValue(name, out lnField);

            if (ok == false)
            {
                string identifier;
                ok = m_NameToIdentifier.TryGetValue(name, out identifier);

                if (ok == true)
                {
                    ok = m_Fields.TryGetValue(identifier, out lnField);
                }

                if (ok == false)
                {
                    lnField = new FieldDefinition(this, name, LorvaVel.FieldDefinition.NameType.Name, type, length, decimals, description, label, columnHeading1, columnHeading2, columnHeading3, editCode, editWord, (object)defaultValue, allowSqlnull, m_ShortCharCutOff);
                    m_Fields.Add(name, lnField);
                    m_UnresolvedNames.Add(new NameMappingDetails(name, NameMappingDetails.TypeField));
                }
            }

            return lnField;
        }

        public FieldDefinition FieldDefinitionByIdentifier(string identifier, FieldType type, int length, int decimals, string description, string label, string columnHeading1, string columnHeading2, string columnHeading3, char editCode, string editWord, string defaultValue, bool allowSqlnull)
        {
            FieldDefinition lnField = null;

            identifier = identifier.ToUpper();
            bool ok = m_Fields.TryGetValue(identifier, out lnField);

            if (ok == false)
            {
                lnField = new FieldDefinition(this, identifier, LorvaVel.FieldDefinition.NameType.Identifier, type, length, decimals, description, label, columnHeading1, columnHeading2, columnHeading3, editCode, editWord, (object)defaultValue, allowSqlnull, m_ShortCharCutOff);
                m_Fields.Add(identifier, lnField);
            }

            return lnField;
        }

        /// <summary>
        /// Same as the previous overload plus allowNull and fullLengthFillCheck. This constructor
        /// call receives no short-character cut-off argument.
        /// </summary>
        public FieldDefinition FieldDefinition(string name, FieldType type, int length, int decimals, string description, string label, string columnHeading1, string columnHeading2, string columnHeading3, char editCode, string editWord, string defaultValue, bool allowSqlnull, bool allowNull, bool fullLengthFillCheck)
        {
            FieldDefinition lnField = null;

            name = name.ToUpper();
            bool ok = m_Fields.TryGetValue(name, out lnField);

            if (ok == false)
            {
                string identifier;
                ok = m_NameToIdentifier.TryGetValue(name, out identifier);

                if (ok == true)
                {
                    ok = m_Fields.TryGetValue(identifier, out lnField);
                }

                if (ok == false)
                {
                    lnField = new FieldDefinition(this, name, LorvaVel.FieldDefinition.NameType.Name, type, length, decimals, description, label, columnHeading1, columnHeading2, columnHeading3, editCode, editWord, (object)defaultValue, allowSqlnull, allowNull, fullLengthFillCheck);
                    m_Fields.Add(name, lnField);
                    m_UnresolvedNames.Add(new NameMappingDetails(name, NameMappingDetails.TypeField));
                }
            }

            return lnField;
        }

        public FieldDefinition FieldDefinitionByIdentifier(string identifier, FieldType type, int length, int decimals, string description, string label, string columnHeading1, string columnHeading2, string columnHeading3, char editCode, string editWord, string defaultValue, bool allowSqlnull, bool allowNull, bool fullLengthFillCheck)
        {
            FieldDefinition lnField = null;

            identifier = identifier.ToUpper();
            bool ok = m_Fields.TryGetValue(identifier, out lnField);

            if (ok == false)
            {
                lnField = new FieldDefinition(this, identifier, LorvaVel.FieldDefinition.NameType.Identifier, type, length, decimals, description, label, columnHeading1, columnHeading2, columnHeading3, editCode, editWord, (object)defaultValue, allowSqlnull, allowNull, fullLengthFillCheck);
                m_Fields.Add(identifier, lnField);
            }

            return lnField;
        }

        /// <summary>
        /// Takes a length and an unsigned flag; no FieldType is passed on this path.
        /// </summary>
        public FieldDefinition FieldDefinition(string name, int length, bool unsigned)
        {
            FieldDefinition lnField = null;

            name = name.ToUpper();
            bool ok = m_Fields.TryGetValue(name, out lnField);

            if (ok == false)
            {
                string identifier;
                ok = m_NameToIdentifier.TryGetValue(name, out identifier);

                if (ok == true)
                {
                    ok = m_Fields.TryGetValue(identifier, out lnField);
                }

                if (ok == false)
                {
                    lnField = new FieldDefinition(this, name, LorvaVel.FieldDefinition.NameType.Name, length, unsigned, m_ShortCharCutOff);
                    m_Fields.Add(name, lnField);
                    m_UnresolvedNames.Add(new NameMappingDetails(name, NameMappingDetails.TypeField));
                }
            }

            return lnField;
        }

        public FieldDefinition FieldDefinitionByIdentifier(string identifier, int length, bool unsigned)
        {
            FieldDefinition lnField = null;

            identifier = identifier.ToUpper();
            bool ok = m_Fields.TryGetValue(identifier, out lnField);

            if (ok == false)
            {
                lnField = new FieldDefinition(this, identifier, LorvaVel.FieldDefinition.NameType.Identifier, length, unsigned, m_ShortCharCutOff);
                m_Fields.Add(identifier, lnField);
            }

            return lnField;
        }

        /// <summary>
        /// Adds the descriptive texts, edit code, edit word, default and SQL-null flag to the
        /// unsigned form. The default again goes through the object overload.
        /// </summary>
        public FieldDefinition FieldDefinition(string name, int length, bool unsigned, string description, string label, string columnHeading1, string columnHeading2, string columnHeading3, char editCode, string editWord, string defaultValue, bool allowSqlnull)
        {
            FieldDefinition lnField = null;

            name = name.ToUpper();
            bool ok = m_Fields.TryGetValue(name, out lnField);

            if (ok == false)
            {
                string identifier;
                ok = m_NameToIdentifier.TryGetValue(name, out identifier);

                if (ok == true)
                {
                    ok = m_Fields.TryGetValue(identifier, out lnField);
                }

                if (ok == false)
                {
                    lnField = new FieldDefinition(this, name, LorvaVel.FieldDefinition.NameType.Name, length, unsigned, description, label, columnHeading1, columnHeading2, columnHeading3, editCode, editWord, (object)defaultValue, allowSqlnull, m_ShortCharCutOff);
                    m_Fields.Add(name, lnField);
                    m_UnresolvedNames.Add(new NameMappingDetails(name, NameMappingDetails.TypeField));
                }
            }

            return lnField;
        }

        public FieldDefinition FieldDefinitionByIdentifier(string identifier, int length, bool unsigned, string description, string label, string columnHeading1, string columnHeading2, string columnHeading3, char editCode, string editWord, string defaultValue, bool allowSqlnull)
        {
            FieldDefinition lnField = null;

            identifier = identifier.ToUpper();
            bool ok = m_Fields.TryGetValue(identifier, out lnField);

            if (ok == false)
            {
                lnField = new FieldDefinition(this, identifier, LorvaVel.FieldDefinition.NameType.Identifier, length, unsigned, description, label, columnHeading1, columnHeading2, columnHeading3, editCode, editWord, (object)defaultValue, allowSqlnull, m_ShortCharCutOff);
                m_Fields.Add(identifier, lnField);
            }

            return lnField;
        }

        /// <summary>
        /// The single-argument forms use the same string as the physical name, so File then queues
        /// only one entry.
        /// </summary>
        public File File(string name)
        {
            return this.File(name, name);
        }

        public File FileByIdentifier(string identifier)
        {
            return FileByIdentifier(identifier, identifier);
        }

        /// <summary>
        /// Both strings are upper-cased. A miss in the cache and the map creates a Table whose
        /// fourth argument is the physical name's mapped value, or "" when none is known. Example:
        /// File("cust", "custpf") with empty maps creates CUST, queues CUSTPF and CUST as FD
        /// entries, and caches the table under CUST.
        /// </summary>
        public File File(string name, string physicalFileName)
        {
            Table lnFile = null;

            name = name.ToUpper();
            physicalFileName = physicalFileName.ToUpper();
            bool ok = m_Files.TryGetValue(name, out lnFile);

            if (ok == false)
            {
                string identifier;
                ok = m_NameToIdentifier.TryGetValue(name, out identifier);

                if (ok == true)
                {
                    ok = m_Files.TryGetValue(identifier, out lnFile);
                }

                if (ok == false)
                {
                    string identifier2;
                    ok = m_NameToIdentifier.TryGetValue(physicalFileName, out identifier2);

                    if (ok == true)
                    {
                        lnFile = new Table(name, "", physicalFileName, identifier2, this, m_Strings, m_Log);
                    }
                    else
                    {
                        lnFile = new Table(name, "", physicalFileName, "", this, m_Strings, m_Log);

                        // A physical name equal to the logical one is not queued here, because the
                        // line below queues the logical name anyway.
                        if (name != physicalFileName)
                        {
                            m_UnresolvedNames.Add(new NameMappingDetails(physicalFileName, NameMappingDetails.TypeFile));
                        }
                    }

                    m_Files.Add(name, lnFile);
                    m_UnresolvedNames.Add(new NameMappingDetails(name, NameMappingDetails.TypeFile));
                }
            }

            return lnFile;
        }

        /// <summary>
        /// A null or empty string in either argument returns null instead of throwing. Otherwise
        /// the table is cached under the upper-cased identifier, which is also passed as the new
        /// Table's logical strings, and nothing is queued.
        /// </summary>
        public File FileByIdentifier(string identifier, string physicalFileIdentifier)
        {
            if (string.IsNullOrEmpty(identifier) || string.IsNullOrEmpty(physicalFileIdentifier))
            {
                return null;
            }

            Table lnFile = null;

            identifier = identifier.ToUpper();
            physicalFileIdentifier = physicalFileIdentifier.ToUpper();
            string trimIdentifier = identifier;
            bool ok = m_Files.TryGetValue(trimIdentifier, out lnFile);

            if (ok == false)
            {
                lnFile = new Table(identifier, identifier, physicalFileIdentifier, physicalFileIdentifier, this, m_Strings, m_Log);
                m_Files.Add(trimIdentifier, lnFile);
            }

            return lnFile;
        }

        /// <summary>
        /// The Table methods mirror the File methods and share m_Files, so a table and a file
        /// requested with the same name are the same object.
        /// </summary>
        public Table Table(string name)
        {
            return this.Table(name, name);
        }

        public Table TableByIdentifier(string identifier)
        {
            return TableByIdentifier(identifier, identifier);
        }

        /// <summary>
        /// Same resolution steps as File(name, physicalFileName): direct key, mapped value, then
        /// creation with the physical name's mapped value or "" plus FD queue entries.
        /// </summary>
        public Table Table(string name, string physicalTableName)
        {
            Table lnTable = null;

            name = name.ToUpper();
            physicalTableName = physicalTableName.ToUpper();
            bool ok = m_Files.TryGetValue(name, out lnTable);

            if (ok == false)
            {
                string identifier;
                ok = m_NameToIdentifier.TryGetValue(name, out identifier);

                if (ok == true)
                {
                    ok = m_Files.TryGetValue(identifier, out lnTable);
                }

                if (ok == false)
                {
                    string identifier2;
                    ok = m_NameToIdentifier.TryGetValue(physicalTableName, out identifier2);

                    if (ok == true)
                    {
                        lnTable = new Table(name, "", physicalTableName, identifier2, this, m_Strings, m_Log);
                    }
                    else
                    {
                        lnTable = new Table(name, "", physicalTableName, "", this, m_Strings, m_Log);
                        if (name != physicalTableName)
                        {
                            m_UnresolvedNames.Add(new NameMappingDetails(physicalTableName, NameMappingDetails.TypeFile));
                        }
                    }

                    m_Files.Add(name, lnTable);
                    m_UnresolvedNames.Add(new NameMappingDetails(name, NameMappingDetails.TypeFile));
                }
            }

            return lnTable;
        }

        /// <summary>
        /// Returns null for null or empty input. Otherwise it caches by upper-cased identifier
        /// without touching the maps.
        /// </summary>
        public Table TableByIdentifier(string identifier, string physicalTableIdentifier)
        {
            if (string.IsNullOrEmpty(identifier) || string.IsNullOrEmpty(physicalTableIdentifier))
            {
                return null;
            }

            Table lnTable = null;

            identifier = identifier.ToUpper();
            physicalTableIdentifier = physicalTableIdentifier.ToUpper();
            string trimIdentifier = identifier;
            bool ok = m_Files.TryGetValue(trimIdentifier, out lnTable);

            if (ok == false)
            {
                lnTable = new Table(identifier, identifier, physicalTableIdentifier, physicalTableIdentifier, this, m_Strings, m_Log);
                m_Files.Add(trimIdentifier, lnTable);
            }

            return lnTable;
        }

        /// <summary>
        /// Checks only the direct cache key and never consults the maps, so a table cached under a
        /// mapped identifier is not found by its name. An unknown name is ignored.
        /// </summary>
        public void FileClose(string name)
        {
            Table lnFile = null;

            name = name.ToUpper();
            string trimName = name;
            bool ok = m_Files.TryGetValue(trimName, out lnFile);

            if (ok == true)
            {
                lnFile.Close();
            }
        }

        /// <summary>
        /// Commit and Rollback both forward the configured log-stamp name with the request.
        /// </summary>
        public void Commit()
        {
            Comms.Commit(m_LogStampFunctionName);
        }

        public void Rollback()
        {
            Comms.Rollback(m_LogStampFunctionName);
        }

        /// <summary>
        /// Calls the licence program with three receive fields, and can fail the connection in two
        /// ways. A non-OK function return code copies and logs the program's messages and uses
        /// message text 38; a state other than "Y" uses text 35. Both cases call Disconnect before
        /// throwing LicenceInvalid; on success the method sets the cut-off and the channel version.
        /// </summary>
        private void CheckLicence()
        {
            // we need to call the LOSY002 function to get the current licence key.
            Function checkLicence = this.FunctionByIdentifier("LOSY002");
            
            // These definitions are created while m_ShortCharCutOff is still 0, and they stay
            // cached with that value for the rest of the connection.
            FieldDefinition licStateDef = this.FieldDefinitionByIdentifier("licState", FieldType.Alpha, false, 2, "", "", "", "", "", "", false, false);
            StringField licState = new StringField(licStateDef);

            FieldDefinition stdIntWrk = this.FieldDefinitionByIdentifier("std_int", FieldType.Integer, 4, 0, "", "", "", "", "", ' ', "", "", false);
            IntegerField stdInt = new IntegerField(stdIntWrk);

            FieldDefinition lopnReltWrk = this.FieldDefinitionByIdentifier("lopn_rel", FieldType.Signed, 3, 1, "", "", "", "", "", ' ', "", "", false);
            DecimalField lopnRel = new DecimalField(lopnReltWrk);
            lopnRel.Value = 0;

            checkLicence.ReceiveFields(licState, stdInt, lopnRel);

            // SetSessionInitialising brackets the call and is reset in the finally block, so the
            // flag is cleared even when Call throws.
            Comms.SetSessionInitialising(true);

            try
            {
                checkLicence.Call(true);
            }
            finally
            {
                Comms.SetSessionInitialising(false);
            }

            if (checkLicence.ReturnCode != ReturnCodeOkay)
            {
                foreach (StatusMessage thisMessage in checkLicence.Messages)
                {
                    m_Messages.Add(thisMessage);

                    // Each message is logged at Critical level as its trimmed first-level and
                    // second-level texts, on two lines.
                    string message =
                        string.Format("1st Level Text: {0}{1}2nd Level Text: {2}",
                        thisMessage.Text1stLevel.Trim(),
                        Environment.NewLine,
                        thisMessage.Text2ndLevel.Trim());

                    m_Log.Log(LogLevel.Critical, "Licence Check", message);
                }

                // Disconnect runs before the throw, so the caches, including the definitions just
                // created, are cleared and Connected reports false.
                this.Disconnect();
                throw new LicenceInvalid(m_Strings.MString(38));
            }

            if (licState.Value != "Y")
            {
                this.Disconnect();
                throw new LicenceInvalid(m_Strings.MString(35));
            }

            // The returned integer is narrowed to short. Only definitions created from now on
            // receive it.
            m_ShortCharCutOff = (short)stdInt.Value;

            // Thresholds on the returned release value pick the channel version. 13.0 or more
            // gives 4066, 12.0 to 12.9 gives 4042, and anything lower (for example 11.5) gives
            // 4027.
            if (lopnRel.Value >= 13)
            {
                this.Comms.Version = 4066;
            }
            else if (lopnRel.Value >= 12)
            {
                this.Comms.Version = 4042;
            }
            else
            {
                this.Comms.Version = 4027;
            }
        }

        /// <summary>
        /// Pending names are resolved first, so each unsynchronized field can resolve its own name
        /// before the batch is sent. Fields already synchronized are left out. With no handler, an
        /// empty batch still makes the server call; zero matched rows then equal zero fields, so
        /// nothing is thrown.
        /// </summary>
        internal void SynchronizeAllFields()
        {
            ResolveNames();

            List<FieldDefinition> workFields = new List<FieldDefinition>();

            foreach (var thisField in m_Fields)
            {
                FieldDefinition fieldDef = thisField.Value;
                if (!fieldDef.Synchronized)
                {
                    fieldDef.ResolveName();
                    workFields.Add(fieldDef);
                }
            }

            SynchronizeFields(workFields);
        }

        /// <summary>
        /// Empties only the three caches. Unlike Disconnect, it leaves the maps, the pending names
        /// and the connection untouched and does not call RemoveCyclicDependency.
        /// </summary>
        internal void Clear()
        {
            m_Fields.Clear();
            m_Files.Clear();
            m_Functions.Clear();
        }

        /// <summary>
        /// Fetches server attributes for the given definitions and applies them through
        /// FieldDefinition.Synchronize, either via SynchronizeFieldsHandler or via the LOSY001
        /// program. Any failed name removes that field from every cached file and function and ends
        /// in an exception. Without a handler, the number of matched rows must also equal the
        /// number of fields.
        /// </summary>
        public void SynchronizeFields(List<FieldDefinition> fields)
        {
            List<string> errorList = new List<string>();

            Exception exception = null;

            bool hasHandler = !ReferenceEquals(SynchronizeFieldsHandler, null);

            short synchronizeCount = 0;
            Function thisFunction = null;

            if (hasHandler)
            {
                SynchronizeFieldsHandler(this, fields, errorList, out exception);
            }
            else
            {
                // A one-column input row and a fourteen-column output row. Output column 1 is the
                // same StringField object as the input column, so reading output rows overwrites
                // it.
                Field[] getFieldRow = new Field[1];
                Field[] sendFieldRow = new Field[14];

                thisFunction = this.FunctionByIdentifier("LOSY001");

                // The work definitions are fetched by identifier and stay cached across calls.
                // LopnDesc through LopnKeyb are declared DBCS capable.
                FieldDefinition lopnRetcWrk = this.FieldDefinitionByIdentifier("LopnRetc", FieldType.Alpha, false, 2, "", "", "", "", "", "", false, false);
                FieldDefinition lopnNameWrk = this.FieldDefinitionByIdentifier("LopnName", FieldType.Alpha, false, 10, "", "", "", "", "", "", false, false);
                FieldDefinition lopnTypeWrk = this.FieldDefinitionByIdentifier("LopnType", FieldType.Alpha, false, 1, "", "", "", "", "", "", false, false);
                FieldDefinition lopnLengWrk = this.FieldDefinitionByIdentifier("LopnLeng", FieldType.Signed, 7, 0, "", "", "", "", "", ' ', "", "", false);
                FieldDefinition lopnDecPWrk = this.FieldDefinitionByIdentifier("LopnDecP", FieldType.Signed, 3, 0, "", "", "", "", "", ' ', "", "", false);
                FieldDefinition lopnDescWrk = this.FieldDefinitionByIdentifier("LopnDesc", FieldType.Alpha, true, 40, "", "", "", "", "", "", false, false);
                FieldDefinition lopnLablWrk = this.FieldDefinitionByIdentifier("LopnLabl", FieldType.Alpha, true, 15, "", "", "", "", "", "", false, false);
                FieldDefinition lopnCol1Wrk = this.FieldDefinitionByIdentifier("LopnCol1", FieldType.Alpha, true, 20, "", "", "", "", "", "", false, false);
                FieldDefinition lopnCol2Wrk = this.FieldDefinitionByIdentifier("LopnCol2", FieldType.Alpha, true, 20, "", "", "", "", "", "", false, false);
                FieldDefinition lopnCol3Wrk = this.FieldDefinitionByIdentifier("LopnCol3", FieldType.Alpha, true, 20, "", "", "", "", "", "", false, false);
                FieldDefinition lopnInpAWrk = this.FieldDefinitionByIdentifier("LopnInpA", FieldType.Alpha, true, 40, "", "", "", "", "", "", false, false);
                FieldDefinition lopnEditWrk = this.FieldDefinitionByIdentifier("LopnEdit", FieldType.Alpha, true, 20, "", "", "", "", "", "", false, false);
                FieldDefinition lopnDeflWrk = this.FieldDefinitionByIdentifier("LopnDefl", FieldType.Alpha, true, 20, "", "", "", "", "", "", false, false);
                FieldDefinition lopnKeybWrk = this.FieldDefinitionByIdentifier("LopnKeyb", FieldType.Alpha, true, 1, "", "", "", "", "", "", false, false);

                getFieldRow[0] = new StringField(lopnNameWrk);

                sendFieldRow[0] = new StringField(lopnRetcWrk);
                sendFieldRow[1] = getFieldRow[0];
                sendFieldRow[2] = new StringField(lopnTypeWrk);
                sendFieldRow[3] = new IntegerField(lopnLengWrk);
                sendFieldRow[4] = new IntegerField(lopnDecPWrk);
                sendFieldRow[5] = new StringField(lopnDescWrk);
                sendFieldRow[6] = new StringField(lopnLablWrk);
                sendFieldRow[7] = new StringField(lopnCol1Wrk);
                sendFieldRow[8] = new StringField(lopnCol2Wrk);
                sendFieldRow[9] = new StringField(lopnCol3Wrk);
                sendFieldRow[10] = new StringField(lopnInpAWrk);
                sendFieldRow[11] = new StringField(lopnEditWrk);
                sendFieldRow[12] = new StringField(lopnDeflWrk);
                sendFieldRow[13] = new StringField(lopnKeybWrk);

                // Both lists are created with capacity 9999 and cleared before use.
                WorkingList listIn = thisFunction.WorkingList("LIST_IN", 9999, getFieldRow);
                WorkingList listOut = thisFunction.WorkingList("LIST_OUT", 9999, sendFieldRow);

                listIn.ClearList();
                listOut.ClearList();

                // Each field adds one input row holding its trimmed identifier, in the order of
                // the fields list.
                foreach (FieldDefinition thisField in fields)
                {
                    ((StringField)getFieldRow[0]).Value = thisField.Identifier.Trim();
                    listIn.AddRecord(getFieldRow);
                }

                thisFunction.Call(true);

                synchronizeCount = 0;

                // Output rows are paired with fields by position: the k-th row is checked against
                // the k-th field. When rows run out the loop stops, and the remaining fields stay
                // uncounted.
                bool doGet = listOut.GetFirstRecord(sendFieldRow);

                foreach (FieldDefinition thisField in fields)
                {
                    if (!doGet)
                    {
                        break;
                    }

                    // A non-OK row records its returned name as a failure and logs the function's
                    // messages. Its field is not counted.
                    if (((StringField)sendFieldRow[0]).Value != ReturnCodeOkay)
                    {
                        string errorField = ((StringField)sendFieldRow[1]).Value;
                        errorList.Add(errorField);

                        string functionMessage = "";
                        foreach (StatusMessage thisMessage in thisFunction.Messages)
                        {
                            // Each message adds a blank line, its id, its first-level text and the
                            // first Text2ndLevelLength characters of its second-level text.
                            functionMessage = functionMessage + "\n\n" + thisMessage.MessageId + "\n" + thisMessage.Text1stLevel + "\n" + thisMessage.Text2ndLevel.Substring(0, thisMessage.Text2ndLevelLength);
                        }

                        if (!String.IsNullOrEmpty(functionMessage))
                        {
                            m_Log.Log(LogLevel.Critical, "SynchronizeFields", functionMessage);
                        }
                    }
                    else if (((StringField)sendFieldRow[1]).Value == thisField.Identifier.Trim())
                    {
                        // A row counts only when its returned name equals this field's trimmed
                        // identifier. A mismatched row is skipped without an error entry, which
                        // later shows up as a count mismatch.
                        synchronizeCount += 1;

                        // The type code is cast straight to FieldType through its char value,
                        // except '1', which becomes FieldType.Char. For example, a returned code X
                        // becomes (FieldType)X.
                        char convertFieldType = ((StringField)sendFieldRow[2]).Value[0];
                        FieldType lnFieldType;

                        if (convertFieldType == '1')
                        {
                            lnFieldType = FieldType.Char;
                        }
                        else
                        {
                            lnFieldType = (FieldType)convertFieldType;
                        }

                        // The edit code is the first character of the last column, or a blank when
                        // that value is empty.
                        char editCode = ' ';
                        if (((StringField)sendFieldRow[13]).Value.Length > 0)
                        {
                            editCode = ((StringField)sendFieldRow[13]).Value[0];
                        }

                        char editWordSign = ' ';
                        // A one-character edit word is treated as a sign only. For example, "-"
                        // gives editWordSign '-' and an empty filler, while "0  ," keeps the sign
                        // blank and passes the right-trimmed text as the filler.
                        string editWordFiller = ((StringField)sendFieldRow[11]).Value.TrimEnd();
                        if (editWordFiller.Length == 1)
                        {
                            editWordSign = editWordFiller[0];
                            editWordFiller = "";
                        }

                        // Two blanks are appended so that a two-letter flag at the very end still
                        // matches the blank-padded patterns such as "LC  ". Example: "ASQNLC"
                        // becomes "ASQNLC  ", which contains both "ASQN" and "LC  ".
                        string asqnFlag = ((StringField)sendFieldRow[10]).Value;
                        asqnFlag += "  ";

                        bool allowSQLNull = asqnFlag.Contains("ASQN");
                        bool signedatNoNulls = asqnFlag.Contains("SUNS");
                        bool datetimeInUTC = asqnFlag.Contains("DUTC");
                        bool allowLowercase = asqnFlag.Contains("LC  ");
                        // Inverted test: allowNulls is false only when "ME  " appears.
                        bool allowNulls = !asqnFlag.Contains("ME  ");
                        bool fullLengthFillCheck = asqnFlag.Contains("MF  ");
                        bool validateName = asqnFlag.Contains("VN  ");
                        bool allowBlanks = asqnFlag.Contains("AB  ");
                        bool signedatNoNulls2 = asqnFlag.Contains("SUNI");

                        // Every text column is right-trimmed before it is handed to the
                        // definition, together with the session cut-off.
                        thisField.Synchronize(lnFieldType, editCode, (int)((IntegerField)sendFieldRow[3]).Value, (int)((IntegerField)sendFieldRow[4]).Value, ((StringField)sendFieldRow[5]).Value.TrimEnd(), ((StringField)sendFieldRow[6]).Value.TrimEnd(), ((StringField)sendFieldRow[7]).Value.TrimEnd(), ((StringField)sendFieldRow[8]).Value.TrimEnd(), ((StringField)sendFieldRow[9]).Value.TrimEnd(), editWordSign, editWordFiller, ((StringField)sendFieldRow[12]).Value.TrimEnd(), allowSQLNull, signedatNoNulls, datetimeInUTC, allowLowercase, allowNulls, fullLengthFillCheck, validateName, allowBlanks, m_ShortCharCutOff, signedatNoNulls2);
                    }

                    doGet = listOut.GetNextRecord(sendFieldRow);
                }
            }

            // Cleanup for failures: every cached file and function drops its references to the
            // failed names before anything is thrown.
            if (errorList.Count > 0)
            {
                foreach (Table file in m_Files.Values)
                {
                    file.RemoveFieldReference(errorList);
                }

                foreach (Function function in m_Functions.Values)
                {
                    function.RemoveFieldReference(errorList);
                }

                // A handler's exception is rethrown here, so it only surfaces when the handler
                // also reported failed names. In that case those names stay in m_Fields.
                if (exception != null)
                {
                    throw exception;
                }

                // Failed names are removed from the field cache and joined for the message. For
                // example, A and B build "A, B, ", and removing the last two characters leaves "A,
                // B".
                string errorList2 = "";

                foreach (string errorField in errorList)
                {
                    m_Fields.Remove(errorField);
                    errorList2 = errorList2 + errorField + ", ";
                }

                errorList2 = errorList2.Remove(errorList2.Length - 2);

                throw new FieldNotSynchronizedException(m_Strings, errorList2);
            }
            else if (!hasHandler && synchronizeCount != fields.Count)
            {
                // Reached only without a handler and with no failed rows. A count below the number
                // of requested fields means rows were missing or mismatched, so the function
                // messages are logged under text 32 and the call fails.
                string functionMessage = m_Strings.MString(32);

                foreach (StatusMessage thisMessage in thisFunction.Messages)
                {
                    functionMessage = functionMessage + "\n\n" + thisMessage.MessageId + "\n" + thisMessage.Text1stLevel + "\n" + thisMessage.Text2ndLevel.Substring(0, thisMessage.Text2ndLevelLength);
                }

                m_Log.Log(LogLevel.Critical, "SynchronizeFields", functionMessage);
                throw new FieldNotSynchronizedException(m_Strings.MString(32));
            }
        }

        /// <summary>
        /// Queues a name as a field-definition entry without creating anything. The name is
        /// appended exactly as given, without upper-casing.
        /// </summary>
        internal void AddUnresolvedName(string name)
        {
            m_UnresolvedNames.Add(new NameMappingDetails(name, NameMappingDetails.TypeField));
        }

        /// <summary>
        /// Returns the name and identifier pair for a string that may be either one. The string is
        /// first tried as a key of m_IdentifierToName, where it is the name, and then of
        /// m_NameToIdentifier, where it is the identifier. If both miss and names are pending, one
        /// batch resolution runs and the lookup is retried; the batch either empties the pending
        /// list or throws, so the retry cannot recurse again. The lookups are case-sensitive
        /// against the upper-cased keys the batch stores.
        /// </summary>
        internal void ResolveNames(string suppliedName, out string name, out string identifier)
        {
            string lookupString;

            bool ok = m_IdentifierToName.TryGetValue(suppliedName, out lookupString);

            if (ok)
            {
                name = suppliedName;
                identifier = lookupString;
                return;
            }

            ok = m_NameToIdentifier.TryGetValue(suppliedName, out lookupString);

            if (ok)
            {
                name = lookupString;
                identifier = suppliedName;
                return;
            }

            if (m_UnresolvedNames.Count > 0)
            {
                this.ResolveNames();
                this.ResolveNames(suppliedName, out name, out identifier);
                return;
            }

            // Reached when the string is in neither map and nothing is pending to resolve.
            throw new NameResolutionException(m_Strings, suppliedName);
        }

        /// <summary>
        /// Sends every pending name, with its kind code, to the mapping program in LIST_IN. It then
        /// reads the same list back with the identifier column filled and adds each pair to both
        /// maps. A conflicting pair, or a row count that differs from the pending count, is logged
        /// and thrown, and the pending list is kept for the next attempt.
        /// </summary>
        internal void ResolveNames()
        {
            // The early exit avoids a server call when nothing is pending.
            if (m_UnresolvedNames.Count == 0)
            {
                return;
            }

            Function resolveNames = this.FunctionByIdentifier("*NAMMAP");

            // These work fields are identifier-based, so creating them queues no further names.
            FieldDefinition lopnLNamWrk = this.FieldDefinitionByIdentifier("LopnLNam", FieldType.Alpha, false, 256, "", "", "", "", "", "", false, false);
            FieldDefinition lopnLTypWrk = this.FieldDefinitionByIdentifier("LopnLTyp", FieldType.Alpha, false, 2, "", "", "", "", "", "", false, false);
            FieldDefinition lopnLExtWrk = this.FieldDefinitionByIdentifier("LopnLExt", FieldType.Alpha, false, 10, "", "", "", "", "", "", false, false);
            FieldDefinition lopnLIdWrk = this.FieldDefinitionByIdentifier("LopnLId", FieldType.Alpha, false, 10, "", "", "", "", "", "", false, false);

            Field[] theseFields = new Field[4]
            {
                new StringField(lopnLNamWrk),
                new StringField(lopnLTypWrk),
                new StringField(lopnLExtWrk),
                new StringField(lopnLIdWrk)
            };

            // LIST_IN both carries the names out and brings the filled rows back; there is no
            // separate output list.
            WorkingList listIn = resolveNames.WorkingList("LIST_IN", 9999, theseFields);

            listIn.ClearList();

            foreach (NameMappingDetails thisName in m_UnresolvedNames)
            {
                // The extension and identifier columns go out blank; the identifier column is the
                // one read back after the call.
                theseFields[0].Value = thisName.name.Trim();
                theseFields[1].Value = thisName.type.Trim();
                theseFields[2].Value = "";
                theseFields[3].Value = "";

                listIn.AddRecord(theseFields);
            }

            resolveNames.Call(true);

            {
                short mapCount = 0;

                // When the call fails no rows are read, so mapCount stays 0 and the count check
                // below throws, since at least one name was pending.
                if (resolveNames.ReturnCode == ReturnCodeOkay)
                {
                    bool doGet = listIn.GetFirstRecord(theseFields);

                    while (doGet)
                    {
                        // Both values are trimmed and upper-cased, so the keys match the
                        // upper-cased strings used by Function, FieldDefinition and File.
                        string name = ((StringField)(theseFields[0])).Value.TrimEnd().ToUpper();
                        string identifier = ((StringField)(theseFields[3])).Value.TrimEnd().ToUpper();

                        // A name mapped earlier is accepted only with the same identifier. A
                        // repeated identical pair still counts toward mapCount.
                        if (m_IdentifierToName.ContainsKey(name))
                        {
                            if (m_IdentifierToName[name] != identifier)
                            {
                                m_Log.Log(LogLevel.Critical, "ResolveNames", string.Format("Map already exists for name {0}.", new object[] { name }));
                                throw new NameResolutionException(m_Strings.MString(39));
                            }
                        }
                        else
                        {
                            m_IdentifierToName.Add(name, identifier);
                            m_NameToIdentifier.Add(identifier, name);
                        }

                        mapCount += 1;

                        doGet = listIn.GetNextRecord(theseFields);
                    }
                }

                // Every pending entry must come back as a row. For example, three pending names
                // and two returned rows fail with text 39 and leave all three names pending.
                if (mapCount != m_UnresolvedNames.Count)
                {
                    string functionMessage = m_Strings.MString(39);

                    foreach (StatusMessage thisMessage in resolveNames.Messages)
                    {
                        functionMessage = functionMessage + "\n\n" + thisMessage.MessageId + "\n" + thisMessage.Text1stLevel + "\n" + thisMessage.Text2ndLevel.Substring(0, thisMessage.Text2ndLevelLength);
                    }

                    m_Log.Log(LogLevel.Critical, "ResolveNames", functionMessage);
                    throw new NameResolutionException(m_Strings.MString(39));
                }

                // Cleared only after every check has passed.
                m_UnresolvedNames.Clear();
            }
        }

        /// <summary>
        /// Delegates to Comms, which computes the length using the connection's settings.
        /// </summary>
        internal int DataLengthOnServer(XComField field, string value)
        {
            return Comms.DataLengthOnServer(field, value);
        }

        #region Object locking

        /// <summary>
        /// The shorter overloads fill the missing identifiers with empty strings and forward to the
        /// full form.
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
        /// Sends a lock request with action "LK", the object type, up to four identifiers and a
        /// level of "PERM" or "JOB". The out parameters carry the job name, user and number that
        /// the program returns. The returned string is the program's own retc field, which is
        /// separate from ReturnCode, the function-level code.
        /// </summary>
        public string ApplyLock(bool permanent, string objectType, string identifier1, string identifier2, string identifier3, string identifier4, out string lockJobName, out string lockJobUser, out string lockJobNumber)
        {
            Function applyLock = this.FunctionByIdentifier("LOSY010");

            // Definitions come from the shared cache. Whichever of ApplyLock or ReleaseLock first
            // creates LOPNBTYP, the id fields and the level field fixes their type for the
            // connection.
            FieldDefinition lopnActnWrk = FieldDefinitionByIdentifier("LopnActn", FieldType.Alpha, false, 2, "", "", "", "", "", "", false, false);
            FieldDefinition lopnBTypWrk = FieldDefinitionByIdentifier("LopnBTyp", FieldType.Alpha, false, 20, "", "", "", "", "", "", false, false);
            FieldDefinition lopnBId1Wrk = FieldDefinitionByIdentifier("LopnBId1", FieldType.Alpha, false, 10, "", "", "", "", "", "", false, false);
            FieldDefinition lopnBId2Wrk = FieldDefinitionByIdentifier("LopnBId2", FieldType.Alpha, false, 10, "", "", "", "", "", "", false, false);
            FieldDefinition lopnBId3Wrk = FieldDefinitionByIdentifier("LopnBId3", FieldType.Alpha, false, 10, "", "", "", "", "", "", false, false);
            FieldDefinition lopnBId4Wrk = FieldDefinitionByIdentifier("LopnBId4", FieldType.Alpha, false, 10, "", "", "", "", "", "", false, false);
            FieldDefinition lopnBLvlWrk = FieldDefinitionByIdentifier("LopnBLvl", FieldType.Alpha, false, 4, "", "", "", "", "", "", false, false);
            FieldDefinition lopnRetcWrk = FieldDefinitionByIdentifier("LopnRetc", FieldType.Alpha, false, 2, "", "", "", "", "", "", false, false);
            FieldDefinition lopnJobWrk = FieldDefinitionByIdentifier("LopnJob", FieldType.Alpha, false, 10, "", "", "", "", "", "", false, false);
            FieldDefinition lopnBUsrWrk = FieldDefinitionByIdentifier("LopnBUsr", FieldType.Alpha, false, 10, "", "", "", "", "", "", false, false);
            FieldDefinition lopnBJNoWrk = FieldDefinitionByIdentifier("LopnBJNo", FieldType.Alpha, false, 6, "", "", "", "", "", "", false, false);

            StringField lopnActn = new StringField(lopnActnWrk);
            lopnActn.Value = "LK";

            StringField lopnBTyp = new StringField(lopnBTypWrk);
            lopnBTyp.Value = objectType;

            StringField lopnBId1 = new StringField(lopnBId1Wrk);
            lopnBId1.Value = identifier1;

            StringField lopnBId2 = new StringField(lopnBId2Wrk);
            lopnBId2.Value = identifier2;

            StringField lopnBId3 = new StringField(lopnBId3Wrk);
            lopnBId3.Value = identifier3;

            StringField lopnBId4 = new StringField(lopnBId4Wrk);
            lopnBId4.Value = identifier4;

            StringField lopnBLvl = new StringField(lopnBLvlWrk);
            if (permanent)
            {
                lopnBLvl.Value = "PERM";
            }
            else
            {
                lopnBLvl.Value = "JOB";
            }

            StringField lopnRetc = new StringField(lopnRetcWrk);
            StringField lopnJob = new StringField(lopnJobWrk);
            StringField lopnBUsr = new StringField(lopnBUsrWrk);
            StringField lopnBJNo = new StringField(lopnBJNoWrk);

            applyLock.PassFields(lopnActn, lopnBTyp, lopnBId1, lopnBId2, lopnBId3, lopnBId4, lopnBLvl);
            applyLock.ReceiveFields(lopnRetc, lopnJob, lopnBUsr, lopnBJNo);

            applyLock.Call(true);

            lockJobName = lopnJob.Value;
            lockJobUser = lopnBUsr.Value;
            lockJobNumber = lopnBJNo.Value;

            // From here on, the session's ReturnCode and Messages refer to this call's results,
            // replacing whatever an earlier call left.
            m_ReturnCode = applyLock.ReturnCode;
            m_Messages = applyLock.Messages;

            return lopnRetc.Value;
        }

        /// <summary>
        /// Same padding pattern as ApplyLock: missing identifiers become empty strings.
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

        /// <summary>
        /// Calls the same program with action "UL" and level "ANY". Only the retc field is
        /// received, so no job details come back.
        /// </summary>
        public string ReleaseLock(string objectType, string identifier1, string identifier2, string identifier3, string identifier4)
        {
            Function applyLock = this.FunctionByIdentifier("LOSY010");

            FieldDefinition lopnActnWrk = FieldDefinitionByIdentifier("LopnActn", FieldType.Alpha, false, 2, "", "", "", "", "", "", false, false);
            FieldDefinition lopnBTypWrk = FieldDefinitionByIdentifier("LopnBTyp", FieldType.Char, false, 20, "", "", "", "", "", "", false, false);
            FieldDefinition lopnBId1Wrk = FieldDefinitionByIdentifier("LopnBId1", FieldType.Char, false, 10, "", "", "", "", "", "", false, false);
            FieldDefinition lopnBId2Wrk = FieldDefinitionByIdentifier("LopnBId2", FieldType.Char, false, 10, "", "", "", "", "", "", false, false);
            FieldDefinition lopnBId3Wrk = FieldDefinitionByIdentifier("LopnBId3", FieldType.Char, false, 10, "", "", "", "", "", "", false, false);
            FieldDefinition lopnBId4Wrk = FieldDefinitionByIdentifier("LopnBId4", FieldType.Char, false, 10, "", "", "", "", "", "", false, false);
            FieldDefinition lopnBLvlWrk = FieldDefinitionByIdentifier("LopnBLvl", FieldType.Char, false, 4, "", "", "", "", "", "", false, false);
            FieldDefinition lopnRetcWrk = FieldDefinitionByIdentifier("LopnRetc", FieldType.Alpha, false, 2, "", "", "", "", "", "", false, false);

            StringField lopnActn = new StringField(lopnActnWrk);
            lopnActn.Value = "UL";

            StringField lopnBTyp = new StringField(lopnBTypWrk);
            lopnBTyp.Value = objectType;

            StringField lopnBId1 = new StringField(lopnBId1Wrk);
            lopnBId1.Value = identifier1;

            StringField lopnBId2 = new StringField(lopnBId2Wrk);
            lopnBId2.Value = identifier2;

            StringField lopnBId3 = new StringField(lopnBId3Wrk);
            lopnBId3.Value = identifier3;

            StringField lopnBId4 = new StringField(lopnBId4Wrk);
            lopnBId4.Value = identifier4;

            StringField lopnBLvl = new StringField(lopnBLvlWrk);
            lopnBLvl.Value = "ANY";

            StringField lopnRetc = new StringField(lopnRetcWrk);

            applyLock.PassFields(lopnActn, lopnBTyp, lopnBId1, lopnBId2, lopnBId3, lopnBId4, lopnBLvl);
            applyLock.ReceiveFields(lopnRetc);

            applyLock.Call(true);

            m_ReturnCode = applyLock.ReturnCode;
            m_Messages = applyLock.Messages;

            return lopnRetc.Value;
        }

        #endregion

        #region File methods

        /// <summary>
        /// Defaults to binary mode.
        /// </summary>
        public string CopyFileToServer(string sourceFileName, string targetFileName)
        {
            return this.CopyFileToServer(sourceFileName, targetFileName, FileMode.Binary);
        }

        /// <summary>
        /// Action "CP" sends the local file named by sourceFileName as a Clob field, and "BP" sends
        /// it as a Blob field; targetFileName goes in LopnFile. The Clob and Blob definitions are
        /// created with length 0.
        /// </summary>
        public string CopyFileToServer(string sourceFileName, string targetFileName, FileMode mode)
        {
            Function fileMove = this.FunctionByIdentifier("LOSY009");

            FieldDefinition lopnActnDefinition = FieldDefinitionByIdentifier("LopnActn", FieldType.Alpha, false, 2, "", "", "", "", "", "", false, false);
            FieldDefinition lopnFileDefinition = FieldDefinitionByIdentifier("LopnFile", FieldType.Alpha, false, 256, "", "", "", "", "", "", false, false);
            FieldDefinition lopnRetcDefinition = FieldDefinitionByIdentifier("LopnRetc", FieldType.Alpha, false, 2, "", "", "", "", "", "", false, false);

            StringField lopnActn = new StringField(lopnActnDefinition);

            StringField lopnFile = new StringField(lopnFileDefinition);
            lopnFile.Value = targetFileName;

            if (mode == FileMode.Text)
            {
                lopnActn.Value = "CP";

                FieldDefinition lopnClobDefinition = FieldDefinitionByIdentifier("LopnClob", FieldType.Clob, 0);

                StringField lopnClob = new StringField(lopnClobDefinition);
                lopnClob.Value = sourceFileName;

                fileMove.PassFields(lopnActn, lopnFile, lopnClob);
            }
            else
            {
                lopnActn.Value = "BP";

                FieldDefinition lopnBlobDefinition = FieldDefinitionByIdentifier("LopnBlob", FieldType.Blob, 0);

                StringField lopnBlob = new StringField(lopnBlobDefinition);
                lopnBlob.Value = sourceFileName;

                fileMove.PassFields(lopnActn, lopnFile, lopnBlob);
            }

            StringField lopnRetc = new StringField(lopnRetcDefinition);

            fileMove.ReceiveFields(lopnRetc);

            fileMove.Call(true);

            m_ReturnCode = fileMove.ReturnCode;
            m_Messages = fileMove.Messages;

            return lopnRetc.Value;
        }

        public string CopyFileToClient(string sourceFileName, string targetFileName)
        {
            return this.CopyFileToClient(sourceFileName, targetFileName, FileMode.Binary);
        }

        /// <summary>
        /// The program receives the server path in LopnFile and returns a Clob or Blob field whose
        /// value is a local file path. On an OK retc that file is copied to targetFileName,
        /// overwriting any existing file, and the field value is then set to null. On any other
        /// retc nothing is copied, but ReturnCode and Messages are still updated.
        /// </summary>
        public string CopyFileToClient(string sourceFileName, string targetFileName, FileMode mode)
        {
            Function fileMove = this.FunctionByIdentifier("LOSY009");

            FieldDefinition lopnActnDefinition = FieldDefinitionByIdentifier("LopnActn", FieldType.Alpha, false, 2, "", "", "", "", "", "", false, false);
            FieldDefinition lopnFileDefinition = FieldDefinitionByIdentifier("LopnFile", FieldType.Alpha, false, 256, "", "", "", "", "", "", false, false);
            FieldDefinition lopnRetcDefinition = FieldDefinitionByIdentifier("LopnRetc", FieldType.Alpha, false, 2, "", "", "", "", "", "", false, false);

            StringField lopnActn = new StringField(lopnActnDefinition);

            StringField lopnFile = new StringField(lopnFileDefinition);
            lopnFile.Value = sourceFileName;

            StringField lopnRetc = new StringField(lopnRetcDefinition);

            fileMove.PassFields(lopnActn, lopnFile);

            if (mode == FileMode.Text)
            {
                lopnActn.Value = "CG";

                FieldDefinition lopnClobDefinition = FieldDefinitionByIdentifier("LopnClob", FieldType.Clob, 0);

                StringField lopnClob = new StringField(lopnClobDefinition);

                fileMove.ReceiveFields(lopnClob, lopnRetc);

                fileMove.Call(true);

                if (lopnRetc.Value == ReturnCodeOkay)
                {
                    // The third argument, true, lets File.Copy overwrite an existing target.
                    System.IO.File.Copy(lopnClob.Value, targetFileName, true);
                    lopnClob.Value = null;
                }
            }
            else
            {
                lopnActn.Value = "BG";

                FieldDefinition lopnBlobDefinition = FieldDefinitionByIdentifier("LopnBlob", FieldType.Blob, 0);

                StringField lopnBlob = new StringField(lopnBlobDefinition);

                fileMove.ReceiveFields(lopnBlob, lopnRetc);

                fileMove.Call(true);
                
                if (lopnRetc.Value == ReturnCodeOkay)
                {
                    System.IO.File.Copy(lopnBlob.Value, targetFileName, true);
                    lopnBlob.Value = null;
                }
            }

            m_ReturnCode = fileMove.ReturnCode;
            m_Messages = fileMove.Messages;

            return lopnRetc.Value;
        }

        /// <summary>
        /// Text reads default to the LF terminator.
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
        /// Binary reads either collect raw bytes in a List&lt;byte&gt; or, in the
        /// List&lt;string&gt; forms, produce one string per record.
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
        /// Returns retc
        /// </summary>
        private string ReadFile(string fileName, List<string> fileContentString, List<byte> fileContentByte, FileMode type, FileLineTerminator lineTerminator)
        {
            // Both the text and the binary reply lists are registered and cleared on every call;
            // the action "RT" or "RB" decides which one the program fills. Rows are appended to
            // the caller's list, which is not cleared first. Nothing is added unless the function
            // return code is OK, and the retc field is returned either way.
            Function fileRead = this.FunctionByIdentifier("LOSY011");

            FieldDefinition lopnActnDefinition = FieldDefinitionByIdentifier("LopnActn", FieldType.Alpha, false, 2, "", "", "", "", "", "", false, false);
            FieldDefinition lopnFileDefinition = FieldDefinitionByIdentifier("LopnFile", FieldType.Char, false, 256, "", "", "", "", "", "", false, false);
            FieldDefinition lopnEOptDefinition = FieldDefinitionByIdentifier("LopnEOpt", FieldType.Char, false, 256, "", "", "", "", "", "", false, false);
            FieldDefinition lopnRetcDefinition = FieldDefinitionByIdentifier("LopnRetc", FieldType.Alpha, false, 2, "", "", "", "", "", "", false, false);

            StringField lopnActn = new StringField(lopnActnDefinition);

            StringField lopnFile = new StringField(lopnFileDefinition);
            lopnFile.Value = fileName;

            StringField lopnEOpt = new StringField(lopnEOptDefinition);

            StringField lopnRetc = new StringField(lopnRetcDefinition);

            // Each FileLineTerminator value becomes a LineTerminator= option. For example,
            // CarriageReturnLineFeed sends "LineTerminator=CRLF".
            switch (lineTerminator)
            {
                case FileLineTerminator.All:
                    {
                        lopnEOpt.Value = "LineTerminator=ALL";
                    }
                    break;

                case FileLineTerminator.CarriageReturn:
                    {
                        lopnEOpt.Value = "LineTerminator=CR";
                    }
                    break;

                case FileLineTerminator.CarriageReturnLineFeed:
                    {
                        lopnEOpt.Value = "LineTerminator=CRLF";
                    }
                    break;

                case FileLineTerminator.LineFeed:
                    {
                        lopnEOpt.Value = "LineTerminator=LF";
                    }
                    break;

                case FileLineTerminator.LineFeedCarriageReturn:
                    {
                        lopnEOpt.Value = "LineTerminator=LFCR";
                    }
                    break;

                case FileLineTerminator.NewLine:
                    {
                        lopnEOpt.Value = "LineTerminator=NL";
                    }
                    break;

                case FileLineTerminator.None:
                    {
                        lopnEOpt.Value = "LineTerminator=NONE";
                    }
                    break;
            }

            // Text records are up to 4096 characters and DBCS capable, and the list is created
            // with capacity Int32.MaxValue. Binary records below use the same 4096 size.
            FieldDefinition letxtDefinition = FieldDefinitionByIdentifier("LopnETxt", FieldType.Char, true, 4096, "", "", "", "", "", "", false, false);
            
            StringField letxt = new StringField(letxtDefinition);

            List<StringField> letxtGet = new List<StringField>()
            {
                letxt
            };

            WorkingList letxtGetList = fileRead.WorkingList("TEXT_DATA", Int32.MaxValue, letxtGet.ToArray());

            letxtGetList.ClearList();

            FieldDefinition lebinDefinition = FieldDefinitionByIdentifier("LopnEBin", FieldType.Binary, false, 4096, "", "", "", "", "", "", false, false);
            
            ByteField lebin = new ByteField(lebinDefinition);

            List<ByteField> lebinGet = new List<ByteField>()
            {
                lebin
            };

            WorkingList lebinGetList = fileRead.WorkingList("BINR_DATA", Int32.MaxValue, lebinGet.ToArray());

            lebinGetList.ClearList();

            if (type == FileMode.Text)
            {
                lopnActn.Value = "RT";
            }
            else
            {
                lopnActn.Value = "RB";
            }

            fileRead.PassFields(lopnActn, lopnFile, lopnEOpt);
            fileRead.ReceiveFields(lopnRetc);

            fileRead.Call(true);

            m_ReturnCode = fileRead.ReturnCode;
            m_Messages = fileRead.Messages;

            if (fileRead.ReturnCode == ReturnCodeOkay)
            {
                if (type == FileMode.Text)
                {
                    // Each text record becomes one list entry, unchanged.
                    bool doGet = letxtGetList.GetFirstRecord(letxtGet.ToArray());

                    while (doGet)
                    {
                        fileContentString.Add(letxt.Value);

                        doGet = letxtGetList.GetNextRecord(letxtGet.ToArray());
                    }
                }
                else
                {
                    if (fileContentByte != null)
                    {
                        // Records are concatenated in order; a record with a null value adds
                        // nothing.
                        bool doGet = lebinGetList.GetFirstRecord(lebinGet.ToArray());

                        while (doGet)
                        {
                            if (lebin.Value != null)
                            {
                                foreach (byte thisByte in lebin.Value)
                                {
                                    fileContentByte.Add(thisByte);
                                }
                            }

                            doGet = lebinGetList.GetNextRecord(lebinGet.ToArray());
                        }
                    }
                    else
                    {
                        bool doGet = lebinGetList.GetFirstRecord(lebinGet.ToArray());

                        while (doGet)
                        {
                            // Each byte is widened to the char with the same code, with no
                            // decoding through m_LanguageEncoding. For example, bytes 0x48 0x69
                            // give "Hi", and 0xE9 becomes U+00E9. A null record adds an empty
                            // string.
                            string working = "";

                            if (lebin.Value != null)
                            {
                                foreach (byte thisByte in lebin.Value)
                                {
                                    working = working + (char)thisByte;
                                }
                            }

                            fileContentString.Add(working);

                            doGet = lebinGetList.GetNextRecord(lebinGet.ToArray());
                        }
                    }
                }
            }

            return lopnRetc.Value;
        }

        /// <summary>
        /// Text writes default to LF, trimming on, no code page and FileAuthority.ReadExecuteOnly.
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
        /// Binary writes pass FileLineTerminator.None and trim false, so the options always carry
        /// "LineTerminator=NONE NoTrim".
        /// </summary>
        public string WriteFileAsBinary(string fileName, byte[] fileContent, bool replaceExisting)
        {
            return WriteFile(fileName, null, fileContent, FileMode.Binary, replaceExisting, FileLineTerminator.None, false, "", FileAuthority.ReadExecuteOnly);
        }

        public string WriteFileAsBinary(string fileName, byte[] fileContent, bool replaceExisting, FileAuthority authority)
        {
            return WriteFile(fileName, null, fileContent, FileMode.Binary, replaceExisting, FileLineTerminator.None, false, "", authority);
        }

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
        /// Returns retc
        /// </summary>
        private string WriteFile(string fileName, string[] fileContentString, byte[] fileContentByte, FileMode type, bool replaceExisting, FileLineTerminator lineTerminator, bool trim, string codePage, FileAuthority authority)
        {
            // Builds one option string in LopnEOpt from the terminator, NoTrim, the code page and
            // a write or append suffix. For example, CRLF with trim off, code page "C1" and
            // replaceExisting true gives "LineTerminator=CRLF NoTrim CodePage=C1 Write Text". The
            // content goes out as records of TEXT_DATA or BINR_DATA, and the retc field is
            // returned.
            Function fileWrite = this.FunctionByIdentifier("LOSY011");

            FieldDefinition lopnActnDefinition = FieldDefinitionByIdentifier("LopnActn", FieldType.Alpha, false, 2, "", "", "", "", "", "", false, false);
            FieldDefinition lopnFileDefinition = FieldDefinitionByIdentifier("LopnFile", FieldType.Char, false, 256, "", "", "", "", "", "", false, false);
            FieldDefinition lopnEOptDefinition = FieldDefinitionByIdentifier("LopnEOpt", FieldType.Char, false, 256, "", "", "", "", "", "", false, false);
            FieldDefinition lopnEAthDefinition = FieldDefinitionByIdentifier("LopnEAth", FieldType.Char, false, 1, "", "", "", "", "", "", false, false);
            FieldDefinition lopnRetcDefinition = FieldDefinitionByIdentifier("LopnRetc", FieldType.Alpha, false, 2, "", "", "", "", "", "", false, false);

            StringField lopnActn = new StringField(lopnActnDefinition);

            StringField lopnFile = new StringField(lopnFileDefinition);
            lopnFile.Value = fileName;

            StringField lopnEOpt = new StringField(lopnEOptDefinition);

            StringField lopnEAth = new StringField(lopnEAthDefinition);
            // The authority travels as the single character whose code is the enum's underlying
            // value.
            lopnEAth.Value = ((char)authority).ToString();

            StringField lopnRetc = new StringField(lopnRetcDefinition);

            // FileLineTerminator.All has no case here, so for that value this switch leaves
            // LopnEOpt unset before the suffixes are appended.
            switch (lineTerminator)
            {
                case FileLineTerminator.CarriageReturn:
                    {
                        lopnEOpt.Value = "LineTerminator=CR";
                    }
                    break;

                case FileLineTerminator.CarriageReturnLineFeed:
                    {
                        lopnEOpt.Value = "LineTerminator=CRLF";
                    }
                    break;

                case FileLineTerminator.LineFeed:
                    {
                        lopnEOpt.Value = "LineTerminator=LF";
                    }
                    break;

                case FileLineTerminator.LineFeedCarriageReturn:
                    {
                        lopnEOpt.Value = "LineTerminator=LFCR";
                    }
                    break;

                case FileLineTerminator.NewLine:
                    {
                        lopnEOpt.Value = "LineTerminator=NL";
                    }
                    break;

                case FileLineTerminator.None:
                    {
                        lopnEOpt.Value = "LineTerminator=NONE";
                    }
                    break;
            }

            if (!trim)
            {
                lopnEOpt.Value = lopnEOpt.Value + " NoTrim";
            }

            if (!String.IsNullOrEmpty(codePage))
            {
                lopnEOpt.Value = lopnEOpt.Value + " CodePage=" + codePage;
            }

            FieldDefinition letxtDefinition = FieldDefinitionByIdentifier("LopnETxt", FieldType.Char, true, 4096, "", "", "", "", "", "", false, false);
            
            StringField letxt = new StringField(letxtDefinition);

            List<StringField> letxtSend = new List<StringField>()
            {
                letxt
            };

            WorkingList letxtSendList = fileWrite.WorkingList("TEXT_DATA", Int32.MaxValue, letxtSend.ToArray());

            letxtSendList.ClearList();

            FieldDefinition lebinDefinition = FieldDefinitionByIdentifier("LopnEBin", FieldType.Binary, false, 4096, "", "", "", "", "", "", false, false);
            
            ByteField lebin = new ByteField(lebinDefinition);

            List<ByteField> lebinSend = new List<ByteField>()
            {
                lebin
            };

            WorkingList lebinSendList = fileWrite.WorkingList("BINR_DATA", Int32.MaxValue, lebinSend.ToArray());

            lebinSendList.ClearList();

            // replaceExisting picks "WT" or "WB" to write; otherwise "AT" or "AB" appends.
            if (type == FileMode.Text)
            {
                if (replaceExisting)
                {
                    lopnActn.Value = "WT";
                    lopnEOpt.Value = lopnEOpt.Value + " Write Text";
                }
                else
                {
                    lopnActn.Value = "AT";
                    lopnEOpt.Value = lopnEOpt.Value + " Append Text";
                }

                // Null or empty lines are skipped, so blank lines in fileContent produce no
                // record.
                foreach (string thisLine in fileContentString)
                {
                    if (!string.IsNullOrEmpty(thisLine))
                    {
                        letxtSend[0].Value = thisLine;
                        letxtSendList.AddRecord(letxtSend.ToArray());
                    }
                }
            }
            else
            {
                if (replaceExisting)
                {
                    lopnActn.Value = "WB";
                    lopnEOpt.Value = lopnEOpt.Value + " Write Binary";
                }
                else
                {
                    lopnActn.Value = "AB";
                    lopnEOpt.Value = lopnEOpt.Value + " Append Binary";
                }

                if (fileContentByte != null)
                {
                    // The input is split into 4096-byte records. Each record is a fresh array, so
                    // earlier records are not overwritten. The final partial record carries only its
                    // byteCount bytes.
                    short byteCount = 0;
                    byte[] working = new byte[4096];

                    // Worked example: 10000 bytes give records of 4096, 4096 and 1808 bytes.
                    // Exactly 4096 bytes give one full record from the tail step, and an empty
                    // array gives none.
                    foreach (byte thisByte in fileContentByte)
                    {
                        if (byteCount < 4096)
                        {
                            working[byteCount++] = thisByte;
                        }
                        else
                        {
                            lebinSend[0].Value = working;
                            lebinSendList.AddRecord(lebinSend.ToArray());

                            working = new byte[4096];
                            working[0] = thisByte;
                            byteCount = 1;
                        }
                    }

                    if (byteCount > 0)
                    {
                        Array.Resize(ref working, byteCount);
                        lebinSend[0].Value = working;
                        lebinSendList.AddRecord(lebinSend.ToArray());
                    }
                }
                else
                {
                    // Each non-empty line is encoded with the session's LanguageEncoding and sent
                    // as one record. Lines are not split at 4096 bytes the way byte arrays are.
                    Encoding encoder = this.m_LanguageEncoding;

                    foreach (string thisLine in fileContentString)
                    {
                        if (!string.IsNullOrEmpty(thisLine))
                        {
                            lebinSend[0].Value = encoder.GetBytes(thisLine);
                            lebinSendList.AddRecord(lebinSend.ToArray());
                        }
                    }
                }
            }

            fileWrite.PassFields(lopnActn, lopnFile, lopnEOpt, lopnEAth);
            fileWrite.ReceiveFields(lopnRetc);

            fileWrite.Call(true);

            m_ReturnCode = fileWrite.ReturnCode;
            m_Messages = fileWrite.Messages;

            return lopnRetc.Value;
        }

        #endregion

        #region System variables

        /// <summary>
        /// Sends all requested variables to the program in one call and returns an array of the
        /// same length. Rows from LIST_OUT1 and LIST_OUT2 are read in step and matched to requests
        /// by position. Slots stay null when the return code is not OK or fewer rows come back.
        /// </summary>
        public SystemVariableQueryResult[] GetSystemVariableValues(params SystemVariableInfo[] variables)
        {
            var result = new SystemVariableQueryResult[variables.Length];

            var function = FunctionByIdentifier("LOSY060");

            // Util.Field builds definitions directly, bypassing the session caches and name
            // mapping, so these work fields are fresh on every call.
            var variableName = Util.Field<string>("SYSVAR$NM", FieldType.Alpha, 20, false);
            var dataType = Util.Field<string>("DATATYPE", FieldType.Alpha, 1, false);
            var length = Util.Field<int>("LENGTH", FieldType.Packed, 3, 0);
            var decimals = Util.Field<int>("DECIMAL", FieldType.Packed, 1, 0);
            var eventHandlerName = Util.Field<string>("EVALPGM", FieldType.Alpha, 10, 0);
            var eventHandlerType = Util.Field<string>("EVALTYPE", FieldType.Alpha, 3, 0);
            var outputDataType = Util.Field<string>("STD_FLAG", FieldType.Alpha, 1, false);
            Util.Field<string>("LASTVAR", FieldType.Alpha, 20, false);
            var returnCode = Util.Field<string>("RETCODE", FieldType.Alpha, 2, false);

            var outNumVal = Util.Field<decimal>("NUMVAL", FieldType.Packed, 30, 9);
            var outAlphaVal = Util.Field<string>("ALPHAVAL", FieldType.Alpha, 256, false);

            // The input list binds these six fields, so each AddEntry below records their current
            // values as one row.
            var inList = Util.List(function, "LIST_IN", variableName, dataType, length, decimals, eventHandlerName, eventHandlerType);
            inList.Clear();
            
            for (int i = 0; i < variables.Length; i++)
            {
                var variable = variables[i];

                var name = variable.Name;
                // Names are sent with a leading asterisk: "DATE" becomes "*DATE", and "*DATE" is
                // sent unchanged.
                if (name.StartsWith("*") == false)
                {
                    name = "*" + name;
                }

                variableName.Value = name;
                // Any data type other than Numeric is sent as "A", and any routine type other than
                // Function is sent as "3GL".
                dataType.Value = variable.DataType == SystemVariableDataType.Numeric ? "N" : "A";
                length.Value = variable.Length;
                decimals.Value = variable.Decimals;
                eventHandlerName.Value = variable.EvaluationRoutineName;
                eventHandlerType.Value = variable.EvaluationRoutineType == SystemVariableEvaluationRoutineType.Function ? "FUN" : "3GL";

                inList.AddEntry();
            }

            var outList1 = Util.List(function, "LIST_OUT1", variableName, outNumVal, outputDataType);
            var outList2 = Util.List(function, "LIST_OUT2", outAlphaVal);

            function.ReceiveFields(returnCode);
            function.Call();

            if (returnCode.Value == ReturnCodeOkay)
            {
                int outValueCounter = 0;
                while (outList1.MoveNext())
                {
                    // The second list is advanced in step with the first, so outAlphaVal belongs
                    // to the same row.
                    outList2.MoveNext();

                    var variableDetails = variables[outValueCounter];
                    var retrievedName = variableName.Value;

                    SystemVariableQueryResult entry;

                    // A flag of "Y" means a value came back. The request's declared data type, not
                    // the returned row, picks the numeric or the alpha value. Any other flag
                    // yields an entry that holds only the returned name.
                    if (outputDataType.Value == "Y")
                    {
                        // numeric
                        if (variableDetails.DataType == SystemVariableDataType.Numeric)
                        {
                            entry = new SystemVariableQueryResult(retrievedName, outNumVal.Value);
                        }
                        else // alpha
                        {
                            entry = new SystemVariableQueryResult(retrievedName, outAlphaVal.Value);
                        }
                    }
                    else
                    {
                        // no data returned, invalid variable name
                        entry = new SystemVariableQueryResult(retrievedName);
                    }

                    if (outValueCounter < result.Length)
                    {
                        result[outValueCounter] = entry;
                    }

                    outValueCounter++;
                }
            }
            
            return result;
        }
        #endregion

        /// <summary>
        /// Shortcuts used by GetSystemVariableValues to declare uncached fields and lists.
        /// </summary>
        internal class Utility
        {
            private readonly Session owner;

            public Utility(Session owner)
            {
                this.owner = owner;
            }

            /// <summary>
            /// Goes through the session's name-based lookup, so an unknown name is created and
            /// queued for mapping.
            /// </summary>
            public Function Function(string name)
            {
                return owner.Function(name);
            }

            /// <summary>
            /// Creates an identifier-based definition outside the cache, using the owner's current
            /// cut-off, and wraps it in a typed field.
            /// </summary>
            public LNField<T> Field<T>(string name, FieldType type, int length, int decimals)
            {
                var definition = new FieldDefinition(owner, name, LorvaVel.FieldDefinition.NameType.Identifier, type, length, decimals, owner.ShortCharCutOff);
                var field = new LNField<T>(definition);
                return field;
            }

            /// <summary>
            /// The DBCS form: passes isDbcs and blank descriptive texts, with both SQL-null and UTC
            /// flags false.
            /// </summary>
            public LNField<T> Field<T>(string name, FieldType type, int length, bool isDbcs)
            {
                var definition = new FieldDefinition(owner, name, LorvaVel.FieldDefinition.NameType.Identifier, type, isDbcs, length, "", "", "", "", "", "", false, false, owner.ShortCharCutOff);
                var field = new LNField<T>(definition);

                return field;
            }

            public LNList List(Function function, string name, params Field[] fields)
            {
                return new LNList(function, name, fields);
            }
        }

        /// <summary>
        /// Wraps a WorkingList of capacity 9999 that is bound to a fixed field array. AddEntry and
        /// MoveNext move values between those fields and the list.
        /// </summary>
        internal class LNList
        {
            private readonly WorkingList workingList;
            private readonly Field[] fields;
            private bool isFirst;

            public LNList(Function function, string name, Field[] fields)
            {
                this.workingList = function.WorkingList(name, 9999, fields);
                this.fields = fields;
                this.isFirst = true;
            }

            /// <summary>
            /// Lets an LNList be passed wherever a WorkingList is expected.
            /// </summary>
            public static implicit operator WorkingList(LNList list)
            {
                return list.workingList;
            }

            /// <summary>
            /// The first call reads the first record and every later call reads the next one.
            /// isFirst is only set in the constructor, so one instance walks the list from its
            /// start once.
            /// </summary>
            public bool MoveNext()
            {
                var ok = false;
                if (isFirst)
                {
                    ok = workingList.GetFirstRecord(fields);
                    isFirst = false;
                }
                else
                {
                    ok = workingList.GetNextRecord(fields);
                }

                return ok;
            }

            public void Clear()
            {
                workingList.ClearList();
            }

            public void AddEntry()
            {
                workingList.AddRecord(fields);
            }
        }

        /// <summary>
        /// A Field whose Value is read and written as T, so callers avoid casts on the untyped base
        /// value.
        /// </summary>
        internal class LNField<T> : Field
        {
            public LNField(FieldDefinition definition)
                : base(definition)
            {
            }

            public new T Value
            {
                get
                {
                    // A value already of type T, or of a subtype, is returned as it is; others go
                    // through Convert.ChangeType, so a decimal 3 read as int gives 3. The base
                    // value must be non-null, because GetType is called on it, and a value that
                    // cannot be converted makes ChangeType throw.
                    var raw = base.Value;
                    if (typeof(T).IsAssignableFrom(raw.GetType()) == false)
                    {
                        raw = Convert.ChangeType(raw, typeof(T));
                    }

                    return (T)raw;
                }
                set
                {
                    // Stores the value boxed in the base field, without conversion.
                    base.Value = value;
                }
            }
        }
    }
}
