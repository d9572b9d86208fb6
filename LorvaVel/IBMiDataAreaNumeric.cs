namespace LorvaVel
{
	/// <summary>
	/// This class is used to get or set data in an i5,iSeries,AS/400 data area of type
	/// Numeric. 
	/// </summary>
    public class IBMiDataAreaNumeric : IBMiDataArea
    {
    	/// <summary>
    	/// The data area data.
    	/// </summary>
        private long m_Data;

		/// <summary>
		/// Initializes a new instance of the <see cref="IBMiDataAreaNumeric"/> class.
		/// </summary>
		/// <param name="session">The session.</param>
		/// <param name="name">The name.</param>
		/// <param name="library">The library.</param>
        internal IBMiDataAreaNumeric(Session session, string name, string library)
            : base(session, name, library)
        {
            // The value is carried in a packed 15,0 field, so only whole numbers of up to 15
            // digits fit, even though a long can hold more.
            m_Data = 0;   
        }

		/// <summary>
		/// Gets the data area data.
		/// </summary>
		/// <returns>The data.</returns>
        public long GetDataArea()
        {
            Process('G',false);
            return m_Data; 
        }

		/// <summary>
		/// Gets the data area data with a flag to lock the data area on an i5, iSeries or AS/400 system.
		/// </summary>
		/// <param name="lockDataArea">if set to <c>true</c> [lock data area].</param>
		/// <returns>The data area data.</returns>
        public long GetDataArea(bool lockDataArea)
        {
            Process('G',lockDataArea);
            return m_Data; 
        }

		/// <summary>
		/// Sets the data area data.
		/// </summary>
		/// <param name="data">The data.</param>
        public void SetDataArea(long data)
        {
            m_Data = data; 
            Process('P',false);
        }

		/// <summary>
		/// Sets the data area data with a flag to lock the data area on an i5, iSeries or AS/400.
		/// </summary>
		/// <param name="data">The data.</param>
		/// <param name="unlockDataArea">if set to <c>true</c> [unlock data area].</param>
        public void SetDataArea(long data, bool unlockDataArea)
        {
            m_Data = data;
            Process('P',unlockDataArea); 
        }

		/// <summary>
		/// Process the request to read or write the data area on an i5, iSeries or AS/400.
		/// </summary>
		/// <param name="action">The action G for get, P for put.</param>
		/// <param name="lockUnlock">if set to <c>true</c> [lock unlock].</param>
        protected internal override void Process(char action, bool lockUnlock)
        {
            Function reff  = m_OwnerSession.FunctionByIdentifier("LOSY004");
	
		    FieldDefinition actn = m_OwnerSession.FieldDefinitionByIdentifier("LopnActn",FieldType.Alpha,false,2,"","","","","","",false,false);
		    FieldDefinition name = m_OwnerSession.FieldDefinitionByIdentifier("LopnName",FieldType.Alpha,false,10,"","","","","","",false,false);
		    FieldDefinition libl = m_OwnerSession.FieldDefinitionByIdentifier("LopnLibl",FieldType.Alpha,false,10,"","","","","","",false,false);
		    FieldDefinition dlck = m_OwnerSession.FieldDefinitionByIdentifier("LopnDLck",FieldType.Alpha,false,1,"","","","","","",false,false);
		    FieldDefinition dnum = m_OwnerSession.FieldDefinitionByIdentifier("LopnDNum",FieldType.Packed,15,0,"","","","","",' ',"","0",false);
		    FieldDefinition dchr = m_OwnerSession.FieldDefinitionByIdentifier("LopnDChr",FieldType.Char,true,2000,"","","","","","",false,false);

		    //  Associate the data file fields with software variables.
		    var stringAction = new StringField(actn);

		    var nameArea = new StringField(name);
		    nameArea.Value = m_Name;
		    var library = new StringField(libl);
		    library.Value = m_Library;
		    var locking = new StringField(dlck);
		    locking.Value = lockUnlock ? "Y" : "N";
		    var data = new IntegerField(dnum);
		    var data2 = new StringField(dchr);
		    
		    //  Remove all data from the list.
            var workingList = reff.WorkingList("LIST_CHR", 1, data2);
		    workingList.ClearList();
		    if (action == 'G')
		    {
                stringAction.Value = "NG";
                // On a get, the value comes back through ReceiveFields. On a put, it is passed as
                // the second parameter. The position of the value field differs between the two
                // actions, so this order must stay as it is.
                reff.PassFields(stringAction,nameArea,library,locking);
                reff.ReceiveFields(data);
		        reff.Call(true);
		        m_Data = data.Value;
		    }
		    else
		    {
                stringAction.Value = "NP";
		        data.Value = m_Data;
		        
                reff.PassFields(stringAction, data, nameArea, library, locking);
                
		        reff.Call(true);
		    }
		    // Read the return code.
		    m_ReturnCode = reff.ReturnCode;
		    // Read the messages.
		    m_Messages = reff.Messages;
		}
    }
     // End of namespace LorvaVel
}
