using System;

namespace LorvaVel
{	
	/// <summary>
	/// Summary description for XComRecordKeyFieldCount.
	/// </summary>
	class XComRecordKeyFieldCount : XComRecord
	{
		#region Fields
		private Int16 m_Count;
        #endregion

		#region Constructors

		/// <summary>
		/// Constructor for the record.
		/// </summary>
		public XComRecordKeyFieldCount( Int16 count, MultilingualString strings, Logger log )
			:
            base( (byte) 0x56, 5, strings, log )
		{
			m_RecordLength = 0;
			m_Count = count;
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
			// Writes only the 2-byte count, in machine byte order, after the header, and the
			// length is where it ends. When not connected the length is cleared and
			// XComNoConnectionException is thrown.
			int position = XComRecord.XCOM_HEADER_LENGTH;

			if ( !connected )
			{
				m_RecordLength = 0;
				throw new XComNoConnectionException( m_Strings );
			}
			else
			{
				short length = (short) ( BitConverter.GetBytes( m_Count ).Length );

				for ( short i = 0; i < length; i++, position++ )
				{
					m_Buffer[position] = BitConverter.GetBytes( m_Count )[i];
				}
			
				m_RecordLength = position;

				base.BufferRecord( connected, connectionType, dataConversion );
			}
			return m_RecordLength;
		}

		#endregion
    }
}
