/*
 * Packs an array of short vector numbers into an object record, two bytes each in platform byte
 * order, starting at byte 68. The caller supplies the object type byte, so this one class serves
 * several record kinds. Buffering while disconnected zeroes the record length and throws
 * XComNoConnectionException.
 */
using System;
using System.Text;

namespace LorvaVel
{
    /// <summary>
    /// Object Record - Object type VectorNumbers.
    /// </summary>
    internal class XComRecordNetObjectVectorNumbers
        : XComRecordNetObject
    {
        private short[] m_VectorNumbers;

        /// <summary>
        /// The size passed to the base is 2 bytes per number, so 5 numbers give 10.
        /// </summary>
        public XComRecordNetObjectVectorNumbers(uint objectId, uint linkedObjectId, string objectName, byte type, short[] vectorNumbers, MultilingualString strings, Logger log)
            : base(type, vectorNumbers.Length * sizeof(short), objectId, linkedObjectId, objectName, strings, log)
        {
            m_VectorNumbers = vectorNumbers;
        }

        public override int BufferRecord(bool connected, ConnectionType connectionType, XComDataConversion dataConversion)
        {
            int locationInBuffer = 68;

            if (!connected)
            {
                m_RecordLength = 0;
                throw new XComNoConnectionException(m_Strings);
            }

            // Add Vectornumbers to buffer
            for (int i = 0; i < m_VectorNumbers.Length; i++)
            {
                short n = (short)m_VectorNumbers[i];
                // Each number's BitConverter bytes are copied one at a time, giving two bytes per
                // number.
                for (short j = 0; j < BitConverter.GetBytes(n).Length; j++)
                {
                    m_Buffer[locationInBuffer] = BitConverter.GetBytes(n)[j];
                    locationInBuffer++;
                }
            }
            m_BlockSize = locationInBuffer - Convert.ToInt32(XComRecordNetObjectOffsets.Data);
            // The object count equals the number of vector numbers; an empty array gives a count
            // of 0 and an empty block.
            m_ObjectsInBlock = m_VectorNumbers.Length;
            m_RecordLength = locationInBuffer;
            base.BufferRecord(connected, connectionType, dataConversion);
            return locationInBuffer;
        }
    }
}
