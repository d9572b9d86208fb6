/*
 * Encodes a where object as a sequence of 4-byte entries starting at byte 68. Each entry is a flag
 * byte of 1, one converted token character, and a 2-byte vector number in platform byte order.
 * Tokens and vector numbers are paired by index, and the vector array sets the entry count.
 * Disconnected buffering zeroes the record length and throws XComNoConnectionException.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace LorvaVel
{
    /// <summary>
    /// Object Record - Object type Where.
    /// </summary>
    internal class XComRecordNetObjectWhere
        : XComRecordNetObject
    {
        private List<char> m_Tokens;
        private short[] m_VectorNumbers;

        /// <summary>
        /// The base size is 4 bytes per vector number, because sizeof(short) and sizeof(char) are
        /// both 2 in C#, so 3 entries give 12.
        /// </summary>
        public XComRecordNetObjectWhere(uint objectId, uint linkedObjectId, string objectName, List<char> tokens, short[] vectorNumbers, MultilingualString strings, Logger log)
            : base((byte)(XComRecordNetObjectTypes.Where), vectorNumbers.Length * (sizeof(short) + sizeof(char)), objectId, linkedObjectId, objectName, strings, log)
        {
            m_Tokens = tokens;
            m_VectorNumbers = vectorNumbers;
        }

        public override int BufferRecord(bool connected, ConnectionType connectionType, XComDataConversion dataConversion)
        {
            int locationInBuffer = 68;

            char[] charBuffer = new char[1];

            if (!connected)
            {
                m_RecordLength = 0;
                throw new XComNoConnectionException(m_Strings);
            }

            // Add Where data to buffer
            for (int i = 0; i < m_VectorNumbers.Length; i++)
            {
                // Flag
                m_Buffer[locationInBuffer] = 1;
                locationInBuffer++;

                // Token.
                charBuffer[0] = (char)m_Tokens[i];
                // tokens must hold at least as many items as vectorNumbers, or the List indexer
                // throws ArgumentOutOfRangeException; any extra tokens are ignored.
                dataConversion.XConvertDataToServer(
                    1,
                    charBuffer,
                    connectionType,
                    false,
                    (sbyte)' ',
                    false,
                    m_Buffer,
                    locationInBuffer);
                locationInBuffer += 1;

                // Vector number.
                short n = (short)m_VectorNumbers[i];
                for (short j = 0; j < BitConverter.GetBytes(n).Length; j++)
                {
                    m_Buffer[locationInBuffer] = BitConverter.GetBytes(n)[j];
                    locationInBuffer++;
                }
            }
            m_BlockSize = locationInBuffer - Convert.ToInt32(XComRecordNetObjectOffsets.Data);
            // The object count is the number of vector numbers, so an empty array yields a count
            // of 0 and an empty block.
            m_ObjectsInBlock = m_VectorNumbers.Length;
            m_RecordLength = locationInBuffer;
            base.BufferRecord(connected, connectionType, dataConversion);
            return locationInBuffer;
        }
    }
}
