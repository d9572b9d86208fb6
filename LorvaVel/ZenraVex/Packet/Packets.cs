/*
 * Defines the fixed-layout packets exchanged during logon and data transfer, and converts each one
 * to and from bytes. Every struct implements IByteArrayConverter with three matching members.
 * ToByteArray appends the fields in declaration order to a ByteArrayBuilder. FromByteArray reads
 * them back in the same order with a ByteArrayExtractor. GetSize returns a fixed size from
 * Parameter. PacketText holds the rule shared by every string field, and Response embeds a
 * ResponseHeader by converting it in place, so the append order and the extract order must change
 * together.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace LorvaVel.ZenraVex.Packet
{
    /// <summary>
    /// The fixed-layout packets of the ZenraVex logon and data phases. Numbers are in the machine's
    /// byte order (little-endian), as both Marshal and ByteArrayBuilder write them; a string of
    /// width N takes N + 1 bytes, NUL-terminated and zero-filled; spare bytes are zero.
    /// </summary>
    internal static class PacketText
    {
        /// <summary>
        /// Writes exactly len + 1 bytes: at most len ASCII bytes of the value, then zeros. For
        /// example, "AB" with len 10 gives 2 bytes and 9 zeros. A value longer than len is cut to
        /// len bytes followed by one zero, and null is written as len + 1 zeros. Characters outside
        /// ASCII become '?' under Encoding.ASCII.
        /// </summary>
        public static void Append(ByteArrayBuilder b, string value, int len)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(value ?? string.Empty);
            b.Append(bytes, 0, Math.Min(bytes.Length, len));
            // The padding count is never below 1, so the field always ends with at least one NUL.
            b.Append(null, len + 1 - Math.Min(bytes.Length, len));
        }

        /// <summary>
        /// Consumes len + 1 bytes whatever the text length, so the next field starts at the right
        /// offset.
        /// </summary>
        public static string Extract(ByteArrayExtractor e, int len)
        {
            byte[] bytes;
            e.Extract(out bytes, len + 1);
            // The text stops at the first NUL. If the field has no NUL, only the first len bytes
            // are kept and the extra byte is dropped.
            int end = Array.IndexOf(bytes, (byte)0);
            return Encoding.ASCII.GetString(bytes, 0, end < 0 ? len : end);
        }
    }

    /// <summary>
    /// Pack = 1 with sequential layout leaves no padding between fields. SizeConst of width + 1 on
    /// each string gives the same byte count that PacketText writes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
    internal unsafe struct RequestHeader : IByteArrayConverter
    {
        public ushort version;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = Parameter.SystemNameLen + 1)]
        public string systemName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = Parameter.UserIdLen + 1)]
        public string userId;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = Parameter.PasswordLen + 1)]
        public string password;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = Parameter.TPNameLen + 1)]
        public string tpName;
        public ushort maxSize;
        public ushort encryptFlags;
        public TraceFlags traceFlags;
        public int userIdLen;
        public int passwordLen;
        public int securityEncryptSize;
        public HostTypes hostType;
        public uint hostVersion;
        public uint codePage;
        public int errorCode;
        public LogOnTypes logOnType;
        public fixed byte spare[44];

        /// <summary>
        /// Pads with blanks or truncates to exactly UserIdLen characters. With a width of 10, "BOB"
        /// becomes "BOB" followed by seven blanks. The value must not be null, because PadRight is
        /// called on it.
        /// </summary>
        public void SetUserId(string value)
        {
            this.userId = value.PadRight(Parameter.UserIdLen).Substring(0, Parameter.UserIdLen);
        }

        public void SetPassword(string value)
        {
            this.password = value.PadRight(Parameter.PasswordLen).Substring(0, Parameter.PasswordLen);
        }

        /// <summary>
        /// Each enum and int field is cast to uint and takes 4 bytes; a negative int keeps its bit
        /// pattern. The fixed spare buffer is not copied: 44 zero bytes are written in its place.
        /// </summary>
        public byte[] ToByteArray()
        {
            ByteArrayBuilder b = new ByteArrayBuilder();
            b.Append(version);
            PacketText.Append(b, systemName, Parameter.SystemNameLen);
            PacketText.Append(b, userId, Parameter.UserIdLen);
            PacketText.Append(b, password, Parameter.PasswordLen);
            PacketText.Append(b, tpName, Parameter.TPNameLen);
            b.Append(maxSize);
            b.Append(encryptFlags);
            b.Append((uint)traceFlags);
            b.Append((uint)userIdLen);
            b.Append((uint)passwordLen);
            b.Append((uint)securityEncryptSize);
            b.Append((uint)hostType);
            b.Append(hostVersion);
            b.Append(codePage);
            b.Append((uint)errorCode);
            b.Append((uint)logOnType);
            // The 44 spare bytes are zeros, whatever the fixed spare buffer holds.
            b.Append(null, 44);
            return b;
        }

        public int GetSize()
        {
            return Parameter.RequestHeaderSize;
        }

        /// <summary>
        /// Must read in exactly the order ToByteArray writes. The uint values go through the
        /// temporary u because the enum and int fields cannot be extracted directly.
        /// </summary>
        public int FromByteArray(byte[] bytes, int startIndex)
        {
            ByteArrayExtractor e = new ByteArrayExtractor(bytes, startIndex);
            uint u;
            byte[] rest;
            e.Extract(out version);
            systemName = PacketText.Extract(e, Parameter.SystemNameLen);
            userId = PacketText.Extract(e, Parameter.UserIdLen);
            password = PacketText.Extract(e, Parameter.PasswordLen);
            tpName = PacketText.Extract(e, Parameter.TPNameLen);
            e.Extract(out maxSize);
            e.Extract(out encryptFlags);
            e.Extract(out u); traceFlags = (TraceFlags)u;
            e.Extract(out u); userIdLen = (int)u;
            e.Extract(out u); passwordLen = (int)u;
            e.Extract(out u); securityEncryptSize = (int)u;
            e.Extract(out u); hostType = (HostTypes)u;
            e.Extract(out hostVersion);
            e.Extract(out codePage);
            e.Extract(out u); errorCode = (int)u;
            e.Extract(out u); logOnType = (LogOnTypes)u;
            // The 44 spare bytes are read only to move past them. The fixed spare buffer keeps its
            // old contents.
            e.Extract(out rest, 44);
            return e.GetSize();
        }
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
    internal struct ResponseHeader : IByteArrayConverter
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = Parameter.AcceptIdLen + 1)]
        public string id;
        public AcceptType response;
        public ushort version;
        public CryptoOptions cryptoOptions;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = Parameter.AlgorithmLen + 1)]
        public string algorithm;
        public byte spare;

        /// <summary>
        /// Produces the AcceptIdLen + 1 id bytes, then 4 bytes for the response code, 2 for the
        /// version and 4 for the crypto options. The AlgorithmLen + 1 algorithm bytes and one spare
        /// byte follow.
        /// </summary>
        public byte[] ToByteArray()
        {
            ByteArrayBuilder b = new ByteArrayBuilder();
            PacketText.Append(b, id, Parameter.AcceptIdLen);
            b.Append((uint)response);
            b.Append(version);
            b.Append((uint)cryptoOptions);
            PacketText.Append(b, algorithm, Parameter.AlgorithmLen);
            b.Append(spare);
            return b;
        }

        public int GetSize()
        {
            return Parameter.ResponseHeaderSize;
        }

        public int FromByteArray(byte[] bytes, int startIndex)
        {
            ByteArrayExtractor e = new ByteArrayExtractor(bytes, startIndex);
            uint u;
            id = PacketText.Extract(e, Parameter.AcceptIdLen);
            e.Extract(out u); response = (AcceptType)u;
            e.Extract(out version);
            e.Extract(out u); cryptoOptions = (CryptoOptions)u;
            algorithm = PacketText.Extract(e, Parameter.AlgorithmLen);
            // Unlike the other spare fields, this single byte is stored rather than skipped.
            e.Extract(out spare);
            return e.GetSize();
        }
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal unsafe struct Response : IByteArrayConverter
    {
        public ResponseHeader header;
        public HostTypes hostType;
        public uint hostVersion;
        public uint codePage;
        public fixed byte spare[136];

        public byte[] ToByteArray()
        {
            ByteArrayBuilder b = new ByteArrayBuilder();
            // The embedded header's bytes come first, so the host fields begin right after
            // ResponseHeaderSize bytes.
            b.Append(header);
            b.Append((uint)hostType);
            b.Append(hostVersion);
            b.Append(codePage);
            // 136 zero bytes stand for the spare buffer, whose own contents are ignored.
            b.Append(null, 136);
            return b;
        }

        public int GetSize()
        {
            return Parameter.ResponseSize;
        }

        public int FromByteArray(byte[] bytes, int startIndex)
        {
            ByteArrayExtractor e = new ByteArrayExtractor(bytes, startIndex);
            uint u;
            byte[] rest;
            e.Extract(out header);
            e.Extract(out u); hostType = (HostTypes)u;
            e.Extract(out hostVersion);
            e.Extract(out codePage);
            // The 136 spare bytes are skipped; the fixed buffer is left unchanged.
            e.Extract(out rest, 136);
            return e.GetSize();
        }
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct LogOnData : IByteArrayConverter
    {
        /// <summary>Bytes of content in use; in bits once the content is encrypted.</summary>
        public uint length;
        /// <summary>
        /// Written and read back as-is, unlike the zero-filled spare areas of the other packets.
        /// </summary>
        public uint spare;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = Parameter.HandShakeContentLen)]
        public byte[] content;

        public byte[] ToByteArray()
        {
            ByteArrayBuilder b = new ByteArrayBuilder();
            b.Append(length);
            b.Append(spare);
            // Exactly HandShakeContentLen bytes are sent, whatever part of content the length
            // field marks as used.
            b.Append(content, Parameter.HandShakeContentLen);
            return b;
        }

        public int GetSize()
        {
            return Parameter.LogOnDataSize;
        }

        public int FromByteArray(byte[] bytes, int startIndex)
        {
            ByteArrayExtractor e = new ByteArrayExtractor(bytes, startIndex);
            e.Extract(out length);
            e.Extract(out spare);
            // Replaces content with a new array of HandShakeContentLen bytes.
            e.Extract(out content, Parameter.HandShakeContentLen);
            return e.GetSize();
        }
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal unsafe struct DataHeader : IByteArrayConverter
    {
        /// <summary>Length of the data before compression and encryption.</summary>
        public int dataLen;
        /// <summary>Length on the wire when compression or encryption is on, else 0.</summary>
        public int compressedLen;
        public CommunicationFlags flags;
        public fixed byte spare[8];

        /// <summary>
        /// The short argument widens to int, so a header built here carries at most 32767 data
        /// bytes. The chained this() zeroes the spare bytes.
        /// </summary>
        public DataHeader(short dataLen) : this()
        {
            this.dataLen = dataLen;
            this.compressedLen = 0;
            this.flags = CommunicationFlags.None;
        }

        /// <summary>The sender hands the turn to the receiver with this message.</summary>
        public bool IsTurnaround
        {
            // A message that hands over the turn can still carry data; only the flag bit decides.
            get { return (flags & CommunicationFlags.SendReceived) != 0; }
        }

        public bool IsNoDataTurnaround
        {
            // Is true only when the turn passes and both lengths are zero, so nothing follows the
            // header.
            get { return IsTurnaround && dataLen == 0 && compressedLen == 0; }
        }

        /// <summary>Data follows, and its lengths lie within one message.</summary>
        public bool IsValid
        {
            get
            {
                // A zero dataLen fails here, so a no-data turnaround is never valid. The casts in
                // FromByteArray turn a wire value such as 0xFFFFFFFF into -1, which both length
                // checks reject.
                return dataLen > 0 && dataLen <= Parameter.MaxPacketSize && compressedLen >= 0;
            }
        }

        public byte[] ToByteArray()
        {
            ByteArrayBuilder b = new ByteArrayBuilder();
            // The signed lengths are written as their uint bit patterns; FromByteArray casts them
            // back.
            b.Append((uint)dataLen);
            b.Append((uint)compressedLen);
            b.Append((uint)flags);
            b.Append(null, 8);
            return b;
        }

        public int GetSize()
        {
            return Parameter.DataHeaderSize;
        }

        public int FromByteArray(byte[] bytes, int startIndex)
        {
            ByteArrayExtractor e = new ByteArrayExtractor(bytes, startIndex);
            uint u;
            byte[] rest;
            // The lengths arrive as uint and are cast to int without a range check. IsValid is
            // what screens out negative or oversized values.
            e.Extract(out u); dataLen = (int)u;
            e.Extract(out u); compressedLen = (int)u;
            e.Extract(out u); flags = (CommunicationFlags)u;
            e.Extract(out rest, 8);
            return e.GetSize();
        }
    }
}
