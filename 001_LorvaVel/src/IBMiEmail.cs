/*
 * Composes an email and sends it through the server function identified as "LOSY016". The
 * constructor defines twelve fields and wraps them in StringField objects. These are grouped into
 * four working lists attached to that function: recipients, attachments, options and body text
 * lines. Every Add method reuses the same shared field objects. It sets their values and then
 * appends a record built from them, so records are added in call order. Send turns each option
 * whose property was assigned into an option record. It then passes the sender name, sender
 * address and subject, receives a two-character code, and calls the function.
 */
using System.Collections.Generic;
using System.Linq;

namespace LorvaVel
{
    class IBMiEmail
    {
        /// <summary>
        /// Fetched once in the constructor; all four working lists are attached to it, and Send
        /// calls it.
        /// </summary>
        private Function m_SendEmail;
        // sender
        private StringField m_LopnSNme;
        private StringField m_LopnSAdd;
        private StringField m_LopnSubj;
        // recipients
        private StringField m_LopnRCls;
        private StringField m_LopnRNme;
        private StringField m_LopnRAdd;
        /// <summary>
        /// Passed to every AddRecord on m_Recipients; its order (class, name, address) is the
        /// column order of each recipient record.
        /// </summary>
        private Field[] m_RecipientFields;
        private WorkingList m_Recipients;
        // attachments
        private StringField m_LopnAPth;
        private StringField m_LopnANme;
        private Field[] m_AttachmentFields;
        private WorkingList m_Attachments;
        // options
        private StringField m_LopnOptn;
        private StringField m_LopnOVal;
        private Field[] m_OptionFields;
        private WorkingList m_Options;
        // body
        private StringField m_LopnETxt;
        private StringField m_LopnNLne;
        private Field[] m_TextFields;
        private WorkingList m_Text;
        // options
        private IBMiEmailPriority m_Priority;
        private IBMiEmailSensitivity m_Sensitivity;
        private IBMiEmailImportance m_Importance;
        private string m_MessageCCSID;
        private string m_ContentType;
        /// <summary>
        /// Each flag is set by its property setter and never cleared. PopulateOptionsList turns
        /// only the flagged options into records.
        /// </summary>
        private bool m_PrioritySet;
        private bool m_SensitivitySet;
        private bool m_ImportanceSet;
        private bool m_MessageCCSIDSet;
        private bool m_ContentTypeSet;
        // connection info
        private Session m_OwnerSession;
        private List<StatusMessage> m_Messages;
        private string m_ReturnCode;

        // constructor (from sender's display name) 
        internal IBMiEmail(Session session, string sendersDisplayName) : 
            this(session, sendersDisplayName, "") { }
        // constructor (from sender's address and display name)
        internal IBMiEmail(Session session,
            string sendersDisplayName, string sendersAddress)
        {
            m_OwnerSession = session;
            m_SendEmail = m_OwnerSession.FunctionByIdentifier("LOSY016");
            FieldDefinition fieldDef01 = 
                m_OwnerSession.FieldDefinitionByIdentifier(
                "LopnJSNme", FieldType.Alpha, true, 255
                );
            FieldDefinition fieldDef02 =
                m_OwnerSession.FieldDefinitionByIdentifier(
                "LopnJSAdd", FieldType.Alpha, false, 255
                );
            FieldDefinition fieldDef03 =
                m_OwnerSession.FieldDefinitionByIdentifier(
                "LopnJSubj", FieldType.Alpha, true, 255
                );
            FieldDefinition fieldDef04 =
                m_OwnerSession.FieldDefinitionByIdentifier(
                "LopnJRCls", FieldType.Alpha, false, 3
                );
            FieldDefinition fieldDef05 =
                m_OwnerSession.FieldDefinitionByIdentifier(
                "LopnJRNme", FieldType.Alpha, true, 255
                );
            FieldDefinition fieldDef06 =
                m_OwnerSession.FieldDefinitionByIdentifier(
                "LopnJRAdd", FieldType.Alpha, false, 255
                );
            FieldDefinition fieldDef07 =
                m_OwnerSession.FieldDefinitionByIdentifier(
                "LopnJAPth", FieldType.Alpha, true, 255
                );
            FieldDefinition fieldDef08 =
                m_OwnerSession.FieldDefinitionByIdentifier(
                "LopnJANme", FieldType.Alpha, true, 255
                );
            FieldDefinition fieldDef09 =
                m_OwnerSession.FieldDefinitionByIdentifier(
                "LopnJOptn", FieldType.Alpha, false, 20
                );
            FieldDefinition fieldDef10 =
                m_OwnerSession.FieldDefinitionByIdentifier(
                "LopnJOVal", FieldType.Alpha, false, 30
                );
            FieldDefinition fieldDef11 =
                m_OwnerSession.FieldDefinitionByIdentifier(
                "LopnJETxt", FieldType.Alpha, true, 255
                );
            FieldDefinition fieldDef12 =
                m_OwnerSession.FieldDefinitionByIdentifier(
                "LopnJNLne", FieldType.Alpha, false, 1
                );
            m_LopnSNme = new StringField(fieldDef01);
            // When the one-argument constructor is used, the sender's address arrives here as an
            // empty string.
            m_LopnSNme.Value = sendersDisplayName;
            m_LopnSAdd = new StringField(fieldDef02);
            m_LopnSAdd.Value = sendersAddress;
            m_LopnSubj = new StringField(fieldDef03);
            m_LopnRCls = new StringField(fieldDef04);
            m_LopnRNme = new StringField(fieldDef05);
            m_LopnRAdd = new StringField(fieldDef06);
            m_RecipientFields = new Field[] { m_LopnRCls,
                m_LopnRNme, m_LopnRAdd };
            // The recipient list is attached under the name "RCPNT_LST", with the three recipient
            // fields as its columns.
            m_Recipients = m_SendEmail.WorkingList(
                "RCPNT_LST", 9999, m_RecipientFields
                );
            m_LopnAPth = new StringField(fieldDef07);
            m_LopnANme = new StringField(fieldDef08);
            m_AttachmentFields = new Field[] { m_LopnAPth, m_LopnANme };
            m_Attachments = m_SendEmail.WorkingList(
                "ATACH_LST", 50, m_AttachmentFields
                );
            m_LopnOptn = new StringField(fieldDef09);
            m_LopnOVal = new StringField(fieldDef10);
            m_OptionFields = new Field[] { m_LopnOptn, m_LopnOVal };
            m_Options = m_SendEmail.WorkingList(
                "OPTIONS", 5, m_OptionFields
                );
            m_LopnETxt = new StringField(fieldDef11);
            m_LopnNLne = new StringField(fieldDef12);
            m_TextFields = new Field[] { m_LopnETxt, m_LopnNLne };
            m_Text = m_SendEmail.WorkingList(
                "LIST_TXT", 9999, m_TextFields
                );

            // initialize the settable options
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
        
        // properties
        public string Subject
        {
            // Subject has no separate backing field; it reads and writes the same field object
            // that Send passes to the server.
            get { return m_LopnSubj.Value; }
            set { m_LopnSubj.Value = value; }
        }
        public IBMiEmailPriority Priority
        {
            get { return m_Priority; }
            // Assigning the property marks it for sending even when the value equals the default,
            // so Priority = Normal still yields a PRIORITY/NORMAL option record.
            set { m_Priority = value; m_PrioritySet = true; }
        }
        public IBMiEmailSensitivity Sensitivity
        {
            get { return m_Sensitivity; }
            set { m_Sensitivity = value; m_SensitivitySet = true; }
        }
        public IBMiEmailImportance Importance
        {
            get { return m_Importance; }
            set { m_Importance = value; m_ImportanceSet = true; }
        }
        public string MessageCCSID
        {
            get { return m_MessageCCSID; }
            set { m_MessageCCSID = value; m_MessageCCSIDSet = true; }
        }
        public string ContentType
        {
            get { return m_ContentType; }
            set { m_ContentType = value; m_ContentTypeSet = true; }
        }

        public string ReturnCode
        {
            get { return m_ReturnCode; }
        }

        public List<StatusMessage> Messages
        {
            get { return m_Messages; }
        }

        // methods that manage the structure
        public void AddRecipientMain(string address)
        {
            // The single-argument overloads put the given text in the name column and blank the
            // address column. For example, AddRecipientMain(x) appends the record ("TO", x, "");
            // the two-argument form appends ("TO", displayName, address).
            m_LopnRCls.Value = "TO";
            m_LopnRNme.Value = address;
            // Must be reset here because the field objects are shared, so the address from an
            // earlier two-argument call would otherwise carry into this record.
            m_LopnRAdd.Value = "";
            m_Recipients.AddRecord(m_RecipientFields);
        }
        public void AddRecipientMain(string displayName, string address)
        {
            m_LopnRCls.Value = "TO";
            m_LopnRNme.Value = displayName;
            m_LopnRAdd.Value = address;
            m_Recipients.AddRecord(m_RecipientFields);
        }
        public void AddRecipientCC(string address)
        {
            m_LopnRCls.Value = "CC";
            m_LopnRNme.Value = address;
            m_LopnRAdd.Value = "";
            m_Recipients.AddRecord(m_RecipientFields);
        }
        public void AddRecipientCC(string displayName, string address)
        {
            m_LopnRCls.Value = "CC";
            m_LopnRNme.Value = displayName;
            m_LopnRAdd.Value = address;
            m_Recipients.AddRecord(m_RecipientFields);
        }
        public void AddRecipientBCC(string address)
        {
            // "BCC" is the longest class code and exactly fills the three-character class field.
            m_LopnRCls.Value = "BCC";
            m_LopnRNme.Value = address;
            m_LopnRAdd.Value = "";
            m_Recipients.AddRecord(m_RecipientFields);
        }
        public void AddRecipientBCC(string displayName, string address)
        {
            m_LopnRCls.Value = "BCC";
            m_LopnRNme.Value = displayName;
            m_LopnRAdd.Value = address;
            m_Recipients.AddRecord(m_RecipientFields);
        }

        public void AddAttachment(string pathFileName)
        {
            m_LopnAPth.Value = pathFileName;
            // Cleared for the same reason as recipients: the shared name field would otherwise
            // keep a display name from an earlier two-argument call.
            m_LopnANme.Value = "";
            m_Attachments.AddRecord(m_AttachmentFields);
        }
        public void AddAttachment(string pathFileName,
            string displayName)
        {
            m_LopnAPth.Value = pathFileName;
            m_LopnANme.Value = displayName;
            m_Attachments.AddRecord(m_AttachmentFields);
        }

        public void AddLineOfText(string text, bool appendNewline)
        {
            m_LopnETxt.Value = text;
            // The newline choice travels as a one-character flag alongside each line of text, "Y"
            // for true and "N" for false.
            m_LopnNLne.Value = (appendNewline ? "Y" : "N");
            m_Text.AddRecord(m_TextFields);
        }

        /// <summary>
        /// Recipients, attachments and text lines must already be added before this call; only the
        /// options are appended here. The method returns the two-character code the called program
        /// sets, while the ReturnCode property holds the server's own code.
        /// </summary>
        public string Send()
        {
            FieldDefinition fieldDef01 = m_OwnerSession.FieldDefinitionByIdentifier(
                "LopnRetc", FieldType.Alpha, false, 2
                );
            // The options list is not cleared first, so each Send appends the flagged options
            // again after any records added by an earlier Send.
            PopulateOptionsList();

            StringField lopnRetc = new StringField(fieldDef01);
            m_SendEmail.PassFields(
                new Field[] { m_LopnSNme, m_LopnSAdd, m_LopnSubj }
                );
            // The return-code field is created fresh on each Send, and only this field is received
            // back.
            m_SendEmail.ReceiveFields(new Field[] { lopnRetc });
            m_SendEmail.Call(true);

            // Stored after the call so the ReturnCode and Messages properties describe this send.
            m_ReturnCode = m_SendEmail.ReturnCode;
            m_Messages = m_SendEmail.Messages;

            return lopnRetc.Value;
        }

        /// <summary>
        /// Appends at most five records, one for each set flag, in a fixed order: priority,
        /// sensitivity, importance, CCSID and content type. Each record reuses the shared option
        /// name and value fields.
        /// </summary>
        private void PopulateOptionsList()
        {
            if (m_PrioritySet)
            {
                m_LopnOptn.Value = "PRIORITY";
                // Maps the enum value to the upper-case text sent in the value column.
                switch (m_Priority)
                {
                    case IBMiEmailPriority.Normal:
                        m_LopnOVal.Value = "NORMAL";
                        break;
                    case IBMiEmailPriority.Urgent:
                        m_LopnOVal.Value = "URGENT";
                        break;
                    case IBMiEmailPriority.Low:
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
                    case IBMiEmailSensitivity.None:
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
                    case IBMiEmailImportance.Normal:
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

            // The CCSID and content type are sent exactly as the stored strings, without any
            // mapping.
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
}
