/*
 * Enumerations for a conversation-based communication layer: accept results, conversation and
 * receive states, send and receive modes, return codes, and flag sets for crypto options, host
 * types, logon types and tracing. The [Flags] enums use bit values so several options fit into one
 * value.
 */
using System;
using System.Text;

namespace LorvaVel.ZenraVex
{
    enum AcceptType
    {
        Success,
        Failure,
        Kerberos,
        /// <summary>
        /// Set explicitly to 20, leaving 3 to 19 unnamed.
        /// </summary>
        AlgorithmNotSupported = 20
    }

    [Flags()]
    enum CommunicationFlags
    {
        None = 0,
        SendReceived = 1,
    }

    enum ConversationState
    {
        None = 0,
        Send = 3,
        Receive = 4
    }

    [Flags()]
    enum CryptoOptions
    {
        None = 0,
        Compression = 1,
        Encryption = 2,
        CompressionFix = 4,
    }

    enum DataReceived
    {
        NoDataReceived = 0,
        CompleteDataReceived = 2
    }

    /// <summary>
    /// Bits can combine, e.g. Ascii | Windows = 18; bit value 8 is unnamed.
    /// </summary>
    [Flags()]
    enum HostTypes
    {
        None = 0,
        NotSupported = 1,
        Ascii = 2,
        Ebcdic = 4,
        Windows = 16,
        ISeries = 32,
        Unix = 64,
        UnixHP = 128,
        LittleEndian = 256,
        UnixAIX = 512,
        UnixDigital = 1024,
        UnixSolaris = 2048, 
        Linux = 4096
    }

    [Flags()]
    enum LogOnTypes
    {
        None = 0,
        Native = 1,
        LongPassword = 2,
        Kerberos = 4
    }

    enum ReceiveType
    {
        ReceiveAndWait,
        ReceiveImmediate
    }

    public enum ReturnCode
    {
        OK = 0,
        SecurityNotValid = 6,
        DeallocatedAbend = 17,
        ProductSpecificError = 20,
        ProgramParameterCheck = 24,
        ProgramStateCheck = 25,
        Unsuccessful = 28,
        /// <summary>
        /// Shares the value 20 with ProductSpecificError, so the two compare equal.
        /// </summary>
        AlgorithmNotSupported = 20,
        NotConnected = 201,
        AlreadyConnected = 202,
        CorruptedCommunication = 203
    }

    enum SendType
    {
        BufferData,
        SendAndFlush,
        /// <summary>
        /// Set explicitly to 3, so 2 is unnamed and SendAndDeallocate follows as 4.
        /// </summary>
        SendAndPrepareToReceive = 3,
        SendAndDeallocate
    }

    enum StatusReceived
    {
        NoStatus = 0,
        RequestToSend = 1
    }

    [Flags()]
    enum TraceFlags
    {
        None = 0,
        Error = 1,
        SystemInformation = 2,
        ClearText = 4,
        DebugListener = 8,
        RemoteDebug = 128,
        CpicCall = 256,
        IpcCall = 512,
        CpicData = 1024,
        IpcData = 2048,
        CpicFunction = 4096,
        IpcFunction = 8192,
        CryptoData = 16384,
        Host = 32768,
        /// <summary>
        /// Sets all 16 low bits, including 16, 32 and 64, which have no names.
        /// </summary>
        All = 65535,
        /// <summary>
        /// Adds up to 32259; it leaves out ClearText, DebugListener, RemoteDebug and CpicCall.
        /// </summary>
        Basic = Error | SystemInformation | IpcCall | CpicData | IpcData | CpicFunction | IpcFunction | CryptoData,
        /// <summary>
        /// Adds Host (32768) to Basic, giving 65027.
        /// </summary>
        BasicHost = Basic | Host
    }

}
