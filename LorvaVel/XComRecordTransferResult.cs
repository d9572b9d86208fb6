/*
 * Carries a two-character transfer result at offset 3 of a five-byte record. BufferRecord writes
 * it and SetFromBuffer reads it back into Result. The constructors assign the m_Strings and m_Log
 * fields inherited from XComRecord.
 */
using	System.Runtime.InteropServices;


namespace	LorvaVel
{
	internal class XComRecordTransferResult : XComRecord
	{
		private string m_Result;


		public XComRecordTransferResult(string result, MultilingualString strings, Logger log)
			: base((byte)0x35, (ushort)5, strings, log)
		{
			m_RecordLength = 0;
			m_Result = result;
			m_Strings = strings;
			m_Log = log;
		}

		public XComRecordTransferResult(MultilingualString strings, Logger log)
			: base((byte)0x35, (ushort)5, strings, log)
		{
			m_Strings = strings;
			m_Log = log;
		}

		public string Result
		{
			get { return m_Result; }
		}

		/// <summary>
		/// Writes the result whether or not the record is connected. m_Result must be non-null, so
		/// only the constructor that takes a result suits sending.
		/// </summary>
		public override int BufferRecord([MarshalAs(UnmanagedType.U1)] bool connected, ConnectionType connectionType,
							XComDataConversion dataConversion)
		{
			dataConversion.XConvertDataDefault(2, m_Result.ToCharArray(), 'S', connectionType,
				m_Buffer, 3);
			m_RecordLength = 5;
			base.BufferRecord(connected, connectionType, dataConversion);

			return m_RecordLength;
		}

		public void SetFromBuffer(ConnectionType connectionType, XComDataConversion dataConversion)
		{
			byte[] bytes = new byte[2];
			dataConversion.XConvertDataToClient(2, m_Buffer, 3, connectionType, false, bytes, 0);
			m_Result = XComField.ByteArrayToString(bytes);
		}
	}
}
