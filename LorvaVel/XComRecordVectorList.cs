/*
 * Builds and parses a vector-list record in the base buffer, using one cursor that starts after
 * the first three bytes. Each entry is a two-byte vector number followed by a field value, which
 * XComDataConversion writes or reads at the cursor. BufferRecord takes the record length from the
 * cursor, and BufferReset rewinds the cursor to offset 3. PrepareBufferOverflow saves the bytes
 * past a send limit, and UseBufferOverflow copies them back to offset 3 to start the next record.
 */
using System;
using System.Text;

namespace LorvaVel
{
    class XComRecordVectorList : XComRecord
    {
        private int m_BufferPosition;
        private byte[] m_BufferOverflow;
        private int m_BufferOverflowLength;

        public XComRecordVectorList(MultilingualString strings, Logger log)
            : base(XComRecordType.VectorList, 85000, strings, log)
        {
            m_BufferPosition = 3;
            m_Strings = strings;
            m_Log = log;
        }

        public override int BufferRecord(bool connected, ConnectionType connectionType, XComDataConversion dataConversion)
        {
            // The cursor marks the end of the written entries, so the length must be set before
            // the base call runs.
            m_RecordLength = m_BufferPosition;
            base.BufferRecord(connected, connectionType, dataConversion);
            return m_RecordLength;
        }

        public int BufferRecordData(bool connected, ConnectionType connectionType, XComDataConversion dataConversion, short vectorNumber, XComField field, XComFieldValue value)
        {
            ushort buffer = (ushort)vectorNumber;
            // The vector number is written in the machine's byte order.
            short length = (short)BitConverter.GetBytes(buffer).Length;
            for (short i = 0; i < length; i++)
            {
                m_Buffer[m_BufferPosition] = BitConverter.GetBytes(buffer)[i];
                m_BufferPosition += 1;
            }
            int num;
            int num3;
            if (connectionType == ConnectionType.ComPort)
            {
                // The space limit depends on the connection, and num3 is the room left after the
                // cursor. For example, a cursor at 105 on a COM port leaves 10240 - 105 = 10135
                // bytes.
                num = 10240;
                num3 = num - m_BufferPosition;
            }
            else
            {
                num = 65552;
                num3 = num - m_BufferPosition;
            }
            int num4 = m_BufferPosition;
            int num5 = dataConversion.ConvertVectorToServer(field, value, num3, connectionType, m_Buffer, num4);
            if (num5 > 0)
            {
                m_BufferPosition += num5;
            }
            else
            {
                // If the conversion writes nothing, the two vector-number bytes are taken back, so
                // no entry is left half written.
                m_BufferPosition -= 2;
            }
            return num5;
        }

        public int BufferReset()
        {
            // Only bytes 3 up to the cursor are zeroed; the first three bytes are kept.
            Array.Clear(m_Buffer, 3, m_BufferPosition - 3);
            m_BufferPosition = 3;
            return 3;
        }

        public void PrepareBufferOverflow(int bytesToSend)
        {
            // For example, a cursor at 10300 with 10240 bytes to send saves 60 bytes and truncates
            // the cursor to 10240.
            int num = m_BufferPosition - bytesToSend;
            m_BufferOverflowLength = num;
            byte[] array = new byte[num];
            m_BufferOverflow = array;
            Array.ConstrainedCopy(m_Buffer, bytesToSend, m_BufferOverflow, 0, num);
            m_BufferPosition = bytesToSend;
        }

        public int UseBufferOverflow()
        {
            // The saved bytes go to offset 3, so the cursor becomes 60 + 3 = 63 in the example
            // above.
            Array.ConstrainedCopy(m_BufferOverflow, 0, m_Buffer, 3, m_BufferOverflowLength);
            int num = m_BufferOverflowLength + 3;
            m_BufferPosition = num;
            return num;
        }

        public short GetNextVectorNumberFromBuffer(ConnectionType connectionType, XComDataConversion dataConversion)
        {
            int num = m_BufferPosition;
            byte[] array = m_Buffer;
            // This reads the low byte first, whatever the machine's byte order, and then advances
            // the cursor past the two bytes.
            short result = (short)((int)array[num + 1] << 8 | (int)array[num]);
            m_BufferPosition = num + 2;
            return result;
        }

        public int GetNextFieldFromBuffer(ConnectionType connectionType, XComDataConversion dataConversion, XComField field, XComFieldValue value)
        {
            int num = dataConversion.ConvertVectorToClient(field, connectionType, m_Buffer, m_BufferPosition, value);
            if (num > 0)
            {
                m_BufferPosition += num;
            }
            return num;
        }

        public bool IsIncompleteString()
        {
            byte[] array = new byte[4];
            // This reads four bytes starting at cursor + 4 as a length. It reports true when that
            // length would run past offset 65535.
            int num = m_BufferPosition + 4;
            for (short num2 = 0; num2 < 4; num2 += 1)
            {
                array[(int)num2] = m_Buffer[num];
                num += 1;
            }
            int num3 = (int)BitConverter.ToUInt32(array, 0);
            return m_BufferPosition + num3 > 65535;
        }

        public void Merge(XComRecordVectorList part2)
        {
            // 65535 + 19465 = 85000, the size value passed to the base constructor.
            Array.ConstrainedCopy(part2.m_Buffer, 3, m_Buffer, 65535, 19465);
        }
    }
}
