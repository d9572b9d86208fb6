/*
 * Provides a byte-level run-length compressor and decompressor, an in-place XOR scrambler and
 * byte-order helpers for unsigned 16- and 32-bit values. Compress walks the input once, cutting it
 * into raw Stream chunks and Padding chunks for runs of five or more equal bytes, and ends the
 * output with an End marker. Decompress reads those chunks back until End or an unknown id. Every
 * chunk length is a big-endian 16-bit value, so longer pieces are split into several chunks.
 */
using System;
using System.Net;
using System.Data.Common;
using System.IO;

namespace LorvaVel
{
    /// <summary>
    /// Chunk format written here and read by DoDecompress: Stream is id, length high byte, length
    /// low byte, then the raw bytes; Padding is id, fill byte, length high byte, length low byte;
    /// End is the id alone.
    /// </summary>
    internal abstract class SimpleCompressor
    {
        /// <summary>
        /// Largest length a two-byte chunk header can hold, so longer streams and runs are split
        /// into chunks of at most this many bytes.
        /// </summary>
        private const int maxChunkLen = 0x0000ffff;

        /// <summary>
        /// Appends data[streamStart .. streamStart+streamLen) as Stream chunks at offset and
        /// advances offset past them. For example, 70000 bytes become a 65535-byte chunk and a
        /// 4465-byte chunk, 70006 output bytes in all. A zero length writes nothing.
        /// </summary>
        private static void CompressCopyStream(byte[] data, int streamStart, int streamLen,
                                               byte[] destination, ref int offset)
        {
            for (int i = 0; i < streamLen; i += maxChunkLen)
            {
                //copy next chunk:
                int currentStreamLen = streamLen - i;
                if (currentStreamLen > maxChunkLen)
                {
                    currentStreamLen = maxChunkLen;
                }
                destination[offset++] = (byte)StreamId.Stream;
                // Length goes out big-endian: 300 (0x012C) is written as 0x01, then 0x2C.
                destination[offset++] = (byte)((currentStreamLen >> 8) & 0x00ff);
                destination[offset++] = (byte)(currentStreamLen & 0x00ff);
                Array.Copy(data, streamStart, destination, offset, currentStreamLen);
                offset += currentStreamLen;
                streamStart += currentStreamLen;
            }
        }

        /// <summary>
        /// Appends Padding chunks for paddingLen repetitions of paddingByte; each chunk costs four
        /// bytes no matter how many bytes it stands for.
        /// </summary>
        private static void CompressCopyPadding(byte paddingByte, int paddingLen,
                                                byte[] destination, ref int offset)
        {
            for (int i = 0; i < paddingLen; i += maxChunkLen)
            {
                //copy next chunk:
                int currentPaddingLen = paddingLen - i;
                if (currentPaddingLen > maxChunkLen)
                {
                    currentPaddingLen = maxChunkLen;
                }
                destination[offset++] = (byte)StreamId.Padding;
                destination[offset++] = paddingByte;
                destination[offset++] = (byte)((currentPaddingLen >> 8) & 0x00ff);
                destination[offset++] = (byte)(currentPaddingLen & 0x00ff);
            }
        }

        /// <summary>
        /// Called when a run of paddingLen equal bytes ends at streamEnd. The bytes before the run,
        /// from streamStart, go out as a Stream chunk and the run itself as Padding. The fill byte
        /// is data[streamEnd - 1], the last byte of the run.
        /// </summary>
        private static void CompressCopyStreamAndPadding(byte[] data, int streamStart, int streamEnd,
                                                         int paddingLen, byte[] destination, ref int offset)
        {
            // Skips the Stream chunk when the run starts right at streamStart, as when one long
            // run directly follows another.
            if ((streamEnd - paddingLen) > streamStart)
            {
                int streamLen = (streamEnd - paddingLen) - streamStart;
                CompressCopyStream(data, streamStart, streamLen, destination, ref offset);
            }
            CompressCopyPadding(data[streamEnd - 1], paddingLen, destination, ref offset);
        }

        /// <summary>
        /// Scans data[offset .. offset+count) once, tracking the current run of equal bytes in
        /// prevByte and prevByteCount. A run longer than four bytes flushes the pending raw bytes
        /// plus the run; shorter runs stay in the raw stream. Example: "AB", six 'x', "C" gives
        /// Stream(2: AB), Padding(x, 6), Stream(1: C), End.
        /// </summary>
        private static byte[] DoCompress(byte[] data, int offset, int count)
        {
            int maxChunkCount = ((count + maxChunkLen - 1) / maxChunkLen);
            // Sized for the raw encoding: every byte, a three-byte header per chunk, and the End
            // byte. Input 'a', five 'x', 'b', five 'x' needs 17 bytes against 16 available. The
            // write then throws and the catch blocks switch to the raw encoding, which fills this
            // buffer exactly.
            byte[] compressedData = new byte[(maxChunkCount * 3) + (count + 1)];
            bool needFallback = false;
            try
            {
                int compressOffset = 0;

                int pos = offset, end = offset + count;

                int dataStreamStart = offset;
                // The first byte opens a run of length one, and the loop starts at the second
                // byte.
                int prevByteCount = 1;
                byte prevByte = data[pos];

                int dataLen;

                for (pos++; pos < end; pos++)
                {
                    // A different byte closes the run of prevByte, which ends just before pos.
                    if (data[pos] != prevByte)
                    {
                        //end of equal data sequence
                        if (prevByteCount > 4)
                        {
                            //we found a padding stream:

                            CompressCopyStreamAndPadding(data, dataStreamStart, pos, prevByteCount, compressedData, ref compressOffset);
                            // The next raw stream begins at the byte that broke the run.
                            dataStreamStart = pos;
                        }
                        prevByte = data[pos];
                        prevByteCount = 1;
                        continue;
                    }
                    prevByteCount++;
                }
                //EOF reached

                if (prevByteCount > 4)
                {
                    //we found a padding stream:
                    CompressCopyStreamAndPadding(data, dataStreamStart, pos, prevByteCount, compressedData, ref compressOffset);
                }
                else
                {
                    //no padding in the end: handle as normal data stream:
                    dataLen = (pos - dataStreamStart);
                    // Also covers input with no long run at all, which becomes one raw stream
                    // split only by the 65535 limit.
                    CompressCopyStream(data, dataStreamStart, dataLen, compressedData, ref compressOffset);
                }

                compressedData[compressOffset++] = (byte)StreamId.End;

                // Trims the worst-case buffer to the bytes actually written.
                Array.Resize(ref compressedData, compressOffset);

                return compressedData;
            }
            catch (IndexOutOfRangeException)
            {
                //failed due programming error -> return unmodified data
                needFallback = true;
            }
            catch (ArgumentException)
            {
                //failed due programming error -> return unmodified data
                needFallback = true;
            }

            if (needFallback)
            {
                int compressOffset = 0;
                // Re-encodes the whole input as plain Stream chunks from index 0, overwriting
                // anything written before the exception.
                CompressCopyStream(data, offset, count, compressedData, ref compressOffset);
                compressedData[compressOffset++] = (byte)StreamId.End;
            }

            return compressedData;
        }

        public static byte[] Compress(byte[] data, int offset, int count)
        {
            DataHelper.CheckBytesRange(data, offset, count);

            return (DoCompress(data, offset, count));
        }

        /// <summary>
        /// Rebuilds bytes from chunks starting at compressedData[offset]. expectedLen only sets the
        /// first buffer size: the buffer grows when chunks hold more and is trimmed to what was
        /// produced. A header or payload cut short at the end of the array throws from the indexing
        /// or from Array.Copy.
        /// </summary>
        private static byte[] DoDecompress(byte[] compressedData, int offset, int count, int expectedLen)
        {
            if (expectedLen <= 0)
            {
                // A zero or negative size hint is rejected even for otherwise valid input.
                throw new ArgumentException();
            }

            byte[] data = new byte[expectedLen];
            int resultLen = 0;

            int i = offset, end = offset + count;
            bool done = false;
            while (!done && i < end)
            {
                int chunkLen;

                switch ((StreamId)compressedData[i])
                {
                    case StreamId.Stream:
                        i++;
                        // Reassembles the big-endian length: bytes 0x01, 0x02 give 258.
                        chunkLen = (compressedData[i] * 256) + compressedData[i + 1];
                        i += 2;

                        //make sure result buffer is large enough:
                        if ((data.Length - resultLen) < chunkLen)
                            Array.Resize(ref data, resultLen + chunkLen);

                        Array.Copy(compressedData, i, data, resultLen, chunkLen);

                        i += chunkLen;
                        resultLen += chunkLen;
                        break;

                    case StreamId.Padding:
                        i++;
                        byte padByte = compressedData[i];
                        i++;
                        chunkLen = (compressedData[i] * 256) + compressedData[i + 1];
                        i += 2;

                        //make sure result buffer is large enough:
                        if ((data.Length - resultLen) < chunkLen)
                            Array.Resize(ref data, resultLen + chunkLen);

                        for (int j = 0; j < chunkLen; j++)
                            data[resultLen++] = padByte;

                        break;

                    // StreamId.End has no case of its own and lands here, which is how decoding
                    // stops at the marker.
                    default:
                        //unknown chunk id -> abort with current data as result
                        done = true;
                        break;
                }
            }

            // Drops unused capacity: expectedLen 100 with 40 decoded bytes returns 40 bytes.
            Array.Resize(ref data, resultLen);

            return data;
        }

		/// <summary>
		/// Decodes the whole array from index 0; null is rejected here and expectedLen is checked
		/// in DoDecompress.
		/// </summary>
		public static byte[] Decompress(byte[] compressedData, int expectedLen)
		{
			if (compressedData == null)
			{
				throw new ArgumentNullException("compressedData");
			}

			return (DoDecompress(compressedData, 0, compressedData.Length, expectedLen));
		}

        private enum StreamId : byte
        {
            Stream = 0x53,
            Padding = 0x50,
            End = 0x45
        }
    }

    /// <summary>
    /// Scrambles bytes in place by XOR with a repeating nine-byte mask, the previous plaintext byte
    /// and the index divided by six.
    /// </summary>
    internal abstract class SimpleCrypt
    {
        /// <summary>
        /// Each output byte is b ^ mask[maskPos] ^ prev ^ ((i / 6) &amp; 0xff); for i = 13 the
        /// index term is 2. In both directions prev is the previous plaintext byte: the input b
        /// when encrypting, the result res when decrypting. A run with encrypt false therefore
        /// undoes a run with encrypt true.
        /// </summary>
        private static void Crypt(byte[] data, bool encrypt)
        {
            byte[] mask = { (byte)'P', (byte)'L', (byte)'A', (byte)'C', (byte)'E',
                            (byte)'H', (byte)'O', (byte)'L', (byte)'D'};
            int maskPos = 0;
            byte prev = (byte)'.';

            for (int i = 0; i < data.Length; i++)
            {
                byte b = data[i];
                byte res = (byte)(b ^ mask[maskPos] ^ prev ^ ((i / 6) & 0xff));
                data[i] = res;
                prev = encrypt ? b : res;

                // The mask index wraps after its last byte, so position 9 uses mask[0] again.
                maskPos++;
                if (maskPos >= mask.Length)
                {
                    maskPos = 0;
                }
            }
        }

        /// <summary>
        /// The caller's array itself is changed; nothing new is returned.
        /// </summary>
        public static void Encrypt(byte[] data)
        {
            Crypt(data, true);
        }
    }
    
    /// <summary>
    /// Byte-order conversion for unsigned values built on IPAddress, which only offers signed
    /// overloads.
    /// </summary>
    internal abstract class NetHelper
    {
        /// <summary>
        /// The casts keep the bit pattern. On a little-endian host 0x1234 becomes 0x3412; on a
        /// big-endian host values pass through as they are.
        /// </summary>
        public static ushort NetworkToHostOrder(ushort value)
        {
            return (ushort)IPAddress.NetworkToHostOrder((short)value);
        }
        
        public static uint NetworkToHostOrder(uint value)
        {
            return (uint)IPAddress.NetworkToHostOrder((int)value);
        }
        
        public static ushort HostToNetworkOrder(ushort value)
        {
            return (ushort)IPAddress.HostToNetworkOrder((short)value);
        }
        
        public static uint HostToNetworkOrder(uint value)
        {
            return (uint)IPAddress.HostToNetworkOrder((int)value);
        }
    }
}
