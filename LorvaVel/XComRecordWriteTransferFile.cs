/*
 * Holds one write-transfer-file record: a data length at buffer offset 3 and data bytes from
 * offset 14. To send, BufferRecordTextData or BufferRecordBinaryData fills data, BufferRecord
 * writes the length and sets the record length, and BufferReset must run before the next chunk. To
 * receive, SetFromBuffer reads the length and copies the data into Data, and GetDataAsText
 * converts it for text files.
 */
using System;
using System.Runtime.InteropServices;

namespace LorvaVel
{
    [ComVisible(false)]
    class XComRecordWriteTransferFile : XComRecord
    {
        private int m_BufferPosition;
        private int m_Length;
        private byte[] m_Data;

        public XComRecordWriteTransferFile(MultilingualString strings, Logger log)
            : base(51, 9014, strings, log)
        {
            m_RecordLength = 0;
            m_BufferPosition = 14;
            m_Length = 0;
            m_Data = new byte[9000];
        }

        public int Length
        {
            get { return m_Length; }
        }
        
        public byte[] Data
        {
            get { return m_Data; }
        }

        public override int BufferRecord(bool connected, ConnectionType connectionType, XComDataConversion dataConversion)
        {
            dataConversion.SetComInteger(m_Length, m_Buffer, 3);

            m_RecordLength = m_BufferPosition;
            base.BufferRecord(connected, connectionType, dataConversion);
            return m_RecordLength;
        }

        public int BufferRecordTextData(bool connected, ConnectionType connectionType, XComDataConversion dataConversion, char[] data, int length)
        {
            // Both fill methods add to m_Length and advance the position, so two calls before
            // BufferRecord append.
            m_Length += length;
            int result = dataConversion.XConvertDataDefault(length, data, 'S', connectionType, m_Buffer, m_BufferPosition);
            // The position advances by length, one buffer byte per character.
            m_BufferPosition += length;
            return result;
        }

        public int BufferRecordBinaryData(bool connected, ConnectionType connectionType, XComDataConversion dataConversion, byte[] data, int length)
        {
            m_Length += length;
            for (int i = 0; i < length; i++)
            {
                m_Buffer[m_BufferPosition] = data[i];
                m_BufferPosition++;
            }
            return 0;
        }
        
        public int BufferReset()
        {
            // Clears from the length field at offset 3 through the last data byte.
            Array.Clear(m_Buffer, 3, m_BufferPosition - 3);
            m_BufferPosition = 14;
            m_Length = 0;
            return m_BufferPosition;
        }

        public void SetFromBuffer(ConnectionType connectionType, XComDataConversion dataConversion)
        {
            dataConversion.GetComInteger(m_Buffer, 3, ref m_Length);
            // The received length sets the copy size; over 9000 makes Array.Copy throw
            // ArgumentException.
            Array.Copy(m_Buffer, 14, m_Data, 0, m_Length);
        }

        public byte[] GetDataAsText(ConnectionType connectionType, XComDataConversion dataConversion)
        {
            int length = m_Length;
            byte[] data = new byte[length];

            dataConversion.XConvertDataToClient(length, m_Data, 0, connectionType, false, data, 0);

            return data;
        }
    }
}
