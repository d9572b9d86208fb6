using System;
using System.Collections.Generic;
using System.Threading;

namespace LorvaVel
{
    /// <summary>
    /// This class provides access the IBM i function for submitting functions.
    /// </summary>
    public class IBMiSubmit
    {
        /// <summary>
        /// The maximum number of pair of {code, value} fields that can be passed to the server.
        /// </summary>
        private const short MainFieldCount = 10;

        /// <summary>
        /// The function object corresponding to the LOPN function used for submitting functions to jobs.
        /// </summary>
        private Function m_Program;

        /// <summary>
        /// The process.
        /// </summary>
        private string m_Process;

        /// <summary>
        /// The function.
        /// </summary>
        private string m_Function;

        /// <summary>
        /// The job name.
        /// </summary>
        private string m_JobName;

        /// <summary>
        /// The job description.
        /// </summary>
        private string m_JobDescription;

        /// <summary>
        /// The job description library.
        /// </summary>
        private string m_JobDescriptionLibrary;

        /// <summary>
        /// The job queue.
        /// </summary>
        private string m_JobQueue;

        /// <summary>
        /// The job queue library.
        /// </summary>
        private string m_JobQueueLibrary;

        /// <summary>
        /// The output queue.
        /// </summary>
        private string m_OutputQueue;

        /// <summary>
        /// The output queue library.
        /// </summary>
        private string m_OutputQueueLibrary;

        /// <summary>
        /// The owner session.
        /// </summary>
        private Session m_OwnerSession;

        /// <summary>
        /// The string field for the return code returned by the LOPN IBM i function.
        /// </summary>
        private StringField m_FunctionsReturnCode;

        /// <summary>
        /// The data base allocation return code.
        /// </summary>
        private string m_ReturnCode;

        /// <summary>
        /// Status messages returned by the server during database allocation.
        /// </summary>
        private List<StatusMessage> m_Messages;

        /// <summary>
        /// The list of exchange fields used when sending data to the LOPN IBM i function.
        /// </summary>
        private List<Field> m_ExchangeListOut;

        /// <summary>
        /// The list of exchange fields used when recieving data from the LOPN IBM i function.
        /// </summary>
        private Field[] m_ExchangeListIn;

        /// <summary>
        /// The strings.
        /// </summary>
        private MultilingualString m_Strings;

        /// <summary>
        /// The log.
        /// </summary>
        private Logger m_Log;

        /// <summary>
        /// Initializes a new instance of the <see cref="IBMiSubmit"/> class.
        /// </summary>
        /// <param name="process">
        /// The process.
        /// </param>
        /// <param name="function">
        /// The function.
        /// </param>
        /// <param name="session">
        /// The session.
        /// </param>
        /// <param name="strings">
        /// The strings.
        /// </param>
        /// <param name="log">
        /// The log.
        /// </param>
        internal IBMiSubmit(string process, string function, Session session, MultilingualString strings, Logger log)
        {
            // The function object is looked up once and reused for every submit. Its fields keep
            // their values between calls until they are set again.
            this.m_Program = session.FunctionByIdentifier("LOSY017");

            this.m_Process = process; // LOPNPROC
            this.m_Function = function; //LOPNFUNC
            this.m_JobName = ""; //LOPNJOB

            this.m_JobDescription = "";
            this.m_JobDescriptionLibrary = "";
            this.m_JobQueue = "";
            this.m_JobQueueLibrary = "";
            this.m_OutputQueue = "";
            this.m_OutputQueueLibrary = "";

            this.m_OwnerSession = session;

            // The capacity is only a starting size. The list grows as needed, since one call can
            // add up to 45 parameter fields plus 9 main fields.
            this.m_ExchangeListOut = new List<Field>(MainFieldCount);

            // LOPNRETC String: 2 fields are received the return code (taken from the LOPN IBM i function programming manual).
            // Shared area is cleared if all is well
            // '00'	Processing performed. The data received can be compromised or incomplete; see also the received status messages.
            // '01' Processing performed. See also the received status messages.
            // '20'	Job allocated has been used.
            // '21' Request cancelled by End Subsystem.
            // '30'	Job is active and can be used.
            // '40'	Job was used and released.
            // '41'	Job has been ended
            // '50'	Job has ended.
            // '51'	Job was not allocated.
            // '90'	No job was associated with the processing for returning a job.
            // '99'	No job was associated with the processing.
            this.m_OwnerSession.FieldDefinitionByIdentifier("LOPNRETC", FieldType.Alpha, false, 2, "", "", "", "", "", "", false, false);
            // The session field definition above comes before this lookup, which is the same order
            // used for every field in this class.
            this.m_FunctionsReturnCode = this.m_Program.StringField("LOPNRETC");
            // The field starts empty, so reading it before any submit gives "".
            this.m_FunctionsReturnCode.Value = ""; // data base return code

            // set up to receive the database function return code
            this.m_ExchangeListIn = new Field[1];
            // This array is the only receive list, and it is reused unchanged for every call.
            this.m_ExchangeListIn[0] = this.m_FunctionsReturnCode;

            // This list stays empty until the first submit, which replaces it with the program's
            // message list.
            this.m_Messages = new List<StatusMessage>();

            this.m_Strings = strings;
            this.m_Log = log;
        }

        /// <summary>
        /// Gets or sets the job name.
        /// </summary>
        public string JobName
        {
            get
            {
                return this.m_JobName;
            }

            set
            {
                this.m_JobName = value;
            }
        }

        /// <summary>
        /// Gets or sets the job description.
        /// </summary>
        public string JobDescription
        {
            get
            {
                return this.m_JobDescription;
            }

            set
            {
                this.m_JobDescription = value;
            }
        }

        /// <summary>
        /// Gets or sets the job description library.
        /// </summary>
        public string JobDescriptionLibrary
        {
            get
            {
                return this.m_JobDescriptionLibrary;
            }

            set
            {
                this.m_JobDescriptionLibrary = value;
            }
        }

        /// <summary>
        /// Gets or sets the job queue.
        /// </summary>
        public string JobQueue
        {
            get
            {
                return this.m_JobQueue;
            }

            set
            {
                this.m_JobQueue = value;
            }
        }

        /// <summary>
        /// Gets or sets the job queue library.
        /// </summary>
        public string JobQueueLibrary
        {
            get
            {
                return this.m_JobQueueLibrary;
            }

            set
            {
                this.m_JobQueueLibrary = value;
            }
        }

        /// <summary>
        /// Gets or sets the output queue.
        /// </summary>
        public string OutputQueue
        {
            get
            {
                return this.m_OutputQueue;
            }

            set
            {
                this.m_OutputQueue = value;
            }
        }

        /// <summary>
        /// Gets or sets the output queue library.
        /// </summary>
        public string OutputQueueLibrary
        {
            get
            {
                return this.m_OutputQueueLibrary;
            }

            set
            {
                this.m_OutputQueueLibrary = value;
            }
        }

        /// <summary>
        /// Gets the database allocation return code.
        /// </summary>
        public string ReturnCode
        {
            // This is null until the first submit has completed.
            get
            {
                return this.m_ReturnCode;
            }
        }

        /// <summary>
        /// Gets status messages returned by the server during database allocation.
        /// </summary>
        public List<StatusMessage> Messages
        {
            // Before any submit, this returns the empty list created in the constructor.
            get
            {
                return this.m_Messages;
            }
        }

        /// <summary>
        /// Adds the field to the exchange list 
        /// <note>
        /// Hex numbers are used for LOPNi parameters since they are two digits wide, other parameter numbers are two digits wide also.
        /// </note>
        /// </summary>
        /// <param name="exchangeList">
        /// The exchange list.
        /// </param>
        /// <param name="fieldNumber">
        /// The field number.
        /// </param>
        /// <param name="name">
        /// The name of the field.
        /// </param>
        /// <param name="type">
        /// The type of the value, either Alpha, Packed or Signed.
        /// </param>
        /// <param name="value">
        /// The value.
        /// </param>
        /// <exception cref="InvalidDataLengthForServerFieldException">
        /// Thrown when the value to pass is too long.
        /// </exception>
        /// <exception cref="InvalidFieldTypeFor3GLCallException">
        /// Thrown when the type of the value is not alpha or numeric.
        /// </exception>
        private void AddField(List<Field> exchangeList, short fieldNumber, string name, FieldType type, object value)
        {
            // The parameter number is formatted as one uppercase hex digit, so parameters 1 to 9
            // give "LOPNI1NME" to "LOPNI9NME" and 10 to 15 give "LOPNIANME" to "LOPNIFNME". Every
            // parameter name stays the same width, and a number above 15 would need a second
            // digit.
            string queryFieldName = $"LOPNI{fieldNumber:X}NME"; // always parameter #1-15! so once they are down keep them down
            this.m_OwnerSession.FieldDefinitionByIdentifier(queryFieldName, FieldType.Alpha, false, 10, "", "", "", "", "", "", false, false);
            StringField nameField = this.m_Program.StringField(queryFieldName);
            // A null name throws here, before anything is added for this parameter. ToUpper
            // follows the current thread culture.
            nameField.Value = name.ToUpper(); // must be upper case for DB2 file to convert the value!
            exchangeList.Add(nameField);

            // LOPNI type character (always parameter #1-15)
            queryFieldName = $"LOPNI{fieldNumber:X}TYP";
            this.m_OwnerSession.FieldDefinitionByIdentifier(queryFieldName, FieldType.Alpha, false, 1, "", "", "", "", "", "", false, false);
            StringField typeField = this.m_Program.StringField(queryFieldName);

            if (type == FieldType.Alpha)
            {
                typeField.Value = "A";

                queryFieldName = $"LOPNI{fieldNumber:X}CHR";
                this.m_OwnerSession.FieldDefinitionByIdentifier(queryFieldName, FieldType.Alpha, false, 128, "", "", "", "", "", "", false, false);
                StringField charValueField = this.m_Program.StringField(queryFieldName);
                // The value must be a string when the type is Alpha. Any other type fails the
                // cast, and a null value fails on Length. Exactly 128 characters is still
                // accepted.
                if (((string)value).Length > 128)
                {
                    throw new InvalidDataLengthForServerFieldException(this.m_Strings, name);
                }

                charValueField.Value = (string)value;
                // For each parameter the name field is added first, then the type field, then the
                // value field, so every parameter adds exactly three entries in that order.
                exchangeList.Add(typeField); // 10;//LOPNI2TYP=LOPNI01TYP
                exchangeList.Add(charValueField); // 50;//LOPNI2CHR
            }
            else if (type == FieldType.Packed || type == FieldType.Signed)
            {
                typeField.Value = "N";

                // LOPNI numeric
                queryFieldName = $"LOPNI{fieldNumber:X}P309";
                this.m_OwnerSession.FieldDefinitionByIdentifier(queryFieldName, FieldType.Packed, 30, 9, "", "", "", "", "", ' ', "", "0", false);
                DecimalField valueField = this.m_Program.DecimalField(queryFieldName);
                string num = value.ToString();

                // Structure of 9 decimals if present has the limit of 21 digit in this server function (20 digit if no decimals)
                int decimalPosition = num.IndexOf(Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator);
                // With a separator, only the part before it is limited, to 21 characters. Without
                // one, the whole string is limited to 21 characters, so a 22-digit integer string
                // throws. Digits after the separator are not counted here.
                if ((decimalPosition > -1 && decimalPosition > 21) || (decimalPosition < 0 && num.Length > 21))
                {
                    throw new InvalidDataLengthForServerFieldException(this.m_Strings, $"value{fieldNumber}");
                }

                // The value is converted to text a second time and parsed, so any value whose text
                // parses as a decimal in the current culture is accepted, whatever its .NET type.
                // Text that does not parse throws a FormatException after the length check.
                valueField.Value = decimal.Parse(value.ToString());
                // This keeps the same name, type, value order as the Alpha branch.
                exchangeList.Add(typeField); // 10;//LOPNI2TYP=LOPNI01TYP
                exchangeList.Add(valueField); // 50;//LOPNI2P309
            }
            else
            {
                // Any type other than Alpha, Packed or Signed is rejected. The name field for this
                // parameter has already been added to the list by then, but Submit is never
                // reached.
                throw new InvalidFieldTypeFor3GLCallException(this.m_Strings);
            }
        }

        /// <summary>
        /// Adds the main fields to the exchange list.
        /// </summary>
        /// <param name="exchangeList">
        /// The exchange list.
        /// </param>
        /// <param name="fieldCount">
        /// The field count.
        /// </param>
        private void AddMainFields(List<Field> exchangeList, short fieldCount)
        {
            // Function parameters
            // This server function can pass much data since the parameters are variable. This is done so as to be able to pass any type of data, even packed.
            // It can be any type of DB2 file data structure 1-15 fields (modify DLD and PF for LOPNI 16). The function name is LOPNFUNC (DLD and PF provided, need not be modified).
            // The data types are LOPNI1TYP A=alpha and N=numeric and LOPNI1NME=name of the fields.
            // The alpha fields row is LOPNI1CHR and no length check except program data structure length.
            // The numeric field row is LOPNI1P309 and no length validation (modifications need to be done to center point length if longer decimals are needed)

            // ****************************************************************************
            // Always only one record np need to specify position record field LOPNIPOSR
            // *******************************************************

            // LOPNPROC Alpha 10 (check this with arranged type later)
            this.m_OwnerSession.FieldDefinitionByIdentifier("LOPNPROC", FieldType.Alpha, false, 10, "", "", "", "", "", "", false, false);
            StringField processField = this.m_Program.StringField("LOPNPROC");
            // The process value is set once in the constructor and is sent unchanged on every
            // submit.
            processField.Value = this.m_Process;
            exchangeList.Add(processField); // 0;//LOPNPROC

            // LOPNFUNC Alpha 7 (check this with arranged type later)
            this.m_OwnerSession.FieldDefinitionByIdentifier("LOPNFUNC", FieldType.Alpha, false, 7, "", "", "", "", "", "", false, false);
            StringField functionField = this.m_Program.StringField("LOPNFUNC");
            functionField.Value = this.m_Function;
            exchangeList.Add(functionField); // 10;//LOPNFUNC

            // if present then the function is asynchronous (submitted to a job)
            // LOPNJOB Alpha 10 (check this with arranged type later)
            this.m_OwnerSession.FieldDefinitionByIdentifier("LOPNJOB", FieldType.Alpha, false, 10, "", "", "", "", "", "", false, false);
            StringField jobNameField = this.m_Program.StringField("LOPNJOB");
            // The constructor sets this to "". Unless JobName is set, an empty job name is sent.
            jobNameField.Value = this.m_JobName;
            exchangeList.Add(jobNameField); // 20;//LOPN_JOB

            // Job description LOPNIJOBD Alpha 10
            this.m_OwnerSession.FieldDefinitionByIdentifier("LOPNIJOBD", FieldType.Alpha, false, 10, "", "", "", "", "", "", false, false);
            StringField jobDescriptionField = this.m_Program.StringField("LOPNIJOBD");
            jobDescriptionField.Value = this.m_JobDescription;
            exchangeList.Add(jobDescriptionField); // 30;//LOPNIJOBD

            // Job description library LOPNIJOBL Alpha 10 (*LIBL can be used)
            this.m_OwnerSession.FieldDefinitionByIdentifier("LOPNIJOBL", FieldType.Alpha, false, 10, "", "", "", "", "", "", false, false);
            StringField jobDescriptionLibraryField = this.m_Program.StringField("LOPNIJOBL");
            jobDescriptionLibraryField.Value = this.m_JobDescriptionLibrary;
            exchangeList.Add(jobDescriptionLibraryField); // 40;//LOPNIJOBL

            // Job queue LOPNIJOBQ Alpha 10 (*JOBD can be used)
            this.m_OwnerSession.FieldDefinitionByIdentifier("LOPNIJOBQ", FieldType.Alpha, false, 10, "", "", "", "", "", "", false, false);
            StringField jobQueueField = this.m_Program.StringField("LOPNIJOBQ");
            jobQueueField.Value = this.m_JobQueue;
            exchangeList.Add(jobQueueField); // 50;//LOPNIJOBQ

            // Job queue library LOPNIJBQL Alpha 10
            this.m_OwnerSession.FieldDefinitionByIdentifier("LOPNIJBQL", FieldType.Alpha, false, 10, "", "", "", "", "", "", false, false);
            StringField jobQueueLibraryField = this.m_Program.StringField("LOPNIJBQL");
            jobQueueLibraryField.Value = this.m_JobQueueLibrary;
            exchangeList.Add(jobQueueLibraryField); // 60;//LOPNIJBQL

            // output file name/spool file name LOPNIOUTQ Alpha 10
            this.m_OwnerSession.FieldDefinitionByIdentifier("LOPNIOUTQ", FieldType.Alpha, false, 10, "", "", "", "", "", "", false, false);
            StringField outputQueueField = this.m_Program.StringField("LOPNIOUTQ");
            outputQueueField.Value = this.m_OutputQueue;
            exchangeList.Add(outputQueueField); // 100;//LOPNIOUTQ

            // output file library LOPNIOUTL Alpha 10
            this.m_OwnerSession.FieldDefinitionByIdentifier("LOPNIOUTL", FieldType.Alpha, false, 10, "", "", "", "", "", "", false, false);
            StringField outputQueueLibraryField = this.m_Program.StringField("LOPNIOUTL");
            outputQueueLibraryField.Value = this.m_OutputQueueLibrary;
            exchangeList.Add(outputQueueLibraryField); // 110;//LOPNIOUTL

            // number of LOPNIx fields to be transferred! Packed 7, 0
            this.m_OwnerSession.FieldDefinitionByIdentifier("LOPNIETOT", FieldType.Packed, 7, 0, "", "", "", "", "", ' ', "", "0", false);
            IntegerField parameterCountField = this.m_Program.IntegerField("LOPNIETOT");
            // This count must match the number of parameters added before Submit, because each
            // overload passes its own fixed count. For example, the three-parameter overload
            // passes 3 after adding 9 fields.
            parameterCountField.Value = fieldCount;
            exchangeList.Add(parameterCountField); // 0;//LOPNIETOT
        }

        /// <summary>
        /// Submits a function for execution on a job.
        /// </summary>
        /// <returns>
        /// The return code.
        /// </returns>
        private string Submit(short fieldCount)
        {
            // The main fields are appended after any parameter fields that the SubmitFunction
            // overload has already added, so in the list passed to the host the parameters come
            // first and LOPNIETOT comes last.
            this.AddMainFields(this.m_ExchangeListOut, fieldCount);

            // The list is copied to an array, so only the fields present at this moment are
            // passed.
            this.m_Program.PassFields(this.m_ExchangeListOut.ToArray());
            // Only the LOPNRETC field is received back from the host.
            this.m_Program.ReceiveFields(this.m_ExchangeListIn);

            // run the function on the server
            this.m_Program.Call(false);

            // The return code which is returned at normal ending of OS/400 server function is received so that an error message for the user interface can be selected.
            // The actual return code can directly be set in form of a remarkable status message which is handled by the GUI.
            // In any case, the data which is expected from a working function call may be incomplete if the return code is other than 00 or 01 (00=success with remarks, 01=success)
            this.m_ReturnCode = this.m_Program.ReturnCode;

            // the execution messages from the server which can also be remarkable information will be shown to the user in addition to possible application messages
            this.m_Messages = this.m_Program.Messages;
            // This returns the LOPNRETC value set by the host, which is separate from the program
            // return code stored in m_ReturnCode and exposed through ReturnCode.
            return this.m_FunctionsReturnCode.Value;
        }

        /// <summary>
        /// Submits the function.
        /// </summary>
        /// <returns>
        /// The return code.
        /// </returns>
        public string SubmitFunction()
        {
            // Clearing first removes fields left from an earlier call, including one that threw
            // partway through. This overload sends only the main fields, with a count of 0.
            this.m_ExchangeListOut.Clear();
            return this.Submit(0);
        }

        /// <summary>
        /// Submits the function.
        /// </summary>
        /// <param name="name1">The name of field 1.</param>
        /// <param name="type1">The type of field 1.</param>
        /// <param name="value1">The value of field 1.</param>
        /// <returns>
        /// The return code.
        /// </returns>
        public string SubmitFunction(string name1, FieldType type1, object value1)
        {
            // If AddField throws, Submit is not reached and nothing is sent. Fields added before
            // the failure stay in the list until the next call clears it.
            this.m_ExchangeListOut.Clear();
            this.AddField(this.m_ExchangeListOut, 1, name1, type1, value1);
            return this.Submit(1);
        }

        /// <summary>
        /// Submits the function.
        /// </summary>
        /// <param name="name1">The name of field 1.</param>
        /// <param name="type1">The type of field 1.</param>
        /// <param name="value1">The value of field 1.</param>
        /// <param name="name2">The name of field 2.</param>
        /// <param name="type2">The type of field 2.</param>
        /// <param name="value2">The value of field 2.</param>
        /// <returns>
        /// The return code.
        /// </returns>
        public string SubmitFunction(string name1, FieldType type1, object value1, string name2, FieldType type2, object value2)
        {
            this.m_ExchangeListOut.Clear();
            this.AddField(this.m_ExchangeListOut, 1, name1, type1, value1);
            this.AddField(this.m_ExchangeListOut, 2, name2, type2, value2);
            return this.Submit(2);
        }

        /// <summary>
        /// Submits the function.
        /// </summary>
        /// <param name="name1">The name of field 1.</param>
        /// <param name="type1">The type of field 1.</param>
        /// <param name="value1">The value of field 1.</param>
        /// <param name="name2">The name of field 2.</param>
        /// <param name="type2">The type of field 2.</param>
        /// <param name="value2">The value of field 2.</param>
        /// <param name="name3">The name of field 3.</param>
        /// <param name="type3">The type of field 3.</param>
        /// <param name="value3">The value of field 3.</param>
        /// <returns>
        /// The return code.
        /// </returns>
        public string SubmitFunction(string name1, FieldType type1, object value1, string name2, FieldType type2, object value2, string name3, FieldType type3, object value3)
        {
            this.m_ExchangeListOut.Clear();
            this.AddField(this.m_ExchangeListOut, 1, name1, type1, value1);
            this.AddField(this.m_ExchangeListOut, 2, name2, type2, value2);
            this.AddField(this.m_ExchangeListOut, 3, name3, type3, value3);
            return this.Submit(3);
        }

        /// <summary>
        /// Submits the function.
        /// </summary>
        /// <param name="name1">The name of field 1.</param>
        /// <param name="type1">The type of field 1.</param>
        /// <param name="value1">The value of field 1.</param>
        /// <param name="name2">The name of field 2.</param>
        /// <param name="type2">The type of field 2.</param>
        /// <param name="value2">The value of field 2.</param>
        /// <param name="name3">The name of field 3.</param>
        /// <param name="type3">The type of field 3.</param>
        /// <param name="value3">The value of field 3.</param>
        /// <param name="name4">The name of field 4.</param>
        /// <param name="type4">The type of field 4.</param>
        /// <param name="value4">The value of field 4.</param>
        /// <returns>
        /// The return code.
        /// </returns>
        public string SubmitFunction(string name1, FieldType type1, object value1, string name2, FieldType type2, object value2, string name3, FieldType type3, object value3, string name4, FieldType type4, object value4)
        {
            this.m_ExchangeListOut.Clear();
            this.AddField(this.m_ExchangeListOut, 1, name1, type1, value1);
            this.AddField(this.m_ExchangeListOut, 2, name2, type2, value2);
            this.AddField(this.m_ExchangeListOut, 3, name3, type3, value3);
            this.AddField(this.m_ExchangeListOut, 4, name4, type4, value4);
            return this.Submit(4);
        }

        /// <summary>
        /// Submits the function.
        /// </summary>
        /// <param name="name1">The name of field 1.</param>
        /// <param name="type1">The type of field 1.</param>
        /// <param name="value1">The value of field 1.</param>
        /// <param name="name2">The name of field 2.</param>
        /// <param name="type2">The type of field 2.</param>
        /// <param name="value2">The value of field 2.</param>
        /// <param name="name3">The name of field 3.</param>
        /// <param name="type3">The type of field 3.</param>
        /// <param name="value3">The value of field 3.</param>
        /// <param name="name4">The name of field 4.</param>
        /// <param name="type4">The type of field 4.</param>
        /// <param name="value4">The value of field 4.</param>
        /// <param name="name5">The name of field 5.</param>
        /// <param name="type5">The type of field 5.</param>
        /// <param name="value5">The value of field 5.</param>
        /// <returns>
        /// The return code.
        /// </returns>
        public string SubmitFunction(string name1, FieldType type1, object value1, string name2, FieldType type2, object value2, string name3, FieldType type3, object value3, string name4, FieldType type4, object value4, string name5, FieldType type5, object value5)
        {
            this.m_ExchangeListOut.Clear();
            this.AddField(this.m_ExchangeListOut, 1, name1, type1, value1);
            this.AddField(this.m_ExchangeListOut, 2, name2, type2, value2);
            this.AddField(this.m_ExchangeListOut, 3, name3, type3, value3);
            this.AddField(this.m_ExchangeListOut, 4, name4, type4, value4);
            this.AddField(this.m_ExchangeListOut, 5, name5, type5, value5);
            return this.Submit(5);
        }

        /// <summary>
        /// Submits the function.
        /// </summary>
        /// <param name="name1">The name of field 1.</param>
        /// <param name="type1">The type of field 1.</param>
        /// <param name="value1">The value of field 1.</param>
        /// <param name="name2">The name of field 2.</param>
        /// <param name="type2">The type of field 2.</param>
        /// <param name="value2">The value of field 2.</param>
        /// <param name="name3">The name of field 3.</param>
        /// <param name="type3">The type of field 3.</param>
        /// <param name="value3">The value of field 3.</param>
        /// <param name="name4">The name of field 4.</param>
        /// <param name="type4">The type of field 4.</param>
        /// <param name="value4">The value of field 4.</param>
        /// <param name="name5">The name of field 5.</param>
        /// <param name="type5">The type of field 5.</param>
        /// <param name="value5">The value of field 5.</param>
        /// <param name="name6">The name of field 6.</param>
        /// <param name="type6">The type of field 6.</param>
        /// <param name="value6">The value of field 6.</param>
        /// <returns>
        /// The return code.
        /// </returns>
        public string SubmitFunction(string name1, FieldType type1, object value1, string name2, FieldType type2, object value2, string name3, FieldType type3, object value3, string name4, FieldType type4, object value4, string name5, FieldType type5, object value5, string name6, FieldType type6, object value6)
        {
            this.m_ExchangeListOut.Clear();
            this.AddField(this.m_ExchangeListOut, 1, name1, type1, value1);
            this.AddField(this.m_ExchangeListOut, 2, name2, type2, value2);
            this.AddField(this.m_ExchangeListOut, 3, name3, type3, value3);
            this.AddField(this.m_ExchangeListOut, 4, name4, type4, value4);
            this.AddField(this.m_ExchangeListOut, 5, name5, type5, value5);
            this.AddField(this.m_ExchangeListOut, 6, name6, type6, value6);
            return this.Submit(6);
        }

        /// <summary>
        /// Submits the function.
        /// </summary>
        /// <param name="name1">The name of field 1.</param>
        /// <param name="type1">The type of field 1.</param>
        /// <param name="value1">The value of field 1.</param>
        /// <param name="name2">The name of field 2.</param>
        /// <param name="type2">The type of field 2.</param>
        /// <param name="value2">The value of field 2.</param>
        /// <param name="name3">The name of field 3.</param>
        /// <param name="type3">The type of field 3.</param>
        /// <param name="value3">The value of field 3.</param>
        /// <param name="name4">The name of field 4.</param>
        /// <param name="type4">The type of field 4.</param>
        /// <param name="value4">The value of field 4.</param>
        /// <param name="name5">The name of field 5.</param>
        /// <param name="type5">The type of field 5.</param>
        /// <param name="value5">The value of field 5.</param>
        /// <param name="name6">The name of field 6.</param>
        /// <param name="type6">The type of field 6.</param>
        /// <param name="value6">The value of field 6.</param>
        /// <param name="name7">The name of field 7.</param>
        /// <param name="type7">The type of field 7.</param>
        /// <param name="value7">The value of field 7.</param>
        /// <returns>
        /// The return code.
        /// </returns>
        public string SubmitFunction(string name1, FieldType type1, object value1, string name2, FieldType type2, object value2, string name3, FieldType type3, object value3, string name4, FieldType type4, object value4, string name5, FieldType type5, object value5, string name6, FieldType type6, object value6, string name7, FieldType type7, object value7)
        {
            this.m_ExchangeListOut.Clear();
            this.AddField(this.m_ExchangeListOut, 1, name1, type1, value1);
            this.AddField(this.m_ExchangeListOut, 2, name2, type2, value2);
            this.AddField(this.m_ExchangeListOut, 3, name3, type3, value3);
            this.AddField(this.m_ExchangeListOut, 4, name4, type4, value4);
            this.AddField(this.m_ExchangeListOut, 5, name5, type5, value5);
            this.AddField(this.m_ExchangeListOut, 6, name6, type6, value6);
            this.AddField(this.m_ExchangeListOut, 7, name7, type7, value7);
            return this.Submit(7);
        }

        /// <summary>
        /// Submits the function.
        /// </summary>
        /// <param name="name1">The name of field 1.</param>
        /// <param name="type1">The type of field 1.</param>
        /// <param name="value1">The value of field 1.</param>
        /// <param name="name2">The name of field 2.</param>
        /// <param name="type2">The type of field 2.</param>
        /// <param name="value2">The value of field 2.</param>
        /// <param name="name3">The name of field 3.</param>
        /// <param name="type3">The type of field 3.</param>
        /// <param name="value3">The value of field 3.</param>
        /// <param name="name4">The name of field 4.</param>
        /// <param name="type4">The type of field 4.</param>
        /// <param name="value4">The value of field 4.</param>
        /// <param name="name5">The name of field 5.</param>
        /// <param name="type5">The type of field 5.</param>
        /// <param name="value5">The value of field 5.</param>
        /// <param name="name6">The name of field 6.</param>
        /// <param name="type6">The type of field 6.</param>
        /// <param name="value6">The value of field 6.</param>
        /// <param name="name7">The name of field 7.</param>
        /// <param name="type7">The type of field 7.</param>
        /// <param name="value7">The value of field 7.</param>
        /// <param name="name8">The name of field 8.</param>
        /// <param name="type8">The type of field 8.</param>
        /// <param name="value8">The value of field 8.</param>
        /// <returns>
        /// The return code.
        /// </returns>
        public string SubmitFunction(string name1, FieldType type1, object value1, string name2, FieldType type2, object value2, string name3, FieldType type3, object value3, string name4, FieldType type4, object value4, string name5, FieldType type5, object value5, string name6, FieldType type6, object value6, string name7, FieldType type7, object value7, string name8, FieldType type8, object value8)
        {
            this.m_ExchangeListOut.Clear();
            this.AddField(this.m_ExchangeListOut, 1, name1, type1, value1);
            this.AddField(this.m_ExchangeListOut, 2, name2, type2, value2);
            this.AddField(this.m_ExchangeListOut, 3, name3, type3, value3);
            this.AddField(this.m_ExchangeListOut, 4, name4, type4, value4);
            this.AddField(this.m_ExchangeListOut, 5, name5, type5, value5);
            this.AddField(this.m_ExchangeListOut, 6, name6, type6, value6);
            this.AddField(this.m_ExchangeListOut, 7, name7, type7, value7);
            this.AddField(this.m_ExchangeListOut, 8, name8, type8, value8);
            return this.Submit(8);
        }

        /// <summary>
        /// Submits the function.
        /// </summary>
        /// <param name="name1">The name of field 1.</param>
        /// <param name="type1">The type of field 1.</param>
        /// <param name="value1">The value of field 1.</param>
        /// <param name="name2">The name of field 2.</param>
        /// <param name="type2">The type of field 2.</param>
        /// <param name="value2">The value of field 2.</param>
        /// <param name="name3">The name of field 3.</param>
        /// <param name="type3">The type of field 3.</param>
        /// <param name="value3">The value of field 3.</param>
        /// <param name="name4">The name of field 4.</param>
        /// <param name="type4">The type of field 4.</param>
        /// <param name="value4">The value of field 4.</param>
        /// <param name="name5">The name of field 5.</param>
        /// <param name="type5">The type of field 5.</param>
        /// <param name="value5">The value of field 5.</param>
        /// <param name="name6">The name of field 6.</param>
        /// <param name="type6">The type of field 6.</param>
        /// <param name="value6">The value of field 6.</param>
        /// <param name="name7">The name of field 7.</param>
        /// <param name="type7">The type of field 7.</param>
        /// <param name="value7">The value of field 7.</param>
        /// <param name="name8">The name of field 8.</param>
        /// <param name="type8">The type of field 8.</param>
        /// <param name="value8">The value of field 8.</param>
        /// <param name="name9">The name of field 9.</param>
        /// <param name="type9">The type of field 9.</param>
        /// <param name="value9">The value of field 9.</param>
        /// <returns>
        /// The return code.
        /// </returns>
        public string SubmitFunction(string name1, FieldType type1, object value1, string name2, FieldType type2, object value2, string name3, FieldType type3, object value3, string name4, FieldType type4, object value4, string name5, FieldType type5, object value5, string name6, FieldType type6, object value6, string name7, FieldType type7, object value7, string name8, FieldType type8, object value8, string name9, FieldType type9, object value9)
        {
            this.m_ExchangeListOut.Clear();
            this.AddField(this.m_ExchangeListOut, 1, name1, type1, value1);
            this.AddField(this.m_ExchangeListOut, 2, name2, type2, value2);
            this.AddField(this.m_ExchangeListOut, 3, name3, type3, value3);
            this.AddField(this.m_ExchangeListOut, 4, name4, type4, value4);
            this.AddField(this.m_ExchangeListOut, 5, name5, type5, value5);
            this.AddField(this.m_ExchangeListOut, 6, name6, type6, value6);
            this.AddField(this.m_ExchangeListOut, 7, name7, type7, value7);
            this.AddField(this.m_ExchangeListOut, 8, name8, type8, value8);
            this.AddField(this.m_ExchangeListOut, 9, name9, type9, value9);
            return this.Submit(9);
        }

        /// <summary>
        /// Submits the function.
        /// </summary>
        /// <param name="name1">The name of field 1.</param>
        /// <param name="type1">The type of field 1.</param>
        /// <param name="value1">The value of field 1.</param>
        /// <param name="name2">The name of field 2.</param>
        /// <param name="type2">The type of field 2.</param>
        /// <param name="value2">The value of field 2.</param>
        /// <param name="name3">The name of field 3.</param>
        /// <param name="type3">The type of field 3.</param>
        /// <param name="value3">The value of field 3.</param>
        /// <param name="name4">The name of field 4.</param>
        /// <param name="type4">The type of field 4.</param>
        /// <param name="value4">The value of field 4.</param>
        /// <param name="name5">The name of field 5.</param>
        /// <param name="type5">The type of field 5.</param>
        /// <param name="value5">The value of field 5.</param>
        /// <param name="name6">The name of field 6.</param>
        /// <param name="type6">The type of field 6.</param>
        /// <param name="value6">The value of field 6.</param>
        /// <param name="name7">The name of field 7.</param>
        /// <param name="type7">The type of field 7.</param>
        /// <param name="value7">The value of field 7.</param>
        /// <param name="name8">The name of field 8.</param>
        /// <param name="type8">The type of field 8.</param>
        /// <param name="value8">The value of field 8.</param>
        /// <param name="name9">The name of field 9.</param>
        /// <param name="type9">The type of field 9.</param>
        /// <param name="value9">The value of field 9.</param>
        /// <param name="name10">The name of field 10.</param>
        /// <param name="type10">The type of field 10.</param>
        /// <param name="value10">The value of field 10.</param>
        /// <returns>
        /// The return code.
        /// </returns>
        public string SubmitFunction(string name1, FieldType type1, object value1, string name2, FieldType type2, object value2, string name3, FieldType type3, object value3, string name4, FieldType type4, object value4, string name5, FieldType type5, object value5, string name6, FieldType type6, object value6, string name7, FieldType type7, object value7, string name8, FieldType type8, object value8, string name9, FieldType type9, object value9, string name10, FieldType type10, object value10)
        {
            this.m_ExchangeListOut.Clear();
            this.AddField(this.m_ExchangeListOut, 1, name1, type1, value1);
            this.AddField(this.m_ExchangeListOut, 2, name2, type2, value2);
            this.AddField(this.m_ExchangeListOut, 3, name3, type3, value3);
            this.AddField(this.m_ExchangeListOut, 4, name4, type4, value4);
            this.AddField(this.m_ExchangeListOut, 5, name5, type5, value5);
            this.AddField(this.m_ExchangeListOut, 6, name6, type6, value6);
            this.AddField(this.m_ExchangeListOut, 7, name7, type7, value7);
            this.AddField(this.m_ExchangeListOut, 8, name8, type8, value8);
            this.AddField(this.m_ExchangeListOut, 9, name9, type9, value9);
            this.AddField(this.m_ExchangeListOut, 10, name10, type10, value10);
            return this.Submit(10);
        }

        /// <summary>
        /// Submits the function.
        /// </summary>
        /// <param name="name1">The name of field 1.</param>
        /// <param name="type1">The type of field 1.</param>
        /// <param name="value1">The value of field 1.</param>
        /// <param name="name2">The name of field 2.</param>
        /// <param name="type2">The type of field 2.</param>
        /// <param name="value2">The value of field 2.</param>
        /// <param name="name3">The name of field 3.</param>
        /// <param name="type3">The type of field 3.</param>
        /// <param name="value3">The value of field 3.</param>
        /// <param name="name4">The name of field 4.</param>
        /// <param name="type4">The type of field 4.</param>
        /// <param name="value4">The value of field 4.</param>
        /// <param name="name5">The name of field 5.</param>
        /// <param name="type5">The type of field 5.</param>
        /// <param name="value5">The value of field 5.</param>
        /// <param name="name6">The name of field 6.</param>
        /// <param name="type6">The type of field 6.</param>
        /// <param name="value6">The value of field 6.</param>
        /// <param name="name7">The name of field 7.</param>
        /// <param name="type7">The type of field 7.</param>
        /// <param name="value7">The value of field 7.</param>
        /// <param name="name8">The name of field 8.</param>
        /// <param name="type8">The type of field 8.</param>
        /// <param name="value8">The value of field 8.</param>
        /// <param name="name9">The name of field 9.</param>
        /// <param name="type9">The type of field 9.</param>
        /// <param name="value9">The value of field 9.</param>
        /// <param name="name10">The name of field 10.</param>
        /// <param name="type10">The type of field 10.</param>
        /// <param name="value10">The value of field 10.</param>
        /// <param name="name11">The name of field 11.</param>
        /// <param name="type11">The type of field 11.</param>
        /// <param name="value11">The value of field 11.</param>
        /// <returns>
        /// The return code.
        /// </returns>
        public string SubmitFunction(string name1, FieldType type1, object value1, string name2, FieldType type2, object value2, string name3, FieldType type3, object value3, string name4, FieldType type4, object value4, string name5, FieldType type5, object value5, string name6, FieldType type6, object value6, string name7, FieldType type7, object value7, string name8, FieldType type8, object value8, string name9, FieldType type9, object value9, string name10, FieldType type10, object value10, string name11, FieldType type11, object value11)
        {
            this.m_ExchangeListOut.Clear();
            this.AddField(this.m_ExchangeListOut, 1, name1, type1, value1);
            this.AddField(this.m_ExchangeListOut, 2, name2, type2, value2);
            this.AddField(this.m_ExchangeListOut, 3, name3, type3, value3);
            this.AddField(this.m_ExchangeListOut, 4, name4, type4, value4);
            this.AddField(this.m_ExchangeListOut, 5, name5, type5, value5);
            this.AddField(this.m_ExchangeListOut, 6, name6, type6, value6);
            this.AddField(this.m_ExchangeListOut, 7, name7, type7, value7);
            this.AddField(this.m_ExchangeListOut, 8, name8, type8, value8);
            this.AddField(this.m_ExchangeListOut, 9, name9, type9, value9);
            this.AddField(this.m_ExchangeListOut, 10, name10, type10, value10);
            this.AddField(this.m_ExchangeListOut, 11, name11, type11, value11);
            return this.Submit(11);
        }

        /// <summary>
        /// Submits the function.
        /// </summary>
        /// <param name="name1">The name of field 1.</param>
        /// <param name="type1">The type of field 1.</param>
        /// <param name="value1">The value of field 1.</param>
        /// <param name="name2">The name of field 2.</param>
        /// <param name="type2">The type of field 2.</param>
        /// <param name="value2">The value of field 2.</param>
        /// <param name="name3">The name of field 3.</param>
        /// <param name="type3">The type of field 3.</param>
        /// <param name="value3">The value of field 3.</param>
        /// <param name="name4">The name of field 4.</param>
        /// <param name="type4">The type of field 4.</param>
        /// <param name="value4">The value of field 4.</param>
        /// <param name="name5">The name of field 5.</param>
        /// <param name="type5">The type of field 5.</param>
        /// <param name="value5">The value of field 5.</param>
        /// <param name="name6">The name of field 6.</param>
        /// <param name="type6">The type of field 6.</param>
        /// <param name="value6">The value of field 6.</param>
        /// <param name="name7">The name of field 7.</param>
        /// <param name="type7">The type of field 7.</param>
        /// <param name="value7">The value of field 7.</param>
        /// <param name="name8">The name of field 8.</param>
        /// <param name="type8">The type of field 8.</param>
        /// <param name="value8">The value of field 8.</param>
        /// <param name="name9">The name of field 9.</param>
        /// <param name="type9">The type of field 9.</param>
        /// <param name="value9">The value of field 9.</param>
        /// <param name="name10">The name of field 10.</param>
        /// <param name="type10">The type of field 10.</param>
        /// <param name="value10">The value of field 10.</param>
        /// <param name="name11">The name of field 11.</param>
        /// <param name="type11">The type of field 11.</param>
        /// <param name="value11">The value of field 11.</param>
        /// <param name="name12">The name of field 12.</param>
        /// <param name="type12">The type of field 12.</param>
        /// <param name="value12">The value of field 12.</param>
        /// <returns>
        /// The return code.
        /// </returns>
        public string SubmitFunction(string name1, FieldType type1, object value1, string name2, FieldType type2, object value2, string name3, FieldType type3, object value3, string name4, FieldType type4, object value4, string name5, FieldType type5, object value5, string name6, FieldType type6, object value6, string name7, FieldType type7, object value7, string name8, FieldType type8, object value8, string name9, FieldType type9, object value9, string name10, FieldType type10, object value10, string name11, FieldType type11, object value11, string name12, FieldType type12, object value12)
        {
            this.m_ExchangeListOut.Clear();
            this.AddField(this.m_ExchangeListOut, 1, name1, type1, value1);
            this.AddField(this.m_ExchangeListOut, 2, name2, type2, value2);
            this.AddField(this.m_ExchangeListOut, 3, name3, type3, value3);
            this.AddField(this.m_ExchangeListOut, 4, name4, type4, value4);
            this.AddField(this.m_ExchangeListOut, 5, name5, type5, value5);
            this.AddField(this.m_ExchangeListOut, 6, name6, type6, value6);
            this.AddField(this.m_ExchangeListOut, 7, name7, type7, value7);
            this.AddField(this.m_ExchangeListOut, 8, name8, type8, value8);
            this.AddField(this.m_ExchangeListOut, 9, name9, type9, value9);
            this.AddField(this.m_ExchangeListOut, 10, name10, type10, value10);
            this.AddField(this.m_ExchangeListOut, 11, name11, type11, value11);
            this.AddField(this.m_ExchangeListOut, 12, name12, type12, value12);
            return this.Submit(12);
        }

        /// <summary>
        /// Submits the function.
        /// </summary>
        /// <param name="name1">The name of field 1.</param>
        /// <param name="type1">The type of field 1.</param>
        /// <param name="value1">The value of field 1.</param>
        /// <param name="name2">The name of field 2.</param>
        /// <param name="type2">The type of field 2.</param>
        /// <param name="value2">The value of field 2.</param>
        /// <param name="name3">The name of field 3.</param>
        /// <param name="type3">The type of field 3.</param>
        /// <param name="value3">The value of field 3.</param>
        /// <param name="name4">The name of field 4.</param>
        /// <param name="type4">The type of field 4.</param>
        /// <param name="value4">The value of field 4.</param>
        /// <param name="name5">The name of field 5.</param>
        /// <param name="type5">The type of field 5.</param>
        /// <param name="value5">The value of field 5.</param>
        /// <param name="name6">The name of field 6.</param>
        /// <param name="type6">The type of field 6.</param>
        /// <param name="value6">The value of field 6.</param>
        /// <param name="name7">The name of field 7.</param>
        /// <param name="type7">The type of field 7.</param>
        /// <param name="value7">The value of field 7.</param>
        /// <param name="name8">The name of field 8.</param>
        /// <param name="type8">The type of field 8.</param>
        /// <param name="value8">The value of field 8.</param>
        /// <param name="name9">The name of field 9.</param>
        /// <param name="type9">The type of field 9.</param>
        /// <param name="value9">The value of field 9.</param>
        /// <param name="name10">The name of field 10.</param>
        /// <param name="type10">The type of field 10.</param>
        /// <param name="value10">The value of field 10.</param>
        /// <param name="name11">The name of field 11.</param>
        /// <param name="type11">The type of field 11.</param>
        /// <param name="value11">The value of field 11.</param>
        /// <param name="name12">The name of field 12.</param>
        /// <param name="type12">The type of field 12.</param>
        /// <param name="value12">The value of field 12.</param>
        /// <param name="name13">The name of field 13.</param>
        /// <param name="type13">The type of field 13.</param>
        /// <param name="value13">The value of field 13.</param>
        /// <returns>
        /// The return code.
        /// </returns>
        public string SubmitFunction(string name1, FieldType type1, object value1, string name2, FieldType type2, object value2, string name3, FieldType type3, object value3, string name4, FieldType type4, object value4, string name5, FieldType type5, object value5, string name6, FieldType type6, object value6, string name7, FieldType type7, object value7, string name8, FieldType type8, object value8, string name9, FieldType type9, object value9, string name10, FieldType type10, object value10, string name11, FieldType type11, object value11, string name12, FieldType type12, object value12, string name13, FieldType type13, object value13)
        {
            this.m_ExchangeListOut.Clear();
            this.AddField(this.m_ExchangeListOut, 1, name1, type1, value1);
            this.AddField(this.m_ExchangeListOut, 2, name2, type2, value2);
            this.AddField(this.m_ExchangeListOut, 3, name3, type3, value3);
            this.AddField(this.m_ExchangeListOut, 4, name4, type4, value4);
            this.AddField(this.m_ExchangeListOut, 5, name5, type5, value5);
            this.AddField(this.m_ExchangeListOut, 6, name6, type6, value6);
            this.AddField(this.m_ExchangeListOut, 7, name7, type7, value7);
            this.AddField(this.m_ExchangeListOut, 8, name8, type8, value8);
            this.AddField(this.m_ExchangeListOut, 9, name9, type9, value9);
            this.AddField(this.m_ExchangeListOut, 10, name10, type10, value10);
            this.AddField(this.m_ExchangeListOut, 11, name11, type11, value11);
            this.AddField(this.m_ExchangeListOut, 12, name12, type12, value12);
            this.AddField(this.m_ExchangeListOut, 13, name13, type13, value13);
            return this.Submit(13);
        }

        /// <summary>
        /// Submits the function.
        /// </summary>
        /// <param name="name1">The name of field 1.</param>
        /// <param name="type1">The type of field 1.</param>
        /// <param name="value1">The value of field 1.</param>
        /// <param name="name2">The name of field 2.</param>
        /// <param name="type2">The type of field 2.</param>
        /// <param name="value2">The value of field 2.</param>
        /// <param name="name3">The name of field 3.</param>
        /// <param name="type3">The type of field 3.</param>
        /// <param name="value3">The value of field 3.</param>
        /// <param name="name4">The name of field 4.</param>
        /// <param name="type4">The type of field 4.</param>
        /// <param name="value4">The value of field 4.</param>
        /// <param name="name5">The name of field 5.</param>
        /// <param name="type5">The type of field 5.</param>
        /// <param name="value5">The value of field 5.</param>
        /// <param name="name6">The name of field 6.</param>
        /// <param name="type6">The type of field 6.</param>
        /// <param name="value6">The value of field 6.</param>
        /// <param name="name7">The name of field 7.</param>
        /// <param name="type7">The type of field 7.</param>
        /// <param name="value7">The value of field 7.</param>
        /// <param name="name8">The name of field 8.</param>
        /// <param name="type8">The type of field 8.</param>
        /// <param name="value8">The value of field 8.</param>
        /// <param name="name9">The name of field 9.</param>
        /// <param name="type9">The type of field 9.</param>
        /// <param name="value9">The value of field 9.</param>
        /// <param name="name10">The name of field 10.</param>
        /// <param name="type10">The type of field 10.</param>
        /// <param name="value10">The value of field 10.</param>
        /// <param name="name11">The name of field 11.</param>
        /// <param name="type11">The type of field 11.</param>
        /// <param name="value11">The value of field 11.</param>
        /// <param name="name12">The name of field 12.</param>
        /// <param name="type12">The type of field 12.</param>
        /// <param name="value12">The value of field 12.</param>
        /// <param name="name13">The name of field 13.</param>
        /// <param name="type13">The type of field 13.</param>
        /// <param name="value13">The value of field 13.</param>
        /// <param name="name14">The name of field 14.</param>
        /// <param name="type14">The type of field 14.</param>
        /// <param name="value14">The value of field 14.</param>
        /// <returns>
        /// The return code.
        /// </returns>
        public string SubmitFunction(string name1, FieldType type1, object value1, string name2, FieldType type2, object value2, string name3, FieldType type3, object value3, string name4, FieldType type4, object value4, string name5, FieldType type5, object value5, string name6, FieldType type6, object value6, string name7, FieldType type7, object value7, string name8, FieldType type8, object value8, string name9, FieldType type9, object value9, string name10, FieldType type10, object value10, string name11, FieldType type11, object value11, string name12, FieldType type12, object value12, string name13, FieldType type13, object value13, string name14, FieldType type14, object value14)
        {
            this.m_ExchangeListOut.Clear();
            this.AddField(this.m_ExchangeListOut, 1, name1, type1, value1);
            this.AddField(this.m_ExchangeListOut, 2, name2, type2, value2);
            this.AddField(this.m_ExchangeListOut, 3, name3, type3, value3);
            this.AddField(this.m_ExchangeListOut, 4, name4, type4, value4);
            this.AddField(this.m_ExchangeListOut, 5, name5, type5, value5);
            this.AddField(this.m_ExchangeListOut, 6, name6, type6, value6);
            this.AddField(this.m_ExchangeListOut, 7, name7, type7, value7);
            this.AddField(this.m_ExchangeListOut, 8, name8, type8, value8);
            this.AddField(this.m_ExchangeListOut, 9, name9, type9, value9);
            this.AddField(this.m_ExchangeListOut, 10, name10, type10, value10);
            this.AddField(this.m_ExchangeListOut, 11, name11, type11, value11);
            this.AddField(this.m_ExchangeListOut, 12, name12, type12, value12);
            this.AddField(this.m_ExchangeListOut, 13, name13, type13, value13);
            this.AddField(this.m_ExchangeListOut, 14, name14, type14, value14);
            return this.Submit(14);
        }

        /// <summary>
        /// Submits the function.
        /// </summary>
        /// <param name="name1">The name of field 1.</param>
        /// <param name="type1">The type of field 1.</param>
        /// <param name="value1">The value of field 1.</param>
        /// <param name="name2">The name of field 2.</param>
        /// <param name="type2">The type of field 2.</param>
        /// <param name="value2">The value of field 2.</param>
        /// <param name="name3">The name of field 3.</param>
        /// <param name="type3">The type of field 3.</param>
        /// <param name="value3">The value of field 3.</param>
        /// <param name="name4">The name of field 4.</param>
        /// <param name="type4">The type of field 4.</param>
        /// <param name="value4">The value of field 4.</param>
        /// <param name="name5">The name of field 5.</param>
        /// <param name="type5">The type of field 5.</param>
        /// <param name="value5">The value of field 5.</param>
        /// <param name="name6">The name of field 6.</param>
        /// <param name="type6">The type of field 6.</param>
        /// <param name="value6">The value of field 6.</param>
        /// <param name="name7">The name of field 7.</param>
        /// <param name="type7">The type of field 7.</param>
        /// <param name="value7">The value of field 7.</param>
        /// <param name="name8">The name of field 8.</param>
        /// <param name="type8">The type of field 8.</param>
        /// <param name="value8">The value of field 8.</param>
        /// <param name="name9">The name of field 9.</param>
        /// <param name="type9">The type of field 9.</param>
        /// <param name="value9">The value of field 9.</param>
        /// <param name="name10">The name of field 10.</param>
        /// <param name="type10">The type of field 10.</param>
        /// <param name="value10">The value of field 10.</param>
        /// <param name="name11">The name of field 11.</param>
        /// <param name="type11">The type of field 11.</param>
        /// <param name="value11">The value of field 11.</param>
        /// <param name="name12">The name of field 12.</param>
        /// <param name="type12">The type of field 12.</param>
        /// <param name="value12">The value of field 12.</param>
        /// <param name="name13">The name of field 13.</param>
        /// <param name="type13">The type of field 13.</param>
        /// <param name="value13">The value of field 13.</param>
        /// <param name="name14">The name of field 14.</param>
        /// <param name="type14">The type of field 14.</param>
        /// <param name="value14">The value of field 14.</param>
        /// <param name="name15">The name of field 15.</param>
        /// <param name="type15">The type of field 15.</param>
        /// <param name="value15">The value of field 15.</param>
        /// <returns>
        /// The return code.
        /// </returns>
        public string SubmitFunction(string name1, FieldType type1, object value1, string name2, FieldType type2, object value2, string name3, FieldType type3, object value3, string name4, FieldType type4, object value4, string name5, FieldType type5, object value5, string name6, FieldType type6, object value6, string name7, FieldType type7, object value7, string name8, FieldType type8, object value8, string name9, FieldType type9, object value9, string name10, FieldType type10, object value10, string name11, FieldType type11, object value11, string name12, FieldType type12, object value12, string name13, FieldType type13, object value13, string name14, FieldType type14, object value14, string name15, FieldType type15, object value15)
        {
            // This is the largest overload. Parameter numbers 1 to 15 map to the hex digits 1 to F
            // in the field names.
            this.m_ExchangeListOut.Clear();
            this.AddField(this.m_ExchangeListOut, 1, name1, type1, value1);
            this.AddField(this.m_ExchangeListOut, 2, name2, type2, value2);
            this.AddField(this.m_ExchangeListOut, 3, name3, type3, value3);
            this.AddField(this.m_ExchangeListOut, 4, name4, type4, value4);
            this.AddField(this.m_ExchangeListOut, 5, name5, type5, value5);
            this.AddField(this.m_ExchangeListOut, 6, name6, type6, value6);
            this.AddField(this.m_ExchangeListOut, 7, name7, type7, value7);
            this.AddField(this.m_ExchangeListOut, 8, name8, type8, value8);
            this.AddField(this.m_ExchangeListOut, 9, name9, type9, value9);
            this.AddField(this.m_ExchangeListOut, 10, name10, type10, value10);
            this.AddField(this.m_ExchangeListOut, 11, name11, type11, value11);
            this.AddField(this.m_ExchangeListOut, 12, name12, type12, value12);
            this.AddField(this.m_ExchangeListOut, 13, name13, type13, value13);
            this.AddField(this.m_ExchangeListOut, 14, name14, type14, value14);
            // Parameter 15 uses the names "LOPNIFNME", "LOPNIFTYP", "LOPNIFCHR" and "LOPNIFP309".
            this.AddField(this.m_ExchangeListOut, 15, name15, type15, value15);
            // This results in 45 parameter fields, followed by 9 main fields.
            return this.Submit(15);
        }
    }
}
