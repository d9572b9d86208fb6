/*
 * Carries a transfer file's name, date, time and one-character type in a 0x61 record of 275 bytes.
 * BufferRecord writes the fields and SetFromBuffer reads them back at the same fixed offsets. The
 * name length goes as a com integer after the header, and the name field starts at offset 14. Date
 * is at 270, time at 272 and type at 274. Date and time are raw 2-byte integers in the machine's
 * byte order, while the text goes through the data conversion for the connection type. The second
 * constructor leaves the fields unset, for records that SetFromBuffer fills.
 */
using System;

namespace LorvaVel
{	
	/// <summary>
	/// Summary description for XComRecordOpenTransferFile.
	/// </summary>
	class XComRecordOpenTransferFile : XComRecord
	{
        #region Fields

		string m_Name;
		char m_Type;
		Int16 m_Date;
		Int16 m_Time;

        #endregion

        #region Constructors

		/// <summary>
		/// Constructor for the record.
		/// </summary>
        public XComRecordOpenTransferFile( string name, Int16 date, Int16 time, char type, 
            MultilingualString strings, Logger log )
            :
            base( (byte) 0x61, 275, strings, log )
        {
            m_RecordLength = 0;
            m_Name = name;
            m_Date = date;
            m_Time = time;
            m_Type = type;
            m_Strings = strings;
            m_Log = log;
        }

        /// <summary>
        /// Constructor for the record.
        /// </summary>
        public XComRecordOpenTransferFile( MultilingualString strings, Logger log )
            :
            base( (byte) 0x61, 275, strings, log )
        {
            m_Strings = strings;
            m_Log = log;
        }
		#endregion

		#region Properties

        public string Name{ get { return m_Name; } }
		public char Type { get { return m_Type; } }
		public Int16 Date { get { return m_Date; } }
		public Int16 Time { get { return m_Time; } }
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
			// When not connected the record length becomes 0 and nothing is thrown, unlike records
			// that raise XComNoConnectionException.
			if ( connected )
			{
				dataConversion.SetComInteger( m_Name.Length, m_Buffer, XComRecord.XCOM_HEADER_LENGTH );
				dataConversion.XConvertDataToServer( XComRecord.XCOM_PATH_LENGTH, m_Name.ToCharArray(), connectionType, false, 0x20, false, m_Buffer, 14 ); 
				// Date starts at 270, where the name field that began at 14 ends.
				int position = 270;

				short length = (short) ( BitConverter.GetBytes( m_Date ).Length );
				// Writes the date's 2 bytes at 270 and 271, moving position to 272.
				for ( short i = 0; i < length; i++, position++ )
				{
					m_Buffer[position] = BitConverter.GetBytes( m_Date )[i];
				}

				length = (short) ( BitConverter.GetBytes( m_Time ).Length );
				for ( short i = 0; i < length; i++, position++ )
				{
					m_Buffer[position] = BitConverter.GetBytes( m_Time )[i];
				}

				char[] fileType = new char[1]; fileType[0] = m_Type;
                // The type char is passed through the same server conversion as the name, as a
                // one-char field at 274.
                dataConversion.XConvertDataToServer( 1, fileType, connectionType, false, 0x20, false, m_Buffer, position ); 
				// 274 + 1 gives the full 275 bytes.
				m_RecordLength = position + 1;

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

            dataConversion.XConvertDataToClient( XComRecord.XCOM_PATH_LENGTH, m_Buffer, 14, connectionType, 
                false, path, 0 ); 
			// The name comes from the fixed path-length field at offset 14.
			m_Name = XComField.ByteArrayToString( path );

			byte[] value2 = new byte[2];
            
			//Date
			for ( short i = 0, j = 270; i < 2; i++, j++ )
			{
				value2[i] = m_Buffer[j];
			}
			
			// Reverses BufferRecord's write: the bytes at 270 and 271 are read back in the
			// machine's byte order.
			m_Date = BitConverter.ToInt16( value2, 0 );

			//Time
            for( short i = 0, j = 272; i < 2; i++, j++ )
            {
                value2[i] = m_Buffer[j];
            }
			
			// value2 is reused; its two bytes are overwritten with the time at 272 and 273.
			m_Time = BitConverter.ToInt16( value2, 0 );

			//Type
            byte[] type = new byte[1];
            dataConversion.XConvertDataToClient( 1, m_Buffer, 274, connectionType, false, type, 0 ); 
			// The single converted byte is cast straight to char.
			m_Type = (char) type[0];
		}

		#endregion

    }
}
