/*
 * Decodes an error-list record into an array of 16-bit vector numbers. The numbers are read two
 * bytes at a time from the buffer inherited from XComRecord, starting after its first three bytes.
 */
using System;

namespace LorvaVel
{
    class XComRecordErrorList : XComRecord
    {
        private short[] m_VectorNumbers;

        private MultilingualString m_Strings;

        private Logger m_Log;

        public XComRecordErrorList(MultilingualString strings, Logger log)
            : base(XComRecordType.ErrorList, 20, strings, log)
        {
        }

        public short[] VectorNumbers
        {
            get
            {
                return m_VectorNumbers;
            }
        }

        public void SetFromBuffer(ConnectionType connectionType, XComDataConversion dataConversion)
        {
            int i = 3;
            byte[] array = new byte[2];
            int length = Math.Min(m_RecordLength, m_Buffer.Length);
            // Only whole pairs after offset 3 count. A length of 9 gives (9-3)/2 = 3 numbers, read
            // at offsets 3, 5 and 7. A length of 3 or less gives an empty array.
            int count = length > 3 ? (length - 3) / 2 : 0;
            m_VectorNumbers = new short[count];
            short num = 0;
            while ((int)num < count)
            {
                int num2 = i;
                for (short num3 = 0; num3 < 2; num3 += 1)
                {
                    array[(int)num3] = m_Buffer[num2];
                    num2++;
                }
                i += 2;
                // BitConverter decodes the pair in the running machine's byte order.
                m_VectorNumbers[(int)num] = BitConverter.ToInt16(array, 0);
                num += 1;
            }
        }
    }
}
