namespace LorvaVel
{
    /// <summary>
    /// This class is used to get or set data in an i5,iSeries,AS/400 data area of type
    /// Char. <par>
    /// 
    /// <example>
    /// This example assumes you are using a Session object named MySession, 
    /// with a valid session possesing an i5 session.
    /// It then gets the data area LOOKUP_DTA on the LORVAVEL library and populates
    /// an entry box with the value of the data area.
    /// Required OpenEntry namespace.
    /// </example>
    /// <code>
    /// //      Gets when an i5 data area type of Char.
    ///	//	Function used:
    ///	//	IBMiSystem IBMiDataAreaChar.SetDataArea  
    /// 
    /// //	Create a new IBMiDataAreaChar class instance.
    /// //	The first parameter is a valid Session object already in existence.
    ///
    /// IBMiDataAreaChar dtaArea = new IBMiDataAreaChar(MySession,"LOOKUP_DTA","LORVAVEL");
    /// 
    /// //	Start input in a string
    /// var dataString = dtaArea.GetDataArea();
    ///
    /// 	//Show returnCode
    ///		EntryBoxReturnCode.Text = dtaArea.ReturnCode;
    /// 	EntryBoxMessages.Text = "";
    ///
    /// 	//Show messages for the remote IBM i Server
    ///		foreach( OpenEntry.StatusMessage message in dtaArea.Messages)
    ///		{
    ///			EntryBoxMessages.Text += message.SeverityCode.ToString()+": "+message.Message + "\n";
    ///		}
    ///
    /// //	Check for a return code of zero to indicate success
    ///
    ///		if(dtaArea.ReturnCode=="0")
    ///		{
    ///			//Copy the returned data into the EntryBoxText
    /// 		EntryBoxText.Text = dataString;
    /// 	}
    /// 	else
    /// 	{
    /// 		EntryBoxText.Text = "I got nothing";
    /// 	}
    /// </code>
    /// </par>
    /// </summary>
    public class IBMiDataAreaChar : IBMiDataArea
    {
		/// <summary>
		/// Where the data begins.
		/// </summary>
        private int m_StartPosition;

		/// <summary>
		/// The number of characters to get or set.
		/// </summary>
        private short m_Length;

		/// <summary>
		/// The data to be transferred.
		/// </summary>
        private string m_Data;

		/// <summary>
		/// Initializes a new instance of the <see cref="IBMiDataAreaChar"/> class.
		/// </summary>
		/// <param name="session">The session.</param>
		/// <param name="name">The name.</param>
		/// <param name="library">The library.</param>
        internal IBMiDataAreaChar(Session session, string name, string library)
            : base(session, name, library)
        {
            // The start position is 1-based. A length of 0 means "use the whole data" (see Process).
            m_StartPosition = 1;
            m_Length = 0;
            m_Data = "";   
        }

		/// <summary>
		/// Gets or sets the first character position to for the requested data.
		/// </summary>
		/// <value>The start position.</value>
        public int StartPosition
        {
            get { return m_StartPosition; }
            set { m_StartPosition = value; }
        }
		/// <summary>
		/// Gets or sets the length of the data to be transferred.
		/// </summary>
		/// <value>The length.</value>
        public short Length
        {
            get { return m_Length; }
            set { m_Length = value; }
        }

		/// <summary>
		/// Get the data represented in this i5 data area object.
		/// </summary>
		/// <returns>The data area data.</returns>
        public string GetDataArea()
        {
            Process('G', false);
            // A failed get leaves m_Data as it was, so the caller must check ReturnCode rather
            // than rely on the returned string.
            return m_Data; 
        }
		
		/// <summary>
		/// Gets the data area data and locks the data area.
		/// </summary>
		/// <param name="lockDataArea">if set to <c>true</c> [lock data area].</param>
		/// <returns>The data area data.</returns>
        public string GetDataArea(bool lockDataArea)
        {
            Process('G', lockDataArea);
            return m_Data; 
        }

		/// <summary>
		/// Set the data area data.
		/// </summary>
		/// <param name="data">The data.</param>
        public void SetDataArea(string data)
        {
            m_Data = data; 
            Process('P', false);
        }

		/// <summary>
		/// Set the data area data and control if the data area is locked or unlocked.
		/// </summary>
		/// <param name="data">The data.</param>
		/// <param name="unlockDataArea">if set to <c>true</c> [unlock data area].</param>
        public void SetDataArea(string data, bool unlockDataArea)
        {
            m_Data = data;
            Process('P', unlockDataArea); 
        }

		/// <summary>
		/// Process the data area
		/// </summary>
		/// <param name="action">The action to take either get or put.</param>
		/// <param name="lockUnlock">if set to <c>true</c> [lock unlock].</param>
        protected internal override void Process(char action, bool lockUnlock)
        {
            Function reff  = m_OwnerSession.FunctionByIdentifier("LOSY004");
	
		    // These field definitions match by identifier those used by IBMiDataAreaNumeric,
		    // because both classes call the same server function LOSY004.
		    FieldDefinition actn = m_OwnerSession.FieldDefinitionByIdentifier("LopnActn",FieldType.Alpha,false,2,"","","","","","",false,false);
		    FieldDefinition name = m_OwnerSession.FieldDefinitionByIdentifier("LopnName",FieldType.Alpha,false,10,"","","","","","",false,false);
		    FieldDefinition libl = m_OwnerSession.FieldDefinitionByIdentifier("LopnLibl",FieldType.Alpha,false,10,"","","","","","",false,false);
		    FieldDefinition dlck = m_OwnerSession.FieldDefinitionByIdentifier("LopnDLck",FieldType.Alpha,false,1,"","","","","","",false,false);
		    FieldDefinition dstp = m_OwnerSession.FieldDefinitionByIdentifier("LopnDStP",FieldType.Packed,5,0,"","","","","",' '
		                                                                      ,"","0",false);
		    FieldDefinition dlen = m_OwnerSession.FieldDefinitionByIdentifier("LopnDLen",FieldType.Packed,4,0,"","","","","",' '
		                                                                      ,"","0",false);
		    FieldDefinition dchr = m_OwnerSession.FieldDefinitionByIdentifier("LopnDChr",FieldType.Char,true,2000,"","","","","","",false,false);

		    //  Associate the data file fields with software variables.
		    var stringAction = new StringField(actn);
		    var nameArea = new StringField(name);
		    nameArea.Value = m_Name;
		    var library = new StringField(libl);
		    library.Value = m_Library;
		    var locking = new StringField(dlck);
		    locking.Value = lockUnlock ? "Y" : "N";
		    var startPos = new IntegerField(dstp);
		    startPos.Value = m_StartPosition;
		    var length = new IntegerField(dlen);
		    // When Length is 0 the length sent on a put is the length of m_Data, and on a get it is
		    // 0, which asks for all the data from the start position.
		    if (m_Length == 0)
		    {
		        length.Value = action == 'G' ? 0 : m_Data.Length;
		    }
		    else
		    {
		        length.Value = m_Length;
            }
		    var data = new StringField(dchr);

		    //  Remove all data from the list.
            Field[] workingFields = {data};
            // The data itself travels through a one-record working list rather than as a
            // parameter, which allows the field to be up to 2000 characters. The list is cleared
            // first so that data left from an earlier call on the same function is not sent again.
            var workingList = reff.WorkingList("LIST_CHR", 1, workingFields);
		    workingList.ClearList();
		    // Pass all data fields

            reff.PassFields(stringAction, nameArea, library,  locking, startPos, length);
		    if (action == 'G')
		    {
                // On a get, the server fills the working list and the first record holds the data.
                // On a put, the record must be added before Call so that it is sent.
                stringAction.Value = "CG";
		        reff.Call(true);
		        workingList.GetFirstRecord(workingFields);
		        m_Data = data.Value;
		    }
		    else
		    {
		        stringAction.Value = "CP";
		        data.Value = m_Data;
		        workingList.AddRecord(workingFields);
		        reff.Call(true);
		    }
		    // Read the return code.
		    m_ReturnCode = reff.ReturnCode;
		    // Read the messages.
		    m_Messages = reff.Messages;
		}
    }
} // End of namespace LorvaVel
