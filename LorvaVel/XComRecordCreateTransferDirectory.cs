using System;

namespace LorvaVel
{	
	/// <summary>
	/// Summary description for XComRecordCreateTransferDirectory.
	/// </summary>
	class XComRecordCreateTransferDirectory : XComRecord
	{
		#region Fields
		string m_Path;
		int m_Length;
		#endregion

        #region Constructors

        /// <summary>
        /// Constructor for the record
        /// </summary>
        public XComRecordCreateTransferDirectory( string path, MultilingualString strings, Logger log )
            :
            base( (byte) 0x31, 270, strings, log )
        {
            m_Path = path;
            m_Strings = strings;
            m_Log = log;
        }

		/// <summary>
		/// Constructor for the record.
		/// </summary>
        public XComRecordCreateTransferDirectory( MultilingualString strings, Logger log )
            :
            base( (byte) 0x31, 270, strings, log )
		{
            m_Strings = strings;
            m_Log = log;
		}
        #endregion

		#region Properties
		public int Length
		{
			get
			{
				return m_Length;
			}
		}
		public string Path
		{
			get
			{
				return m_Path;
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
			// When not connected this returns 0 without throwing, unlike records that raise
			// XComNoConnectionException.
			if ( connected )
			{		
				// The path's real length goes before the path. The path field itself is
				// fixed-width from offset 14, with 0x20 passed as filler, so the record is always
				// 270 bytes whatever the path length.
				dataConversion.SetComInteger( m_Path.Length, m_Buffer, XComRecord.XCOM_HEADER_LENGTH);
				dataConversion.XConvertDataToServer( XComRecord.XCOM_PATH_LENGTH, m_Path.ToCharArray(), connectionType, false, 0x20, false, m_Buffer, 14 ); 
				m_RecordLength = 270;

				base.BufferRecord( connected, connectionType, dataConversion );
			}
			else
			{
				m_RecordLength = 0;
			}
			return m_RecordLength;
		}		

		public void SetFromBuffer( ConnectionType connectionType, XComDataConversion dataConversion ) 
		{
			int pathLength = 0;
			dataConversion.GetComInteger( m_Buffer, 3, ref pathLength);
			byte[] path = new byte[XComRecord.XCOM_PATH_LENGTH];
			// Reads the fixed-width path field from offset 14, where BufferRecord writes it.
			dataConversion.XConvertDataToClient( 256, m_Buffer, 14, connectionType, false, path, 0 ); 
			m_Path = XComField.ByteArrayToString( path ); 
		}

		#endregion         
    }
}
