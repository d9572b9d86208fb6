/*
 * Builds and reads a fixed-layout exchange-list record that carries one field's name, type code,
 * length, decimals and value. BufferRecordData writes the attributes at offsets 3 to 17, then an
 * optional data length, then the converted value into the inherited m_Buffer, and hands the buffer
 * to the base BufferRecord. On receipt, SetFieldAttributesFromBuffer must run first. It decodes
 * the attributes and leaves m_BufferPosition at the start of the value, and SetDataFromBuffer then
 * reads the value using the decoded type and data length.
 */
using System;
using	System.Runtime.InteropServices;


namespace	LorvaVel
{
	internal class XComRecordAddToExchangeList : XComRecord
	{
		private string   m_Name;
		private XComFieldType m_Type;
		private int      m_Length;
		private int      m_Decimals;
		private int      m_DataLength;
		private object   m_Value;
		private bool m_ValueIsDbcs;
		/// <summary>
		/// Selects the layout. When false, a data length is stored at offset 18 and the value
		/// starts at 29. When true, there is no data length and the value starts at 18.
		/// </summary>
		private bool     m_UsingDirect;
		/// <summary>
		/// Read cursor shared by SetFieldAttributesFromBuffer and SetDataFromBuffer; after the
		/// attributes are decoded it marks where the value begins.
		/// </summary>
		private int      m_BufferPosition;
		private MultilingualString       m_Strings;
		private Logger   m_Log;


		/// <summary>
		/// An empty record to receive into or fill by BufferRecordData: type 21 adds a field to the
		/// exchange list, 57 replaces one; 29 bytes of attributes and up to 256 of value.
		/// </summary>
		public XComRecordAddToExchangeList(bool replace, MultilingualString strings, Logger log)
			: base((byte)(replace ? 57 : 21), 285, strings, log)
		{
			m_Strings = strings;
			m_Log = log;
		}

		public string Name
		{
			get { return m_Name; }
		}

		public XComFieldType Type
		{
			get { return m_Type; }
		}

		public int Length
		{
			get { return m_Length; }
		}

		public int Decimals
		{
			get { return m_Decimals; }
		}

		public int DataLength
		{
			get { return m_DataLength; }
		}

		public object Value
		{
			get { return m_Value; }
		}

		/// <summary>
		/// Writes no field data of its own and sends whatever m_Buffer already holds. Unlike
		/// sibling records, it throws XComNoConnectionException when not connected instead of
		/// returning 0.
		/// </summary>
		public override int BufferRecord([MarshalAs(UnmanagedType.U1)] bool connected, ConnectionType connectionType,
			                             XComDataConversion dataConversion)
		{
			if (!connected)
			{
				throw new XComNoConnectionException(m_Strings);
			}

			base.BufferRecord(connected, connectionType, dataConversion);

			return m_RecordLength;
		}

		public int BufferRecordData([MarshalAs(UnmanagedType.U1)] bool connected, ConnectionType connectionType,
			                             XComDataConversion dataConversion, XComField field, XComFieldValue value)
		{
			char[]	bytes = new char [1];

			if (!connected)
			{
				throw new XComNoConnectionException(m_Strings);
			}

			dataConversion.XConvertDataToServer(10, field.Name.ToCharArray(),
				                                connectionType, false, (sbyte)' ', false, m_Buffer, 3);
			bytes[0] = (char)field.Type;
			dataConversion.XConvertDataToServer(1, bytes, connectionType,
				                                false, (sbyte)' ', false, m_Buffer, 13);
			// The length is right-aligned in three characters, so a length of 7 becomes "  7".
			string	temp = System.String.Format("{0,3:d}", field.Length);
			dataConversion.XConvertDataToServer(3, temp.ToCharArray(), connectionType,
				                                false, (sbyte)' ', false, m_Buffer, 14);
			temp = System.String.Format("{0,1:d}", field.Decimals);
			dataConversion.XConvertDataToServer(1, temp.ToCharArray(), connectionType,
				                                false, (sbyte)' ', false, m_Buffer, 17);

			int	bufferPosition = 18;
			// Without the data-length slot, the value starts directly after the decimals digit at
			// 18. With it, the slot occupies 18 to 28.
			if (!m_UsingDirect)
			{
				dataConversion.SetComInteger(field.ByteLength, m_Buffer, 18);
				bufferPosition = 29;
			}

			// Passes 256 as the limit, matching the space the base size leaves after the 29-byte
			// header. The caller gets this converted length, not m_RecordLength.
			int length = dataConversion.ConvertVectorToServer(field, value, 256, connectionType, m_Buffer, bufferPosition);
			base.BufferRecord(connected, connectionType, dataConversion);

			return length;
		}

		public void SetFieldAttributesFromBuffer(ConnectionType connectionType, XComDataConversion dataConversion)
		{
			// Name
			m_BufferPosition = 3;
			byte[]	bytes = new byte [10];
			dataConversion.XConvertDataToClient(10, m_Buffer, 3, connectionType,
				                                false, bytes, 0);
			m_Name = XComField.ByteArrayToString(bytes);

			// Type
			m_BufferPosition += 10;
			bytes = new byte[1];
			dataConversion.XConvertDataToClient(1, m_Buffer, m_BufferPosition, connectionType,
								    			false, bytes, 0);
			m_Type = (XComFieldType)bytes[0];

			// Length
			m_BufferPosition += 1;
			bytes = new byte[3];
			dataConversion.XConvertDataToClient(3, m_Buffer, m_BufferPosition, connectionType,
								    			false, bytes, 0);
			// Parses the three-character text, so "  7" yields 7; the parse accepts the padding
			// spaces.
			m_Length = Convert.ToInt32(XComField.ByteArrayToString(bytes));

			// Decimals
			m_BufferPosition += 3;
			bytes = new byte[1];
			dataConversion.XConvertDataToClient(1, m_Buffer, m_BufferPosition, connectionType,
				                                false, bytes, 0);
			// Keeps the low four bits of the converted digit, so the character '2' (0x32) yields
			// 2.
			m_Decimals = (bytes[0] & 0x0F);

			// Data Length
			m_BufferPosition += 1;
			if (!m_UsingDirect)
			{
				// Adding 11 afterwards moves the cursor from 18 to 29, where the value begins.
				dataConversion.GetComInteger(m_Buffer, m_BufferPosition, ref m_DataLength);
				m_BufferPosition += 11;
			}
			else
			{
				// With no stored data length, the value is taken to be exactly the declared field
				// length.
				m_DataLength = m_Length;
			}

		}

		public void SetDataFromBuffer(ConnectionType connectionType, XComDataConversion dataConversion, XComField field)
		{
			// Depends on m_Type, m_DataLength and m_BufferPosition having been set by
			// SetFieldAttributesFromBuffer.
			int length = m_DataLength;
			byte[] bytes = new byte[length];

			switch (m_Type)
			{
				// Binary types are copied byte for byte without conversion, advancing the shared
				// cursor. A zero length copies nothing.
				case XComFieldType.Binary:
				case XComFieldType.Varbinary:
				{
					int i = 0;
					if (i < length)
					{
						do
						{
							bytes[i++] = m_Buffer[m_BufferPosition++];
						} while (i < m_DataLength);
					}

					break;
				}

				default:
					// Other types go through client conversion, using the caller's field to decide
					// double-byte handling.
					dataConversion.XConvertDataToClient(m_DataLength, m_Buffer, m_BufferPosition, connectionType,
										    			field.DBCS, bytes, 0);
				    break;
			}


			m_Value = dataConversion.ConvertFieldValue(field, bytes);
		}
	}
}
