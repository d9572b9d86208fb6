/*
 * Carries a list of field values in a 0x17 record with a 32025-byte buffer, both to and from the
 * server. It tracks the current offset in m_BufferPosition. For sending, BufferRecordHeader writes
 * the entry length and the entry count as 11-byte com integers, and BufferRecordData appends each
 * converted field. BufferRecord then takes the offset as the record length, and BufferReset clears
 * the data and rewinds to 25 for the next batch. For receiving, SetHeaderFromBuffer reads the same
 * two integers and leaves the offset at 25, and GetNextFieldFromBuffer converts the fields one
 * after another.
 */
using System;

namespace LorvaVel
{
    /// <summary>
    /// Working list record.
    /// </summary>
    class XComRecordWorkingList : XComRecord
    {
        #region Fields

        private Int16 m_EntryLength;
        private Int16 m_CountEntries;
        /// <summary>
        /// Offset of the next byte to write or read; the header methods and BufferReset set it to
        /// 25, where field data starts.
        /// </summary>
        private int m_BufferPosition;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor for the record.
        /// </summary>
        public XComRecordWorkingList( Int16 entryLength, Int16 countEntries, MultilingualString strings, Logger log )
            :
            base( (byte) 0x17, 32025, strings, log )
        {
            m_EntryLength = entryLength;
            m_CountEntries = countEntries;
        }

        public XComRecordWorkingList( MultilingualString strings, Logger log )
            :
            base( (byte) 0x17, 32025, strings, log )
        {
        }

        #endregion

        #region Properties

        public Int16 EntryLength
        {
            get
            {
                return m_EntryLength;
            }
        }

        public Int16 CountEntries
        {
            get
            {
                return m_CountEntries;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Convert to correct data types when sending / receiving to / from the server.
        /// </summary>
        /// <param name="connected">Is there a connection with the server?</param>
        /// <param name="connectionType">The connection type</param>
        /// <param name="dataConversion">Data conversion class</param>
        /// <returns>Record length</returns> 
        public override int BufferRecord( bool connected, ConnectionType connectionType, XComDataConversion dataConversion )
        {
            // The length is the number of bytes filled so far, so BufferRecordHeader or
            // BufferReset must come first; otherwise the offset is still 0.
            m_RecordLength = m_BufferPosition;
            base.BufferRecord( connected, connectionType, dataConversion );
            return m_RecordLength;
        }

        public int BufferRecordHeader( bool connected, ConnectionType connectionType, XComDataConversion dataConversion )
        {
            m_BufferPosition = 3;
            dataConversion.SetComInteger( m_EntryLength, m_Buffer, 3 );
            // The += runs before the call, so the count goes at 14, 11 bytes after the entry
            // length at 3.
            dataConversion.SetComInteger( m_CountEntries, m_Buffer, m_BufferPosition += 11 );
            // Moves past the count's 11 bytes to 25, where the first field is written.
            return m_BufferPosition += 11;
        }

        public int BufferRecordData( bool connected, ConnectionType connectionType, XComDataConversion dataConversion,
            XComField field, XComFieldValue value )
        {
            //Convert to server data type - after last field in row filler part will add
            // The caller sends the record before it would pass the buffer's 32025 bytes, for
            // every connection type.
            int convertedLength = dataConversion.ConvertVectorToServer( field, value,
                m_Buffer.Length - m_BufferPosition, connectionType, m_Buffer, m_BufferPosition );

            // Each field follows the previous one directly, using the length the conversion
            // reports.
            m_BufferPosition += convertedLength;

            return convertedLength;
        }

        public int BufferReset()
        {
            // Zeroes bytes 25 to 32024, the whole data area, and leaves the first 25 bytes as they
            // are.
            Array.Clear( m_Buffer, 25, 32000 );
            m_BufferPosition = 25;
            return m_BufferPosition;
        }

        public void SetHeaderFromBuffer( ConnectionType connectionType,
            XComDataConversion dataConversion )
        {
            int dataInt = 0;
            m_BufferPosition = 3;
            dataConversion.GetComInteger( m_Buffer, 3, ref dataInt );
            m_BufferPosition += 11;
            // The cast keeps only the low 16 bits, so counts above 32767 wrap.
            m_EntryLength = (Int16) dataInt;

            dataConversion.GetComInteger( m_Buffer, m_BufferPosition, ref dataInt );
            m_BufferPosition += 11;
            // dataInt is reused: it now holds the count read at 14.
            m_CountEntries = (Int16) dataInt;
        }

        public int GetNextFieldFromBuffer( ConnectionType connectionType, XComDataConversion dataConversion,
            XComField field, XComFieldValue value )
        {
            // Fields must be requested in the same order and with the same definitions they were
            // written with, since each read starts where the last one ended.
            int convertedLength = dataConversion.ConvertVectorToClient( field, connectionType, m_Buffer, m_BufferPosition, value );
            m_BufferPosition += convertedLength;
            return convertedLength;

        }

        #endregion

    }
}
