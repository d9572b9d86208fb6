using System;
using System.Collections.Generic;

namespace LorvaVel
{
	/// <summary>
	/// Class that represent the 'Entity Model' like an object oriented interface.
	/// </summary>
	internal class IBMi
	{
		public const string ReturnCodeOkay = "OK";
		public const string ReturnCodeError = "ER";
		public const string ReturnCodeNoRecord = "NR";

		private Session m_OwnerSession;
		private List<StatusMessage> m_Messages;
		private string m_ReturnCode;
		private MultilingualString m_Strings;
		private Logger m_Log;

		internal IBMi(Session session, MultilingualString strings, Logger log)
		{
			m_OwnerSession = session;
			m_Strings = strings;
			m_Log = log;
		}

		public string ReturnCode { get { return m_ReturnCode; } }

		public List<StatusMessage> Messages { get { return m_Messages; } }

		#region Execute IBMiCommand

		///<summary>Execute an IBMiCommand</summary>
		public string ExecuteCommand(string command)
		{
			 Function lopn_command = m_OwnerSession.FunctionByIdentifier("LOSY005");
			 FieldDefinition field_LopnCCmd = m_OwnerSession.FieldDefinitionByIdentifier("LopnCCmd", FieldType.Alpha, false, 256, "", "", "", "", "", "", false, false);
			 FieldDefinition field_LopnCLen = m_OwnerSession.FieldDefinitionByIdentifier("LopnCLen", FieldType.Packed, 15, 5, "", "", "", "", "", ' ', "", "0", false);
			 FieldDefinition field_LopnRetc = m_OwnerSession.FieldDefinitionByIdentifier("LopnRetc", FieldType.Alpha, false, 2, "", "", "", "", "", "", false, false);

			 // String length: 256
			 StringField sf_LopnCCmd = new StringField(field_LopnCCmd);
			 // Digits left 15 right 5
			 IntegerField if_LopnCLen = new IntegerField(field_LopnCLen);
			 // String length: 2
			 StringField sf_LopnRetc = new StringField(field_LopnRetc);
			 sf_LopnCCmd.Value = command;
			 if_LopnCLen.Value = command.Length;

			 lopn_command.PassFields(new Field[] { sf_LopnCCmd, if_LopnCLen });
			 lopn_command.ReceiveFields(new Field[] { sf_LopnRetc });
			 lopn_command.Call(true);
			 m_ReturnCode = lopn_command.ReturnCode;
			 m_Messages = lopn_command.Messages;
			 return sf_LopnRetc.Value;
		}

		#endregion

		#region SendToDataQueue

		///<summary>Sends data to a data queue, padded to the given length</summary>
		public string SendToDataQueue(string name, short length, string data)
		{
			 Function lopn_packager_comm = m_OwnerSession.FunctionByIdentifier("LOSY018");
			 FieldDefinition field_LopnActn = m_OwnerSession.FieldDefinitionByIdentifier("LopnActn", FieldType.Alpha, false, 2, "", "", "", "", "", "", false, false);
			 FieldDefinition field_LopnHNme = m_OwnerSession.FieldDefinitionByIdentifier("LopnHNme", FieldType.Alpha, false, 10, "", "", "", "", "", "", false, false);
			 FieldDefinition field_LopnHLen = m_OwnerSession.FieldDefinitionByIdentifier("LopnHLen", FieldType.Packed, 3, 0, "", "", "", "", "", ' ', "", "0", false);
			 FieldDefinition field_LopnHDat = m_OwnerSession.FieldDefinitionByIdentifier("LopnHDat", FieldType.Alpha, false, 256, "", "", "", "", "", "", false, false);
			 FieldDefinition field_LopnRetc = m_OwnerSession.FieldDefinitionByIdentifier("LopnRetc", FieldType.Alpha, false, 2, "", "", "", "", "", "", false, false);

			 // String length: 2
			 StringField sf_LopnActn = new StringField(field_LopnActn);
			 // String length: 10
			 StringField sf_LopnHNme = new StringField(field_LopnHNme);
			 // Digits left 3 right 0
			 IntegerField if_LopnHLen = new IntegerField(field_LopnHLen);
			 // String length: 256
			 StringField sf_LopnHDat = new StringField(field_LopnHDat);
			 // String length: 2
			 StringField sf_LopnRetc = new StringField(field_LopnRetc);
			 //===Pass Field assignments from program level========
			 sf_LopnActn.Value = "SQ";
			 sf_LopnHNme.Value = name;
			 if_LopnHLen.Value = length;
			 sf_LopnHDat.Value = data.PadRight(length);

			 //===Call the function with its fields=================
			 lopn_packager_comm.PassFields(new Field[] { sf_LopnActn, sf_LopnHNme, if_LopnHLen, sf_LopnHDat});
			 lopn_packager_comm.ReceiveFields(new Field[] { sf_LopnRetc });
			 lopn_packager_comm.Call(true);
			 m_ReturnCode = lopn_packager_comm.ReturnCode;
			 m_Messages = lopn_packager_comm.Messages;
			 return sf_LopnRetc.Value;
		}

		#endregion

		#region ReceiveFromDataQueue

		///<summary>Receives data from a data queue, waiting up to the given time</summary>
		public string ReceiveFromDataQueue(string name, short length, int wait, out string data)
		{
			 Function lopn_packager_comm = m_OwnerSession.FunctionByIdentifier("LOSY018");
			 FieldDefinition field_LopnActn = m_OwnerSession.FieldDefinitionByIdentifier("LopnActn", FieldType.Alpha, false, 2, "", "", "", "", "", "", false, false);
			 FieldDefinition field_LopnHNme = m_OwnerSession.FieldDefinitionByIdentifier("LopnHNme", FieldType.Alpha, false, 10, "", "", "", "", "", "", false, false);
			 FieldDefinition field_LopnHLen = m_OwnerSession.FieldDefinitionByIdentifier("LopnHLen", FieldType.Packed, 3, 0, "", "", "", "", "", ' ', "", "0", false);
			 FieldDefinition field_LopnHDat = m_OwnerSession.FieldDefinitionByIdentifier("LopnHDat", FieldType.Alpha, false, 256, "", "", "", "", "", "", false, false);
			 FieldDefinition field_LopnHWat = m_OwnerSession.FieldDefinitionByIdentifier("LopnHWat", FieldType.Packed, 5, 0, "", "", "", "", "", ' ', "", "0", false);
			 FieldDefinition field_LopnRetc = m_OwnerSession.FieldDefinitionByIdentifier("LopnRetc", FieldType.Alpha, false, 2, "", "", "", "", "", "", false, false);

			 // String length: 2
			 StringField sf_LopnActn = new StringField(field_LopnActn);
			 // String length: 10
			 StringField sf_LopnHNme = new StringField(field_LopnHNme);
			 // Digits left 3 right 0
			 IntegerField if_LopnHLen = new IntegerField(field_LopnHLen);
			 // String length: 256
			 StringField sf_LopnHDat = new StringField(field_LopnHDat);
			 // Digits left 5 right 0
			 IntegerField if_LopnHWat = new IntegerField(field_LopnHWat);
			 // String length: 2
			 StringField sf_LopnRetc = new StringField(field_LopnRetc);
			 //===Pass Field assignments from program level========
			 sf_LopnActn.Value = "RQ";
			 sf_LopnHNme.Value = name;
			 if_LopnHLen.Value = length;
			 if_LopnHWat.Value = wait;

			 //===Call the function with its fields=================
			 lopn_packager_comm.PassFields(new Field[] { sf_LopnActn, sf_LopnHNme, if_LopnHWat, if_LopnHLen});
			 lopn_packager_comm.ReceiveFields(new Field[] { sf_LopnHDat, sf_LopnRetc });
			 lopn_packager_comm.Call(true);
			 if(sf_LopnRetc.Value == ReturnCodeOkay)
			 {
				  data = (string)(sf_LopnHDat.Value);
			 }
			 else
			 {
				  data = "";
			 }
			 m_ReturnCode = lopn_packager_comm.ReturnCode;
			 m_Messages = lopn_packager_comm.Messages;
			 return sf_LopnRetc.Value;
		}

		#endregion

		#region IBMiDataAreaChar factories

		///<summary>Create an instance of the char data area using *LIBL as the default library.</summary>
		public IBMiDataAreaChar IBMiDataAreaChar(string name)
		{
			 return new IBMiDataAreaChar(m_OwnerSession, name, "*LIBL");
		}

		///<summary>Create an instance of the char data area.</summary>
		public IBMiDataAreaChar IBMiDataAreaChar(string name, string library)
		{
			 return new IBMiDataAreaChar(m_OwnerSession, name, library);
		}

		#endregion

		#region IBMiDataAreaNumeric factories

		///<summary>Create an instance of the numeric data area using *LIBL as the default library.</summary>
		public IBMiDataAreaNumeric IBMiDataAreaNumeric(string name)
		{
			 return new IBMiDataAreaNumeric(m_OwnerSession, name, "*LIBL");
		}

		///<summary>Create an instance of the numeric data area.</summary>
		public IBMiDataAreaNumeric IBMiDataAreaNumeric(string name, string library)
		{
			 return new IBMiDataAreaNumeric(m_OwnerSession, name, library);
		}

		#endregion

		#region MakeSpoolFileListFor

		///<summary>Makes the list of spool files for a user. Adds to passed in list</summary>
		public string MakeSpoolFileListForUser(string user, List<IBMiSpoolFile> spoolFiles)
		{
			 return MakeSpoolFileList("US", user, "", "", spoolFiles);
		}

		///<summary>Makes the list of spool files for an output queue without library. Adds to passed in list</summary>
		public string MakeSpoolFileListForQueue(string queue, List<IBMiSpoolFile> spoolFiles)
		{
			 return MakeSpoolFileList("QU", "", queue, "*LIBL", spoolFiles);
		}

		///<summary>Makes the list of spool files for an output queue with library. Adds to passed in list</summary>
		public string MakeSpoolFileListForQueue(string queue, string library, List<IBMiSpoolFile> spoolFiles)
		{
			 return MakeSpoolFileList("QU", "", queue, library, spoolFiles);
		}

		///<summary>Helper method to make the spool file list</summary>
		private string MakeSpoolFileList(string action, string user, string queue, string library, List<IBMiSpoolFile> spoolFiles)
		{
			 Function lopn_splf = m_OwnerSession.FunctionByIdentifier("LOSY007");
			 FieldDefinition field_LopnActn = m_OwnerSession.FieldDefinitionByIdentifier("LopnActn", FieldType.Alpha, false, 2, "", "", "", "", "", "", false, false);
			 FieldDefinition field_LopnGUsr = m_OwnerSession.FieldDefinitionByIdentifier("LopnGUsr", FieldType.Alpha, false, 10, "", "", "", "", "", "", false, false);
			 FieldDefinition field_LopnGQue = m_OwnerSession.FieldDefinitionByIdentifier("LopnGQue", FieldType.Alpha, false, 10, "", "", "", "", "", "", false, false);
			 FieldDefinition field_LopnGLib = m_OwnerSession.FieldDefinitionByIdentifier("LopnGLib", FieldType.Alpha, false, 10, "", "", "", "", "", "", false, false);
			 FieldDefinition field_LopnRetc = m_OwnerSession.FieldDefinitionByIdentifier("LopnRetc", FieldType.Alpha, false, 2, "", "", "", "", "", "", false, false);
			 FieldDefinition field_LopnGNam = m_OwnerSession.FieldDefinitionByIdentifier("LopnGNam", FieldType.Alpha, false, 10, "", "", "", "", "", "", false, false);
			 FieldDefinition field_LopnGJob = m_OwnerSession.FieldDefinitionByIdentifier("LopnGJob", FieldType.Alpha, false, 10, "", "", "", "", "", "", false, false);
			 FieldDefinition field_LopnGJNo = m_OwnerSession.FieldDefinitionByIdentifier("LopnGJNo", FieldType.Alpha, false, 6, "", "", "", "", "", "", false, false);
			 FieldDefinition field_LopnGSNo = m_OwnerSession.FieldDefinitionByIdentifier("LopnGSNo", FieldType.Alpha, false, 4, "", "", "", "", "", "", false, false);
			 FieldDefinition field_LopnGTPg = m_OwnerSession.FieldDefinitionByIdentifier("LopnGTPg", FieldType.Packed, 7, 0, "", "", "", "", "", ' ', "", "0", false);
			 FieldDefinition field_LopnGCPg = m_OwnerSession.FieldDefinitionByIdentifier("LopnGCPg", FieldType.Packed, 7, 0, "", "", "", "", "", ' ', "", "0", false);
			 FieldDefinition field_LopnGLPr = m_OwnerSession.FieldDefinitionByIdentifier("LopnGLPr", FieldType.Packed, 7, 0, "", "", "", "", "", ' ', "", "0", false);
			 FieldDefinition field_LopnGUDt = m_OwnerSession.FieldDefinitionByIdentifier("LopnGUDt", FieldType.Alpha, false, 10, "", "", "", "", "", "", false, false);
			 FieldDefinition field_LopnGSts = m_OwnerSession.FieldDefinitionByIdentifier("LopnGSts", FieldType.Alpha, false, 10, "", "", "", "", "", "", false, false);
			 FieldDefinition field_LopnGFrm = m_OwnerSession.FieldDefinitionByIdentifier("LopnGFrm", FieldType.Alpha, false, 10, "", "", "", "", "", "", false, false);
			 FieldDefinition field_LopnGPty = m_OwnerSession.FieldDefinitionByIdentifier("LopnGPty", FieldType.Alpha, false, 2, "", "", "", "", "", "", false, false);

			 // String length: 2
			 StringField sf_LopnActn = new StringField(field_LopnActn);
			 // String length: 10
			 StringField sf_LopnGUsr = new StringField(field_LopnGUsr);
			 // String length: 10
			 StringField sf_LopnGQue = new StringField(field_LopnGQue);
			 // String length: 10
			 StringField sf_LopnGLib = new StringField(field_LopnGLib);
			 // String length: 2
			 StringField sf_LopnRetc = new StringField(field_LopnRetc);

			 //===Pass Field assignments from program level========
			 sf_LopnActn.Value = action;
			 sf_LopnGUsr.Value = user;
			 sf_LopnGQue.Value = queue;
			 sf_LopnGLib.Value = library;
			 //===Call the function with its fields=================
			 lopn_splf.PassFields(new Field[] { sf_LopnActn, sf_LopnGUsr, sf_LopnGQue, sf_LopnGLib});
			 lopn_splf.ReceiveFields(new Field[] { sf_LopnRetc });

			 //===Worklist arguments for function=================
			 Field[] list_details_fields = new Field[]
			 {
				  // String length: 10
				  new StringField(field_LopnGNam), // String length: 10
				  new StringField(field_LopnGJob), // String length: 10
				  new StringField(field_LopnGUsr), // String length: 6
				  new StringField(field_LopnGJNo), // String length: 4
				  new StringField(field_LopnGSNo), // Digits left 7 right 0
				  new IntegerField(field_LopnGTPg), // Digits left 7 right 0
				  new IntegerField(field_LopnGCPg), // Digits left 7 right 0
				  new IntegerField(field_LopnGLPr), // String length: 10
				  new StringField(field_LopnGQue), // String length: 10
				  new StringField(field_LopnGLib), // String length: 10
				  new StringField(field_LopnGUDt), // String length: 10
				  new StringField(field_LopnGSts), // String length: 10
				  new StringField(field_LopnGFrm), // String length: 2
				  new StringField(field_LopnGPty)
			 };
			 WorkingList details_list = lopn_splf.WorkingList("DETAILS", 500, list_details_fields);

			 do
			 {
				  lopn_splf.Call(true);

				  //===Step through each element of list========
				  bool details_content_flag = details_list.GetFirstRecord(list_details_fields);
				  while(details_content_flag)
				  {
						IBMiSpoolFile listElement;

						listElement.name = ((StringField)(list_details_fields[0])).Value;
						listElement.jobName = ((StringField)(list_details_fields[1])).Value;
						listElement.user = ((StringField)(list_details_fields[2])).Value;
						listElement.jobNumber = int.Parse(((StringField)(list_details_fields[3])).Value);
						listElement.number = int.Parse(((StringField)(list_details_fields[4])).Value);
						listElement.totalPages = (int)((IntegerField)(list_details_fields[5])).Value;
						listElement.currentPage = (int)((IntegerField)(list_details_fields[6])).Value;
						listElement.copiesLeftToPrint = (int)((IntegerField)(list_details_fields[7])).Value;
						listElement.queue = ((StringField)(list_details_fields[8])).Value;
						listElement.library = ((StringField)(list_details_fields[9])).Value;
						listElement.userData = ((StringField)(list_details_fields[10])).Value;
						listElement.status = ((StringField)(list_details_fields[11])).Value;
						listElement.formType = ((StringField)(list_details_fields[12])).Value;
						listElement.priority = ((StringField)(list_details_fields[13])).Value;
						spoolFiles.Add(listElement);

						details_content_flag = details_list.GetNextRecord(list_details_fields);
				  }
				  sf_LopnActn.Value = "MR";
			 }while(sf_LopnRetc.Value == "MR");
			 m_ReturnCode = lopn_splf.ReturnCode;
			 m_Messages = lopn_splf.Messages;
			 return sf_LopnRetc.Value;
		}

		#endregion

		#region GetLastSpoolFile

		///<summary>Adds to passed in list</summary>
		public string GetLastSpoolFile(string name, List<string> lines)
		{
			 return GetLastSpoolFile(name, IBMiSpoolFilePrintControlCharacter.None, lines);
		}

		///<summary>Adds to passed in list. If formatOption is Ascii it is assumed the spool file is in ASCII format and contains control characters</summary>
		public string GetLastSpoolFile(string name, IBMiSpoolFilePrintControlCharacter formatOption, List<string> lines)
		{
			 Function lopn_splf = m_OwnerSession.FunctionByIdentifier("LOSY008");
			 FieldDefinition field_LopnActn = m_OwnerSession.FieldDefinitionByIdentifier("LopnActn", FieldType.Alpha, false, 2, "", "", "", "", "", "", false, false);
			 FieldDefinition field_LopnGNme = m_OwnerSession.FieldDefinitionByIdentifier("LopnGNme", FieldType.Alpha, false, 10, "", "", "", "", "", "", false, false);
			 FieldDefinition field_LopnGOpt = m_OwnerSession.FieldDefinitionByIdentifier("LopnGOpt", FieldType.Alpha, true, 1, "", "", "", "", "", "", false, false);
			 FieldDefinition field_LopnGCon = m_OwnerSession.FieldDefinitionByIdentifier("LopnGCon", FieldType.Alpha, true, 135, "", "", "", "", "", "", false, false);
			 FieldDefinition field_LopnGMor = m_OwnerSession.FieldDefinitionByIdentifier("LopnGMor", FieldType.Alpha, false, 1, "", "", "", "", "", "", false, false);
			 FieldDefinition field_LopnRetc = m_OwnerSession.FieldDefinitionByIdentifier("LopnRetc", FieldType.Alpha, false, 2, "", "", "", "", "", "", false, false);

			 // String length: 2
			 StringField sf_LopnActn = new StringField(field_LopnActn);
			 // String length: 10
			 StringField sf_LopnGNme = new StringField(field_LopnGNme);
			 // List1
			 StringField sf_LopnGOpt = new StringField(field_LopnGOpt);
			 // List1
			 StringField sf_LopnGCon = new StringField(field_LopnGCon);
			 // String length: 1
			 StringField sf_LopnGMor = new StringField(field_LopnGMor);
			 // String length: 2
			 StringField sf_LopnRetc = new StringField(field_LopnRetc);

			 // *CHAR|135
			 //===Pass Field assignments from program level========
			 sf_LopnActn.Value = "GL";
			 sf_LopnGNme.Value = name;
			 sf_LopnGOpt.Value = ((char)formatOption).ToString();
			 sf_LopnGMor.Value = "N";

			 //===Call the function with its fields=================
			 lopn_splf.PassFields(new Field[] { sf_LopnActn, sf_LopnGNme, sf_LopnGOpt, sf_LopnGMor});
			 lopn_splf.ReceiveFields(new Field[] { sf_LopnRetc });

			 //===Worklist arguments for function=================
			 Field[] list_list1_fields = new Field[]
			 {
				  // List1
				  sf_LopnGCon
			 };
			 WorkingList list1_list = lopn_splf.WorkingList("LOPNLIST1", 9999, list_list1_fields);
			 // clear the list first as the entire spool file may not be fetched
			 list1_list.ClearList();

			 lines.Clear();
			 do
			 {
				  lopn_splf.Call(true);

				  //===Step through each element of list========
				  bool list1_content_flag = list1_list.GetFirstRecord(list_list1_fields);
				  while(list1_content_flag)
				  {
						lines.Add(sf_LopnGCon.Value);

						list1_content_flag = list1_list.GetNextRecord(list_list1_fields);
				  }
				  sf_LopnGMor.Value = "Y";
			 }while(sf_LopnRetc.Value == "MR");
			 m_ReturnCode = lopn_splf.ReturnCode;
			 m_Messages = lopn_splf.Messages;
			 return sf_LopnRetc.Value;
		}

		#endregion

		#region GetSpoolFile

		///<summary>Adds to passed in list</summary>
		public string GetSpoolFile(string name, string jobName, string jobUserName, int jobNumber, int number, List<string> lines)
		{
			 return GetSpoolFile(name, jobName, jobUserName, jobNumber, number, IBMiSpoolFilePrintControlCharacter.None, lines);
		}

		///<summary>Adds to passed in list. If formatOption is Ascii it is assumed the spool file is in ASCII format and contains control characters</summary>
		public string GetSpoolFile(string name, string jobName, string jobUserName, int jobNumber, int number, IBMiSpoolFilePrintControlCharacter formatOption, List<string> lines)
		{
			 Function lopn_splf = m_OwnerSession.FunctionByIdentifier("LOSY008");
			 FieldDefinition field_LopnActn = m_OwnerSession.FieldDefinitionByIdentifier("LopnActn", FieldType.Alpha, false, 2, "", "", "", "", "", "", false, false);
			 FieldDefinition field_LopnGNme = m_OwnerSession.FieldDefinitionByIdentifier("LopnGNme", FieldType.Alpha, false, 10, "", "", "", "", "", "", false, false);
			 FieldDefinition field_LopnGUsr = m_OwnerSession.FieldDefinitionByIdentifier("LopnGUsr", FieldType.Alpha, false, 10, "", "", "", "", "", "", false, false);
			 FieldDefinition field_LopnJob = m_OwnerSession.FieldDefinitionByIdentifier("LopnJob", FieldType.Alpha, false, 10, "", "", "", "", "", "", false, false);
			 FieldDefinition field_LopnGJNo = m_OwnerSession.FieldDefinitionByIdentifier("LopnGJNo", FieldType.Alpha, false, 6, "", "", "", "", "", "", false, false);
			 FieldDefinition field_LopnGSNo = m_OwnerSession.FieldDefinitionByIdentifier("LopnGSNo", FieldType.Alpha, false, 4, "", "", "", "", "", "", false, false);
			 FieldDefinition field_LopnGOpt = m_OwnerSession.FieldDefinitionByIdentifier("LopnGOpt", FieldType.Alpha, true, 1, "", "", "", "", "", "", false, false);
			 FieldDefinition field_LopnGCon = m_OwnerSession.FieldDefinitionByIdentifier("LopnGCon", FieldType.Alpha, true, 135, "", "", "", "", "", "", false, false);
			 FieldDefinition field_LopnGMor = m_OwnerSession.FieldDefinitionByIdentifier("LopnGMor", FieldType.Alpha, false, 1, "", "", "", "", "", "", false, false);
			 FieldDefinition field_LopnRetc = m_OwnerSession.FieldDefinitionByIdentifier("LopnRetc", FieldType.Alpha, false, 2, "", "", "", "", "", "", false, false);

			 // String length: 2
			 StringField sf_LopnActn = new StringField(field_LopnActn);
			 // String length: 10
			 StringField sf_LopnGNme = new StringField(field_LopnGNme);
			 // String length: 10
			 StringField sf_LopnGUsr = new StringField(field_LopnGUsr);
			 // String length: 10
			 StringField sf_LopnJob = new StringField(field_LopnJob);
			 // String length: 6
			 StringField sf_LopnGJNo = new StringField(field_LopnGJNo);
			 // String length: 4
			 StringField sf_LopnGSNo = new StringField(field_LopnGSNo);
			 // List1
			 StringField sf_LopnGOpt = new StringField(field_LopnGOpt);
			 // List1
			 StringField sf_LopnGCon = new StringField(field_LopnGCon);
			 // String length: 1
			 StringField sf_LopnGMor = new StringField(field_LopnGMor);
			 // String length: 2
			 StringField sf_LopnRetc = new StringField(field_LopnRetc);

			 // *CHAR|135
			 //===Pass Field assignments from program level========
			 sf_LopnActn.Value = "GF";
			 sf_LopnGNme.Value = name;
			 sf_LopnGUsr.Value = jobUserName;
			 sf_LopnJob.Value = jobName;
			 sf_LopnGJNo.Value = jobNumber.ToString("000000");
			 sf_LopnGSNo.Value = number.ToString();
			 sf_LopnGOpt.Value = ((char)formatOption).ToString();
			 sf_LopnGMor.Value = "N";

			 //===Call the function with its fields=================
			 lopn_splf.PassFields(new Field[] { sf_LopnActn, sf_LopnGNme, sf_LopnGUsr, sf_LopnJob, sf_LopnGJNo, sf_LopnGSNo, sf_LopnGOpt, sf_LopnGMor});
			 lopn_splf.ReceiveFields(new Field[] { sf_LopnRetc });

			 //===Worklist arguments for function=================
			 Field[] list_list1_fields = new Field[]
			 {
				  // List1
				  sf_LopnGCon
			 };
			 WorkingList list1_list = lopn_splf.WorkingList("LOPNLIST1", 9999, list_list1_fields);
			 // clear the list first as the entire spool file may not be fetched
			 list1_list.ClearList();

			 do
			 {
				  lopn_splf.Call(true);

				  //===Step through each element of list========
				  bool list1_content_flag = list1_list.GetFirstRecord(list_list1_fields);
				  while(list1_content_flag)
				  {
						lines.Add(sf_LopnGCon.Value);

						list1_content_flag = list1_list.GetNextRecord(list_list1_fields);
				  }
				  sf_LopnGMor.Value = "Y";
			 }
			 while(sf_LopnRetc.Value == "MR");
			 m_ReturnCode = lopn_splf.ReturnCode;
			 m_Messages = lopn_splf.Messages;
			 return sf_LopnRetc.Value;
		}

		#endregion

		#region IBMi3GLCall

		///<summary>Make a call to a 3GL program with the parameters passed as arrays of types, directions and values.
		/// Output values are written back into the values array.</summary>
		internal string IBMi3GLCall(string programName, IBMi3GLCallTypes[] types, IBMiParameterDirection[] directions, object[] values)
		{
			 short numberOfFields = (short)types.Length;
			 IBMi3GLCall call = new IBMi3GLCall(numberOfFields, m_OwnerSession, m_Strings, m_Log);
			 System.IFormatProvider formatProvider = System.Threading.Thread.CurrentThread.CurrentCulture;
			 for(int fieldIndex = 0; fieldIndex < numberOfFields; fieldIndex++)
			 {
				  // convert the input to a string for now
				  object value = values[fieldIndex];
				  string stringValue = null;
				  if(value is string)
				  {
						stringValue = (string)value;
				  }
				  else if(value is int)
				  {
						int valueInt = (int)value;
						stringValue = valueInt.ToString(formatProvider);
				  }
				  else if(value is long)
				  {
						long valueLong = (long)value;
						stringValue = valueLong.ToString(formatProvider);
				  }
				  else if(value is double)
				  {
						double valueDbl = (double)value;
						stringValue = valueDbl.ToString(formatProvider);
				  }
				  else if(value is decimal)
				  {
						decimal valueDec = (decimal)value;
						stringValue = valueDec.ToString(formatProvider);
				  }

				  call.AddField((short)(fieldIndex + 1), types[fieldIndex], directions[fieldIndex], stringValue);
			 }

			 string returnCode = call.Call(programName);
			 m_ReturnCode = call.ReturnCode;
			 m_Messages = call.Messages;
			 for(int fieldIndex = 0; fieldIndex < numberOfFields; fieldIndex++)
			 {
				  if(directions[fieldIndex] == IBMiParameterDirection.OutputOnly || directions[fieldIndex] == IBMiParameterDirection.InputAndOutput)
				  {
						// convert back from string
						string outputString = call.GetFieldValue((short)(fieldIndex + 1), types[fieldIndex]);
						object value = values[fieldIndex];
						if(value is string)
						{
							 value = outputString;
						}
						else if(value is int)
						{
							 value = int.Parse(outputString, formatProvider);
						}
						else if(value is long)
						{
							 value = long.Parse(outputString, formatProvider);
						}
						else if(value is double)
						{
							 value = double.Parse(outputString, formatProvider);
						}
						else if(value is decimal)
						{
							 value = decimal.Parse(outputString, formatProvider);
						}
						else
						{
							 value = null;
						}
						values[fieldIndex] = value;
				  }
			 }

			 return returnCode;
		}

		///<summary>Make a call to a 3GL program that takes no parameters. As an example this method can call C language function.
		/// Some changes will need to be made on the IBM i before this call will work, check the guide for more information.</summary>
		public string IBMi3GLCall(string programName)
		{
			 IBMi3GLCall call = new IBMi3GLCall(1, m_OwnerSession, m_Strings, m_Log);
			 string returnCode = call.Call(programName);
			 m_ReturnCode = call.ReturnCode;
			 m_Messages = call.Messages;

			 return returnCode;
		}

		///<summary>Make a call to a 3GL program that takes one parameter. As an example this method can call C language function.
		/// Some changes will need to be made on the IBM i before this call will work, check the guide for more information</summary>
		public string IBMi3GLCall(string programName, IBMi3GLCallTypes type1, IBMiParameterDirection direction1, ref string value1)
		{
			 IBMi3GLCall call = new IBMi3GLCall(1, m_OwnerSession, m_Strings, m_Log);
			 call.AddField(1, type1, direction1, value1);

			 string returnCode = call.Call(programName);
			 m_ReturnCode = call.ReturnCode;
			 m_Messages = call.Messages;
			 if(direction1 == IBMiParameterDirection.OutputOnly || direction1 == IBMiParameterDirection.InputAndOutput)
			 {
				  value1 = call.GetFieldValue(1, type1);
			 }

			 return returnCode;
		}

		///<summary>Make a call to a 3GL program that takes two parameters. As an example this method can call C language function.
		/// Some changes will need to be made on the IBM i before this call will work, check the guide for more information</summary>
		public string IBMi3GLCall(string programName, IBMi3GLCallTypes type1, IBMiParameterDirection direction1, ref string value1, IBMi3GLCallTypes type2, IBMiParameterDirection direction2, ref string value2)
		{
			 IBMi3GLCall call = new IBMi3GLCall(2, m_OwnerSession, m_Strings, m_Log);
			 call.AddField(1, type1, direction1, value1);
			 call.AddField(2, type2, direction2, value2);

			 string returnCode = call.Call(programName);
			 m_ReturnCode = call.ReturnCode;
			 m_Messages = call.Messages;
			 if(direction1 == IBMiParameterDirection.OutputOnly || direction1 == IBMiParameterDirection.InputAndOutput)
			 {
				  value1 = call.GetFieldValue(1, type1);
			 }
			 if(direction2 == IBMiParameterDirection.OutputOnly || direction2 == IBMiParameterDirection.InputAndOutput)
			 {
				  value2 = call.GetFieldValue(2, type2);
			 }

			 return returnCode;
		}

		///<summary>Make a call to a 3GL program that takes three parameters. As an example this method can call C language function.
		/// Some changes will need to be made on the IBM i before this call will work, check the guide for more information</summary>
		public string IBMi3GLCall(string programName, IBMi3GLCallTypes type1, IBMiParameterDirection direction1, ref string value1, IBMi3GLCallTypes type2, IBMiParameterDirection direction2, ref string value2, IBMi3GLCallTypes type3, IBMiParameterDirection direction3, ref string value3)
		{
			 IBMi3GLCall call = new IBMi3GLCall(3, m_OwnerSession, m_Strings, m_Log);
			 call.AddField(1, type1, direction1, value1);
			 call.AddField(2, type2, direction2, value2);
			 call.AddField(3, type3, direction3, value3);

			 string returnCode = call.Call(programName);
			 m_ReturnCode = call.ReturnCode;
			 m_Messages = call.Messages;
			 if(direction1 == IBMiParameterDirection.OutputOnly || direction1 == IBMiParameterDirection.InputAndOutput)
			 {
				  value1 = call.GetFieldValue(1, type1);
			 }
			 if(direction2 == IBMiParameterDirection.OutputOnly || direction2 == IBMiParameterDirection.InputAndOutput)
			 {
				  value2 = call.GetFieldValue(2, type2);
			 }
			 if(direction3 == IBMiParameterDirection.OutputOnly || direction3 == IBMiParameterDirection.InputAndOutput)
			 {
				  value3 = call.GetFieldValue(3, type3);
			 }

			 return returnCode;
		}

		///<summary>Make a call to a 3GL program that takes four parameters. As an example this method can call C language function.
		/// Some changes will need to be made on the IBM i before this call will work, check the guide for more information</summary>
		public string IBMi3GLCall(string programName, IBMi3GLCallTypes type1, IBMiParameterDirection direction1, ref string value1, IBMi3GLCallTypes type2, IBMiParameterDirection direction2, ref string value2, IBMi3GLCallTypes type3, IBMiParameterDirection direction3, ref string value3, IBMi3GLCallTypes type4, IBMiParameterDirection direction4, ref string value4)
		{
			 IBMi3GLCall call = new IBMi3GLCall(4, m_OwnerSession, m_Strings, m_Log);
			 call.AddField(1, type1, direction1, value1);
			 call.AddField(2, type2, direction2, value2);
			 call.AddField(3, type3, direction3, value3);
			 call.AddField(4, type4, direction4, value4);

			 string returnCode = call.Call(programName);
			 m_ReturnCode = call.ReturnCode;
			 m_Messages = call.Messages;
			 if(direction1 == IBMiParameterDirection.OutputOnly || direction1 == IBMiParameterDirection.InputAndOutput)
			 {
				  value1 = call.GetFieldValue(1, type1);
			 }
			 if(direction2 == IBMiParameterDirection.OutputOnly || direction2 == IBMiParameterDirection.InputAndOutput)
			 {
				  value2 = call.GetFieldValue(2, type2);
			 }
			 if(direction3 == IBMiParameterDirection.OutputOnly || direction3 == IBMiParameterDirection.InputAndOutput)
			 {
				  value3 = call.GetFieldValue(3, type3);
			 }
			 if(direction4 == IBMiParameterDirection.OutputOnly || direction4 == IBMiParameterDirection.InputAndOutput)
			 {
				  value4 = call.GetFieldValue(4, type4);
			 }

			 return returnCode;
		}

		///<summary>Make a call to a 3GL program that takes five parameters. As an example this method can call C language function.
		/// Some changes will need to be made on the IBM i before this call will work, check the guide for more information</summary>
		public string IBMi3GLCall(string programName, IBMi3GLCallTypes type1, IBMiParameterDirection direction1, ref string value1, IBMi3GLCallTypes type2, IBMiParameterDirection direction2, ref string value2, IBMi3GLCallTypes type3, IBMiParameterDirection direction3, ref string value3, IBMi3GLCallTypes type4, IBMiParameterDirection direction4, ref string value4, IBMi3GLCallTypes type5, IBMiParameterDirection direction5, ref string value5)
		{
			 IBMi3GLCall call = new IBMi3GLCall(5, m_OwnerSession, m_Strings, m_Log);
			 call.AddField(1, type1, direction1, value1);
			 call.AddField(2, type2, direction2, value2);
			 call.AddField(3, type3, direction3, value3);
			 call.AddField(4, type4, direction4, value4);
			 call.AddField(5, type5, direction5, value5);

			 string returnCode = call.Call(programName);
			 m_ReturnCode = call.ReturnCode;
			 m_Messages = call.Messages;
			 if(direction1 == IBMiParameterDirection.OutputOnly || direction1 == IBMiParameterDirection.InputAndOutput)
			 {
				  value1 = call.GetFieldValue(1, type1);
			 }
			 if(direction2 == IBMiParameterDirection.OutputOnly || direction2 == IBMiParameterDirection.InputAndOutput)
			 {
				  value2 = call.GetFieldValue(2, type2);
			 }
			 if(direction3 == IBMiParameterDirection.OutputOnly || direction3 == IBMiParameterDirection.InputAndOutput)
			 {
				  value3 = call.GetFieldValue(3, type3);
			 }
			 if(direction4 == IBMiParameterDirection.OutputOnly || direction4 == IBMiParameterDirection.InputAndOutput)
			 {
				  value4 = call.GetFieldValue(4, type4);
			 }
			 if(direction5 == IBMiParameterDirection.OutputOnly || direction5 == IBMiParameterDirection.InputAndOutput)
			 {
				  value5 = call.GetFieldValue(5, type5);
			 }

			 return returnCode;
		}

		///<summary>Make a call to a 3GL program that takes six parameters. As an example this method can call C language function.
		/// Some changes will need to be made on the IBM i before this call will work, check the guide for more information</summary>
		public string IBMi3GLCall(string programName, IBMi3GLCallTypes type1, IBMiParameterDirection direction1, ref string value1, IBMi3GLCallTypes type2, IBMiParameterDirection direction2, ref string value2, IBMi3GLCallTypes type3, IBMiParameterDirection direction3, ref string value3, IBMi3GLCallTypes type4, IBMiParameterDirection direction4, ref string value4, IBMi3GLCallTypes type5, IBMiParameterDirection direction5, ref string value5, IBMi3GLCallTypes type6, IBMiParameterDirection direction6, ref string value6)
		{
			 IBMi3GLCall call = new IBMi3GLCall(6, m_OwnerSession, m_Strings, m_Log);
			 call.AddField(1, type1, direction1, value1);
			 call.AddField(2, type2, direction2, value2);
			 call.AddField(3, type3, direction3, value3);
			 call.AddField(4, type4, direction4, value4);
			 call.AddField(5, type5, direction5, value5);
			 call.AddField(6, type6, direction6, value6);

			 string returnCode = call.Call(programName);
			 m_ReturnCode = call.ReturnCode;
			 m_Messages = call.Messages;
			 if(direction1 == IBMiParameterDirection.OutputOnly || direction1 == IBMiParameterDirection.InputAndOutput)
			 {
				  value1 = call.GetFieldValue(1, type1);
			 }
			 if(direction2 == IBMiParameterDirection.OutputOnly || direction2 == IBMiParameterDirection.InputAndOutput)
			 {
				  value2 = call.GetFieldValue(2, type2);
			 }
			 if(direction3 == IBMiParameterDirection.OutputOnly || direction3 == IBMiParameterDirection.InputAndOutput)
			 {
				  value3 = call.GetFieldValue(3, type3);
			 }
			 if(direction4 == IBMiParameterDirection.OutputOnly || direction4 == IBMiParameterDirection.InputAndOutput)
			 {
				  value4 = call.GetFieldValue(4, type4);
			 }
			 if(direction5 == IBMiParameterDirection.OutputOnly || direction5 == IBMiParameterDirection.InputAndOutput)
			 {
				  value5 = call.GetFieldValue(5, type5);
			 }
			 if(direction6 == IBMiParameterDirection.OutputOnly || direction6 == IBMiParameterDirection.InputAndOutput)
			 {
				  value6 = call.GetFieldValue(6, type6);
			 }

			 return returnCode;
		}

		///<summary>Make a call to a 3GL program that takes seven parameters. As an example this method can call C language function.
		/// Some changes will need to be made on the IBM i before this call will work, check the guide for more information</summary>
		public string IBMi3GLCall(string programName, IBMi3GLCallTypes type1, IBMiParameterDirection direction1, ref string value1, IBMi3GLCallTypes type2, IBMiParameterDirection direction2, ref string value2, IBMi3GLCallTypes type3, IBMiParameterDirection direction3, ref string value3, IBMi3GLCallTypes type4, IBMiParameterDirection direction4, ref string value4, IBMi3GLCallTypes type5, IBMiParameterDirection direction5, ref string value5, IBMi3GLCallTypes type6, IBMiParameterDirection direction6, ref string value6, IBMi3GLCallTypes type7, IBMiParameterDirection direction7, ref string value7)
		{
			 IBMi3GLCall call = new IBMi3GLCall(7, m_OwnerSession, m_Strings, m_Log);
			 call.AddField(1, type1, direction1, value1);
			 call.AddField(2, type2, direction2, value2);
			 call.AddField(3, type3, direction3, value3);
			 call.AddField(4, type4, direction4, value4);
			 call.AddField(5, type5, direction5, value5);
			 call.AddField(6, type6, direction6, value6);
			 call.AddField(7, type7, direction7, value7);

			 string returnCode = call.Call(programName);
			 m_ReturnCode = call.ReturnCode;
			 m_Messages = call.Messages;
			 if(direction1 == IBMiParameterDirection.OutputOnly || direction1 == IBMiParameterDirection.InputAndOutput)
			 {
				  value1 = call.GetFieldValue(1, type1);
			 }
			 if(direction2 == IBMiParameterDirection.OutputOnly || direction2 == IBMiParameterDirection.InputAndOutput)
			 {
				  value2 = call.GetFieldValue(2, type2);
			 }
			 if(direction3 == IBMiParameterDirection.OutputOnly || direction3 == IBMiParameterDirection.InputAndOutput)
			 {
				  value3 = call.GetFieldValue(3, type3);
			 }
			 if(direction4 == IBMiParameterDirection.OutputOnly || direction4 == IBMiParameterDirection.InputAndOutput)
			 {
				  value4 = call.GetFieldValue(4, type4);
			 }
			 if(direction5 == IBMiParameterDirection.OutputOnly || direction5 == IBMiParameterDirection.InputAndOutput)
			 {
				  value5 = call.GetFieldValue(5, type5);
			 }
			 if(direction6 == IBMiParameterDirection.OutputOnly || direction6 == IBMiParameterDirection.InputAndOutput)
			 {
				  value6 = call.GetFieldValue(6, type6);
			 }
			 if(direction7 == IBMiParameterDirection.OutputOnly || direction7 == IBMiParameterDirection.InputAndOutput)
			 {
				  value7 = call.GetFieldValue(7, type7);
			 }

			 return returnCode;
		}

		///<summary>Make a call to a 3GL program that takes eight parameters. As an example this method can call C language function.
		/// Some changes will need to be made on the IBM i before this call will work, check the guide for more information</summary>
		public string IBMi3GLCall(string programName, IBMi3GLCallTypes type1, IBMiParameterDirection direction1, ref string value1, IBMi3GLCallTypes type2, IBMiParameterDirection direction2, ref string value2, IBMi3GLCallTypes type3, IBMiParameterDirection direction3, ref string value3, IBMi3GLCallTypes type4, IBMiParameterDirection direction4, ref string value4, IBMi3GLCallTypes type5, IBMiParameterDirection direction5, ref string value5, IBMi3GLCallTypes type6, IBMiParameterDirection direction6, ref string value6, IBMi3GLCallTypes type7, IBMiParameterDirection direction7, ref string value7, IBMi3GLCallTypes type8, IBMiParameterDirection direction8, ref string value8)
		{
			 IBMi3GLCall call = new IBMi3GLCall(8, m_OwnerSession, m_Strings, m_Log);
			 call.AddField(1, type1, direction1, value1);
			 call.AddField(2, type2, direction2, value2);
			 call.AddField(3, type3, direction3, value3);
			 call.AddField(4, type4, direction4, value4);
			 call.AddField(5, type5, direction5, value5);
			 call.AddField(6, type6, direction6, value6);
			 call.AddField(7, type7, direction7, value7);
			 call.AddField(8, type8, direction8, value8);

			 string returnCode = call.Call(programName);
			 m_ReturnCode = call.ReturnCode;
			 m_Messages = call.Messages;
			 if(direction1 == IBMiParameterDirection.OutputOnly || direction1 == IBMiParameterDirection.InputAndOutput)
			 {
				  value1 = call.GetFieldValue(1, type1);
			 }
			 if(direction2 == IBMiParameterDirection.OutputOnly || direction2 == IBMiParameterDirection.InputAndOutput)
			 {
				  value2 = call.GetFieldValue(2, type2);
			 }
			 if(direction3 == IBMiParameterDirection.OutputOnly || direction3 == IBMiParameterDirection.InputAndOutput)
			 {
				  value3 = call.GetFieldValue(3, type3);
			 }
			 if(direction4 == IBMiParameterDirection.OutputOnly || direction4 == IBMiParameterDirection.InputAndOutput)
			 {
				  value4 = call.GetFieldValue(4, type4);
			 }
			 if(direction5 == IBMiParameterDirection.OutputOnly || direction5 == IBMiParameterDirection.InputAndOutput)
			 {
				  value5 = call.GetFieldValue(5, type5);
			 }
			 if(direction6 == IBMiParameterDirection.OutputOnly || direction6 == IBMiParameterDirection.InputAndOutput)
			 {
				  value6 = call.GetFieldValue(6, type6);
			 }
			 if(direction7 == IBMiParameterDirection.OutputOnly || direction7 == IBMiParameterDirection.InputAndOutput)
			 {
				  value7 = call.GetFieldValue(7, type7);
			 }
			 if(direction8 == IBMiParameterDirection.OutputOnly || direction8 == IBMiParameterDirection.InputAndOutput)
			 {
				  value8 = call.GetFieldValue(8, type8);
			 }

			 return returnCode;
		}

		///<summary>Make a call to a 3GL program that takes nine parameters. As an example this method can call C language function.
		/// Some changes will need to be made on the IBM i before this call will work, check the guide for more information</summary>
		public string IBMi3GLCall(string programName, IBMi3GLCallTypes type1, IBMiParameterDirection direction1, ref string value1, IBMi3GLCallTypes type2, IBMiParameterDirection direction2, ref string value2, IBMi3GLCallTypes type3, IBMiParameterDirection direction3, ref string value3, IBMi3GLCallTypes type4, IBMiParameterDirection direction4, ref string value4, IBMi3GLCallTypes type5, IBMiParameterDirection direction5, ref string value5, IBMi3GLCallTypes type6, IBMiParameterDirection direction6, ref string value6, IBMi3GLCallTypes type7, IBMiParameterDirection direction7, ref string value7, IBMi3GLCallTypes type8, IBMiParameterDirection direction8, ref string value8, IBMi3GLCallTypes type9, IBMiParameterDirection direction9, ref string value9)
		{
			 IBMi3GLCall call = new IBMi3GLCall(9, m_OwnerSession, m_Strings, m_Log);
			 call.AddField(1, type1, direction1, value1);
			 call.AddField(2, type2, direction2, value2);
			 call.AddField(3, type3, direction3, value3);
			 call.AddField(4, type4, direction4, value4);
			 call.AddField(5, type5, direction5, value5);
			 call.AddField(6, type6, direction6, value6);
			 call.AddField(7, type7, direction7, value7);
			 call.AddField(8, type8, direction8, value8);
			 call.AddField(9, type9, direction9, value9);

			 string returnCode = call.Call(programName);
			 m_ReturnCode = call.ReturnCode;
			 m_Messages = call.Messages;
			 if(direction1 == IBMiParameterDirection.OutputOnly || direction1 == IBMiParameterDirection.InputAndOutput)
			 {
				  value1 = call.GetFieldValue(1, type1);
			 }
			 if(direction2 == IBMiParameterDirection.OutputOnly || direction2 == IBMiParameterDirection.InputAndOutput)
			 {
				  value2 = call.GetFieldValue(2, type2);
			 }
			 if(direction3 == IBMiParameterDirection.OutputOnly || direction3 == IBMiParameterDirection.InputAndOutput)
			 {
				  value3 = call.GetFieldValue(3, type3);
			 }
			 if(direction4 == IBMiParameterDirection.OutputOnly || direction4 == IBMiParameterDirection.InputAndOutput)
			 {
				  value4 = call.GetFieldValue(4, type4);
			 }
			 if(direction5 == IBMiParameterDirection.OutputOnly || direction5 == IBMiParameterDirection.InputAndOutput)
			 {
				  value5 = call.GetFieldValue(5, type5);
			 }
			 if(direction6 == IBMiParameterDirection.OutputOnly || direction6 == IBMiParameterDirection.InputAndOutput)
			 {
				  value6 = call.GetFieldValue(6, type6);
			 }
			 if(direction7 == IBMiParameterDirection.OutputOnly || direction7 == IBMiParameterDirection.InputAndOutput)
			 {
				  value7 = call.GetFieldValue(7, type7);
			 }
			 if(direction8 == IBMiParameterDirection.OutputOnly || direction8 == IBMiParameterDirection.InputAndOutput)
			 {
				  value8 = call.GetFieldValue(8, type8);
			 }
			 if(direction9 == IBMiParameterDirection.OutputOnly || direction9 == IBMiParameterDirection.InputAndOutput)
			 {
				  value9 = call.GetFieldValue(9, type9);
			 }

			 return returnCode;
		}

		///<summary>Make a call to a 3GL program that takes ten parameters. As an example this method can call C language function.
		/// Some changes will need to be made on the IBM i before this call will work, check the guide for more information</summary>
		public string IBMi3GLCall(string programName, IBMi3GLCallTypes type1, IBMiParameterDirection direction1, ref string value1, IBMi3GLCallTypes type2, IBMiParameterDirection direction2, ref string value2, IBMi3GLCallTypes type3, IBMiParameterDirection direction3, ref string value3, IBMi3GLCallTypes type4, IBMiParameterDirection direction4, ref string value4, IBMi3GLCallTypes type5, IBMiParameterDirection direction5, ref string value5, IBMi3GLCallTypes type6, IBMiParameterDirection direction6, ref string value6, IBMi3GLCallTypes type7, IBMiParameterDirection direction7, ref string value7, IBMi3GLCallTypes type8, IBMiParameterDirection direction8, ref string value8, IBMi3GLCallTypes type9, IBMiParameterDirection direction9, ref string value9, IBMi3GLCallTypes type10, IBMiParameterDirection direction10, ref string value10)
		{
			 IBMi3GLCall call = new IBMi3GLCall(10, m_OwnerSession, m_Strings, m_Log);
			 call.AddField(1, type1, direction1, value1);
			 call.AddField(2, type2, direction2, value2);
			 call.AddField(3, type3, direction3, value3);
			 call.AddField(4, type4, direction4, value4);
			 call.AddField(5, type5, direction5, value5);
			 call.AddField(6, type6, direction6, value6);
			 call.AddField(7, type7, direction7, value7);
			 call.AddField(8, type8, direction8, value8);
			 call.AddField(9, type9, direction9, value9);
			 call.AddField(10, type10, direction10, value10);

			 string returnCode = call.Call(programName);
			 m_ReturnCode = call.ReturnCode;
			 m_Messages = call.Messages;
			 if(direction1 == IBMiParameterDirection.OutputOnly || direction1 == IBMiParameterDirection.InputAndOutput)
			 {
				  value1 = call.GetFieldValue(1, type1);
			 }
			 if(direction2 == IBMiParameterDirection.OutputOnly || direction2 == IBMiParameterDirection.InputAndOutput)
			 {
				  value2 = call.GetFieldValue(2, type2);
			 }
			 if(direction3 == IBMiParameterDirection.OutputOnly || direction3 == IBMiParameterDirection.InputAndOutput)
			 {
				  value3 = call.GetFieldValue(3, type3);
			 }
			 if(direction4 == IBMiParameterDirection.OutputOnly || direction4 == IBMiParameterDirection.InputAndOutput)
			 {
				  value4 = call.GetFieldValue(4, type4);
			 }
			 if(direction5 == IBMiParameterDirection.OutputOnly || direction5 == IBMiParameterDirection.InputAndOutput)
			 {
				  value5 = call.GetFieldValue(5, type5);
			 }
			 if(direction6 == IBMiParameterDirection.OutputOnly || direction6 == IBMiParameterDirection.InputAndOutput)
			 {
				  value6 = call.GetFieldValue(6, type6);
			 }
			 if(direction7 == IBMiParameterDirection.OutputOnly || direction7 == IBMiParameterDirection.InputAndOutput)
			 {
				  value7 = call.GetFieldValue(7, type7);
			 }
			 if(direction8 == IBMiParameterDirection.OutputOnly || direction8 == IBMiParameterDirection.InputAndOutput)
			 {
				  value8 = call.GetFieldValue(8, type8);
			 }
			 if(direction9 == IBMiParameterDirection.OutputOnly || direction9 == IBMiParameterDirection.InputAndOutput)
			 {
				  value9 = call.GetFieldValue(9, type9);
			 }
			 if(direction10 == IBMiParameterDirection.OutputOnly || direction10 == IBMiParameterDirection.InputAndOutput)
			 {
				  value10 = call.GetFieldValue(10, type10);
			 }

			 return returnCode;
		}

		///<summary>Make a call to a 3GL program that takes eleven parameters. As an example this method can call C language function.
		/// Some changes will need to be made on the IBM i before this call will work, check the guide for more information</summary>
		public string IBMi3GLCall(string programName, IBMi3GLCallTypes type1, IBMiParameterDirection direction1, ref string value1, IBMi3GLCallTypes type2, IBMiParameterDirection direction2, ref string value2, IBMi3GLCallTypes type3, IBMiParameterDirection direction3, ref string value3, IBMi3GLCallTypes type4, IBMiParameterDirection direction4, ref string value4, IBMi3GLCallTypes type5, IBMiParameterDirection direction5, ref string value5, IBMi3GLCallTypes type6, IBMiParameterDirection direction6, ref string value6, IBMi3GLCallTypes type7, IBMiParameterDirection direction7, ref string value7, IBMi3GLCallTypes type8, IBMiParameterDirection direction8, ref string value8, IBMi3GLCallTypes type9, IBMiParameterDirection direction9, ref string value9, IBMi3GLCallTypes type10, IBMiParameterDirection direction10, ref string value10, IBMi3GLCallTypes type11, IBMiParameterDirection direction11, ref string value11)
		{
			 IBMi3GLCall call = new IBMi3GLCall(11, m_OwnerSession, m_Strings, m_Log);
			 call.AddField(1, type1, direction1, value1);
			 call.AddField(2, type2, direction2, value2);
			 call.AddField(3, type3, direction3, value3);
			 call.AddField(4, type4, direction4, value4);
			 call.AddField(5, type5, direction5, value5);
			 call.AddField(6, type6, direction6, value6);
			 call.AddField(7, type7, direction7, value7);
			 call.AddField(8, type8, direction8, value8);
			 call.AddField(9, type9, direction9, value9);
			 call.AddField(10, type10, direction10, value10);
			 call.AddField(11, type11, direction11, value11);

			 string returnCode = call.Call(programName);
			 m_ReturnCode = call.ReturnCode;
			 m_Messages = call.Messages;
			 if(direction1 == IBMiParameterDirection.OutputOnly || direction1 == IBMiParameterDirection.InputAndOutput)
			 {
				  value1 = call.GetFieldValue(1, type1);
			 }
			 if(direction2 == IBMiParameterDirection.OutputOnly || direction2 == IBMiParameterDirection.InputAndOutput)
			 {
				  value2 = call.GetFieldValue(2, type2);
			 }
			 if(direction3 == IBMiParameterDirection.OutputOnly || direction3 == IBMiParameterDirection.InputAndOutput)
			 {
				  value3 = call.GetFieldValue(3, type3);
			 }
			 if(direction4 == IBMiParameterDirection.OutputOnly || direction4 == IBMiParameterDirection.InputAndOutput)
			 {
				  value4 = call.GetFieldValue(4, type4);
			 }
			 if(direction5 == IBMiParameterDirection.OutputOnly || direction5 == IBMiParameterDirection.InputAndOutput)
			 {
				  value5 = call.GetFieldValue(5, type5);
			 }
			 if(direction6 == IBMiParameterDirection.OutputOnly || direction6 == IBMiParameterDirection.InputAndOutput)
			 {
				  value6 = call.GetFieldValue(6, type6);
			 }
			 if(direction7 == IBMiParameterDirection.OutputOnly || direction7 == IBMiParameterDirection.InputAndOutput)
			 {
				  value7 = call.GetFieldValue(7, type7);
			 }
			 if(direction8 == IBMiParameterDirection.OutputOnly || direction8 == IBMiParameterDirection.InputAndOutput)
			 {
				  value8 = call.GetFieldValue(8, type8);
			 }
			 if(direction9 == IBMiParameterDirection.OutputOnly || direction9 == IBMiParameterDirection.InputAndOutput)
			 {
				  value9 = call.GetFieldValue(9, type9);
			 }
			 if(direction10 == IBMiParameterDirection.OutputOnly || direction10 == IBMiParameterDirection.InputAndOutput)
			 {
				  value10 = call.GetFieldValue(10, type10);
			 }
			 if(direction11 == IBMiParameterDirection.OutputOnly || direction11 == IBMiParameterDirection.InputAndOutput)
			 {
				  value11 = call.GetFieldValue(11, type11);
			 }

			 return returnCode;
		}

		///<summary>Make a call to a 3GL program that takes twelve parameters. As an example this method can call C language function.
		/// Some changes will need to be made on the IBM i before this call will work, check the guide for more information</summary>
		public string IBMi3GLCall(string programName, IBMi3GLCallTypes type1, IBMiParameterDirection direction1, ref string value1, IBMi3GLCallTypes type2, IBMiParameterDirection direction2, ref string value2, IBMi3GLCallTypes type3, IBMiParameterDirection direction3, ref string value3, IBMi3GLCallTypes type4, IBMiParameterDirection direction4, ref string value4, IBMi3GLCallTypes type5, IBMiParameterDirection direction5, ref string value5, IBMi3GLCallTypes type6, IBMiParameterDirection direction6, ref string value6, IBMi3GLCallTypes type7, IBMiParameterDirection direction7, ref string value7, IBMi3GLCallTypes type8, IBMiParameterDirection direction8, ref string value8, IBMi3GLCallTypes type9, IBMiParameterDirection direction9, ref string value9, IBMi3GLCallTypes type10, IBMiParameterDirection direction10, ref string value10, IBMi3GLCallTypes type11, IBMiParameterDirection direction11, ref string value11, IBMi3GLCallTypes type12, IBMiParameterDirection direction12, ref string value12)
		{
			 IBMi3GLCall call = new IBMi3GLCall(12, m_OwnerSession, m_Strings, m_Log);
			 call.AddField(1, type1, direction1, value1);
			 call.AddField(2, type2, direction2, value2);
			 call.AddField(3, type3, direction3, value3);
			 call.AddField(4, type4, direction4, value4);
			 call.AddField(5, type5, direction5, value5);
			 call.AddField(6, type6, direction6, value6);
			 call.AddField(7, type7, direction7, value7);
			 call.AddField(8, type8, direction8, value8);
			 call.AddField(9, type9, direction9, value9);
			 call.AddField(10, type10, direction10, value10);
			 call.AddField(11, type11, direction11, value11);
			 call.AddField(12, type12, direction12, value12);

			 string returnCode = call.Call(programName);
			 m_ReturnCode = call.ReturnCode;
			 m_Messages = call.Messages;
			 if(direction1 == IBMiParameterDirection.OutputOnly || direction1 == IBMiParameterDirection.InputAndOutput)
			 {
				  value1 = call.GetFieldValue(1, type1);
			 }
			 if(direction2 == IBMiParameterDirection.OutputOnly || direction2 == IBMiParameterDirection.InputAndOutput)
			 {
				  value2 = call.GetFieldValue(2, type2);
			 }
			 if(direction3 == IBMiParameterDirection.OutputOnly || direction3 == IBMiParameterDirection.InputAndOutput)
			 {
				  value3 = call.GetFieldValue(3, type3);
			 }
			 if(direction4 == IBMiParameterDirection.OutputOnly || direction4 == IBMiParameterDirection.InputAndOutput)
			 {
				  value4 = call.GetFieldValue(4, type4);
			 }
			 if(direction5 == IBMiParameterDirection.OutputOnly || direction5 == IBMiParameterDirection.InputAndOutput)
			 {
				  value5 = call.GetFieldValue(5, type5);
			 }
			 if(direction6 == IBMiParameterDirection.OutputOnly || direction6 == IBMiParameterDirection.InputAndOutput)
			 {
				  value6 = call.GetFieldValue(6, type6);
			 }
			 if(direction7 == IBMiParameterDirection.OutputOnly || direction7 == IBMiParameterDirection.InputAndOutput)
			 {
				  value7 = call.GetFieldValue(7, type7);
			 }
			 if(direction8 == IBMiParameterDirection.OutputOnly || direction8 == IBMiParameterDirection.InputAndOutput)
			 {
				  value8 = call.GetFieldValue(8, type8);
			 }
			 if(direction9 == IBMiParameterDirection.OutputOnly || direction9 == IBMiParameterDirection.InputAndOutput)
			 {
				  value9 = call.GetFieldValue(9, type9);
			 }
			 if(direction10 == IBMiParameterDirection.OutputOnly || direction10 == IBMiParameterDirection.InputAndOutput)
			 {
				  value10 = call.GetFieldValue(10, type10);
			 }
			 if(direction11 == IBMiParameterDirection.OutputOnly || direction11 == IBMiParameterDirection.InputAndOutput)
			 {
				  value11 = call.GetFieldValue(11, type11);
			 }
			 if(direction12 == IBMiParameterDirection.OutputOnly || direction12 == IBMiParameterDirection.InputAndOutput)
			 {
				  value12 = call.GetFieldValue(12, type12);
			 }

			 return returnCode;
		}

		///<summary>Make a call to a 3GL program that takes thirteen parameters. As an example this method can call C language function.
		/// Some changes will need to be made on the IBM i before this call will work, check the guide for more information</summary>
		public string IBMi3GLCall(string programName, IBMi3GLCallTypes type1, IBMiParameterDirection direction1, ref string value1, IBMi3GLCallTypes type2, IBMiParameterDirection direction2, ref string value2, IBMi3GLCallTypes type3, IBMiParameterDirection direction3, ref string value3, IBMi3GLCallTypes type4, IBMiParameterDirection direction4, ref string value4, IBMi3GLCallTypes type5, IBMiParameterDirection direction5, ref string value5, IBMi3GLCallTypes type6, IBMiParameterDirection direction6, ref string value6, IBMi3GLCallTypes type7, IBMiParameterDirection direction7, ref string value7, IBMi3GLCallTypes type8, IBMiParameterDirection direction8, ref string value8, IBMi3GLCallTypes type9, IBMiParameterDirection direction9, ref string value9, IBMi3GLCallTypes type10, IBMiParameterDirection direction10, ref string value10, IBMi3GLCallTypes type11, IBMiParameterDirection direction11, ref string value11, IBMi3GLCallTypes type12, IBMiParameterDirection direction12, ref string value12, IBMi3GLCallTypes type13, IBMiParameterDirection direction13, ref string value13)
		{
			 IBMi3GLCall call = new IBMi3GLCall(13, m_OwnerSession, m_Strings, m_Log);
			 call.AddField(1, type1, direction1, value1);
			 call.AddField(2, type2, direction2, value2);
			 call.AddField(3, type3, direction3, value3);
			 call.AddField(4, type4, direction4, value4);
			 call.AddField(5, type5, direction5, value5);
			 call.AddField(6, type6, direction6, value6);
			 call.AddField(7, type7, direction7, value7);
			 call.AddField(8, type8, direction8, value8);
			 call.AddField(9, type9, direction9, value9);
			 call.AddField(10, type10, direction10, value10);
			 call.AddField(11, type11, direction11, value11);
			 call.AddField(12, type12, direction12, value12);
			 call.AddField(13, type13, direction13, value13);

			 string returnCode = call.Call(programName);
			 m_ReturnCode = call.ReturnCode;
			 m_Messages = call.Messages;
			 if(direction1 == IBMiParameterDirection.OutputOnly || direction1 == IBMiParameterDirection.InputAndOutput)
			 {
				  value1 = call.GetFieldValue(1, type1);
			 }
			 if(direction2 == IBMiParameterDirection.OutputOnly || direction2 == IBMiParameterDirection.InputAndOutput)
			 {
				  value2 = call.GetFieldValue(2, type2);
			 }
			 if(direction3 == IBMiParameterDirection.OutputOnly || direction3 == IBMiParameterDirection.InputAndOutput)
			 {
				  value3 = call.GetFieldValue(3, type3);
			 }
			 if(direction4 == IBMiParameterDirection.OutputOnly || direction4 == IBMiParameterDirection.InputAndOutput)
			 {
				  value4 = call.GetFieldValue(4, type4);
			 }
			 if(direction5 == IBMiParameterDirection.OutputOnly || direction5 == IBMiParameterDirection.InputAndOutput)
			 {
				  value5 = call.GetFieldValue(5, type5);
			 }
			 if(direction6 == IBMiParameterDirection.OutputOnly || direction6 == IBMiParameterDirection.InputAndOutput)
			 {
				  value6 = call.GetFieldValue(6, type6);
			 }
			 if(direction7 == IBMiParameterDirection.OutputOnly || direction7 == IBMiParameterDirection.InputAndOutput)
			 {
				  value7 = call.GetFieldValue(7, type7);
			 }
			 if(direction8 == IBMiParameterDirection.OutputOnly || direction8 == IBMiParameterDirection.InputAndOutput)
			 {
				  value8 = call.GetFieldValue(8, type8);
			 }
			 if(direction9 == IBMiParameterDirection.OutputOnly || direction9 == IBMiParameterDirection.InputAndOutput)
			 {
				  value9 = call.GetFieldValue(9, type9);
			 }
			 if(direction10 == IBMiParameterDirection.OutputOnly || direction10 == IBMiParameterDirection.InputAndOutput)
			 {
				  value10 = call.GetFieldValue(10, type10);
			 }
			 if(direction11 == IBMiParameterDirection.OutputOnly || direction11 == IBMiParameterDirection.InputAndOutput)
			 {
				  value11 = call.GetFieldValue(11, type11);
			 }
			 if(direction12 == IBMiParameterDirection.OutputOnly || direction12 == IBMiParameterDirection.InputAndOutput)
			 {
				  value12 = call.GetFieldValue(12, type12);
			 }
			 if(direction13 == IBMiParameterDirection.OutputOnly || direction13 == IBMiParameterDirection.InputAndOutput)
			 {
				  value13 = call.GetFieldValue(13, type13);
			 }

			 return returnCode;
		}

		///<summary>Make a call to a 3GL program that takes fourteen parameters. As an example this method can call C language function.
		/// Some changes will need to be made on the IBM i before this call will work, check the guide for more information</summary>
		public string IBMi3GLCall(string programName, IBMi3GLCallTypes type1, IBMiParameterDirection direction1, ref string value1, IBMi3GLCallTypes type2, IBMiParameterDirection direction2, ref string value2, IBMi3GLCallTypes type3, IBMiParameterDirection direction3, ref string value3, IBMi3GLCallTypes type4, IBMiParameterDirection direction4, ref string value4, IBMi3GLCallTypes type5, IBMiParameterDirection direction5, ref string value5, IBMi3GLCallTypes type6, IBMiParameterDirection direction6, ref string value6, IBMi3GLCallTypes type7, IBMiParameterDirection direction7, ref string value7, IBMi3GLCallTypes type8, IBMiParameterDirection direction8, ref string value8, IBMi3GLCallTypes type9, IBMiParameterDirection direction9, ref string value9, IBMi3GLCallTypes type10, IBMiParameterDirection direction10, ref string value10, IBMi3GLCallTypes type11, IBMiParameterDirection direction11, ref string value11, IBMi3GLCallTypes type12, IBMiParameterDirection direction12, ref string value12, IBMi3GLCallTypes type13, IBMiParameterDirection direction13, ref string value13, IBMi3GLCallTypes type14, IBMiParameterDirection direction14, ref string value14)
		{
			 IBMi3GLCall call = new IBMi3GLCall(14, m_OwnerSession, m_Strings, m_Log);
			 call.AddField(1, type1, direction1, value1);
			 call.AddField(2, type2, direction2, value2);
			 call.AddField(3, type3, direction3, value3);
			 call.AddField(4, type4, direction4, value4);
			 call.AddField(5, type5, direction5, value5);
			 call.AddField(6, type6, direction6, value6);
			 call.AddField(7, type7, direction7, value7);
			 call.AddField(8, type8, direction8, value8);
			 call.AddField(9, type9, direction9, value9);
			 call.AddField(10, type10, direction10, value10);
			 call.AddField(11, type11, direction11, value11);
			 call.AddField(12, type12, direction12, value12);
			 call.AddField(13, type13, direction13, value13);
			 call.AddField(14, type14, direction14, value14);

			 string returnCode = call.Call(programName);
			 m_ReturnCode = call.ReturnCode;
			 m_Messages = call.Messages;
			 if(direction1 == IBMiParameterDirection.OutputOnly || direction1 == IBMiParameterDirection.InputAndOutput)
			 {
				  value1 = call.GetFieldValue(1, type1);
			 }
			 if(direction2 == IBMiParameterDirection.OutputOnly || direction2 == IBMiParameterDirection.InputAndOutput)
			 {
				  value2 = call.GetFieldValue(2, type2);
			 }
			 if(direction3 == IBMiParameterDirection.OutputOnly || direction3 == IBMiParameterDirection.InputAndOutput)
			 {
				  value3 = call.GetFieldValue(3, type3);
			 }
			 if(direction4 == IBMiParameterDirection.OutputOnly || direction4 == IBMiParameterDirection.InputAndOutput)
			 {
				  value4 = call.GetFieldValue(4, type4);
			 }
			 if(direction5 == IBMiParameterDirection.OutputOnly || direction5 == IBMiParameterDirection.InputAndOutput)
			 {
				  value5 = call.GetFieldValue(5, type5);
			 }
			 if(direction6 == IBMiParameterDirection.OutputOnly || direction6 == IBMiParameterDirection.InputAndOutput)
			 {
				  value6 = call.GetFieldValue(6, type6);
			 }
			 if(direction7 == IBMiParameterDirection.OutputOnly || direction7 == IBMiParameterDirection.InputAndOutput)
			 {
				  value7 = call.GetFieldValue(7, type7);
			 }
			 if(direction8 == IBMiParameterDirection.OutputOnly || direction8 == IBMiParameterDirection.InputAndOutput)
			 {
				  value8 = call.GetFieldValue(8, type8);
			 }
			 if(direction9 == IBMiParameterDirection.OutputOnly || direction9 == IBMiParameterDirection.InputAndOutput)
			 {
				  value9 = call.GetFieldValue(9, type9);
			 }
			 if(direction10 == IBMiParameterDirection.OutputOnly || direction10 == IBMiParameterDirection.InputAndOutput)
			 {
				  value10 = call.GetFieldValue(10, type10);
			 }
			 if(direction11 == IBMiParameterDirection.OutputOnly || direction11 == IBMiParameterDirection.InputAndOutput)
			 {
				  value11 = call.GetFieldValue(11, type11);
			 }
			 if(direction12 == IBMiParameterDirection.OutputOnly || direction12 == IBMiParameterDirection.InputAndOutput)
			 {
				  value12 = call.GetFieldValue(12, type12);
			 }
			 if(direction13 == IBMiParameterDirection.OutputOnly || direction13 == IBMiParameterDirection.InputAndOutput)
			 {
				  value13 = call.GetFieldValue(13, type13);
			 }
			 if(direction14 == IBMiParameterDirection.OutputOnly || direction14 == IBMiParameterDirection.InputAndOutput)
			 {
				  value14 = call.GetFieldValue(14, type14);
			 }

			 return returnCode;
		}

		///<summary>Make a call to a 3GL program that takes fifteen parameters. As an example this method can call C language function.
		/// Some changes will need to be made on the IBM i before this call will work, check the guide for more information</summary>
		public string IBMi3GLCall(string programName, IBMi3GLCallTypes type1, IBMiParameterDirection direction1, ref string value1, IBMi3GLCallTypes type2, IBMiParameterDirection direction2, ref string value2, IBMi3GLCallTypes type3, IBMiParameterDirection direction3, ref string value3, IBMi3GLCallTypes type4, IBMiParameterDirection direction4, ref string value4, IBMi3GLCallTypes type5, IBMiParameterDirection direction5, ref string value5, IBMi3GLCallTypes type6, IBMiParameterDirection direction6, ref string value6, IBMi3GLCallTypes type7, IBMiParameterDirection direction7, ref string value7, IBMi3GLCallTypes type8, IBMiParameterDirection direction8, ref string value8, IBMi3GLCallTypes type9, IBMiParameterDirection direction9, ref string value9, IBMi3GLCallTypes type10, IBMiParameterDirection direction10, ref string value10, IBMi3GLCallTypes type11, IBMiParameterDirection direction11, ref string value11, IBMi3GLCallTypes type12, IBMiParameterDirection direction12, ref string value12, IBMi3GLCallTypes type13, IBMiParameterDirection direction13, ref string value13, IBMi3GLCallTypes type14, IBMiParameterDirection direction14, ref string value14, IBMi3GLCallTypes type15, IBMiParameterDirection direction15, ref string value15)
		{
			 IBMi3GLCall call = new IBMi3GLCall(15, m_OwnerSession, m_Strings, m_Log);
			 call.AddField(1, type1, direction1, value1);
			 call.AddField(2, type2, direction2, value2);
			 call.AddField(3, type3, direction3, value3);
			 call.AddField(4, type4, direction4, value4);
			 call.AddField(5, type5, direction5, value5);
			 call.AddField(6, type6, direction6, value6);
			 call.AddField(7, type7, direction7, value7);
			 call.AddField(8, type8, direction8, value8);
			 call.AddField(9, type9, direction9, value9);
			 call.AddField(10, type10, direction10, value10);
			 call.AddField(11, type11, direction11, value11);
			 call.AddField(12, type12, direction12, value12);
			 call.AddField(13, type13, direction13, value13);
			 call.AddField(14, type14, direction14, value14);
			 call.AddField(15, type15, direction15, value15);

			 string returnCode = call.Call(programName);
			 m_ReturnCode = call.ReturnCode;
			 m_Messages = call.Messages;
			 if(direction1 == IBMiParameterDirection.OutputOnly || direction1 == IBMiParameterDirection.InputAndOutput)
			 {
				  value1 = call.GetFieldValue(1, type1);
			 }
			 if(direction2 == IBMiParameterDirection.OutputOnly || direction2 == IBMiParameterDirection.InputAndOutput)
			 {
				  value2 = call.GetFieldValue(2, type2);
			 }
			 if(direction3 == IBMiParameterDirection.OutputOnly || direction3 == IBMiParameterDirection.InputAndOutput)
			 {
				  value3 = call.GetFieldValue(3, type3);
			 }
			 if(direction4 == IBMiParameterDirection.OutputOnly || direction4 == IBMiParameterDirection.InputAndOutput)
			 {
				  value4 = call.GetFieldValue(4, type4);
			 }
			 if(direction5 == IBMiParameterDirection.OutputOnly || direction5 == IBMiParameterDirection.InputAndOutput)
			 {
				  value5 = call.GetFieldValue(5, type5);
			 }
			 if(direction6 == IBMiParameterDirection.OutputOnly || direction6 == IBMiParameterDirection.InputAndOutput)
			 {
				  value6 = call.GetFieldValue(6, type6);
			 }
			 if(direction7 == IBMiParameterDirection.OutputOnly || direction7 == IBMiParameterDirection.InputAndOutput)
			 {
				  value7 = call.GetFieldValue(7, type7);
			 }
			 if(direction8 == IBMiParameterDirection.OutputOnly || direction8 == IBMiParameterDirection.InputAndOutput)
			 {
				  value8 = call.GetFieldValue(8, type8);
			 }
			 if(direction9 == IBMiParameterDirection.OutputOnly || direction9 == IBMiParameterDirection.InputAndOutput)
			 {
				  value9 = call.GetFieldValue(9, type9);
			 }
			 if(direction10 == IBMiParameterDirection.OutputOnly || direction10 == IBMiParameterDirection.InputAndOutput)
			 {
				  value10 = call.GetFieldValue(10, type10);
			 }
			 if(direction11 == IBMiParameterDirection.OutputOnly || direction11 == IBMiParameterDirection.InputAndOutput)
			 {
				  value11 = call.GetFieldValue(11, type11);
			 }
			 if(direction12 == IBMiParameterDirection.OutputOnly || direction12 == IBMiParameterDirection.InputAndOutput)
			 {
				  value12 = call.GetFieldValue(12, type12);
			 }
			 if(direction13 == IBMiParameterDirection.OutputOnly || direction13 == IBMiParameterDirection.InputAndOutput)
			 {
				  value13 = call.GetFieldValue(13, type13);
			 }
			 if(direction14 == IBMiParameterDirection.OutputOnly || direction14 == IBMiParameterDirection.InputAndOutput)
			 {
				  value14 = call.GetFieldValue(14, type14);
			 }
			 if(direction15 == IBMiParameterDirection.OutputOnly || direction15 == IBMiParameterDirection.InputAndOutput)
			 {
				  value15 = call.GetFieldValue(15, type15);
			 }

			 return returnCode;
		}

		#endregion

		#region IBMiSubmit factories

		///<summary>Create an instance of the Submit class. Does not call a Session function.</summary>
		public IBMiSubmit IBMiSubmit(string process)
		{
			 return new IBMiSubmit(process, "", m_OwnerSession, m_Strings, m_Log);
		}

		///<summary>Create an instance of the submit job class. Use this to wrap a Session function.</summary>
		public IBMiSubmit IBMiSubmit(string process, string function)
		{
			 return new IBMiSubmit(process, function, m_OwnerSession, m_Strings, m_Log);
		}

		#endregion

		#region ReadTable methods

		/// <summary>
		/// Reads contents of a table and adds to passed in list
		/// </summary>
		public string ReadTableAsText(string table, string library, string member, List<string> tableContent)
		{
			 return ReadTable(table, library, member, "RT", tableContent, null);
		}

		/// <summary>
		/// Reads contents of a table and adds to passed in list
		/// </summary>
		public string ReadTableAsBinary(string table, string library, string member, List<string> tableContent)
		{
			 return ReadTable(table, library, member, "RB", tableContent, null);
		}

		/// <summary>
		/// Reads contents of a table and adds to passed in list
		/// </summary>
		public string ReadTableAsBinary(string table, string library, string member, List<byte[]> tableContent)
		{
			 return ReadTable(table, library, member, "RB", null, tableContent);
		}

		/// <summary>
		/// Reads contents of a table and adds to passed in list
		/// </summary>
		private string ReadTable(string table, string library, string member, string action, List<string> tableContentString, List<byte[]> tableContentByte)
		{
			 Function lopn_table = m_OwnerSession.FunctionByIdentifier("LOSY012");
			 FieldDefinition field_LopnActn = m_OwnerSession.FieldDefinitionByIdentifier("LopnActn", FieldType.Alpha, false, 2, "", "", "", "", "", "", false, false);
			 FieldDefinition field_LopnFFil = m_OwnerSession.FieldDefinitionByIdentifier("LopnFFil", FieldType.Alpha, false, 10, "", "", "", "", "", "", false, false);
			 FieldDefinition field_LopnLibl = m_OwnerSession.FieldDefinitionByIdentifier("LopnLibl", FieldType.Alpha, false, 10, "", "", "", "", "", "", false, false);
			 FieldDefinition field_LopnFMbr = m_OwnerSession.FieldDefinitionByIdentifier("LopnFMbr", FieldType.Alpha, false, 10, "", "", "", "", "", "", false, false);
			 FieldDefinition field_LopnRetc = m_OwnerSession.FieldDefinitionByIdentifier("LopnRetc", FieldType.Alpha, false, 2, "", "", "", "", "", "", false, false);

			 // String length: 2
			 StringField sf_LopnActn = new StringField(field_LopnActn);
			 // String length: 10
			 StringField sf_LopnFFil = new StringField(field_LopnFFil);
			 // String length: 10
			 StringField sf_LopnLibl = new StringField(field_LopnLibl);
			 // String length: 10
			 StringField sf_LopnFMbr = new StringField(field_LopnFMbr);
			 // String length: 2
			 StringField sf_LopnRetc = new StringField(field_LopnRetc);

			 //===Pass Field assignments from program level========
			 sf_LopnActn.Value = action;
			 sf_LopnFFil.Value = table;
			 sf_LopnLibl.Value = library;
			 sf_LopnFMbr.Value = member;
			 //===Call the function with its fields=================
			 lopn_table.PassFields(new Field[] { sf_LopnActn, sf_LopnFFil, sf_LopnLibl, sf_LopnFMbr});
			 lopn_table.ReceiveFields(new Field[] { sf_LopnRetc });

			 //===Field arguments for character and binary lists=====
			 FieldDefinition field_LopnFTxt = m_OwnerSession.FieldDefinitionByIdentifier("LopnFTxt", FieldType.Char, true, 2048, "", "", "", "", "", "", false, false);
			 FieldDefinition field_LopnFBin = m_OwnerSession.FieldDefinitionByIdentifier("LopnFBin", FieldType.Binary, false, 2048, "", "", "", "", "", "", false, false);
			 // String length: 2048
			 StringField sf_LopnFTxt = new StringField(field_LopnFTxt);
			 ByteField bf_LopnFBin = new ByteField(field_LopnFBin);

			 //===Worklist arguments for function=================
			 Field[] list_text_data_fields = new Field[]
			 {
				  // String length: 2048
				  sf_LopnFTxt
			 };
			 WorkingList text_data_list = lopn_table.WorkingList("TEXT_DATA", Int32.MaxValue, list_text_data_fields);
			 //===Clear the list prior to calling the function======
			 text_data_list.ClearList();

			 Field[] list_binr_data_fields = new Field[]
			 {
				  // Binary length: 2048
				  bf_LopnFBin
			 };
			 WorkingList binr_data_list = lopn_table.WorkingList("BINR_DATA", Int32.MaxValue, list_binr_data_fields);
			 //===Clear the list prior to calling the function======
			 binr_data_list.ClearList();

			 //===Call the function on the server that services function=========
			 lopn_table.Call(true);
			 m_ReturnCode = lopn_table.ReturnCode;
			 m_Messages = lopn_table.Messages;
			 if(lopn_table.ReturnCode == ReturnCodeOkay && sf_LopnRetc.Value == ReturnCodeOkay)
			 {
				  if(action == "RT")
				  {
						//===Step through each element of list========
						bool text_data_content_flag = text_data_list.GetFirstRecord(list_text_data_fields);
						while(text_data_content_flag)
						{
							 tableContentString.Add(sf_LopnFTxt.Value);

							 text_data_content_flag = text_data_list.GetNextRecord(list_text_data_fields);
						}
				  }
				  else
				  {
						if(tableContentByte != null)
						{
							 //===Step through each element of list========
							 bool binr_data_content_flag = binr_data_list.GetFirstRecord(list_binr_data_fields);
							 while(binr_data_content_flag)
							 {
								  tableContentByte.Add(bf_LopnFBin.Value);

								  binr_data_content_flag = binr_data_list.GetNextRecord(list_binr_data_fields);
							 }
						}
						else
						{
							 //===Step through each element of list========
							 bool binr_data_content_flag = binr_data_list.GetFirstRecord(list_binr_data_fields);
							 while(binr_data_content_flag)
							 {
								  tableContentString.Add(m_OwnerSession.LanguageEncoding.GetString(bf_LopnFBin.Value));

								  binr_data_content_flag = binr_data_list.GetNextRecord(list_binr_data_fields);
							 }
						}
				  }
			 }
			 return sf_LopnRetc.Value;
		}

		#endregion

		#region IBMiEmail factories

		///<summary>Create an instance of the email class.</summary>
		public IBMiEmail IBMiEmail(string sendersDisplayName)
		{
			 return new IBMiEmail(m_OwnerSession, sendersDisplayName);
		}

		///<summary>Create an instance of the email class with a senders email.</summary>
		public IBMiEmail IBMiEmail(string sendersDisplayName, string sendersAddress)
		{
			 return new IBMiEmail(m_OwnerSession, sendersDisplayName, sendersAddress);
		}

		#endregion

		#region GetObjectList

		///<summary>Makes the list of objects *ALL from library. Adds to passed in list</summary>
		public string GetObjectList(string library, List<IBMiObjectDetails> objects)
		{
			 return GetObjectList(library, "*ALL", objects);
		}

		///<summary>Makes the list of objects of type from library. Adds to passed in list</summary>
		public string GetObjectList(string library, string type, List<IBMiObjectDetails> objects)
		{
			 Function lopn_list = m_OwnerSession.FunctionByIdentifier("LOSY006");
			 FieldDefinition field_LopnObj = m_OwnerSession.FieldDefinitionByIdentifier("LopnObj", FieldType.Alpha, false, 10, "", "", "", "", "", "", false, false);
			 FieldDefinition field_LopnLibl = m_OwnerSession.FieldDefinitionByIdentifier("LopnLibl", FieldType.Alpha, false, 10, "", "", "", "", "", "", false, false);
			 FieldDefinition field_LopnKType = m_OwnerSession.FieldDefinitionByIdentifier("LopnKType", FieldType.Alpha, false, 10, "", "", "", "", "", "", false, false);
			 FieldDefinition field_LopnKDesc = m_OwnerSession.FieldDefinitionByIdentifier("LopnKDesc", FieldType.Alpha, true, 50, "", "", "", "", "", "", false, false);
			 FieldDefinition field_LopnRqst = m_OwnerSession.FieldDefinitionByIdentifier("LopnRqst", FieldType.Alpha, false, 10, "", "", "", "", "", "", false, false);

			 // String length: 10
			 StringField sf_LopnObj = new StringField(field_LopnObj);
			 // String length: 10
			 StringField sf_LopnLibl = new StringField(field_LopnLibl);
			 // String length: 10
			 StringField sf_LopnKType = new StringField(field_LopnKType);
			 // List1
			 StringField sf_LopnKDesc = new StringField(field_LopnKDesc);
			 // String length: 10
			 StringField sf_LopnRqst = new StringField(field_LopnRqst);
			 //===Pass Field assignments from program level========
			 sf_LopnRqst.Value = "OPEN";
			 sf_LopnLibl.Value = library;
			 sf_LopnKType.Value = type;
			 //===Call the function with its fields=================
			 lopn_list.PassFields(new Field[] { sf_LopnRqst, sf_LopnLibl, sf_LopnKType});
			 lopn_list.ReceiveFields(new Field[] { sf_LopnRqst });

			 //===Worklist arguments for function=================
			 Field[] list_detail_fields = new Field[]
			 {
				  // String length: 10
				  sf_LopnObj, // String length: 10
				  sf_LopnLibl, // String length: 10
				  sf_LopnKType, // List1
				  sf_LopnKDesc
			 };

			 WorkingList detail_list = lopn_list.WorkingList("OBJ_LIST", 500, list_detail_fields);

			 do
			 {
				  lopn_list.Call(true);

				  //===Step through each element of list========
				  bool detail_content_flag = detail_list.GetFirstRecord(list_detail_fields);
				  while(detail_content_flag)
				  {
						IBMiObjectDetails listElement;

						listElement.name = ((StringField)(list_detail_fields[0])).Value;
						listElement.library = ((StringField)(list_detail_fields[1])).Value;
						listElement.type = ((StringField)(list_detail_fields[2])).Value;
						listElement.description = ((StringField)(list_detail_fields[3])).Value;
						objects.Add(listElement);

						detail_content_flag = detail_list.GetNextRecord(list_detail_fields);
				  }
			 }
			 while(sf_LopnRqst.Value == "MORE");
			 m_ReturnCode = lopn_list.ReturnCode;
			 m_Messages = lopn_list.Messages;
			 return sf_LopnRqst.Value;
		}

		#endregion
	}
}
