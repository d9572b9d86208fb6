/*
 * Reads and writes a numeric data area on the server through the function identified as "LOSY004".
 * Each public get or set works through m_Data and then delegates to Process, which builds its
 * field definitions and field objects afresh on every call. A get passes the action code, data
 * area name, library and lock flag and receives the value back in a packed field. A put passes the
 * value as well, and nothing is received. After every call, ReturnCode and Messages from the base
 * class hold the latest result reported by the server.
 */
using System;

namespace LorvaVel
{
    class IBMiDataAreaNumeric : IBMiDataArea
    {
        /// <summary>
        /// Holds the value written by the last put or read by the last get; it starts at 0 until
        /// one of them runs.
        /// </summary>
        private long m_Data;

        // constructor
        internal IBMiDataAreaNumeric(Session session,
            string name, string library)
            : base(session, name, library)
        {
            m_Data = 0;
        }

        /// <summary>
        /// Gets the data area, returning as a long integer
        /// </summary>
        /// <returns>the data area</returns>
        public long GetDataArea()
        {
            Process('G', false);
            return m_Data;
        }

        /// <summary>
        /// Gets the data area, returning as a long integer
        /// </summary>
        /// <param name="lockDataArea">whether to lock it in the server</param>
        /// <returns>the data area</returns>
        public long GetDataArea(bool lockDataArea)
        {
            // A true lockDataArea becomes "Y" in the lock flag that Process sends; false becomes
            // "N".
            Process('G', lockDataArea);
            return m_Data;
        }

        /// <summary>
        /// Updates the data area 
        /// </summary>
        /// <param name="data">the data to write</param>
        public void SetDataArea(long data)
        {
            m_Data = data;
            Process('P', false);
        }

        /// <summary>
        /// Updates the data area
        /// </summary>
        /// <param name="data">the data to write</param>
        /// <param name="unlockDataArea">whether to unlock it in the server</param>
        public void SetDataArea(long data, bool unlockDataArea)
        {
            m_Data = data;
            Process('P', unlockDataArea);
        }

        /// <summary>
        /// Only 'G' is treated as a get; any other action character, not just 'P', takes the put
        /// branch.
        /// </summary>
        protected internal override void Process(char action, bool lockUnlock)
        {
            Function program = m_OwnerSession.FunctionByIdentifier("LOSY004");
            FieldDefinition fieldDef1 = m_OwnerSession.FieldDefinitionByIdentifier(
                "LopnActn", FieldType.Alpha, false, 2
                );
            FieldDefinition fieldDef2 = m_OwnerSession.FieldDefinitionByIdentifier(
                "LopnName", FieldType.Alpha, false, 10
                );
            FieldDefinition fieldDef3 = m_OwnerSession.FieldDefinitionByIdentifier(
                "LopnLibl", FieldType.Alpha, false, 10
                );
            FieldDefinition fieldDef4 = m_OwnerSession.FieldDefinitionByIdentifier(
                "LopnDLck", FieldType.Alpha, false, 1
                );
            // Defined with 15 digits and 0 decimals, so the value is a whole number of at most
            // fifteen digits.
            FieldDefinition fieldDef5 = m_OwnerSession.FieldDefinitionByIdentifier(
                "LopnDNum", FieldType.Packed, 15, 0, "", "", "", "", "", ' ',
                "", "0", false
                );
            FieldDefinition fieldDef6 = m_OwnerSession.FieldDefinitionByIdentifier(
                "LopnDChr", FieldType.Char, true, 2000
                );
            StringField lopnActn = new StringField(fieldDef1);
            StringField lopnName = new StringField(fieldDef2);
            lopnName.Value = m_Name;
            StringField lopnLibl = new StringField(fieldDef3);
            lopnLibl.Value = m_Library;
            StringField lopnDLck = new StringField(fieldDef4);
            lopnDLck.Value = (lockUnlock ? "Y" : "N");
            IntegerField lopnDNum = new IntegerField(fieldDef5);
            StringField lopnDChr = new StringField(fieldDef6);
            Field[] fields = new Field[] { lopnDChr };
            WorkingList wlist = program.WorkingList("LIST_CHR", 1, fields);
            wlist.ClearList();

            // The two branches pass different field lists. A put places the number second, between
            // the action code and the name, while a get leaves the number out and receives it
            // instead.
            if (action == 'G')
            {
                // get
                lopnActn.Value = "NG";
                program.PassFields(
                    new Field[] { lopnActn, lopnName, lopnLibl, lopnDLck }
                    );
                program.ReceiveFields(new Field[] { lopnDNum });
                program.Call(true);
                // Overwrites m_Data with the received value, which GetDataArea then returns.
                m_Data = lopnDNum.Value;
            }
            else
            {
                // set
                lopnActn.Value = "NP";
                lopnDNum.Value = m_Data;
                program.PassFields(
                    new Field[] { lopnActn, lopnDNum, lopnName, lopnLibl,
                        lopnDLck }
                        );
                program.Call(true);
            }


            // Copied after every call, whether get or put, so the properties always describe the
            // most recent call.
            m_ReturnCode = program.ReturnCode;
            m_Messages = program.Messages;
        }
    }
}
