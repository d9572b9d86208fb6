using System;

namespace LorvaVel
{	
	/// <summary>
	/// Summary description for XComRecordActivate.
	/// </summary>
	class XComRecordActivate : XComRecord
	{
		#region Fields

		UInt32 m_ObjectId;
		Int16 m_Sequence;

		#endregion

		#region Consructors

		/// <summary>
		/// Constructor for the record
		/// </summary>
		public XComRecordActivate( byte recordType, UInt32 objectId, Int16 sequence,
            MultilingualString strings, Logger log )
			:
            base(  recordType, 9, strings, log )
		{
			m_RecordLength = 0;
			m_ObjectId = objectId;
			m_Sequence = sequence;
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
			// Without a connection the length is cleared and XComNoConnectionException is thrown,
			// so nothing is written.
			if ( !connected )
			{
				m_RecordLength = 0;
				throw new XComNoConnectionException( m_Strings );
			}
			else
			{
				Array.ConstrainedCopy( BitConverter.GetBytes( m_ObjectId ), 0, m_Buffer, XComRecord.XCOM_HEADER_LENGTH, XComDataConverter.CInt32 ); 
				// Seven is where the 4-byte object id ends and must stay equal to
				// XCOM_HEADER_LENGTH plus 4. The 2-byte sequence then ends the record at 9, the
				// size given to the base.
				int position = 7;
				short length = (short) ( BitConverter.GetBytes( m_Sequence ).Length );

				for ( short i = 0; i < length; i++, position++ )
				{
					m_Buffer[position] = BitConverter.GetBytes( m_Sequence )[i];
				}			

				m_RecordLength = position;

				base.BufferRecord( connected, connectionType, dataConversion );
			}

			return m_RecordLength;
		}

		#endregion 

	}
}
