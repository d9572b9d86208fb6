/*
 * Turns a received text-message record into strings. XCom.ReceiveRecord builds one for each type-4
 * record, copies the raw bytes in with ReceiveData, and adds it to its Messages list.
 * SetFromBuffer must then be called with the connection type and data conversion to fill the
 * properties; until then they stay null or zero.
 */
namespace LorvaVel
{
    /// <summary>Class used to set up record to send messages from RPG</summary>
    class XComRecordTextMessage : XComRecord
    {
        /// <summary>
        /// The 3163 bytes are the 3-byte header, fields ending at offset 152, the help-length area
        /// from 152, and 3000 help-text bytes from 163 (163 + 3000 = 3163). ReceiveData only ever
        /// grows the buffer, so every offset read later stays in range even for shorter records.
        /// </summary>
        public XComRecordTextMessage(MultilingualString strings, Logger log) : base((byte)4, 3163, strings, log)
        {
        }

        private string m_MessageId;
        private string m_MessageFile;
        private string m_Text1stLevel;
        private int m_2ndLevelLength;
        private string m_Text2ndLevel;

        /// <summary>Message identifier (7 characters)</summary>
        public string MessageId
        {
            get { return this.m_MessageId; }
        }

        /// <summary>Message file name (10 characters)</summary>
        public string MessageFile
        {
            get { return this.m_MessageFile; }
        }

        /// <summary>First level message text (132 characters)</summary>
        public string Text1stLevel
        {
            get { return this.m_Text1stLevel; }
        }

        /// <summary>Length of second level help text (in bytes)</summary>
        public int Text2ndLevelLength
        {
            get { return this.m_2ndLevelLength; }
        }

        /// <summary>Second level message text (3000 characters)</summary>
        public string Text2ndLevel
        {
            get { return this.m_Text2ndLevel; }
        }

        /// <summary>
        /// Fixed layout after the header: id at 3 (7 bytes), file at 10 (10), first-level text at
        /// 20 (132), help length at 152, help text at 163.
        /// </summary>
        public void SetFromBuffer(ConnectionType connectionType, XComDataConversion dataConversion)
        {
            // Message Identifier - 7 characters
            byte[] messageIdBytes = new byte[7];
            dataConversion.XConvertDataToClient(7, this.m_Buffer, 3, connectionType, false, messageIdBytes, 0);
            this.m_MessageId = XComField.ByteArrayToString(messageIdBytes);

            // Message File - 10 characters
            byte[] messageFileBytes = new byte[10];
            dataConversion.XConvertDataToClient(10, this.m_Buffer, 10, connectionType, false, messageFileBytes, 0);
            this.m_MessageFile = XComField.ByteArrayToString(messageFileBytes);

            // Message Text - 132 characters
            byte[] textBytes = new byte[132];
            // Only the two text fields pass LanguageIsDBCS; the id and file name are always
            // converted as single-byte.
            dataConversion.XConvertDataToClient(132, this.m_Buffer, 20, connectionType, dataConversion.LanguageIsDBCS, textBytes, 0);
            this.m_Text1stLevel = XComField.ByteArrayToTextString(textBytes);

            // Help Text Length
            dataConversion.GetComInteger(this.m_Buffer, 152, ref this.m_2ndLevelLength);

            // A zero or negative length means no help text, so a negative value is clamped to 0
            // and the 3000-byte field is not read.
            if (this.m_2ndLevelLength <= 0)
            {
                this.m_2ndLevelLength = 0;
                this.m_Text2ndLevel = "";
            }
            else
            {
                byte[] helpTextBytes = new byte[3000];
                // The length only decides whether to read; the full 3000 bytes are always
                // converted.
                dataConversion.XConvertDataToClient(3000, this.m_Buffer, 163, connectionType, dataConversion.LanguageIsDBCS, helpTextBytes, 0);
                this.m_Text2ndLevel = XComField.ByteArrayToTextString(helpTextBytes);
            }
        }
    }
}
