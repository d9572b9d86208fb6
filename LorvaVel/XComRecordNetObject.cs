/*
 * Writes the header of a network-object record: a type byte, the linked and own object ids, a
 * 48-character name, the block size and the objects-in-block count, ending at offset 68. The
 * buffer is sized for that header plus the dataLength bytes that follow it.
 */
using	System.Runtime.InteropServices;


namespace LorvaVel
{
	internal class XComRecordNetObject : XComRecord
	{
		/// <summary>
		/// Protected, zero from the constructor, and written at offsets 60 and 64 by BufferRecord.
		/// </summary>
		protected int                    m_BlockSize;
		protected int					 m_ObjectsInBlock;
		private	byte					 m_Type;
		private uint					 m_ObjectId;
		private uint					 m_LinkedObjectId; 
		private string					 m_Name;

		
		public XComRecordNetObject(byte type, int dataLength, uint id, uint linkedObjectId, string name,
								   MultilingualString strings, Logger log) 
			: base((byte)0x40, (ushort)(dataLength + 68), strings, log)
		{
			m_Type = type;
			m_ObjectId = id;
			m_LinkedObjectId = linkedObjectId;
			m_Name = name;
			m_BlockSize = 0;
			m_ObjectsInBlock = 0;
		}

		

		public override int BufferRecord([MarshalAs(UnmanagedType.U1)] bool connected, ConnectionType connectionType,
		                                XComDataConversion dataConversion)
		{
			if (connected)
			{
				m_Buffer[3] = m_Type;
				dataConversion.ConvertNumeric(m_LinkedObjectId, 'S', m_Buffer, 4);
				dataConversion.ConvertNumeric(m_ObjectId, 'S', m_Buffer, 8);
				dataConversion.XConvertDataToServer(48, m_Name.ToCharArray(),
				                                    connectionType, false, (sbyte)' ', false, m_Buffer, 12);
				dataConversion.ConvertNumeric(m_BlockSize, 'S', m_Buffer, 60);
				dataConversion.ConvertNumeric(m_ObjectsInBlock, 'S', m_Buffer, 64);
			}

			// Unlike sibling records, the base BufferRecord runs even when not connected, and the
			// returned m_RecordLength is not set here.
			base.BufferRecord(connected, connectionType, dataConversion);

			return m_RecordLength;
		}
	}
}
