/*
 * Holds the entries of a named list, each entry an array of field values, up to a fixed maximum.
 * The constructor measures the field definitions to derive the entry length, the list version (-2
 * or 0) and the page size. Add, both Get overloads and Clear then maintain the entry count and a
 * current-entry cursor that they share.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace LorvaVel
{
    class XComWorkingList
    {
        private string m_Name;
        private int m_EntryLength;
        private int m_MaxEntries;
        private int m_CountEntries;
        private int m_CurrentEntry;
        private Int16 m_FieldCount;
        private XComField[] m_Fields;
        private List<XComFieldValue[]> m_Values;
        private int m_PageSize;
        private Int16 m_ListVersion;

        public XComWorkingList(string name, int maxEntries, int maxEntryIncrement, XComField[] fields)
        {
            bool hasRdmlXFields = false;
            int maxScreenFieldEntryLength = 0;

            // Names longer than 10 characters are cut to their first 10.
            if (name.Length > 10)
            {
                m_Name = name.Substring(0, 10);
            }
            else
            {
                m_Name = name;
            }
            m_FieldCount = (Int16)fields.Length;
            m_Fields = fields;
            m_Values = new List<XComFieldValue[]>();
            m_EntryLength = 0;
            for (int i = 0; i < fields.Length; i++)
            {
                XComField field = fields[i];
                if (field.IsRdmlX)
                {
                    hasRdmlXFields = true;
                }
                // EntryLength sums each field's GetVectorPDictionaryLength, while the version test
                // below uses the separate total of ByteLength values.
                m_EntryLength += field.GetVectorPDictionaryLength();
                maxScreenFieldEntryLength += field.ByteLength;
            }
            m_CountEntries = 0;
            m_CurrentEntry = 0;

            // Use list version zero, unless the criteria for XLIsts is met
            if (hasRdmlXFields || maxEntries > (Int32)9999 || maxScreenFieldEntryLength > (Int32)256)
            {
                // Set the XLists to once page for now
                m_ListVersion = (Int16)(-2);
                // Example: maxEntries 20000 with increment 0 gives page size 500, and with
                // increment 50 gives 50; a 300-entry list with an RdmlX field and increment 0 gets
                // 300.
                m_MaxEntries = maxEntries;
                if (maxEntryIncrement > 0)
                {
                    m_PageSize = maxEntryIncrement;
                }
                else if (maxEntries > 500)
                {
                    m_PageSize = 500;
                }
                else
                {
                    m_PageSize = maxEntries;
                }
            }
            else
            {
                // Version 0 applies only when no field is RdmlX, maxEntries is at most 9999 and
                // the ByteLength total is at most 256; the whole list is then one page.
                m_ListVersion = 0;
                m_MaxEntries = maxEntries;
                m_PageSize = maxEntries;
            }
        }

        public string Name
        {
            get { return m_Name; }
        }

        public int EntryLength
        {
            get { return m_EntryLength; }
        }

        public int MaxEntries
        {
            get { return m_MaxEntries; }
        }

        public int CountEntries
        {
            get { return m_CountEntries; }
        }

        public int CurrentEntry
        {
            get { return m_CurrentEntry; }
            set { m_CurrentEntry = value; }
        }

        public XComField[] Fields
        {
            get { return m_Fields; }
        }

        public Int16 FieldCount
        {
            get { return m_FieldCount; }
        }

        public int PageSize
        {
            get { return m_PageSize; }
        }

        public Int16 ListVersion
        {
            get { return m_ListVersion; }
        }

        /// <summary>
        /// A full list (count equal to m_MaxEntries) makes Add return false without storing
        /// anything; on success the cursor moves to the new entry's zero-based index.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool Add(XComFieldValue[] data)
        {
            // If we would exceed our bounds, return false
            if ((m_CountEntries + 1) > m_MaxEntries)
            {
                return false;
            }
            else
            {
                m_Values.Add(data);
                // The count is incremented first and the cursor becomes the old count, so adding a
                // third entry leaves count 3 and cursor 2.
                m_CurrentEntry = (m_CountEntries = m_CountEntries + 1) - 1;
                return true;
            }
        }

        /// <summary>
        /// Returns null for an index at or beyond the count, and only a found entry moves the
        /// cursor; a negative index passes the check, and List indexing then throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public XComFieldValue[] Get(int entryNo)
        {
            if (entryNo > (m_CountEntries - 1))
            {
                return null;
            }
            else
            {
                m_CurrentEntry = entryNo;
                return m_Values[entryNo];
            }
        }

        /// <summary>
        /// Reads at the cursor without moving it, and returns null after Clear or when a cursor set
        /// through CurrentEntry is at or past the count.
        /// </summary>
        public XComFieldValue[] Get()
        {
            int entryNo = m_CurrentEntry;

            if (entryNo > (m_CountEntries - 1))
            {
                return null;
            }
            else
            {
                return m_Values[entryNo];
            }
        }

        /// <summary>
        /// Removes the entries and resets the count and the cursor, but keeps the name, fields,
        /// maximum, page size and version.
        /// </summary>
        public void Clear()
        {
            m_Values.Clear();
            m_CountEntries = 0;
            m_CurrentEntry = 0;
        }
    }
}
