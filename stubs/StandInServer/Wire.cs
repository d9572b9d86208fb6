// Stand-in for the IBM i application server (not the real host): the transport layers as the
// LorvaVel runtime writes them - ZenraVex logon and data messages with turnaround, XCom frames
// and records. No encryption and no compression: the logon answer offers algorithm "NON".
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace StandInServer
{
    /// <summary>One XCom record: type and whole buffer (3-byte header included).</summary>
    internal class Rec
    {
        public byte Type;
        public byte[] Data;

        public Rec(byte[] data)
        {
            Data = data;
            Type = data[2];
        }

        /// <summary>A new record of the given length, header filled in.</summary>
        public Rec(byte type, int length)
        {
            Data = new byte[length];
            Data[0] = (byte)(length >> 8);
            Data[1] = (byte)length;
            Data[2] = type;
            Type = type;
        }

        public int Length { get { return Data.Length; } }

        public string Text(int offset, int length)
        {
            return Wire.Latin1.GetString(Data, offset, Math.Min(length, Data.Length - offset)).TrimEnd(' ', '\0');
        }

        public void PutText(int offset, int length, string value)
        {
            byte[] b = Wire.Latin1.GetBytes(value ?? "");
            for (int i = 0; i < length; i++) Data[offset + i] = i < b.Length ? b[i] : (byte)' ';
        }

        public int Int32(int offset) { return BitConverter.ToInt32(Data, offset); }

        public void PutInt32(int offset, int value) { Array.Copy(BitConverter.GetBytes(value), 0, Data, offset, 4); }

        /// <summary>Sign byte and ten digits, as XComDataConversion.SetComInteger writes them.</summary>
        public int ComInteger(int offset)
        {
            string digits = Text(offset + 1, 10);
            StringBuilder s = new StringBuilder();
            foreach (char c in digits) s.Append((char)(c & 0x3f));
            int v = int.Parse(s.ToString().Trim());
            return Data[offset] == 0x60 || Data[offset] == 0x2d ? -v : v;
        }

        public void PutComInteger(int offset, int value)
        {
            Data[offset] = (byte)(value < 0 ? 0x2d : 0x2b);
            PutText(offset + 1, 10, Math.Abs(value).ToString().PadLeft(10, '0'));
        }
    }

    /// <summary>ZenraVex conversation with one client plus the XCom frame and record codec.</summary>
    internal class Wire
    {
        public static readonly Encoding Latin1 = Encoding.GetEncoding(28591);
        private const int HostISeries = 32;
        private readonly NetworkStream stream;

        public string UserId { get; private set; }

        public Wire(Socket socket)
        {
            socket.NoDelay = true;
            stream = new NetworkStream(socket, true);
        }

        public void Close()
        {
            stream.Close();
        }

        private byte[] ReadExactly(int count)
        {
            byte[] b = new byte[count];
            int done = 0;
            while (done < count)
            {
                int n = stream.Read(b, done, count - done);
                if (n <= 0) throw new EndOfStreamException();
                done += n;
            }
            return b;
        }

        private static void PutAscii(byte[] b, int offset, int width, string value)
        {
            byte[] s = Encoding.ASCII.GetBytes(value);
            Array.Copy(s, 0, b, offset, Math.Min(s.Length, width));
        }

        /// <summary>ResponseHeader (30 bytes): LOGON, success, version 11, no crypto, "NON".</summary>
        private static byte[] ResponseHeader()
        {
            byte[] b = new byte[30];
            PutAscii(b, 0, 5, "LOGON");
            b[10] = 11;
            PutAscii(b, 16, 12, "NON");
            return b;
        }

        /// <summary>The logon handshake; returns false if the client gave up.</summary>
        public bool LogOn()
        {
            byte[] request = ReadExactly(147);
            if (BitConverter.ToUInt16(request, 0) < 11) return false;
            stream.Write(ResponseHeader(), 0, 30);
            byte[] echo = ReadExactly(178);
            if (BitConverter.ToUInt32(echo, 6) != 0) return false;
            byte[] logOnData = ReadExactly(1032);
            int end = 8 + 512;
            while (end < logOnData.Length && logOnData[end] != 0) end++;
            UserId = Encoding.UTF8.GetString(logOnData, 8 + 512, end - 8 - 512);
            byte[] response = new byte[178];
            Array.Copy(ResponseHeader(), response, 30);
            Array.Copy(BitConverter.GetBytes(HostISeries), 0, response, 30, 4);
            Array.Copy(BitConverter.GetBytes(0x070500), 0, response, 34, 4);
            Array.Copy(BitConverter.GetBytes(37), 0, response, 38, 4);
            stream.Write(response, 0, 178);
            return true;
        }

        /// <summary>
        /// Reads one client turn: data messages up to the one that carries the turnaround flag (or a
        /// no-data turnaround). Each message is an XCom frame with a 4-byte prefix; the records of
        /// all frames are returned in order.
        /// </summary>
        public List<Rec> ReceiveTurn()
        {
            MemoryStream records = new MemoryStream();
            while (true)
            {
                byte[] header = ReadExactly(20);
                int dataLen = BitConverter.ToInt32(header, 0);
                int compressedLen = BitConverter.ToInt32(header, 4);
                bool turnaround = (BitConverter.ToUInt32(header, 8) & 1) != 0;
                int length = compressedLen != 0 ? compressedLen : dataLen;
                if (length > 0)
                {
                    byte[] frame = ReadExactly(length);
                    records.Write(frame, 4, frame.Length - 4);
                }
                if (turnaround) break;
            }
            List<Rec> result = new List<Rec>();
            byte[] all = records.ToArray();
            int pos = 0;
            while (pos + 3 <= all.Length)
            {
                int len = all[pos] * 256 + all[pos + 1];
                if (len < 3 || pos + len > all.Length) throw new InvalidDataException("Broken XCom record.");
                byte[] r = new byte[len];
                Array.Copy(all, pos, r, 0, len);
                result.Add(new Rec(r));
                pos += len;
            }
            return result;
        }

        /// <summary>
        /// Sends the reply records as XCom frames of at most 4096 bytes, one data message each; the
        /// last message carries the turnaround flag, handing the turn back to the client.
        /// </summary>
        public void SendTurn(List<Rec> reply)
        {
            MemoryStream all = new MemoryStream();
            foreach (Rec r in reply) all.Write(r.Data, 0, r.Length);
            byte[] data = all.ToArray();
            int pos = 0;
            do
            {
                int chunk = Math.Min(4096, data.Length - pos);
                byte[] message = new byte[20 + 4 + chunk];
                Array.Copy(BitConverter.GetBytes(chunk + 4), 0, message, 0, 4);
                if (pos + chunk >= data.Length) message[8] = 1;
                message[20] = (byte)((chunk + 4) >> 8);
                message[21] = (byte)(chunk + 4);
                Array.Copy(data, pos, message, 24, chunk);
                stream.Write(message, 0, message.Length);
                pos += chunk;
            }
            while (pos < data.Length);
            stream.Flush();
        }
    }
}
