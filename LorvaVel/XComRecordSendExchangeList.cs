/*
 * Builds an 11-byte record announcing an exchange list: a version at offset 3 and two field counts
 * at 7 and 9. The parameterless constructor zeroes all three values.
 */
using System;
using System.Runtime.InteropServices;

namespace LorvaVel
{
	internal class XComRecordSendExchangeList : XComRecord
	{
		private int m_Version;
		private int m_RdmlFieldCount;
        private int m_RdmlxFieldCount;


		public XComRecordSendExchangeList(int version, int rdmlFieldCount, int rdmlxFieldCount,
										  MultilingualString strings, Logger log)
			: base((byte)0x82, (ushort)11, strings, log)
		{
			m_Version = version;
			m_RdmlFieldCount = rdmlFieldCount;
			m_RdmlxFieldCount = rdmlxFieldCount;
		}

		public XComRecordSendExchangeList(MultilingualString strings, Logger log)
			: base((byte)0x82, (ushort)11, strings, log)
		{
			m_Version = 0;
			m_RdmlFieldCount = 0;
			m_RdmlxFieldCount = 0;
		}

		public int Version
		{
			get { return m_Version; }
		}

		public int RdmlFieldCount
		{
			get { return m_RdmlFieldCount; }
		}

        public int RdmlxFieldCount
        {
            get { return m_RdmlxFieldCount; }
        }

		public override int BufferRecord([MarshalAs(UnmanagedType.U1)] bool connected, ConnectionType connectionType,
			XComDataConversion dataConversion)
		{
			if (connected)
			{
				dataConversion.ConvertNumeric(m_Version, 'S', m_Buffer, 3);
				// Each count is cast to short to fill two bytes, so a count above 32767 wraps to a
				// negative value.
				dataConversion.ConvertNumeric((short)m_RdmlFieldCount, 'S', m_Buffer, 7);
                dataConversion.ConvertNumeric((short)m_RdmlxFieldCount, 'S', m_Buffer, 9);

				m_RecordLength = 11;
				base.BufferRecord(connected, connectionType, dataConversion);
			}
			else
			{
				// When not connected, nothing is written, the base is not called and 0 is
				// returned.
				m_RecordLength = 0;
			}

			return m_RecordLength;
		}

		public void SetFromBuffer(ConnectionType connectionType, XComDataConversion dataConversion)
		{
		}
	}
}
