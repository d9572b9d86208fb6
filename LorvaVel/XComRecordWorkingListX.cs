using System;

namespace LorvaVel
{
    /// <summary>
    /// Summary description for XComRecordWorkingListX.
    /// </summary>
    class XComRecordWorkingListX : XComRecord
    {
        #region Fields

        private int m_CountEntries;
        private int m_BufferPosition;

        private byte[] m_BufferOverflow;
        private int m_BufferOverflowLength;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor for the record.
        /// </summary>
        public XComRecordWorkingListX( int totalEntries, MultilingualString strings, Logger log )
            :
            base( (byte) 0x81, 85000, strings, log )
        {
            // The 85000-byte buffer leaves room for a second packet to be merged in after byte
            // 65535.
            m_CountEntries = totalEntries;
        }

        /// <summary>
        /// The count stays 0 until SetHeaderFromBuffer reads it.
        /// </summary>
        public XComRecordWorkingListX( MultilingualString strings, Logger log )
            :
            base( (byte) 0x81, 85000, strings, log )
        {
            m_Strings = strings;
            m_Log = log;
        }

        #endregion

        #region Properties

        public int CountEntries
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
            // Sends whatever has been built so far. The position is 0, and so is the length, until
            // BufferRecordHeader or SetHeaderFromBuffer sets it.
            m_RecordLength = m_BufferPosition;
            base.BufferRecord( connected, connectionType, dataConversion );
            return m_RecordLength;
        }

        public int BufferRecordHeader( bool connected, ConnectionType connectionType,
            XComDataConversion dataConversion )
        {
            // Writes the 4-byte entry count after the header in machine byte order, and field data
            // starts right after it.
            m_BufferPosition = XComRecord.XCOM_HEADER_LENGTH;

            short countEntryLength = (short) BitConverter.GetBytes( m_CountEntries ).Length;
        
            for ( short index = 0; index < countEntryLength; index++ )
            {
                m_Buffer[m_BufferPosition++] = BitConverter.GetBytes( m_CountEntries )[index];
            }
            
            return m_BufferPosition;
        }

        public int BufferRecordData( bool connected, ConnectionType connectionType, XComDataConversion dataConversion,
            XComField field, XComFieldValue value )
        {
            int bufferLength;

            // Connection type 0 allows 10240 bytes and the others 65552. The converter gets only
            // the room left after the current position.
            if ( (short) connectionType == 0 ) //MSWin
            {
                bufferLength = 10240;
            }
            else //AIX, AS400
            {
                bufferLength = 65552;
            }

            int startPosition = m_BufferPosition;

            //Convert to server data type - after last field in row filler part will add
            int convertedLength = dataConversion.ConvertVectorToServer( field, value,
                bufferLength - startPosition, connectionType, m_Buffer, startPosition );

            // The position advances only on a positive result, and a result of 0 or less is
            // returned unchanged to the caller.
            if ( convertedLength > 0 )
            {
                m_BufferPosition += convertedLength;
            }

            return convertedLength;
        }

        public int BufferReset()
        {
            Array.Clear( m_Buffer, 7, m_BufferPosition + 1 );
            // Keeps the 7-byte header and count prefix and drops the field data.
            m_BufferPosition = 7;
            return m_BufferPosition;
        }

        public void PrepareBufferOverflow( int bytesToSend )
        {
            // Splits at bytesToSend: later bytes are saved and the position shrinks so only the
            // first part is sent. Example: position 10300 and bytesToSend 10240 save 60 bytes. A
            // bytesToSend past the position throws.
            m_BufferOverflowLength = m_BufferPosition - bytesToSend;
            m_BufferOverflow = new byte[m_BufferOverflowLength];
            Array.ConstrainedCopy( m_Buffer, bytesToSend, m_BufferOverflow, 0, m_BufferOverflowLength );
            m_BufferPosition = bytesToSend;
        }

        public int UseBufferOverflow()
        {
            // Puts the saved bytes back after the 7-byte prefix, so the 60-byte example leaves the
            // position at 67. PrepareBufferOverflow must run first.
            Array.ConstrainedCopy( m_BufferOverflow, 0, m_Buffer, 7,
                m_BufferOverflowLength );
            m_BufferPosition = m_BufferOverflowLength + 7;
            return m_BufferPosition;
        }

        public void SetHeaderFromBuffer()
        {
            //Get CountEntries Length (4 bytes)
            m_BufferPosition = 3;
            // The count is read at XCOM_HEADER_LENGTH, but the position is set from the literals 3
            // + 4, matching the 7 used by BufferReset and UseBufferOverflow.
            byte[] dataBytes = new byte[4];

            int bufferIndex = XComRecord.XCOM_HEADER_LENGTH;
            
            for ( short byteIndex = 0; byteIndex < dataBytes.Length; byteIndex++ )
            {
                dataBytes[byteIndex] = m_Buffer[bufferIndex++];
            }
            m_CountEntries = BitConverter.ToInt32( dataBytes, 0 );

            m_BufferPosition += 4;
        }

        public int GetNextFieldFromBuffer( ConnectionType connectionType, XComDataConversion dataConversion,
            XComField field, XComFieldValue value )
        {
            // As in BufferRecordData, the position moves only on a positive length.
            int convertedLength = dataConversion.ConvertVectorToClient( field, connectionType, m_Buffer, m_BufferPosition, value );

            if ( convertedLength > 0 )
            {
                m_BufferPosition += convertedLength;
            }

            return convertedLength;
        }

        /// <summary>
        /// Determine if we received the whole string, or only a part of the string.
        /// </summary>
        /// <returns></returns>
        public bool IsIncompleteString()
        {
            // Reads a 4-byte length 4 bytes past the current position and checks whether the
            // string would end beyond 65535, the end of the first packet. Example: position 65000
            // with length 600 ends at 65600, so the string is incomplete.
            byte[] dataBytes = new byte[4];

            //Get to the count part.
            int bufferIndex = m_BufferPosition + 4;

            for( short byteIndex = 0; byteIndex < dataBytes.Length; byteIndex++ )
            {
                dataBytes[byteIndex] = m_Buffer[bufferIndex++];
            }
            
            int countEntries = (int) BitConverter.ToUInt32( dataBytes, 0 );

            //See if end of string has been reached before end of buffer.
            if( m_BufferPosition + countEntries > 65535 )
                return true;

            return false;
        }

        /// <summary>
        /// This method merges the second packet with the first packet sent from the server.
        /// </summary>
        public void Merge( XComRecordWorkingListX part2 )
        {
            // Places part2's data, minus its 7-byte prefix, at offset 65535 and fills to 85000.
            // That is 19465 bytes, so part2's buffer must hold at least 19472.
            Array.ConstrainedCopy( part2.m_Buffer, 7, m_Buffer, 65535, 85000 - 65535 );
        }

        #endregion

      
    }
}
