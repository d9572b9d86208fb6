/*
 * Serializes one function object into a fixed sequence of slots after the data block offset. The
 * slots hold an existence flag and a marker, three text names, an empty ObjectIdName slot, a run
 * of one-character settings, reserved gaps and binary counters. Most values are constants; only
 * the owner process name, shutdown flag, field count and RdmlX state come from the constructor.
 * Text slots pass NUL to the conversion and one-character slots pass a space, while numbers are
 * copied as raw BitConverter bytes. When disconnected nothing is written, the record ends at 68,
 * and the object count is still 1.
 */
using System;
using System.Text;

namespace LorvaVel
{
    /// <summary>
    /// Object Record - Object type Function.
    /// </summary>
    internal class XComRecordNetObjectFunction
        : XComRecordNetObject
    {
        /// <summary>
        /// Owner process name from the caller. The function name and description below are fixed
        /// strings set in the constructor, not parameters.
        /// </summary>
        private string m_OwnerProcess;
        private string m_Name;
        private string m_Description;
        private bool m_Shutdown;
        /// <summary>
        /// Field count, stored as given and written later as a 2-byte value.
        /// </summary>
        private short m_NumFields;
        /// <summary>
        /// Written as a 4-byte value near the end of the entry: 5 when the constructor is told the
        /// function is RdmlX, otherwise 0.
        /// </summary>
        private uint m_FunctionState;

        public XComRecordNetObjectFunction(uint objectId, uint linkedObjectId, string objectName, string ownerProcessName, bool shutdown, short numFields, bool functionRdmlx, MultilingualString strings, Logger log)
            : base((byte)(XComRecordNetObjectTypes.Function), (int)XComRecordNetObjectFunctionSizes.Entry, objectId, linkedObjectId, objectName, strings, log)
        {
            m_OwnerProcess = ownerProcessName;
            m_Name = "*COMP";
            m_Description = "LorvaVel";
            m_Shutdown = shutdown;
            m_NumFields = numFields;
            if (functionRdmlx)
                m_FunctionState = 5;
            else
                m_FunctionState = 0;
        }

        public override int BufferRecord(bool connected, ConnectionType connectionType, XComDataConversion dataConversion)
        {
            // 68 is the value returned when disconnected, because only the connected branch moves
            // the cursor.
            int locationInBuffer = 68;

            char[] charBuffer = new char[1];

            if (connected)
            {
                // Add Function to buffer
                m_Buffer[Convert.ToInt32(XComRecordNetObjectOffsets.Data)] = 1;
                // The cursor steps past the one-byte existence flag that was just set at the data
                // block offset.
                locationInBuffer = Convert.ToInt32(XComRecordNetObjectOffsets.Data) + 1;
              
                // The marker is written as its 2 BitConverter bytes in platform byte order.
                short marker = (short)-14;
                for (short i = 0; i < BitConverter.GetBytes(marker).Length; i++)
                {
                    m_Buffer[locationInBuffer] = BitConverter.GetBytes(marker)[i];
                    locationInBuffer++;
                }

                // Owner Process Name.
                dataConversion.XConvertDataToServer(
                    Convert.ToInt32(XComRecordNetObjectFunctionSizes.OwnerProcessName),
                    m_OwnerProcess.ToCharArray(),
                    connectionType,
                    false,
                    (sbyte)'\0',
                    false,
                    m_Buffer,
                    locationInBuffer);
                locationInBuffer += Convert.ToInt32(XComRecordNetObjectFunctionSizes.OwnerProcessName);

                // Function Name.
                dataConversion.XConvertDataToServer(
                    Convert.ToInt32(XComRecordNetObjectFunctionSizes.Name),
                    m_Name.ToCharArray(),
                    connectionType,
                    false,
                    (sbyte)'\0',
                    false,
                    m_Buffer,
                    locationInBuffer);
                locationInBuffer += Convert.ToInt32(XComRecordNetObjectFunctionSizes.Name);

                // Function Description.
                dataConversion.XConvertDataToServer(
                    Convert.ToInt32(XComRecordNetObjectFunctionSizes.Description),
                    m_Description.ToCharArray(),
                    connectionType,
                    false,
                    (sbyte)'\0',
                    false,
                    m_Buffer,
                    locationInBuffer);
                locationInBuffer += Convert.ToInt32(XComRecordNetObjectFunctionSizes.Description);

                // The ObjectIdName slot is filled from an empty source array, and the cursor still
                // advances by the slot's full width.
                string temp = "";
                dataConversion.XConvertDataToServer(
                    Convert.ToInt32(XComRecordNetObjectFunctionSizes.ObjectIdName),
                    temp.ToCharArray(),
                    connectionType,
                    false,
                    (sbyte)'\0',
                    false,
                    m_Buffer,
                    locationInBuffer);
                locationInBuffer += Convert.ToInt32(XComRecordNetObjectFunctionSizes.ObjectIdName);

                // 2 reserved bytes
                m_Buffer[locationInBuffer] = (byte)0; locationInBuffer++;
                m_Buffer[locationInBuffer] = (byte)0; locationInBuffer++;

                // The Shutdown slot comes from the constructor as 'Y' or 'N'. The following
                // MultipleInstancesFlag, Persistent, ProgramType, RestartFlag and Mode slots are
                // fixed at N, Y, D, N and N.
                if (m_Shutdown)
                    charBuffer[0] = (char)'Y';
                else
                    charBuffer[0] = (char)'N';
                dataConversion.XConvertDataToServer(
                    Convert.ToInt32(XComRecordNetObjectFunctionSizes.Shutdown),
                    charBuffer,
                    connectionType,
                    false,
                    (sbyte)' ',
                    false,
                    m_Buffer,
                    locationInBuffer);
                locationInBuffer += Convert.ToInt32(XComRecordNetObjectFunctionSizes.Shutdown);

                charBuffer[0] = (char)'N';
                dataConversion.XConvertDataToServer(
                    Convert.ToInt32(XComRecordNetObjectFunctionSizes.MultipleInstancesFlag),
                    charBuffer,
                    connectionType,
                    false,
                    (sbyte)' ',
                    false,
                    m_Buffer,
                    locationInBuffer);
                locationInBuffer += Convert.ToInt32(XComRecordNetObjectFunctionSizes.MultipleInstancesFlag);

                charBuffer[0] = (char)'Y';
                dataConversion.XConvertDataToServer(
                    Convert.ToInt32(XComRecordNetObjectFunctionSizes.Persistent),
                    charBuffer,
                    connectionType,
                    false,
                    (sbyte)' ',
                    false,
                    m_Buffer,
                    locationInBuffer);
                locationInBuffer += Convert.ToInt32(XComRecordNetObjectFunctionSizes.Persistent);

                charBuffer[0] = (char)'D';
                dataConversion.XConvertDataToServer(
                    Convert.ToInt32(XComRecordNetObjectFunctionSizes.ProgramType),
                    charBuffer,
                    connectionType,
                    false,
                    (sbyte)' ',
                    false,
                    m_Buffer,
                    locationInBuffer);
                locationInBuffer += Convert.ToInt32(XComRecordNetObjectFunctionSizes.ProgramType);

                charBuffer[0] = (char)'N';
                dataConversion.XConvertDataToServer(
                    Convert.ToInt32(XComRecordNetObjectFunctionSizes.RestartFlag),
                    charBuffer,
                    connectionType,
                    false,
                    (sbyte)' ',
                    false,
                    m_Buffer,
                    locationInBuffer);
                locationInBuffer += Convert.ToInt32(XComRecordNetObjectFunctionSizes.RestartFlag);

                charBuffer[0] = (char)'N';
                dataConversion.XConvertDataToServer(
                    Convert.ToInt32(XComRecordNetObjectFunctionSizes.Mode),
                    charBuffer,
                    connectionType,
                    false,
                    (sbyte)' ',
                    false,
                    m_Buffer,
                    locationInBuffer);
                locationInBuffer += Convert.ToInt32(XComRecordNetObjectFunctionSizes.Mode);

                // Two spaces go into the Language slot. This is the only conversion here that
                // passes true as its sixth argument.
                string temp2 = "  ";
                dataConversion.XConvertDataToServer(
                    Convert.ToInt32(XComRecordNetObjectFunctionSizes.Language),
                    temp2.ToCharArray(),
                    connectionType,
                    false,
                    (sbyte)' ',
                    true,
                    m_Buffer,
                    locationInBuffer);
                locationInBuffer += Convert.ToInt32(XComRecordNetObjectFunctionSizes.Language);

                // A three-character group of '0', '0' and a NUL char, converted five times below
                // for 15 bytes in total.
                char[] charBuffer2 = new char[3];
                charBuffer2[0] = (char)'0';
                charBuffer2[1] = (char)'0';
                charBuffer2[2] = (char)0;

                for (uint i = 5; i > 0; i--)
                {
                    dataConversion.XConvertDataToServer(
                    3,
                    charBuffer2,
                    connectionType,
                    false,
                    (sbyte)' ',
                    false,
                    m_Buffer,
                    locationInBuffer);
                    locationInBuffer += 3;
                }

                // Debug is fixed at 'N' and is followed by the zero-filled Spare run.
                charBuffer[0] = (char)'N';
                dataConversion.XConvertDataToServer(
                    Convert.ToInt32(XComRecordNetObjectFunctionSizes.Debug),
                    charBuffer,
                    connectionType,
                    false,
                    (sbyte)' ',
                    false,
                    m_Buffer,
                    locationInBuffer);
                locationInBuffer += Convert.ToInt32(XComRecordNetObjectFunctionSizes.Debug);

                // Reserved.
                for (uint i = Convert.ToUInt32(XComRecordNetObjectFunctionSizes.Spare); i > 0; i--)
                {
                    m_Buffer[locationInBuffer] = (byte)0;
                    locationInBuffer++;
                }

                // An extra one-byte 'N' slot with no named size, placed between the spare bytes
                // and the 65535 value.
                charBuffer[0] = (char)'N';
                dataConversion.XConvertDataToServer(
                    1,
                    charBuffer,
                    connectionType,
                    false,
                    (sbyte)' ',
                    false,
                    m_Buffer,
                    locationInBuffer);
                locationInBuffer += 1;

                // Max lenght flag, default 65535.
                ushort maxlenghtflag = 65535;
                // 65535 as a ushort gives two 0xFF bytes; the same two-byte pattern is written
                // again further down for the working-list value.
                for (short i = 0; i < BitConverter.GetBytes(maxlenghtflag).Length; i++)
                {
                    m_Buffer[locationInBuffer] = BitConverter.GetBytes(maxlenghtflag)[i];
                    locationInBuffer++;
                }
                // Reserved.
                for (uint i = Convert.ToUInt32(XComRecordNetObjectFunctionSizes.Reserved6Bytes); i > 0; i--)
                {
                    m_Buffer[locationInBuffer] = (byte)0;
                    locationInBuffer++;
                }

                // 2 bytes Number of fields in this function.
                short n = (short)m_NumFields;
                // m_NumFields is already a short, so the cast changes nothing, and values are
                // limited to the short range by the constructor parameter.
                for (short i = 0; i < BitConverter.GetBytes(n).Length; i++)
                {
                    m_Buffer[locationInBuffer] = BitConverter.GetBytes(n)[i];
                    locationInBuffer++;
                }
                // Reserved.
                for (uint i = Convert.ToUInt32(XComRecordNetObjectFunctionSizes.Reserved10Bytes); i > 0; i--)
                {
                    m_Buffer[locationInBuffer] = (byte)0;
                    locationInBuffer++;
                }

                // 65535. For working list.
                ushort list = 65535;
                // The second 65535 also becomes two 0xFF bytes, followed by fourteen reserved zero
                // bytes.
                for (short i = 0; i < BitConverter.GetBytes(list).Length; i++)
                {
                    m_Buffer[locationInBuffer] = BitConverter.GetBytes(list)[i];
                    locationInBuffer++;
                }
                // Reserved.
                for (uint i = Convert.ToUInt32(XComRecordNetObjectFunctionSizes.Reserved14Bytes); i > 0; i--)
                {
                    m_Buffer[locationInBuffer] = (byte)0;
                    locationInBuffer++;
                }

                // m_functionstate.
                uint funcstate = m_FunctionState;
                // The function state and the version constant 1 are each written as 4 bytes, and
                // together they close the entry.
                for (short i = 0; i < BitConverter.GetBytes(funcstate).Length; i++)
                {
                    m_Buffer[locationInBuffer] = BitConverter.GetBytes(funcstate)[i];
                    locationInBuffer++;
                }

                // functionversion.
                uint funcversion = 1;
                for (short i = 0; i < BitConverter.GetBytes(funcversion).Length; i++)
                {
                    m_Buffer[locationInBuffer] = BitConverter.GetBytes(funcversion)[i];
                    locationInBuffer++;
                }
            }
            // Block size is the bytes past the data offset, the object count is fixed at 1, and
            // the base call comes last so it sees these values.
            m_BlockSize = locationInBuffer - Convert.ToInt32(XComRecordNetObjectOffsets.Data);
            m_ObjectsInBlock = 1;
            m_RecordLength = locationInBuffer;
            base.BufferRecord(connected, connectionType, dataConversion);
            return locationInBuffer;
        }
    }
}
