namespace LorvaVel
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Net;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Base communications class for sending and receiving records using a Comms Transport Layer
    /// </summary>
    class XCom
    {
        /// <summary>
        /// Read cursor into m_InBuffer. Bytes before it have already been consumed, and bytes from
        /// it up to m_BytesInBuffer are still pending.
        /// </summary>
        private int m_InBufferNextPos;

        private int m_BytesInBuffer;

        private byte[] m_InBuffer;

        /// <summary>
        /// Count of bytes queued in m_OutBuffer. It is reset to 0 only after SendBuffer has sent
        /// everything.
        /// </summary>
        private int m_BytesOutBuffer;

        private byte[] m_OutBuffer;

        private string m_TempDirectory;

        private Bridge m_CommsBridge;

        private string m_CommsId;

        private List<XComRecordTextMessage> m_ServerMessages;

        private MultilingualString m_Strings;

        private Logger m_Log;

        /// <summary>Constructor for XCom class</summary>
        /// 
        /// <param name="tcpHostName">Host name to connect to</param>
        /// 
        /// <param name="tcpPort">TCP port to connect to</param>
        /// 
        /// <param name="tcpNoDelay">TCP NoDelay setting for the socket</param>
        /// 
        /// <param name="tcpKeepAlive">TCP KeepAlive setting for the socket</param>
        /// 
        /// <param name="strings">An instance of the MultilingualString class initialised with strings from the database</param>
        /// 
        /// <param name="log">An instance of the Logger class used to perform logging</param>
        public XCom(string tcpHostName, int tcpPort, [MarshalAs(UnmanagedType.U1)] bool tcpNoDelay, [MarshalAs(UnmanagedType.U1)] bool tcpKeepAlive, MultilingualString strings, Logger log)
        {
            m_Strings = strings;
            m_Log = log;
            m_CommsBridge = new Bridge(tcpHostName, tcpPort, tcpNoDelay, tcpKeepAlive, false, false, log);
            m_BytesInBuffer = 0;
            m_InBufferNextPos = 0;
            // Both buffers are 85000 bytes, a limit that SendRecord and ReceiveRecord check
            // against directly; changing the size means changing those checks too.
            m_InBuffer = new byte[85000];
            m_BytesOutBuffer = 0;
            m_OutBuffer = new byte[85000];
            try
            {
                string configuredDirectory = Environment.GetEnvironmentVariable("LOPENTEMPDIR");
                m_TempDirectory = configuredDirectory;
                if (string.IsNullOrEmpty(configuredDirectory))
                {
                    string systemTempDirectory = Environment.GetEnvironmentVariable("TEMP");
                    m_TempDirectory = systemTempDirectory;
                    if (string.IsNullOrEmpty(systemTempDirectory))
                    {
                        m_TempDirectory = Environment.CurrentDirectory;
                    }
                }
                // A per-process subfolder keeps concurrent processes apart. Only the path is built
                // here, and nothing creates the directory.
                m_TempDirectory = Path.Combine(m_TempDirectory, string.Format("{0}", Process.GetCurrentProcess().Id));
            }
            catch (System.Security.SecurityException ex)
            {
                object[] errorArgs = new object[] { ex.GetType().Name, ex.Message };
                log.Log(LogLevel.Error, "LorvaVel::XCom::XCom", "Failed to create temporary directory: {0}: {1}", errorArgs);
            }
            m_ServerMessages = new List<XComRecordTextMessage>();
        }

        /// <summary>List of text message records received from remote server</summary>
        public List<XComRecordTextMessage> Messages
        {
            get
            {
                return m_ServerMessages;
            }
        }

        /// <summary>Location of temporary directory used for communications</summary>
        public string TempDirectory
        {
            get
            {
                return m_TempDirectory;
            }
        }

        /// <summary>Value showing whether we are connected to the remote server</summary>
        public bool Connected
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return m_CommsBridge.Connected;
            }
        }

        /// <summary>Function called to find out if connection to TCP server is still active</summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool CheckPhysicazenraVexion()
        {
            return m_CommsBridge.CheckPhysicazenraVexion();
        }

        /// <summary>
        /// Sets up a communications session with the given context
        /// </summary>
        /// 
        /// <param name="rpgServer">Value indicating whether this is a session with an RPG server</param>
        /// 
        /// <param name="useKerberos">Value indicating whether to use Kerberos Authentication for this session</param>
        /// 
        /// <param name="user">User name to use to log connection (if not using Kerberos)</param>
        /// 
        /// <param name="password">Password used to log in (if not using Kerberos)</param>
        /// 
        /// <param name="allowUppercasing">Value indicating whether to allow uppercasing of user name (if not using Kerberos)</param>
        public void AllocateCommsSession([MarshalAs(UnmanagedType.U1)] bool rpgServer, [MarshalAs(UnmanagedType.U1)] bool useKerberos, string user, string password, [MarshalAs(UnmanagedType.U1)] bool allowUppercasing)
        {
            object[] startArgs = new object[0];
            m_Log.Log(LogLevel.Debug, "LorvaVel::XCom::AllocateCommsSession", "Started", startArgs);
            // The user name is uppercased only for RPG servers, and only when allowed.
            if (allowUppercasing && rpgServer)
            {
                user = user.ToUpper();
            }
            m_CommsBridge.UseKerberos = useKerberos;
            if (rpgServer)
            {
                m_CommsBridge.TPName = "LXXP0010";
            }
            else
            {
                m_CommsBridge.TPName = "LXXP0100";
            }
            // With Kerberos, no credentials are passed to the bridge.
            if (!useKerberos)
            {
                m_CommsBridge.UserId = user;
                m_CommsBridge.Password = password;
            }
            // The send and receive modes are set after Allocate, and the bridge is flushed before
            // any records are queued.
            m_CommsBridge.Allocate();
            m_CommsBridge.SendType = LorvaVel.ZenraVex.SendType.BufferData;
            m_CommsBridge.ReceiveType = LorvaVel.ZenraVex.ReceiveType.ReceiveAndWait;
            m_CommsBridge.Flush();
            object[] endArgs = new object[0];
            m_Log.Log(LogLevel.Debug, "LorvaVel::XCom::AllocateCommsSession", "Ended", endArgs);
        }

        /// <summary>Determines the ConnectionType based on the properties of the ZenraVex instance</summary>
        /// <returns> The ConnectionType - an enum defining where the local and remote servers reside</returns>
        public ConnectionType SetClientType([MarshalAs(UnmanagedType.U1)] bool rpgServer)
        {
            object[] startArgs = new object[0];
            m_Log.Log(LogLevel.Debug, "LorvaVel::XCom::SetClientType", "Started", startArgs);
            ConnectionType connectionType;
            if (rpgServer)
            {
                connectionType = ConnectionType.ClientToOS400;
            }
            else if ((m_CommsBridge.HostType & LorvaVel.ZenraVex.HostTypes.ISeries) != 0)
            {
                connectionType = ConnectionType.ClientToVL400;
            }
            else
            {
                connectionType = ConnectionType.ClientToOther;
            }
            object[] endArgs = new object[] { connectionType };
            m_Log.Log(LogLevel.Debug, "LorvaVel::XCom::SetClientType", "Ended (ConnectionType={0})", endArgs);
            return connectionType;
        }

        /// <summary>Called to send an XComRecord, which is added to a buffer</summary>
        /// <remarks>SendBuffer() must be called before a record will be sent</remarks>
        /// 
        /// <param name="connected">Value indicating whether connection is open to remote server</param>
        /// <param name="record">The XComRecord to send to the remote server</param>
        /// <returns>Value indicating whether the send was successful</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool SendRecord([MarshalAs(UnmanagedType.U1)] bool connected, XComRecord record)
        {
            object[] startArgs = new object[0];
            m_Log.Log(LogLevel.Debug, "LorvaVel::XCom::SendRecord", "Started", startArgs);
            if (!connected)
            {
                throw new XComNoConnectionException(m_Strings);
            }
            // The length must fit the 2-byte header. A length of 0, as in an unconnected
            // XComRecordCallFunction, is rejected as fatal.
            if (record.Length >= 1 && record.Length <= 65535)
            {
                // Queued data is flushed first, so a record is never split across two SendBuffer
                // calls. A record is copied without being sent; SendBuffer or SendTransaction must
                // follow.
                if ((record.Length + m_BytesOutBuffer) > 85000)
                {
                    SendBuffer();
                }
                Array.Copy(record.Buffer, 0, m_OutBuffer, m_BytesOutBuffer, record.Length);
                int bytesOutBuffer = m_BytesOutBuffer + record.Length;
                m_BytesOutBuffer = bytesOutBuffer;
                object[] endArgs = new object[] { bytesOutBuffer };
                m_Log.Log(LogLevel.Debug, "LorvaVel::XCom::SendRecord", "Ended BytesOutBuffer={0}", endArgs);
                return true;
            }
            throw new XComFatalException(m_Strings.MString(4));
        }

        /// <summary>Called to send a transaction record to the server</summary>
        /// <remarks>The record is added to the buffer and the buffer is sent immediately</remarks>
        /// 
        /// <param name="connected">Value indicating whether connection is open to remote server</param>
        /// 
        /// <param name="connectionType">An enum defining where the local and remote servers reside</param>
        /// 
        /// <param name="dataConversion">XComDataConversion instance containing tables for locale specific data conversion</param>
        public void SendTransaction([MarshalAs(UnmanagedType.U1)]bool connected, ConnectionType connectionType, XComDataConversion dataConversion)
        {
            object[] startArgs = new object[] { };
            m_Log.Log(LogLevel.Debug, "LorvaVel::XCom::SendTransaction", "Started", startArgs);
            if (!connected)
            {
                throw new XComNoConnectionException(m_Strings);
            }
            // The transaction marker is a header-only record of type 5 and length 3. It is queued
            // and then sent together with everything buffered before it.
            XComRecord transactionRecord = new XComRecord(5, 3, m_Strings, m_Log);
            transactionRecord.BufferRecord(connected, connectionType, dataConversion);
            SendRecord(connected, transactionRecord);
            SendBuffer();
            object[] endArgs = new object[0];
            m_Log.Log(LogLevel.Debug, "LorvaVel::XCom::SendTransaction", "Ended", endArgs);
        }

        /// <summary>Called to receive an XComRecord (and/or just Peek that it exists)</summary>
        /// 
        /// <param name="connected">Value indicating whether connection is open to remote server</param>
        /// 
        /// <param name="peek">Value indicating whether to just check for availability of record</param>
        /// 
        /// <param name="record">XComRecord instance to receive record from remote server</param>
        /// 
        /// <returns>Returns byte containing the value of the next record available</returns>
        public byte ReceiveRecord([MarshalAs(UnmanagedType.U1)] bool connected, [MarshalAs(UnmanagedType.U1)] bool peek, XComRecord record)
        {
            byte nextRecord = 0;
            object[] startArgs = new object[] { peek };
            m_Log.Log(LogLevel.Debug, "LorvaVel::XCom::ReceiveRecord", "Started - ( Peek={0} )", startArgs);
            if (!connected)
            {
                throw new XComNoConnectionException(m_Strings);
            }
            while (true)
            {
                int bytesInBuffer = m_BytesInBuffer;
                int nextPos = m_InBufferNextPos;
                int remaining = bytesInBuffer - nextPos;
                // A refill is needed when fewer than 3 header bytes remain, or when the next
                // record is incomplete. The length is read only after the 3-byte check, so it
                // never reads beyond the valid data.
                if (remaining < 3 || nextPos + XComRecord.GetReceivedRecordLength(m_InBuffer, nextPos) > bytesInBuffer)
                {
                    if (remaining > 0)
                    {
                        // Unconsumed bytes are moved to the start so the refill lands after them.
                        // When nextPos is already 0, the bytes stay where they are.
                        if (nextPos > 0)
                        {
                            Array.ConstrainedCopy(m_InBuffer, nextPos, m_InBuffer, 0, remaining);
                            m_BytesInBuffer = remaining;
                        }
                    }
                    else
                    {
                        m_BytesInBuffer = 0;
                    }
                    m_InBufferNextPos = 0;
                    int bytesReceived;
                    try
                    {
                        // Each refill asks for at most 4096 bytes, the most ReceiveCommsData
                        // accepts.
                        bytesReceived = ReceiveCommsData(4096);
                        if (bytesReceived < 0)
                        {
                            throw new XComFatalException(m_Strings.MString(7));
                        }
                    }
                    catch (Exception)
                    {
                        object[] receiveErrorArgs = new object[] { m_InBufferNextPos, m_BytesInBuffer, m_BytesOutBuffer };
                        m_Log.Log(LogLevel.Critical, "LorvaVel::XCom::ReceiveRecord", "<<EXCEPTION>> InBufferNextPos={0} BytesInBuffer={1} BytesOutBuffer={2}", receiveErrorArgs);
                        throw;
                    }
                    m_BytesInBuffer += bytesReceived;
                }

                bytesInBuffer = m_BytesInBuffer;
                nextPos = m_InBufferNextPos;
                // This is a sanity check on the cursors after a refill. An empty buffer or a
                // cursor outside the 85000-byte array is fatal.
                if (bytesInBuffer < 1 || bytesInBuffer > 85000 || nextPos < 0 || nextPos > 84999)
                {
                    object[] errorArgs = new object[] { m_InBufferNextPos, m_BytesInBuffer, m_BytesOutBuffer };
                    m_Log.Log(LogLevel.Critical, "LorvaVel::XCom::ReceiveRecord", "<<EXCEPTION>> InBufferNextPos={0} BytesInBuffer={1} BytesOutBuffer={2}", errorArgs);
                    throw new XComFatalException(m_Strings.MString(7));
                }

                int recordLength = XComRecord.GetReceivedRecordLength(m_InBuffer, nextPos);
                // A length below 3 cannot even hold the header. Without this check the loop would
                // never advance.
                if (recordLength < 3)
                {
                    object[] lengthErrorArgs = new object[] { m_InBufferNextPos, m_BytesInBuffer, m_BytesOutBuffer };
                    m_Log.Log(LogLevel.Critical, "LorvaVel::XCom::ReceiveRecord", "<<EXCEPTION>> InBufferNextPos={0} BytesInBuffer={1} BytesOutBuffer={2}", lengthErrorArgs);
                    throw new XComFatalException(m_Strings.MString(7));
                }
                // The record is still incomplete, so the loop goes back round to refill.
                if (nextPos + recordLength > bytesInBuffer)
                {
                    continue;
                }

                byte recordType = m_InBuffer[nextPos + 2];
                switch (recordType)
                {
                    // Type 64 is logged and skipped.
                    case 64:
                        object[] netObjectArgs = new object[0];
                        m_Log.Log(LogLevel.Debug, "LorvaVel::XCom::ReceiveRecord", "We shouldn't be receiving a X_CID_NET_OBJECT record ???", netObjectArgs);
                        m_InBufferNextPos += recordLength;
                        continue;
                    // Text messages are pulled out and stored in Messages whenever they arrive,
                    // even in peek mode. The caller only ever sees the next non-message record
                    // type.
                    case 4:
                        object[] textMessageArgs = new object[0];
                        m_Log.Log(LogLevel.Debug, "LorvaVel::XCom::ReceiveRecord", "Received a X_CID_TEXT_MESSAGE record", textMessageArgs);
                        XComRecordTextMessage message = new XComRecordTextMessage(m_Strings, m_Log);
                        message.ReceiveData(m_InBuffer, m_InBufferNextPos, recordLength);
                        m_ServerMessages.Add(message);
                        m_InBufferNextPos += recordLength;
                        continue;
                }

                nextRecord = recordType;
                // In peek mode the cursor stays put, so the same record is returned again by the
                // next call.
                if (!peek)
                {
                    record.ReceiveData(m_InBuffer, nextPos, recordLength);
                    m_InBufferNextPos += recordLength;
                }
                break;
            }
            object[] endArgs = new object[] { m_InBufferNextPos, m_BytesInBuffer, m_BytesOutBuffer, nextRecord };
            m_Log.Log(LogLevel.Debug, "LorvaVel::XCom::ReceiveRecord", "Ended - (InBufferNextPos={0} BytesInBuffer={1} BytesOutBuffer={2} NextRec={3})", endArgs);
            return nextRecord;
        }

        /// <summary>Called to send the current buffer, which should contain at least one record to the server</summary>
        public void SendBuffer()
        {
            object[] startArgs = new object[0];
            m_Log.Log(LogLevel.Debug, "LorvaVel::XCom::SendBuffer", "Started", startArgs);
            int bytesLeftInBuffer = m_BytesOutBuffer;
            int bufferOffset = 0;
            while (bytesLeftInBuffer > 0)
            {
                int bytesToSend;
                // Data goes out in chunks of at most 4096 bytes, matching the 4100-byte frame
                // limit in SendCommsData, which allows 4096 plus a 4-byte prefix. For example,
                // 10000 bytes go out as 4096, 4096 and 1808.
                if (bytesLeftInBuffer > 4096)
                {
                    bytesToSend = 4096;
                }
                else
                {
                    bytesToSend = bytesLeftInBuffer;
                }
                try
                {
                    SendCommsData(bufferOffset, bytesToSend);
                }
                catch (Exception)
                {
                    // On failure, m_BytesOutBuffer is not reset, so the queued data remains and
                    // SendRecord appends after it.
                    bytesLeftInBuffer = 0;
                    object[] errorArgs = new object[] { m_InBufferNextPos, m_BytesInBuffer, m_BytesOutBuffer, bytesLeftInBuffer, bufferOffset, bytesToSend };
                    m_Log.Log(LogLevel.Critical, "LorvaVel::XCom::SendBuffer", "<<EXCEPTION>> InBufferNextPos={0} BytesInBuffer={1} BytesOutBuffer={2} bytesLeftInBuffer={3} bufferOffset={4} bytesToSend={5}", errorArgs);
                    throw;
                }
                bytesLeftInBuffer -= bytesToSend;
                bufferOffset += bytesToSend;
            }
            m_BytesOutBuffer = 0;
            object[] endArgs = new object[] { m_InBufferNextPos, m_BytesInBuffer, m_BytesOutBuffer };
            m_Log.Log(LogLevel.Debug, "LorvaVel::XCom::SendBuffer", "Ended - (InBufferNextPos={0} BytesInBuffer={1} BytesOutBuffer={2})", endArgs);
        }

        /// <summary>Interface to ZenraVex to actually send communication buffer to server</summary>
        /// <remarks>Current implementation of protocol has 4 bytes preceding each record allowing
        /// us to send buffers larger than 4096 bytes</remarks>
        /// 
        /// <param name="bufferOffset">Offset within buffer to start send at</param>
        /// <param name="bytesToSend">Number of bytes to send</param>
        public void SendCommsData(int bufferOffset, int bytesToSend)
        {
            object[] startArgs = new object[] { };
            m_Log.Log(LogLevel.Debug, "LorvaVel::XCom::SendCommsData", "Started", startArgs);
            // Each frame is prefixed by 4 bytes. The first two hold the total frame length in
            // big-endian, and the other two stay zero from the new array.
            uint sendLength = (uint)(bytesToSend + 4);
            if (sendLength > 4100)
            {
                throw new CommsBufferOverflowException(m_Strings.MString(5));
            }
            try
            {
                byte[] sendBuffer = new byte[4100];
                Buffer.BlockCopy(BitConverter.GetBytes(IPAddress.HostToNetworkOrder((short)sendLength)), 0, sendBuffer, 0, 2);
                Buffer.BlockCopy(m_OutBuffer, bufferOffset, sendBuffer, 4, bytesToSend);
                m_CommsBridge.Send(sendBuffer, 0, (int)sendLength);
            }
            catch (Exception)
            {
                object[] errorArgs = new object[] { m_InBufferNextPos, m_BytesInBuffer, m_BytesOutBuffer, bufferOffset, bytesToSend };
                m_Log.Log(LogLevel.Critical, "LorvaVel::XCom::SendCommsData", "<<EXCEPTION>> InBufferNextPos={0} BytesInBuffer={1} BytesOutBuffer={2} bufferOffset={3} bytesToSend={4}", errorArgs);
                throw;
            }
            object[] endArgs = new object[] { m_InBufferNextPos, m_BytesInBuffer, m_BytesOutBuffer };
            m_Log.Log(LogLevel.Debug, "LorvaVel::XCom::SendCommsData", "Ended - (InBufferNextPos={0} BytesInBuffer={1} BytesOutBuffer={2})", endArgs);
        }

        /// <summary>Interface to ZenraVex to actually fetch communication buffer from server</summary>
        /// <remarks>Current implementation of protocol has 4 bytes preceding each record allowing
        /// us to recieve buffers larger than 4096 bytes</remarks>
        /// 
        /// <param name="availableBufferSpace">Available space (in bytes) to receive into local buffer</param>
        /// <returns>Number of bytes actually received into local buffer</returns>
        public int ReceiveCommsData(int availableBufferSpace)
        {
            object[] startArgs = new object[] { };
            m_Log.Log(LogLevel.Debug, "LorvaVel::XCom::ReceiveCommsData", "Started", startArgs);
            // The request is limited to 4096 bytes so that the payload plus its 4-byte prefix fits
            // the 4100-byte frame.
            if (availableBufferSpace + 4 > 4100)
            {
                throw new CommsBufferOverflowException(m_Strings.MString(6));
            }

            int length = 0;
            int bytesReceived = 0;
            int recordLength = 0;
            int dataLength = 0;
            short loopCount = 0;
            short bufferOffset = 0;
            do
            {
                loopCount += 1;
                try
                {
                    ReceiveResult result = m_CommsBridge.Receive();
                    if (result != null && result.Data != null)
                    {
                        dataLength = result.Data.Length;
                        // Only the first chunk carries the 4-byte prefix. Its first two bytes give
                        // the total frame length, and later chunks are raw continuation data.
                        if(loopCount == 1)
                        {
                            bufferOffset = 4;
                            recordLength = IPAddress.NetworkToHostOrder(BitConverter.ToInt16(result.Data, 0));
                        }
                        else
                        {
                            bufferOffset = 0;
                        }
                        int copyLength = dataLength - bufferOffset;
                        // Each chunk must fit in the space left after both the pending bytes and
                        // this call's earlier chunks. Otherwise it is treated as an overflow
                        // rather than clipped.
                        if (copyLength < 0 || copyLength > m_InBuffer.Length - (m_BytesInBuffer + length))
                        {
                            throw new CommsBufferOverflowException(m_Strings.MString(6));
                        }
                        Array.ConstrainedCopy(result.Data, (int)bufferOffset, m_InBuffer, m_BytesInBuffer + length, copyLength);
                        length = copyLength + length;
                        // bytesReceived counts the prefix too, so it compares directly with the
                        // frame length from the prefix. For example, a 1004-byte frame stops once
                        // 1004 bytes have arrived, after 1000 payload bytes.
                        bytesReceived = dataLength + bytesReceived;
                    }
                    else
                    {
                        object[] nullArgs = new object[] { m_InBufferNextPos, m_BytesInBuffer, m_BytesOutBuffer, length, bytesReceived, recordLength, dataLength, loopCount, bufferOffset };
                        m_Log.Log(LogLevel.Critical, "LorvaVel::XCom::ReceiveCommsData", "<<EXCEPTION>> Receive() has returned a null pointer.", nullArgs);
                        throw new XComFatalException(m_Strings.MString(7));
                    }
                }
                catch (Exception)
                {
                    object[] errorArgs = new object[] { m_InBufferNextPos, m_BytesInBuffer, m_BytesOutBuffer, length, bytesReceived, recordLength, dataLength, loopCount, bufferOffset };
                    m_Log.Log(LogLevel.Critical, "LorvaVel::XCom::ReceiveCommsData", "<<EXCEPTION>> InBufferNextPos={0} BytesInBuffer={1} BytesOutBuffer={2} length={3}, byteReceived={4} recordLength={5}, dataLength={6}, loopCount={7}, bufferOffset={8}", errorArgs);
                    throw;
                }
            }
            while (bytesReceived < recordLength);
            object[] endArgs = new object[] { m_InBufferNextPos, m_BytesInBuffer, m_BytesOutBuffer };
            m_Log.Log(LogLevel.Debug, "LorvaVel::XCom::ReceiveCommsData", "Ended - (InBufferNextPos={0} BytesInBuffer={1} BytesOutBuffer={2})", endArgs);
            // Returns only the payload bytes, without the prefix. The caller adds this count to
            // m_BytesInBuffer.
            return length;
        }

        /// <summary>Interface to ZenraVex to turn connection in order to perform file transfer</summary>
        public void TurnCommsLine()
        {
            object[] startArgs = new object[] { };
            m_Log.Log(LogLevel.Debug, "LorvaVel::XCom::TurnCommsLine", "Started", startArgs);
            m_CommsBridge.PrepareToReceive();
            object[] endArgs = new object[] { };
            m_Log.Log(LogLevel.Debug, "LorvaVel::XCom::TurnCommsLine", "Ended", endArgs);
        }

        /// <summary>Interface to ZenraVex to end communications session</summary>
        public void DeallocateCommsSession()
        {
            object[] startArgs = new object[] { };
            m_Log.Log(LogLevel.Debug, "LorvaVel::XCom::DeallocateCommsSession", "Started", startArgs);
            m_CommsBridge.Deallocate();
            object[] endArgs = new object[] { };
            m_Log.Log(LogLevel.Debug, "LorvaVel::XCom::DeallocateCommsSession", "Ended", endArgs);
        }

        /// <summary>Interface to clear text message list</summary>
        public void ClearMessages()
        {
            object[] startArgs = new object[] { };
            m_Log.Log(LogLevel.Debug, "LorvaVel::XCom::ClearMessages", "Started", startArgs);
            m_ServerMessages.Clear();
            object[] endArgs = new object[] { };
            m_Log.Log(LogLevel.Debug, "LorvaVel::XCom::ClearMessages", "Ended", endArgs);
        }
    }
}
