/*
 * Builds the record that asks the server to activate a working list. The constructor stores the
 * list number and the list object id. BufferRecord writes both at their fixed offsets and then
 * hands off to the base record. Buffering while disconnected zeroes the record length and throws
 * XComNoConnectionException.
 */
using System;
using System.Text;

namespace LorvaVel
{
    /// <summary>
    /// Record sent to server to activate a working list.
    /// </summary>
    internal class XComRecordActivateWorkingList
        : XComRecord
    {
        private short m_ListNo;
        private UInt32 m_ListObjectId;

        public XComRecordActivateWorkingList(short listNo, UInt32 listObjectId, MultilingualString strings, Logger log)
            : base((byte)65, Convert.ToInt32(XComRecordActivateWorkingListSizes.Entry), strings, log)
        {
            m_RecordLength = 0;
            m_ListNo = listNo;
            m_ListObjectId = listObjectId;
        }

        public override int BufferRecord(bool connected, ConnectionType connectionType, XComDataConversion dataConversion)
        {
            if (!connected)
            {
                m_RecordLength = 0;
                throw new XComNoConnectionException(m_Strings);
            }
            // The list number goes through ConvertNumeric as a signed value. The object id is
            // copied raw as the 4 BitConverter bytes, in platform byte order, into its slot.
            dataConversion.ConvertNumeric(m_ListNo, 'S', m_Buffer, Convert.ToInt32(XComRecordActivateWorkingListSizes.ListNo));
            Array.ConstrainedCopy(BitConverter.GetBytes(m_ListObjectId), 0, m_Buffer, Convert.ToInt32(XComRecordActivateWorkingListSizes.ListObjectId), sizeof(UInt32));

            // The record length is set to the full Entry size before the base call, so the base
            // sees the finished length.
            m_RecordLength = Convert.ToInt32(XComRecordActivateWorkingListSizes.Entry);
            base.BufferRecord(connected, connectionType, dataConversion);
            return m_RecordLength;
        }
    }
}
