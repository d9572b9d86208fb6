using System.Reflection;

namespace LorvaVel
{
    public class WorkingList
    {
        public const int defaultSize = 50;  //Default size of the WorkingList when not specified
        /// <summary>
        /// Equals int.MaxValue, 2^31 - 1.
        /// </summary>
        public const int maxSize = 2147483647;  //Max WorkingList size. Maximum for signed 4 byte number.
        private string m_Name;  //Name of working list
        private FieldDefinition[] m_Fields= null;   //References to each field definition
        private int m_NumFields;    //Number of fields in the working list
        private int m_MaxEntries;   //Current maximum number of entries.  Growable to 2GB size.
        private XComWorkingList m_XComWorkingList=null;  //Reference to XCom LList object that implements the working list.
        private MultilingualString m_Strings;    //Multilingual strings object.

        internal WorkingList(string name,
                           int maxEntries,
                           int maxEntryIncrement,
                           FieldDefinition[] fields,
                           MultilingualString strings)
        {
            m_Name = name;
            // A null fields array throws here, before the maxEntries check runs.
            m_NumFields = fields.GetLength(0);
            m_Fields = fields;

            // Create a working list.

            // Verify that optional args are within range.
            if (maxEntries <= 0)
            {
                // maxEntries must be at least 1; maxEntryIncrement is passed on without a check.
                throw new WorkingListLengthException(strings.MString(23));
            }
            
            m_MaxEntries = maxEntries;
            //Create XCom storage fields.
            m_Strings = strings;
            // XCom fields keep the order of the definitions; the record methods rely on that
            // positional match.
            XComField[] xComFields = new XComField[m_NumFields];
            int index=0;
            foreach (FieldDefinition fd in fields)
            {
                xComFields[index] = fd.XComField;
                index++;
            }
            m_XComWorkingList = new XComWorkingList(name, maxEntries, maxEntryIncrement, xComFields);
       }
        internal XComWorkingList XComWorkingList
        {
            get
            {
                return m_XComWorkingList;
            }
        }
        public int NumberOfRows
        {
            get
            {
                return m_XComWorkingList.CountEntries;
            }
        }
        public bool AddRecord(Field[] fields)
        {
            if (fields == null)
            {
                throw new NullPointerPassedException(m_Strings, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
            XComFieldValue[] xComFields= new XComFieldValue[m_NumFields];
            for (int index = 0; index < m_NumFields; index++)
            {
                // fields needs one entry per list field, in definition order; extra entries are
                // ignored and fewer throw IndexOutOfRangeException.
                xComFields[index] = new XComFieldValue(fields[index].Value, fields[index].SqlNull,fields[index].Definition.IsUnicode());
            }
            return m_XComWorkingList.Add(xComFields);
        }
        public bool GetRecord(int index, Field[] fields)
        {
            if (fields == null)
            {
                throw new NullPointerPassedException(m_Strings, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
            XComFieldValue[] xComFields=null;
            xComFields = m_XComWorkingList.Get(index);  //Read the requested record
            if (xComFields == null)
            {
                // false when the XCom list returns no record; fields are then left untouched.
                return false;
            }

            //Set the values for all the fields.
            int i = 0;
            foreach (XComFieldValue xcfv in xComFields)
            {
                // Names are matched by position, and a mismatch throws only after the earlier
                // positions have already received their values.
                if (fields[i].Definition.Name != m_Fields[i].Name)
                {
                    throw new WorkingListUnexpectedFieldException(m_Strings, fields[i].Definition.Name);
                }
                // Value and SqlNull are both copied back.
                fields[i].Value = xcfv.Value;
                fields[i].SqlNull = xcfv.SqlNull;
                i++;
            }
            return true;
        }
        public bool GetFirstRecord(Field[] fields)
        {
            if (fields == null)
            {
                throw new NullPointerPassedException(m_Strings, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
            XComFieldValue[] xComFields = null;
            // The cursor lives on the one XCom list, so every caller of GetFirstRecord and
            // GetNextRecord moves the same position.
            XComWorkingList.CurrentEntry = 0;
            xComFields = m_XComWorkingList.Get();  //Read the current record
            if (xComFields == null)
            {
                return false;
            }
            //Set the values for all the fields.
            int i = 0;
            foreach (XComFieldValue xcfv in xComFields)
            {
                if (fields[i].Definition.Name != m_Fields[i].Name)
                {
                    throw new WorkingListUnexpectedFieldException(m_Strings, fields[i].Definition.Name);
                }
                fields[i].Value = xcfv.Value;
                fields[i].SqlNull = xcfv.SqlNull;
                i++;
            }
            return true;
        }
        public bool GetNextRecord(Field[] fields)
        {
            if (fields == null)
            {
                throw new NullPointerPassedException(m_Strings, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
            XComFieldValue[] xComFields = null;
            // The cursor is advanced before the read, so after GetFirstRecord the first call here
            // asks for entry 1; without GetFirstRecord it continues from whatever CurrentEntry
            // holds.
            XComWorkingList.CurrentEntry = XComWorkingList.CurrentEntry+1;
            xComFields = m_XComWorkingList.Get();  //Read the current record
            if (xComFields == null)
            {
                return false;
            }
            //Set the values for all the fields.
            int i = 0;
            foreach (XComFieldValue xcfv in xComFields)
            {
                if (fields[i].Definition.Name != m_Fields[i].Name)
                {
                    throw new WorkingListUnexpectedFieldException(m_Strings, fields[i].Definition.Name);
                }
                fields[i].Value = xcfv.Value;
                fields[i].SqlNull = xcfv.SqlNull;
                i++;
            }
            return true;
        }
        public void ClearList()
        {
            m_XComWorkingList.Clear();
        }
    }
}
