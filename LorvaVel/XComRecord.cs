namespace LorvaVel
{
    using System;
    using System.Diagnostics;
    using System.Net;
    using System.Runtime.InteropServices;


    /// <summary>The XComRecord class is used to encapsulate individual commands that can be sent 
    /// to RPG or Unix. Typically the XCom.SendRecord() function is used to send an instantiated
    /// XComRecord instance.</summary>
    /// 
    /// <remarks>The XComRecord is mostly used through derived classes, such as
    /// XComRecordCallFunction and XComRecordTextMessage.</remarks>
    ///
    /// <see href="XComRecordCallFunction.html">XComRecordCallFunction.cs</see>
    /// <see href="XComRecordTextMessage.html">XComRecordTextMessage.cs</see>
    class XComRecord
    {
        /// <summary>Bytes of the record header: two of length and one of type.</summary>
        public const int XCOM_HEADER_LENGTH = 3;

        /// <summary>Width of a path in the file-transfer records (0x31, 0x61).</summary>
        public const int XCOM_PATH_LENGTH = 256;

        /// <summary>
        /// Holds the whole record including its 3-byte header: two bytes of big-endian length
        /// followed by one byte of record type.
        /// </summary>
        protected byte[] m_Buffer;

        protected int m_RecordLength;

        protected MultilingualString m_Strings;

        protected Logger m_Log;

        private byte m_RecordType;

        private int m_BufferSize;

        private Boolean m_GenericRecord;

        /// <summary>Constructor that sets recordType property and allocates a buffer of 
        /// maxRecordLength bytes</summary>
        /// 
        /// <param name="recordType">Integer that defines the contents of the m_RecordType 
        /// member variable (defined as byte).</param>
        /// 
        /// <param name="maxRecordLength">Integer that defines how many bytes will be allocated 
        /// for the underlying byte array.</param>
        public XComRecord(byte recordType, int maxRecordLength, MultilingualString strings, Logger log)
        {
            // A zero or negative size leaves the buffer null, so BufferRecord and ReceiveData must
            // not be called on such a record until it has been resized.
            if (maxRecordLength > 0)
            {
                this.m_BufferSize = maxRecordLength;
                this.m_Buffer = new byte[maxRecordLength];
            }
            else
            {
                this.m_BufferSize = 0;
                this.m_Buffer = null;
            }
            // The length starts out equal to the capacity even when it is zero or negative.
            // Derived classes such as XComRecordCallFunction overwrite it after the base
            // constructor runs.
            this.m_RecordLength = maxRecordLength;
            this.m_RecordType = recordType;
            this.m_GenericRecord = false;
            this.m_Strings = strings;
            this.m_Log = log;
        }

        /// <summary>Constructor, similar to the previous one, that is used to 
        /// receive a generic record with 3 bytes length</summary>
        public XComRecord(MultilingualString strings, Logger log)
        {
            this.m_BufferSize = 3; ;
            this.m_Buffer = new byte[3];
            this.m_RecordLength = 3;
            this.m_RecordType = 0;
            this.m_GenericRecord = true;
            this.m_Strings = strings;
            this.m_Log = log;
        }

        /// <summary> 
        /// Returns the length of the record stored in m_Buffer.
        /// </summary>
        public int Length
        {
            get
            {
                return this.m_RecordLength;
            }
        }

        /// <summary> 
        /// Returns the type of the record stored in m_Buffer.
        /// </summary>
        public byte Type
        {
            get
            {
                return this.m_RecordType;
            }
        }

        /// <summary> 
        /// Returns a reference to the byte array used to store data for
        /// this instance of XComRecord
        /// </summary>
        public byte[] Buffer
        {
            get
            {
                return this.m_Buffer;
            }
        }

        /// <summary> 
        /// Function used to copy the recordType and recordLength members
        /// of an instance into the buffer. Called for every object of class
        /// XComRecord and its derived classes.
        /// </summary>
        /// 
        /// <param name="connected">Bool defining whether connected to remote server
        /// </param>
        /// 
        /// <param name="connectionType"> Enum defining the type of connection
        /// </param>
        /// 
        /// <param name="dataConversion">
        /// Reference to instance of XComDataConversion, which contains the tables
        /// used to convert data.
        /// </param>
        public virtual int BufferRecord([MarshalAs(UnmanagedType.U1)] bool connected, ConnectionType connectionType, XComDataConversion dataConversion)
        {
            object[] startArgs = new object[0];
            this.m_Log.Log(LogLevel.Debug, "LorvaVel::XComRecord::BufferRecord", "Started", startArgs);
            // The length is cast to short and converted to network order. For example, 13 becomes
            // bytes 0x00 0x0D. Lengths above 32767 wrap to a negative short, but their two bytes
            // still match what GetReceivedRecordLength reads back as unsigned.
            Array.ConstrainedCopy(BitConverter.GetBytes(IPAddress.HostToNetworkOrder(((short)this.m_RecordLength))), 0, this.m_Buffer, 0, 2);
            this.m_Buffer[2] = this.m_RecordType;
            object[] endArgs = new object[] { this.m_Buffer[0], this.m_Buffer[1], this.m_Buffer[2] };
            this.m_Log.Log(LogLevel.Debug, "LorvaVel::XComRecord::BufferRecord", "Ended (<{0}><{1}><{2}>)", endArgs);
            // Returns the header size, not the record length; callers needing the total should use
            // Length.
            return 3;
        }

        /// <summary> 
        /// Function called by XCom.ReceiveRecord() to copy records data from a
        /// buffer passed by ref into the record buffer.
        /// </summary>
        /// 
        /// <param name="buffer">Ref to byte array to copy data from</param>
        /// 
        /// <param name="bufferOffset">Offset within byte array to start copy from</param>
        /// 
        /// <param name="length">Number of bytes to copy</param>
        public void ReceiveData(byte[] buffer, int bufferOffset, int length)
        {
            // Incoming records larger than the current buffer grow it in place. The limit of 65535
            // matches the largest value that fits in the 2-byte length header.
            if (length > this.m_Buffer.Length)
            {
                if (length > 65535)
                {
                    throw new XComFatalException(this.m_Strings.MString(9));
                }
                Array.Resize<byte>(ref this.m_Buffer, length);
                // The length is set on both branches. A shorter record leaves stale bytes beyond
                // Length in the buffer, so readers must stay within Length.
                this.m_RecordLength = length;
            }
            else
            {
                this.m_RecordLength = length;
            }
            Array.Copy(buffer, bufferOffset, this.m_Buffer, 0, length);
            // The type is checked only after the copy, so a rejected record has already
            // overwritten the buffer and Length.
            byte receivedType = this.m_Buffer[2];
            byte expectedType = this.m_RecordType;
            if (receivedType != expectedType)
            {
                // A generic record adopts whatever type arrived. A typed record treats a mismatch
                // as fatal.
                if (this.m_GenericRecord)
                {
                    this.m_RecordType = receivedType;
                }
                else
                {
                    object[] errorArgs = new object[] { expectedType, receivedType };
                    this.m_Log.Log(LogLevel.Error, "LorvaVel::XComRecord::ReceiveData", "Wrong record received. Expected={0:X} Got={1:X}", errorArgs);
                    throw new WrongRecordException(this.m_Strings);
                }
            }
        }

        /// <summary>Function called to determine received records length from first 
        /// two bytes of transfered data.</summary>
        public static int GetReceivedRecordLength(byte[] buffer, int startOffset)
        {
            // Reads the header length as an unsigned big-endian value, so it ranges from 0 to
            // 65535. For example, bytes 0x0C 0x5B give 12*256 + 91 = 3163. The caller must make
            // sure startOffset + 1 is inside the buffer.
            return (buffer[(startOffset + 1)] + ((buffer[startOffset] * 256)));
        }

        /// <summary>Resizes the record buffer to the given number of bytes.</summary>
        protected void ResizeBuffer(int length)
        {
            // m_RecordLength is left unchanged, so callers must set it themselves if the logical
            // length differs.
            this.m_BufferSize = length;
            System.Array.Resize<byte>(ref this.m_Buffer, length);
        }
    }
}
