/*
 * Implements a client for a conversation-style bridge protocol over one blocking IPv4 TCP socket,
 * where the two sides take turns sending. Connect or Allocate opens the socket and runs the LOGON
 * exchange. That exchange is a request header, a response header, an optional session-key setup
 * with a Crypto object, then plain or encrypted logon data and a final response. After that, Send
 * buffers blocks and later frames them behind 20-byte data headers split at MaxPacketSize, while
 * Receive reads headers and payloads through the shared p_receiveBuffer. The ConversationState
 * setter links the two directions: entering Receive flushes all buffered data with a turnaround,
 * and a received turnaround switches the state back to Send.
 */
namespace LorvaVel
{
    using System;
    using System.Globalization;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading;

    using LorvaVel.ZenraVex;
    using LorvaVel.ZenraVex.Packet;

    /// <summary>
    /// Representing the LUH++ Bridge.
    /// </summary>
    internal class Bridge : IDisposable
    {
        #region Private Members

        /// <summary>
        /// Matches the Socket.Send and Socket.Receive overloads that take a buffer, offset, count
        /// and flags, so DoSocketOperation can drive either one through the same loop.
        /// </summary>
        private delegate int SocketOperationCaller(
            byte [] data,
            int offset,
            int count,
            SocketFlags flags);

        /// <summary>
        /// For hex dump.
        /// </summary>
        private static readonly HexDumper p_hexDumper = new HexDumper();

        /// <summary>
        /// Name of the system.
        /// </summary>
        private const string p_defaultSystemName = "__LUHPP";

        /// <summary>
        /// Length in bytes of the common key built by GetCommonCryptoKey; DoAllocate also assigns
        /// it as the cryptographer's BlockSize.
        /// </summary>
        private const int p_cryptoKeyLen = 128;

        /// <summary>
        /// Algorithm names the server may report in the LOGON response, compared ignoring case.
        /// Only the DES and Twofish names make CreateCrypto return an object, so the NON name
        /// leaves the connection without payload encryption.
        /// </summary>
        private const string p_cryptoAlgorithmNone = "NON";

        private const string p_cryptoAlgorithmDES = "DES";

        private const string p_cryptoAlgorithmTwofish = "TWF";

        /// <summary>
        /// Set by Dispose(bool); once true, later Dispose calls skip closing the socket.
        /// </summary>
        private bool p_disposed;

        /// <summary>
        /// Shared with p_receiveBuffer through the Log setter; the log calls here check for null
        /// and for the level first, so a Bridge works without a logger.
        /// </summary>
        private Logger p_log;

        /// <summary>
        /// Host and port are passed to Socket.Connect in DoAllocate; like the other connection
        /// settings, they can only be changed while not connected.
        /// </summary>
        private string p_tcpHostName;

        private int p_tcpPort;

        /// <summary>
        /// Applied as the TCP NoDelay option in DoAllocate when true; every convenience constructor
        /// passes true.
        /// </summary>
        private bool p_tcpNoDelay = true;

        /// <summary>
        /// Applied as the socket-level KeepAlive option in DoAllocate when true.
        /// </summary>
        private bool p_tcpKeepAlive;

        /// <summary>
        /// Can only hold false, because the UseIPV6 setter throws for true and DoAllocate creates
        /// an InterNetwork socket unconditionally.
        /// </summary>
        private bool p_useIPV6;

        /// <summary>
        /// Also stays false, since the UseKerberos setter rejects true; DoAllocate still reads it
        /// to pick the logon type and to judge the server's Kerberos replies.
        /// </summary>
        private bool p_useKerberos;

        /// <summary>
        /// Maximum size of send/receive data transfer packet.
        /// </summary>
        private int p_maxPacketSize = 1024;

        /// <summary>
        /// Copied once into the LOGON request header as traceFlags.
        /// </summary>
        private TraceFlags p_traceFlags;

        /// <summary>
        /// My conversation state.
        /// </summary>
        private ConversationState p_conversationState;

        /// <summary>
        /// The TCP socket connecting to LUH++ Bridge server.
        /// </summary>
        private Socket p_socket;

        /// <summary>
        /// Cryptographer.
        /// </summary>
        private Crypto p_cryptographer;

        /// <summary>
        /// Transaction program name, copied into the LOGON request header's tpName field.
        /// </summary>
        private string p_tpName;

        /// <summary>
        /// User ID.
        /// </summary>
        private string p_userId;

        /// <summary>
        /// Password.
        /// </summary>
        private string p_password;

        /// <summary>
        /// Type of the next send operation.
        /// </summary>
        private SendType p_sendType;

        /// <summary>
        /// Type of the next receive operation.
        /// </summary>
        private ReceiveType p_receiveType;

        /// <summary>
        /// Buffered send data.
        /// </summary>
        private byte[][] p_bufferedSendData;

        /// <summary>
        /// Buffered receive data.
        /// </summary>
        private ReceiveBuffer p_receiveBuffer;

        /// <summary>
        /// Number of turnaround retries.
        /// </summary>
        private int p_turnaroundRetries = 10; // Times

        /// <summary>
        /// Delay between turnaround retries.
        /// </summary>
        private int p_turnaroundRetryDelay = 1000; // ms

        /// <summary>
        /// Connected: Communication protocol version.
        /// </summary>
        private ushort p_connectedVersion;

        /// <summary>
        /// Connected: CPI-C processor type.
        /// </summary>
        private HostTypes p_connectedHostType;

        /// <summary>
        /// Connected: CPI-C processor version.
        /// </summary>
        private uint p_connectedHostVersion;

        /// <summary>
        /// Connected: Code page.
        /// </summary>
        private uint p_connectedCodePage;

        /// <summary>
        /// Connected: Crypto options.
        /// </summary>
        private CryptoOptions p_connectedCryptoOptions;

        #endregion

        #region Construction, Disposing and Finalizing

        /// <summary>
        /// Initialize a new instance of Bridge.
        /// </summary>
        public Bridge(
            string tcpHostName,
            int tcpPort,
            bool tcpNoDelay,
            bool tcpKeepAlive,
            bool useIPV6,
            bool useKerberos,
            Logger log)
        {
            // Log is assigned first so the Begin message can be written. p_receiveBuffer is still
            // null at this point, so the setter only stores the logger, and the buffer gets it
            // through its constructor below.
            this.Log = log;

            if (this.p_log != null && this.p_log.IsLogging(LogLevel.Debug))
            {
                this.p_log.DoLog(LogLevel.Debug, "Bridge.Bridge", "Begin.");
            }

            this.p_receiveBuffer = new ReceiveBuffer(this.p_log);

            // These go through the property setters, so each value is checked and logged.
            // CheckNotConnected passes because no socket exists yet, and passing useIPV6 or
            // useKerberos as true makes the constructor throw NotImplementedException.
            this.TcpHostName = tcpHostName;
            this.TcpPort = tcpPort;
            this.TcpNoDelay = tcpNoDelay;
            this.TcpKeepAlive = tcpKeepAlive;
            this.UseIPV6 = useIPV6;
            this.UseKerberos = useKerberos;

            if (this.p_log != null && this.p_log.IsLogging(LogLevel.Debug))
            {
                this.p_log.DoLog(LogLevel.Debug, "Bridge.Bridge", "End.");
            }
        }

        /// <summary>
        /// Initialize a new instance of Bridge.
        /// </summary>
        public Bridge(
            string tcpHostName,
            int tcpPort,
            bool useIPV6,
            Logger log) : this(tcpHostName, tcpPort, true, false, useIPV6, false, log)
        {
        }

        /// <summary>
        /// Initialize a new instance of Bridge.
        /// </summary>
        public Bridge(
            string tcpHostName,
            int tcpPort,
            bool useIPV6) : this(tcpHostName, tcpPort, true, false, useIPV6, false, null)
        {
        }

        /// <summary>
        /// Initialize a new instance of Bridge.
        /// </summary>
        public Bridge(
            string tcpHostName,
            int tcpPort,
            Logger log) : this(tcpHostName, tcpPort, true, false, false, false, log)
        {
        }

        /// <summary>
        /// Initialize a new instance of Bridge.
        /// </summary>
        public Bridge(string tcpHostName, int tcpPort) : this(tcpHostName, tcpPort, true, false, false, false, null)
        {
        }

        /// <summary>
        /// Initialize a new instance of Bridge.
        /// </summary>
        public Bridge() : this(null, 0, true, false, false, false, null)
        {
        }

        /// <summary>
        /// Run when the instance if finalized.
        /// </summary>
        ~Bridge()
        {
            // Do not re-create Dispose clean-up code here.
            // Calling Dispose(false) is optimal in terms of
            // readability and maintainability.
            this.Dispose(false);
        }

        /// <summary>
        /// Clean up any used resources.
        /// Will be called by finalizer too.
        /// </summary>
        /// <param name="disposing">
        /// If disposing equals true,
        /// the method has been called directly or indirectly by a user's code,
        /// so managed and unmanaged resources will be disposed.
        /// Otherwise, only unmanaged resources should be disposed.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            // Check to see if Dispose has already been called.
            if (!this.p_disposed)
            {
                // The socket is only closed when called through Dispose(); the finalizer path,
                // with disposing false, leaves it alone.
                if (disposing)
                {
                    // Dispose managed resources.

                    if (this.p_socket != null)
                    {
                        this.p_socket.Close();
                        this.p_socket = null;

                        if (this.p_log != null &&
                            this.p_log.IsLogging(LogLevel.Debug))
                        {
                            this.p_log.DoLog(
                                LogLevel.Debug,
                                "Bridge.Dispose",
                                "Socket closed.");
                        }
                    }
                }
            }

            // Set on both paths, so any later Dispose call does nothing.
            this.p_disposed = true;
        }

        /// <summary>
        /// Clean up any used resources.
        /// </summary>
        public void Dispose()
        {
            // Do not change this code.
            // Put clean-up code in Dispose(bool disposing) above.
            this.Dispose(true);

            // Take yourself off the Finalization queue.
            // note that this is only required on classes that have a destructor.
            GC.SuppressFinalize(this);
        }

        #endregion

        #region Member Properties

        /// <summary>
        /// Logger.
        /// </summary>
        public Logger Log
        {
            get
            {
                return this.p_log;
            }

            // Keeps the receive buffer's logger in step with this one; the null check covers the
            // call from the constructor, which runs before the buffer exists.
            set
            {
                this.p_log = value;

                if (this.p_receiveBuffer != null)
                {
                    this.p_receiveBuffer.Log = value;
                }
            }
        }

        /// <summary>
        /// TCP hostname or IP address of LUH++ Bridge server.
        /// Set before connecting.
        /// </summary>
        public string TcpHostName
        {
            get
            {
                return this.p_tcpHostName;
            }

            set
            {
                // Throws AlreadyConnectedException while a socket is connected, because the host
                // is only read when DoAllocate opens a new connection.
                this.CheckNotConnected();
                this.p_tcpHostName = value;

                if (this.p_log != null &&
                    this.p_log.IsLogging(LogLevel.Debug))
                {
                    this.p_log.DoLog(
                        LogLevel.Debug,
                        "Bridge.TcpHostName",
                        "TcpHostName = \"{0}\"",
                        this.p_tcpHostName);
                }
            }
        }

        /// <summary>
        /// TCP port of LUH++ Bridge server.
        /// Set before connecting.
        /// </summary>
        public int TcpPort
        {
            get
            {
                return this.p_tcpPort;
            }

            set
            {
                this.CheckNotConnected();
                this.p_tcpPort = value;

                if (this.p_log != null &&
                    this.p_log.IsLogging(LogLevel.Debug))
                {
                    this.p_log.DoLog(
                        LogLevel.Debug,
                        "Bridge.TcpPort",
                        "TcpPort = {0}",
                        this.p_tcpPort);
                }
            }
        }

        /// <summary>
        /// TCP no_delay option.
        /// Set before connecting.
        /// </summary>
        public bool TcpNoDelay
        {
            get
            {
                return this.p_tcpNoDelay;
            }

            set
            {
                this.CheckNotConnected();
                this.p_tcpNoDelay = value;

                if (this.p_log != null &&
                    this.p_log.IsLogging(LogLevel.Debug))
                {
                    this.p_log.DoLog(
                        LogLevel.Debug,
                        "Bridge.TcpNoDelay",
                        "TcpNoDelay = {0}",
                        this.p_tcpNoDelay);
                }
            }
        }

        /// <summary>
        /// TCP keep_alive option.
        /// Set before connecting.
        /// </summary>
        public bool TcpKeepAlive
        {
            get
            {
                return this.p_tcpKeepAlive;
            }

            set
            {
                this.CheckNotConnected();
                this.p_tcpKeepAlive = value;

                if (this.p_log != null &&
                    this.p_log.IsLogging(LogLevel.Debug))
                {
                    this.p_log.DoLog(
                        LogLevel.Debug,
                        "Bridge.TcpKeepAlive",
                        "TcpKeepAlive = {0}",
                        this.p_tcpKeepAlive);
                }
            }
        }

        /// <summary>
        /// This option is not supported.
        /// </summary>
        public bool UseIPV6
        {
            get
            {
                return this.p_useIPV6;
            }

            set
            {
                this.CheckNotConnected();

                // Rejected before storing, so the field never becomes true.
                if (value == true)
                {
                    throw new NotImplementedException("IPv6 is not supported.");
                }

                this.p_useIPV6 = value;

                if (this.p_log != null && this.p_log.IsLogging(LogLevel.Debug))
                {
                    this.p_log.DoLog(
                        LogLevel.Debug, "Bridge.UseIPV6", "UseIPV6 = {0}", this.p_useIPV6);
                }
            }
        }

        /// <summary>
        /// This option is not supported.
        /// </summary>
        public bool UseKerberos
        {
            get
            {
                return this.p_useKerberos;
            }

            set
            {
                this.CheckNotConnected();

                // Same rule as UseIPV6: true is refused before it is stored.
                if (value == true)
                {
                    throw new NotImplementedException("Kerberos is not supported.");
                }

                this.p_useKerberos = value;

                if (this.p_log != null &&
                    this.p_log.IsLogging(LogLevel.Debug))
                {
                    this.p_log.DoLog(
                        LogLevel.Debug,
                        "Bridge.UseKerberos",
                        "UseKerberos = {0}",
                        this.p_useKerberos);
                }
            }
        }

        /// <summary>
        /// Maximum packet size for send and receive transfer.
        /// </summary>
        public int MaxPacketSize
        {
            get
            {
                return this.p_maxPacketSize;
            }

            set
            {
                this.CheckNotConnected();

                // The range is 16 to 32767 inclusive. With the default of 1024, the LOGON request
                // advertises maxSize 1044 (4 + 16 + 1024), and SendData splits payloads into
                // chunks of at most 1024 bytes.
                if (value < 16 || value > 32767)
                {
                    throw new ArgumentOutOfRangeException(
                        null,
                        string.Format(
                        CultureInfo.InvariantCulture,
                        "Maximum packet size must be between {0} and {1} inclusively.",
                        16,
                        32767));
                }

                this.p_maxPacketSize = value;

                if (this.p_log != null && this.p_log.IsLogging(LogLevel.Debug))
                {
                    this.p_log.DoLog(
                        LogLevel.Debug,
                        "Bridge.MaxPacketSize",
                        "MaxPacketSize = {0}",
                        this.p_maxPacketSize);
                }
            }
        }

        /// <summary>
        /// LUH++ trace flags to turn on or off various tracing.
        /// Set before connecting.
        /// </summary>
        public TraceFlags TraceFlags
        {
            get
            {
                return this.p_traceFlags;
            }

            set
            {
                // Refused while connected because the flags are sent only once, in the LOGON
                // request.
                this.CheckNotConnected();
                this.p_traceFlags = value;

                if (this.p_log != null &&
                    this.p_log.IsLogging(LogLevel.Debug))
                {
                    this.p_log.DoLog(
                        LogLevel.Debug,
                        "Bridge.TraceFlags",
                        "TraceFlags = {0}",
                        this.p_traceFlags);
                }
            }
        }

        /// <summary>
        /// Name of the system.
        /// (LOGON Request - SYSTEM_NAME)
        /// </summary>
        private static string SystemName
        {
            // Fixed name placed in the LOGON request header and also used as the seed text of the
            // common crypto key.
            get
            {
                return p_defaultSystemName;
            }
        }

        /// <summary>
        /// Turn state of the conversation: Send while this side may send, Receive while it waits
        /// for the partner. Only a change to Receive has a side effect in the setter.
        /// </summary>
        private ConversationState ConversationState
        {
            get
            {
                return this.p_conversationState;
            }

            set
            {
                // Assigning the current value does nothing, so repeated Receive calls do not flush
                // again.
                if (value != this.p_conversationState)
                {
                    if (value == ConversationState.Receive)
                    {
                        // Send as much buffered data to the partner as possible.
                        // Since the bridge client is going to wait for a reply from
                        // the partner, no more data to be sent this time.
                        //
                        // The partner must not wait for data after replying for the
                        // bridge client to wait for a reply.
                        this.DoFlushForReceive();
                    }

                    // Stored only after DoFlushForReceive returns; if the flush throws, the state
                    // stays as it was.
                    this.p_conversationState = value;

                    if (this.p_log != null &&
                        this.p_log.IsLogging(LogLevel.Debug))
                    {
                        this.p_log.DoLog(
                            LogLevel.Debug,
                            "Bridge.ConversationState",
                            "ConversationState = {0}",
                            this.p_conversationState);
                    }
                }
            }
        }

        /// <summary>
        /// Check whether the socket is still usable.
        /// </summary>
        public bool CheckPhysicazenraVexion()
        {
            // Copied to a local because Deallocate in the catch block sets p_socket to null while
            // this method still needs the socket to restore its blocking mode.
            Socket socket = this.p_socket;
            if (socket != null)
            {
                if (socket.Connected)
                {
                    bool blocking = socket.Blocking;
                    try
                    {
                        byte[] tmp = new byte[1];
                        // A zero-byte send in non-blocking mode probes the connection without
                        // writing payload or waiting; a SocketException marks the socket as
                        // unusable.
                        socket.Blocking = false;
                        socket.Send(tmp, 0, SocketFlags.None);
                        return true;
                    }
                    catch (SocketException)
                    {
                        // Closes and drops the socket without logging, so later Connected checks
                        // report false.
                        this.Deallocate(true);
                        return false;
                    }
                    finally
                    {
                        // Skips restoring the mode when the catch block has already deallocated
                        // this socket, because p_socket is then null.
                        if (this.p_socket == socket)
                        {
                            socket.Blocking = blocking;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Reports Socket.Connected, which reflects the state as of the last socket operation; a
        /// null socket counts as not connected.
        /// </summary>
        public bool Connected
        {
            get
            {
                bool tmpOk = false;
                if (this.p_socket != null)
                {
                    tmpOk = this.p_socket.Connected;
                }

                return tmpOk;
            }
        }

        /// <summary>
        /// Guard for operations that need a live conversation, such as Send, Receive,
        /// PrepareToReceive, the flushes and the connection-info properties.
        /// </summary>
        private void CheckConnected()
        {
            if (!this.Connected)
            {
                throw new NotConnectedException();
            }
        }

        /// <summary>
        /// Guard for every connection setting: their values are only read when a connection is
        /// opened, so changing them while connected is refused.
        /// </summary>
        private void CheckNotConnected()
        {
            if (this.Connected)
            {
                throw new AlreadyConnectedException();
            }
        }

        /// <summary>
        /// Connect to LUH++ Bridge server.
        /// Must be called before any communication.
        /// </summary>
        /// <param name="tpName">TP Name</param>
        /// <param name="userId">User ID. (Max 32 char)</param>
        /// <param name="password">Password. (Max 256 char)</param>
        /// <exception cref="AlreadyConnectedException">
        /// Bridge is currently connected.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// Various number of problems in the arguments.
        /// </exception>
        public void Connect(string tpName, string userId, string password)
        {
            if (this.p_log != null &&
                this.p_log.IsLogging(LogLevel.Debug))
            {
                this.p_log.DoLog(LogLevel.Debug, "Bridge.Connect", "Begin.");
            }

            try
            {
                // The three setters each repeat the connection check and validate their value; any
                // failure is logged and rethrown before a socket is opened.
                this.CheckNotConnected();

                this.TPName = tpName;

                this.UserId = userId;
                this.Password = password;
            }
            catch (Exception e)
            {
                if (this.p_log != null &&
                    this.p_log.IsLogging(LogLevel.Debug))
                {
                    this.p_log.DoLog(LogLevel.Debug, "Bridge.Connect", "Exception occurred.\n{0}", e);
                }

                throw;
            }

            // Allocate reads the host, port, socket options, TP name and credentials set above or
            // earlier, so all of them must be in place first.
            this.Allocate();

            if (this.p_log != null &&
                this.p_log.IsLogging(LogLevel.Debug))
            {
                this.p_log.DoLog(LogLevel.Debug, "Bridge.Connect", "End.");
            }
        }

        /// <summary>
        /// Deallocate TCP socket, ie. disconnect.
        /// </summary>
        public void Disconnect()
        {
            this.Deallocate();
        }

        private static int DoSocketOperation(
            Socket sock,
            SocketOperationCaller socketOperationCall,
            string caller,
            string remarkHeader,
            byte[] data,
            int offset,
            int count,
            Logger log)
        {
            // Hack: Handle non-blocking socket.
            int retryCount = 0;
            // Retries only happen for a non-blocking socket. Each zero-byte result sleeps 1000 ms,
            // up to 10 times in a row, and any progress resets the counter, so a stalled
            // non-blocking socket waits about 10 seconds before giving up.
            int retryMax = 10;
            int retryDelay = 1000;

            int currOffset = offset;
            int remainingCount = count;
            int doneCount = 0;
            while (remainingCount > 0)
            {
                int actualCount = socketOperationCall(
                    data, currOffset, remainingCount, SocketFlags.None);
                // Each call may move fewer bytes than asked, so offset and remaining count advance
                // by the actual amount. For example, 3000 bytes that go out as 2000 then 1000 take
                // two passes.
                if (actualCount > 0)
                {
                    if (log != null &&
                        log.IsLogging(LogLevel.Debug))
                    {
                        log.DoLog(
                            LogLevel.Debug,
                            caller,
                            remarkHeader + ":\n" + p_hexDumper.GetHexDump(data, currOffset, actualCount));
                    }

                    currOffset += actualCount;
                    remainingCount -= actualCount;
                    doneCount += actualCount;

                    // Hack: Handle non-blocking socket.
                    retryCount = 0;
                }
                else
                {
                    // On a blocking socket a zero result is not retried: for Receive it means the
                    // peer closed the connection, and it becomes a SocketException that Send,
                    // Receive and Allocate convert into their own exceptions.
                    if (sock.Blocking)
                    {
                        throw new SocketException();
                    }

                    // Hack: Handle non-blocking socket.
                    if (retryCount < retryMax)
                    {
                        ++retryCount;
                        if (log != null &&
                            log.IsLogging(LogLevel.Information))
                        {
                            log.DoLog(
                                LogLevel.Information,
                                caller,
                                remarkHeader + ": Retry {0} of {1} times.",
                                retryCount, retryMax);
                        }

                        Thread.Sleep(retryDelay);
                    }
                    else
                    {
                        if (log != null &&
                            log.IsLogging(LogLevel.Error))
                        {
                            log.DoLog(
                                LogLevel.Error,
                                caller,
                                remarkHeader + ": Only {0} of {1} {2} done.",
                                doneCount,
                                count,
                                doneCount > 1 ? "bytes" : "byte");
                        }

                        // Returns the partial count instead of throwing. DoReceivePacket treats a
                        // short count as an error, while the callers of DoSendData and
                        // DoSendPacket here ignore the returned count.
                        return doneCount;
                    }
                }
            }

            return doneCount;
        }

        /// <summary>
        /// Within this class, DoSendPacket and DoSendData both end here, so every outgoing byte
        /// shares the retry loop and hex-dump logging.
        /// </summary>
        internal static int SocketSend(Socket sock, byte[] data, int offset, int count, Logger log)
        {
            return DoSocketOperation(
                sock,
                sock.Send,
                "Bridge.SocketSend",
                "Send",
                data, offset, count, log);
        }

        /// <summary>
        /// DoReceivePacket calls this directly; data traffic instead goes through p_receiveBuffer,
        /// which takes the socket as an argument.
        /// </summary>
        internal static int SocketReceive(Socket sock, byte[] data, int offset, int count, Logger log)
        {
            return DoSocketOperation(
                sock,
                sock.Receive,
                "Bridge.SocketReceive",
                "Receive",
                data, offset, count, log);
        }

        /// <summary>
        /// Send a packet of data.
        /// </summary>
        /// <remarks>
        /// Spec:
        /// - Send the whole packet.
        /// </remarks>
        private int DoSendPacket(object dataStruct)
        {
            // Log
            if (this.p_log != null &&
                this.p_log.IsLogging(LogLevel.Debug))
            {
                this.p_log.DoLog(LogLevel.Debug, "Bridge.DoSendPacket", "Send: {0}", dataStruct);
            }

            // Send
            byte[] data = DataHelper.StructureToBytes(dataStruct);
            // The structure becomes bytes through DataHelper.StructureToBytes, and the whole array
            // is sent; the result is the number of bytes actually written.
            return SocketSend(this.p_socket, data, 0, data.Length, this.p_log);
        }

        /// <summary>
        /// Send data.
        /// </summary>
        /// <remarks>
        /// Spec:
        /// - Send ONLY specified number of data.
        /// </remarks>
        /// <param name="data">Data.</param>
        /// <param name="offset">Offset in [data] to start sending.</param>
        /// <param name="count">Number of data (in byte) to send.</param>
        private int DoSendData(byte[] data, int offset, int count)
        {
            return SocketSend(this.p_socket, data, offset, count, this.p_log);
        }

        /// <summary>
        /// Send data.
        /// </summary>
        /// <remarks>
        /// Spec:
        /// - Send all of the data.
        /// </remarks>
        /// <param name="data">Data.</param>
        private int DoSendData(byte[] data)
        {
            return this.DoSendData(data, 0, data.Length);
        }

        /// <summary>
        /// Receive a packet of data.
        /// </summary>
        /// <remarks>
        /// Spec:
        /// - Receive *blocking*.
        /// - Wait indefinitely *the whole packet* got received.
        /// </remarks>
        /// <param name="dataType">Must be [Structure] with [External] attribute.</param>
        /// <exception cref="ProductSpecificErrorException">Not enough data received.</exception>
        private object DoReceivePacket(Type dataType)
        {
            // The packet size comes from the structure type, and the read comes straight from the
            // socket rather than through p_receiveBuffer; it is used only by the LOGON exchange in
            // DoAllocate.
            int sizeOfType = DataHelper.SizeOf(dataType);
            byte[] data = new byte[sizeOfType];
            int actualCount = SocketReceive(this.p_socket, data, 0, sizeOfType, this.p_log);
            if (actualCount != sizeOfType)
            {
                // A short read can only come from a non-blocking socket that ran out of retries,
                // because a blocking socket throws instead.
                throw new ProductSpecificErrorException("Received not enough dataStruct.");
            }

            object dataObject = DataHelper.BytesToStructure(data, dataType);

            // Log
            if (this.p_log != null &&
                this.p_log.IsLogging(LogLevel.Debug))
            {
                this.p_log.DoLog(LogLevel.Debug, "Bridge.DoReceivePacket", "Receive: {0}", dataObject);
            }

            return dataObject;
        }

        // Spec:
        // - The password area is 512 bytes, followed by the user ID.
        // - Content length is 769.
        private LogOnData GetLogOnUserIdPassword()
        {
            // Password.
            byte[] passwordBytes = Encoding.Unicode.GetBytes(this.p_password);

            // Reverse order of every 2 bytes (Unicode Little-endian to Unicode Big-endian).
            for (int i = 0; i < passwordBytes.Length; i += 2)
            {
                // Swaps each byte pair in place, turning UTF-16 little-endian into big-endian. A
                // three-character password gives six bytes, and the pairs at indexes 0-1, 2-3 and
                // 4-5 are exchanged; Encoding.Unicode yields an even length, so i + 1 stays in
                // range.
                byte tmp = passwordBytes[i];
                passwordBytes[i] = passwordBytes[i + 1];
                passwordBytes[i + 1] = tmp;
            }

            // Pads with zero bytes to the fixed 512-byte password area. The Password setter's
            // 256-character limit keeps the UTF-16 form at 512 bytes or fewer, so nothing is cut
            // off.
            Array.Resize(ref passwordBytes, 512);

            // Encrypt password.
            SimpleCrypt.Encrypt(passwordBytes);

            // User ID.
            byte[] userIdBytes = Encoding.UTF8.GetBytes(this.p_userId);

            // Structure (LogOnData)
            LogOnData logOnData = new LogOnData();

            // Blank padding.
            logOnData.content = new byte[1024]; // 512 + 512

            // LOGON_DATA_LEN
            logOnData.length = 512 + 256 + 1;

            // USER_ID_PSS
            Array.Copy(passwordBytes, logOnData.content, passwordBytes.Length);

            // USER_ID
            Array.Copy(userIdBytes, 0, logOnData.content, 512, userIdBytes.Length);
            // Layout of content: bytes 0-511 hold the encrypted password, bytes 512-543 the user
            // ID (at most 32 UTF-8 bytes per the UserId setter), and the rest stays zero.
            // DoAllocate later encrypts only the first 544 bytes.
            return logOnData;
        }

        // Spec:
        // - Simple switch statement.
        private static bool IsCryptoAlgorithmSupported(string algorithm)
        {
            // The comparison ignores case, so any casing of the three names is accepted.
            return algorithm.Equals(p_cryptoAlgorithmNone, StringComparison.InvariantCultureIgnoreCase)
                || algorithm.Equals(p_cryptoAlgorithmDES, StringComparison.InvariantCultureIgnoreCase)
                || algorithm.Equals(p_cryptoAlgorithmTwofish, StringComparison.InvariantCultureIgnoreCase);
        }

        // Spec:
        // - Simple switch statement.
        private static Crypto CreateCrypto(string algorithm)
        {
            if (algorithm.Equals(p_cryptoAlgorithmDES, StringComparison.InvariantCultureIgnoreCase))
            {
                return new CryptoDES();
            }

            if (algorithm.Equals(p_cryptoAlgorithmTwofish, StringComparison.InvariantCultureIgnoreCase))
            {
                return new CryptoTwofish();
            }

            // Returning null for the NON algorithm tells DoAllocate to skip the session-key
            // exchange and leave payload encryption off.
            return null;
        }

        /// <summary>
        /// Builds the key used only to decrypt the session key. Each of the first 17 bytes of the
        /// blank-padded system name is mapped through DataHelper.ByteToHexDigit, and every
        /// remaining position gets one fill value. For the 128-byte length used here, that is 17
        /// derived bytes followed by 111 fill bytes.
        /// </summary>
        private static byte[] GetCommonCryptoKey(int keyLen)
        {
            if (keyLen <= 0)
            {
                throw new ArgumentOutOfRangeException("keyLen", "Invalid key length.");
            }

            byte[] key = new byte[keyLen];

            // System name as hex digits, then filler up to the key length.
            int offset = 0;
            byte[] sysNameBytes = StringHelper.StringToBlankPaddedUTF8Bytes(SystemName, 18);
            // Both bounds are needed: 17 caps the name part even though 18 padded bytes are
            // produced, and keyLen stops a key shorter than 17 from overflowing.
            for (; offset < 17 && offset < keyLen; offset++)
            {
                key[offset] = (byte)DataHelper.ByteToHexDigit(sysNameBytes[offset]);
            }

            // The fill byte is computed once from a fixed input and repeated for the rest of the
            // key.
            byte fillByte = (byte)DataHelper.ByteToHexDigit(70);
            while (offset < keyLen)
            {
                key[offset++] = fillByte;
            }

            return key;
        }

        /// <summary>
        /// Allocate a socket, ie. connect.
        /// </summary>
        public void Allocate()
        {
            if (this.p_log != null &&
                this.p_log.IsLogging(LogLevel.Debug))
            {
                this.p_log.DoLog(LogLevel.Debug, "Bridge.Allocate", "Begin.");
            }

            try
            {
                // Refuses to open a second connection over a live one.
                this.CheckNotConnected();

                try
                {
                    // A failing step in DoAllocate can leave an open socket, so every exception
                    // closes it quietly first. Socket errors are then wrapped in
                    // ProductSpecificErrorException, while other errors, such as protocol or
                    // security exceptions, keep their type.
                    this.DoAllocate();
                }
                catch (SocketException e)
                {
                    this.Deallocate(true);
                    throw new ProductSpecificErrorException(
                        "Network communication failure upon establishing connection.", e);
                }
                catch
                {
                    this.Deallocate(true);
                    throw;
                }
            }
            catch (Exception e)
            {
                if (this.p_log != null &&
                    this.p_log.IsLogging(LogLevel.Debug))
                {
                    this.p_log.DoLog(LogLevel.Debug, "Bridge.Allocate", "Exception occurred.\n{0}", e);
                }

                throw;
            }

            if (this.p_log != null &&
                this.p_log.IsLogging(LogLevel.Debug))
            {
                this.p_log.DoLog(LogLevel.Debug, "Bridge.Allocate", "End.");
            }
        }

        private void DoAllocate()
        {
            // Allocate only gets here when not connected, but a socket that dropped can still be
            // held, so it is closed before a new one replaces it.
            if (this.p_socket != null)
            {
                this.p_socket.Close();

                if (this.p_log != null &&
                    this.p_log.IsLogging(LogLevel.Debug))
                {
                    this.p_log.DoLog(LogLevel.Debug, "Bridge.DoAllocate", "Existing socket closed.");
                }
            }

            // IPv4 TCP in every case, matching the UseIPV6 setter that rejects true.
            this.p_socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            if (this.p_tcpNoDelay)
            {
                this.p_socket.SetSocketOption(
                    SocketOptionLevel.Tcp, SocketOptionName.NoDelay, true);
            }

            if (this.p_tcpKeepAlive)
            {
                this.p_socket.SetSocketOption(
                    SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);
            }

            try
            {
                this.p_socket.Connect(this.p_tcpHostName, this.p_tcpPort);
            }
            catch (SocketException e)
            {
                // The field is cleared so Connected reports false; the caller's Deallocate then
                // finds no socket.
                this.p_socket = null;
                throw new ProductSpecificErrorException(
                    "Failed to connect to host.", e);
            }

            // Turns a socket that is still not connected after Connect into the same exception as
            // a failed Connect.
            if (this.p_socket.Connected == false)
            {
                this.p_socket = null;
                throw new ProductSpecificErrorException(
                    "Failed to connect to host.");
            }

            // Blocking mode makes DoSocketOperation throw on a zero-byte result instead of
            // entering its retry loop.
            this.p_socket.Blocking = true;

            if (this.p_log != null &&
                this.p_log.IsLogging(LogLevel.Debug))
            {
                this.p_log.DoLog(
                    LogLevel.Debug, "Bridge.DoAllocate", "Socket created, initialized and connected.");
            }

            // Send LOGON Request
            RequestHeader reqHdrMsg = new RequestHeader();
            // The user ID and password fields carry only blank placeholders; the real credentials
            // follow later in a LogOnData packet, and only their lengths are announced here.
            // Version 11 is also the lowest version accepted back from the server.
            reqHdrMsg.version = 11;
            reqHdrMsg.systemName = SystemName;
            reqHdrMsg.SetUserId("          ");
            reqHdrMsg.SetPassword("          ");
            reqHdrMsg.tpName = this.p_tpName;
            // The 4 + 16 adds up to the 20-byte DataHeader that SendData puts in front of the
            // first chunk; with MaxPacketSize 1024 this advertises 1044.
            reqHdrMsg.maxSize = (ushort)(4 + 16 + this.p_maxPacketSize);
            reqHdrMsg.encryptFlags = 0;
            reqHdrMsg.traceFlags = this.p_traceFlags;
            // The two lengths use different units: the user ID length counts UTF-8 bytes, and the
            // password length counts UTF-16 characters.
            reqHdrMsg.userIdLen = Encoding.UTF8.GetByteCount(this.p_userId);
            reqHdrMsg.passwordLen = this.p_password.Length;
            reqHdrMsg.securityEncryptSize = 0;
            reqHdrMsg.hostType = HostTypes.None;
            reqHdrMsg.hostVersion = 0;
            reqHdrMsg.codePage = 0;
            reqHdrMsg.errorCode = 0; // Spec: Set this field 0 when the LOGON is sent.
            // With p_useKerberos unable to become true, this sends LogOnTypes.None.
            reqHdrMsg.logOnType = this.p_useKerberos ? LogOnTypes.Kerberos : LogOnTypes.None;
            this.DoSendPacket(reqHdrMsg);

            // Receive LOGON Response.
            ResponseHeader rspHdrMsg = (ResponseHeader)this.DoReceivePacket(typeof(ResponseHeader));
            // Checked before the response code, so a reply of the wrong kind is reported as
            // invalid rather than interpreted.
            if (rspHdrMsg.id != "LOGON")
            {
                throw new ProductSpecificErrorException("Invalid response received.");
            }

            // Success continues only when Kerberos was not requested; Failure and Kerberos replies
            // always throw. Any other response value passes through the switch, and the logon
            // continues.
            switch (rspHdrMsg.response)
            {
                case AcceptType.Success:
                    if (this.p_useKerberos)
                    {
                        throw new SecurityNotValidException("The client is expecting Kerberos but the server is not.");
                    }

                    break;
                case AcceptType.Failure:
                    throw new ProductSpecificErrorException("Request to connect was not accepted.");
                case AcceptType.Kerberos:
                    if (this.p_useKerberos)
                    {
                        throw new ProductSpecificErrorException("Kerberos is not supported.");
                    }

                    throw new SecurityNotValidException("The server is expecting Kerberos but the client is not.");
            }

            // Checked only after the accept code, so a rejected logon is reported as such even
            // from an old server.
            if (rspHdrMsg.version < 11)
            {
                throw new ProductSpecificErrorException("Older server version is not supported.");
            }

            // Now, the header is confirmed to be the correct type of header.
            this.p_connectedCryptoOptions = rspHdrMsg.cryptoOptions;

            // Response
            Response responseMessage = new Response();
            // The received header is echoed back as the client's reply; only its response field is
            // changed, and only when the algorithm is not supported.
            responseMessage.header = rspHdrMsg;

            if (!IsCryptoAlgorithmSupported(rspHdrMsg.algorithm))
            {
                // The server is told about the rejection before the exception is raised; Allocate
                // then closes the socket.
                responseMessage.header.response = AcceptType.AlgorithmNotSupported;
                this.DoSendPacket(responseMessage);

                throw new ProductSpecificErrorException(
                    string.Format(
                    CultureInfo.InvariantCulture,
                    "Cryptographic algorithm {0} is not supported.",
                    rspHdrMsg.algorithm));
            }

            // Send response. 
            this.DoSendPacket(responseMessage);

            // Send logon details.
            LogOnData logOnDataMessage = this.GetLogOnUserIdPassword();

            // Initialize crypto.
            this.p_cryptographer = CreateCrypto(rspHdrMsg.algorithm);
            // Null means the NON algorithm: the logon data then goes out without this encryption
            // step, and p_connectedCryptoOptions keeps whatever the server reported.
            if (this.p_cryptographer != null)
            {
                if (this.p_log != null &&
                    this.p_log.IsLogging(LogLevel.Debug))
                {
                    this.p_log.DoLog(
                        LogLevel.Debug,
                        "Bridge.DoAllocate",
                        "Cryptographer ({0}) initialized.",
                        this.p_cryptographer.Name);
                }

                // Turning on the Encryption flag makes SendData and DoReceive encrypt and decrypt
                // every later data payload with this cryptographer.
                this.p_connectedCryptoOptions |= CryptoOptions.Encryption;

                // Spec: The client first receives a session key encrypted with a common key
                LogOnData sessionKeyInfo = (LogOnData)this.DoReceivePacket(typeof(LogOnData));

                // === Receive session key ===
                byte[] cryptoKey = GetCommonCryptoKey(p_cryptoKeyLen);
                // The block size is set to the same 128 used for the key length before any key is
                // installed.
                this.p_cryptographer.BlockSize = p_cryptoKeyLen;

                // Spec: Use common key for first use.
                //       The same key must be set again because it is later replaced by session key.
                if (this.p_cryptographer.Type == CryptoType.Twofish ||
                    this.p_cryptographer.Type == CryptoType.TwofishLC)
                {
                    // The Twofish types receive a quarter of the key array; for the 128-byte
                    // common key that is 32 bytes from offset 0. Other algorithms take the whole
                    // array.
                    this.p_cryptographer.SetKey(cryptoKey, 0, cryptoKey.Length / 4);
                }
                else
                {
                    this.p_cryptographer.SetKey(cryptoKey);
                }

                // Spec: Decrypt the session key.
                byte[] sessionKeyBytes = this.p_cryptographer.Decrypt(
                    sessionKeyInfo.content,
                    0,
                    (int)sessionKeyInfo.length / 8);

                // The session-key packet's length field is divided by 8 before decrypting, the
                // same scale the encrypted logon length is given below. A null result means the
                // session key could not be decrypted, and the connection is treated as corrupted.
                if (sessionKeyBytes == null)
                {
                    if (this.p_log != null &&
                        this.p_log.IsLogging(LogLevel.Debug))
                    {
                        this.p_log.DoLog(
                            LogLevel.Debug,
                            "Bridge.DoAllocate",
                            "Failed to decrypt session key.");
                    }

                    throw new CorruptedCommunicationException();
                }

                // Spec: Set up the crypto with sessionKey
                if (this.p_cryptographer.Type == CryptoType.Twofish ||
                    this.p_cryptographer.Type == CryptoType.TwofishLC)
                {
                    // The decrypted session key replaces the common key for the rest of the
                    // connection, again quartered for Twofish: a 64-byte session key would pass 16
                    // bytes.
                    this.p_cryptographer.SetKey(sessionKeyBytes, 0, sessionKeyBytes.Length / 4);
                }
                else
                {
                    this.p_cryptographer.SetKey(sessionKeyBytes);
                }

                // Spec: Encrypt logon detail with new context.
                byte[] encryptedLogOnDetails = this.p_cryptographer.Encrypt(
                    logOnDataMessage.content,
                    0,
                    544);

                // The 544 encrypted bytes cover the 512-byte password area and the 32-byte user ID
                // area. The result is padded back to the 1024-byte content size, and the length
                // field gets the encrypted byte count times 8; for example, 544 encrypted bytes
                // would be recorded as 4352.
                int encryptedLen = encryptedLogOnDetails.Length;
                Array.Resize(ref encryptedLogOnDetails, 1024);
                logOnDataMessage.content = encryptedLogOnDetails;
                logOnDataMessage.length = (uint)encryptedLen * 8;
            }

            // Send user ID and password
            this.DoSendPacket(logOnDataMessage);

            if (this.p_log != null &&
                this.p_log.IsLogging(LogLevel.Debug))
            {
                this.p_log.DoLog(LogLevel.Debug, "Bridge.DoAllocate", "Logon details sent.");
            }

            // Receive final response.
            // This point the client must wait for the response before continue process.
            // Spec: Client must not continue until confirmation.
            if (this.p_useKerberos)
            {
                // Spec: Sequrity Control Function with Kerberos is not supported.
                throw new NotImplementedException("Kerberos is not supported.");
            }

            // Read after the logon data is sent; the connection counts as established only when
            // this second LOGON header reports Success.
            responseMessage = (Response)this.DoReceivePacket(typeof(Response));
            if (responseMessage.header.id != "LOGON" ||
                responseMessage.header.response != AcceptType.Success)
            {
                throw new SecurityNotValidException("Log on failure.");
            }

            // Version and host details come from this final response and are exposed through
            // ProtocolVersion, HostType, HostVersion and HostCodePage.
            this.p_connectedVersion = responseMessage.header.version;

            this.p_connectedHostType = responseMessage.hostType;
            this.p_connectedHostVersion = responseMessage.hostVersion;
            this.p_connectedCodePage = responseMessage.codePage;

            if (this.p_log != null &&
                this.p_log.IsLogging(LogLevel.Debug))
            {
                this.p_log.DoLog(
                    LogLevel.Debug,
                    "Bridge.DoAllocate",
                    "Connection established: Connect(version={0}), Host(type=[{1}], version=0x{2:x}, codePage={3})",
                    this.p_connectedVersion,
                    this.p_connectedHostType,
                    this.p_connectedHostVersion,
                    this.p_connectedCodePage);
            }

            // Starts the conversation in Send state; a change to Send never flushes, so nothing is
            // transmitted here.
            this.ConversationState = ConversationState.Send;
        }

        /// <summary>
        /// Closes and drops the socket if there is one; with no socket it only logs. A
        /// SocketException from Close is ignored, so error paths that call this still raise their
        /// own exception.
        /// </summary>
        private void Deallocate(bool suppressLogging)
        {
            if (this.p_socket != null)
            {
                // Spec: Close local socket resource and memory block for communication partner.
                try
                {
                    this.p_socket.Close();
                }
                catch (SocketException)
                {
                }

                this.p_socket = null;

                if (!suppressLogging && this.p_log != null &&
                    this.p_log.IsLogging(LogLevel.Debug))
                {
                    this.p_log.DoLog(LogLevel.Debug, "Bridge.Deallocate", "Done. (Socket closed)");
                }
            }
            else
            {
                if (!suppressLogging && this.p_log != null &&
                    this.p_log.IsLogging(LogLevel.Debug))
                {
                    this.p_log.DoLog(LogLevel.Debug, "Bridge.Deallocate", "Done. (Socket already closed)");
                }
            }
        }

        /// <summary>
        /// De-allocate a socket, i.e. disconnect.
        /// </summary>
        public void Deallocate()
        {
            this.Deallocate(false);
        }

        /// <summary>
        /// Closes the connection and then always throws DeallocatedAbendException, carrying the
        /// message and inner exception when given. The catch only logs that exception and rethrows
        /// it, so this method never returns normally.
        /// </summary>
        private void DeallocateAbend(bool suppressLogging, string message, Exception innerException)
        {
            try
            {
                this.Deallocate(suppressLogging);

                if (message != null && innerException != null)
                {
                    throw new DeallocatedAbendException(message, innerException);
                }
                else if (message != null)
                {
                    throw new DeallocatedAbendException(message);
                }
                else
                {
                    throw new DeallocatedAbendException();
                }
            }
            catch (Exception e)
            {
                if (!suppressLogging && this.p_log != null &&
                    this.p_log.IsLogging(LogLevel.Debug))
                {
                    this.p_log.DoLog(
                        LogLevel.Debug,
                        "Bridge.DeallocateAbend",
                        "Exception occurred.\n{0}",
                        e);
                }

                throw;
            }
        }

        private void DeallocateAbend(string message, Exception innerException)
        {
            this.DeallocateAbend(false, message, innerException);
        }

        /// <summary>
        /// LUHPP transaction program name.
        /// Cannot change after connecting.
        /// </summary>
        public string TPName
        {
            get
            {
                return this.p_tpName;
            }

            set
            {
                // Like the other logon settings, the name is only sent when a connection is
                // opened, so it is refused while connected.
                this.CheckNotConnected();
                this.p_tpName = value;
                if (this.p_log != null &&
                    this.p_log.IsLogging(LogLevel.Debug))
                {
                    this.p_log.DoLog(
                        LogLevel.Debug,
                        "Bridge.TPName",
                        "TPName = \"{0}\"",
                        this.p_tpName);
                }
            }
        }

        /// <summary>
        /// User ID.
        /// Max 32 bytes.
        /// Multi-byte UTF-8 string.
        /// </summary>
        public string UserId
        {
            get
            {
                return this.p_userId;
            }

            set
            {
                this.CheckNotConnected();
                // The limit counts UTF-8 bytes, not characters, because the user ID fills a
                // 32-byte area at offset 512 of the logon content. For example, 11 three-byte
                // characters make 33 bytes and are rejected.
                if (Encoding.UTF8.GetByteCount(value) > 32)
                {
                    throw new ArgumentException(
                        string.Format(
                        CultureInfo.InvariantCulture,
                        "Used ID is longer than {0} characters.",
                        32));
                }

                this.p_userId = value;

                if (this.p_log != null &&
                    this.p_log.IsLogging(LogLevel.Debug))
                {
                    this.p_log.DoLog(LogLevel.Debug, "Bridge.UserId", "UserId = \"{0}\"", this.p_userId);
                }
            }
        }

        /// <summary>
        /// Password.
        /// Max 256 characters.
        /// Special rule: Every 2 bytes pair got flipped.
        /// i.e. A, B, 0xA, 0xB becomes 0xA, 0xB, A, B
        /// </summary>
        public string Password
        {
            // Readable only by this class and derived classes; outside code can set the password
            // but not read it back.
            protected get
            {
                return this.p_password;
            }

            set
            {
                this.CheckNotConnected();

                // A null value passes this check. The 256-character cap keeps the UTF-16 form at
                // no more than 512 bytes, the size of the password area.
                if (value != null && value.Length > 256)
                {
                    throw new ArgumentException(
                        string.Format(
                        CultureInfo.InvariantCulture,
                        "Password is longer than {0} characters.",
                        256));
                }

                this.p_password = value;

                if (this.p_log != null &&
                    this.p_log.IsLogging(LogLevel.Debug))
                {
                    this.p_log.DoLog(LogLevel.Debug, "Bridge.Password", "Password set.");
                }
            }
        }

        /// <summary>
        /// Type of the next send operation.
        /// </summary>
        public SendType SendType
        {
            get
            {
                return this.p_sendType;
            }

            set
            {
                // Only named enum values are accepted. Unlike the connection settings, this can
                // change at any time, and DoSend reads it on every call.
                if (!Enum.IsDefined(typeof(SendType), value))
                {
                    throw new ArgumentException("Invalid send type.");
                }

                this.p_sendType = value;

                if (this.p_log != null &&
                    this.p_log.IsLogging(LogLevel.Debug))
                {
                    this.p_log.DoLog(LogLevel.Debug, "Bridge.SendType", "SendType = {0}", this.p_sendType);
                }
            }
        }

        /// <summary>
        /// Type of the next receive operation.
        /// </summary>
        public ReceiveType ReceiveType
        {
            get
            {
                return this.p_receiveType;
            }

            set
            {
                // Can also change between calls; DoReceive reads it to choose between waiting for
                // whole packets and returning only what is already available.
                if (!Enum.IsDefined(typeof(ReceiveType), value))
                {
                    throw new ArgumentException("Invalid receive type.");
                }

                this.p_receiveType = value;

                if (this.p_log != null &&
                    this.p_log.IsLogging(LogLevel.Debug))
                {
                    this.p_log.DoLog(LogLevel.Debug, "Bridge.ReceiveType", "ReceiveType = {0}", this.p_receiveType);
                }
            }
        }

        /// <summary>
        /// Switching to Receive flushes every buffered block and marks the last one with the
        /// SendReceived flag or a separate turnaround, handing the turn to the partner. Outside
        /// Send state it throws ProgramStateCheckException.
        /// </summary>
        public void PrepareToReceive()
        {
            this.CheckConnected();

            if (this.p_conversationState != ConversationState.Send)
            {
                throw new ProgramStateCheckException("Not send state.");
            }

            this.ConversationState = ConversationState.Receive;
        }

        /// <summary>
        /// Appends a copy of the given range as a new block, growing the array of blocks by one per
        /// call; nothing is sent here.
        /// </summary>
        private void BufferSendData(byte[] data, int offset, int count)
        {
            if (this.p_bufferedSendData == null)
            {
                this.p_bufferedSendData = new byte[1][];
            }
            else
            {
                Array.Resize(ref this.p_bufferedSendData, this.p_bufferedSendData.Length + 1);
            }

            this.p_bufferedSendData[this.p_bufferedSendData.Length - 1] = new byte[count];
            Array.Copy(
                data,
                offset,
                this.p_bufferedSendData[this.p_bufferedSendData.Length - 1],
                0,
                count);

            if (this.p_log != null &&
                this.p_log.IsLogging(LogLevel.Debug))
            {
                this.p_log.DoLog(
                    LogLevel.Debug,
                    "Bridge.BufferSendData",
                    "Buffered Send Data:\n" + p_hexDumper.GetHexDump(this.p_bufferedSendData[this.p_bufferedSendData.Length - 1]));
            }
        }

        private void DoFlush()
        {
            // Needs at least two blocks because the newest block is always kept back, so that a
            // later flush for Receive can send it with the turnaround flag. With three buffered
            // blocks, two are sent and one remains.
            if (this.p_bufferedSendData != null && this.p_bufferedSendData.Length > 1)
            {
                int count = this.p_bufferedSendData.Length - 1;
                if (this.p_log != null &&
                    this.p_log.IsLogging(LogLevel.Debug))
                {
                    this.p_log.DoLog(
                        LogLevel.Debug,
                        "Bridge.DoFlush",
                        "Begin. ({0} {1} to send)",
                        count,
                        count > 1 ? "data packets" : "data packet");
                }

                // Runs only when there is something to send, so flushing an empty buffer while
                // disconnected does not throw.
                this.CheckConnected();

                int sentCount = 0;
                try
                {
                    for (int i = 0; i < count; i++)
                    {
                        this.SendData(this.p_bufferedSendData[i]);
                        sentCount++;
                    }
                }
                finally
                {
                    // Leave 1 packet to send later.
                    this.p_bufferedSendData = new byte[1][]
                    {
                        this.p_bufferedSendData[this.p_bufferedSendData.Length - 1]
                    };

                    // By this point the buffer holds only the last block, whether or not every
                    // earlier block was sent. A failure part-way leaves the unsent earlier blocks
                    // dropped, and the exception continues to the caller.
                    if (sentCount < count && this.p_log != null &&
                        this.p_log.IsLogging(LogLevel.Debug))
                    {
                        this.p_log.DoLog(
                            LogLevel.Debug,
                            "Bridge.DoFlush",
                            "{0} of {1} {2} sent.",
                            sentCount,
                            count,
                            sentCount > 1 ? "data packets" : "data packet");
                    }
                }

                if (this.p_log != null &&
                    this.p_log.IsLogging(LogLevel.Debug))
                {
                    this.p_log.DoLog(
                        LogLevel.Debug,
                        "Bridge.DoFlush",
                        "End. ({0} {1} sent)",
                        sentCount,
                        sentCount > 1 ? "data packets" : "data packet");
                }
            }
            else
            {
                if (this.p_log != null &&
                    this.p_log.IsLogging(LogLevel.Debug))
                {
                    this.p_log.DoLog(LogLevel.Debug, "Bridge.DoFlush", "No data to flush.");
                }
            }
        }

        /// <summary>
        /// Sends every buffered block and empties the buffer. Only the last block gets
        /// setSendReceived, so when called for Receive the turnaround follows all the data. A null
        /// buffer makes this a no-op, and the buffer is cleared in finally even if a send throws.
        /// </summary>
        private void DoFlushAll(bool setSendReceived)
        {
            if (this.p_bufferedSendData != null)
            {
                string caller = setSendReceived ? "Bridge.DoFlushForReceive" : "Bridge.DoFlushAll";
                int count = this.p_bufferedSendData.Length;

                if (this.p_log != null &&
                    this.p_log.IsLogging(LogLevel.Debug))
                {
                    this.p_log.DoLog(
                        LogLevel.Debug,
                        caller,
                        "Begin. ({0} {1} to send)",
                        count,
                        count > 1 ? "data packets" : "data packet");
                }

                this.CheckConnected();

                int sentCount = 0;
                try
                {
                    for (int i = 0; i < count - 1; i++)
                    {
                        this.SendData(this.p_bufferedSendData[i]);
                        sentCount++;
                    }

                    this.SendData(this.p_bufferedSendData[count - 1], setSendReceived);
                    sentCount++;
                }
                finally
                {
                    this.p_bufferedSendData = null;

                    if (sentCount < count && this.p_log != null &&
                        this.p_log.IsLogging(LogLevel.Debug))
                    {
                        this.p_log.DoLog(
                            LogLevel.Debug,
                            caller,
                            "{0} of {1} {2} sent.",
                            sentCount,
                            count,
                            sentCount > 1 ? "data packets" : "data packet");
                    }
                }

                if (this.p_log != null &&
                    this.p_log.IsLogging(LogLevel.Debug))
                {
                    this.p_log.DoLog(
                        LogLevel.Debug,
                        caller,
                        "End. ({0} {1} sent)",
                        sentCount,
                        sentCount > 1 ? "data packets" : "data packet");
                }
            }
        }

        private void DoFlushAll()
        {
            this.DoFlushAll(false);
        }

        private void DoFlushForReceive()
        {
            this.DoFlushAll(true);
        }

        /// <summary>
        /// Acts only in Send state and keeps the newest block buffered; all blocks go out only on a
        /// change to Receive or through DoFlushAll in DoSend.
        /// </summary>
        public void Flush()
        {
            if (this.p_conversationState == ConversationState.Send)
            {
                this.DoFlush();
            }
        }

        /// <summary>
        /// A DataHeader built with 0 and carrying only the SendReceived flag is the standalone
        /// turnaround. SendData sends it when the last payload spans more than one chunk and so
        /// cannot carry the flag in its own header.
        /// </summary>
        private void DoSendTurnaround()
        {
            DataHeader dataMessage = new DataHeader(0);
            dataMessage.flags = CommunicationFlags.SendReceived;
            this.DoSendPacket(dataMessage);
        }

        /// <summary>
        /// 1. Data message header
        /// 2. Data
        /// 3. No data turnaround
        /// </summary>
        private void SendData(byte[] data, int offset, int count, bool setSendReceived)
        {
            // origLength keeps the caller's byte count for the header's dataLen, while length
            // becomes the size actually sent after compression and encryption.
            int origLength = count;
            int length = count;

            // Compression comes before encryption; DoReceive undoes them in the opposite order.
            if ((this.p_connectedCryptoOptions & CryptoOptions.Compression) != 0)
            {
                // Compress
                data = SimpleCompressor.Compress(data, offset, count);
                offset = 0;
                length = data.Length;
            }

            if ((this.p_connectedCryptoOptions & CryptoOptions.Encryption) != 0)
            {
                if (this.p_cryptographer == null)
                {
                    throw new ProductSpecificErrorException("Cryptographer is missing.");
                }

                // Encrypt
                this.p_cryptographer.UpdateCipher();
                // UpdateCipher runs before every encrypted payload here, just as it runs before
                // every decrypted payload in DoReceive.
                data = this.p_cryptographer.Encrypt(data, 0, length);
                offset = 0;
                length = data.Length;
            }

            // remainingLength is the end index of the range, not a count. With MaxPacketSize 1024
            // and 2500 bytes at offset 0, the first pass sends the 20-byte header plus 1024 bytes,
            // and the next two send 1024 and 452 bytes without a header.
            int remainingLength = offset + length;
            int remainingOffset = offset;
            while (remainingOffset < remainingLength)
            {
                int len = remainingLength - remainingOffset;
                if (len > this.p_maxPacketSize)
                {
                    len = this.p_maxPacketSize;
                }

                // Send data message header with first packet.
                if (remainingOffset == offset)
                {
                    byte[] tosend = new byte[20 + len];

                    DataHeader dataMessage = new DataHeader(0);
                    dataMessage.dataLen = origLength;
                    // compressedLen is filled whenever any crypto option is set; the receiver
                    // reads compressedLen bytes whenever it is non-zero.
                    dataMessage.compressedLen = (int)this.p_connectedCryptoOptions != 0 ? length : 0;
                    // The flag can go in the header only when the whole payload fits in this first
                    // chunk; longer payloads get a separate turnaround after the last chunk
                    // instead.
                    if (setSendReceived && length <= this.p_maxPacketSize)
                    {
                        dataMessage.flags = CommunicationFlags.SendReceived;
                    }

                    // The header takes the first 20 bytes of one buffer with the first chunk, so
                    // both go out in a single socket send.
                    Array.Copy(DataHelper.StructureToBytes(dataMessage), tosend, 20);
                    Array.Copy(data, remainingOffset, tosend, 20, len);
                    this.DoSendData(tosend);
                }
                else
                {
                    // Send following packets without header.
                    this.DoSendData(data, remainingOffset, len);
                }

                // Stepping by the full packet size is exact for every chunk but the last, after
                // which the offset passes the end and the loop stops.
                remainingOffset += this.p_maxPacketSize;
            }

            // Send no data turnaround
            if (setSendReceived && length > this.p_maxPacketSize)
            {
                this.DoSendTurnaround();
            }
        }

        private void SendData(byte[] data, bool setSendReceived)
        {
            this.SendData(data, 0, data.Length, setSendReceived);
        }

        private void SendData(byte[] data)
        {
            this.SendData(data, 0, data.Length, false);
        }

        private void DoSend(byte[] data, int offset, int count)
        {
            // Sends or buffers one block according to SendType; a block over 32767 bytes is
            // rejected before any state changes.
            if (count > 32767)
            {
                throw new ArgumentException(
                    string.Format(
                    CultureInfo.InvariantCulture,
                    "Sending too much data. Maximum allowed is {0} bytes.",
                    32767));
            }

            if (this.p_conversationState == ConversationState.Receive)
            {
                // Spec: If receive for this turn is in progress, error and discard the data.
                if (this.WaitForTurnaround() == false)
                {
                    throw new ProgramStateCheckException();
                }

                // Spec: Else, this is the first send.
                this.ConversationState = ConversationState.Send;
            }

            // Spec: Send what will be sent later. Later, send the last data.
            // Add a packet of data to the buffer (for later transmission).
            // The buffer can store one block of data.
            // The actual transmission is done by execution of send following PREPARE_FOR_SEND.
            // If the value of <send_type> is 0, this function is equivalent to CMSEND.
            // If <send_type> is not 0:
            // If the buffer already contains a block of data, send all of the data in the buffer, and add the new block of data to the buffer.
            if (this.p_sendType == SendType.BufferData)
            {
                // BufferData only appends; the block waits for a later flush.
                this.BufferSendData(data, offset, count);
            }
            else
            {
                // Spec: Not sure if IBM really implemented it this way.
                // Send ALL buffered data, store specified data to the buffer.
                this.DoFlushAll();
                // Every other send type first sends all earlier blocks and then holds the new
                // block back, so after this step exactly one block is buffered.
                this.BufferSendData(data, offset, count);
            }

            // Moving to Receive flushes that held block with the turnaround flag.
            if (this.p_sendType == SendType.SendAndPrepareToReceive)
            {
                // The conversation state to Receive might cause exception, but optimal order?
                this.ConversationState = ConversationState.Receive;
            }
            else if (this.p_sendType == SendType.SendAndDeallocate)
            {
                // Sending the data while deallocating the connection risks the chance of data discarded.
                // Send ALL buffered data BEFORE deallocating and sending.
                this.DoFlushAll();
                // Deallocate comes after the flush, so the held block is sent before the socket
                // closes.
                this.Deallocate();
            }
        }

        public void Send(byte[] data, int offset, int count)
        {
            if (this.p_log != null &&
                this.p_log.IsLogging(LogLevel.Debug))
            {
                this.p_log.DoLog(LogLevel.Debug, "Bridge.Send", "Begin. ({0} {1})", count, count > 1 ? "bytes" : "byte");
            }

            // Connection and range are checked before anything is buffered or sent.
            this.CheckConnected();
            DataHelper.CheckBytesRange(data, offset, count);

            // Hack: Compliant with others.
            try
            {
                this.DoSend(data, offset, count);
            }
            catch (SocketException e)
            {
                // A network failure closes the connection and surfaces as
                // DeallocatedAbendException; DeallocateAbend always throws, so the End log line is
                // not reached in that case.
                this.DeallocateAbend("Network communication failure upon sending data.", e);
            }

            if (this.p_log != null &&
                this.p_log.IsLogging(LogLevel.Debug))
            {
                this.p_log.DoLog(LogLevel.Debug, "Bridge.Send", "End. ({0} {1})", count, count > 1 ? "bytes" : "byte");
            }
        }

        public void Send(byte[] data)
        {
            if (this.p_log != null &&
                this.p_log.IsLogging(LogLevel.Debug))
            {
                // This null check only guards the log line; a null array still reaches the
                // ArgumentNullException below, after CheckConnected.
                int count = (data == null) ? 0 : data.Length;
                this.p_log.DoLog(LogLevel.Debug, "Bridge.Send", "Begin. ({0} {1})", count, count > 1 ? "bytes" : "byte");
            }

            this.CheckConnected();

            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            // Hack: Compliant with others.
            try
            {
                this.DoSend(data, 0, data.Length);
            }
            catch (SocketException e)
            {
                this.DeallocateAbend("Network communication failure upon sending data.", e);
            }

            if (this.p_log != null &&
                this.p_log.IsLogging(LogLevel.Debug))
            {
                int count = (data == null) ? 0 : data.Length;
                this.p_log.DoLog(LogLevel.Debug, "Bridge.Send", "End. ({0} {1})", count, count > 1 ? "bytes" : "byte");
            }
        }

        /// <summary>
        /// Looks for a no-data turnaround without blocking. It reads from the socket only when the
        /// bytes already available can complete a 20-byte header, and then takes all of them. A
        /// turnaround header is consumed and true returned, and any other header is left unread.
        /// </summary>
        private bool CheckTurnaround()
        {
            // See if 20 bytes arrived. If not, check try reading 20 bytes.
            if (this.p_receiveBuffer.RemainingRead < 20)
            {
                // For example, with 8 bytes buffered, 12 more are needed; if 30 are available all
                // 30 are read, and if only 5 are available nothing is read.
                int length = 20 - this.p_receiveBuffer.RemainingRead;

                // Spec: Receive if any amount of data available to prevent blocking.
                if (length <= this.p_socket.Available)
                {
                    length = this.p_socket.Available;
                    this.p_receiveBuffer.Receive(this.p_socket, length);
                }
            }

            // Check turnaround if 20 bytes arrived.
            if (this.p_receiveBuffer.RemainingRead >= 20)
            {
                if (((DataHeader)DataHelper.BytesToStructure(
                    this.p_receiveBuffer.Data, this.p_receiveBuffer.ReadIndex, typeof(DataHeader))).
                    IsNoDataTurnaround)
                {
                    this.p_receiveBuffer.HaveRead(20);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Spec:
        /// - Set blocking within receiving.
        /// p_receiveBuffer = buffered
        /// dataHdr         = 0000 -> buffered
        /// dataHdr         = FFFF -> error
        /// dataHdr         = other-> wait if remaining data RemainingRead length < dataHdr
        /// return
        /// </summary>
        private ReceiveResult DoReceive()
        {
            int length;

            if (this.p_receiveBuffer.RemainingRead < 20)
            {
                length = 0;
                // In ReceiveImmediate mode nothing blocks: if the buffered and available bytes
                // together cannot form a header, the call reports no data and keeps what was
                // buffered. The other mode blocks for exactly the missing header bytes.
                if (this.p_receiveType == ReceiveType.ReceiveImmediate)
                {
                    if (this.p_receiveBuffer.RemainingRead + this.p_socket.Available < 20)
                    {
                        // ## Receive NOTHING ##
                        return new ReceiveResult(null, DataReceived.NoDataReceived);
                    }
                    else
                    {
                        // Reads all available bytes, which may include the payload and later
                        // packets; the extra bytes stay in p_receiveBuffer for later calls.
                        length = this.p_socket.Available;
                    }
                }
                else
                {
                    length = 20 - this.p_receiveBuffer.RemainingRead;
                }

                this.p_receiveBuffer.Receive(this.p_socket, length);
            }

            // The header is parsed at ReadIndex but not consumed yet, so an immediate receive that
            // cannot finish leaves it in place for the next call.
            DataHeader dataHdrMsg = (DataHeader)DataHelper.BytesToStructure(
                this.p_receiveBuffer.Data, this.p_receiveBuffer.ReadIndex, typeof(DataHeader));

            if (dataHdrMsg.IsNoDataTurnaround)
            {
                // ## Think this as RECEIVE RESULT of NO DATA AND TURNAROUND ##
                this.p_receiveBuffer.HaveRead(20);

                // A no-data turnaround hands the turn back: the state becomes Send, and the result
                // carries RequestToSend.
                this.ConversationState = ConversationState.Send;

                return new ReceiveResult(
                    null, DataReceived.NoDataReceived, StatusReceived.RequestToSend);
            }
            else if (!dataHdrMsg.IsValid)
            {
                throw new CorruptedCommunicationException();
            }

            // Number of data to receive = max size of receive packet or full data length.
            int dataLength = dataHdrMsg.compressedLen == 0 ? dataHdrMsg.dataLen : dataHdrMsg.compressedLen;

            // A header with dataLen 100 and compressedLen 0 needs 120 bytes in total; with only
            // the 20 header bytes buffered, a waiting receive reads exactly 100 more.
            if (this.p_receiveBuffer.RemainingRead < 20 + dataLength)
            {
                // Spec: Receive all that are avaliable if ReceiveType is ReceiveImmediate.
                //       Otherwise, wait.
                if (this.p_receiveType == ReceiveType.ReceiveImmediate)
                {
                    length = this.p_socket.Available;
                }
                else
                {
                    length = 20 + dataLength - this.p_receiveBuffer.RemainingRead;
                }

                this.p_receiveBuffer.Receive(this.p_socket, length);
            }

            // An immediate receive that still lacks part of the payload reports no data; the
            // partial packet stays buffered and is completed by a later call.
            if (this.p_receiveType == ReceiveType.ReceiveImmediate &&
                this.p_receiveBuffer.RemainingRead < 20 + dataLength)
            {
                // ## Receive NOTHING ##
                return new ReceiveResult(null, DataReceived.NoDataReceived);
            }

            // Header and payload are consumed only once the whole packet is present.
            this.p_receiveBuffer.HaveRead(20);

            byte[] data = this.p_receiveBuffer.Read(dataLength);
            // When compressedLen is non-zero, dataLength is the compressed and encrypted size, so
            // decryption and decompression work on that form.
            if ((this.p_connectedCryptoOptions & CryptoOptions.Encryption) != 0)
            {
                if (this.p_cryptographer == null)
                {
                    throw new ProductSpecificErrorException("Cryptographer is missing.");
                }

                this.p_cryptographer.UpdateCipher();
                data = this.p_cryptographer.Decrypt(data);
            }

            if ((this.p_connectedCryptoOptions & CryptoOptions.Compression) != 0)
            {
                // Decompression is given dataLen, the original size the sender put in the header.
                data = SimpleCompressor.Decompress(data, dataHdrMsg.dataLen);
            }

            // The turnaround can come as a flag on this data header or as a separate no-data
            // turnaround right behind it, which CheckTurnaround consumes if it has already
            // arrived.
            StatusReceived statusReceived = dataHdrMsg.IsTurnaround ? StatusReceived.RequestToSend : StatusReceived.NoStatus;
            if (statusReceived == StatusReceived.NoStatus && this.CheckTurnaround())
            {
                statusReceived = StatusReceived.RequestToSend;
            }

            if (statusReceived == StatusReceived.RequestToSend)
            {
                this.ConversationState = ConversationState.Send;
            }

            // ## Receive DATA ##
            return new ReceiveResult(
                data, DataReceived.CompleteDataReceived, statusReceived);
        }

        public ReceiveResult Receive()
        {
            if (this.p_log != null &&
                this.p_log.IsLogging(LogLevel.Debug))
            {
                this.p_log.DoLog(LogLevel.Debug, "Bridge.Receive", "Begin.");
            }

            ReceiveResult result = null;
            this.CheckConnected();
            try
            {
                // Entering Receive first flushes all buffered sends with a turnaround, so the
                // partner gets the turn before this side waits for its reply.
                this.ConversationState = ConversationState.Receive;
                result = this.DoReceive();
            }
            catch (SocketException e)
            {
                // Network failures close the connection and throw DeallocatedAbendException; other
                // exceptions from DoReceive pass through unchanged.
                this.DeallocateAbend("Network communication failure upon receiving data.", e);
            }

            if (this.p_log != null &&
                this.p_log.IsLogging(LogLevel.Debug))
            {
                // result is set here, because the only caught path, DeallocateAbend, always
                // throws.
                string extraLF = result.Data != null ? "\nReceive Data:\n" : "";
                string hexDump = result.Data != null ? p_hexDumper.GetHexDump(result.Data) : "";
                this.p_log.DoLog(LogLevel.Debug, "Bridge.Receive", "End.\n{0}{1}{2}", result, extraLF, hexDump);
            }

            return result;
        }

        /// <summary>
        /// Number of retries to wait for turnaround (=request to send).
        /// </summary>
        public int TurnaroundRetries
        {
            get
            {
                return this.p_turnaroundRetries;
            }

            set
            {
                // Not range-checked. WaitForTurnaround makes this value plus one attempts; with
                // the defaults of 10 retries and 1000 ms that is 11 checks and up to about 10
                // seconds of sleeping, while 0 gives one check without sleeping.
                this.p_turnaroundRetries = value;
                if (this.p_log != null &&
                    this.p_log.IsLogging(LogLevel.Debug))
                {
                    this.p_log.DoLog(
                        LogLevel.Debug,
                        "Bridge.TurnaroundRetries",
                        "TurnaroundRetries = {0}",
                        this.p_turnaroundRetries);
                }
            }
        }

        /// <summary>
        /// Delay between turnaround retries (in millisecond).
        /// </summary>
        public int TurnaroundRetryDelay
        {
            get
            {
                return this.p_turnaroundRetryDelay;
            }

            set
            {
                this.p_turnaroundRetryDelay = value;
                if (this.p_log != null &&
                    this.p_log.IsLogging(LogLevel.Debug))
                {
                    this.p_log.DoLog(
                        LogLevel.Debug,
                        "Bridge.TurnaroundRetryDelay",
                        "TurnaroundRetryDelay = {0}",
                        this.p_turnaroundRetryDelay);
                }
            }
        }

        /// <summary>
        /// Block while waiting for turnaround (=request to send).
        /// Called internally before sending in receive state.
        /// </summary>
        /// <returns>True if it had a turnaround.</returns>
        /// <exception cref="CorruptedCommunicationException">Data arrived instead of a turnaround.</exception>
        /// <exception cref="SocketException"></exception>
        /// <exception cref="ObjectDisposedException"></exception>
        private bool WaitForTurnaround()
        {
            if (this.p_log != null &&
                this.p_log.IsLogging(LogLevel.Debug))
            {
                this.p_log.DoLog(LogLevel.Debug, "Bridge.WaitForTurnaround", "Begin.");
            }

            bool turnaround = false;

            // Each attempt first tries CheckTurnaround; if a full header is present but is not a
            // no-data turnaround, that header decides the outcome at once.
            for (int retryCount = 0; retryCount < this.p_turnaroundRetries + 1; retryCount++)
            {
                // Case [1]: A no data turnaround arrived.
                if (this.CheckTurnaround())
                {
                    turnaround = true;
                    break;
                }

                // Case [2]: Check turnaround if at least 20 bytes arrived.
                if (this.p_receiveBuffer.RemainingRead >= 20)
                {
                    DataHeader dataMsg = (DataHeader)DataHelper.BytesToStructure(
                        this.p_receiveBuffer.Data,
                        this.p_receiveBuffer.ReadIndex,
                        typeof(DataHeader));

                    // A data header flagged as turnaround also ends the wait, but only its 20
                    // header bytes are consumed here.
                    if (dataMsg.IsTurnaround)
                    {
                        // Case [3]: If a turnaround message found, done.
                        this.p_receiveBuffer.HaveRead(20);
                        turnaround = true;
                        break;
                    }
                    else if (dataMsg.IsValid)
                    {
                        // Spec: Data arrived instead of a turnaround.
                        throw new CorruptedCommunicationException();
                    }
                    else
                    {
                        // Spec: If neither turnaround nor remaining data length, fault.
                        throw new CorruptedCommunicationException();
                    }
                }

                // Case [4]: Wait a little while before trying again.
                // Exit the loop if last retry.
                if (retryCount < this.p_turnaroundRetries)
                {
                    if (this.p_log != null &&
                        this.p_log.IsLogging(LogLevel.Debug))
                    {
                        this.p_log.DoLog(
                            LogLevel.Debug,
                            "Bridge.WaitForTurnaround",
                            "Retry {0} of {1}. Wait for {2} ms.",
                            retryCount + 1,
                            this.p_turnaroundRetries,
                            this.p_turnaroundRetryDelay);
                    }

                    // No sleep follows the last attempt, so the method returns false as soon as
                    // the final check fails.
                    Thread.Sleep(this.p_turnaroundRetryDelay);
                }
            }

            if (this.p_log != null &&
                this.p_log.IsLogging(LogLevel.Debug))
            {
                this.p_log.DoLog(
                    LogLevel.Debug, "Bridge.WaitForTurnaround", "End. (haveTurnaround={0})", turnaround);
            }

            // A false result makes DoSend throw ProgramStateCheckException.
            return turnaround;
        }

        public int ProtocolVersion
        {
            get
            {
                // These values come from the final LOGON response and are readable only while
                // connected; after a disconnect they throw NotConnectedException even though the
                // fields keep their values.
                this.CheckConnected();
                return this.p_connectedVersion;
            }
        }

        public HostTypes HostType
        {
            get
            {
                this.CheckConnected();
                return this.p_connectedHostType;
            }
        }

        public int HostVersion
        {
            get
            {
                this.CheckConnected();
                return (int)this.p_connectedHostVersion;
            }
        }

        public int HostCodePage
        {
            get
            {
                this.CheckConnected();
                return (int)this.p_connectedCodePage;
            }
        }

        #endregion
    }
}
