/*
 * Decodes a received 40-byte record holding the last database error code and the database type
 * name. SetFromBuffer must run before LastError and DbmsType are meaningful; until then LastError
 * is 0 and DbmsType is null.
 */
using System;


namespace	LorvaVel
{
	internal class XComRecordLastDbmsError : XComRecord
	{
		private int							m_LastError;
        private string                      m_DbmsType;

        private MultilingualString			m_Strings;
		private Logger						m_Log;


		public XComRecordLastDbmsError(MultilingualString strings, Logger log)
			                                 : base((byte)0x87, (ushort)40, strings, log)
		{
			m_LastError = 0;
		}

		public int LastError
		{
			get { return m_LastError; }
		}

        public string DbmsType
        {
            get { return m_DbmsType; }
        }

		public void SetFromBuffer(ConnectionType connectionType, XComDataConversion dataConversion)
		{
            // Get Last DBMS Error
			byte[]	temp = new byte [4];
			int i = 3;

			// The four bytes at offsets 3 to 6 are read in host byte order with BitConverter, with
			// no ConvertNumeric step.
			for (int j = 0; j < 4; j++)
			{
				temp[j] = m_Buffer[i++];
			}
			m_LastError = BitConverter.ToInt32(temp, 0);

            // Get DBMS Type
            byte[] bytes = new byte [33];
			// 33 bytes from offset 7 fill the record exactly to its 40-byte size.
			dataConversion.XConvertDataToClient(33, m_Buffer, 7, connectionType,
				                                false, bytes, 0);
            m_DbmsType = XComField.ByteArrayToString(bytes);
		}
	}
}
