using System;
using System.Collections.Generic;

namespace LorvaVel.EntityModel
{
    /// <summary>
    /// Provides access to common IBM i server (AS400) services.
    /// </summary>
    /// <remarks>
    /// Each service call obtains a session from the owning <see cref="Context"/>.
    /// </remarks>
    public class IbmServices
    {
        /// <summary>
        /// Shared with the data areas and spool files created here, so they can get sessions of
        /// their own later.
        /// </summary>
        private readonly Context context;

        /// <summary>
        /// Every service call takes its own handle and disposes it at the end of its using block.
        /// No session is kept between calls.
        /// </summary>
        private SessionHandle GetSession()
        {
            return context.GetSession(null, true);
        }

        internal IbmServices(Context context)
        {
            this.context = context;
        }

        /// <summary>
        /// Executes an AS400 command.
        /// </summary>
        /// <param name="command">Command to execute.</param>
        public void ExecuteCommand(string command)
        {
            using (SessionHandle handle = GetSession())
            {
                IBMi session = (IBMi)handle;
                string result = session.ExecuteCommand(command);
                // Session errors are raised first as the typed exception. The result check below
                // then catches any other answer that is not "OK".
                ExceptionHelper.ThrowOnFail(session, typeof(IbmExecuteOSCommandFailException));

                // Any reply other than the exact string "OK" counts as a failure.
                if (result != "OK")
                {
                    throw new IbmExecuteOSCommandFailException("An error has occurred while executing OS command: " + command);
                }
            }
        }

        /// <summary>
        /// Retrieves the last spool file associated to the session job.
        /// </summary>
        /// <param name="name">Name of spool file to retrieve.</param>
        /// <param name="formatOption">Specifies the print control character options to use when formatting.</param>
        /// <returns>Array of spool file lines.</returns>
        public string[] GetLastSpoolFile(string name, IbmSpoolFilePrintControlCharacter formatOption)
        {
            return GetLastSpoolFileImpl(name, formatOption);
        }

        /// <summary>
        /// Retrieves the last spool file associated to the session job.
        /// </summary>
        /// <param name="name">Name of spool file to retrieve.</param>
        /// <returns>Array of spool file lines.</returns>
        public string[] GetLastSpoolFile(string name)
        {
            return GetLastSpoolFileImpl(name, null);
        }

        /// <summary>
        /// The nullable option lets both public overloads share one body; null means no option was
        /// given.
        /// </summary>
        private string[] GetLastSpoolFileImpl(string name, IbmSpoolFilePrintControlCharacter? formatOption)
        {
            using (SessionHandle handle = GetSession())
            {
                IBMi session = (IBMi)handle;

                List<string> lines = new List<string>();
                // Without a format option, the overload without a print control argument is used,
                // and the server picks the formatting.
                var result = formatOption.HasValue
                    ? session.GetLastSpoolFile(name, Map(formatOption.Value), lines)
                    : session.GetLastSpoolFile(name, lines);

                ExceptionHelper.ThrowOnFail(session, typeof(IbmGetSpoolFileFailException));

                if (result != "OK")
                {
                    throw new IbmGetSpoolFileFailException(string.Format(Res.Text("Fail to retrieve the last spool file, name = {0}"), name));
                }

                // The list is filled by the session call and returned as an array copy.
                return lines.ToArray();
            }
        }

        /// <summary>
        /// Retrieves the content of a specific spool file.
        /// </summary>
        /// <param name="name">Spool file name.</param>
        /// <param name="jobName">Spool file job name.</param>
        /// <param name="jobUserName">Spool file job user name.</param>
        /// <param name="jobNumber">Spool file job number.</param>
        /// <param name="number">Spool file number.</param>
        /// <param name="formatOption">Specifies the print control character options to use when formatting.</param>
        /// <returns>Array of spool file lines.</returns>
        public string[] GetSpoolFile(string name, string jobName, string jobUserName, int jobNumber, int number, IbmSpoolFilePrintControlCharacter formatOption)
        {
            return GetSpoolFileImpl(name, jobName, jobUserName, jobNumber, number, formatOption);
        }

        /// <summary>
        /// Retrieves the content of a specific spool file.
        /// </summary>
        /// <param name="name">Spool file name.</param>
        /// <param name="jobName">Spool file job name.</param>
        /// <param name="jobUserName">Spool file job user name.</param>
        /// <param name="jobNumber">Spool file job number.</param>
        /// <param name="number">Spool file number.</param>
        /// <returns>Array of spool file lines.</returns>
        public string[] GetSpoolFile(string name, string jobName, string jobUserName, int jobNumber, int number)
        {
            return GetSpoolFileImpl(name, jobName, jobUserName, jobNumber, number, null);
        }

        /// <summary>
        /// Shares one body between the two public overloads; a null formatOption selects the call
        /// without print control.
        /// </summary>
        private string[] GetSpoolFileImpl(string name, string jobName, string jobUserName, int jobNumber, int number, IbmSpoolFilePrintControlCharacter? formatOption)
        {
            using (SessionHandle handle = GetSession())
            {
                IBMi session = (IBMi)handle;

                List<string> lines = new List<string>();
                var result = formatOption.HasValue
                    ? session.GetSpoolFile(name, jobName, jobUserName, jobNumber, number, Map(formatOption.Value), lines)
                    : session.GetSpoolFile(name, jobName, jobUserName, jobNumber, number, lines);

                ExceptionHelper.ThrowOnFail(session, typeof(IbmGetSpoolFileFailException));

                if (result != "OK")
                {
                    string message = "Fail to get the spool file, name={0}, job={1}, jobuser={2}, jobno={3},no={4}";
                    message = string.Format(message, name, jobName, jobUserName, jobNumber, number);

                    throw new IbmGetSpoolFileFailException(message);
                }

                return lines.ToArray();
            }
        }

        /// <summary>
        /// Retrieves the object list from an AS400 library.
        /// </summary>
        /// <param name="library">Library to retrieve objects from.</param>
        /// <returns>An array of IBMi objects.</returns>
        public IbmOSObject[] GetObjectList(string library)
        {
            // "*ALL" asks for objects of every type.
            return GetObjectList(library, "*ALL");
        }

        /// <summary>
        /// Retrieves the object list of object type from an AS400 library.
        /// </summary>
        /// <param name="library">Library to retrieve objects from.</param>
        /// <param name="objectType">OS object type filter.</param>
        /// <returns>An array of IBMi objects.</returns>
        public IbmOSObject[] GetObjectList(string library, string objectType)
        {
            using (SessionHandle handle = GetSession())
            {
                IBMi session = (IBMi)handle;
                // The session fills this list. If the call fails, an exception is thrown before
                // any of it is used.
                var results = new List<IBMiObjectDetails>();
                string result = session.GetObjectList(library, objectType, results);
                ExceptionHelper.ThrowOnFail(session, typeof(IbmOSFailGetObjectListException));

                if (result != "OK")
                {
                    throw new IbmOSFailGetObjectListException("Fail to retrieve OS object list in library: " + library);
                }

                // Server object details are copied into the library's own IbmOSObject type, so
                // callers never see the session-level type.
                var list = new List<IbmOSObject>();
                foreach (var details in results)
                {
                    IbmOSObject ibmobj = new IbmOSObject(details.name, details.library, details.type, details.description);
                    list.Add(ibmobj);
                }

                return list.ToArray();
            }
        }

        /// <summary>
        /// Sends an email message through the IBM's Sendmail interface.
        /// </summary>
        /// <param name="message">Message instance containing the email to send.</param>
        /// <remarks>
        /// This interface uses the IBM SendMail interface and required functionality on the iSeries server.
        /// </remarks>
        public void SendMail(IbmMailMessage message)
        {
            using (SessionHandle handle = GetSession())
            {
                IBMi session = (IBMi)handle;

                var sender = message.Sender;
                // The sender is fixed when the email object is created; recipients, text and
                // options are added afterwards.
                var email = session.IBMiEmail(sender.DisplayName, sender.Address);

                // Add mail message
                string[] lines = message.Body.Split(new string[] { "\n" }, StringSplitOptions.None);
                foreach (string line in lines)
                {
                    // Trim also removes the '\r' left over when the body uses "\r\n", because the
                    // split is on "\n" only.
                    string lineToAdd = line.Trim();
                    const int lineLength = 255;
                    int processed = 0;

                    // A line that is empty after trimming never enters this loop and adds no text.
                    // Blank lines of the body are therefore dropped.
                    while (processed < lineToAdd.Length)
                    {
                        // Each line is sent in pieces of at most 255 characters. A 600-character
                        // line goes out as 255, 255 and 90 characters.
                        string currLine = lineToAdd.Substring(processed, Math.Min(lineLength, lineToAdd.Length - processed));
                        int currLength = currLine.Length;
                        currLine = currLine.TrimEnd();

                        // This advances by the length before TrimEnd, so trimming a piece never
                        // shifts the start of the next one.
                        processed += currLength;
                        // Only the last piece of a source line asks for a line break, so the
                        // pieces of one body line are joined again on the server.
                        bool addNewLine = ((lineToAdd.Length - processed) <= 0);
                        email.AddLineOfText(currLine, addNewLine);
                    }
                }

                foreach (var to in message.ToList)
                {
                    email.AddRecipientMain(to.DisplayName, to.Address);
                }

                foreach (var cc in message.CCList)
                {
                    email.AddRecipientCC(cc.DisplayName, cc.Address);
                }

                foreach (var bcc in message.BCCList)
                {
                    email.AddRecipientBCC(bcc.DisplayName, bcc.Address);
                }

                // Attachments are passed by path and display name; the file is read only by the
                // send call.
                foreach (var attach in message.Attachments)
                {
                    email.AddAttachment(attach.Path, attach.DisplayName);
                }

                email.Subject = message.Subject;

                // An empty or blank content type leaves the email's own setting untouched. The
                // same rule applies to the CCSID below.
                if (message.ContentType.Trim().Length > 0)
                {
                    email.ContentType = message.ContentType;
                }

                if (message.CCSID.Trim().Length > 0)
                {
                    email.MessageCCSID = message.CCSID;
                }

                email.Importance = Map(message.Importance);
                email.Sensitivity = Map(message.Sensitivity);
                email.Priority = Map(message.Priority);

                string result = email.Send();
                // This checks the email object, not the session, because the send errors are
                // recorded there.
                ExceptionHelper.ThrowOnFail(email);

                if (result != "OK")
                {
                    throw new IbmSendMailFailException("Send mail failed.");
                }
            }
        }

        /// <summary>
        /// Calls a program (or routine) on the AS400 server.
        /// </summary>
        /// <param name="programName">AS400 program to call.</param>
        /// <param name="parameters">Program parameters.</param>
        /// <remarks>
        /// Upon program return any value passed with an output direction are set (on this call) to their appropriate return value.
        /// </remarks><exception cref="System.InvalidOperationException">There are more than 15 parameters defined</exception>
        public void CallProgram(string programName, params IbmProgramParameter[] parameters)
        {
            using (SessionHandle handle = GetSession())
            {
                IBMi session = (IBMi)handle;

                // This check runs inside the using block, so the session handle is still disposed
                // when it throws.
                if (parameters.Length > 15)
                {
                    throw new InvalidOperationException(Res.Text("Maximum of 15 parameters can be passed when calling a program"));
                }

                var argumentType = new IBMi3GLCallTypes[parameters.Length];
                var argumentDirection = new IBMiParameterDirection[parameters.Length];
                // The three arrays are index-aligned with parameters; the server call reads
                // position i of each as one argument.
                object[] arguments = new object[parameters.Length];

                for (int index = 0; index < parameters.Length; index++)
                {
                    argumentType[index] = Map(parameters[index].Type);
                    argumentDirection[index] = Map(parameters[index].Direction);
                    arguments[index] = parameters[index].Value;
                }

                // The arguments array goes to the server call, which may overwrite its entries
                // with output values.
                var result = session.IBMi3GLCall(programName, argumentType, argumentDirection, arguments);
                ExceptionHelper.ThrowOnFail(session, typeof(IbmCallProgramFailException));
                if (result != "OK")
                {
                    throw new IbmCallProgramFailException(string.Format(Res.Text("Fail to call program: {0}"), programName));
                }

                // Only output and input/output arguments are copied back into the caller's
                // parameter objects, using the values the call left in the arguments array.
                // Input-only parameters keep their original values.
                for (int index = 0; index < parameters.Length; index++)
                {
                    if ((argumentDirection[index] == IBMiParameterDirection.OutputOnly) ||
                        (argumentDirection[index] == IBMiParameterDirection.InputAndOutput))
                    {
                        parameters[index].Value = arguments[index];
                    }
                }
            }
        }

        /// <summary>
        /// Submit a process or routine to the AS400 server for background processing.
        /// </summary>
        /// <param name="processName">Name of process model to submit.</param>
        /// <param name="functionName">Name of routine to submit.</param>
        /// <param name="info">Submission info pertaining to this job.</param>
        /// <param name="parameters">Job parameters.</param>
        /// <exception cref="System.InvalidOperationException">There are more than 15 parameters defined</exception>
        public void Submit(string processName, string functionName, IbmSubmitInfo info, params IbmSubmitParameter[] parameters)
        {
            SubmitImpl(processName, functionName, info, parameters);
        }

        /// <summary>
        /// Submit a process to the AS400 server for background processing.
        /// </summary>
        /// <param name="processName">Name of process model to submit.</param>
        /// <param name="info">Submission info pertaining to this job.</param>
        /// <param name="parameters">Job parameters.</param>
        /// <exception cref="System.InvalidOperationException">There are more than 15 parameters defined</exception>
        public void Submit(string processName, IbmSubmitInfo info, params IbmSubmitParameter[] parameters)
        {
            SubmitImpl(processName, null, info, parameters);
        }

        private void SubmitImpl(string processName, string functionName, IbmSubmitInfo info, IbmSubmitParameter[] parameters)
        {
            // The limit is checked before a session is taken, so a rejected call never acquires a
            // session.
            if (parameters.Length > 15)
            {
                throw new InvalidOperationException("A maximum of 15 parameters can be passed when submitting a process/function");
            }

            using (SessionHandle handle = GetSession())
            {
                IBMi session = (IBMi)handle;

                IBMiSubmit submit;
                if (functionName == null)
                {
                    submit = session.IBMiSubmit(processName);
                }
                else
                {
                    submit = session.IBMiSubmit(processName, functionName);
                }

                // All job settings are copied as given; null values are passed through to the
                // submit object.
                submit.JobDescription = info.JobDescription;
                submit.JobDescriptionLibrary = info.JobDescriptionLibrary;
                submit.JobName = info.JobName;
                submit.JobQueue = info.JobQueue;
                submit.JobQueueLibrary = info.JobQueueLibrary;
                submit.OutputQueue = info.OutputQueue;
                submit.OutputQueueLibrary = info.OutputQueueLibrary;

                string[] names = new string[parameters.Length];
                LorvaVel.FieldType[] types = new LorvaVel.FieldType[parameters.Length];
                object[] values = new object[parameters.Length];

                for (int index = 0; index < parameters.Length; index++)
                {
                    names[index] = parameters[index].Name;
                    types[index] = Map(parameters[index].Type);
                    values[index] = parameters[index].Value;
                }

                // The counters are incremented as the arguments are evaluated, left to right, so
                // each name, type and value stay matched. For example, case 2 reads indexes 0,0,0
                // and then 1,1,1.
                int n = 0, t = 0, v = 0; // so we can write in compact form
                string result;

                // Each count from 1 to 15 needs its own SubmitFunction overload. Zero parameters
                // falls to default and calls the overload with no arguments; counts above 15 are
                // already rejected.
                switch (parameters.Length)
                {
                    case 1: result = submit.SubmitFunction(names[n++], types[t++], values[v++]); break;
                    case 2: result = submit.SubmitFunction(names[n++], types[t++], values[v++], names[n++], types[t++], values[v++]); break;
                    case 3: result = submit.SubmitFunction(names[n++], types[t++], values[v++], names[n++], types[t++], values[v++], names[n++], types[t++], values[v++]); break;
                    case 4: result = submit.SubmitFunction(names[n++], types[t++], values[v++], names[n++], types[t++], values[v++], names[n++], types[t++], values[v++], names[n++], types[t++], values[v++]); break;
                    case 5: result = submit.SubmitFunction(names[n++], types[t++], values[v++], names[n++], types[t++], values[v++], names[n++], types[t++], values[v++], names[n++], types[t++], values[v++], names[n++], types[t++], values[v++]); break;
                    case 6: result = submit.SubmitFunction(names[n++], types[t++], values[v++], names[n++], types[t++], values[v++], names[n++], types[t++], values[v++], names[n++], types[t++], values[v++], names[n++], types[t++], values[v++], names[n++], types[t++], values[v++]); break;
                    case 7: result = submit.SubmitFunction(names[n++], types[t++], values[v++], names[n++], types[t++], values[v++], names[n++], types[t++], values[v++], names[n++], types[t++], values[v++], names[n++], types[t++], values[v++], names[n++], types[t++], values[v++], names[n++], types[t++], values[v++]); break;
                    case 8: result = submit.SubmitFunction(names[n++], types[t++], values[v++], names[n++], types[t++], values[v++], names[n++], types[t++], values[v++], names[n++], types[t++], values[v++], names[n++], types[t++], values[v++], names[n++], types[t++], values[v++], names[n++], types[t++], values[v++], names[n++], types[t++], values[v++]); break;
                    case 9: result = submit.SubmitFunction(names[n++], types[t++], values[v++], names[n++], types[t++], values[v++], names[n++], types[t++], values[v++], names[n++], types[t++], values[v++], names[n++], types[t++], values[v++], names[n++], types[t++], values[v++], names[n++], types[t++], values[v++], names[n++], types[t++], values[v++], names[n++], types[t++], values[v++]); break;
                    case 10: result = submit.SubmitFunction(names[n++], types[t++], values[v++], names[n++], types[t++], values[v++], names[n++], types[t++], values[v++], names[n++], types[t++], values[v++], names[n++], types[t++], values[v++], names[n++], types[t++], values[v++], names[n++], types[t++], values[v++], names[n++], types[t++], values[v++], names[n++], types[t++], values[v++], names[n++], types[t++], values[v++]); break;
                    case 11: result = submit.SubmitFunction(names[n++], types[t++], values[v++], names[n++], types[t++], values[v++], names[n++], types[t++], values[v++], names[n++], types[t++], values[v++], names[n++], types[t++], values[v++], names[n++], types[t++], values[v++], names[n++], types[t++], values[v++], names[n++], types[t++], values[v++], names[n++], types[t++], values[v++], names[n++], types[t++], values[v++], names[n++], types[t++], values[v++]); break;
                    case 12: result = submit.SubmitFunction(names[n++], types[t++], values[v++], names[n++], types[t++], values[v++], names[n++], types[t++], values[v++], names[n++], types[t++], values[v++], names[n++], types[t++], values[v++], names[n++], types[t++], values[v++], names[n++], types[t++], values[v++], names[n++], types[t++], values[v++], names[n++], types[t++], values[v++], names[n++], types[t++], values[v++], names[n++], types[t++], values[v++], names[n++], types[t++], values[v++]); break;
                    case 13: result = submit.SubmitFunction(names[n++], types[t++], values[v++], names[n++], types[t++], values[v++], names[n++], types[t++], values[v++], names[n++], types[t++], values[v++], names[n++], types[t++], values[v++], names[n++], types[t++], values[v++], names[n++], types[t++], values[v++], names[n++], types[t++], values[v++], names[n++], types[t++], values[v++], names[n++], types[t++], values[v++], names[n++], types[t++], values[v++], names[n++], types[t++], values[v++], names[n++], types[t++], values[v++]); break;
                    case 14: result = submit.SubmitFunction(names[n++], types[t++], values[v++], names[n++], types[t++], values[v++], names[n++], types[t++], values[v++], names[n++], types[t++], values[v++], names[n++], types[t++], values[v++], names[n++], types[t++], values[v++], names[n++], types[t++], values[v++], names[n++], types[t++], values[v++], names[n++], types[t++], values[v++], names[n++], types[t++], values[v++], names[n++], types[t++], values[v++], names[n++], types[t++], values[v++], names[n++], types[t++], values[v++], names[n++], types[t++], values[v++]); break;
                    case 15: result = submit.SubmitFunction(names[n++], types[t++], values[v++], names[n++], types[t++], values[v++], names[n++], types[t++], values[v++], names[n++], types[t++], values[v++], names[n++], types[t++], values[v++], names[n++], types[t++], values[v++], names[n++], types[t++], values[v++], names[n++], types[t++], values[v++], names[n++], types[t++], values[v++], names[n++], types[t++], values[v++], names[n++], types[t++], values[v++], names[n++], types[t++], values[v++], names[n++], types[t++], values[v++], names[n++], types[t++], values[v++], names[n++], types[t++], values[v++]); break;
                    default: result = submit.SubmitFunction(); break;
                }

                ExceptionHelper.ThrowOnFail(submit, typeof(IbmSubmitFailException));
                if (result != "OK")
                {
                    // A function name is appended as "process/function" so the message identifies
                    // exactly what was submitted.
                    string process = processName;
                    if (functionName != null)
                    {
                        process = process + "/" + functionName;
                    }

                    throw new IbmSubmitFailException(string.Format(Res.Text("Fail to submit process/function: {0}"), process));
                }
            }
        }

        /// <summary>
        /// Retrieves spool file associated to output queue.
        /// </summary>
        /// <param name="queueName">Output queue name.</param>
        /// <returns>List of SpoolFiles associated to this output queue.</returns>
        public SpoolFile[] GetSpoolFileListForQueue(string queueName)
        {
            return GetSpoolFileListImpl(queueName, null, null);
        }

        /// <summary>
        /// Retrieves spool file associated to output queue.
        /// </summary>
        /// <param name="queueName">Output queue name.</param>
        /// <param name="libraryName">Output queue library name.</param>
        /// <returns>List of SpoolFiles associated to this output queue.</returns>
        public SpoolFile[] GetSpoolFileListForQueue(string queueName, string libraryName)
        {
            return GetSpoolFileListImpl(queueName, libraryName, null);
        }


        /// <summary>
        /// Retrieves spool file associated to a specific user.
        /// </summary>
        /// <param name="userName">User name to retrieve spool file from.</param>
        /// <returns>List of SpoolFiles associated to this user.</returns>
        public SpoolFile[] GetSpoolFileListForUser(string userName)
        {
            return GetSpoolFileListImpl(null, null, userName);
        }

        /// <summary>
        /// Exactly one lookup runs: queue with library, queue alone, or user.
        /// </summary>
        private SpoolFile[] GetSpoolFileListImpl(string queueName, string libraryName, string userName)
        {
            // Each SpoolFile is given the context rather than this session, so it does not depend
            // on the handle disposed at the end of the using block.
            List<SpoolFile> spoolFiles = new List<SpoolFile>();

            using (SessionHandle handle = GetSession())
            {
                IBMi session = (IBMi)handle;

                var list = new List<IBMiSpoolFile>();
                string result;
                // The library is used only together with a queue name. When queueName is null, the
                // user lookup runs and libraryName is ignored.
                if (queueName != null && libraryName != null)
                {
                    result = session.MakeSpoolFileListForQueue(queueName, libraryName, list);
                }
                else if (queueName != null)
                {
                    result = session.MakeSpoolFileListForQueue(queueName, list);
                }
                else
                {
                    result = session.MakeSpoolFileListForUser(userName, list);
                }

                ExceptionHelper.ThrowOnFail(session, typeof(IbmGetSpoolFileListException));
                if (result != "OK")
                {
                    string msg = "Fail to get a spool file list for {0}: {1}";
                    // The key and value name whichever lookup was used, for example "queue:
                    // LIB/OUTQ" or "user: NAME".
                    string key = queueName != null ? "queue" : "user";
                    string value;
                    if (queueName != null)
                    {
                        value = queueName;
                        if (libraryName != null)
                        {
                            value = libraryName + "/" + value;
                        }
                    }
                    else
                    {
                        value = userName;
                    }

                    msg = string.Format(msg, key, value);
                    throw new IbmGetSpoolFileListException(msg);
                }

                foreach (var spool in list)
                {
                    var file = new SpoolFile(context, spool);
                    spoolFiles.Add(file);
                }
            }

            return spoolFiles.ToArray();
        }

        /// <summary>
        /// Reads the complete contents of the specified table as text.
        /// </summary>
        /// <param name="table">Specifies the table name (Physical or Logical table).</param>
        /// <param name="library">Specifies the library in which the table exists.</param>
        /// <param name="member">Specifies the member to read; if not supplied the first member of the table is read.</param>
        /// <returns>A list of table rows. Each row is represented by a character string.</returns>
        public string[] ReadTableAsText(string table, string library, string member)
        {
            using (SessionHandle handle = GetSession())
            {
                IBMi session = (IBMi)handle;

                List<string> rows = new List<string>();
                // A null member reads the table's first member, as the summary states.
                string result = session.ReadTableAsText(table, library, member, rows);
                ExceptionHelper.ThrowOnFail(session, typeof(IbmReadTableFailException));

                if (result != "OK")
                {
                    throw new IbmReadTableFailException(string.Format(Res.Text("Fail to read table {0}/{1}"), library, table));
                }

                return rows.ToArray();
            }
        }


        /// <summary>
        /// Reads the raw binary contents of the specified table.
        /// </summary>
        /// <param name="table">Specifies the table name (Physical or Logical table).</param>
        /// <param name="library">Specifies the library in which the table exists.</param>
        /// <param name="member">Specifies the member to read; if not supplied the first member of the table is read.</param>
        /// <returns>An array of tables row. Each row is a byte array of the content.</returns>
        public byte[][] ReadTableAsBinary(string table, string library, string member)
        {
            using (SessionHandle handle = GetSession())
            {
                IBMi session = (IBMi)handle;

                List<byte[]> rows = new List<byte[]>();
                // Rows come back as raw bytes with no character conversion.
                string result = session.ReadTableAsBinary(table, library, member, rows);
                ExceptionHelper.ThrowOnFail(session, typeof(IbmReadTableFailException));

                if (result != "OK")
                {
                    throw new IbmReadTableFailException(string.Format(Res.Text("Fail to read table {0}/{1}"), library, table));
                }

                return rows.ToArray();
            }
        }

        /// <summary>
        /// Receives the information from the data queue.
        /// </summary>
        /// <param name="name">Data queue name.</param>
        /// <param name="length">Length of the data queue entry. (The value cannot exceed 256 bytes)</param>
        /// <returns>Data from the data queue.</returns>
        /// <exception cref="IbmDataQueueFailException">Failed to receive data from data queue</exception>
        /// <exception cref="ArgumentException">Length cannot exceed 256 bytes</exception>
        public string ReceiveFromDataQueue(string name, int length)
        {
            return ReceiveFromDataQueue(name, length, 0);
        }

        /// <summary>
        /// Receives the information from the data queue.
        /// </summary>
        /// <param name="name">Data queue name.</param>
        /// <param name="length">Length of the data queue entry. (The value cannot exceed 256 bytes)</param>
        /// <param name="wait">Number of seconds that the program will wait for a new data queue entry to be returned.
        /// (Maximum value cannot exceed 99999 seconds)</param>
        /// <returns>Data from the data queue.</returns>
        /// <exception cref="IbmDataQueueFailException">Failed to receive data from data queue</exception>
        /// <exception cref="ArgumentException">Length cannot exceed 256 bytes</exception>
        public string ReceiveFromDataQueue(string name, int length, int wait)
        {
            // The limit is checked before a session is taken.
            if (length > 256)
            {
                throw new ArgumentException(Res.Text("length cannot exceed 256 characters"));
            }

            // Int32.MaxValue is turned into -1 before the range check; otherwise it would be
            // rejected as larger than 99999.
            if (wait == Int32.MaxValue)
            {
                wait = -1;
            }

            // Only the upper bound is checked; values of zero or less are passed through
            // unchanged.
            if (wait > 99999)
            {
                throw new ArgumentException(Res.Text("wait cannot exceed 99999 seconds"));
            }

            using (SessionHandle handle = GetSession())
            {
                var session = (IBMi)handle;
                string data;
                // The cast to short keeps the value because length is at most 256 here.
                string result = session.ReceiveFromDataQueue(name, (short)length, wait, out data);
                ExceptionHelper.ThrowOnFail(session, typeof(IbmDataQueueFailException));

                if (result != "OK")
                {
                    throw new IbmDataQueueFailException(string.Format(Res.Text("Fail to receive data from data queue: {0}"), name));
                }

                return data;
            }
        }

        /// <summary>
        /// Sends entry to a data queue on a remote system.
        /// </summary>
        /// <param name="name">Data queue name.</param>
        /// <param name="length">Length of the data queue entry. (The value cannot exceed 256 bytes)</param>
        /// <param name="data">Data to send.</param>
        /// <exception cref="IbmDataQueueFailException">Failed to send data to data queue</exception>
        /// <exception cref="ArgumentException">Length cannot exceed 256 bytes</exception>
        public void SendToDataQueue(string name, int length, string data)
        {
            // Only the upper limit is checked before the value is cast to short.
            if (length > 256)
            {
                throw new ArgumentException(Res.Text("length cannot exceed 256 characters"));
            }

            using (SessionHandle handle = GetSession())
            {
                var session = (IBMi)handle;
                string result = session.SendToDataQueue(name, (short)length, data);
                ExceptionHelper.ThrowOnFail(session, typeof(IbmDataQueueFailException));

                if (result != "OK")
                {
                    throw new IbmDataQueueFailException(string.Format(Res.Text("Fail to receive data from data queue: {0}"), name));
                }
            }
        }

        /// <summary>
        /// Creates a StringDataArea object that represents a data area on an AS400 system (current library).
        /// </summary>
        /// <param name="name">Name of the data area.</param>
        /// <returns>StringDataArea object.</returns>
        public StringDataArea GetCharacterDataArea(string name)
        {
            // No session is used here. The data area keeps the context and reaches the server only
            // when it is used. A null library means the current library.
            return new StringDataArea(name, null)
                       {
                           Context = context
                       };
        }

        /// <summary>
        /// Creates a StringDataArea object that represents a data area on an AS400 system.
        /// </summary>
        /// <param name="name">Name of the data area.</param>
        /// <param name="library">Name of the library.</param>
        /// <returns>StringDataArea object.</returns>
        public StringDataArea GetCharacterDataArea(string name, string library)
        {
            return new StringDataArea(name, library)
                       {
                           Context = context
                       };
        }

        /// <summary>
        /// Creates a NumericDataArea object that represents a data area on an AS400 system (current library).
        /// </summary>
        /// <param name="name">Name of the data area.</param>
        /// <returns>NumericDataArea object.</returns>
        public NumericDataArea GetNumericDataArea(string name)
        {
            // As with character data areas, a null library means the current library, and the
            // context is attached for later access.
            return new NumericDataArea(name, null)
            {
                Context = context
            };
        }

        /// <summary>
        /// Creates a NumericDataArea object that represents a data area on an AS400 system.
        /// </summary>
        /// <param name="name">Name of the data area.</param>
        /// <param name="library">Name of the library.</param>
        /// <returns>NumericDataArea object.</returns>
        public NumericDataArea GetNumericDataArea(string name, string library)
        {
            return new NumericDataArea(name, library)
            {
                Context = context
            };
        }

        /// <summary>
        /// Values not listed fall back to Normal.
        /// </summary>
        private IBMiEmailImportance Map(IbmMailImportance importance)
        {
            IBMiEmailImportance result = IBMiEmailImportance.Normal;
            switch (importance)
            {
                case IbmMailImportance.High: result = IBMiEmailImportance.High; break;
                case IbmMailImportance.Low: result = IBMiEmailImportance.Low; break;
                case IbmMailImportance.Normal: result = IBMiEmailImportance.Normal; break;
            }
            return result;
        }

        /// <summary>
        /// Values not listed fall back to None.
        /// </summary>
        private IBMiEmailSensitivity Map(IbmMailSensitivity s)
        {
            IBMiEmailSensitivity result = IBMiEmailSensitivity.None;
            switch (s)
            {
                case IbmMailSensitivity.Confidential: result = IBMiEmailSensitivity.Confidential; break;
                case IbmMailSensitivity.None: result = IBMiEmailSensitivity.None; break;
                case IbmMailSensitivity.Personal: result = IBMiEmailSensitivity.Personal; break;
                case IbmMailSensitivity.Private: result = IBMiEmailSensitivity.Private; break;
            }
            return result;
        }

        /// <summary>
        /// Values not listed fall back to Normal.
        /// </summary>
        private IBMiEmailPriority Map(IbmMailPriority p)
        {
            IBMiEmailPriority result = IBMiEmailPriority.Normal;
            switch (p)
            {
                case IbmMailPriority.Low: result = IBMiEmailPriority.Low; break;
                case IbmMailPriority.Normal: result = IBMiEmailPriority.Normal; break;
                case IbmMailPriority.Urgent: result = IBMiEmailPriority.Urgent; break;
            }
            return result;
        }

        /// <summary>
        /// Values not listed fall back to the target enum's default value.
        /// </summary>
        private IBMiSpoolFilePrintControlCharacter Map(IbmSpoolFilePrintControlCharacter p)
        {
            IBMiSpoolFilePrintControlCharacter result = default(IBMiSpoolFilePrintControlCharacter);
            switch (p)
            {
                case IbmSpoolFilePrintControlCharacter.FirstCharacter: result = IBMiSpoolFilePrintControlCharacter.FirstCharacter; break;
                case IbmSpoolFilePrintControlCharacter.None: result = IBMiSpoolFilePrintControlCharacter.None; break;
                case IbmSpoolFilePrintControlCharacter.SkipAndSpaceBefore: result = IBMiSpoolFilePrintControlCharacter.SkipAndSpaceBefore; break;
            }
            return result;
        }

        /// <summary>
        /// Field types are converted by Field.ToDaltavoFieldType, so the mapping lives in one
        /// place.
        /// </summary>
        private LorvaVel.FieldType Map(FieldType p)
        {
            return Field.ToDaltavoFieldType(p);
        }

        /// <summary>
        /// Values not listed fall back to the default direction value, which is then never copied
        /// back after the call unless that default is an output direction.
        /// </summary>
        private IBMiParameterDirection Map(IbmProgramParameterDirection p)
        {
            IBMiParameterDirection result = default(IBMiParameterDirection);
            switch (p)
            {
                case IbmProgramParameterDirection.Both: result = IBMiParameterDirection.InputAndOutput; break;
                case IbmProgramParameterDirection.Input: result = IBMiParameterDirection.InputOnly; break;
                case IbmProgramParameterDirection.Output: result = IBMiParameterDirection.OutputOnly; break;
            }
            return result;
        }

        private IBMi3GLCallTypes Map(IbmProgramParameterType p)
        {
            // This is a plain numeric cast, so it is correct only while both enums keep the same
            // underlying values.
            return (IBMi3GLCallTypes)((int)p);
        }
    }
}
