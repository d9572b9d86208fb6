/*
 * Builds the outgoing 0x42 record for an IO module call. The constructor only stores the values.
 * BufferRecord then lays them out after the record header and hands the buffer to
 * XComRecord.BufferRecord. The request and cursor ids take 2 bytes each. The two object ids, the
 * block size and the select limit take 4 bytes each. A 2-character return code comes last, which
 * makes 22 bytes of fields within the 25-byte size given to the base.
 */
using System;
using System.Text;

namespace LorvaVel
{	
	/// <summary>
	/// Class to call IOModule with request method.
	/// </summary>
	class XComRecordCallIOModule : XComRecord
	{
		#region Fields

		Int16 m_DBMRequest;
		Int16 m_CursorId;
		UInt32 m_FunctionNetObjectId;
		UInt32 m_DBMNetObjectId;
		int m_BlockSize;
		int m_SelectLimit;
		string m_DBMReturnCode;

		#endregion

		#region Constructors

		/// <summary>
		/// Create the record in the CallIOModule class.
		/// </summary>
		public XComRecordCallIOModule( Int16 dbmRequest, Int16 cursorId, 
			UInt32 functionNetObjectId, UInt32 dbmNetObjectId,
			int blockSize, int selectLimit, 
			string dbmReturnCode,
            MultilingualString strings, Logger log )
			:
            base( (byte) 0x42, 25, strings, log )
		{
			m_RecordLength = 0;
			m_DBMRequest = dbmRequest;
			m_CursorId = cursorId;
			m_FunctionNetObjectId = functionNetObjectId;
			m_DBMNetObjectId = dbmNetObjectId;
			m_BlockSize = blockSize;
			m_SelectLimit = selectLimit;
			m_DBMReturnCode = dbmReturnCode;
		}

        #endregion

        #region Methods

        /// <summary>
        /// When not connected it zeroes the length and throws, so nothing is buffered.
        /// </summary>
        public override int BufferRecord( bool connected, ConnectionType connectionType, XComDataConversion dataConversion )
		{
			int position = XComRecord.XCOM_HEADER_LENGTH;

			if ( !connected )
			{
				m_RecordLength = 0;
				throw new XComNoConnectionException( m_Strings );
			}

			//DBM Request 
			short dbmRequestLength = (short) ( BitConverter.GetBytes( m_DBMRequest ).Length );
			// Copies the 2 bytes in the machine's byte order, one at a time, moving position along
			// with them.
			for ( short i = 0; i < dbmRequestLength; i++, position++ )
			{
				m_Buffer[position] = BitConverter.GetBytes( m_DBMRequest )[i];
			}
			
			//CursorID
			short cursorIdLength = (short) ( BitConverter.GetBytes( m_CursorId ).Length );
			for ( short i = 0; i < cursorIdLength; i++, position++ )
			{
				m_Buffer[position] = BitConverter.GetBytes( m_CursorId )[i];
			}
			
			//Function Id
			Array.ConstrainedCopy( BitConverter.GetBytes( m_FunctionNetObjectId ), 0, m_Buffer, position, XComDataConverter.CInt32 ); 
			// The copy above does not move position, so it is advanced here by the 4 bytes
			// written.
			position += 4;
			
			//DBM Net Id 
			Array.ConstrainedCopy( BitConverter.GetBytes( m_DBMNetObjectId ), 0, m_Buffer, position, XComDataConverter.CInt32 ); 
			position += 4;
			
			//Block Size
			short blockSizeLength = (short) ( BitConverter.GetBytes( m_BlockSize ).Length );
			for ( short i = 0; i < blockSizeLength; i++, position++ )
			{
				m_Buffer[position] = BitConverter.GetBytes( m_BlockSize )[i];
			}

			//Select Limit
			short selectLimitLength = (short) ( BitConverter.GetBytes( m_SelectLimit ).Length );
			for ( short i = 0; i < selectLimitLength; i++, position++ )
			{
				m_Buffer[position] = BitConverter.GetBytes( m_SelectLimit )[i];
			}
			
			//DBM Return Code
			dataConversion.XConvertDataDefault( 2, m_DBMReturnCode.ToCharArray(), 'S', connectionType, m_Buffer, position );
			// The record ends just past the return code.
			m_RecordLength = position + 2;

			base.BufferRecord( connected, connectionType, dataConversion );
			return m_RecordLength;

		}

        #endregion
    }
}
