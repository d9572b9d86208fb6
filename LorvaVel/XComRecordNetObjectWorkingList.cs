/*
 * Serializes one working list description at fixed absolute positions from byte 68. The slots hold
 * an existence flag, list name, type, entry length, counters, page size, filler runs, a list flag
 * and the list version. The constructor only stores the caller's values. BufferRecord writes them
 * only when connected, then records length and count and calls the base. When disconnected it does
 * not throw; the cursor stays at 68 and that value is returned.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace LorvaVel
{
    /// <summary>
    /// Object Record - Object type Working List.
    /// </summary>
    internal class XComRecordNetObjectWorkingList
        : XComRecordNetObject
    {
        private string m_Name;
        private char m_Type;
        private int m_EntryLength;
        private int m_MaxEntries;
        private int m_CountEntries;
        private int m_CurrentEntry;
        private short m_FieldCount;
        private short m_PageSize;
        /// <summary>
        /// This field chooses what goes into the entry-size slot: a version above -2 sends
        /// m_EntryLength, while -2 or lower sends -1. It is also written as the last slot of the
        /// record.
        /// </summary>
        private short m_ListVersion;

        public XComRecordNetObjectWorkingList(uint objectId, uint linkedObjectId, string objectName, short listVersion, string name, char type, int entryLength, int maxEntries
            , int countEntries, int currentEntry, short fieldCount, short pageSize, MultilingualString strings, Logger log)
            : base((byte)(XComRecordNetObjectTypes.WorkingList), (int)XComRecordNetObjectWorkingListSizes.Entry, objectId, linkedObjectId, objectName, strings, log)
        {
            m_ListVersion = listVersion;
            m_Name = name;
            m_Type = type;
            m_EntryLength = entryLength;
            m_MaxEntries = maxEntries;
            m_CountEntries = countEntries;
            m_CurrentEntry = currentEntry;
            m_FieldCount = fieldCount;
            m_PageSize = pageSize;
        }

        public override int BufferRecord(bool connected, ConnectionType connectionType, XComDataConversion dataConversion)
        {
            // Data block offset.
            int locationInBuffer = 68;

            char[] charBuffer = new char[1];

            // Positions 68 through 101 are hard-coded rather than accumulated. The name slot
            // therefore spans 69 to 80, and the Listname, Flag and EntryLength widths must fit
            // those gaps.
            if (connected)
            {
                // Flag, this object still exists.
                m_Buffer[68] = 1;

                // Sort list name.
                dataConversion.XConvertDataToServer(
                    Convert.ToInt32(XComRecordNetObjectWorkingListSizes.Listname),
                    m_Name.ToCharArray(),
                    connectionType,
                    false,
                    (sbyte)' ',
                    false,
                    m_Buffer,
                    69);

                // Sort type.
                charBuffer[0] = (char)m_Type;
                dataConversion.XConvertDataToServer(
                    Convert.ToInt32(XComRecordNetObjectWorkingListSizes.Flag),
                    charBuffer,
                    connectionType,
                    false,
                    (sbyte)' ',
                    false,
                    m_Buffer,
                    80);

                // Length of working list entry.
                Array.ConstrainedCopy(BitConverter.GetBytes(m_EntryLength), 0, m_Buffer, 81, Convert.ToInt32(XComRecordNetObjectWorkingListSizes.EntryLength));

                // Size of sort working list entry.
                if (m_ListVersion > -2)
                    dataConversion.ConvertNumeric(m_EntryLength, 'S', m_Buffer, 83);
                else
                    dataConversion.ConvertNumeric(-1, 'S', m_Buffer, 83);

                // Max entries in sort working list.
                dataConversion.ConvertNumeric(m_MaxEntries, 'S', m_Buffer, 87);

                // Current number of entries in sort working list.
                dataConversion.ConvertNumeric(m_CountEntries, 'S', m_Buffer, 91);

                // Current entry position in sort working list.
                dataConversion.ConvertNumeric(m_CurrentEntry, 'S', m_Buffer, 95);

                // Number of fields on a sort working list entry.
                dataConversion.ConvertNumeric(m_FieldCount, 'S', m_Buffer, 99);
                // The numeric values above sit at 83, 87, 91, 95 and 99, four apart for the int
                // values and two for the field count. That is why the cursor resumes at 101.
                locationInBuffer = 101;

                // Reserved.
                for (uint i = Convert.ToUInt32(XComRecordNetObjectWorkingListSizes.Reserved); i > 0; i--)
                {
                    m_Buffer[locationInBuffer] = (byte)0;
                    locationInBuffer++;
                }

                // Client Page Size.
                dataConversion.ConvertNumeric(m_PageSize, 'S', m_Buffer, locationInBuffer);
                // Page size takes 2 bytes, matching the short that was converted.
                locationInBuffer += 2;

                // Reserved.
                for (uint i = 2; i > 0; i--)
                {
                    m_Buffer[locationInBuffer] = (byte)0;
                    locationInBuffer++;
                }

                // Zero total byte counter.
                for (uint i = 12; i > 0; i--)
                {
                    // This run writes twelve bytes of value 255, and the next run writes twelve
                    // zero bytes.
                    m_Buffer[locationInBuffer] = 255;
                    locationInBuffer++;
                }

                // Zero total byte counter.
                for (uint i = 12; i > 0; i--)
                {
                    m_Buffer[locationInBuffer] = (byte)0;
                    locationInBuffer++;
                }

                // Sort working list flag
                charBuffer[0] = (char)'N';
                dataConversion.XConvertDataToServer(
                    Convert.ToInt32(XComRecordNetObjectWorkingListSizes.ListFlag),
                    charBuffer,
                    connectionType,
                    false,
                    (sbyte)' ',
                    false,
                    m_Buffer,
                    locationInBuffer);
                // The cursor advances by the ListFlag width, so the byte just before it is the
                // last byte the flag conversion wrote.
                locationInBuffer += Convert.ToInt32(XComRecordNetObjectWorkingListSizes.ListFlag);

                // 7 * reserved
                byte reserved = m_Buffer[locationInBuffer - 1];
                // The seven following bytes repeat that last converted byte of the 'N' flag, so
                // they carry the same encoded character.
                for (uint i = 7; i > 0; i--)
                {
                    m_Buffer[locationInBuffer] = reserved;
                    locationInBuffer++;
                }

                // sortlist version.
                dataConversion.ConvertNumeric(m_ListVersion, 'S', m_Buffer, locationInBuffer);
                // The cursor ends 2 bytes after the list version, and that final position becomes
                // the record length.
                locationInBuffer += 2;

            }
            // Block size and record length are both the absolute end position, and the object
            // count is always 1.
            m_BlockSize = locationInBuffer;
            m_ObjectsInBlock = 1;
            m_RecordLength = locationInBuffer;
            base.BufferRecord(connected, connectionType, dataConversion);
            return locationInBuffer;
        }
    }
}
