/*
 * Hands out numeric ids for named objects, keeping eight separate name tables, each with its own
 * counter starting at 1. LocateNetObjectByName picks the table by a type code from 33 to 40. It
 * returns the object already stored under the name, or creates one with that table's next id,
 * stores it and reports this through newObject. Because each table counts independently, a list
 * and a function can both hold id 1.
 */
using System;
using System.Collections.Generic;

namespace LorvaVel
{
    class XComNetObjectManager
    {
        /// <summary>
        /// Each counter holds the id that the next new object of its kind will get; it only grows,
        /// by one per new entry.
        /// </summary>
        private UInt32 m_NextListId;
        private UInt32 m_NextListColumnId;
        private UInt32 m_NextFunctionId;
        private UInt32 m_NextFunctionFieldId;
        private UInt32 m_NextDbmId;
        private UInt32 m_NextGroupId;
        private UInt32 m_NextKeyId;
        private UInt32 m_NextWhereId;
        /// <summary>
        /// Keyed by object name with the default string comparer, so lookups are exact and
        /// case-sensitive.
        /// </summary>
        private Dictionary<string, XComNetObject> m_Lists;
        private Dictionary<string, XComNetObject> m_ListColumns;
        private Dictionary<string, XComNetObject> m_Functions;
        private Dictionary<string, XComNetObject> m_FunctionFields;
        private Dictionary<string, XComNetObject> m_Dbms;
        private Dictionary<string, XComNetObject> m_Groups;
        private Dictionary<string, XComNetObject> m_Keys;
        private Dictionary<string, XComNetObject> m_Wheres;

        public XComNetObjectManager()
        {
            m_NextListId = 1;
            m_NextListColumnId = 1;
            m_NextFunctionId = 1;
            m_NextFunctionFieldId = 1;
            m_NextDbmId = 1;
            m_NextGroupId = 1;
            m_NextKeyId = 1;
            m_NextWhereId = 1;
            m_Lists = new Dictionary<string, XComNetObject>();
            m_ListColumns = new Dictionary<string, XComNetObject>();
            m_Functions = new Dictionary<string, XComNetObject>();
            m_FunctionFields = new Dictionary<string, XComNetObject>();
            m_Dbms = new Dictionary<string, XComNetObject>();
            m_Groups = new Dictionary<string, XComNetObject>();
            m_Keys = new Dictionary<string, XComNetObject>();
            m_Wheres = new Dictionary<string, XComNetObject>();
        }

        /// <summary>
        /// newObject is cleared first and set true only when an entry is created; a type code
        /// outside 33 to 40 matches no case, so the method returns null with newObject still false.
        /// </summary>
        public XComNetObject LocateNetObjectByName(
            Byte type, string name, UInt32 sequence, UInt32 linkedObjectId, UInt32 linkedObjectSequence, ref bool newObject)
        {
            newObject = false;
            XComNetObject ret = null;
            switch (type)
            {
                case 33:
                    // On a hit the stored object is returned unchanged: the sequence and linked
                    // values passed in this call are ignored, and those of the first call are
                    // kept.
                    if (!m_Lists.TryGetValue(name, out ret))
                    {
                        ret = new XComNetObject(m_NextListId, sequence, linkedObjectId, linkedObjectSequence);
                        // Example: on a fresh manager, type 33 with "A" gets id 1 and newObject
                        // true, "B" then gets id 2, and "A" again returns the id-1 object with
                        // newObject false.
                        m_NextListId++;
                        // Add runs only after TryGetValue missed, so the key is new and Add cannot
                        // fail as a duplicate; a null name would already have thrown
                        // ArgumentNullException at TryGetValue.
                        m_Lists.Add(name, ret);
                        newObject = true;
                    }
                    break;

                case 34:
                    if (!m_ListColumns.TryGetValue(name, out ret))
                    {
                        ret = new XComNetObject(m_NextListColumnId, sequence, linkedObjectId, linkedObjectSequence);
                        m_NextListColumnId++;
                        m_ListColumns.Add(name, ret);
                        newObject = true;
                    }
                    break;

                case 35:
                    if (!m_Functions.TryGetValue(name, out ret))
                    {
                        ret = new XComNetObject(m_NextFunctionId, sequence, linkedObjectId, linkedObjectSequence);
                        m_NextFunctionId++;
                        m_Functions.Add(name, ret);
                        newObject = true;
                    }
                    break;

                case 36:
                    if (!m_FunctionFields.TryGetValue(name, out ret))
                    {
                        ret = new XComNetObject(m_NextFunctionFieldId, sequence, linkedObjectId, linkedObjectSequence);
                        m_NextFunctionFieldId++;
                        m_FunctionFields.Add(name, ret);
                        newObject = true;
                    }
                    break;
                // Code 37 is also the first argument XComRecordNetObjectDbm passes to its base
                // constructor.
                case 37:
                    if (!m_Dbms.TryGetValue(name, out ret))
                    {
                        ret = new XComNetObject(m_NextDbmId, sequence, linkedObjectId, linkedObjectSequence);
                        m_NextDbmId++;
                        m_Dbms.Add(name, ret);
                        newObject = true;
                    }
                    break;

                case 38:
                    if (!m_Groups.TryGetValue(name, out ret))
                    {
                        ret = new XComNetObject(m_NextGroupId, sequence, linkedObjectId, linkedObjectSequence);
                        m_NextGroupId++;
                        m_Groups.Add(name, ret);
                        newObject = true;
                    }
                    break;

                case 39:
                    if (!m_Keys.TryGetValue(name, out ret))
                    {
                        ret = new XComNetObject(m_NextKeyId, sequence, linkedObjectId, linkedObjectSequence);
                        m_NextKeyId++;
                        m_Keys.Add(name, ret);
                        newObject = true;
                    }
                    break;

                case 40:
                    if (!m_Wheres.TryGetValue(name, out ret))
                    {
                        ret = new XComNetObject(m_NextWhereId, sequence, linkedObjectId, linkedObjectSequence);
                        m_NextWhereId++;
                        m_Wheres.Add(name, ret);
                        newObject = true;
                    }
                    break;
            }
            return ret;
        }
    }
}
