using System;

namespace LorvaVel
{
    /// <summary>
    /// Character data area read or written through LOSY004, with data of up to 2000 characters
    /// carried in a one-record working list rather than a plain parameter.
    /// </summary>
    class IBMiDataAreaChar : IBMiDataArea
    {
        private int m_StartPosition;
        private short m_Length;
        private string m_Data;

        // constructor
        internal IBMiDataAreaChar(Session session,
            string name, string library)
            : base(session, name, library)
        {
            m_StartPosition = 1;
            m_Length = 0;
            m_Data = "";
        }

        // properties
        public int StartPosition
        {
            get { return m_StartPosition; }
            set { m_StartPosition = value; }
        }

        public short Length
        {
            get { return m_Length; }
            set { m_Length = value; }
        }

        // methods
        /// <summary>
        /// Gets the data area, returning as a string
        /// </summary>
        /// <returns>the data area</returns>
        public string GetDataArea()
        {
            Process('G', false);
            return m_Data;
        }

        /// <summary>
        /// Gets the data area, returning as a string
        /// </summary>
        /// <param name="lockDataArea">whether to lock it in the server</param>
        /// <returns>the data area</returns>
        public string GetDataArea(bool lockDataArea)
        {
            Process('G', lockDataArea);
            return m_Data;
        }

        /// <summary>
        /// Updates the data area with a string
        /// </summary>
        /// <param name="data">the data to write</param>
        public void SetDataArea(string data)
        {
            m_Data = data;
            Process('P', false);
        }

        /// <summary>
        /// Updates the data area with a string
        /// </summary>
        /// <param name="data">the data to write</param>
        /// <param name="unlockDataArea">whether to unlock it in the server</param>
        public void SetDataArea(string data, bool unlockDataArea)
        {
            m_Data = data;
            Process('P', unlockDataArea);
        }

        /// <summary>
        /// Field definitions are requested again on every call; the session lookup by identifier
        /// lets repeated calls share one definition.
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
            FieldDefinition fieldDef5 = m_OwnerSession.FieldDefinitionByIdentifier(
                "LopnDStP", FieldType.Packed, 5, 0, "", "", "", "", "", ' ',
                "", "0", false
                );
            FieldDefinition fieldDef6 = m_OwnerSession.FieldDefinitionByIdentifier(
                "LopnDLen", FieldType.Packed, 4, 0, "", "", "", "", "", ' ',
                "", "0", false
                );
            FieldDefinition fieldDef7 = m_OwnerSession.FieldDefinitionByIdentifier(
                "LopnDChr", FieldType.Char, true, 2000
                );
            StringField lopnActn = new StringField(fieldDef1);
            StringField lopnName = new StringField(fieldDef2);
            lopnName.Value = m_Name;
            StringField lopnLibl = new StringField(fieldDef3);
            lopnLibl.Value = m_Library;
            StringField lopnDLck = new StringField(fieldDef4);
            lopnDLck.Value = (lockUnlock ? "Y" : "N");
            IntegerField lopnDStP = new IntegerField(fieldDef5);
            lopnDStP.Value = m_StartPosition;
            IntegerField lopnDLen = new IntegerField(fieldDef6);
            // A Length of 0 means "use the data's length" on a put. On a get 0 is sent, which
            // asks for all the data from the start position.
            if (m_Length == 0)
            {
                lopnDLen.Value = action == 'G' ? 0 : m_Data.Length;
            }
            else
            {
                lopnDLen.Value = m_Length;
            }
            StringField lopnDChr = new StringField(fieldDef7);
            Field[] fields = new Field[] { lopnDChr };
            WorkingList wlist = program.WorkingList("LIST_CHR", 1, fields);
            // The list is cleared first so each call exchanges exactly one record, not one left
            // over from a previous call.
            wlist.ClearList();

            program.PassFields(
                new Field[] { lopnActn, lopnName, lopnLibl,
                    lopnDLck, lopnDStP, lopnDLen });
            // Any action other than 'G' is treated as a put.
            if (action == 'G')
            {
                // get
                lopnActn.Value = "CG";
                program.Call(true);
                // retrieve the return value
                wlist.GetFirstRecord(fields);
                m_Data = lopnDChr.Value;
            }
            else
            {
                // set
                lopnActn.Value = "CP";
                lopnDChr.Value = m_Data;
                wlist.AddRecord(fields);
                program.Call(true);
            }

            m_ReturnCode = program.ReturnCode;
            m_Messages = program.Messages;
        }

    }
}
