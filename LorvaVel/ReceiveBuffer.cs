/*
 * ReceiveBuffer collects socket bytes in one growable array and hands them out from ReadIndex
 * onward. Receive compacts unread bytes to the front, grows the array when needed and appends;
 * Read copies bytes out, HaveRead only skips them.
 */
using System;
using System.Net.Sockets;

namespace LorvaVel
{
    /// <summary>
    /// Bytes read from the Bridge's socket and not yet consumed: Data[ReadIndex..] holds
    /// RemainingRead bytes.
    /// </summary>
    internal class ReceiveBuffer
    {
        private byte[] m_Data = new byte[ZenraVex.Packet.Parameter.DefaultMaxPacketSize * 2];
        private int m_ReadIndex;
        private int m_WriteIndex;

        public ReceiveBuffer(Logger log)
        {
            Log = log;
        }

        public Logger Log { get; set; }

        public byte[] Data
        {
            get { return m_Data; }
        }

        public int ReadIndex
        {
            get { return m_ReadIndex; }
        }

        public int RemainingRead
        {
            get { return m_WriteIndex - m_ReadIndex; }
        }

        /// <summary>
        /// Waits for exactly count more bytes from the socket and appends them.
        /// </summary>
        public void Receive(Socket socket, int count)
        {
            if (count <= 0)
                return;
            // Example: ReadIndex 10, WriteIndex 30 moves 20 unread bytes to 0, leaving ReadIndex
            // 0, WriteIndex 20.
            if (m_ReadIndex > 0)
            {
                Array.Copy(m_Data, m_ReadIndex, m_Data, 0, RemainingRead);
                m_WriteIndex -= m_ReadIndex;
                m_ReadIndex = 0;
            }
            // The new size is the larger of what is needed and double the current size, so
            // repeated growth stays rare.
            if (m_WriteIndex + count > m_Data.Length)
                Array.Resize(ref m_Data, Math.Max(m_WriteIndex + count, m_Data.Length * 2));
            // The write index grows by the count SocketReceive returns.
            m_WriteIndex += Bridge.SocketReceive(socket, m_Data, m_WriteIndex, count, Log);
        }

        /// <summary>
        /// For callers that parse Data in place at ReadIndex; no bounds check.
        /// </summary>
        public void HaveRead(int count)
        {
            m_ReadIndex += count;
        }

        public byte[] Read(int count)
        {
            byte[] data = new byte[count];
            Array.Copy(m_Data, m_ReadIndex, data, 0, count);
            m_ReadIndex += count;
            return data;
        }
    }
}
