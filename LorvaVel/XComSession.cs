using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace LorvaVel
{
    /// <summary>
    /// A class representing an LorvaVel communications session with an IBM iSeries.
    /// </summary>
    class XComSession
    {
        // Member variables (passed in during initialisation)
        private string m_Name;                          // name of session (as distinct from m_ComputerName)
        private string m_ComputerName;                  // an IP address or resolvable host name
        private int m_PortNumber;                       // a TCP/IP port number
        private bool m_TCP_NODELAYEnabled;              // true if TCP_NODELAY is enabled
        private bool m_IPv6Enabled;                     // true if IPv6 mode
        private string m_Partition;                     // ASID as atomic 10 char EBCDIC
        private string m_LanguageCode;                  // language code as atomic 10 char EBCDIC
        private bool m_LanguageIsDBCS;                  // true if the language code is a Double Byte Character Set
        private bool m_CommitmentControlOnServer;       // set to false if a Client/Other connection did not have commitment control running on the server
        private string m_XRunExceptionalArguments;      // passed directly to the XRUN command during Client/400 connections
        private sbyte m_DivertLocks;                    // percentage of retry wait time spent doing other jobs (-1 = off)
        private int m_JobExecutionPriority;             // used to set explicitly the job execution priority on the server
        private string m_CtoSTranslationTableName;      // string to select the client to server translation table
        private string m_StoCTranslationTableName;      // string to select the server to client translation table
        private sbyte[] m_CtoSTranslationTable;         // set during initial record exchange
        private sbyte[] m_StoCTranslationTable;         // set during initial record exchange
        private char m_DollarSign;                      // Dollar sign character
        private char m_HashSign;                        // Hash sign character
        private char m_AtSign;                          // At sign character
        private Encoding m_Encoding;                    // encoding to use when converting to a native string (PC-side string handling and display)
        private string m_SystemDateFormat;              // format of system date
        private bool m_Connected;                       // true if session has been connected
        private ConnectionType m_ConnectionType;        // the connection type of this session
        private bool m_AllocConfirmed;                  // allocation confirmed flag
        private int m_ServerBuildNumber;                // build number from server
        private XCom m_Comms;                           // holds methods and properties used to drive the low level Client/Server communications channel
        private XComNetObjectManager m_NetObjectManager;// holds methods and properties used to create and edit NetObject records
        private XComDatabase m_DatabaseGlobal;          // holds methods and properties used by XComSession to send global database maintenence (commit, rollback) commands
        private XComDataConversion m_DataConversion;    // holds methods and properties used to map from Unicode to EBCDIC and vice versa
        private MultilingualString m_Strings;           // message translation and formatting functions
        private Logger m_Log;                           // trace log
        

        #region Constructor, private method
        /// <summary>
        /// Constructor for LorvaVel XComSession.NET class,
        /// Member variables are defaulted.
        /// </summary>
        /// <param name="log">the initialised logging object</param>
        public XComSession(Logger log)
        {
            // set up logging
            m_Log = log;
            // BaseException.Log is static, so all sessions share it. The log of the most recently
            // constructed session is the one used.
            BaseException.Log = log;

            // default and assign scalar members
            m_Name = "";
            m_ComputerName = "";
            // These defaults apply only until DefineCommunications is called. That method
            // overwrites all of them except m_Name, m_DivertLocks and m_SystemDateFormat.
            m_PortNumber = 4545;
            m_TCP_NODELAYEnabled = true;
            m_IPv6Enabled = false;
            m_Partition = "";
            m_LanguageCode = "";
            m_LanguageIsDBCS = false;
            m_CommitmentControlOnServer = true;
            m_XRunExceptionalArguments = "";
            m_DivertLocks = 90;  // default divertLocksPercentage = 90%            
            m_JobExecutionPriority = 20;
            m_CtoSTranslationTableName = "*JOB";
            m_StoCTranslationTableName = "*JOB";
            // The date format is captured once, from the current thread's culture, when the
            // session is built. Later culture changes do not affect this session.
            m_SystemDateFormat = GetSystemDateFormat();
            m_Connected = false;

        }


        /// <summary>
        /// return TRUE if the server side job is operating on a multitasking OS/400/IBM i operating system
        /// </summary>
        /// <returns>true if the server side job is operating on a multitasking OS/400/IBM i operating system</returns>
        public bool ConnectedToISeries
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return m_ConnectionType ==  ConnectionType.ClientToOS400 || m_ConnectionType == ConnectionType.ClientToVL400; }
        }


        /// <summary>
        /// The server version used during data conversion
        /// </summary>
        /// <returns>server version</returns>
        public int Version
        {
            // m_DataConversion is created only in DefineCommunications, so reading or setting this
            // property before that call throws a NullReferenceException.
            get { return m_DataConversion.ServerVersion; }
            set { m_DataConversion.ServerVersion = value; }
        }


        /// <summary>
        /// Returns true if session is connected
        /// </summary>
        public bool Connected
        {
            // This property reports the comms object's state, not m_Connected. It throws a
            // NullReferenceException if DefineCommunications has not been called yet.
            [return: MarshalAs(UnmanagedType.U1)]
            get { return m_Comms.Connected; }
        }


        /// <summary>
        /// CheckConnection
        /// </summary>
        /// <returns>true if communications session has been corrupted</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool CheckPhysicazenraVexion()
        {
            // This needs m_Comms, so DefineCommunications must have been called first.
            return m_Comms.CheckPhysicazenraVexion();
        }
        #endregion


        #region Methods

        /// <summary>
        /// Establish commmunications
        /// DefineCommunications should be called immediately after constructing the LorvaVel::XComSession.NET class
        /// </summary>
        /// <param name="computerName">IP address or host name of the iSeries server</param>
        /// <param name="portNumber">port number</param>
        /// <param name="tcpNoDelayEnabled">if TRUE enable TCP_NODELAY otherwise disable TCP_NODELAY (normally leave mthis at the default)</param>
        /// <param name="tcpIPv6Enabled">Disable IPv6 features on client TCP/IP stack</param>
        /// <param name="partition">leave empty to use default, maximum of 10 character ASID (library) of the server gateway program</param>
        /// <param name="language">leave empty to use default, maximum of 10 character language code e.g. "US6"</param>
        /// <param name="languageIsDBCS">if TRUE enable mapping of double byte character set data in the language specified (Chinese, Japanese, Korean)</param>
        /// <param name="encoding">the encoding to use when converting to a native string (PC-side string handling and display)</param>
        /// <param name="xrunExceptionalArguments">only required when XRUN prevents acceptance by the iSeries server e.g. when job time limits are exceeded</param>
        /// <param name="jobExecutionPriority">set explicitly the job execution priority on the server</param>
        /// <param name="commitmentControl">true if commitment control on the iSeries is to be used</param>
        /// <param name="CtoSTranslationTableName">Specify the translation table name required to convert data from the client to the server</param>
        /// <param name="StoCTranslationTableName">Specify the translation table name required to convert data from the server to the client</param>
        /// <param name="dollarSign">this session's dollar sign character</param>
        /// <param name="hashSign">this session's hash sign character</param>
        /// <param name="atSign">this session's at sign character</param>
        /// <param name="strings">message translation and formatting functions</param>
        public void DefineCommunications
        (
            string computerName,
            int portNumber,
            [MarshalAs(UnmanagedType.U1)] bool tcpNoDelayEnabled,
            [MarshalAs(UnmanagedType.U1)] bool tcpIPv6Enabled,
            string partition,
            string language,
            [MarshalAs(UnmanagedType.U1)] bool languageIsDBCS,
            Encoding encoding,
            string xrunExceptionalArguments,
            int jobExecutionPriority,
            [MarshalAs(UnmanagedType.U1)] bool commitmentControl,
            string CtoSTranslationTableName,
            string StoCTranslationTableName,
            [MarshalAs(UnmanagedType.U2)] char dollarSign,
            [MarshalAs(UnmanagedType.U2)] char hashSign,
            [MarshalAs(UnmanagedType.U2)] char atSign,
            MultilingualString strings
        )
        {
            // Record method entry in log
            m_Log.Log(LogLevel.Debug, "LorvaVel::XComSession::DefineCommunications", "Started " +
                                      "(Comp={0} Port={1} NoD={2} IPv6={3} Part={4} Lang={5} XRunArgs={6} ExePrty={7} Commit={8} CtoS={9} StoC={10} $={11} #={12} @={13})",
                                      computerName, portNumber,
                                      tcpNoDelayEnabled, tcpIPv6Enabled,
                                      partition, language,
                                      xrunExceptionalArguments, jobExecutionPriority,
                                      commitmentControl, CtoSTranslationTableName, StoCTranslationTableName,
                                      dollarSign, hashSign, atSign);

            // Assign member variables
            m_ComputerName = computerName;
            // The host and port are passed to XCom when it is built below. Only calling this
            // method again changes the endpoint that is used.
            m_PortNumber = portNumber;
            m_TCP_NODELAYEnabled = tcpNoDelayEnabled;
            m_IPv6Enabled = tcpIPv6Enabled;
            m_Partition = partition;
            m_LanguageCode = language;
            m_LanguageIsDBCS = languageIsDBCS;
            m_XRunExceptionalArguments = xrunExceptionalArguments;
            m_JobExecutionPriority = jobExecutionPriority;
            m_CommitmentControlOnServer = commitmentControl;
            m_CtoSTranslationTableName = CtoSTranslationTableName;
            m_StoCTranslationTableName = StoCTranslationTableName;
            m_DollarSign = dollarSign;
            m_HashSign = hashSign;
            m_AtSign = atSign;
            m_Encoding = encoding;
            m_Strings = strings;

            //create data conversion object
            m_DataConversion = new XComDataConversion(m_Log, strings, dollarSign, hashSign, atSign, languageIsDBCS, encoding);

            // create communications object
            m_Comms = new XCom(m_ComputerName, m_PortNumber, m_TCP_NODELAYEnabled, false, m_Strings, m_Log);

            // create net object manager object
            m_NetObjectManager = new XComNetObjectManager();

            // create session global database object
            m_DatabaseGlobal = new XComDatabase(m_Strings, m_Log);

            // Record method exit in log
            m_Log.Log(LogLevel.Debug, "LorvaVel::XComSession::DefineCommunications", "Ended");
        }



        /// <summary>
        /// Open an LorvaVel communications session.
        /// Must have been called at least once to set connection variables before OpenCommunications is called.
        /// Set the LorvaVel trace levels of protocol information to be recorded in the trace log.
        /// </summary>
        /// <param name="rpgServer">when false open IBM i session, when true open RPG session</param>
        /// <param name="useKerberos">when true use OEM authentication with tokenId, when false use HTTP basic authentication with user and password</param>
        /// <param name="user">user profile name (maximum of 10 characters)</param>
        /// <param name="password">authority password (maximum of 10 characters)</param>
        public void OpenCommunications([MarshalAs(UnmanagedType.U1)] bool rpgServer,
                                       [MarshalAs(UnmanagedType.U1)] bool useKerberos,
                                       string user,
                                       string password)
        {
            // Record method entry in log
            m_Log.Log(LogLevel.Debug, "LorvaVel::XComSession::OpenCommunications", "Started");

            // Check if a connection already exists
            if (m_Connected)
            {
                // They intended to connect the previous session so this is an exception
                throw new XComConnectionExistsException(m_Strings);
            }

            // Check if a user has been provided
            if (!useKerberos && String.IsNullOrEmpty(user))
            {
                // No user so cannot continue with this ccmmunication session
                throw new XComUserIdBlankException(m_Strings);
            }

            // Every failure from here to the end of the open goes through one catch, which logs
            // the error, clears m_Connected and rethrows.
            try
            {
                // Start a communications session
                m_Comms.AllocateCommsSession(rpgServer, useKerberos, user, password, false);

                // obtain the connection type
                ConnectionType connectionType = m_Comms.SetClientType(rpgServer);

                // Record a connection type
                m_ConnectionType = connectionType;

                // Infer a successful session open took place
                m_Connected = true;

                // throw an exception if a commitment control was expected and the server is not running with commitment control
                if ((ConnectionType.ClientToOther == connectionType) && (m_CommitmentControlOnServer == false))
                {
                    throw new CommitmentControlRequiredException(m_Strings);
                }

                // initialise the translation tables and set the client language code
                m_DataConversion.LoadDefaultTranslationTables(connectionType);
                // The DBCS tables are loaded after the default tables and use the language code
                // that was stored when DefineCommunications ran.
                m_DataConversion.LoadDBCSTranslationTables(m_ConnectionType, m_LanguageCode);

                // if the language code requested is TCHI (Stroke Chinese) then the code page supplied is likely to be lacking some characters
                if (m_LanguageCode == "TCHI") m_DataConversion.AddToUnicodeMappings(m_ConnectionType, "x_cthkscs.dat.compressed");

                // default the client to server translation table name to *WUnicode, to use target code page on server side
                if (m_CtoSTranslationTableName.CompareTo("*JOB") == 0)
                {
                    // The name is built from the client encoding's code page. For example, code
                    // page 1252 gives "*W1252".
                    int codePage = m_Encoding.CodePage;
                    string codePageString = codePage.ToString();
                    string CtoSTranslationTableNamePrefix = "*W";
                    m_CtoSTranslationTableName = CtoSTranslationTableNamePrefix;
                    m_CtoSTranslationTableName = CtoSTranslationTableNamePrefix + codePageString;
                }

                // start an LorvaVel server job (program LOPENC if a Client90 connection to OS/400 or i5
                XComRecordStartSession rcdStartSession = new XComRecordStartSession(m_Partition,
                                                                                 m_LanguageCode,
                                                                                 m_JobExecutionPriority,
                                                                                 m_SystemDateFormat[0],
                                                                                 "",
                                                                                 (char)(m_CommitmentControlOnServer ? 1 : 0),
                                                                                 m_CtoSTranslationTableName,
                                                                                 m_StoCTranslationTableName,
                                                                                 "W32",
                                                                                 m_Strings,
                                                                                 m_Log);
                // Buffer start session record                                                                 
                rcdStartSession.BufferRecord(m_Connected, m_ConnectionType, m_DataConversion);
                // send start session record on an I4C channel
                m_Comms.SendRecord(m_Connected, rcdStartSession);
                          
                // Exception arguments required on Client/400
                switch (connectionType)
                {
                    case ConnectionType.ClientToOther:
                    case ConnectionType.ClientToVL400:
                    case ConnectionType.ClientToUnknown:
                    case ConnectionType.ClientToWindows:
                    case ConnectionType.ClientToLinux:
                        // Create an exception object
                        XComRecordExceptionArguments rcdExceptionArgs = new XComRecordExceptionArguments(m_XRunExceptionalArguments, "", m_ComputerName, m_Strings, m_Log);

                        // Create default XRUN arguments if the object does not already contain any
                        rcdExceptionArgs.CreateXRunDefaults(m_LanguageCode, m_Partition, user, password, m_SystemDateFormat);

                        // Buffer exception arguments record
                        rcdExceptionArgs.BufferRecord(m_Connected, m_ConnectionType, m_DataConversion);

                        // send exception arguments on an I4C channel
                        m_Comms.SendRecord(m_Connected, rcdExceptionArgs);
                        break;
                    default:
                        break;
                }

                // symbol tables are sent out with start session record, now send them
                m_Comms.SendTransaction(m_Connected, m_ConnectionType, m_DataConversion);

                // obtain alloc confirm record on an I4C channel
                XComRecordAllocateConfirm rcdAllocateConfirm = new XComRecordAllocateConfirm(m_Strings, m_Log);
                // The allocate confirm record must be read before the prefix records that follow
                // it.
                m_Comms.ReceiveRecord(m_Connected, false, rcdAllocateConfirm);

                // make allowance for zero or more xt-s-t prefix records
                // (there should at most be only two only prefix records on any connection)
                XComRecord rec = new XComRecord(m_Strings, m_Log);
                // The first read passes true, and the record type it returns steers the loop. The
                // typed record object for that type is then read with false.
                byte recordType = m_Comms.ReceiveRecord(m_Connected, true, rec);

                // Records are read until the end of body marker arrives. Unknown record types are
                // only logged, so extra prefix records from the server do not stop the open.
                while (recordType != 5) // end of body marker
                {
                    // Record types 2 and 3 load translation tables into m_DataConversion. Every
                    // record sent or decoded after this point converts with the server's tables
                    // rather than the defaults.
                    switch (recordType)
                    {
                        case 136: // translation tables prefix
                            XComRecordConversionTable xCreateTables = new XComRecordConversionTable(136, m_Strings, m_Log);
                            m_Comms.ReceiveRecord(m_Connected, false, xCreateTables);
                            xCreateTables.SetFromBuffer();
                            // The first byte of the received table says what kind of prefix it is.
                            // Only kind 3 is decoded; any other kind is logged as a warning and
                            // skipped, so the open carries on.
                            switch (xCreateTables.TranslationTable[0])
                            {
                                case 3: // server language = SPS
                                    // For kind 3, byte 1 holds a ConnectionType value. It
                                    // overwrites the type that SetClientType returned, so every
                                    // later call in this session uses the server's value.
                                    // ConnectedToISeries also reads this field.
                                    m_ConnectionType = (ConnectionType)xCreateTables.TranslationTable[1];
                                    Byte[] buildNumber = new Byte[4];
                                    int x = 2;
                                    // Bytes 2 to 5 of the table are copied in order into a
                                    // four-byte buffer, which becomes the server build number.
                                    for (int i = 0; i < 4; i++) { buildNumber[i] = xCreateTables.TranslationTable[x++]; }
                                    // BitConverter reads the bytes in the machine's byte order. On
                                    // little-endian Windows, the bytes 01 00 00 00 give build
                                    // number 1.
                                    m_ServerBuildNumber = BitConverter.ToInt32(buildNumber, 0);
                                    break;
                                default:
                                    // ignore unrecognised prefix
                                    m_Log.Log(LogLevel.Warning, "LorvaVel::XComSession::OpenCommunications", "Unrecognised X_CID_CREATE_TRANSLATION_TABLES prefix: <0x{0:X2}>", xCreateTables.TranslationTable[0]);
                                    break;
                            }
                            break;
                        case 3: // server to client translation table
                            XComRecordConversionTable xCtoS = new XComRecordConversionTable(3, m_Strings, m_Log);
                            m_Comms.ReceiveRecord(m_Connected, false, xCtoS);
                            xCtoS.SetFromBuffer();
                            // The table from this record replaces the one loaded by
                            // LoadDefaultTranslationTables.
                            m_DataConversion.StoCTranslationTable = xCtoS.TranslationTable;
                            break;
                        case 2: // client to server translation table
                            XComRecordConversionTable xStoC = new XComRecordConversionTable(2, m_Strings, m_Log);
                            m_Comms.ReceiveRecord(m_Connected, false, xStoC);
                            xStoC.SetFromBuffer();
                            // As with type 3, a later record of the same type would replace this
                            // table again.
                            m_DataConversion.CtoSTranslationTable = xStoC.TranslationTable;
                            break;
                        default:
                            // allow for unrecognised prefixes
                            m_Log.Log(LogLevel.Warning, "LorvaVel::XComSession::OpenCommunications", "Unrecognised record received: <0x{0:X2}>", recordType);
                            break;
                    }
                    // Obtain next record from an I4C channel
                    recordType = m_Comms.ReceiveRecord(m_Connected, true, rec);
                }

                // b) Complete the session open handling on an I4C channel 
                XComRecord rcdOpenComplete = new XComRecord((byte)5, 3, m_Strings, m_Log);
                // The end of body record is read here, after the loop has stopped on it. This ends
                // the open exchange, so nothing may be sent or received between the loop and this
                // read.
                m_Comms.ReceiveRecord(m_Connected, false, rcdOpenComplete);
            }
            catch (Exception e)
            {
                // Record failure in connection status
                m_Connected = false;

                // Record method error in log
                m_Log.Log(LogLevel.Error, "LorvaVel::XComSession::OpenCommunications", "Ended with Exception: {0}", e.Message);
                // A bare throw keeps the original exception and its stack trace for the caller.
                throw;       
            }

            // Record method exit in log
            m_Log.Log(LogLevel.Debug, "LorvaVel::XComSession::OpenCommunications", "Ended");
        }



        /// <summary>
        /// Close LorvaVel communications session, and free up system resources used
        /// </summary>
        /// <returns>when true LorvaVel communications session closed, when false LorvaVel connection still open</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool CloseCommunications()
        {
            // Closing works even when no comms session exists. In that case nothing is sent, and
            // the flag is simply cleared.
            m_Log.Log(LogLevel.Debug, "LorvaVel::XComSession::CloseCommunications", "Started");

            // check if connected
            if (m_Comms.Connected)
            {
                // construct, buffer and send end of session record
                XComRecordEndOfSession rcd0 = new XComRecordEndOfSession(m_Strings, m_Log);
                // Without this send, the session is only freed on the client side.
                rcd0.BufferRecord(m_Connected, m_ConnectionType, m_DataConversion);
                m_Comms.SendRecord(m_Connected, rcd0);
                // The end of session record is sent before the line is turned and the session is
                // freed. Deallocating first would leave no channel to send the record on.
                m_Comms.SendTransaction(m_Connected, m_ConnectionType, m_DataConversion);

                // Turn the communications line at the end of session
                m_Comms.TurnCommsLine();

                // Free down the communications session
                m_Comms.DeallocateCommsSession();
            }

            // Record a disconnection
            m_Connected = false;

            m_Log.Log(LogLevel.Debug, "LorvaVel::XComSession::CloseCommunications", "Ended");

            // Succeeded in disconnecting and freeing down resources
            return true;
        }


        /// <summary>
        /// Manage the LorvaVel trace log logging level.
        /// </summary>
        /// <param name="logLevel">LogLevel required</param>
        public void SetLoggingLevel(LogLevel logLevel)
        {
            m_Log.Level = logLevel;
        }
        #endregion


        #region XComServerFunction public methods
        /// <summary>
        /// Call to server function
        /// </summary>
        /// <param name="name">name of server function in the format "Filename.FunctionName"</param>
        /// <param name="exchangeOut">Array of exchange variable descriptors</param>
        /// <param name="exchangeValuesOut">Array of out-bound exchange variables (only the relevant values populated)</param>
        /// <param name="exchangeIn">Array of in-bound descriptors</param>
        /// <param name="exchangeValuesIn">Array of in-bound exchange variable values (all values populated)</param>
        /// <param name="workingLists">array of server side working list descriptors</param>
        /// <param name="serverReturnCode">server side C/L program return code</param>
        /// <return>no return value</return>
        public void CallServerFunction(string name,
                                       XComField[] exchangeOut,
                                       object[] exchangeValuesOut,
                                       XComField[] exchangeIn,
                                       object[] exchangeValuesIn,
                                       XComWorkingList[] workingLists,
                                       ref string serverReturnCode)
        {
            // Each public operation logs its entry, delegates with the session's connection state
            // and shared objects, logs any exception, and rethrows it unchanged.
            m_Log.Log(LogLevel.Debug, "LorvaVel::XComSession::CallServerFunction", "Started");
            try
            {
                // Check a function name has been provided
                if (String.IsNullOrEmpty(name))
                {
                    // An empty or null name is rejected before any record is built. The exception
                    // is logged by the catch below and then rethrown.
                    throw new XComRecoverableException(m_Strings.MString(19));
                }

                // create instance object
                XComServerFunction serverFunction = new XComServerFunction(name,
                                                                              exchangeOut,
                                                                              exchangeValuesOut,
                                                                              exchangeIn,
                                                                              exchangeValuesIn,
                                                                              workingLists,
                                                                              m_Strings,
                                                                              m_Log);

                // Call server function on an instance object
                serverFunction.Call(m_Connected,
                                    m_ConnectionType,
                                    m_Comms,
                                    m_NetObjectManager,
                                    m_DataConversion,
                                    ref serverReturnCode);

                // Record the incoming exchange variables
                exchangeValuesIn = serverFunction.ExchangeInValues;
            }
            catch (Exception ex)
            {
                // Record method error in log and pass exception on
                m_Log.Log(LogLevel.Error, "LorvaVel::XComSession::CallServerFunction", "Ended with Exception: {0}", ex.Message);
                throw;
            }
            m_Log.Log(LogLevel.Debug, "LorvaVel::XComSession::CallServerFunction", "Ended");
        }
        #endregion

        #region FileXXXXXX public methods
        /// <summary>
        /// Method overload (SAFEARRAY wrapper for XML/TXT)
        /// Insert a record and read it back
        /// </summary>
        /// <param name="fieldNames">array of strings representing client supplied atomic field names (maximum of 10 characters)</param>
        /// <param name="fieldValues">array of values corresponding to client supplied atomic field names, leave zero length when no field values required</param>
        /// <param name="returnRRNO">when true returns a relative record number used to access the inserted record</param>
        /// <param name="validateOnly">only validates the object method call</param>
        /// <param name="resultTable">the result table to update</param>
        /// <param name="resultTableStates">corresponding DataRow states of the updated result table</param>
        /// <return>the relative record number used to access the inserted record</return>
        public long FileInsert(XComFile file,
                               string[] fieldNames,
                               XComFieldValue[] fieldValues,
                               [MarshalAs(UnmanagedType.U1)] bool returnRRNO,
                               [MarshalAs(UnmanagedType.U1)] bool validateOnly,
                               System.Data.DataTable resultTable,
                               System.Data.DataTable resultTableStates)
        {
            m_Log.Log(LogLevel.Debug, "LorvaVel::XComSession::FileInsert", "Started");
            long rrn = 0;
            // This wrapper returns 0 only if file.Insert itself returns 0. On failure, the
            // exception is rethrown and no value is returned.
            try
            {
                rrn = file.Insert(m_Connected,
                                  m_ConnectionType,
                                  m_Comms,
                                  m_NetObjectManager,
                                  m_DataConversion,
                                  70,
                                  fieldNames,
                                  fieldValues,
                                  returnRRNO,
                                  validateOnly,
                                  resultTable,
                                  resultTableStates);
            }
            catch (Exception ex)
            {
                // Record method error in log and pass exception on
                m_Log.Log(LogLevel.Error, "LorvaVel::XComSession::FileInsert", "Ended with Exception: {0}", ex.Message);
                throw;
            }
            m_Log.Log(LogLevel.Debug, "LorvaVel::XComSession::FileInsert", "Ended");
            return rrn;
        }

        /// <summary>
        /// Method overload (SAFEARRAY wrapper for XML/TXT)
        /// Delete connected open/shared record identified by a relative record number
        /// </summary>
        /// <param name="relativeRecordNumber">long identifying database record in relative record number format</param>
        /// <param name="validateOnly">only validates the object method call</param>
        /// <return>number of records deleted</return>
        public long FileDelete(XComFile file,
                               long relativeRecordNumber,
                               [MarshalAs(UnmanagedType.U1)] bool validateOnly)
        {
            m_Log.Log(LogLevel.Debug, "LorvaVel::XComSession::FileDelete", "Started");
            long recordsAffected = 0;
            try
            {
                recordsAffected = file.Delete(m_Connected,
                                              m_ConnectionType,
                                              m_Comms,
                                              m_NetObjectManager,
                                              m_DataConversion,
                                              40,
                                              relativeRecordNumber,
                                              validateOnly);
            }
            catch (Exception ex)
            {
                // Record method error in log and pass exception on
                m_Log.Log(LogLevel.Error, "LorvaVel::XComSession::FileDelete", "Ended with Exception: {0}", ex.Message);
                throw;
            }
            m_Log.Log(LogLevel.Debug, "LorvaVel::XComSession::FileDelete", "Ended");
            return recordsAffected;
        }

        /// <summary>
        /// Method overload (SAFEARRAY wrapper for XML/TXT)
        /// Delete connected open/shared records identified by a key and searched until "where" clause failure
        /// </summary>
        /// <param name="keyFieldNames">array of names map to key fields values as atomic strings (maximum 10 characters)</param>
        /// <param name="keyFieldValues">key fields' values as atomic scalar data</param>
        /// <param name="whereTokens">list of tokens including field names, comparisons operators and logical operators (all names in atomic format, limiting atomic to 9 characters</param>
        /// <param name="whereValues">list of strings required by where clause, may contain empty strings where a where field is not required in the current "where" clause row</param>
        /// <param name="whereTotalFieldCount">total number of fields in every where clause row (fields not required in the current row will contain three C's in the clause and an empty string in the fieldValues member)</param>
        /// <param name="whereRealFieldNames">where field names in the format that they exist on the server</param>
        /// <param name="whereRealFieldValues">listCs of values corresponding to the real where field names</param>
        /// <param name="returnRRNO">when true returns a relative record number</param>
        /// <param name="validateOnly">only validates the object method call</param>
        /// <return>number of records deleted</return>
        public long FileDelete(XComFile file,
                               string[] keyFieldNames,
                               XComFieldValue[] keyFieldValues,
                               List<char> whereTokens,
                               List<string> whereValues,
                               short whereTotalFieldCount,
                               string[] whereRealFieldNames,
                               XComFieldValue[] whereRealFieldValues,
                               [MarshalAs(UnmanagedType.U1)] bool returnRRNO,
                               [MarshalAs(UnmanagedType.U1)] bool validateOnly)
        {
            m_Log.Log(LogLevel.Debug, "LorvaVel::XComSession::FileDelete", "Started");
            long recordsAffected = 0;
            try
            {
                recordsAffected = file.Delete(m_Connected,
                                              m_ConnectionType,
                                              m_Comms,
                                              m_NetObjectManager,
                                              m_DataConversion,
                                              40,
                                              keyFieldNames,
                                              keyFieldValues,
                                              whereTokens,
                                              whereValues,
                                              whereTotalFieldCount,
                                              whereRealFieldNames,
                                              whereRealFieldValues,
                                              returnRRNO,
                                              validateOnly);
            }
            catch (Exception ex)
            {
                // Record method error in log and pass exception on
                m_Log.Log(LogLevel.Error, "LorvaVel::XComSession::FileDelete", "Ended with Exception: {0}", ex.Message);
                throw;
            }
            m_Log.Log(LogLevel.Debug, "LorvaVel::XComSession::FileDelete", "Ended");
            return recordsAffected;
        }

        /// <summary>
        /// Method overload (SAFEARRAY wrapper for XML/TXT)
        /// Update a record referenced by a Relative Record Number "RRNO"
        /// </summary>
        /// <param name="fieldNames">array of atomic field names (maximum 9 characters) to be updated</param>
        /// <param name="fieldValues">array of values to be assigned to database fields named in fieldNames</param>
        /// <param name="relativeRecordNumber">RRNO identifying database record</param>
        /// <param name="validateOnly">only validates the object method call</param>
    /// <param name="resultTable">the result table to update</param>
        /// <param name="resultTableStates">corresponding DataRow states of the updated result table</param>
        /// <return>the number of records updated</return>
        public long FileUpdate(XComFile file,
                               string[] fieldNames,
                               XComFieldValue[] fieldValues,
                               long relativeRecordNumber,
                               [MarshalAs(UnmanagedType.U1)] bool validateOnly,
                               System.Data.DataTable resultTable,
                               System.Data.DataTable resultTableStates)
        {
            m_Log.Log(LogLevel.Debug, "LorvaVel::XComSession::FileUpdate", "Started");
            long recordsAffected = 0;
            try
            {
                recordsAffected = file.Update(m_Connected,
                                              m_ConnectionType,
                                              m_Comms,
                                              m_NetObjectManager,
                                              m_DataConversion,
                                              120,
                                              fieldNames,
                                              fieldValues,
                                              relativeRecordNumber,
                                              validateOnly,
                                              resultTable,
                                              resultTableStates);
            }
            catch (Exception ex)
            {
                // Record method error in log and pass exception on
                m_Log.Log(LogLevel.Error, "LorvaVel::XComSession::FileUpdate", "Ended with Exception: {0}", ex.Message);
                throw;
            }
            m_Log.Log(LogLevel.Debug, "LorvaVel::XComSession::FileUpdate", "Ended");
            return recordsAffected;
        }

        /// <summary>
        /// Method overload (SAFEARRAY wrapper for XML/TXT)
        /// Update a record identified by a key
        /// </summary>
        /// <param name="fieldNames">array of atomic field names (maximum 9 characters) to be updated</param>
        /// <param name="fieldValues">array of values to be assigned to database fields named in fieldNames</param>
        /// <param name="keyFieldNames">array of strings representing keyed or composite key atomic field names (maximum of 9 characters)</param>
        /// <param name="keyFieldValues">array of values corresponding to client supplied atomic key field names, leave zero length when no key field values required</param>
        /// <param name="returnRRNO">when true returns a relative record number used to access the inserted record</param>
        /// <param name="validateOnly">only validates the object method call</param>
    /// <param name="resultTable">the result table to update</param>
        /// <param name="resultTableStates">corresponding DataRow states of the updated result table</param>
        /// <return>the number of records updated</return>
        public long FileUpdate(XComFile file,
                               string[] fieldNames,
                               XComFieldValue[] fieldValues,
                               string[] keyFieldNames,
                               XComFieldValue[] keyFieldValues,
                               [MarshalAs(UnmanagedType.U1)] bool returnRRNO,
                               [MarshalAs(UnmanagedType.U1)] bool validateOnly,
                               System.Data.DataTable resultTable,
                               System.Data.DataTable resultTableStates)
        {
            m_Log.Log(LogLevel.Debug, "LorvaVel::XComSession::FileUpdate", "Started");
            long recordsAffected = 0;
            try
            {
                recordsAffected = file.Update(m_Connected,
                                              m_ConnectionType,
                                              m_Comms,
                                              m_NetObjectManager,
                                              m_DataConversion,
                                              120,
                                              fieldNames,
                                              fieldValues,
                                              keyFieldNames,
                                              keyFieldValues,
                                              returnRRNO,
                                              validateOnly,
                                              resultTable,
                                              resultTableStates);
            }
            catch (Exception ex)
            {
                // Record method error in log and pass exception on
                m_Log.Log(LogLevel.Error, "LorvaVel::XComSession::FileUpdate", "Ended with Exception: {0}", ex.Message);
                throw;
            }
            m_Log.Log(LogLevel.Debug, "LorvaVel::XComSession::FileUpdate", "Ended");
            return recordsAffected;
        }

        /// <summary>
        /// Method overload (SAFEARRAY wrapper for XML/TXT)
        /// Fetch a record identified by a Relative Record Number into a dataTable of names and values
        /// </summary>
        /// <param name="fieldNames">array of atomic field names (maximum 9 characters) to be returned</param>
        /// <param name="fieldValues">array of values associated with database fields named in fieldNames</param>
        /// <param name="relativeRecordNumber">RRNO identifying database record</param>
        /// <param name="lockRecord">when true return with record locked</param>
        /// <param name="keepLast">specifies how long keyStates are retained (ignored for non keyed resultables)</param>
    /// <param name="resultTable">the result table to update</param>
        /// <param name="resultTableStates">corresponding DataRow states of the updated result table</param>
        /// <return>the number of records fetched</return>
        public long FileFetch(XComFile file,
                              string[] fieldNames,
                              XComFieldValue[] fieldValues,
                              long relativeRecordNumber,
                              [MarshalAs(UnmanagedType.U1)] bool lockRecord,
                              int keepLast,
                              System.Data.DataTable resultTable,
                              System.Data.DataTable resultTableStates)
        {
            m_Log.Log(LogLevel.Debug, "LorvaVel::XComSession::FileFetch", "Started");
            long recordsAffected = 0;
            try
            {
                recordsAffected = file.Fetch(m_Connected,
                                              m_ConnectionType,
                                              m_Comms,
                                              m_NetObjectManager,
                                              m_DataConversion,
                                              50,
                                              fieldNames,
                                              fieldValues,
                                              relativeRecordNumber,
                                              lockRecord,
                                              keepLast,
                                              resultTable,
                                              resultTableStates);
            }
            catch (Exception ex)
            {
                // Record method error in log and pass exception on
                m_Log.Log(LogLevel.Error, "LorvaVel::XComSession::FileFetch", "Ended with Exception: {0}", ex.Message);
                throw;
            }
            m_Log.Log(LogLevel.Debug, "LorvaVel::XComSession::FileFetch", "Ended");
            return recordsAffected;
        }

        /// <summary>
        /// Method overload (SAFEARRAY wrapper for XML/TXT)
        /// Fetch a record identified by a key
        /// </summary>
        /// <param name="fieldNames">array of atomic field names (maximum 9 characters) to be returned</param>
        /// <param name="fieldValues">array of values associated with database fields named in fieldNames</param>
        /// <param name="keyFieldNames">array of strings representing keyed or composite key atomic field names (maximum of 9 characters)</param>
        /// <param name="keyFieldValues">array of values corresponding to client supplied atomic key field names, leave zero length when no key field values required</param>
        /// <param name="whereTokens">list of tokens including field names, comparisons operators and logical operators (all names in atomic format, limiting atomic to 9 characters</param>
        /// <param name="whereValues">list of strings required by where clause, may contain empty strings where a where field is not required in the current "where" clause row</param>
        /// <param name="whereTotalFieldCount">total number of fields in every where clause row (fields not required in the current row will contain three C's in the clause and an empty string in the fieldValues member)</param>
        /// <param name="whereRealFieldNames">where field names in the format that they exist on the server</param>
        /// <param name="whereFieldValues">listCs of values corresponding to the real where field names</param>
        /// <param name="returnRRNO">when true returns a relative record number used to access the inserted record</param>
        /// <param name="lockRecord">when true return with record locked</param>
        /// <param name="keepLast">specifies how long keyStates are retained (ignored for non keyed resultables)</param>
    /// <param name="resultTable">the result table to update</param>
        /// <param name="resultTableStates">corresponding DataRow states of the updated result table</param>
        /// <return>the number of records fetched</return>
        public long FileFetch(XComFile file,
                              string[] fieldNames,
                              XComFieldValue[] fieldValues,
                              string[] keyFieldNames,
                              XComFieldValue[] keyFieldValues,
                              List<char> whereTokens,
                              List<string> whereValues,
                              short whereTotalFieldCount,
                              string[] whereRealFieldNames,
                              XComFieldValue[] whereRealFieldValues,
                              [MarshalAs(UnmanagedType.U1)] bool returnRRNO,
                              [MarshalAs(UnmanagedType.U1)] bool lockRecord,
                              int keepLast,
                              System.Data.DataTable resultTable,
                              System.Data.DataTable resultTableStates)

        {
            m_Log.Log(LogLevel.Debug, "LorvaVel::XComSession::FileFetch", "Started");
            long recordsAffected = 0;
            try
            {
                recordsAffected = file.Fetch(m_Connected,
                                              m_ConnectionType,
                                              m_Comms,
                                              m_NetObjectManager,
                                              m_DataConversion,
                                              50,
                                              fieldNames,
                                              fieldValues,
                                              keyFieldNames,
                                              keyFieldValues,
                                              whereTokens,
                                              whereValues,
                                              whereTotalFieldCount,
                                              whereRealFieldNames,
                                              whereRealFieldValues,
                                              returnRRNO,
                                              lockRecord,
                                              keepLast,
                                              resultTable,
                                              resultTableStates);
            }
            catch (Exception ex)
            {
                // Record method error in log and pass exception on
                m_Log.Log(LogLevel.Error, "LorvaVel::XComSession::FileFetch", "Ended with Exception: {0}", ex.Message);
                throw;
            }
            m_Log.Log(LogLevel.Debug, "LorvaVel::XComSession::FileFetch", "Ended");
            return recordsAffected;
        }

        /// <summary>
        /// Method overload (SAFEARRAY wrapper for XML/TXT)
        /// Select multiple unconnected records
        /// </summary>
        /// <param name="fieldNames">array of atomic field names (maximum 9 characters) to be returned</param>
        /// <param name="fieldValues">array of values associated with database fields named in fieldNames</param>
        /// <param name="keyFieldNames">array of strings representing keyed or composite key atomic field names (maximum of 9 characters)</param>
        /// <param name="keyFieldValues">array of values corresponding to client supplied atomic key field names, leave zero length when no key field values required</param>
        /// <param name="genericKeySearch">if true performs a generic key search (partial key search)</param>
        /// <param name="whereTokens">list of tokens including field names, comparisons operators and logical operators (all names in atomic format, limiting atomic to 9 characters</param>
        /// <param name="whereValues">list of strings required by where clause, may contain empty strings where a where field is not required in the current "where" clause row</param>
        /// <param name="whereTotalFieldCount">total number of fields in every where clause row (fields not required in the current row will contain three C's in the clause and an empty string in the fieldValues member)</param>
        /// <param name="whereRealFieldNames">where field names in the format that they exist on the server</param>
        /// <param name="whereFieldValues">listCs of values corresponding to the real where field names</param>
        /// <param name="returnRRNO">true if RRNO is required (cannot be used with keysKeyed)</param>
        /// <param name="lockRecord">true if records are to be locked on server (cannot be used with keysKeyed)</param>
        /// <param name="backwards">false if sagre is to be forwards, true if selection direction is to be backwards</param>
        /// <param name="useKeyAsStartingPosition">true if the nominated key is to be used as the first position of the intended search</param>
        /// <param name="stopWhenWhereFails">true if the intended search is to cease when a "where" list condition evaluates false</param>
    /// <param name="resultTable">the result table to update</param>
        /// <param name="resultTableStates">corresponding DataRow states of the updated result table</param>
        public void FileSelect(XComFile file,
                               string[] fieldNames,
                               XComFieldValue[] fieldValues,
                               string[] keyFieldNames,
                               XComFieldValue[] keyFieldValues,
                               [MarshalAs(UnmanagedType.U1)] bool genericKeySearch,
                               List<char> whereTokens,
                               List<string> whereValues,
                               short whereTotalFieldCount,
                               string[] whereRealFieldNames,
                               XComFieldValue[] whereRealFieldValues,
                               [MarshalAs(UnmanagedType.U1)] bool returnRRNO,
                               [MarshalAs(UnmanagedType.U1)] bool lockRecord,
                               [MarshalAs(UnmanagedType.U1)] bool backwards,
                               [MarshalAs(UnmanagedType.U1)] bool useKeyAsStartingPosition,
                               [MarshalAs(UnmanagedType.U1)] bool stopWhenWhereFails,
                               System.Data.DataTable resultTable,
                               System.Data.DataTable resultTableStates)
        {
            m_Log.Log(LogLevel.Debug, "LorvaVel::XComSession::FileSelect", "Started");
            try
            {
                // Select returns nothing to this caller. Its results arrive only through
                // resultTable and resultTableStates.
                file.Select(m_Connected,
                            m_ConnectionType,
                            m_Comms,
                            m_NetObjectManager,
                            m_DataConversion,
                            100,
                            fieldNames,
                            fieldValues,
                            keyFieldNames,
                            keyFieldValues,
                            genericKeySearch,
                            whereTokens,
                            whereValues,
                            whereTotalFieldCount,
                            whereRealFieldNames,
                            whereRealFieldValues,
                            returnRRNO,
                            lockRecord,
                            backwards,
                            useKeyAsStartingPosition,
                            stopWhenWhereFails,
                            resultTable,
                            resultTableStates);
            }
            catch (Exception ex)
            {
                // Record method error in log and pass exception on
                m_Log.Log(LogLevel.Error, "LorvaVel::XComSession::FileSelect", "Ended with Exception: {0}", ex.Message);
                throw;
            }
            m_Log.Log(LogLevel.Debug, "LorvaVel::XComSession::FileSelect", "Ended");
        }

        /// <summary>
        /// End the current transaction
        /// </summary>
        /// <param name="file">the LorvaVel file object to use</param>
        public void FileClose(XComFile file)
        {
            m_Log.Log(LogLevel.Debug, "LorvaVel::XComSession::FileClose", "Started");
            try
            {
                // Close receives the same session objects as the other file calls, so it must run
                // while those objects are still in place.
                file.Close(m_Connected,
                           m_ConnectionType,
                           m_Comms,
                           m_NetObjectManager,
                           m_DataConversion);
            }
            catch (Exception ex)
            {
                // Record method error in log and pass exception on
                m_Log.Log(LogLevel.Error, "LorvaVel::XComSession::FileClose", "Ended with Exception: {0}", ex.Message);
                throw;
            }
            m_Log.Log(LogLevel.Debug, "LorvaVel::XComSession::FileClose", "Ended");
        }
        #endregion

        #region XComDatabase public methods
        /// <summary>
        /// End the current transaction and commit database changes made
        /// </summary>
        /// <param name="logStampFunctionName">If supplied, log a commit timestamp using the functionName value as the host name</param>
        public void Commit(string logStampFunctionName)
        {
            m_Log.Log(LogLevel.Debug, "LorvaVel::XComSession::Commit", "Started");
            try
            {
                // Delegate commit and pass exception on
                m_DatabaseGlobal.Commit(m_Connected,
                                        m_ConnectionType,
                                        m_Comms,
                                        m_NetObjectManager,
                                        m_DataConversion,
                                        logStampFunctionName);
            }
            catch (Exception ex)
            {
                // Record method error in log and pass exception on
                m_Log.Log(LogLevel.Error, "LorvaVel::XComSession::Commit", "Ended with Exception: {0}", ex.Message);
                throw;
            }
            m_Log.Log(LogLevel.Debug, "LorvaVel::XComSession::Commit", "Ended");
        }

        /// <summary>
        /// End the current transaction and roll to now back the database changes made
        /// </summary>
        /// <param name="logStampFunctionName">If supplied, log a rollback timestamp using the functionName value as the host name</param>
        public void Rollback(string logStampFunctionName)
        {
            m_Log.Log(LogLevel.Debug, "LorvaVel::XComSession::Rollback", "Started");
            try
            {
                m_DatabaseGlobal.Rollback(m_Connected,
                                          m_ConnectionType,
                                          m_Comms,
                                          m_NetObjectManager,
                                          m_DataConversion,
                                          logStampFunctionName);
            }
            catch (Exception ex)
            {
                // Record method error in log and pass exception on
                m_Log.Log(LogLevel.Error, "LorvaVel::XComSession::Rollback", "Ended with Exception: {0}", ex.Message);
                throw;
            }
            m_Log.Log(LogLevel.Debug, "LorvaVel::XComSession::Rollback", "Ended");
        }

        /// <summary>
        /// Obtain any waiting diagnostic and/or informational messages from server
        /// </summary>
        /// <return>diagnostic and/or informational messages descriptor array</return>
        public List<XComMessage> GetMessages()
        {
            // Allocate message array for return
            List<XComMessage> messages = new List<XComMessage>();

            // Extract all the messages from the transaction

           
            foreach (XComRecordTextMessage rcdMessage in m_Comms.Messages)
            {
                // Set from the buffer
                rcdMessage.SetFromBuffer(m_ConnectionType, m_DataConversion);

                // Add to array for return
                XComMessage msg =  new XComMessage(rcdMessage.MessageId,
                                           rcdMessage.MessageFile,
                                           rcdMessage.Text1stLevel,
                                           rcdMessage.Text2ndLevelLength,
                                           rcdMessage.Text2ndLevel);
               
                messages.Add(msg);
            }

            // Clear down the message transaction collection
            m_Comms.ClearMessages();

            // The list is never null. With no waiting messages it is empty.
            return messages;
        }
        #endregion



        #region XComDataConversion public methods
        /// <summary>
        /// obtains the byte length of a supplied string (single or double byte as determined by XComSession.LanguageIsDBCS)
        /// </summary>
        /// <param name="field">an XComField to be considered (MUST HAVE ITS 'DBCS' MEMBER ALREADY SET)</param>
        /// <param name="value">the string to be considered</param>
        /// <returns>string length in bytes in the same EBCDIC encoding as would be used to transmit the data to the iSeries</returns>
        public int DataLengthOnServer(XComField field, string value)
        {
            int stringByteLength;

            // The byte length is computed only when both the session and the field are DBCS.
            // Otherwise each character counts as one byte, so "ABC" gives 3.
            if (m_DataConversion.LanguageIsDBCS && field.DBCS)
                stringByteLength = m_DataConversion.GetEbcdicDbcsLength(m_DataConversion.GetFieldValue(field, value));
            else
                stringByteLength = value.Length;

            // In the single-byte branch, a null value throws a NullReferenceException.
            return stringByteLength;
        }

        /// <summary>
        /// use this method to enable EBCDIC confirmed to Unicode conversion requirements
        /// during initialisation of sessions (fixing Chinese, Japanese, Korean issues during startup with UTF8 clients)
        /// </summary>
        /// <param name="active">set Initialising property of the XComdataConversion object</param>
        public void SetSessionInitialising([MarshalAs(UnmanagedType.U1)] bool active)
        {
            // This only sets a flag on the conversion object. It needs DefineCommunications to
            // have been called first.
            m_DataConversion.IsSessionInitialising = active;
        }


        /// <summary>
        /// obtain the system's short date format
        /// </summary>
        /// <returns>the system's short date format as MDY, DMY, or YMD</returns>
        private string GetSystemDateFormat()
        {
            m_Log.Log(LogLevel.Debug, "LorvaVel::XComSession::GetSystemDateFormat", "Started");

            // This uses the current thread's culture. For example, "dd/MM/yyyy" gives DMY,
            // "yyyy-MM-dd" gives YMD, and "M/d/yyyy" gives MDY.
            string dateFormat = System.Globalization.DateTimeFormatInfo.CurrentInfo.ShortDatePattern;
            string systemDateFormat;

            // Only the first pattern character is examined. Any pattern that does not start with
            // lowercase 'y' or 'd' is treated as MDY.
            switch (dateFormat[0])
            {
                case 'y':
                    // The first letter of the result is what OpenCommunications sends in the start
                    // session record. The whole string is passed to the XRUN defaults.
                    systemDateFormat = "YMD";
                    break;
                case 'd':
                    systemDateFormat = "DMY";
                    break;
                default:
                    systemDateFormat = "MDY";
                    break;
            }

            m_Log.Log(LogLevel.Debug, "LorvaVel::XComSession::GetSystemDateFormat", "Ended (dateFormat={0} systemDateFormat={1})", dateFormat, systemDateFormat);
            return systemDateFormat;
        }
        #endregion
    }
}
