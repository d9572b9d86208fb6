namespace LorvaVel
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// This class is used to pass the parameters required to sent a E-Mail over to
	/// the IBM i.<par>
	/// 
	/// <example>
	/// This example assumes you are using a Session object named MySession, 
	/// with a valid session possesing an i5 session.
	/// It then sends a test E-Mail , including the lines of text from an entry box.
	/// Required OpenEntry namespace, entry boxes with the name xxxFromAddr,
	/// xxxFromName, xxxSubj, xxxRecA, xxxSVR and a multiline entry
	/// box with the name xxxXText containing the email text.
	/// </example>
	/// <code>
	///	//	Function used:
	///	//  IBMiEmail 
	///
	///	//	Create a new IBMiEmail object. 
	///	//	The first parameter is a valid Session object already in existence.
	///
	///
	///
	///
	///	IBMiEmail email = new IBMiEmail(MySession,FromName.Text,FromAddr.Text);
	///
	///	email.AddRecipientMain(ReceipName.Text,RecAdd.Text);
	/// email.Subject = Subj.Text;
	/// string[] splitText = XText.Text.Split('\r','\n');
	///
	///	foreach(string wOut in splitText)
	///	{
	///		email.AddLineOfText(wOut,false);
	///	}
	///
	///	string retCode = email.Send();
	///
	///	//Show messages for the remote IBM i Server
	///	EntryBoxMessages.Text = "";
	///	foreach( OpenEntry.StatusMessage message in email.Messages)
	///	{
	/// 	EntryBoxMessages.Text += message.SeverityCode.ToString()+": "+message.Message + "\n";
	///	}
	///
	///	if(retCode=="")
	///	{
	/// 	showMessage("Email sent");
	///	}
	///	else
	///	{
	/// 	showMessage("Failed to send message");
	///	}
	///</code>
	/// </par>
	/// </summary>
	public class IBMiEmail
	{
		/// <summary>
		/// The SMTP function to be used.
		/// </summary>
		private Function m_SendEmail;
		/// <summary>
		/// Senders formatted name
		/// </summary>
		private StringField m_LopnSNme;
		/// <summary>
		/// Senders SMTP address
		/// </summary>
		private StringField m_LopnSAdd;
		/// <summary>
		/// Subject of the email message.
		/// </summary>
		private StringField m_LopnSubj;
		/// <summary>
		/// Recipient recipent class
		/// </summary>
		private StringField m_LopnRCls;
		/// <summary>
		/// Recipients formatted name
		/// </summary>
		private StringField m_LopnRNme;
		/// <summary>
		/// Recipient SMTP address
		/// </summary>
		private StringField m_LopnRAdd;
		/// <summary>
		/// File path and name of attachment.
		/// </summary>
		private StringField m_LopnAPth;
		/// <summary>
		/// Formatted file name as reported to the recipient.
		/// </summary>
		private StringField m_LopnANme;
		/// <summary>
		/// Option type
		/// </summary>
		private StringField m_LopnOptn;
		/// <summary>
		/// Option Value
		/// </summary>
		private StringField m_LopnOVal;
		/// <summary>
		/// Email line or text
		/// </summary>
		private StringField m_LopnETxt;
		/// <summary>
		/// Add new line (Yes or No)
		/// </summary>
		private StringField m_LopnNLne;

		/// <summary>
		/// A list of  parameters
		/// </summary>
		private Field[] m_RecipientFields;
		/// <summary>
		/// List of recipients.
		/// </summary>
		private WorkingList m_Recipients;
		/// <summary>
		/// A list of  parameters.
		/// </summary>
		private Field[] m_AttachmentFields;
		/// <summary>
		/// List of attachmants.
		/// </summary>
		private WorkingList m_Attachments;
		/// <summary>
		/// A list of  parameters.
		/// </summary>
		private Field[] m_OptionFields;
		/// <summary>
		/// List of options
		/// </summary>
		private WorkingList m_Options;
		/// <summary>
		/// A list of  parameters.
		/// </summary>
		private Field[] m_TextFields;
		/// <summary>
		/// List of text.
		/// </summary>
		private WorkingList m_Text;

		/// <summary>
		/// The priority of the message.
		/// </summary>
		private IBMiEmailPriority m_Priority;

		/// <summary>
		/// The sensitivity of the message
		/// </summary>
		private IBMiEmailSensitivity m_Sensitivity;

		/// <summary>
		/// The importance of the message.
		/// </summary>
		private IBMiEmailImportance m_Importance;

		/// <summary>
		/// The character set (as a CCSID) to be used for the message.
		/// </summary>
		private string m_MessageCCSID;

		/// <summary>
		/// The MIME content type to be used.
		/// </summary>
		private string m_ContentType;

		/// <summary>
		/// Flag the priority has been set.
		/// </summary>
		private bool m_PrioritySet;

		/// <summary>
		/// Flag the sensitivity has been set.
		/// </summary>
		private bool m_SensitivitySet;

		/// <summary>
		/// Flag the importance has been set.
		/// </summary>
		private bool m_ImportanceSet;

		/// <summary>
		/// Flag the character set has been set.
		/// </summary>
		private bool m_MessageCCSIDSet;

		/// <summary>
		/// Flag the content type has been set.
		/// </summary>
		private bool m_ContentTypeSet;
		/// <summary>
		/// The Owner session.
		/// </summary>
		private Session m_OwnerSession;
		/// <summary>
		/// A list of messages returned from the i5,iSeries,AS/400.
		/// </summary>
		private List<StatusMessage> m_Messages;
		/// <summary>
		/// The return code from the i5,iSeries,AS/400.
		/// </summary>
		private string m_ReturnCode;

		/// <summary>
		/// Initialises an instance of the IBMiEmail class.
		/// </summary>
		/// <param name="session">A valid session.</param>
		/// <param name="sendersDisplayName">Displayname of the sender.</param>
		internal IBMiEmail(Session session, string sendersDisplayName)
			: this(session,sendersDisplayName,"")
		{}
		/// <summary>
		/// Initialises an instance of the IBMiEmail class.
		/// </summary>
		/// <param name="session">A valid session.</param>
		/// <param name="sendersDisplayName">Displayname of the sender.</param>
		/// <param name="sendersAddress">SMTP address of the sender.</param>
		internal IBMiEmail(Session session,string sendersDisplayName ,string sendersAddress)
		{
			m_OwnerSession = session;
			// Recipients, attachments, options and text lines are each held in a working list on
			// the LOSY016 function, which the session keeps: the lists are cleared for each mail, and
			// the Add calls accumulate on them until Send.
			m_SendEmail = m_OwnerSession.FunctionByIdentifier("LOSY016");

			var  send_from_name  = m_OwnerSession.FieldDefinitionByIdentifier("LopnJSNme",FieldType.Alpha,true,255,"","",""
				                                                                   ,"","","",false,false);
			var  send_from_adr = m_OwnerSession.FieldDefinitionByIdentifier("LopnJSAdd",FieldType.Alpha,false,255,"","",""
				                                                                ,"","","",false,false); 
			var  send_subject = m_OwnerSession.FieldDefinitionByIdentifier("LopnJSubj",FieldType.Alpha,true,255,"","",""
				                                                               ,"","","",false,false); 
			
			var  receipant_class = m_OwnerSession.FieldDefinitionByIdentifier("LopnJRCls",FieldType.Alpha,false,3,"","","",
			                                                             "","","",false,false); 
			var  receipant_name = m_OwnerSession.FieldDefinitionByIdentifier("LopnJRNme",FieldType.Alpha,true,255,"","",""
				,"","","",false,false); 
			var  receipant_address = m_OwnerSession.FieldDefinitionByIdentifier("LopnJRAdd",FieldType.Alpha,false,255,"","",""
				,"","","",false,false); 

			var  attachment_path  = m_OwnerSession.FieldDefinitionByIdentifier("LopnJAPth",FieldType.Alpha,true,255,"","",""
				                                                               ,"","","",false,false); 
			var  attachment_name = m_OwnerSession.FieldDefinitionByIdentifier("LopnJANme",FieldType.Alpha,true,255,"","",""
				                                                             ,"","","",false,false); 

			var  mail_option = m_OwnerSession.FieldDefinitionByIdentifier("LopnJOptn",FieldType.Alpha,false,20,"","",""
				,"","","",false,false); 
			var  mail_oValue = m_OwnerSession.FieldDefinitionByIdentifier("LopnJOVal",FieldType.Alpha,false,30,"","",""
				,"","","",false,false); 

			var email_text  = m_OwnerSession.FieldDefinitionByIdentifier("LopnJETxt",FieldType.Alpha,true,255,"","","",""
				                                                         ,"","",false,false); 
			var newline_flag = m_OwnerSession.FieldDefinitionByIdentifier("LopnJNLne",FieldType.Alpha,false,1,"","",""
				,"","","",false,false); 
		
			//  Associate the software working variables with the data file fields.
			m_LopnSNme = new StringField(send_from_name);
			m_LopnSNme.Value = sendersDisplayName;
			m_LopnSAdd = new StringField(send_from_adr);
			m_LopnSAdd.Value = sendersAddress;
			m_LopnSubj = new StringField(send_subject);

			// Populate the Recipient List.
			m_LopnRCls = new StringField(receipant_class);
			m_LopnRNme = new StringField(receipant_name);
			m_LopnRAdd = new StringField(receipant_address);
			m_RecipientFields = new Field[]{m_LopnRCls,m_LopnRNme,m_LopnRAdd};
			// Working list capacities are 9999 recipients, 50 attachments, 5 options and 9999 text
			// lines. Five options matches the five options PopulateOptionsList can add.
			m_Recipients = m_SendEmail.WorkingList("RCPNT_LST",9999,m_RecipientFields);
			m_Recipients.ClearList();
			
			// Populate the Attachment Field List.
			m_LopnAPth = new StringField(attachment_path);
			m_LopnANme = new StringField(attachment_name);
			m_AttachmentFields = new Field[]{m_LopnAPth,m_LopnANme} ;
			m_Attachments = m_SendEmail.WorkingList("ATACH_LST",50,m_AttachmentFields);
			m_Attachments.ClearList();


			// Populate the Options List.
			m_LopnOptn = new StringField(mail_option);
			m_LopnOVal = new StringField(mail_oValue);
			m_OptionFields = new Field[]{m_LopnOptn,m_LopnOVal};
			m_Options = m_SendEmail.WorkingList("OPTIONS",5,m_OptionFields);

			// Populate the Text Lines List.
			m_LopnETxt = new StringField(email_text);
			m_LopnNLne = new StringField(newline_flag);
			m_TextFields = new Field[]{m_LopnETxt,m_LopnNLne};
			m_Text = m_SendEmail.WorkingList("LIST_TXT",9999,m_TextFields);
			m_Text.ClearList();

			
			// These defaults are not sent. An option reaches the server only if its property was
			// assigned, because the matching *Set flag gates it in PopulateOptionsList. Assigning
			// the default value explicitly therefore still sends it.
			m_Priority = IBMiEmailPriority.Normal;
			m_Sensitivity = IBMiEmailSensitivity.None;
			m_Importance = IBMiEmailImportance.Normal;
			m_MessageCCSID = "65535";
    		m_ContentType = "text/plain";

			m_PrioritySet = false;
			m_SensitivitySet = false;
			m_ImportanceSet = false;
			m_MessageCCSIDSet = false;
			m_ContentTypeSet = false;
		    
		}

		/// <summary>
		/// Gets or sets the message subject.
		/// </summary>
		/// <value>The message subject.</value>
		public string Subject
		{
			get { return m_LopnSubj.Value; }
			set { m_LopnSubj.Value = value; }
		}

		/// <summary>
		/// Gets a value indicating the priority of the message.
		/// </summary>
		/// <value>The message priority.</value>
		public IBMiEmailPriority Priority
		{
			get { return m_Priority; }
			set
			{
				m_Priority = value;
				// Marks the priority for sending, even when the value assigned equals the default.
				m_PrioritySet = true;
			}
		}

		/// <summary>
		/// Gets a value indicating the sensitivity of the message.
		/// </summary>
		/// <value>The message sensitivity.</value>
		public IBMiEmailSensitivity Sensitivity
		{
			get { return m_Sensitivity; }
			set
			{
				m_Sensitivity = value;
				m_SensitivitySet = true;
			}
		}
		/// <summary>
		/// Gets a value indicating the importance of the message.
		/// </summary>
		/// <value>The message importance.</value>
		public IBMiEmailImportance Importance
		{
			get { return m_Importance; }
			set
			{
				m_Importance = value;
				m_ImportanceSet = true;
			}
		}

		/// <summary>
		/// Gets  the CCSID in which the message text is to be formatted.
		/// </summary>
		public string MessageCCSID
		{
			get { return m_MessageCCSID; }
			set
			{
				m_MessageCCSID = value;
				m_MessageCCSIDSet = true;
			}
		}

		/// <summary>
		/// Gets the MIME type of the message to be generated.
		/// </summary>
		public string ContentType
		{
			get { return m_ContentType; }
			set
			{
				m_ContentType = value;
				m_ContentTypeSet = true;
			}
		}

		/// <summary>
		/// Gets the return code from the send.
		/// </summary>
		/// <value>The return code.</value>
		/// <remarks>If the send operation fails, it is throw an exception, and this method returns 4.</remarks>
		public string ReturnCode
		{
			get { return m_ReturnCode; }
		}

		/// <summary>
		/// Gets the messages reported by the i5,iSeries,AS/400.
		/// </summary>
		/// <value>The messages.</value>
		public List<StatusMessage> Messages
		{
			get { return m_Messages; }
		}

		/// <summary>
		/// Add the recipients SMTP address.
		/// </summary>
		/// <param name="address">The recipient's SMTP address.</param>
		public void AddRecipientMain(string address)
		{
			// The one-argument form puts the address in the name field and leaves the address
			// field blank. Every recipient record reuses the three shared fields, so the values
			// must be set before AddRecord copies them in.
			m_LopnRCls.Value = "TO";
			m_LopnRNme.Value = address;
			m_LopnRAdd.Value = "";
			m_Recipients.AddRecord(m_RecipientFields);
		}
		/// <summary>
		/// Add the recipients display name and SMTP address.
		/// </summary>
		/// <param name="displayName">The formatted name of the recipient.</param>
		/// <param name="address">The recipient's SMTP address.</param>
		public void AddRecipientMain(string displayName, string address)
		{
			m_LopnRCls.Value = "TO";
			m_LopnRNme.Value = displayName;
			m_LopnRAdd.Value = address;
			m_Recipients.AddRecord(m_RecipientFields);
		}
		
		/// <summary>
		/// Add the Carbon Copy recipients SMTP address.
		/// </summary>
		/// <param name="address">The CC recipient's SMTP address.</param>
		public void AddRecipientCC(string address)
		{
			m_LopnRCls.Value = "CC";
			m_LopnRNme.Value = address;
			m_LopnRAdd.Value = "";
			m_Recipients.AddRecord(m_RecipientFields);
		}
		/// <summary>
		/// Add the Carbon Copy recipients display name and SMTP address.
		/// </summary>
		/// <param name="displayName">The formatted name of the CC recipient.</param>
		/// <param name="address">The CC recipient's SMTP address.</param>
		public void AddRecipientCC(string displayName, string address)
		{
			m_LopnRCls.Value = "CC";
			m_LopnRNme.Value = displayName;
			m_LopnRAdd.Value = address;
			m_Recipients.AddRecord(m_RecipientFields);
		}

		/// <summary>
		/// Add the Blind Carbon Copy recipients SMTP address.
		/// </summary>
		/// <param name="address">The BCC recipient's SMTP address.</param>
		public void AddRecipientBCC(string address)
		{
			m_LopnRCls.Value = "BCC";
			m_LopnRNme.Value = address;
			m_LopnRAdd.Value = "";
			m_Recipients.AddRecord(m_RecipientFields);
		}
		/// <summary>
		/// Add the Blind Carbon Copy recipients display name and SMTP address.
		/// </summary>
		/// <param name="displayName">The formatted name of the CC recipient.</param>
		/// <param name="address">The CC recipient's SMTP address.</param>
		public void AddRecipientBCC(string displayName, string address)
		{
			m_LopnRCls.Value = "BCC";
			m_LopnRNme.Value = displayName;
			m_LopnRAdd.Value = address;
			m_Recipients.AddRecord(m_RecipientFields);
		}

		/// <summary>
		/// Add the path and file name of the attachment to be sent with this message.
		/// </summary>
		/// <param name="pathFileName">The complete path and file name of the object to be moved as an attachment.</param>
		public void AddAttachment(string pathFileName)
		{
			m_LopnAPth.Value = pathFileName;
			// With an empty display name the server receives only the path.
			m_LopnANme.Value = "";
			m_Attachments.AddRecord(m_AttachmentFields);
		}

		/// <summary>
		/// Add the path and file name of the attachment to be sent with this message.
		/// </summary>
		/// <param name="pathFileName">The complete path and file name of the object to be moved as an attachment.</param>
		/// <param name="displayName">The name to be reported to the targeted recipients.</param>
		public void AddAttachment(string pathFileName, string displayName)
		{
			m_LopnAPth.Value = pathFileName;
			m_LopnANme.Value = displayName;
			m_Attachments.AddRecord(m_AttachmentFields);
		}

		/// <summary>
		/// Add text to be formatted and sent as the content of the message.
		/// </summary>
		/// <param name="text">The text.</param>
		/// <param name="appendNewline">if set to <c>true</c> indicates that the text is to be followed 
		/// by a newline character.</param>
		/// <remarks>A maximum of 9999 lines or 16 Mb may be included.</remarks>
		public void AddLineOfText(string text, bool appendNewline)
		{
			// Each call adds one record. The newline flag "Y" or "N" controls whether a line break
			// follows the text, so one long line can be split over several records with "N".
			m_LopnETxt.Value = text;
			m_LopnNLne.Value = appendNewline ? "Y" : "N";
			m_Text.AddRecord(m_TextFields);
		}

		/// <summary>
		/// Send the current email.
		/// </summary>
		/// <returns>The result, 0 for Ok.</returns>
		public string Send()
		{
			FieldDefinition retCode = m_OwnerSession.FieldDefinitionByIdentifier("LopnRetc",FieldType.Alpha,false,2,""
				                                                                 ,"","","","","",false,false);

			// The options list is filled anew on every call.
			PopulateOptionsList();

			//  Associate the working variable with the data file field.
			var wRetCode = new StringField(retCode);
			
			// Pass all parameter fields and 
			m_SendEmail.PassFields(m_LopnSNme,m_LopnSAdd,m_LopnSubj);

			// receive message return parameter
			m_SendEmail.ReceiveFields(wRetCode);
			
			m_SendEmail.Call(true);

			m_ReturnCode = m_SendEmail.ReturnCode;
			m_Messages = m_SendEmail.Messages;
			
			// This is the server's two-character return code, and can differ from ReturnCode,
			// which is the function-level result.
			return wRetCode.Value;
		}

		/// <summary>
		/// Populate the working list of the message options.
		/// </summary>
		private void PopulateOptionsList()
		{
			m_Options.ClearList();
			// Each set option becomes one name/value record. The shared option fields are
			// overwritten before each AddRecord, so every record is filled just before it is
			// added.
			if (m_PrioritySet)
			{
				m_LopnOptn.Value = "PRIORITY";
				// An enum value not handled by this switch leaves the value from the previous
				// record or from the initial state in m_LopnOVal.
				switch (m_Priority)
				{
					case IBMiEmailPriority.Normal :
						m_LopnOVal.Value = "NORMAL";
						break;
					case IBMiEmailPriority.Urgent :
						m_LopnOVal.Value = "URGENT";
						break;
					case IBMiEmailPriority.Low	:
						m_LopnOVal.Value = "LOW";
						break;
				}
				m_Options.AddRecord(m_OptionFields);
			}
			
			if (m_SensitivitySet)
			{
				m_LopnOptn.Value = "SENSITIVITY";
				switch (m_Sensitivity)
				{
					case IBMiEmailSensitivity.None :
						m_LopnOVal.Value = "NONE";
						break;
					case IBMiEmailSensitivity.Personal:
						m_LopnOVal.Value = "PERSONAL";
						break;
					case IBMiEmailSensitivity.Private:
						m_LopnOVal.Value = "PRIVATE";
						break;
					case IBMiEmailSensitivity.Confidential:
						m_LopnOVal.Value = "CONFIDENTIAL";
						break;
				}
				m_Options.AddRecord(m_OptionFields);
			}
			
			if (m_ImportanceSet)
			{
				m_LopnOptn.Value = "IMPORTANCE";
				switch (m_Importance)
				{
					case IBMiEmailImportance.Normal :
						m_LopnOVal.Value = "NORMAL";
						break;
					case IBMiEmailImportance.Low:
						m_LopnOVal.Value = "LOW";
						break;
					case IBMiEmailImportance.High:
						m_LopnOVal.Value = "HIGH";
						break;
				}
				m_Options.AddRecord(m_OptionFields);
			}

			if (m_MessageCCSIDSet)
			{
				m_LopnOptn.Value = "MESSAGE_CCSID";
				m_LopnOVal.Value = m_MessageCCSID;
				m_Options.AddRecord(m_OptionFields);
			}

			if (m_ContentTypeSet)
			{
				m_LopnOptn.Value = "CONTENT_TYPE";
				m_LopnOVal.Value = m_ContentType;
				m_Options.AddRecord(m_OptionFields);
			}
		}

	}
}//End of namespace LorvaVel
