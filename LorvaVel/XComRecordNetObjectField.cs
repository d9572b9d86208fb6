/*
 * Serializes an array of field descriptions into a field object record, with one fixed-layout
 * entry per field written back to back from the data block offset. BufferRecord picks the layout
 * by server version. Below 4042 it delegates to BufferRecordPreV12, which writes the raw field
 * type and has no per-field version byte or MaxLength slot. Both paths keep a running vector
 * offset across non-RdmlX fields and count the entries written. They then set block size, object
 * count and record length, and only after that call the base BufferRecord. When not connected no
 * entries are written, so the block is empty and the count is zero.
 */
using System;
using System.Text;

namespace LorvaVel
{
    /// <summary>
    /// Object Record - Object type Field.
    /// </summary>
    internal class XComRecordNetObjectField
       : XComRecordNetObject
    {
        /// <summary>
        /// Field definitions supplied by the caller, kept by reference and read in array order
        /// every time the record is buffered.
        /// </summary>
        private XComField[] m_Fields;

        /// <summary>
        /// The size handed to the base grows by 47 per field, so 3 fields give 141. A null fields
        /// array throws NullReferenceException while the base arguments are evaluated, because
        /// Length is read in the initializer.
        /// </summary>
        public XComRecordNetObjectField(uint objectId, uint linkedObjectId, string objectName, XComField[] fields, MultilingualString strings, Logger log)
            : base((byte)XComRecordNetObjectTypes.Field, fields.Length * 47, objectId, linkedObjectId, objectName, strings, log)
        {
            m_Fields = fields;
        }

        public override int BufferRecord(bool connected, ConnectionType connectionType, XComDataConversion dataConversion)
        {
            // 4042 is the cut-over: 4041 and below get the shorter layout, while 4042 and above
            // get the full one with the version and MaxLength slots.
            if (dataConversion.ServerVersion < 4042) return BufferRecordPreV12(connected, connectionType, dataConversion);
            // Data block offset.
            int locationInBuffer = Convert.ToInt32(XComRecordNetObjectOffsets.Data);
            // Counts the entries actually written. It stays 0 when disconnected and becomes the
            // block's object count.
            short fieldCount = 0;
            // Running byte offset of each non-RdmlX field's data. For example, two such fields
            // with ByteLength 10 and 6 get offsets 0 and 10, and a third would start at 16.
            int vectorOffset = 0;
            // One-character scratch array, reused for every single-character flag conversion in
            // the loop.
            char[] charBuffer = new char[1];

            // When disconnected the loop is skipped without any exception, and the record is still
            // finalized with an empty block.
            if (connected)
            {
                // Add Fields to buffer
                foreach (XComField field in m_Fields)
                {
                    // Field flag.
                    m_Buffer[locationInBuffer] = 1;
                    locationInBuffer += Convert.ToInt32(XComRecordNetObjectFieldSizes.FieldFlag);

                    // Name.
                    dataConversion.XConvertDataToServer(
                        Convert.ToInt32(XComRecordNetObjectFieldSizes.Name),
                        field.Name.ToCharArray(),
                        connectionType,
                        false,
                        (sbyte)' ',
                        false,
                        m_Buffer,
                        locationInBuffer);
                    // The cursor moves by the full Name width whatever the name's length, so every
                    // later slot keeps its fixed position inside the entry.
                    locationInBuffer += Convert.ToInt32(XComRecordNetObjectFieldSizes.Name);

                    // Field Information.
                    m_Buffer[locationInBuffer] = field.FieldInfo;
                    // FieldInfo is stored as one raw byte, with no conversion call.
                    locationInBuffer += Convert.ToInt32(XComRecordNetObjectFieldSizes.FieldInfo);

                    // Field Type ( Char, Binary, Integer, Numeric, Numeric Edited, Date, Float ).
                    charBuffer[0] = (char)field.GetServerType();
                    // GetServerType supplies the type code for newer servers; the older layout
                    // sends field.Type itself.
                    dataConversion.XConvertDataToServer(
                        Convert.ToInt32(XComRecordNetObjectFieldSizes.Type),
                        charBuffer,
                        connectionType,
                        false,
                        (sbyte)' ',
                        false,
                        m_Buffer,
                        locationInBuffer);
                    locationInBuffer += Convert.ToInt32(XComRecordNetObjectFieldSizes.Type);

                    // > 2G flag, set to false.
                    charBuffer[0] = (char)'F';
                    dataConversion.XConvertDataToServer(
                        Convert.ToInt32(XComRecordNetObjectFieldSizes.HasLargerThan2Gtype),
                        charBuffer,
                        connectionType,
                        false,
                        (sbyte)' ',
                        false,
                        m_Buffer,
                        locationInBuffer);
                    locationInBuffer += Convert.ToInt32(XComRecordNetObjectFieldSizes.HasLargerThan2Gtype);

                    // Double Byte indicator.
                    if (field.DBCS)
                        charBuffer[0] = (char)'Y';
                    else
                        charBuffer[0] = (char)'N';
                    dataConversion.XConvertDataToServer(
                        Convert.ToInt32(XComRecordNetObjectFieldSizes.DBCS),
                        charBuffer,
                        connectionType,
                        false,
                        (sbyte)' ',
                        false,
                        m_Buffer,
                        locationInBuffer);
                    locationInBuffer += Convert.ToInt32(XComRecordNetObjectFieldSizes.DBCS);

                    // Length, ByteLength and Decimals each take a Length-sized slot, copied from
                    // BitConverter bytes in platform byte order. ConstrainedCopy throws if a slot
                    // would run past the end of the buffer.
                    Array.ConstrainedCopy(BitConverter.GetBytes(field.Length), 0, m_Buffer, locationInBuffer, Convert.ToInt32(XComRecordNetObjectFieldSizes.Length));
                    locationInBuffer += Convert.ToInt32(XComRecordNetObjectFieldSizes.Length);

                    Array.ConstrainedCopy(BitConverter.GetBytes(field.ByteLength), 0, m_Buffer, locationInBuffer, Convert.ToInt32(XComRecordNetObjectFieldSizes.Length));
                    locationInBuffer += Convert.ToInt32(XComRecordNetObjectFieldSizes.Length);

                    Array.ConstrainedCopy(BitConverter.GetBytes(field.Decimals), 0, m_Buffer, locationInBuffer, Convert.ToInt32(XComRecordNetObjectFieldSizes.Length));
                    locationInBuffer += Convert.ToInt32(XComRecordNetObjectFieldSizes.Length);

                    // Start vector offset...
                    if (field.IsRdmlX)
                    {
                        // Set vector to 0.
                        for (uint i = Convert.ToUInt32(XComRecordNetObjectFieldSizes.VectorOffset); i > 0; i--)
                        {
                            m_Buffer[locationInBuffer] = 0;
                            locationInBuffer++;
                        }
                    }
                    else
                    {
                        // Only non-RdmlX fields advance the offset, so an RdmlX field in between
                        // writes zeros and does not shift its neighbours. With A (non-RdmlX, 10
                        // bytes), B (RdmlX) and C (non-RdmlX), A gets 0, B gets 0 and C gets 10.
                        Array.ConstrainedCopy(BitConverter.GetBytes(vectorOffset), 0, m_Buffer, locationInBuffer, Convert.ToInt32(XComRecordNetObjectFieldSizes.VectorOffset));
                        locationInBuffer += Convert.ToInt32(XComRecordNetObjectFieldSizes.VectorOffset);
                        vectorOffset += field.ByteLength;
                    }

                    // Reserved...
                    for (uint i = Convert.ToUInt32(XComRecordNetObjectFieldSizes.Reserved2Bytes); i > 0; i--)
                    {
                        // A zero-filled two-byte gap keeps the following slots at their fixed
                        // positions within the entry.
                        m_Buffer[locationInBuffer] = 0;
                        locationInBuffer++;
                    }

                    // Optional...
                    charBuffer[0] = (char)'N';
                    dataConversion.XConvertDataToServer(
                        Convert.ToInt32(XComRecordNetObjectFieldSizes.Optional),
                        charBuffer,
                        connectionType,
                        false,
                        (sbyte)' ',
                        false,
                        m_Buffer,
                        locationInBuffer);
                    // Every field is sent with the Optional slot set to 'N'.
                    locationInBuffer += Convert.ToInt32(XComRecordNetObjectFieldSizes.Optional);

                    // Version...
                    m_Buffer[locationInBuffer] = field.Version;
                    // The version byte exists only in this layout; BufferRecordPreV12 has no such
                    // slot.
                    locationInBuffer += Convert.ToInt32(XComRecordNetObjectFieldSizes.Version);

                    // Max Number of Bytes that this field can hold.
                    int charLength = 0;
                    // Only RdmlX fields of type Char or Binary report their Length here. Every
                    // other field, including all non-RdmlX fields, writes 0.
                    if (field.IsRdmlX)
                    {
                        if ((field.Type == XComFieldType.Char) || (field.Type == XComFieldType.Binary))
                            charLength = field.Length;
                    }

                    Array.ConstrainedCopy(BitConverter.GetBytes(charLength), 0, m_Buffer, locationInBuffer, Convert.ToInt32(XComRecordNetObjectFieldSizes.MaxChars));
                    locationInBuffer += Convert.ToInt32(XComRecordNetObjectFieldSizes.MaxChars);

                    // MaxChars fills the MaxLength slot, which closes the entry in the 4042+
                    // layout.
                    Array.ConstrainedCopy(BitConverter.GetBytes(field.MaxChars), 0, m_Buffer, locationInBuffer, Convert.ToInt32(XComRecordNetObjectFieldSizes.MaxLength));
                    locationInBuffer += Convert.ToInt32(XComRecordNetObjectFieldSizes.MaxLength);

                    // The count is incremented only after the whole entry is written, so it always
                    // matches the number of complete entries in the block.
                    fieldCount++;
                }
            }
            // Block size counts only the bytes after the data block offset, so it is 0 when no
            // entries were written.
            m_BlockSize = locationInBuffer - Convert.ToInt32(XComRecordNetObjectOffsets.Data);
            m_ObjectsInBlock = fieldCount;
            m_RecordLength = locationInBuffer;
            // The base call comes last so that it runs with the final block size, object count and
            // record length already set.
            base.BufferRecord(connected, connectionType, dataConversion);
            return locationInBuffer;
        }

        /// <summary>
        /// Layout for servers below 4042. It uses the same slot order as BufferRecord, but sends
        /// the field's own Type and has no version byte and no MaxLength slot. Each entry is
        /// therefore shorter by those two widths.
        /// </summary>
        private int BufferRecordPreV12(bool connected, ConnectionType connectionType, XComDataConversion dataConversion)
        {
            // Data block offset.
            int locationInBuffer = Convert.ToInt32(XComRecordNetObjectOffsets.Data);
            short fieldCount = 0;
            int vectorOffset = 0;
            char[] charBuffer = new char[1];

            if (connected)
            {
                // Add Fields to buffer
                foreach (XComField field in m_Fields)
                {
                    // Field flag.
                    m_Buffer[locationInBuffer] = 1;
                    locationInBuffer += Convert.ToInt32(XComRecordNetObjectFieldSizes.FieldFlag);

                    // Name.
                    dataConversion.XConvertDataToServer(
                        Convert.ToInt32(XComRecordNetObjectFieldSizes.Name),
                        field.Name.ToCharArray(),
                        connectionType,
                        false,
                        (sbyte)' ',
                        false,
                        m_Buffer,
                        locationInBuffer);
                    locationInBuffer += Convert.ToInt32(XComRecordNetObjectFieldSizes.Name);

                    // Field Information.
                    m_Buffer[locationInBuffer] = field.FieldInfo;
                    locationInBuffer += Convert.ToInt32(XComRecordNetObjectFieldSizes.FieldInfo);

                    // Field Type ( Char, Binary, Integer, Numeric, Numeric Edited, Date, Float ).
                    charBuffer[0] = (char)field.Type;
                    // Here the raw field.Type value is converted, not GetServerType.
                    dataConversion.XConvertDataToServer(
                        Convert.ToInt32(XComRecordNetObjectFieldSizes.Type),
                        charBuffer,
                        connectionType,
                        false,
                        (sbyte)' ',
                        false,
                        m_Buffer,
                        locationInBuffer);
                    locationInBuffer += Convert.ToInt32(XComRecordNetObjectFieldSizes.Type);

                    // > 2G flag, set to false.
                    charBuffer[0] = (char)'F';
                    dataConversion.XConvertDataToServer(
                        Convert.ToInt32(XComRecordNetObjectFieldSizes.HasLargerThan2Gtype),
                        charBuffer,
                        connectionType,
                        false,
                        (sbyte)' ',
                        false,
                        m_Buffer,
                        locationInBuffer);
                    locationInBuffer += Convert.ToInt32(XComRecordNetObjectFieldSizes.HasLargerThan2Gtype);

                    // Double Byte indicator.
                    if (field.DBCS)
                        charBuffer[0] = (char)'Y';
                    else
                        charBuffer[0] = (char)'N';
                    dataConversion.XConvertDataToServer(
                        Convert.ToInt32(XComRecordNetObjectFieldSizes.DBCS),
                        charBuffer,
                        connectionType,
                        false,
                        (sbyte)' ',
                        false,
                        m_Buffer,
                        locationInBuffer);
                    locationInBuffer += Convert.ToInt32(XComRecordNetObjectFieldSizes.DBCS);

                    Array.ConstrainedCopy(BitConverter.GetBytes(field.Length), 0, m_Buffer, locationInBuffer, Convert.ToInt32(XComRecordNetObjectFieldSizes.Length));
                    locationInBuffer += Convert.ToInt32(XComRecordNetObjectFieldSizes.Length);

                    Array.ConstrainedCopy(BitConverter.GetBytes(field.ByteLength), 0, m_Buffer, locationInBuffer, Convert.ToInt32(XComRecordNetObjectFieldSizes.Length));
                    locationInBuffer += Convert.ToInt32(XComRecordNetObjectFieldSizes.Length);

                    Array.ConstrainedCopy(BitConverter.GetBytes(field.Decimals), 0, m_Buffer, locationInBuffer, Convert.ToInt32(XComRecordNetObjectFieldSizes.Length));
                    locationInBuffer += Convert.ToInt32(XComRecordNetObjectFieldSizes.Length);

                    // Start vector offset...
                    if (field.IsRdmlX)
                    {
                        // Set vector to 0.
                        for (uint i = Convert.ToUInt32(XComRecordNetObjectFieldSizes.VectorOffset); i > 0; i--)
                        {
                            m_Buffer[locationInBuffer] = 0;
                            locationInBuffer++;
                        }
                    }
                    else
                    {
                        // The vector offset accumulates over non-RdmlX fields exactly as in the
                        // full layout, and RdmlX fields get zeros.
                        Array.ConstrainedCopy(BitConverter.GetBytes(vectorOffset), 0, m_Buffer, locationInBuffer, Convert.ToInt32(XComRecordNetObjectFieldSizes.VectorOffset));
                        locationInBuffer += Convert.ToInt32(XComRecordNetObjectFieldSizes.VectorOffset);
                        vectorOffset += field.ByteLength;
                    }

                    // Reserved...
                    for (uint i = Convert.ToUInt32(XComRecordNetObjectFieldSizes.Reserved2Bytes); i > 0; i--)
                    {
                        m_Buffer[locationInBuffer] = 0;
                        locationInBuffer++;
                    }

                    // Optional...
                    charBuffer[0] = (char)'N';
                    dataConversion.XConvertDataToServer(
                        Convert.ToInt32(XComRecordNetObjectFieldSizes.Optional),
                        charBuffer,
                        connectionType,
                        false,
                        (sbyte)' ',
                        false,
                        m_Buffer,
                        locationInBuffer);
                    locationInBuffer += Convert.ToInt32(XComRecordNetObjectFieldSizes.Optional);

                    // Max Number of Bytes that this field can hold.
                    int charLength = 0;
                    if (field.IsRdmlX)
                    {
                        if ((field.Type == XComFieldType.Char) || (field.Type == XComFieldType.Binary))
                            charLength = field.Length;
                    }

                    // This MaxChars slot is the last slot of each entry in the older layout.
                    Array.ConstrainedCopy(BitConverter.GetBytes(charLength), 0, m_Buffer, locationInBuffer, Convert.ToInt32(XComRecordNetObjectFieldSizes.MaxChars));
                    locationInBuffer += Convert.ToInt32(XComRecordNetObjectFieldSizes.MaxChars);

                    fieldCount++;
                }
            }
            // The bookkeeping is the same as in the full path: bytes past the data offset, the
            // number of entries, then the base call.
            m_BlockSize = locationInBuffer - Convert.ToInt32(XComRecordNetObjectOffsets.Data);
            m_ObjectsInBlock = fieldCount;
            m_RecordLength = locationInBuffer;
            base.BufferRecord(connected, connectionType, dataConversion);
            return locationInBuffer;
        }
    }
}
