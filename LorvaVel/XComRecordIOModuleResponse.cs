using System;

namespace LorvaVel
{
	/// <summary>
	/// Summary description for XComRecordIOModuleResponse.
	/// </summary>
	class XComRecordIOModuleResponse : XComRecord
	{
        #region Properties

		string m_ReturnCode;		
        public string ReturnCode { get { return m_ReturnCode; } }

        Int16 m_CursorId;
        public Int16 CursorId { get { return m_CursorId; } }

		#endregion

        /// <summary>
        /// Constructor for the record.
        /// </summary>
        public XComRecordIOModuleResponse( MultilingualString strings, Logger log )
            :
            base( (byte) 0x47, 8, strings, log )
		{
			m_Strings = strings;
			m_Log = log;
		}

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
			// Receive-only record: nothing is written and the length is returned as it stands.
			return m_RecordLength;
		}

		/// <summary>
		/// Reads the 3-character return code at offset 3 and the 2-byte cursor id at 6, ending at
		/// 8, the record size. The cursor id is taken raw in machine byte order, not through
		/// dataConversion.
		/// </summary>
		public void SetFromBuffer( ConnectionType connectionType, XComDataConversion dataConversion )
		{
			byte[] returnCode = new byte[3];
			dataConversion.XConvertDataToClient( 3, m_Buffer, 3, connectionType, false, returnCode, 0 ); 
			m_ReturnCode = XComField.ByteArrayToString( returnCode );

			byte[] cursorId2 = new byte[2];
			for ( short i = 0, j = 6; i < 2; i++, j++ )
			{
				cursorId2[i] = m_Buffer[j];
			}
			
			m_CursorId = BitConverter.ToInt16( cursorId2, 0 );
		}

        #endregion
    }
}
