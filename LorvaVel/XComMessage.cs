/*
 * Holds one message's identifier, file, first-level text and second-level text with its length;
 * the constructor sets every value once and the properties expose them read-only.
 */
namespace LorvaVel
{
    class XComMessage
    {
        private string m_MessageId;
        private string m_MessageFile;
        private string m_Text1stLevel;
        private int m_2ndLevelLength;
        private string m_Text2ndLevel;

        public XComMessage(string messageId, string messageFile, string text1stLevel, int text2ndLevelLength, string text2ndLevel)
        {
            m_MessageId = messageId;
            m_MessageFile = messageFile;
            m_Text1stLevel = text1stLevel;
            // The length is stored exactly as passed in and is not computed from text2ndLevel, so
            // the two can differ if the caller supplies mismatched values.
            m_2ndLevelLength = text2ndLevelLength;
            m_Text2ndLevel = text2ndLevel;
        }

        public string MessageId
        {
            get { return m_MessageId; }
        }

        public string MessageFile
        {
            get { return m_MessageFile; }
        }

        public string Text1stLevel
        {
            get { return m_Text1stLevel; }
        }

        public int Text2ndLevelLength
        {
            get { return m_2ndLevelLength; }
        }

        public string Text2ndLevel
        {
            get { return m_Text2ndLevel; }
        }
    }
}
