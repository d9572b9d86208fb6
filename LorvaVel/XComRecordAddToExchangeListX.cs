/*
 * Builds and reads the extended exchange-list record, which allows field names longer than ten
 * characters and values too large for one record. BufferRecord writes a 23-byte header (name or
 * long-name marker, field info, type, data state, data length), then the long name if any, then
 * the value. When the header plus value exceeds 65535 bytes, it sends the first 65512 value bytes,
 * keeps the whole converted value in m_EntireValue, and records the rest in m_Overflow for
 * BufferOverflow to send chunk by chunk. On receipt, SetFieldAttributesFromBuffer decodes the
 * header and must precede SetDataFromBuffer, which reads from the cursor it leaves.
 */
using System;
using System.IO;
using	System.Runtime.InteropServices;


namespace	LorvaVel
{
	internal class XComRecordAddToExchangeListX : XComRecord
	{
		private string                   m_Name;
		private byte                     m_FieldInfo;
		private XComFieldType			 m_Type;
		private uint                     m_DataState;
		private int                      m_DataLength;
		private object                   m_Value;
		private bool                     m_ValueIsDbcs;
		/// <summary>
		/// Count of value bytes not yet sent. BufferRecord sets it and each BufferOverflow call
		/// reduces it until it reaches 0.
		/// </summary>
		private int						 m_Overflow;
		/// <summary>
		/// The whole server-form value, kept only in the overflow case as the source for
		/// BufferOverflow.
		/// </summary>
		private byte[]                   m_EntireValue;
		private int						 m_BufferPosition;
        private MultilingualString       m_Strings;
        private Logger                   m_Log;


		/// <summary>
		/// Sizes the buffer as the 23-byte header plus the name length plus the value length; for
		/// example, a 12-character name with 100 bytes of data gives 135.
		/// </summary>
		public XComRecordAddToExchangeListX(string name, byte fieldInfo, XComFieldType type, uint dataState, int dataLength,
										    object value, [MarshalAs(UnmanagedType.U1)] bool valueIsDbcs,
                                            MultilingualString strings, Logger log)
			       : base((byte)0x83, (ushort)(dataLength + name.Length + 23), strings, log)
		{
			m_Name        = name;
			m_FieldInfo   = fieldInfo;
			m_Type        = type;
			m_DataState   = dataState;
			m_DataLength  = dataLength;
			m_Value       = value;
			m_ValueIsDbcs = valueIsDbcs;
			m_Strings = strings;
			m_Log = log;
		}

		/// <summary>
		/// Receive form: a header-sized record whose fields are filled in by
		/// SetFieldAttributesFromBuffer.
		/// </summary>
		public XComRecordAddToExchangeListX(MultilingualString strings, Logger log)
			: base((byte)0x83, (ushort)23, strings, log)
		{
			m_Strings = strings;
			m_Log = log;
		}

		public string Name
		{
			get { return m_Name; }
		}

		public byte FieldInfo
		{
			get { return m_FieldInfo; }
		}

		public XComFieldType Type
		{
			get { return m_Type; }
		}

		public uint DataState
		{
			get { return m_DataState; }
		}

		public int DataLength
		{
			get { return m_DataLength; }
		}

		public object Value
		{
			get { return m_Value; }
		}

		public int Overflow
		{
			get { return m_Overflow; }
		}


		public override int BufferRecord([MarshalAs(UnmanagedType.U1)] bool connected, ConnectionType connectionType,
                                         XComDataConversion dataConversion)
		{
			char  []bytes = new char [1];
			byte [] value;
			int   position;
			int   length;
			ushort  identifierLength = 0;

			if (connected)
			{
				// Names up to ten characters go in the fixed 10-byte slot at offset 3. A longer
				// name puts marker byte 3 at offset 3 and its length at offset 4, and the name
				// itself follows the header at 23.
				if (m_Name.Length > 10)
				{
					m_Buffer[3] = 3;

					identifierLength = (ushort)m_Name.Length;
					dataConversion.ConvertNumeric((int)identifierLength, 'S', m_Buffer, 4);
				}
				else
				{
					dataConversion.XConvertDataToServer(10, m_Name.ToCharArray(), connectionType,
															  false, (sbyte)' ', false, m_Buffer, 3);
				}
				m_Buffer[13] = m_FieldInfo;
				bytes[0] = (char)m_Type;
				dataConversion.XConvertDataToServer(1, bytes, connectionType,
				        											  false, (sbyte)' ', false, m_Buffer, 14);
				// Data state occupies 15 to 18 and data length 19 to 22, which completes the
				// 23-byte header.
				dataConversion.ConvertNumeric((int)m_DataState, 'S', m_Buffer, 15);
				dataConversion.ConvertNumeric(m_DataLength, 'S', m_Buffer, 19);

				position = 23;
				if (identifierLength > 0)
				{
					dataConversion.XConvertDataToServer(identifierLength, m_Name.ToCharArray(), connectionType,
                                                        false, (sbyte)0, false, m_Buffer, 23);
					position = identifierLength + 23;
				}

				length = m_DataLength;
				// 65512 is 65535 minus the 23-byte header. For example, a 100000-byte value gives
				// m_Overflow 34488, and bytes 0 to 65511 go in this record.
				if (length + 23 > 65535)
				{
					m_Overflow = length - 65512;

					value = new byte[length];
					// Binary and national-character types are copied as raw bytes, so m_Value must
					// be a byte[] for them. Other types are converted from m_Value's text.
					switch (m_Type)
					{
						case XComFieldType.Binary:
						case XComFieldType.NChar:
						case XComFieldType.NVarchar:
						case XComFieldType.Varbinary:
							Array.ConstrainedCopy((byte[])m_Value, 0, value, 0, length);
							break;

						default:
						      dataConversion.XConvertDataToServer(m_DataLength, m_Value.ToString().ToCharArray(), 
                                                                  connectionType, m_ValueIsDbcs, (sbyte)' ', false, value, 0);
							  break;
					}
					m_EntireValue = value;
					Array.ConstrainedCopy(value, 0, m_Buffer, position, 65512);
					position += 65512;
				}
				else
				{
					m_Overflow = 0;
					switch (m_Type)
					{
						case XComFieldType.Binary:
						case XComFieldType.NChar:
						case XComFieldType.NVarchar:
						case XComFieldType.Varbinary:
							Array.ConstrainedCopy((byte[])m_Value, 0, m_Buffer, position, length);
							break;

						default:
                            dataConversion.XConvertDataToServer(length, (byte[])m_Value, connectionType,
                                                                m_ValueIsDbcs, (sbyte)' ', false, m_Buffer, position);
							break;
					}
					position = m_DataLength + position;

				}

				// The record length is the header plus any long name plus the value bytes placed
				// in this record.
				m_RecordLength = position;
				base.BufferRecord(connected, connectionType, dataConversion);
			}
			else
			{
				// When not connected, nothing is buffered, the base is not called and 0 is
				// returned.
				m_RecordLength = 0;
			}

			return m_RecordLength;
		}

		/// <summary>
		/// Moves the next chunk of m_EntireValue to offset 23 and returns its size, or 0 when not
		/// connected. The source offset, m_DataLength minus the remaining count, continues where
		/// the last chunk ended. With 100000 bytes and 34488 remaining, it copies bytes 65512 to
		/// 99999 and sets m_Overflow to 0.
		/// </summary>
		public int BufferOverflow([MarshalAs(UnmanagedType.U1)] bool connected)
		{
			int	length;
			int	bufferLength = 0;

			if (connected)
			{
				length = m_Overflow;
				if (length > 65512)
				{
					bufferLength = 65512;
					m_Overflow = length - 65512;
				}
				else
				{
					bufferLength = length;
					m_Overflow = 0;
				}

				Array.ConstrainedCopy(m_EntireValue, m_DataLength - length, m_Buffer, 23, bufferLength);
			}

			return bufferLength;
		}

		public void SetFieldAttributesFromBuffer(ConnectionType connectionType, XComDataConversion dataConversion)
		{
			// Name
			m_BufferPosition = 3;
			byte[] bytes = m_Buffer;
			ushort	identifierLength = 0;
			byte[] temp;
			int value;

			// Marker byte 3 at offset 3 signals a long name stored after the header, matching what
			// BufferRecord writes.
			if (bytes[3] == 3)
			{
				m_BufferPosition = 4;

				// Reads the length in host byte order with BitConverter, then converts it with the
				// 'C' form of ConvertNumeric, the counterpart of the 'S' write in BufferRecord.
				identifierLength = (ushort)BitConverter.ToInt16(m_Buffer, 4);
				identifierLength = (ushort)dataConversion.ConvertNumeric(identifierLength, 'C');
				// Adding 9 puts the cursor at 13, the same place the short-name branch reaches
				// after its 10 bytes, so the fields below have fixed offsets in both cases.
				m_BufferPosition += 9;
			}
			else
			{
				temp = new byte [10];
				dataConversion.XConvertDataToClient(10, m_Buffer, 3, connectionType,
													false, temp, 0);
				m_Name = XComField.ByteArrayToString(temp);
				m_BufferPosition += 10;
			}

			// Field info
			int	i = m_BufferPosition;
			m_FieldInfo = m_Buffer[i];

			// Type
			m_BufferPosition = i + 1;
			temp = new byte[1];
			dataConversion.XConvertDataToClient(1, m_Buffer, m_BufferPosition, connectionType,
								    			false, temp, 0);
			m_Type = (XComFieldType)temp[0];

			// Data state
			m_BufferPosition += 1;
			value = BitConverter.ToInt32(m_Buffer, m_BufferPosition);
			m_DataState = (uint)dataConversion.ConvertNumeric(value, 'C');

			// Data length
			m_BufferPosition += 4;
			value = BitConverter.ToInt32(m_Buffer, m_BufferPosition);
			m_DataLength = dataConversion.ConvertNumeric(value, 'C');

			// Name
			m_BufferPosition += 4;
			// A long name is read from offset 23 and upper-cased. A length reaching past the
			// buffer throws InvalidDataException before anything is allocated.
			if (identifierLength > 0)
			{
				if (identifierLength > m_Buffer.Length - m_BufferPosition)
				{
					throw new InvalidDataException("Field name length exceeds the record buffer.");
				}
				temp = new byte [identifierLength];
				dataConversion.XConvertDataToClient(identifierLength, m_Buffer, m_BufferPosition, connectionType,
													false, temp, 0);
				m_Name = XComField.ByteArrayToString(temp).ToUpper();
				m_BufferPosition = identifierLength + m_BufferPosition;
			}
		}

		public void SetDataFromBuffer(ConnectionType connectionType, XComDataConversion dataConversion,
										 XComField field)
		{
			XComFieldType	xComFieldType = field.Type;
			int	length = m_DataLength;
			// A negative length, or one running past the end of m_Buffer from the cursor, throws
			// InvalidDataException before the array is allocated.
			if (length < 0 || length > m_Buffer.Length - m_BufferPosition)
			{
				throw new InvalidDataException("Field data length exceeds the record buffer.");
			}
			byte []bytes = new byte [length];

			// Chooses the copy path by the caller's field type, not by the m_Type decoded from the
			// buffer.
			switch (xComFieldType)
			{
				case XComFieldType.Binary:
				case XComFieldType.NChar:
				case XComFieldType.NVarchar:
				case XComFieldType.Varbinary:
					// Raw bytes are copied for binary and national-character types, and the cursor
					// moves past them.
					Array.ConstrainedCopy(m_Buffer, m_BufferPosition, bytes, 0, length);
					m_BufferPosition += m_DataLength;
			    	break;

			    default:
					dataConversion.XConvertDataToClient(m_DataLength, m_Buffer, m_BufferPosition, connectionType,
                                                        field.DBCS, bytes, 0);
					break;
			}


			m_Value = dataConversion.ConvertFieldValue(field, bytes);
		}

	}
}
