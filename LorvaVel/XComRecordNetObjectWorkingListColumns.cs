/*
 * Serializes working list column definitions, one fixed-layout entry per field, in the same slot
 * order as the field object record. Servers below 4042 are routed to BufferRecordPreV12. That path
 * sends the raw field type, has no version byte or trailing MaxLength slot, and passes names to
 * the conversion uncut. Both paths accumulate a vector offset over non-RdmlX fields, count
 * entries, set block size, object count and record length, then call the base BufferRecord. When
 * disconnected no columns are written and the count stays zero.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace LorvaVel
{
    /// <summary>
    /// Object Record - Object type Working List Columns.
    /// </summary>
    internal class XComRecordNetObjectWorkingListColumns
        : XComRecordNetObject
    {
        /// <summary>
        /// Column definitions from the caller, read in array order on every buffering call.
        /// </summary>
        private XComField[] m_Fields;
        /// <summary>
        /// The base size is 47 bytes per column, so 4 columns give 188. A null array throws
        /// NullReferenceException while the base arguments are evaluated.
        /// </summary>
        public XComRecordNetObjectWorkingListColumns(uint objectId, uint linkedObjectId, string objectName, XComField[] fields, MultilingualString strings, Logger log)
            : base((byte)XComRecordNetObjectTypes.WorkingListColumn, fields.Length * 47, objectId, linkedObjectId, objectName, strings, log)
        {
            m_Fields = fields;
        }

        public override int BufferRecord(bool connected, ConnectionType connectionType, XComDataConversion dataConversion)
        {
            // 4041 and below take the older layout; 4042 and above take the full one.
            if (dataConversion.ServerVersion < 4042) return BufferRecordPreV12(connected, connectionType, dataConversion);

            // Data block offset.
            int locationInBuffer = Convert.ToInt32(XComRecordNetObjectOffsets.Data);
            // Counts the complete entries written; it stays 0 when disconnected.
            short fieldCount = 0;
            // Running data offset shared by the non-RdmlX columns in array order.
            int vectorOffset = 0;
            char[] charBuffer = new char[1];

            // When disconnected the loop is skipped without an exception, and the record is
            // finalized with no columns.
            if (connected)
            {
                // Add Fields to buffer
                foreach (XComField field in m_Fields)
                {
                    // Field flag.
                    m_Buffer[locationInBuffer] = 1;
                    locationInBuffer += Convert.ToInt32(XComRecordNetObjectWorkingListColumnsSizes.FieldFlag);

                    // Name.
                    dataConversion.XConvertDataToServer(
                        Convert.ToInt32(XComRecordNetObjectWorkingListColumnsSizes.Name),
                        field.Name.ToCharArray(0, Math.Min(field.Name.Length, Convert.ToInt32(XComRecordNetObjectWorkingListColumnsSizes.Name))),
                        connectionType,
                        false,
                        (sbyte)' ',
                        false,
                        m_Buffer,
                        locationInBuffer);
                    // The name is cut to at most the Name width before conversion. If that width
                    // were 10, a 12-character name would send only its first 10 characters. The
                    // cursor then moves by the full width whatever the name's length.
                    locationInBuffer += Convert.ToInt32(XComRecordNetObjectWorkingListColumnsSizes.Name);

                    // Field Information.
                    m_Buffer[locationInBuffer] = field.FieldInfo;
                    // FieldInfo is copied as a single raw byte, with no conversion call.
                    locationInBuffer += Convert.ToInt32(XComRecordNetObjectWorkingListColumnsSizes.FieldInfo);

                    // Field Type ( Char, Binary, Integer, Numeric, Numeric Edited, Date, Float ).
                    charBuffer[0] = (char)field.GetServerType();
                    // GetServerType gives the type code for newer servers; the older layout sends
                    // field.Type instead.
                    dataConversion.XConvertDataToServer(
                        Convert.ToInt32(XComRecordNetObjectWorkingListColumnsSizes.Type),
                        charBuffer,
                        connectionType,
                        false,
                        (sbyte)' ',
                        false,
                        m_Buffer,
                        locationInBuffer);
                    locationInBuffer += Convert.ToInt32(XComRecordNetObjectWorkingListColumnsSizes.Type);

                    // > 2G flag, set to false.
                    charBuffer[0] = (char)'F';
                    dataConversion.XConvertDataToServer(
                        Convert.ToInt32(XComRecordNetObjectWorkingListColumnsSizes.HasLargerThan2Gtype),
                        charBuffer,
                        connectionType,
                        false,
                        (sbyte)' ',
                        false,
                        m_Buffer,
                        locationInBuffer);
                    locationInBuffer += Convert.ToInt32(XComRecordNetObjectWorkingListColumnsSizes.HasLargerThan2Gtype);

                    // Double Byte indicator.
                    if (field.DBCS)
                        charBuffer[0] = (char)'Y';
                    else
                        charBuffer[0] = (char)'N';
                    dataConversion.XConvertDataToServer(
                        Convert.ToInt32(XComRecordNetObjectWorkingListColumnsSizes.DBCS),
                        charBuffer,
                        connectionType,
                        false,
                        (sbyte)' ',
                        false,
                        m_Buffer,
                        locationInBuffer);
                    locationInBuffer += Convert.ToInt32(XComRecordNetObjectWorkingListColumnsSizes.DBCS);

                    // Size of field in record.
                    Array.ConstrainedCopy(BitConverter.GetBytes(field.Length), 0, m_Buffer, locationInBuffer, Convert.ToInt32(XComRecordNetObjectWorkingListColumnsSizes.Length));
                    locationInBuffer += Convert.ToInt32(XComRecordNetObjectWorkingListColumnsSizes.Length);

                    // ByteLength, Decimals and the later vector, reserved and version slots take
                    // their widths from XComRecordNetObjectFieldSizes. Changing those constants
                    // therefore changes this layout as well.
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
                        // Only non-RdmlX columns receive and advance the offset. With A
                        // (non-RdmlX, 8 bytes), B (RdmlX) and C (non-RdmlX), A gets 0, B gets
                        // zeros and C gets 8.
                        Array.ConstrainedCopy(BitConverter.GetBytes(vectorOffset), 0, m_Buffer, locationInBuffer, Convert.ToInt32(XComRecordNetObjectFieldSizes.VectorOffset));
                        locationInBuffer += Convert.ToInt32(XComRecordNetObjectFieldSizes.VectorOffset);
                        vectorOffset += field.ByteLength;
                    }

                    // Reserved...
                    for (uint i = Convert.ToUInt32(XComRecordNetObjectFieldSizes.Reserved2Bytes); i > 0; i--)
                    {
                        // A zero-filled two-byte gap keeps the following slots at fixed positions.
                        m_Buffer[locationInBuffer] = 0;
                        locationInBuffer++;
                    }

                    // Optional...
                    charBuffer[0] = (char)'N';
                    dataConversion.XConvertDataToServer(
                        Convert.ToInt32(XComRecordNetObjectWorkingListColumnsSizes.Optional),
                        charBuffer,
                        connectionType,
                        false,
                        (sbyte)' ',
                        false,
                        m_Buffer,
                        locationInBuffer);
                    // Every column is sent with the Optional slot set to 'N'.
                    locationInBuffer += Convert.ToInt32(XComRecordNetObjectWorkingListColumnsSizes.Optional);

                    // Version...
                    m_Buffer[locationInBuffer] = field.Version;
                    // The version byte is present only in this layout.
                    locationInBuffer += Convert.ToInt32(XComRecordNetObjectFieldSizes.Version);

                    // Max Number of Bytes that this field can hold.
                    int charLength = 0;
                    // Only RdmlX columns of type Char or Binary send their Length here; every
                    // other column sends 0.
                    if (field.IsRdmlX)
                    {
                        if ((field.Type == XComFieldType.Char) || (field.Type == XComFieldType.Binary))
                            charLength = field.Length;
                    }

                    Array.ConstrainedCopy(BitConverter.GetBytes(charLength), 0, m_Buffer, locationInBuffer, Convert.ToInt32(XComRecordNetObjectWorkingListColumnsSizes.MaxChars));
                    locationInBuffer += Convert.ToInt32(XComRecordNetObjectWorkingListColumnsSizes.MaxChars);

                    // MaxChars fills the MaxLength slot, which is the last slot of each entry in
                    // this layout.
                    Array.ConstrainedCopy(BitConverter.GetBytes(field.MaxChars), 0, m_Buffer, locationInBuffer, Convert.ToInt32(XComRecordNetObjectWorkingListColumnsSizes.MaxLength));
                    locationInBuffer += Convert.ToInt32(XComRecordNetObjectWorkingListColumnsSizes.MaxLength);

                    // The count is incremented only after the entry is complete, so it always
                    // matches the number of entries written.
                    fieldCount++;

                }
            }
            // Block size here is the absolute end position, the same value as the record length.
            m_BlockSize = locationInBuffer;
            m_ObjectsInBlock = fieldCount;
            m_RecordLength = locationInBuffer;
            // The base call comes last, so it runs with the final block size, count and length.
            base.BufferRecord(connected, connectionType, dataConversion);
            return locationInBuffer;
        }

        /// <summary>
        /// Column layout for servers below 4042: the same slot order, but with the raw Type, no
        /// version byte and no MaxLength slot, so each entry is shorter by those widths.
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
                    locationInBuffer += Convert.ToInt32(XComRecordNetObjectWorkingListColumnsSizes.FieldFlag);

                    // Name.
                    dataConversion.XConvertDataToServer(
                        Convert.ToInt32(XComRecordNetObjectWorkingListColumnsSizes.Name),
                        field.Name.ToCharArray(),
                        connectionType,
                        false,
                        (sbyte)' ',
                        false,
                        m_Buffer,
                        locationInBuffer);
                    // Here the whole name array goes to the conversion without first being cut to
                    // the Name width.
                    locationInBuffer += Convert.ToInt32(XComRecordNetObjectWorkingListColumnsSizes.Name);

                    // Field Information.
                    m_Buffer[locationInBuffer] = field.FieldInfo;
                    locationInBuffer += Convert.ToInt32(XComRecordNetObjectWorkingListColumnsSizes.FieldInfo);

                    // Field Type ( Char, Binary, Integer, Numeric, Numeric Edited, Date, Float ).
                    charBuffer[0] = (char)field.Type;
                    // The raw field.Type value is converted here, not GetServerType.
                    dataConversion.XConvertDataToServer(
                        Convert.ToInt32(XComRecordNetObjectWorkingListColumnsSizes.Type),
                        charBuffer,
                        connectionType,
                        false,
                        (sbyte)' ',
                        false,
                        m_Buffer,
                        locationInBuffer);
                    locationInBuffer += Convert.ToInt32(XComRecordNetObjectWorkingListColumnsSizes.Type);

                    // > 2G flag, set to false.
                    charBuffer[0] = (char)'F';
                    dataConversion.XConvertDataToServer(
                        Convert.ToInt32(XComRecordNetObjectWorkingListColumnsSizes.HasLargerThan2Gtype),
                        charBuffer,
                        connectionType,
                        false,
                        (sbyte)' ',
                        false,
                        m_Buffer,
                        locationInBuffer);
                    locationInBuffer += Convert.ToInt32(XComRecordNetObjectWorkingListColumnsSizes.HasLargerThan2Gtype);

                    // Double Byte indicator.
                    if (field.DBCS)
                        charBuffer[0] = (char)'Y';
                    else
                        charBuffer[0] = (char)'N';
                    dataConversion.XConvertDataToServer(
                        Convert.ToInt32(XComRecordNetObjectWorkingListColumnsSizes.DBCS),
                        charBuffer,
                        connectionType,
                        false,
                        (sbyte)' ',
                        false,
                        m_Buffer,
                        locationInBuffer);
                    locationInBuffer += Convert.ToInt32(XComRecordNetObjectWorkingListColumnsSizes.DBCS);

                    // Size of field in record.
                    Array.ConstrainedCopy(BitConverter.GetBytes(field.Length), 0, m_Buffer, locationInBuffer, Convert.ToInt32(XComRecordNetObjectWorkingListColumnsSizes.Length));
                    locationInBuffer += Convert.ToInt32(XComRecordNetObjectWorkingListColumnsSizes.Length);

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
                        // The vector offset accumulates over non-RdmlX columns exactly as in the
                        // full layout, and RdmlX columns get zeros.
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
                        Convert.ToInt32(XComRecordNetObjectWorkingListColumnsSizes.Optional),
                        charBuffer,
                        connectionType,
                        false,
                        (sbyte)' ',
                        false,
                        m_Buffer,
                        locationInBuffer);
                    locationInBuffer += Convert.ToInt32(XComRecordNetObjectWorkingListColumnsSizes.Optional);

                    // Max Number of Bytes that this field can hold.
                    int charLength = 0;
                    if (field.IsRdmlX)
                    {
                        if ((field.Type == XComFieldType.Char) || (field.Type == XComFieldType.Binary))
                            charLength = field.Length;
                    }

                    // This MaxChars slot ends each entry in the older layout.
                    Array.ConstrainedCopy(BitConverter.GetBytes(charLength), 0, m_Buffer, locationInBuffer, Convert.ToInt32(XComRecordNetObjectWorkingListColumnsSizes.MaxChars));
                    locationInBuffer += Convert.ToInt32(XComRecordNetObjectWorkingListColumnsSizes.MaxChars);

                    fieldCount++;

                }
            }
            // The bookkeeping matches the full path: the absolute end position, the number of
            // columns, then the base call.
            m_BlockSize = locationInBuffer;
            m_ObjectsInBlock = fieldCount;
            m_RecordLength = locationInBuffer;
            base.BufferRecord(connected, connectionType, dataConversion);
            return locationInBuffer;
        }
    }
}
