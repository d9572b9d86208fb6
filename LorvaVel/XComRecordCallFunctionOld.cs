/*
 * Sends a function-call record that holds a name in seven characters at offset 3, for a record
 * length of 10. The length stays 0 until BufferRecord runs while connected. When not connected,
 * nothing is written, the base is not called and 0 is returned.
 */
using	System.Runtime.InteropServices;


namespace	LorvaVel
{
	internal class XComRecordCallFunctionOld : XComRecord
	{
		private	string			m_Name;


		public XComRecordCallFunctionOld(string name, MultilingualString strings, Logger log)
			                                              : base((byte)24, (ushort)10, strings, log)
		{
			m_RecordLength = (ushort)0;
			m_Name         = name;
		}

		public override int BufferRecord([MarshalAs(UnmanagedType.U1)] bool connected, ConnectionType connectionType,
			                             XComDataConversion dataConversion)
		{
			if (connected)
			{
				dataConversion.XConvertDataDefault(7, m_Name.ToCharArray(), 'S', connectionType, m_Buffer, 3);

				m_RecordLength = 10;
				base.BufferRecord(connected, connectionType, dataConversion);
			}
			else
			{
				m_RecordLength = (ushort)0;
			}

			return m_RecordLength;
		}
	}
}
