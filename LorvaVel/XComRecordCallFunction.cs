namespace LorvaVel
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>Record used to call a named function on the remote server</summary>
    class XComRecordCallFunction : XComRecord
    {
        /// <summary>
        /// Laid out in a 13-byte record: the name at 3 (7 bytes), then 1 byte each for the flag at
        /// 10, the RDMLX indicator at 11 and the type at 12.
        /// </summary>
        private string m_Name;
        private char m_ReturnExchangedFields;
        private char m_IsRDMLX;
        private char m_Type;

        /// <summary>Constructor that sets name and returnExchangedFields properties</summary>
        /// 
        /// <param name="name">String used to set m_Name member variable.</param>
        /// 
        /// <param name="returnExchangedFields">char used to set m_ReturnExchangedFields 
        /// member variable (any non-zero value means 'Y', otherwise 'N')</param>
        public XComRecordCallFunction(string name, [MarshalAs(UnmanagedType.U2)] char returnExchangedFields, MultilingualString strings, Logger log) : base(24, 13, strings, log)
        {
            // The length starts at 0 and becomes 13 only when the record is buffered while
            // connected. Until then SendRecord rejects the record.
            this.m_RecordLength = 0;
            this.m_Name = name;
            // Any non-NUL character is stored as 'Y', so passing 'N' also gives 'Y'.
            this.m_ReturnExchangedFields = (char)((returnExchangedFields != '\0') ? 'Y' : 'N');
            this.m_IsRDMLX = 'Y';
            this.m_Type = 'C';
        }

        /// <summary>Function that correctly formats byte array for sending to I5</summary>
        public override int BufferRecord([MarshalAs(UnmanagedType.U1)]bool connected, ConnectionType connectionType, XComDataConversion dataConversion)
        {
            char[] field = new char[1];
            if (connected)
            {
                // The name is converted into exactly 7 bytes, using the space character as the
                // fill value.
                dataConversion.XConvertDataToServer(7, this.m_Name.ToCharArray(), connectionType, false, (sbyte)' ', false, this.m_Buffer, 3);
                field[0] = this.m_ReturnExchangedFields;
                dataConversion.XConvertDataToServer(1, field, connectionType, false, (sbyte)' ', false, this.m_Buffer, 10);
                field[0] = this.m_IsRDMLX;
                dataConversion.XConvertDataToServer(1, field, connectionType, false, (sbyte)' ', false, this.m_Buffer, 11);
                field[0] = this.m_Type;
                dataConversion.XConvertDataToServer(1, field, connectionType, false, (sbyte)' ', false, this.m_Buffer, 12);
                // The length must be set before calling the base method, because the base writes
                // m_RecordLength into the header.
                this.m_RecordLength = 13;
                base.BufferRecord(connected, connectionType, dataConversion);
            }
            else
            {
                // When not connected, nothing is written and the length is 0, which SendRecord
                // then rejects.
                this.m_RecordLength = 0;
            }
            return this.m_RecordLength;
        }
    }
}
