/*
 * Builds the 45-byte 0x01 record that opens a session from the values given to the constructor.
 * BufferRecord writes each value as a fixed-width text field in mode 'S'. The fields are partition
 * (3 chars at the header), language (4 at 6), job priority (2 at 10), date source (1 at 12), task
 * id (8 at 13), a commitment flag (1 at 21), two translation table names (10 each, at 22 and 32)
 * and client type (3 at 42). The last field ends at 45. When not connected nothing is written and
 * 0 is returned.
 */
using System;

namespace LorvaVel
{	
	/// <summary>
	/// Summary description for XComRecordStartSession.
	/// </summary>
	class XComRecordStartSession : XComRecord
	{
		#region Fields

		string m_Partition;
		string m_Language;
		string m_JobPriority;
		char m_DateSource;
		String m_TaskId;
		char m_CommitmentControl;
		string m_CtoSTranslationTableName;
		string m_SToCTranslationTableName;
		string m_ClientType;

		#endregion

		#region Constructors

		/// <summary>
		/// Constructor for the record.
		/// </summary>
		public XComRecordStartSession( string partition, string language, int jobPriority, char dateSource, 
			String taskId, char commitmentControl, string cToSTranslationTableName,
			string sToCTrnaslationTableName, string clientType, MultilingualString strings, Logger log )
			:
            base( (byte) 0x01, 45, strings, log )
		{
			m_RecordLength = 0;
			m_Partition = partition;
			m_Language = language;
			// The priority is kept as decimal text, so 5 becomes "5" and is later written into a
			// 2-char field.
			m_JobPriority = jobPriority.ToString();
			m_DateSource = dateSource;
			m_TaskId = taskId;
			m_CommitmentControl = commitmentControl;
			m_CtoSTranslationTableName = cToSTranslationTableName;
			m_SToCTranslationTableName = sToCTrnaslationTableName;
			m_ClientType = clientType;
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
			// A one-char array is reused for both single-character fields.
			char[] dc = new char[1];

			if ( connected )
			{
				dataConversion.XConvertDataDefault( 3, m_Partition.ToCharArray(), 'S', connectionType, m_Buffer, XComRecord.XCOM_HEADER_LENGTH );
				dataConversion.XConvertDataDefault( 4, m_Language.ToCharArray(), 'S', connectionType, m_Buffer, 6 );
				dataConversion.XConvertDataDefault( 2, m_JobPriority.ToCharArray(), 'S', connectionType, m_Buffer, 10 );
				dc[0] = m_DateSource;
				dataConversion.XConvertDataDefault( 1, dc, 'S', connectionType, m_Buffer, 12 );
				dataConversion.XConvertDataDefault( 8, m_TaskId.ToCharArray(), 'S', connectionType, m_Buffer, 13 );
				// Any char other than '\0' sends 'Y'; only '\0' sends 'N'.
				if ( m_CommitmentControl != '\0' )
				{
					dc[0] = 'Y';
				}
				else
				{
					dc[0] = 'N';
				}
				dataConversion.XConvertDataDefault( 1, dc, 'S', connectionType, m_Buffer, 21 );
				dataConversion.XConvertDataDefault( 10, m_CtoSTranslationTableName.ToCharArray(), 'S', connectionType, m_Buffer, 22 );
				dataConversion.XConvertDataDefault( 10, m_SToCTranslationTableName.ToCharArray(), 'S', connectionType, m_Buffer, 32 );
				dataConversion.XConvertDataDefault( 3, m_ClientType.ToCharArray(), 'S', connectionType, m_Buffer, 42 );
				// Set before the base call, so XComRecord.BufferRecord sees the full length.
				m_RecordLength = 45;
				base.BufferRecord( connected, connectionType, dataConversion );
			}
			else
			{
				m_RecordLength = 0;
			}

			return m_RecordLength;
		}


		#endregion
    }
}
