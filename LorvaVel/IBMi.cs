/*
 * ----------------------------------------------------------------------------
 * LorvaVel Library - IBMi
 * ----------------------------------------------------------------------------
 * This class allows comunication with IBM i without the need to load a
 * RPG program.
 * ----------------------------------------------------------------------------
 */

using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;

namespace LorvaVel
{
    /// <summary>
    /// IBMi runs IBM i operations through the session it is given: running a command, sending to
    /// and receiving from a data queue, listing and fetching spool files, reading a file member,
    /// listing library objects and calling a program with parameters. Most operation methods follow
    /// one pattern: look up a Function by identifier, build field definitions and typed fields, set
    /// the inputs, register the pass and receive fields and any working lists, call, then copy the
    /// function's ReturnCode and Messages into this object and return the program's own return
    /// field. The list methods repeat the call in a do-while loop. After each call they drain the
    /// working list, and they keep going while the returned field asks for more. The program-call
    /// methods hand the work to an IBMi3GLCall helper and copy output parameters back into the
    /// caller's ref strings or array. ReturnCode and Messages describe only the latest operation;
    /// the data area, submit and email factory methods leave them unchanged.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses")]
	public class IBMi
	{
		/// <summary>
		/// ReturnCodeOkay is the value the data-queue receive and the table read compare the
		/// program return field against. All three codes are public so that callers can compare
		/// them with the strings these methods return.
		/// </summary>
		public const string ReturnCodeOkay        = "OK";  // - function call OK
		public const string ReturnCodeError       = "ER";  // - function call Error 
		public const string ReturnCodeNoRecord    = "NR";  // - No data found
	
		/// <summary>
		/// This is the owning session. Every function lookup and field definition comes from it,
		/// and so does the language encoding used to decode binary table records. It is also passed
		/// on to the objects the factory methods create.
		/// </summary>
		private Session                m_OwnerSession;
        /// <summary>
        /// Holds the messages from the last operation's function or program call. It is null until
        /// an operation method has run, because the constructor does not set it.
        /// </summary>
        private List<StatusMessage>    m_Messages;
        /// <summary>
        /// Holds the function-level return code of the last operation. It is kept apart from the
        /// two-character program value that most methods return, and it is null until the first
        /// operation.
        /// </summary>
        private string                 m_ReturnCode;
        /// <summary>
        /// Only passed on to IBMi3GLCall and IBMiSubmit; this class never reads it itself.
        /// </summary>
        private MultilingualString     m_Strings;
        /// <summary>
        /// Only passed on to IBMi3GLCall and IBMiSubmit, like m_Strings.
        /// </summary>
        private Logger                 m_Log;
		
        /// <summary>
        /// The constructor is internal, so instances come from elsewhere in the library. It only
        /// stores the three dependencies and leaves the return code and the message list null.
        /// </summary>
        internal IBMi(Session session, MultilingualString strings, Logger log)
        {
            m_OwnerSession = session;
            m_Strings      = strings;
            m_Log          = log;
        }
		
		/*
         * ReturnCode - Return code for previous method call.
         */ 
        public string ReturnCode { get { return m_ReturnCode; } }

        /*
         * Messages - Return messages.
         */ 
        public List<StatusMessage> Messages { get { return m_Messages; } }
		
		
		/*
		 * ExecuteCommand - Execute IBM i command as though it was from a *CMD line.
		 *
		 * The command can be any valid IBM i command string. The result of
		 * the command executed is then returned.
		 */
	
		public string ExecuteCommand(string command)
		{
			// The function is looked up again and fresh field objects are built on every call, so
			// no field values carry over from one ExecuteCommand to the next.
			Function function = m_OwnerSession.FunctionByIdentifier("LOSY005");
			
			// The command buffer is declared 256 long. The command text is assigned as given, with
			// no length check here.
			FieldDefinition vCommand       = m_OwnerSession.FieldDefinitionByIdentifier("LopnCCmd", FieldType.Alpha, false, 256, "", "", "", "", "", "", false, false);
			// The command length travels in its own packed field, next to the text buffer.
			FieldDefinition vCommandLength = m_OwnerSession.FieldDefinitionByIdentifier("LopnCLen", FieldType.Packed, 15, 5, "", "", "", "", "", ' ', "", "0", false);

			// This is the two-character program return field. It is the only field received, and
			// its value becomes this method's result.
			FieldDefinition vRC            = m_OwnerSession.FieldDefinitionByIdentifier("LopnRetc", FieldType.Alpha, false, 2, "", "", "", "", "", "", false, false);
			
			StringField iCommand       = new StringField(vCommand);
			IntegerField iCommandLength= new IntegerField(vCommandLength);

			StringField oRC            = new StringField(vRC);

			// Data being passed must pass each element of the array, not just the array itself.
			iCommand.Value = command;
			// Length is the UTF-16 character count, so "DSPLIB QGPL" gives 11. A null command
			// throws NullReferenceException when Length is read.
			iCommandLength.Value = command.Length; 
					
			// The fields are registered in this order: command text, then length.
			function.PassFields(new Field[] {iCommand, iCommandLength});
			function.ReceiveFields(new Field[] {oRC});
			
			function.Call(true);

			// The function-level code and messages are stored separately from oRC, so a caller can
			// check both the function outcome and the program's own code.
			m_ReturnCode = function.ReturnCode;
			m_Messages   = function.Messages;
			
			// Compare this value with the ReturnCode constants. It is not the same value as the
			// ReturnCode property.
			return oRC.Value;
		}
		
		
		/*
		 * SendToDataQueue - Send data to Data Queue.
		 *
		 * The length of the data to be sent it required although the field
		 * will be padded with spaces to the length stated.
		 */
		
		public string SendToDataQueue(string name, short length, string data)
		{
			// This is the same function identifier that ReceiveFromDataQueue uses; the action
			// value set below tells the two operations apart.
			Function function = m_OwnerSession.FunctionByIdentifier("LOSY018");

			FieldDefinition vAction      = m_OwnerSession.FieldDefinitionByIdentifier("LopnActn", FieldType.Alpha, false, 2, "", "", "", "", "", "", false, false);			
			// The queue name field is 10 long.
			FieldDefinition vDataQeName  = m_OwnerSession.FieldDefinitionByIdentifier("LopnHNme", FieldType.Alpha, false, 10, "", "", "", "", "", "", false, false);
			// The length is a packed field of 3 digits with no decimals.
			FieldDefinition vDataLength  = m_OwnerSession.FieldDefinitionByIdentifier("LopnHLen", FieldType.Packed, 3, 0, "", "", "", "", "", ' ', "", "0", false);
			// The data buffer is declared 256 long.
			FieldDefinition vData        = m_OwnerSession.FieldDefinitionByIdentifier("LopnHDat", FieldType.Alpha, false, 256, "", "", "", "", "", "", false, false);
			
			FieldDefinition vRC          = m_OwnerSession.FieldDefinitionByIdentifier("LopnRetc", FieldType.Alpha, false, 2, "", "", "", "", "", "", false, false);
			
			StringField iAction        = new StringField(vAction);
			StringField iDataQeName    = new StringField(vDataQeName);
			IntegerField iDataLength   = new IntegerField(vDataLength);
			StringField iData          = new StringField(vData);
			
			StringField oRC            = new StringField(vRC);

			// Data being passed must pass each element of the array, not just the array itself.
			iAction.Value = "SQ";
			iDataQeName.Value = name; 
			// The short length goes into the integer field as given; nothing checks it against the
			// buffer definition.
			iDataLength.Value = length; 
			// PadRight adds spaces up to length but never shortens the text. For example, "ABC"
			// with length 5 becomes "ABC  ", while "ABCDEFG" with length 5 stays seven characters.
			// A negative length throws ArgumentOutOfRangeException, and null data throws
			// NullReferenceException.
			iData.Value = data.PadRight(length); 
								
			// All four inputs are passed in this order. Only oRC is received, so the send returns
			// nothing except its code.
			function.PassFields(new Field[] {iAction, iDataQeName, iDataLength, iData});
			function.ReceiveFields(new Field[] {oRC});
			
			function.Call(true);

			// The function-level code and messages are copied after the single call.
			m_ReturnCode = function.ReturnCode;
			m_Messages   = function.Messages;
			
			return oRC.Value;
		}
		
		
		/*
		 * ReceiveFromDataQueue - Receive data from Data Queue.
		 *
		 * If performing a Data Queue SEND and Receive (to recieve return data) the
		 * data received can be of a different length than the data to be sent.
		 *
		 * The wait time for the Data Queue can be set from 0 - 99999. A return mesage
		 * will be return of the Data Queue times out.
		 */
		 
		public string ReceiveFromDataQueue(string name, short length, int wait, out string data)
		{
			// This uses the same function as SendToDataQueue, driven by action "RQ". Here the data
			// field sits on the receive side instead of the pass side.
			Function function = m_OwnerSession.FunctionByIdentifier("LOSY018");

			FieldDefinition vAction      = m_OwnerSession.FieldDefinitionByIdentifier("LopnActn", FieldType.Alpha, false, 2, "", "", "", "", "", "", false, false);			
			FieldDefinition vDataQeName  = m_OwnerSession.FieldDefinitionByIdentifier("LopnHNme", FieldType.Alpha, false, 10, "", "", "", "", "", "", false, false);
			FieldDefinition vDataLength  = m_OwnerSession.FieldDefinitionByIdentifier("LopnHLen", FieldType.Packed, 3, 0, "", "", "", "", "", ' ', "", "0", false);
			FieldDefinition vData        = m_OwnerSession.FieldDefinitionByIdentifier("LopnHDat", FieldType.Alpha, false, 256, "", "", "", "", "", "", false, false);
			// The wait time is a packed field of 5 digits with no decimals. The int argument is
			// assigned to it without a range check.
			FieldDefinition vDataWait    = m_OwnerSession.FieldDefinitionByIdentifier("LopnHWat", FieldType.Packed, 5, 0, "", "", "", "", "", ' ', "", "0", false);
			
			FieldDefinition vRC          = m_OwnerSession.FieldDefinitionByIdentifier("LopnRetc", FieldType.Alpha, false, 2, "", "", "", "", "", "", false, false);
			
			StringField iAction        = new StringField(vAction);
			StringField iDataQeName    = new StringField(vDataQeName);
			IntegerField iDataLength   = new IntegerField(vDataLength);
			// oData uses the same definition as the send buffer, but it appears only in the
			// receive list.
			StringField oData          = new StringField(vData);
			IntegerField iDataWait     = new IntegerField(vDataWait);
			
			StringField oRC            = new StringField(vRC);

			// Data being passed must pass each element of the array, not just the array itself.
			iAction.Value = "RQ";
			iDataQeName.Value = name; 
			// The length is passed in as given. The received text is neither trimmed nor padded to
			// it here.
			iDataLength.Value = length;
			iDataWait.Value = wait;
								
			// The pass order here is action, name, wait, then length, which differs from the send
			// method. Both the data and the return field are received.
			function.PassFields(new Field[] {iAction, iDataQeName, iDataWait, iDataLength});
			function.ReceiveFields(new Field[] {oData, oRC});
			
			function.Call(true);

			// The received data is exposed only when the program returns "OK". For any other code,
			// data is set to the empty string, so callers must check the returned code to tell a
			// failure from a successful empty read.
			if (oRC.Value == ReturnCodeOkay)
				data = oData.Value;
			else
				data = "";

			// These are copied after data has been assigned; the out parameter is always set
			// before returning.
			m_ReturnCode = function.ReturnCode;
			m_Messages   = function.Messages;
			
			return oRC.Value;
		}

        /*
		 * IBMiDataAreaChar - IBM i character data area from parameter
		 */

        public IBMiDataAreaChar IBMiDataAreaChar(string name)
        {
            // With no library given, the data area is addressed through "*LIBL". The new object
            // gets the session only, so this instance's ReturnCode and Messages stay as they were.
            return new IBMiDataAreaChar(m_OwnerSession, name, "*LIBL");
        }

        /*
		 * IBMiDataAreaChar - IBM i character data area from parameter
		 */

        public IBMiDataAreaChar IBMiDataAreaChar(string name, string library)
        {
            // The library is passed through unchanged; no default replaces a null or empty value.
            return new IBMiDataAreaChar(m_OwnerSession, name, library);
        }

        /*
         * IBMiDataAreaNumeric - IBM i numeric data area from parameter
         */

        public IBMiDataAreaNumeric IBMiDataAreaNumeric(string name)
        {
            // With no library given, the numeric data area also uses "*LIBL".
            return new IBMiDataAreaNumeric(m_OwnerSession, name, "*LIBL");
        }

        /*
         * IBMiDataAreaNumeric - IBM i numeric data area from parameter
         */

        public IBMiDataAreaNumeric IBMiDataAreaNumeric(string name, string library)
        {
            // The library is passed through unchanged, as in the character form.
            return new IBMiDataAreaNumeric(m_OwnerSession, name, library);
        }
        

		/*
		 * Create A List Of Spool Files
		 *
		 * User - User which spool files will be associated with
		 * Return - return code "OK" or "disconnect"
		 */

		public string MakeSpoolFileListForUser(string user, List<IBMiSpoolFile> spoolFiles)
        {
            // User mode sends action "US" with the user name and leaves the queue and library
            // empty.
            return MakeSpoolFileList("US", user, "", "", spoolFiles);
        }

        /*
		 * Create A List Of Spool Files
		 *
		 * Queue - Queue Name which spool files will be associated with
		 * Return - return code "OK" or "disconnect"
		 */

		public string MakeSpoolFileListForQueue(string queue, List<IBMiSpoolFile> spoolFiles)
        {
            // Queue mode sends action "QU", leaves the user empty and uses "*LIBL" as the library.
            return  MakeSpoolFileList("QU", "", queue, "*LIBL", spoolFiles);
        }

        /*
		 * Create A List Of Spool Files
		 *
         * Library - Library where queue is locate that spool files will be associated with
		 * Queue - Queue Name which spool files will be associated with
		 * Return - return code "OK" or "disconnect"
		 */

		public string MakeSpoolFileListForQueue(string queue, string library, List<IBMiSpoolFile> spoolFiles)
        { 
            // Queue mode with an explicit library; the user is still empty.
            return MakeSpoolFileList("QU", "", queue, library, spoolFiles);
        }

        /// <summary>
        /// This is the shared worker for the three list methods. It sends the action and the
        /// selectors, then reads the DETAILS working list batch by batch. For each record it
        /// appends one IBMiSpoolFile to spoolFiles, which is not cleared first, so results add to
        /// whatever the list already holds.
        /// </summary>
        private string MakeSpoolFileList(string action, string user, string queue, string library, List<IBMiSpoolFile> spoolFiles)
        {
			Function function = m_OwnerSession.FunctionByIdentifier("LOSY007");
			
            // The action field is 2 long and holds "US", "QU", or "MR" on the calls after the
            // first.
            FieldDefinition vAction           = m_OwnerSession.FieldDefinitionByIdentifier("LopnActn", FieldType.Alpha, false, 2, "", "", "", "", "", "", false, false);
            // vUser backs both the input user selector and the per-record job user output.
            FieldDefinition vUser             = m_OwnerSession.FieldDefinitionByIdentifier("LopnGUsr", FieldType.Alpha, false, 10, "", "", "", "", "", "", false, false);
            // The queue name and library definitions also back both the input selectors and the
            // per-record outputs.
            FieldDefinition vQueueName        = m_OwnerSession.FieldDefinitionByIdentifier("LopnGQue", FieldType.Alpha, false, 10, "", "", "", "", "", "", false, false);
            FieldDefinition vQueueLibrary     = m_OwnerSession.FieldDefinitionByIdentifier("LopnGLib", FieldType.Alpha, false, 10, "", "", "", "", "", "", false, false);

            FieldDefinition vRC               = m_OwnerSession.FieldDefinitionByIdentifier("LopnRetc", FieldType.Alpha, false, 2, "", "", "", "", "", "", false, false);

            // The per-record output definitions start here; each one feeds one member of
            // IBMiSpoolFile.
            FieldDefinition vName             = m_OwnerSession.FieldDefinitionByIdentifier("LopnGNam", FieldType.Alpha, false, 10, "", "", "", "", "", "", false, false);
            FieldDefinition vJob              = m_OwnerSession.FieldDefinitionByIdentifier("LopnGJob", FieldType.Alpha, false, 10, "", "", "", "", "", "", false, false);
            // The job number arrives as a 6-long alpha field and is parsed into an int below.
            FieldDefinition vJobNumber        = m_OwnerSession.FieldDefinitionByIdentifier("LopnGJNo", FieldType.Alpha, false, 6, "", "", "", "", "", "", false, false);
            // The spool number arrives as a 4-long alpha field and is also parsed into an int.
            FieldDefinition vNumber           = m_OwnerSession.FieldDefinitionByIdentifier("LopnGSNo", FieldType.Alpha, false, 4, "", "", "", "", "", "", false, false);
            // Page counts and copies are packed integers of 7 digits, cast to int when they are
            // copied.
            FieldDefinition vTotalPages       = m_OwnerSession.FieldDefinitionByIdentifier("LopnGTPg", FieldType.Packed, 7, 0, "", "", "", "", "", ' ', "", "0", false);
            FieldDefinition vCurrentPage      = m_OwnerSession.FieldDefinitionByIdentifier("LopnGCPg", FieldType.Packed, 7, 0, "", "", "", "", "", ' ', "", "0", false);
            FieldDefinition vCopiesLeftToPrint= m_OwnerSession.FieldDefinitionByIdentifier("LopnGLPr", FieldType.Packed, 7, 0, "", "", "", "", "", ' ', "", "0", false);
            // The date-time value is a 10-long alpha field kept as text.
            FieldDefinition vDateTime         = m_OwnerSession.FieldDefinitionByIdentifier("LopnGUDt", FieldType.Alpha, false, 10, "", "", "", "", "", "", false, false);
            FieldDefinition vStatus           = m_OwnerSession.FieldDefinitionByIdentifier("LopnGSts", FieldType.Alpha, false, 10, "", "", "", "", "", "", false, false);
            FieldDefinition vFormType         = m_OwnerSession.FieldDefinitionByIdentifier("LopnGFrm", FieldType.Alpha, false, 10, "", "", "", "", "", "", false, false);
            // The priority is a 2-long alpha field kept as text.
            FieldDefinition vPriority         = m_OwnerSession.FieldDefinitionByIdentifier("LopnGPty", FieldType.Alpha, false, 2, "", "", "", "", "", "", false, false);

            StringField iAction               = new StringField(vAction);
            StringField iUser                 = new StringField(vUser);
            StringField iQueueName            = new StringField(vQueueName);
            StringField iQueueLibrary         = new StringField(vQueueLibrary);
            StringField oRC                   = new StringField(vRC);

            StringField oName                 = new StringField(vName);
            StringField oJob                  = new StringField(vJob);
            // oJobUser is built from the same definition as iUser but is a separate field object.
            StringField oJobUser              = new StringField(vUser);
            StringField oJobNumber            = new StringField(vJobNumber);
            StringField oNumber               = new StringField(vNumber);
            IntegerField oTotalPages          = new IntegerField(vTotalPages);
            IntegerField oCurrentPage         = new IntegerField(vCurrentPage);
            IntegerField oCopiesLeftToPrint   = new IntegerField(vCopiesLeftToPrint);
            // The output queue and library are also separate objects from iQueueName and
            // iQueueLibrary, and only these output objects appear in the record layout.
            StringField oQueueName            = new StringField(vQueueName);
            StringField oQueueLibrary         = new StringField(vQueueLibrary);
            StringField oDateTime             = new StringField(vDateTime);
            StringField oStatus               = new StringField(vStatus);
            StringField oFormType             = new StringField(vFormType);
            StringField oPriority             = new StringField(vPriority);
			
			// The action is set only once here. After the first call the loop switches it to "MR".
			iAction.Value       = action;		
			iUser.Value         = user;
			iQueueName.Value    = queue;
			iQueueLibrary.Value = library;
			
			// The selectors go out in this order. oRC is the only receive field; the spool details
			// come back through the working list registered below.
			function.PassFields(new Field[] {iAction, iUser, iQueueName, iQueueLibrary});
			function.ReceiveFields(new Field[] {oRC});
			
			// This is the record layout. The same array is passed to GetFirstRecord and
			// GetNextRecord, so each successful read fills these field objects in place before
			// they are copied.
			Field[] list = new Field[] {oName, oJob, oJobUser, oJobNumber, oNumber, oTotalPages,
				oCurrentPage, oCopiesLeftToPrint, oQueueName, oQueueLibrary,
				oDateTime, oStatus, oFormType, oPriority};
			
			// This is the working list named "DETAILS", with 500 as its size argument. Unlike the
			// spool-file readers, it is not cleared before the first call.
			WorkingList wList = function.WorkingList("DETAILS", 500, list);
						
            do
            {

                // Each pass calls the function with the current action: the mode argument on the
                // first pass and "MR" after that.
                function.Call(true);

                // When GetFirstRecord returns false, the batch has no records and the loop moves
                // straight on to the action change.
                if (wList.GetFirstRecord(list))
                {
                        while (true)
                        {
                            // The local is declared without initialisation and filled field by
                            // field, which the compiler allows only because IBMiSpoolFile is a
                            // value type. Every field must therefore be assigned before Add copies
                            // it into the list.
                            IBMiSpoolFile spoolFile;

                            spoolFile.name           = oName.Value;
                            spoolFile.jobName        = oJob.Value;
                            spoolFile.user           = oJobUser.Value;
                            // int.Parse uses the current culture. A blank or non-numeric job
                            // number throws FormatException, which ends the listing; records
                            // already added stay in spoolFiles, and ReturnCode keeps its previous
                            // value.
                            spoolFile.jobNumber      = int.Parse(oJobNumber.Value);
                            // A blank or non-numeric spool number throws in the same way.
                            spoolFile.number         = int.Parse(oNumber.Value);
                            // A 7-digit packed value is at most 9,999,999, so the cast to int
                            // cannot overflow.
                            spoolFile.totalPages     = (int)oTotalPages.Value;
                            spoolFile.currentPage    = (int)oCurrentPage.Value;
                            spoolFile.copiesLeftToPrint = (int)oCopiesLeftToPrint.Value;
                            spoolFile.queue          = oQueueName.Value;
                            spoolFile.library        = oQueueLibrary.Value;
                            // The date-time text is stored in the userData member.
                            spoolFile.userData       = oDateTime.Value;
                            spoolFile.status         = oStatus.Value;
                            spoolFile.formType       = oFormType.Value;
                            spoolFile.priority       = oPriority.Value;
                            
                            // Add copies the struct, so reusing the same local on the next record
                            // does not change entries already in the list.
                            spoolFiles.Add(spoolFile);
                            
                            // When GetNextRecord returns false, this batch is finished.
                            if (!wList.GetNextRecord(list))
                                break;
                        }
                    }

                    // Because the action is set before the loop test, every call after the first
                    // passes "MR" instead of repeating the original request.
                    iAction.Value = "MR";

            } while (oRC.Value == "MR");
            
            // The return code and messages come only from the last call of the loop.
            m_ReturnCode = function.ReturnCode;
			m_Messages   = function.Messages;

            // The loop stops on any return field other than "MR", and that final value is what
            // this method returns.
            return oRC.Value;
        }
		

		/*
		 * Get Last Spool File
		 *
		 * Retrieves the last spool file with a name matching that supplied
		 * in the parameter list.  All spool files will be deleted once the retrieve 
		 * is performed.
		 *
		 * Name - The name of the spool file to retrieve.
		 * Return - return code "OK", "disconnect" or "no data"
		 * lines - The lines of data returned.
		 * 
		 * There is a LO return code, not to be confused with the function return code.
		 * "OK" is all that is expected from this LO list.  It may be that the System
		 * is still busy, and should be attempted again.
		 */

		public string GetLastSpoolFile(string name, List<string> lines)
        {
            // This form uses IBMiSpoolFilePrintControlCharacter.None as the format option.
            return GetLastSpoolFile(name, IBMiSpoolFilePrintControlCharacter.None, lines);
        }

        /// <summary>
        /// The method retrieves spool lines through working list LOPNLIST1, one 135-long line per
        /// record, and repeats the call while the program returns "MR". Both the working list and
        /// the caller's lines are emptied first, so the result holds only this retrieval.
        /// </summary>
        public string GetLastSpoolFile(string name, IBMiSpoolFilePrintControlCharacter formatOption, List<string> lines)
        { 
			Function function = m_OwnerSession.FunctionByIdentifier("LOSY008");
			
			FieldDefinition vAction      = m_OwnerSession.FieldDefinitionByIdentifier("LopnActn", FieldType.Alpha, false, 2, "", "", "", "", "", "", false, false);
			// The spool file name selector is 10 long.
			FieldDefinition vDataQeName  = m_OwnerSession.FieldDefinitionByIdentifier("LopnGNme", FieldType.Alpha, false, 10, "", "", "", "", "", "", false, false);
			
			// The option field is one character long. Like the line field, it passes true as the
			// third definition argument, unlike most alpha fields in this class.
			FieldDefinition vOption      = m_OwnerSession.FieldDefinitionByIdentifier("LopnGOpt", FieldType.Alpha, true, 1, "", "", "", "", "", "", false, false);
            // Each working-list record is one line held in this 135-long field.
            FieldDefinition vConve       = m_OwnerSession.FieldDefinitionByIdentifier("LopnGCon", FieldType.Alpha, true, 135, "", "", "", "", "", "", false, false);
			// This is the one-character continuation flag: "N" on the first call and "Y" on each
			// later one.
			FieldDefinition vMore        = m_OwnerSession.FieldDefinitionByIdentifier("LopnGMor", FieldType.Alpha, false, 1, "", "", "", "", "", "", false, false);

			FieldDefinition vRC          = m_OwnerSession.FieldDefinitionByIdentifier("LopnRetc", FieldType.Alpha, false, 2, "", "", "", "", "", "", false, false);
			
			StringField iAction        = new StringField(vAction);
			StringField iDataQeName    = new StringField(vDataQeName);
			StringField iOption        = new StringField(vOption);
            StringField oConve         = new StringField(vConve);
			StringField iMore          = new StringField(vMore);
			
			StringField oRC            = new StringField(vRC);
			
			// Data being passed must pass each element of the array, not just the array itself.
			iAction.Value = "GL";
			iDataQeName.Value = name; 
			// The enum is cast to char and sent as a one-character string, so each member's
			// underlying value must be the character code the option field expects.
			iOption.Value = ((char)formatOption).ToString();
			iMore.Value = "N"; 
								
			function.PassFields(new Field[] {iAction, iDataQeName, iOption, iMore});
			// oRC is the only receive field; the lines arrive through the working list.
			function.ReceiveFields(new Field[] {oRC});
			
			Field[] list = new Field[] {oConve};
			
			// The working list has 9999 as its size argument and a single-field layout.
			WorkingList wList = function.WorkingList("LOPNLIST1", 9999, list);
			
			// The list is cleared before the first call, so reading starts from an empty list.
			wList.ClearList();
			
			// The caller's list is emptied here, so any previous contents are lost even if the
			// call then fails.
			lines.Clear();

            do {
                // The first pass sends More = "N"; later passes send "Y".
                function.Call(true);

                if (wList.GetFirstRecord(list))
                {
                    while (true)
                    {
                        // Lines are added in the order the list returns them, batch after batch.
                        lines.Add(oConve.Value);

                        if (!wList.GetNextRecord(list))
                            break;
                    }
                }

                // This is set after each batch, so every call except the first sends "Y".
                iMore.Value = "Y";

            } while (oRC.Value == "MR");

            // The return code and messages come only from the last call in the loop.
            m_ReturnCode = function.ReturnCode;
			m_Messages   = function.Messages;
			
			// This returns the program field that ended the loop, which is any value other than
			// "MR".
			return oRC.Value;
        }


		/*
		 * Get Spool File
		 *
		 * Retrieves the specified spool file.
		 *
		 * Name - The name of the spool file to retrieve.
		 * jobName - The name of the job above the spool file being located.
		 * jobUserName - The user of the job above the spool file being located.
		 * jobNumber - The number of the job above the spool file being located.
		 * number - The number of the spool file to retrieve.
		 * Return - return code "OK", "disconnect" or "no data"
		 * lines - The lines of data returned.
		 * 
		 * There is a LO return code, not to be confused with the function return code.
		 * "OK" is all that is expected from this LO list.  It may be that the System
		 * is still busy, and should be attempted again.
		*/

		public string GetSpoolFile(string name, string jobName, string jobUserName, int jobNumber, int number, List<string> lines)
        {
			// This form uses IBMiSpoolFilePrintControlCharacter.None as the format option.
			return GetSpoolFile(name, jobName, jobUserName, jobNumber, number, IBMiSpoolFilePrintControlCharacter.None, lines);
        }

        /// <summary>
        /// This uses the same paging scheme as GetLastSpoolFile, but with action "GF" and a full
        /// job identification. Here lines is not cleared, so new lines are appended after anything
        /// the caller left in it.
        /// </summary>
        public string GetSpoolFile(string name, string jobName, string jobUserName, int jobNumber, int number, IBMiSpoolFilePrintControlCharacter formatOption, List<string> lines)
        {
			Function function = m_OwnerSession.FunctionByIdentifier("LOSY008");
			
			FieldDefinition vAction      = m_OwnerSession.FieldDefinitionByIdentifier("LopnActn", FieldType.Alpha, false, 2, "", "", "", "", "", "", false, false);
			FieldDefinition vDataQeName  = m_OwnerSession.FieldDefinitionByIdentifier("LopnGNme", FieldType.Alpha, false, 10, "", "", "", "", "", "", false, false);
			
			// The job user uses the same "LopnGUsr" identifier as the spool list's user field.
			FieldDefinition vDataUser    = m_OwnerSession.FieldDefinitionByIdentifier("LopnGUsr", FieldType.Alpha, false, 10, "", "", "", "", "", "", false, false);
			// The job name uses identifier "LopnJob", which is separate from the "LopnGJob" used
			// by the spool list.
			FieldDefinition vJobName     = m_OwnerSession.FieldDefinitionByIdentifier("LopnJob", FieldType.Alpha, false, 10, "", "", "", "", "", "", false, false);
			// The job number is sent as a 6-long alpha field, not as a packed number.
			FieldDefinition vJobNumber   = m_OwnerSession.FieldDefinitionByIdentifier("LopnGJNo", FieldType.Alpha, false, 6, "", "", "", "", "", "", false, false);
			// The spool number is sent as a 4-long alpha field.
			FieldDefinition vNumber      = m_OwnerSession.FieldDefinitionByIdentifier("LopnGSNo", FieldType.Alpha, false, 4, "", "", "", "", "", "", false, false);
			
			FieldDefinition vOption      = m_OwnerSession.FieldDefinitionByIdentifier("LopnGOpt", FieldType.Alpha, true, 1, "", "", "", "", "", "", false, false);
            FieldDefinition vConve       = m_OwnerSession.FieldDefinitionByIdentifier("LopnGCon", FieldType.Alpha, true, 135, "", "", "", "", "", "", false, false);
			FieldDefinition vMore        = m_OwnerSession.FieldDefinitionByIdentifier("LopnGMor", FieldType.Alpha, false, 1, "", "", "", "", "", "", false, false);

			FieldDefinition vRC          = m_OwnerSession.FieldDefinitionByIdentifier("LopnRetc", FieldType.Alpha, false, 2, "", "", "", "", "", "", false, false);
			
			StringField iAction        = new StringField(vAction);
			StringField iDataQeName    = new StringField(vDataQeName);
	
			StringField iDataUser      = new StringField(vDataUser);
			StringField iJobName       = new StringField(vJobName);
			StringField iJobNumber     = new StringField(vJobNumber);
			StringField iNumber        = new StringField(vNumber);
			
			StringField iOption        = new StringField(vOption);
            StringField oConve         = new StringField(vConve);
			StringField iMore          = new StringField(vMore);
			
			StringField oRC            = new StringField(vRC);

			// Data being passed must pass each element of the array, not just the array itself.
			iAction.Value = "GF";
			iDataQeName.Value = name; 
			iDataUser.Value = jobUserName; 
			iJobName.Value = jobName;
			// The job number is zero-padded to six digits: 1234 becomes "001234" and -5 becomes
			// "-000005". Values of 1000000 or more produce seven or more characters.
			iJobNumber.Value = jobNumber.ToString("000000");
			// The spool number is sent unpadded, so 7 becomes "7" in the 4-long field.
			iNumber.Value = number.ToString();
			iOption.Value = ((char)formatOption).ToString();
			iMore.Value = "N"; 
								
			// Eight inputs go out in this order. iMore is the only input changed between calls.
			function.PassFields(new Field[] {iAction, iDataQeName, iDataUser, iJobName, iJobNumber, iNumber, iOption, iMore});
			function.ReceiveFields(new Field[] {oRC});
			
			Field[] list = new Field[] {oConve};
			
			// This is the same list name and size argument as GetLastSpoolFile.
			WorkingList wList = function.WorkingList("LOPNLIST1", 9999, list);
			
			// The working list is cleared before the first call, but the caller's lines are not.
			wList.ClearList();
			
            do
            {
                // The first pass sends More = "N"; later passes send "Y".
                function.Call(true);

                if (wList.GetFirstRecord(list))
                {
                    while (true)
                    {
                        lines.Add(oConve.Value);

                        if (!wList.GetNextRecord(list))
                            break;
                    }
                }

                // This is set after each batch, so every call except the first sends "Y".
                iMore.Value = "Y";

            } while (oRC.Value == "MR");
			
			// The return code and messages come only from the last call in the loop.
			m_ReturnCode = function.ReturnCode;
			m_Messages   = function.Messages;
			
			return oRC.Value;
        }

        /// <summary>
        /// This is the array form of the program call. types fixes the parameter count, and
        /// directions and values are read at the same indexes, so both must be at least
        /// types.Length long or IndexOutOfRangeException is thrown. Values are converted to strings
        /// for the call, and output values are written back into the same array.
        /// </summary>
        internal string IBMi3GLCall(string programName, IBMi3GLCallTypes[] types, IBMiParameterDirection[] directions, object[] values)
        {
            int totalFields = types.Length;
            // The parameter count is narrowed to short. Positions are numbered from 1 in AddField
            // and GetFieldValue.
            IBMi3GLCall ibmi3GLCall = new IBMi3GLCall((short)totalFields, m_OwnerSession, m_Strings, m_Log);
            // The current thread culture formats values on the way out and parses them on the way
            // back, so both directions agree. In a culture with comma decimals, 1.5 is sent as
            // "1,5", and "1,5" parses back as 1.5.
            var provider = Thread.CurrentThread.CurrentCulture;

            //Add the fields
            for (int i = 0; i < totalFields; i++)
            {
                var value = values[i];
                // str stays null for null values and for any type other than the five handled
                // below, and AddField receives that null.
                string str = null;

                if (value is string)
                {
                    // Strings are passed through unchanged.
                    str = (string)value;
                }
                else if (value is Int32)
                {
                    var intValue = (Int32)value;
                    // Int32 is formatted with the culture; for example, 42 gives "42".
                    str = intValue.ToString(provider);
                }
                else if (value is Int64)
                {
                    var intValue = (Int64)value;
                    // Int64 is formatted the same way as Int32.
                    str = intValue.ToString(provider);
                }
                else if (value is Double)
                {
                    var doubleValue = (Double)value;
                    // Double uses the culture's decimal separator.
                    str = doubleValue.ToString(provider);
                }
                else if (value is Decimal)
                {
                    var decimalValue = (Decimal)value;
                    // Decimal also uses the culture's decimal separator and keeps its scale, so
                    // 1.50m gives "1.50" under an invariant-style culture.
                    str = decimalValue.ToString(provider);
                }

                // i + 1 makes the parameter position 1-based, so index 0 becomes parameter 1.
                ibmi3GLCall.AddField((short)(i + 1), types[i], directions[i], str);
            }

            //Call
            string returnCode = ibmi3GLCall.Call(programName);
            // ReturnCode and Messages are taken straight after the call, before output conversion,
            // so a parse failure below still leaves them updated.
            m_ReturnCode = ibmi3GLCall.ReturnCode;
            m_Messages = ibmi3GLCall.Messages;

            //Set output values
            for (int i = 0; i < totalFields; i++)
            {
                // Input-only parameters are left as passed; only output and input-output positions
                // are read back.
                if (directions[i] == IBMiParameterDirection.OutputOnly || directions[i] == IBMiParameterDirection.InputAndOutput)
                {
                    var str = ibmi3GLCall.GetFieldValue((short)(i + 1), types[i]);
                    // The type of the original boxed value picks the parse target. An output slot
                    // must therefore be seeded with a value of the wanted type, such as 0 for
                    // Int32 or 0m for Decimal.
                    var value = values[i];

                    if (value is string)
                    {
                        value = str;
                    }
                    else if (value is Int32)
                    {
                        // Int32.Parse throws FormatException for blank or non-numeric text and
                        // OverflowException for values outside the Int32 range.
                        value = Int32.Parse(str, provider);
                    }
                    else if (value is Int64)
                    {
                        // Int64.Parse throws FormatException or OverflowException under the same
                        // rules, but with the Int64 range.
                        value = Int64.Parse(str, provider);
                    }
                    else if (value is Double)
                    {
                        // Double.Parse uses the same culture that formatted the input.
                        value = Double.Parse(str, provider);
                    }
                    else if (value is Decimal)
                    {
                        // Decimal.Parse uses the same culture that formatted the input.
                        value = Decimal.Parse(str, provider);
                    }
                    else
                    {
                        // A null seed or an unsupported type gives null in the array.
                        value = null;
                    }

                    // Output reaches the caller only by writing back into the caller's array; the
                    // boxed originals are replaced, not changed in place.
                    values[i] = value;
                }
            }

            // This returns Call's own result, which is kept apart from the ReturnCode property.
            return returnCode;
        }

        /// <summary>
        /// This is the no-parameter call. The helper is built with a count of 1, but no field is
        /// added before Call.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods")]
        public string IBMi3GLCall(string programName)
        {
            var ibmi3GLCall  = new IBMi3GLCall(1, m_OwnerSession, m_Strings, m_Log);

            // The returned value is Call's own result. The ReturnCode property gets the helper's
            // ReturnCode below.
            string returnCode = ibmi3GLCall.Call(programName);

            m_ReturnCode = ibmi3GLCall.ReturnCode;
            m_Messages = ibmi3GLCall.Messages;

            return returnCode;
        }

		/// <summary>
		/// This is the one-parameter form. value1 is sent as given and, when its direction is
		/// OutputOnly or InputAndOutput, replaced with the program's output text after the call.
		/// </summary>
		public string IBMi3GLCall(string programName, IBMi3GLCallTypes type1, IBMiParameterDirection direction1, ref string value1)
        {
            var ibmi3GLCall = new IBMi3GLCall(1, m_OwnerSession, m_Strings, m_Log);

            // The value is captured when AddField is called, so changing value1 afterwards would
            // not affect what is sent.
            ibmi3GLCall.AddField(1, type1, direction1, value1);

            string returnCode = ibmi3GLCall.Call(programName);
            m_ReturnCode = ibmi3GLCall.ReturnCode;
            m_Messages = ibmi3GLCall.Messages;

            // For an input-only direction value1 is left untouched, so the caller still holds its
            // original input.
            if (direction1 == IBMiParameterDirection.OutputOnly || direction1 == IBMiParameterDirection.InputAndOutput)
                value1 = ibmi3GLCall.GetFieldValue(1, type1);

            return returnCode;
		}
		
		/// <summary>
		/// This overload and the ones after it, up to fifteen parameters, repeat one sequence:
		/// construct the helper with the count, add each field at its 1-based position, call, copy
		/// ReturnCode and Messages, then read back the output and input-output positions in
		/// ascending order.
		/// </summary>
		public string IBMi3GLCall(string programName, IBMi3GLCallTypes type1, IBMiParameterDirection direction1, ref string value1, 
                                                     IBMi3GLCallTypes type2, IBMiParameterDirection direction2, ref string value2)
        {
            // The count given to the constructor matches the number of AddField calls that follow;
            // a new overload has to keep them equal.
            var ibmi3GLCall = new IBMi3GLCall(2, m_OwnerSession, m_Strings, m_Log);

            ibmi3GLCall.AddField(1, type1, direction1, value1);
            // The second parameter is added at position 2; the order of AddField calls mirrors the
            // argument order.
            ibmi3GLCall.AddField(2, type2, direction2, value2);

            // If Call throws, no ref parameter is changed and ReturnCode and Messages keep the
            // previous operation's values.
            string returnCode = ibmi3GLCall.Call(programName);
            m_ReturnCode = ibmi3GLCall.ReturnCode;
            m_Messages = ibmi3GLCall.Messages;

            if (direction1 == IBMiParameterDirection.OutputOnly || direction1 == IBMiParameterDirection.InputAndOutput)
                value1 = ibmi3GLCall.GetFieldValue(1, type1);

            if (direction2 == IBMiParameterDirection.OutputOnly || direction2 == IBMiParameterDirection.InputAndOutput)
                value2 = ibmi3GLCall.GetFieldValue(2, type2);

            return returnCode;
		}
		
		public string IBMi3GLCall(string programName, IBMi3GLCallTypes type1, IBMiParameterDirection direction1, ref string value1, 
                                                     IBMi3GLCallTypes type2, IBMiParameterDirection direction2, ref string value2,
													 IBMi3GLCallTypes type3, IBMiParameterDirection direction3, ref string value3)
        {
            // This is the three-parameter form, with the helper built for three positions.
            var ibmi3GLCall = new IBMi3GLCall(3, m_OwnerSession, m_Strings, m_Log);

            ibmi3GLCall.AddField(1, type1, direction1, value1);
            ibmi3GLCall.AddField(2, type2, direction2, value2);
            ibmi3GLCall.AddField(3, type3, direction3, value3);

            string returnCode = ibmi3GLCall.Call(programName);
            m_ReturnCode = ibmi3GLCall.ReturnCode;
            m_Messages = ibmi3GLCall.Messages;

            // The same typeN is passed to both AddField and GetFieldValue for a position, so each
            // position is read back as the type it was sent with.
            if (direction1 == IBMiParameterDirection.OutputOnly || direction1 == IBMiParameterDirection.InputAndOutput)
                value1 = ibmi3GLCall.GetFieldValue(1, type1);

            if (direction2 == IBMiParameterDirection.OutputOnly || direction2 == IBMiParameterDirection.InputAndOutput)
                value2 = ibmi3GLCall.GetFieldValue(2, type2);

            if (direction3 == IBMiParameterDirection.OutputOnly || direction3 == IBMiParameterDirection.InputAndOutput)
                value3 = ibmi3GLCall.GetFieldValue(3, type3);

            return returnCode;
		}
		
		public string IBMi3GLCall(string programName, IBMi3GLCallTypes type1, IBMiParameterDirection direction1, ref string value1, 
													 IBMi3GLCallTypes type2, IBMiParameterDirection direction2, ref string value2,
													 IBMi3GLCallTypes type3, IBMiParameterDirection direction3, ref string value3,
													 IBMi3GLCallTypes type4, IBMiParameterDirection direction4, ref string value4)
        {
            // This is the four-parameter form, with the helper built for four positions.
            var ibmi3GLCall = new IBMi3GLCall(4, m_OwnerSession, m_Strings, m_Log);

            ibmi3GLCall.AddField(1, type1, direction1, value1);
            ibmi3GLCall.AddField(2, type2, direction2, value2);
            ibmi3GLCall.AddField(3, type3, direction3, value3);
            ibmi3GLCall.AddField(4, type4, direction4, value4);

            // Only one program call is made, however many parameters are passed.
            string returnCode = ibmi3GLCall.Call(programName);
            m_ReturnCode = ibmi3GLCall.ReturnCode;
            m_Messages = ibmi3GLCall.Messages;

            if (direction1 == IBMiParameterDirection.OutputOnly || direction1 == IBMiParameterDirection.InputAndOutput)
                value1 = ibmi3GLCall.GetFieldValue(1, type1);

            if (direction2 == IBMiParameterDirection.OutputOnly || direction2 == IBMiParameterDirection.InputAndOutput)
                value2 = ibmi3GLCall.GetFieldValue(2, type2);

            if (direction3 == IBMiParameterDirection.OutputOnly || direction3 == IBMiParameterDirection.InputAndOutput)
                value3 = ibmi3GLCall.GetFieldValue(3, type3);

            if (direction4 == IBMiParameterDirection.OutputOnly || direction4 == IBMiParameterDirection.InputAndOutput)
                value4 = ibmi3GLCall.GetFieldValue(4, type4);

            return returnCode;
		}
		
		public string IBMi3GLCall(string programName, IBMi3GLCallTypes type1, IBMiParameterDirection direction1, ref string value1, 
													 IBMi3GLCallTypes type2, IBMiParameterDirection direction2, ref string value2,
													 IBMi3GLCallTypes type3, IBMiParameterDirection direction3, ref string value3,
													 IBMi3GLCallTypes type4, IBMiParameterDirection direction4, ref string value4,
													 IBMi3GLCallTypes type5, IBMiParameterDirection direction5, ref string value5)
        {
            // This is the five-parameter form, with the helper built for five positions.
            var ibmi3GLCall = new IBMi3GLCall(5, m_OwnerSession, m_Strings, m_Log);

            ibmi3GLCall.AddField(1, type1, direction1, value1);
            ibmi3GLCall.AddField(2, type2, direction2, value2);
            ibmi3GLCall.AddField(3, type3, direction3, value3);
            ibmi3GLCall.AddField(4, type4, direction4, value4);
            ibmi3GLCall.AddField(5, type5, direction5, value5);

            // The program name goes to Call unchanged; no library qualifier is added here.
            string returnCode = ibmi3GLCall.Call(programName);
            m_ReturnCode = ibmi3GLCall.ReturnCode;
            m_Messages = ibmi3GLCall.Messages;

            if (direction1 == IBMiParameterDirection.OutputOnly || direction1 == IBMiParameterDirection.InputAndOutput)
                value1 = ibmi3GLCall.GetFieldValue(1, type1);

            if (direction2 == IBMiParameterDirection.OutputOnly || direction2 == IBMiParameterDirection.InputAndOutput)
                value2 = ibmi3GLCall.GetFieldValue(2, type2);

            if (direction3 == IBMiParameterDirection.OutputOnly || direction3 == IBMiParameterDirection.InputAndOutput)
                value3 = ibmi3GLCall.GetFieldValue(3, type3);

            if (direction4 == IBMiParameterDirection.OutputOnly || direction4 == IBMiParameterDirection.InputAndOutput)
                value4 = ibmi3GLCall.GetFieldValue(4, type4);

            if (direction5 == IBMiParameterDirection.OutputOnly || direction5 == IBMiParameterDirection.InputAndOutput)
                value5 = ibmi3GLCall.GetFieldValue(5, type5);

            return returnCode;
		}
		
		public string IBMi3GLCall(string programName, IBMi3GLCallTypes type1, IBMiParameterDirection direction1, ref string value1,
													 IBMi3GLCallTypes type2, IBMiParameterDirection direction2, ref string value2,
													 IBMi3GLCallTypes type3, IBMiParameterDirection direction3, ref string value3,
													 IBMi3GLCallTypes type4, IBMiParameterDirection direction4, ref string value4,
													 IBMi3GLCallTypes type5, IBMiParameterDirection direction5, ref string value5,
													 IBMi3GLCallTypes type6, IBMiParameterDirection direction6, ref string value6)
        {
            // This is the six-parameter form, with the helper built for six positions.
            var ibmi3GLCall = new IBMi3GLCall(6, m_OwnerSession, m_Strings, m_Log);

            ibmi3GLCall.AddField(1, type1, direction1, value1);
            ibmi3GLCall.AddField(2, type2, direction2, value2);
            ibmi3GLCall.AddField(3, type3, direction3, value3);
            ibmi3GLCall.AddField(4, type4, direction4, value4);
            ibmi3GLCall.AddField(5, type5, direction5, value5);
            ibmi3GLCall.AddField(6, type6, direction6, value6);

            string returnCode = ibmi3GLCall.Call(programName);
            m_ReturnCode = ibmi3GLCall.ReturnCode;
            m_Messages = ibmi3GLCall.Messages;

            // A ref is overwritten only when its own direction asks for output; the other refs
            // keep what the caller passed.
            if (direction1 == IBMiParameterDirection.OutputOnly || direction1 == IBMiParameterDirection.InputAndOutput)
                value1 = ibmi3GLCall.GetFieldValue(1, type1);

            if (direction2 == IBMiParameterDirection.OutputOnly || direction2 == IBMiParameterDirection.InputAndOutput)
                value2 = ibmi3GLCall.GetFieldValue(2, type2);

            if (direction3 == IBMiParameterDirection.OutputOnly || direction3 == IBMiParameterDirection.InputAndOutput)
                value3 = ibmi3GLCall.GetFieldValue(3, type3);

            if (direction4 == IBMiParameterDirection.OutputOnly || direction4 == IBMiParameterDirection.InputAndOutput)
                value4 = ibmi3GLCall.GetFieldValue(4, type4);

            if (direction5 == IBMiParameterDirection.OutputOnly || direction5 == IBMiParameterDirection.InputAndOutput)
                value5 = ibmi3GLCall.GetFieldValue(5, type5);

            if (direction6 == IBMiParameterDirection.OutputOnly || direction6 == IBMiParameterDirection.InputAndOutput)
                value6 = ibmi3GLCall.GetFieldValue(6, type6);

            return returnCode;
		}
		
		public string IBMi3GLCall(string programName, IBMi3GLCallTypes type1, IBMiParameterDirection direction1, ref string value1,
													 IBMi3GLCallTypes type2, IBMiParameterDirection direction2, ref string value2,
													 IBMi3GLCallTypes type3, IBMiParameterDirection direction3, ref string value3,
													 IBMi3GLCallTypes type4, IBMiParameterDirection direction4, ref string value4,
													 IBMi3GLCallTypes type5, IBMiParameterDirection direction5, ref string value5,
													 IBMi3GLCallTypes type6, IBMiParameterDirection direction6, ref string value6,
													 IBMi3GLCallTypes type7, IBMiParameterDirection direction7, ref string value7)
        {
            // This is the seven-parameter form, with the helper built for seven positions.
            var ibmi3GLCall = new IBMi3GLCall(7, m_OwnerSession, m_Strings, m_Log);

            ibmi3GLCall.AddField(1, type1, direction1, value1);
            ibmi3GLCall.AddField(2, type2, direction2, value2);
            ibmi3GLCall.AddField(3, type3, direction3, value3);
            ibmi3GLCall.AddField(4, type4, direction4, value4);
            ibmi3GLCall.AddField(5, type5, direction5, value5);
            ibmi3GLCall.AddField(6, type6, direction6, value6);
            ibmi3GLCall.AddField(7, type7, direction7, value7);

            // The return value comes from Call, while the ReturnCode property is copied from the
            // helper on the next line; the two can differ.
            string returnCode = ibmi3GLCall.Call(programName);
            m_ReturnCode = ibmi3GLCall.ReturnCode;
            m_Messages = ibmi3GLCall.Messages;

            if (direction1 == IBMiParameterDirection.OutputOnly || direction1 == IBMiParameterDirection.InputAndOutput)
                value1 = ibmi3GLCall.GetFieldValue(1, type1);

            if (direction2 == IBMiParameterDirection.OutputOnly || direction2 == IBMiParameterDirection.InputAndOutput)
                value2 = ibmi3GLCall.GetFieldValue(2, type2);

            if (direction3 == IBMiParameterDirection.OutputOnly || direction3 == IBMiParameterDirection.InputAndOutput)
                value3 = ibmi3GLCall.GetFieldValue(3, type3);

            if (direction4 == IBMiParameterDirection.OutputOnly || direction4 == IBMiParameterDirection.InputAndOutput)
                value4 = ibmi3GLCall.GetFieldValue(4, type4);

            if (direction5 == IBMiParameterDirection.OutputOnly || direction5 == IBMiParameterDirection.InputAndOutput)
                value5 = ibmi3GLCall.GetFieldValue(5, type5);

            if (direction6 == IBMiParameterDirection.OutputOnly || direction6 == IBMiParameterDirection.InputAndOutput)
                value6 = ibmi3GLCall.GetFieldValue(6, type6);

            if (direction7 == IBMiParameterDirection.OutputOnly || direction7 == IBMiParameterDirection.InputAndOutput)
                value7 = ibmi3GLCall.GetFieldValue(7, type7);

            return returnCode;
		}
		
		public string IBMi3GLCall(string programName, IBMi3GLCallTypes type1, IBMiParameterDirection direction1, ref string value1,
													 IBMi3GLCallTypes type2, IBMiParameterDirection direction2, ref string value2,
													 IBMi3GLCallTypes type3, IBMiParameterDirection direction3, ref string value3,
													 IBMi3GLCallTypes type4, IBMiParameterDirection direction4, ref string value4,
													 IBMi3GLCallTypes type5, IBMiParameterDirection direction5, ref string value5,
													 IBMi3GLCallTypes type6, IBMiParameterDirection direction6, ref string value6,
													 IBMi3GLCallTypes type7, IBMiParameterDirection direction7, ref string value7,
													 IBMi3GLCallTypes type8, IBMiParameterDirection direction8, ref string value8)
        {
            // This is the eight-parameter form, with the helper built for eight positions.
            var ibmi3GLCall = new IBMi3GLCall(8, m_OwnerSession, m_Strings, m_Log);

            ibmi3GLCall.AddField(1, type1, direction1, value1);
            ibmi3GLCall.AddField(2, type2, direction2, value2);
            ibmi3GLCall.AddField(3, type3, direction3, value3);
            ibmi3GLCall.AddField(4, type4, direction4, value4);
            ibmi3GLCall.AddField(5, type5, direction5, value5);
            ibmi3GLCall.AddField(6, type6, direction6, value6);
            ibmi3GLCall.AddField(7, type7, direction7, value7);
            ibmi3GLCall.AddField(8, type8, direction8, value8);

            string returnCode = ibmi3GLCall.Call(programName);
            m_ReturnCode = ibmi3GLCall.ReturnCode;
            m_Messages = ibmi3GLCall.Messages;

            // Read-back starts after every field has been added and the single call has finished.
            if (direction1 == IBMiParameterDirection.OutputOnly || direction1 == IBMiParameterDirection.InputAndOutput)
                value1 = ibmi3GLCall.GetFieldValue(1, type1);

            if (direction2 == IBMiParameterDirection.OutputOnly || direction2 == IBMiParameterDirection.InputAndOutput)
                value2 = ibmi3GLCall.GetFieldValue(2, type2);

            if (direction3 == IBMiParameterDirection.OutputOnly || direction3 == IBMiParameterDirection.InputAndOutput)
                value3 = ibmi3GLCall.GetFieldValue(3, type3);

            if (direction4 == IBMiParameterDirection.OutputOnly || direction4 == IBMiParameterDirection.InputAndOutput)
                value4 = ibmi3GLCall.GetFieldValue(4, type4);

            if (direction5 == IBMiParameterDirection.OutputOnly || direction5 == IBMiParameterDirection.InputAndOutput)
                value5 = ibmi3GLCall.GetFieldValue(5, type5);

            if (direction6 == IBMiParameterDirection.OutputOnly || direction6 == IBMiParameterDirection.InputAndOutput)
                value6 = ibmi3GLCall.GetFieldValue(6, type6);

            if (direction7 == IBMiParameterDirection.OutputOnly || direction7 == IBMiParameterDirection.InputAndOutput)
                value7 = ibmi3GLCall.GetFieldValue(7, type7);

            if (direction8 == IBMiParameterDirection.OutputOnly || direction8 == IBMiParameterDirection.InputAndOutput)
                value8 = ibmi3GLCall.GetFieldValue(8, type8);

            return returnCode;
		}
		
		public string IBMi3GLCall(string programName, IBMi3GLCallTypes type1, IBMiParameterDirection direction1, ref string value1,
													 IBMi3GLCallTypes type2, IBMiParameterDirection direction2, ref string value2,
													 IBMi3GLCallTypes type3, IBMiParameterDirection direction3, ref string value3,
													 IBMi3GLCallTypes type4, IBMiParameterDirection direction4, ref string value4,
													 IBMi3GLCallTypes type5, IBMiParameterDirection direction5, ref string value5,
													 IBMi3GLCallTypes type6, IBMiParameterDirection direction6, ref string value6,
													 IBMi3GLCallTypes type7, IBMiParameterDirection direction7, ref string value7,
													 IBMi3GLCallTypes type8, IBMiParameterDirection direction8, ref string value8,
													 IBMi3GLCallTypes type9, IBMiParameterDirection direction9, ref string value9)
        {
            // This is the nine-parameter form, with the helper built for nine positions.
            var ibmi3GLCall = new IBMi3GLCall(9, m_OwnerSession, m_Strings, m_Log);

            ibmi3GLCall.AddField(1, type1, direction1, value1);
            ibmi3GLCall.AddField(2, type2, direction2, value2);
            ibmi3GLCall.AddField(3, type3, direction3, value3);
            ibmi3GLCall.AddField(4, type4, direction4, value4);
            ibmi3GLCall.AddField(5, type5, direction5, value5);
            ibmi3GLCall.AddField(6, type6, direction6, value6);
            ibmi3GLCall.AddField(7, type7, direction7, value7);
            ibmi3GLCall.AddField(8, type8, direction8, value8);
            ibmi3GLCall.AddField(9, type9, direction9, value9);

            // ReturnCode and Messages are copied before any output is read back.
            string returnCode = ibmi3GLCall.Call(programName);
            m_ReturnCode = ibmi3GLCall.ReturnCode;
            m_Messages = ibmi3GLCall.Messages;

            if (direction1 == IBMiParameterDirection.OutputOnly || direction1 == IBMiParameterDirection.InputAndOutput)
                value1 = ibmi3GLCall.GetFieldValue(1, type1);

            if (direction2 == IBMiParameterDirection.OutputOnly || direction2 == IBMiParameterDirection.InputAndOutput)
                value2 = ibmi3GLCall.GetFieldValue(2, type2);

            if (direction3 == IBMiParameterDirection.OutputOnly || direction3 == IBMiParameterDirection.InputAndOutput)
                value3 = ibmi3GLCall.GetFieldValue(3, type3);

            if (direction4 == IBMiParameterDirection.OutputOnly || direction4 == IBMiParameterDirection.InputAndOutput)
                value4 = ibmi3GLCall.GetFieldValue(4, type4);

            if (direction5 == IBMiParameterDirection.OutputOnly || direction5 == IBMiParameterDirection.InputAndOutput)
                value5 = ibmi3GLCall.GetFieldValue(5, type5);

            if (direction6 == IBMiParameterDirection.OutputOnly || direction6 == IBMiParameterDirection.InputAndOutput)
                value6 = ibmi3GLCall.GetFieldValue(6, type6);

            if (direction7 == IBMiParameterDirection.OutputOnly || direction7 == IBMiParameterDirection.InputAndOutput)
                value7 = ibmi3GLCall.GetFieldValue(7, type7);

            if (direction8 == IBMiParameterDirection.OutputOnly || direction8 == IBMiParameterDirection.InputAndOutput)
                value8 = ibmi3GLCall.GetFieldValue(8, type8);

            if (direction9 == IBMiParameterDirection.OutputOnly || direction9 == IBMiParameterDirection.InputAndOutput)
                value9 = ibmi3GLCall.GetFieldValue(9, type9);

            return returnCode;
		}
		
		public string IBMi3GLCall(string programName, IBMi3GLCallTypes type1, IBMiParameterDirection direction1, ref string value1,
													 IBMi3GLCallTypes type2, IBMiParameterDirection direction2, ref string value2,
													 IBMi3GLCallTypes type3, IBMiParameterDirection direction3, ref string value3,
													 IBMi3GLCallTypes type4, IBMiParameterDirection direction4, ref string value4,
													 IBMi3GLCallTypes type5, IBMiParameterDirection direction5, ref string value5,
													 IBMi3GLCallTypes type6, IBMiParameterDirection direction6, ref string value6,
													 IBMi3GLCallTypes type7, IBMiParameterDirection direction7, ref string value7,
													 IBMi3GLCallTypes type8, IBMiParameterDirection direction8, ref string value8,
													 IBMi3GLCallTypes type9, IBMiParameterDirection direction9, ref string value9,
													 IBMi3GLCallTypes type10, IBMiParameterDirection direction10, ref string value10)
        {
            // This is the ten-parameter form, with the helper built for ten positions.
            var ibmi3GLCall = new IBMi3GLCall(10, m_OwnerSession, m_Strings, m_Log);

            ibmi3GLCall.AddField(1, type1, direction1, value1);
            ibmi3GLCall.AddField(2, type2, direction2, value2);
            ibmi3GLCall.AddField(3, type3, direction3, value3);
            ibmi3GLCall.AddField(4, type4, direction4, value4);
            ibmi3GLCall.AddField(5, type5, direction5, value5);
            ibmi3GLCall.AddField(6, type6, direction6, value6);
            ibmi3GLCall.AddField(7, type7, direction7, value7);
            ibmi3GLCall.AddField(8, type8, direction8, value8);
            ibmi3GLCall.AddField(9, type9, direction9, value9);
            // Positions above 9 are passed as two-digit numbers, such as 10 here; every position
            // is a short.
            ibmi3GLCall.AddField(10, type10, direction10, value10);

            string returnCode = ibmi3GLCall.Call(programName);
            m_ReturnCode = ibmi3GLCall.ReturnCode;
            m_Messages = ibmi3GLCall.Messages;

            if (direction1 == IBMiParameterDirection.OutputOnly || direction1 == IBMiParameterDirection.InputAndOutput)
                value1 = ibmi3GLCall.GetFieldValue(1, type1);

            if (direction2 == IBMiParameterDirection.OutputOnly || direction2 == IBMiParameterDirection.InputAndOutput)
                value2 = ibmi3GLCall.GetFieldValue(2, type2);

            if (direction3 == IBMiParameterDirection.OutputOnly || direction3 == IBMiParameterDirection.InputAndOutput)
                value3 = ibmi3GLCall.GetFieldValue(3, type3);

            if (direction4 == IBMiParameterDirection.OutputOnly || direction4 == IBMiParameterDirection.InputAndOutput)
                value4 = ibmi3GLCall.GetFieldValue(4, type4);

            if (direction5 == IBMiParameterDirection.OutputOnly || direction5 == IBMiParameterDirection.InputAndOutput)
                value5 = ibmi3GLCall.GetFieldValue(5, type5);

            if (direction6 == IBMiParameterDirection.OutputOnly || direction6 == IBMiParameterDirection.InputAndOutput)
                value6 = ibmi3GLCall.GetFieldValue(6, type6);

            if (direction7 == IBMiParameterDirection.OutputOnly || direction7 == IBMiParameterDirection.InputAndOutput)
                value7 = ibmi3GLCall.GetFieldValue(7, type7);

            if (direction8 == IBMiParameterDirection.OutputOnly || direction8 == IBMiParameterDirection.InputAndOutput)
                value8 = ibmi3GLCall.GetFieldValue(8, type8);

            if (direction9 == IBMiParameterDirection.OutputOnly || direction9 == IBMiParameterDirection.InputAndOutput)
                value9 = ibmi3GLCall.GetFieldValue(9, type9);

            if (direction10 == IBMiParameterDirection.OutputOnly || direction10 == IBMiParameterDirection.InputAndOutput)
                value10 = ibmi3GLCall.GetFieldValue(10, type10);

            return returnCode;
		}
		
		public string IBMi3GLCall(string programName, IBMi3GLCallTypes type1, IBMiParameterDirection direction1, ref string value1,
													 IBMi3GLCallTypes type2, IBMiParameterDirection direction2, ref string value2,
													 IBMi3GLCallTypes type3, IBMiParameterDirection direction3, ref string value3,
													 IBMi3GLCallTypes type4, IBMiParameterDirection direction4, ref string value4,
													 IBMi3GLCallTypes type5, IBMiParameterDirection direction5, ref string value5,
													 IBMi3GLCallTypes type6, IBMiParameterDirection direction6, ref string value6,
													 IBMi3GLCallTypes type7, IBMiParameterDirection direction7, ref string value7,
													 IBMi3GLCallTypes type8, IBMiParameterDirection direction8, ref string value8,
													 IBMi3GLCallTypes type9, IBMiParameterDirection direction9, ref string value9,
													 IBMi3GLCallTypes type10, IBMiParameterDirection direction10, ref string value10,
													 IBMi3GLCallTypes type11, IBMiParameterDirection direction11, ref string value11)
        {
            // This is the eleven-parameter form, with the helper built for eleven positions.
            var ibmi3GLCall = new IBMi3GLCall(11, m_OwnerSession, m_Strings, m_Log);

            ibmi3GLCall.AddField(1, type1, direction1, value1);
            ibmi3GLCall.AddField(2, type2, direction2, value2);
            ibmi3GLCall.AddField(3, type3, direction3, value3);
            ibmi3GLCall.AddField(4, type4, direction4, value4);
            ibmi3GLCall.AddField(5, type5, direction5, value5);
            ibmi3GLCall.AddField(6, type6, direction6, value6);
            ibmi3GLCall.AddField(7, type7, direction7, value7);
            ibmi3GLCall.AddField(8, type8, direction8, value8);
            ibmi3GLCall.AddField(9, type9, direction9, value9);
            ibmi3GLCall.AddField(10, type10, direction10, value10);
            ibmi3GLCall.AddField(11, type11, direction11, value11);

            // One call covers all eleven parameters.
            string returnCode = ibmi3GLCall.Call(programName);
            m_ReturnCode = ibmi3GLCall.ReturnCode;
            m_Messages = ibmi3GLCall.Messages;

            if (direction1 == IBMiParameterDirection.OutputOnly || direction1 == IBMiParameterDirection.InputAndOutput)
                value1 = ibmi3GLCall.GetFieldValue(1, type1);

            if (direction2 == IBMiParameterDirection.OutputOnly || direction2 == IBMiParameterDirection.InputAndOutput)
                value2 = ibmi3GLCall.GetFieldValue(2, type2);

            if (direction3 == IBMiParameterDirection.OutputOnly || direction3 == IBMiParameterDirection.InputAndOutput)
                value3 = ibmi3GLCall.GetFieldValue(3, type3);

            if (direction4 == IBMiParameterDirection.OutputOnly || direction4 == IBMiParameterDirection.InputAndOutput)
                value4 = ibmi3GLCall.GetFieldValue(4, type4);

            if (direction5 == IBMiParameterDirection.OutputOnly || direction5 == IBMiParameterDirection.InputAndOutput)
                value5 = ibmi3GLCall.GetFieldValue(5, type5);

            if (direction6 == IBMiParameterDirection.OutputOnly || direction6 == IBMiParameterDirection.InputAndOutput)
                value6 = ibmi3GLCall.GetFieldValue(6, type6);

            if (direction7 == IBMiParameterDirection.OutputOnly || direction7 == IBMiParameterDirection.InputAndOutput)
                value7 = ibmi3GLCall.GetFieldValue(7, type7);

            if (direction8 == IBMiParameterDirection.OutputOnly || direction8 == IBMiParameterDirection.InputAndOutput)
                value8 = ibmi3GLCall.GetFieldValue(8, type8);

            if (direction9 == IBMiParameterDirection.OutputOnly || direction9 == IBMiParameterDirection.InputAndOutput)
                value9 = ibmi3GLCall.GetFieldValue(9, type9);

            if (direction10 == IBMiParameterDirection.OutputOnly || direction10 == IBMiParameterDirection.InputAndOutput)
                value10 = ibmi3GLCall.GetFieldValue(10, type10);

            if (direction11 == IBMiParameterDirection.OutputOnly || direction11 == IBMiParameterDirection.InputAndOutput)
                value11 = ibmi3GLCall.GetFieldValue(11, type11);

            return returnCode;
		}
		
		public string IBMi3GLCall(string programName, IBMi3GLCallTypes type1, IBMiParameterDirection direction1, ref string value1,
													 IBMi3GLCallTypes type2, IBMiParameterDirection direction2, ref string value2,
													 IBMi3GLCallTypes type3, IBMiParameterDirection direction3, ref string value3,
													 IBMi3GLCallTypes type4, IBMiParameterDirection direction4, ref string value4,
													 IBMi3GLCallTypes type5, IBMiParameterDirection direction5, ref string value5,
													 IBMi3GLCallTypes type6, IBMiParameterDirection direction6, ref string value6,
													 IBMi3GLCallTypes type7, IBMiParameterDirection direction7, ref string value7,
													 IBMi3GLCallTypes type8, IBMiParameterDirection direction8, ref string value8,
													 IBMi3GLCallTypes type9, IBMiParameterDirection direction9, ref string value9,
													 IBMi3GLCallTypes type10, IBMiParameterDirection direction10, ref string value10,
													 IBMi3GLCallTypes type11, IBMiParameterDirection direction11, ref string value11,
													 IBMi3GLCallTypes type12, IBMiParameterDirection direction12, ref string value12)
        {
            // This is the twelve-parameter form, with the helper built for twelve positions.
            var ibmi3GLCall = new IBMi3GLCall(12, m_OwnerSession, m_Strings, m_Log);

            ibmi3GLCall.AddField(1, type1, direction1, value1);
            ibmi3GLCall.AddField(2, type2, direction2, value2);
            ibmi3GLCall.AddField(3, type3, direction3, value3);
            ibmi3GLCall.AddField(4, type4, direction4, value4);
            ibmi3GLCall.AddField(5, type5, direction5, value5);
            ibmi3GLCall.AddField(6, type6, direction6, value6);
            ibmi3GLCall.AddField(7, type7, direction7, value7);
            ibmi3GLCall.AddField(8, type8, direction8, value8);
            ibmi3GLCall.AddField(9, type9, direction9, value9);
            ibmi3GLCall.AddField(10, type10, direction10, value10);
            ibmi3GLCall.AddField(11, type11, direction11, value11);
            ibmi3GLCall.AddField(12, type12, direction12, value12);

            string returnCode = ibmi3GLCall.Call(programName);
            m_ReturnCode = ibmi3GLCall.ReturnCode;
            m_Messages = ibmi3GLCall.Messages;

            // Output positions are read back in order from 1 to 12.
            if (direction1 == IBMiParameterDirection.OutputOnly || direction1 == IBMiParameterDirection.InputAndOutput)
                value1 = ibmi3GLCall.GetFieldValue(1, type1);

            if (direction2 == IBMiParameterDirection.OutputOnly || direction2 == IBMiParameterDirection.InputAndOutput)
                value2 = ibmi3GLCall.GetFieldValue(2, type2);

            if (direction3 == IBMiParameterDirection.OutputOnly || direction3 == IBMiParameterDirection.InputAndOutput)
                value3 = ibmi3GLCall.GetFieldValue(3, type3);

            if (direction4 == IBMiParameterDirection.OutputOnly || direction4 == IBMiParameterDirection.InputAndOutput)
                value4 = ibmi3GLCall.GetFieldValue(4, type4);

            if (direction5 == IBMiParameterDirection.OutputOnly || direction5 == IBMiParameterDirection.InputAndOutput)
                value5 = ibmi3GLCall.GetFieldValue(5, type5);

            if (direction6 == IBMiParameterDirection.OutputOnly || direction6 == IBMiParameterDirection.InputAndOutput)
                value6 = ibmi3GLCall.GetFieldValue(6, type6);

            if (direction7 == IBMiParameterDirection.OutputOnly || direction7 == IBMiParameterDirection.InputAndOutput)
                value7 = ibmi3GLCall.GetFieldValue(7, type7);

            if (direction8 == IBMiParameterDirection.OutputOnly || direction8 == IBMiParameterDirection.InputAndOutput)
                value8 = ibmi3GLCall.GetFieldValue(8, type8);

            if (direction9 == IBMiParameterDirection.OutputOnly || direction9 == IBMiParameterDirection.InputAndOutput)
                value9 = ibmi3GLCall.GetFieldValue(9, type9);

            if (direction10 == IBMiParameterDirection.OutputOnly || direction10 == IBMiParameterDirection.InputAndOutput)
                value10 = ibmi3GLCall.GetFieldValue(10, type10);

            if (direction11 == IBMiParameterDirection.OutputOnly || direction11 == IBMiParameterDirection.InputAndOutput)
                value11 = ibmi3GLCall.GetFieldValue(11, type11);

            if (direction12 == IBMiParameterDirection.OutputOnly || direction12 == IBMiParameterDirection.InputAndOutput)
                value12 = ibmi3GLCall.GetFieldValue(12, type12);

            return returnCode;
		}
		
		public string IBMi3GLCall(string programName, IBMi3GLCallTypes type1, IBMiParameterDirection direction1, ref string value1,
													 IBMi3GLCallTypes type2, IBMiParameterDirection direction2, ref string value2,
													 IBMi3GLCallTypes type3, IBMiParameterDirection direction3, ref string value3,
													 IBMi3GLCallTypes type4, IBMiParameterDirection direction4, ref string value4,
													 IBMi3GLCallTypes type5, IBMiParameterDirection direction5, ref string value5,
													 IBMi3GLCallTypes type6, IBMiParameterDirection direction6, ref string value6,
													 IBMi3GLCallTypes type7, IBMiParameterDirection direction7, ref string value7,
													 IBMi3GLCallTypes type8, IBMiParameterDirection direction8, ref string value8,
													 IBMi3GLCallTypes type9, IBMiParameterDirection direction9, ref string value9,
													 IBMi3GLCallTypes type10, IBMiParameterDirection direction10, ref string value10,
													 IBMi3GLCallTypes type11, IBMiParameterDirection direction11, ref string value11,
													 IBMi3GLCallTypes type12, IBMiParameterDirection direction12, ref string value12,
													 IBMi3GLCallTypes type13, IBMiParameterDirection direction13, ref string value13)
        {
            // This is the thirteen-parameter form, with the helper built for thirteen positions.
            var ibmi3GLCall = new IBMi3GLCall(13, m_OwnerSession, m_Strings, m_Log);

            ibmi3GLCall.AddField(1, type1, direction1, value1);
            ibmi3GLCall.AddField(2, type2, direction2, value2);
            ibmi3GLCall.AddField(3, type3, direction3, value3);
            ibmi3GLCall.AddField(4, type4, direction4, value4);
            ibmi3GLCall.AddField(5, type5, direction5, value5);
            ibmi3GLCall.AddField(6, type6, direction6, value6);
            ibmi3GLCall.AddField(7, type7, direction7, value7);
            ibmi3GLCall.AddField(8, type8, direction8, value8);
            ibmi3GLCall.AddField(9, type9, direction9, value9);
            ibmi3GLCall.AddField(10, type10, direction10, value10);
            ibmi3GLCall.AddField(11, type11, direction11, value11);
            ibmi3GLCall.AddField(12, type12, direction12, value12);
            ibmi3GLCall.AddField(13, type13, direction13, value13);

            // If Call throws, none of the thirteen refs is changed.
            string returnCode = ibmi3GLCall.Call(programName);
            m_ReturnCode = ibmi3GLCall.ReturnCode;
            m_Messages = ibmi3GLCall.Messages;

            if (direction1 == IBMiParameterDirection.OutputOnly || direction1 == IBMiParameterDirection.InputAndOutput)
                value1 = ibmi3GLCall.GetFieldValue(1, type1);

            if (direction2 == IBMiParameterDirection.OutputOnly || direction2 == IBMiParameterDirection.InputAndOutput)
                value2 = ibmi3GLCall.GetFieldValue(2, type2);

            if (direction3 == IBMiParameterDirection.OutputOnly || direction3 == IBMiParameterDirection.InputAndOutput)
                value3 = ibmi3GLCall.GetFieldValue(3, type3);

            if (direction4 == IBMiParameterDirection.OutputOnly || direction4 == IBMiParameterDirection.InputAndOutput)
                value4 = ibmi3GLCall.GetFieldValue(4, type4);

            if (direction5 == IBMiParameterDirection.OutputOnly || direction5 == IBMiParameterDirection.InputAndOutput)
                value5 = ibmi3GLCall.GetFieldValue(5, type5);

            if (direction6 == IBMiParameterDirection.OutputOnly || direction6 == IBMiParameterDirection.InputAndOutput)
                value6 = ibmi3GLCall.GetFieldValue(6, type6);

            if (direction7 == IBMiParameterDirection.OutputOnly || direction7 == IBMiParameterDirection.InputAndOutput)
                value7 = ibmi3GLCall.GetFieldValue(7, type7);

            if (direction8 == IBMiParameterDirection.OutputOnly || direction8 == IBMiParameterDirection.InputAndOutput)
                value8 = ibmi3GLCall.GetFieldValue(8, type8);

            if (direction9 == IBMiParameterDirection.OutputOnly || direction9 == IBMiParameterDirection.InputAndOutput)
                value9 = ibmi3GLCall.GetFieldValue(9, type9);

            if (direction10 == IBMiParameterDirection.OutputOnly || direction10 == IBMiParameterDirection.InputAndOutput)
                value10 = ibmi3GLCall.GetFieldValue(10, type10);

            if (direction11 == IBMiParameterDirection.OutputOnly || direction11 == IBMiParameterDirection.InputAndOutput)
                value11 = ibmi3GLCall.GetFieldValue(11, type11);

            if (direction12 == IBMiParameterDirection.OutputOnly || direction12 == IBMiParameterDirection.InputAndOutput)
                value12 = ibmi3GLCall.GetFieldValue(12, type12);

            if (direction13 == IBMiParameterDirection.OutputOnly || direction13 == IBMiParameterDirection.InputAndOutput)
                value13 = ibmi3GLCall.GetFieldValue(13, type13);

            return returnCode;
		}
		
		public string IBMi3GLCall(string programName, IBMi3GLCallTypes type1, IBMiParameterDirection direction1, ref string value1,
													 IBMi3GLCallTypes type2, IBMiParameterDirection direction2, ref string value2,
													 IBMi3GLCallTypes type3, IBMiParameterDirection direction3, ref string value3,
													 IBMi3GLCallTypes type4, IBMiParameterDirection direction4, ref string value4,
													 IBMi3GLCallTypes type5, IBMiParameterDirection direction5, ref string value5,
													 IBMi3GLCallTypes type6, IBMiParameterDirection direction6, ref string value6,
													 IBMi3GLCallTypes type7, IBMiParameterDirection direction7, ref string value7,
													 IBMi3GLCallTypes type8, IBMiParameterDirection direction8, ref string value8,
													 IBMi3GLCallTypes type9, IBMiParameterDirection direction9, ref string value9,
													 IBMi3GLCallTypes type10, IBMiParameterDirection direction10, ref string value10,
													 IBMi3GLCallTypes type11, IBMiParameterDirection direction11, ref string value11,
													 IBMi3GLCallTypes type12, IBMiParameterDirection direction12, ref string value12,
													 IBMi3GLCallTypes type13, IBMiParameterDirection direction13, ref string value13,
													 IBMi3GLCallTypes type14, IBMiParameterDirection direction14, ref string value14)
        {
            // This is the fourteen-parameter form, with the helper built for fourteen positions.
            var ibmi3GLCall = new IBMi3GLCall(14, m_OwnerSession, m_Strings, m_Log);

            ibmi3GLCall.AddField(1, type1, direction1, value1);
            ibmi3GLCall.AddField(2, type2, direction2, value2);
            ibmi3GLCall.AddField(3, type3, direction3, value3);
            ibmi3GLCall.AddField(4, type4, direction4, value4);
            ibmi3GLCall.AddField(5, type5, direction5, value5);
            ibmi3GLCall.AddField(6, type6, direction6, value6);
            ibmi3GLCall.AddField(7, type7, direction7, value7);
            ibmi3GLCall.AddField(8, type8, direction8, value8);
            ibmi3GLCall.AddField(9, type9, direction9, value9);
            ibmi3GLCall.AddField(10, type10, direction10, value10);
            ibmi3GLCall.AddField(11, type11, direction11, value11);
            ibmi3GLCall.AddField(12, type12, direction12, value12);
            ibmi3GLCall.AddField(13, type13, direction13, value13);
            ibmi3GLCall.AddField(14, type14, direction14, value14);

            // The return value comes from Call, separate from the ReturnCode property.
            string returnCode = ibmi3GLCall.Call(programName);
            m_ReturnCode = ibmi3GLCall.ReturnCode;
            m_Messages = ibmi3GLCall.Messages;

            if (direction1 == IBMiParameterDirection.OutputOnly || direction1 == IBMiParameterDirection.InputAndOutput)
                value1 = ibmi3GLCall.GetFieldValue(1, type1);

            if (direction2 == IBMiParameterDirection.OutputOnly || direction2 == IBMiParameterDirection.InputAndOutput)
                value2 = ibmi3GLCall.GetFieldValue(2, type2);

            if (direction3 == IBMiParameterDirection.OutputOnly || direction3 == IBMiParameterDirection.InputAndOutput)
                value3 = ibmi3GLCall.GetFieldValue(3, type3);

            if (direction4 == IBMiParameterDirection.OutputOnly || direction4 == IBMiParameterDirection.InputAndOutput)
                value4 = ibmi3GLCall.GetFieldValue(4, type4);

            if (direction5 == IBMiParameterDirection.OutputOnly || direction5 == IBMiParameterDirection.InputAndOutput)
                value5 = ibmi3GLCall.GetFieldValue(5, type5);

            if (direction6 == IBMiParameterDirection.OutputOnly || direction6 == IBMiParameterDirection.InputAndOutput)
                value6 = ibmi3GLCall.GetFieldValue(6, type6);

            if (direction7 == IBMiParameterDirection.OutputOnly || direction7 == IBMiParameterDirection.InputAndOutput)
                value7 = ibmi3GLCall.GetFieldValue(7, type7);

            if (direction8 == IBMiParameterDirection.OutputOnly || direction8 == IBMiParameterDirection.InputAndOutput)
                value8 = ibmi3GLCall.GetFieldValue(8, type8);

            if (direction9 == IBMiParameterDirection.OutputOnly || direction9 == IBMiParameterDirection.InputAndOutput)
                value9 = ibmi3GLCall.GetFieldValue(9, type9);

            if (direction10 == IBMiParameterDirection.OutputOnly || direction10 == IBMiParameterDirection.InputAndOutput)
                value10 = ibmi3GLCall.GetFieldValue(10, type10);

            if (direction11 == IBMiParameterDirection.OutputOnly || direction11 == IBMiParameterDirection.InputAndOutput)
                value11 = ibmi3GLCall.GetFieldValue(11, type11);

            if (direction12 == IBMiParameterDirection.OutputOnly || direction12 == IBMiParameterDirection.InputAndOutput)
                value12 = ibmi3GLCall.GetFieldValue(12, type12);

            if (direction13 == IBMiParameterDirection.OutputOnly || direction13 == IBMiParameterDirection.InputAndOutput)
                value13 = ibmi3GLCall.GetFieldValue(13, type13);

            if (direction14 == IBMiParameterDirection.OutputOnly || direction14 == IBMiParameterDirection.InputAndOutput)
                value14 = ibmi3GLCall.GetFieldValue(14, type14);

            return returnCode;
		}
		
		public string IBMi3GLCall(string programName, IBMi3GLCallTypes type1, IBMiParameterDirection direction1, ref string value1,
													 IBMi3GLCallTypes type2, IBMiParameterDirection direction2, ref string value2,
													 IBMi3GLCallTypes type3, IBMiParameterDirection direction3, ref string value3,
													 IBMi3GLCallTypes type4, IBMiParameterDirection direction4, ref string value4,
													 IBMi3GLCallTypes type5, IBMiParameterDirection direction5, ref string value5,
													 IBMi3GLCallTypes type6, IBMiParameterDirection direction6, ref string value6,
													 IBMi3GLCallTypes type7, IBMiParameterDirection direction7, ref string value7,
													 IBMi3GLCallTypes type8, IBMiParameterDirection direction8, ref string value8,
													 IBMi3GLCallTypes type9, IBMiParameterDirection direction9, ref string value9,
													 IBMi3GLCallTypes type10, IBMiParameterDirection direction10, ref string value10,
													 IBMi3GLCallTypes type11, IBMiParameterDirection direction11, ref string value11,
													 IBMi3GLCallTypes type12, IBMiParameterDirection direction12, ref string value12,
													 IBMi3GLCallTypes type13, IBMiParameterDirection direction13, ref string value13,
													 IBMi3GLCallTypes type14, IBMiParameterDirection direction14, ref string value14,
													 IBMi3GLCallTypes type15, IBMiParameterDirection direction15, ref string value15)
        {
            // This is the fifteen-parameter form, the largest fixed-arity overload; for more
            // parameters use the internal array form.
            var ibmi3GLCall = new IBMi3GLCall(15, m_OwnerSession, m_Strings, m_Log);

            ibmi3GLCall.AddField(1, type1, direction1, value1);
            ibmi3GLCall.AddField(2, type2, direction2, value2);
            ibmi3GLCall.AddField(3, type3, direction3, value3);
            ibmi3GLCall.AddField(4, type4, direction4, value4);
            ibmi3GLCall.AddField(5, type5, direction5, value5);
            ibmi3GLCall.AddField(6, type6, direction6, value6);
            ibmi3GLCall.AddField(7, type7, direction7, value7);
            ibmi3GLCall.AddField(8, type8, direction8, value8);
            ibmi3GLCall.AddField(9, type9, direction9, value9);
            ibmi3GLCall.AddField(10, type10, direction10, value10);
            ibmi3GLCall.AddField(11, type11, direction11, value11);
            ibmi3GLCall.AddField(12, type12, direction12, value12);
            ibmi3GLCall.AddField(13, type13, direction13, value13);
            ibmi3GLCall.AddField(14, type14, direction14, value14);
            ibmi3GLCall.AddField(15, type15, direction15, value15);

            string returnCode = ibmi3GLCall.Call(programName);
            m_ReturnCode = ibmi3GLCall.ReturnCode;
            m_Messages = ibmi3GLCall.Messages;

            if (direction1 == IBMiParameterDirection.OutputOnly || direction1 == IBMiParameterDirection.InputAndOutput)
                value1 = ibmi3GLCall.GetFieldValue(1, type1);

            if (direction2 == IBMiParameterDirection.OutputOnly || direction2 == IBMiParameterDirection.InputAndOutput)
                value2 = ibmi3GLCall.GetFieldValue(2, type2);

            if (direction3 == IBMiParameterDirection.OutputOnly || direction3 == IBMiParameterDirection.InputAndOutput)
                value3 = ibmi3GLCall.GetFieldValue(3, type3);

            if (direction4 == IBMiParameterDirection.OutputOnly || direction4 == IBMiParameterDirection.InputAndOutput)
                value4 = ibmi3GLCall.GetFieldValue(4, type4);

            if (direction5 == IBMiParameterDirection.OutputOnly || direction5 == IBMiParameterDirection.InputAndOutput)
                value5 = ibmi3GLCall.GetFieldValue(5, type5);

            if (direction6 == IBMiParameterDirection.OutputOnly || direction6 == IBMiParameterDirection.InputAndOutput)
                value6 = ibmi3GLCall.GetFieldValue(6, type6);

            if (direction7 == IBMiParameterDirection.OutputOnly || direction7 == IBMiParameterDirection.InputAndOutput)
                value7 = ibmi3GLCall.GetFieldValue(7, type7);

            if (direction8 == IBMiParameterDirection.OutputOnly || direction8 == IBMiParameterDirection.InputAndOutput)
                value8 = ibmi3GLCall.GetFieldValue(8, type8);

            if (direction9 == IBMiParameterDirection.OutputOnly || direction9 == IBMiParameterDirection.InputAndOutput)
                value9 = ibmi3GLCall.GetFieldValue(9, type9);

            if (direction10 == IBMiParameterDirection.OutputOnly || direction10 == IBMiParameterDirection.InputAndOutput)
                value10 = ibmi3GLCall.GetFieldValue(10, type10);

            if (direction11 == IBMiParameterDirection.OutputOnly || direction11 == IBMiParameterDirection.InputAndOutput)
                value11 = ibmi3GLCall.GetFieldValue(11, type11);

            if (direction12 == IBMiParameterDirection.OutputOnly || direction12 == IBMiParameterDirection.InputAndOutput)
                value12 = ibmi3GLCall.GetFieldValue(12, type12);

            if (direction13 == IBMiParameterDirection.OutputOnly || direction13 == IBMiParameterDirection.InputAndOutput)
                value13 = ibmi3GLCall.GetFieldValue(13, type13);

            if (direction14 == IBMiParameterDirection.OutputOnly || direction14 == IBMiParameterDirection.InputAndOutput)
                value14 = ibmi3GLCall.GetFieldValue(14, type14);

            // The last position is read back last, so it wins if its variable is shared with an
            // earlier ref.
            if (direction15 == IBMiParameterDirection.OutputOnly || direction15 == IBMiParameterDirection.InputAndOutput)
                value15 = ibmi3GLCall.GetFieldValue(15, type15);

            return returnCode;
		}

        /*
		 * IBMiSubmit - IBM i Submit Object from Parameter
		 */

        public IBMiSubmit IBMiSubmit(string process)
        {
            // With no function given, an empty string is passed as the function.
            return new IBMiSubmit(process, "", m_OwnerSession, m_Strings, m_Log);
        }

        /*
		 * IBMiSubmit - IBM i Submit Object from Parameter
		 */

        public IBMiSubmit IBMiSubmit(string process, string function)
        {
            // The process and function are passed together with this instance's session, strings
            // and log.
            return new IBMiSubmit(process, function, m_OwnerSession, m_Strings, m_Log);
        }

        /*
		 * ReadTableAsText - Read file member records as CHAR(2048)
		 */

        public string ReadTableAsText(string table, string library, string member, List<string> tableContent)
        {
            // Text mode sends "RT" and fills tableContent through the text working list; the byte
            // list is null.
            return ReadTable(table, library, member, "RT", tableContent, null);
        }

        /*
		 * ReadTableAsBinary - Read file member records as BINARY(2048)
		 */

        public string ReadTableAsBinary(string table, string library, string member, List<string> tableContent)
        {
            // Binary mode with a string list sends "RB" with a null byte list, so ReadTable
            // decodes each record with the session's LanguageEncoding.
            return ReadTable(table, library, member, "RB", tableContent, null);
        }

        /*
         * ReadTableAsBinary - Read file member records as BINARY(2048)
		 */

        public string ReadTableAsBinary(string table, string library, string member, List<byte[]> tableContent)
        {
            // Binary mode with raw bytes leaves the string list null, so ReadTable keeps each
            // record as a byte array.
            return ReadTable(table, library, member, "RB", null, tableContent);
        }

        /// <summary>
        /// This makes a single call with no paging. Both working lists are registered and cleared,
        /// the function is called once, and records are copied out only when both the function
        /// return code and the program return field equal "OK". The result lists are appended to,
        /// not cleared.
        /// </summary>
        private string ReadTable(string table, string library, string member, string action, List<string> tableContentString, List<byte[]> tableContentByte)
        {
            var function = m_OwnerSession.FunctionByIdentifier("LOSY012");

            // The action field holds "RT" or "RB" from the public wrappers.
            FieldDefinition vAction = m_OwnerSession.FieldDefinitionByIdentifier("LopnActn", FieldType.Alpha, false, 2, "", "", "", "", "", "", false, false);
            FieldDefinition vTable = m_OwnerSession.FieldDefinitionByIdentifier("LopnFFil", FieldType.Alpha, false, 10, "", "", "", "", "", "", false, false);
            // The library field uses the same "LopnLibl" identifier as the object list's library.
            FieldDefinition vLibrary = m_OwnerSession.FieldDefinitionByIdentifier("LopnLibl", FieldType.Alpha, false, 10, "", "", "", "", "", "", false, false);
            // The member name is 10 long and is passed as given, including an empty value.
            FieldDefinition vMember = m_OwnerSession.FieldDefinitionByIdentifier("LopnFMbr", FieldType.Alpha, false, 10, "", "", "", "", "", "", false, false);
            FieldDefinition vRC = m_OwnerSession.FieldDefinitionByIdentifier("LopnRetc", FieldType.Alpha, false, 2, "", "", "", "", "", "", false, false);

            StringField iAction = new StringField(vAction);
            StringField iTable = new StringField(vTable);
            StringField iLibrary = new StringField(vLibrary);
            StringField iMember = new StringField(vMember);
            StringField oRC = new StringField(vRC);

            // Any action other than "RT" takes the binary branch below.
            iAction.Value = action;
            iTable.Value = table;
            iLibrary.Value = library;
            iMember.Value = member;

            // The selectors go out in this order, and oRC is the only receive field.
            function.PassFields(new Field[] { iAction, iTable, iLibrary, iMember });
            function.ReceiveFields(new Field[] { oRC });

            // Text records are defined as Char 2048 and binary records as Binary 2048. Both lists
            // are set up whatever the action, but only one is read.
            FieldDefinition vText = m_OwnerSession.FieldDefinitionByIdentifier("LopnFTxt", FieldType.Char, true, 2048, "", "", "", "", "", "", false, false);
            FieldDefinition vBin = m_OwnerSession.FieldDefinitionByIdentifier("LopnFBin", FieldType.Binary, false, 2048, "", "", "", "", "", "", false, false);

            StringField oText = new StringField(vText);
            ByteField oBin = new ByteField(vBin);

            Field[] textList = new Field[] { oText };

            // The text list uses int.MaxValue as its size argument.
            WorkingList textWorkingList = function.WorkingList("TEXT_DATA", int.MaxValue, textList);
            // Both lists are cleared before the single call.
            textWorkingList.ClearList();

            Field[] binList = new Field[] { oBin };

            // The binary list also uses int.MaxValue as its size argument.
            WorkingList binWorkingList = function.WorkingList("BINR_DATA", int.MaxValue, binList);
            binWorkingList.ClearList();

            // This is the only call; there is no "more" loop for table reads.
            function.Call(true);

            // ReturnCode and Messages are copied before any record is read, so they are set even
            // when nothing is returned.
            m_ReturnCode = function.ReturnCode;
            m_Messages = function.Messages;

            // Records are read only when both codes equal "OK". For any other code, such as "NR",
            // the lists are left as they were and the program code is still returned.
            if (function.ReturnCode == ReturnCodeOkay && oRC.Value == ReturnCodeOkay)
            {
                // Text mode adds to tableContentString without a null check.
                if (action == "RT")
                {
                    if (textWorkingList.GetFirstRecord(textList))
                    {
                        while (true)
                        {
                            // Each text record becomes one string entry.
                            tableContentString.Add(oText.Value);

                            if (!textWorkingList.GetNextRecord(textList))
                                break;
                        }
                    }
                }
                else
                {
                    // Working with binary
                    if (tableContentByte != null)
                    {
                        // Get all bytes
                        if (binWorkingList.GetFirstRecord(binList))
                        {
                            while (true)
                            {
                                // Each binary record becomes one byte array entry.
                                tableContentByte.Add(oBin.Value);

                                if (!binWorkingList.GetNextRecord(binList))
                                    break;
                            }
                        }
                    }
                    else
                    {
                        // Convert bytes to string
                        if (binWorkingList.GetFirstRecord(binList))
                        {
                            while (true)
                            {
                                // Each binary record is decoded with the session's
                                // LanguageEncoding, and nothing is trimmed from the result.
                                tableContentString.Add(m_OwnerSession.LanguageEncoding.GetString(oBin.Value));

                                if (!binWorkingList.GetNextRecord(binList))
                                    break;
                            }
                        }
                    }
                }
            }

            // This returns the program field even when the function-level code was not "OK".
            return oRC.Value;
        }

        /*
		 * IBMiEmail - IBM i Create Email Objct
		 */

        public IBMiEmail IBMiEmail(string sendersDisplayName)
        {
            // Only the session and display name are passed; the strings and log are not.
            return new IBMiEmail(m_OwnerSession, sendersDisplayName);
        }

        /*
		 * IBMiEmail - IBM i Create Email Objct
		 */

        public IBMiEmail IBMiEmail(string sendersDisplayName, string sendersAddress)
        {
            // The sender's address is passed with the display name; ReturnCode and Messages are
            // not touched.
            return new IBMiEmail(m_OwnerSession, sendersDisplayName, sendersAddress);
        }

		/*
		 * GetObjectList - get library object list
         * Library - Library to be list
		 * Oject - List of objects
		*/

		public string GetObjectList(string library, List<IBMiObjectDetails> objects)
        {
            // This form uses "*ALL" as the object type.
            return GetObjectList(library, "*ALL", objects);
        }

		/// <summary>
		/// The method pages through OBJ_LIST using a request field that is both sent and received.
		/// It sends "OPEN" first and keeps calling while the function returns "MORE". Objects are
		/// appended to the caller's list, which is not cleared.
		/// </summary>
		public string GetObjectList(string library, string type, List<IBMiObjectDetails> objects)
        {
			// Each call builds its own function lookup and field objects.
			Function function = m_OwnerSession.FunctionByIdentifier("LOSY006");
			
            // The object name is filled per record and is 10 long.
            FieldDefinition vObject        = m_OwnerSession.FieldDefinitionByIdentifier("LopnObj", FieldType.Alpha, false, 10, "", "", "", "", "", "", false, false);
            FieldDefinition vLibrayName    = m_OwnerSession.FieldDefinitionByIdentifier("LopnLibl", FieldType.Alpha, false, 10, "", "", "", "", "", "", false, false);
            // The object type is 10 long and serves both as input selector and per-record value.
            FieldDefinition vObjectType    = m_OwnerSession.FieldDefinitionByIdentifier("LopnKType", FieldType.Alpha, false, 10, "", "", "", "", "", "", false, false);
            // The description field is 50 long and passes true as its third definition argument.
            FieldDefinition vObjectDetails = m_OwnerSession.FieldDefinitionByIdentifier("LopnKDesc", FieldType.Alpha, true, 50, "", "", "", "", "", "", false, false);
            // The request field is 10 long and drives the paging loop.
            FieldDefinition vRequest       = m_OwnerSession.FieldDefinitionByIdentifier("LopnRqst", FieldType.Alpha, false, 10, "", "", "", "", "", "", false, false);
			
			StringField oObject        = new StringField(vObject);
			StringField iLibrary       = new StringField(vLibrayName);
            StringField iObjectType    = new StringField(vObjectType);
			StringField oObjectDetails = new StringField(vObjectDetails);
			// vRqst is in both the pass and receive lists, so whatever the function returns
			// becomes the next call's request.
			StringField vRqst          = new StringField(vRequest);
			
			iLibrary.Value    = library;
            iObjectType.Value = type;
			// "OPEN" is sent only on the first call; later calls send whatever came back.
			vRqst.Value       = "OPEN";
			
			// The request goes first, then library and type.
			function.PassFields(new Field[] {vRqst, iLibrary, iObjectType});
			function.ReceiveFields(new Field[] {vRqst});
			
			// iLibrary and iObjectType are part of the record layout, so every record read
			// overwrites them. The next call therefore passes the library and type of the last
			// record read, and each record's library and type come from these same fields.
			Field[] list = new Field[] {oObject, iLibrary, iObjectType, oObjectDetails};
			
			// The list has 500 as its size argument and is not cleared before the first call.
			WorkingList wList = function.WorkingList("OBJ_LIST", 500, list);
			
            do
            {
                // Each pass calls with the current request value: "OPEN" first and the returned
                // value after that.
                function.Call(true);

                // An empty batch skips to the loop test.
                if (wList.GetFirstRecord(list))
                {

                    while (true)
                    {
                        // The local is a struct filled field by field, as in the spool list, and
                        // Add copies it into objects.
                        IBMiObjectDetails oObjectDetailsRecord;

                        oObjectDetailsRecord.name = oObject.Value;
                        // The library comes from the shared iLibrary field as filled by this
                        // record.
                        oObjectDetailsRecord.library = iLibrary.Value;
                        oObjectDetailsRecord.type = iObjectType.Value;
                        oObjectDetailsRecord.description = oObjectDetails.Value;

                        // Entries are appended in the order the working list returns them.
                        objects.Add(oObjectDetailsRecord);

                        if (!wList.GetNextRecord(list))
                            break;
                    }
                }
            } while (vRqst.Value == "MORE");

            // The return code and messages come only from the last call in the loop.
            m_ReturnCode = function.ReturnCode;
			m_Messages   = function.Messages;

            // The result is the last request value received, which is any value other than "MORE".
            // It is not the LopnRetc field that the other methods return.
            return vRqst.Value;
        }
	}
}
