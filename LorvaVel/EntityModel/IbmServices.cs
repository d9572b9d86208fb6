using System;
using System.Collections.Generic;

using LorvaVel;

namespace LorvaVel.EntityModel
{
    /// <summary>
    /// Provides simplified interface to IBM i only.
    /// </summary>
    public class IbmServices
    {
        /// <summary>
        /// Data areas created here get this same context, so their sessions come from it.
        /// </summary>
        private readonly Context context;

        private SessionHandle GetSession()
        {
            // Every public call opens its own session through this method and disposes it in a
            // using block. No session is kept between calls.
            return context.GetSession(null, true);
        }

        internal IbmServices(Context context)
        {
            this.context = context;
        }

        /// <summary>
        /// Execute an OS command.
        /// </summary>
        /// <param name="command">The command to execute.</param>
        /// <exception cref="IbmExecuteOSCommandFailException" />
        public void ExecuteCommand(string command)
        {
            using (SessionHandle s = GetSession())
            {
                IBMi i = (IBMi)s;
                string result = i.ExecuteCommand(command);

                // Host-side failures are raised first as the given exception type. A non-"OK"
                // result string is checked only after that.
                ExceptionHelper.ThrowOnFail(i, typeof(IbmExecuteOSCommandFailException));
                if (result != "OK")
                {
                    throw new IbmExecuteOSCommandFailException("An error has occurred while executing OS command: " + command);
                }
            }
        }

        /// <summary>
        /// Get the last spool file.
        /// </summary>
        /// <param name="name">Name of the spool file is copied from.</param>
        /// <param name="formatOption">Format option.</param>
        /// <exception cref="IbmGetSpoolFileFailException" />
        public string[] GetLastSpoolFile(string name, IbmSpoolFilePrintControlCharacter formatOption)
        {
            return GetLastSpoolFileImpl(name, formatOption);
        }

        /// <summary>
        /// Get the last spool file.
        /// </summary>
        /// <param name="name">Name of the spool file is copied from.</param>
        /// <exception cref="IbmGetSpoolFileFailException" />
        public string[] GetLastSpoolFile(string name)
        {
            return GetLastSpoolFileImpl(name, null);
        }

        private string[] GetLastSpoolFileImpl(string name, IbmSpoolFilePrintControlCharacter? formatOption)
        {
            using (SessionHandle s = GetSession())
            {
                IBMi i = (IBMi)s;
                List<string> data = new List<string>();
                string result;

                // A null option picks the host overload without a format argument, not the None
                // mapping.
                if (formatOption != null)
                {
                    result = i.GetLastSpoolFile(name, Map(formatOption.Value), data);
                }
                else
                {
                    result = i.GetLastSpoolFile(name, data);
                }

                ExceptionHelper.ThrowOnFail(i, typeof(IbmGetSpoolFileFailException));
                if (result != "OK")
                {
                    throw new IbmGetSpoolFileFailException(string.Format(Res.Text("Fail to retrieve the last spool file, name = {0}"), name));
                }

                return data.ToArray();
            }
        }

        /// <summary>
        /// Get a spool file.
        /// </summary>
        /// <param name="name">Name of the spool file.</param>
        /// <param name="jobName">Job name of the spool file.</param>
        /// <param name="jobUserName">Job user name of the spool file.</param>
        /// <param name="jobNumber">Job number of the spool file.</param>
        /// <param name="number">Number of the spool file.</param>
        /// <param name="formatOption">Format option.</param>
        /// <exception cref="IbmGetSpoolFileFailException" />
        public string[] GetSpoolFile(string name, string jobName, string jobUserName, int jobNumber, int number, IbmSpoolFilePrintControlCharacter formatOption)
        {
            return GetSpoolFileImpl(name, jobName, jobUserName, jobNumber, number, formatOption);
        }

        /// <summary>
        /// Get a spool file.
        /// </summary>
        /// <param name="name">Name of the spool file.</param>
        /// <param name="jobName">Job name of the spool file.</param>
        /// <param name="jobUserName">Job user name of the spool file.</param>
        /// <param name="jobNumber">Job number of the spool file.</param>
        /// <param name="number">Number of the spool file.</param>
        /// <exception cref="IbmGetSpoolFileFailException" />
        public string[] GetSpoolFile(string name, string jobName, string jobUserName, int jobNumber, int number)
        {
            return GetSpoolFileImpl(name, jobName, jobUserName, jobNumber, number, null);
        }

        private string[] GetSpoolFileImpl(string name, string jobName, string jobUserName, int jobNumber, int number, IbmSpoolFilePrintControlCharacter? formatOption)
        {
            using (SessionHandle s = GetSession())
            {
                IBMi i = (IBMi)s;
                List<string> data = new List<string>();
                string result;

                // A null option picks the overload without a format argument, as in
                // GetLastSpoolFileImpl.
                if (formatOption != null)
                {
                    result = i.GetSpoolFile(name, jobName, jobUserName, jobNumber, number, Map(formatOption.Value), data);
                }
                else
                {
                    result = i.GetSpoolFile(name, jobName, jobUserName, jobNumber, number, data);
                }

                ExceptionHelper.ThrowOnFail(i, typeof(IbmGetSpoolFileFailException));
                if (result != "OK")
                {
                    string message = "Fail to get the spool file, name={0}, job={1}, jobuser={2}, jobno={3},no={4}";
                    message = string.Format(message, name, jobName, jobUserName, jobNumber, number);
                    throw new IbmGetSpoolFileFailException(message);
                }

                return data.ToArray();
            }
        }

        /// <summary>
        /// Get a list of OS objects in a library.
        /// </summary>
        /// <param name="library">The library to get list from.</param>
        /// <exception cref="IbmOSFailGetObjectListException" />
        public IbmOSObject[] GetObjectList(string library)
        {
            // "*ALL" is passed as the object type, so the list is not filtered.
            return GetObjectList(library, "*ALL");
        }

        /// <summary>
        /// Get a list of OS objects in a library.
        /// </summary>
        /// <param name="library">The library to get list from.</param>
        /// <param name="objectType">Object of the objects retrieved.</param>
        /// <exception cref="IbmOSFailGetObjectListException" />
        public IbmOSObject[] GetObjectList(string library, string objectType)
        {
            using (SessionHandle s = GetSession())
            {
                IBMi i = (IBMi)s;
                List<IBMiObjectDetails> objects = new List<IBMiObjectDetails>();
                string result = i.GetObjectList(library, objectType, objects);

                ExceptionHelper.ThrowOnFail(i, typeof(IbmOSFailGetObjectListException));
                if (result != "OK")
                {
                    throw new IbmOSFailGetObjectListException("Fail to retrieve OS object list in library: " + library);
                }

                List<IbmOSObject> ret = new List<IbmOSObject>();
                // Each host object is copied into an IbmOSObject, so callers get only name,
                // library, type and description.
                foreach (IBMiObjectDetails peer in objects)
                {
                    IbmOSObject ose = new IbmOSObject(peer.name, peer.library, peer.type, peer.description);
                    ret.Add(ose);
                }

                return ret.ToArray();
            }
        }

        /// <summary>
        /// Send an email message.
        /// </summary>
        /// <param name="message">Message to be sent.</param>
        /// <exception cref="IbmSendMailFailException" />
        public void SendMail(IbmMailMessage message)
        {
            using (SessionHandle s = GetSession())
            {
                IBMi i = (IBMi)s;
                IbmMailAddress sender = message.Sender;

                IBMiEmail email = i.IBMiEmail(sender.DisplayName, sender.Address);

                // prepare body
                const int LINE_LENGTH = 255;
                // The body is split on "\n" only, so a "\r" before it stays at the line end until
                // Trim removes it. A blank line produces no call to AddLineOfText.
                string[] lines = message.Body.Split(new string[] { "\n" }, StringSplitOptions.None);
                foreach (string tmp in lines)
                {
                    // Trimming here means the loop below never ends on trailing blanks, so the
                    // last chunk always carries the final non-blank character.
                    string line = tmp.Trim();

                    // put a line separator if length > 255
                    for (int idx = 0; idx < line.Length; /* below */)
                    {
                        string subline = line.Substring(idx, Math.Min(LINE_LENGTH, line.Length - idx));
                        string toAdd = subline;
                        toAdd = toAdd.TrimEnd();
                        idx += toAdd.Length;
                        // last is true only for the chunk that reaches the end of the trimmed
                        // line, so AddLineOfText is told where each source line ends.
                        bool last = (line.Length - idx) <= 0;
                        email.AddLineOfText(toAdd, last);
                    }
                }

                foreach (IbmMailAddress ma in message.ToList)
                {
                    email.AddRecipientMain(ma.DisplayName, ma.Address);
                }

                foreach (IbmMailAddress ma in message.CCList)
                {
                    email.AddRecipientCC(ma.DisplayName, ma.Address);
                }

                foreach (IbmMailAddress ma in message.BCCList)
                {
                    email.AddRecipientBCC(ma.DisplayName, ma.Address);
                }

                foreach (IbmMailAttachment ma in message.Attachments)
                {
                    email.AddAttachment(ma.Path, ma.DisplayName);
                }
                
                email.Subject = message.Subject;
                
                // Empty or blank ContentType and CCSID leave the email's own values untouched.
                // Both must be non-null because Trim is called on them.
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

                // No exception type is passed here, unlike the other calls in this class.
                ExceptionHelper.ThrowOnFail(email);
                if (result != "OK")
                {
                    throw new IbmSendMailFailException("Send mail failed.");
                }
            }
        }

        // - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - -
        // Call program

        public void CallProgram(string programName, params IbmProgramParameter[] parameters)
        {
            using (SessionHandle s = GetSession())
            {
                IBMi i = (IBMi)s;

                // The limit is checked after the session is opened, so the session is still
                // disposed when this throws.
                if (parameters.Length > 15)
                {
                    throw new InvalidOperationException(Res.Text("Maximum of 15 parameters can be passed when calling a program"));
                }

                IBMi3GLCallTypes[] types = new IBMi3GLCallTypes[parameters.Length];
                IBMiParameterDirection[] directions = new IBMiParameterDirection[parameters.Length];
                object[] values = new object[parameters.Length];

                for (int idx = 0; idx < parameters.Length; idx++)
                {
                    types[idx] = Map(parameters[idx].Type);
                    directions[idx] = Map(parameters[idx].Direction);
                    values[idx] = parameters[idx].Value;
                }

                // types, directions and values are parallel arrays indexed like parameters. The
                // order must not change between building them and copying results back.
                string result = i.IBMi3GLCall(programName, types, directions, values);
                ExceptionHelper.ThrowOnFail(i, typeof(IbmCallProgramFailException));
                if (result != "OK")
                {
                    throw new IbmCallProgramFailException(string.Format(Res.Text("Fail to call program: {0}"), programName));
                }

                // update parms
                for (int idx = 0; idx < parameters.Length; idx++)
                {
                    if (directions[idx] == IBMiParameterDirection.OutputOnly
                        || directions[idx] == IBMiParameterDirection.InputAndOutput)
                    {
                        parameters[idx].Value = values[idx];
                    }
                }
            }
        }

        // -------------------------------------------------

        public void Submit(string processName, string functionName, IbmSubmitInfo info, params IbmSubmitParameter[] parameters)
        {
            SubmitImpl(processName, functionName, info, parameters);
        }

        public void Submit(string processName, IbmSubmitInfo info, params IbmSubmitParameter[] parameters)
        {
            SubmitImpl(processName, null, info, parameters);
        }

        private void SubmitImpl(string processName, string functionName, IbmSubmitInfo info, IbmSubmitParameter[] parameters)
        {
            // This limit matches the highest case in the switch below. It is checked before a
            // session is opened.
            if (parameters.Length > 15)
            {
                throw new InvalidOperationException("A maximum of 15 parameters can be passed when submitting a process/function");
            }

            using (SessionHandle s = GetSession())
            {
                IBMi i = (IBMi)s;

                IBMiSubmit submit;

                if (functionName == null)
                {
                    submit = i.IBMiSubmit(processName);
                }
                else
                {
                    submit = i.IBMiSubmit(processName, functionName);
                }

                submit.JobDescription = info.JobDescription;
                submit.JobDescriptionLibrary = info.JobDescriptionLibrary;
                submit.JobName = info.JobName;
                submit.JobQueue = info.JobQueue;
                submit.JobQueueLibrary = info.JobQueueLibrary;
                submit.OutputQueue = info.OutputQueue;
                submit.OutputQueueLibrary = info.OutputQueueLibrary;

                string[] parmNames = new string[parameters.Length];
                global::LorvaVel.FieldType[] parmType = new global::LorvaVel.FieldType[parameters.Length];
                object[] parmValue = new object[parameters.Length];

                for (int idx = 0; idx < parameters.Length; idx++)
                {
                    parmNames[idx] = parameters[idx].Name;
                    parmType[idx] = Map(parameters[idx].Type);
                    parmValue[idx] = parameters[idx].Value;
                }

                string result;

                // Each case relies on C#'s left-to-right argument evaluation. The three counters
                // advance together, so name, type and value k always come from the same parameter.
                int _i = 0, _t = 0, _v = 0;

                // SubmitFunction is called with a fixed argument list, so each parameter count
                // from 1 to 15 needs its own case. Zero parameters reach the default case and
                // submit with no arguments. Going above 15 needs both a new case and a change to
                // the check in SubmitImpl.
                switch (parameters.Length)
                {
                    case 1:
                        result = submit.SubmitFunction(parmNames[_i++], parmType[_t++], parmValue[_v++]);
                        break;
                    case 2:
                        result = submit.SubmitFunction(parmNames[_i++], parmType[_t++], parmValue[_v++],
                            parmNames[_i++], parmType[_t++], parmValue[_v++]);
                        break;
                    case 3:
                        result = submit.SubmitFunction(parmNames[_i++], parmType[_t++], parmValue[_v++],
                            parmNames[_i++], parmType[_t++], parmValue[_v++],
                            parmNames[_i++], parmType[_t++], parmValue[_v++]);
                        break;
                    case 4:
                        result = submit.SubmitFunction(parmNames[_i++], parmType[_t++], parmValue[_v++],
                            parmNames[_i++], parmType[_t++], parmValue[_v++],
                            parmNames[_i++], parmType[_t++], parmValue[_v++],
                            parmNames[_i++], parmType[_t++], parmValue[_v++]);
                        break;
                    case 5:
                        result = submit.SubmitFunction(parmNames[_i++], parmType[_t++], parmValue[_v++],
                            parmNames[_i++], parmType[_t++], parmValue[_v++],
                            parmNames[_i++], parmType[_t++], parmValue[_v++],
                            parmNames[_i++], parmType[_t++], parmValue[_v++],
                            parmNames[_i++], parmType[_t++], parmValue[_v++]);
                        break;
                    case 6:
                        result = submit.SubmitFunction(parmNames[_i++], parmType[_t++], parmValue[_v++],
                            parmNames[_i++], parmType[_t++], parmValue[_v++],
                            parmNames[_i++], parmType[_t++], parmValue[_v++],
                            parmNames[_i++], parmType[_t++], parmValue[_v++],
                            parmNames[_i++], parmType[_t++], parmValue[_v++],
                            parmNames[_i++], parmType[_t++], parmValue[_v++]);
                        break;
                    case 7:
                        result = submit.SubmitFunction(parmNames[_i++], parmType[_t++], parmValue[_v++],
                            parmNames[_i++], parmType[_t++], parmValue[_v++],
                            parmNames[_i++], parmType[_t++], parmValue[_v++],
                            parmNames[_i++], parmType[_t++], parmValue[_v++],
                            parmNames[_i++], parmType[_t++], parmValue[_v++],
                            parmNames[_i++], parmType[_t++], parmValue[_v++],
                            parmNames[_i++], parmType[_t++], parmValue[_v++]);
                        break;
                    case 8:
                        result = submit.SubmitFunction(parmNames[_i++], parmType[_t++], parmValue[_v++],
                            parmNames[_i++], parmType[_t++], parmValue[_v++],
                            parmNames[_i++], parmType[_t++], parmValue[_v++],
                            parmNames[_i++], parmType[_t++], parmValue[_v++],
                            parmNames[_i++], parmType[_t++], parmValue[_v++],
                            parmNames[_i++], parmType[_t++], parmValue[_v++],
                            parmNames[_i++], parmType[_t++], parmValue[_v++],
                            parmNames[_i++], parmType[_t++], parmValue[_v++]);
                        break;
                    case 9:
                        result = submit.SubmitFunction(parmNames[_i++], parmType[_t++], parmValue[_v++],
                            parmNames[_i++], parmType[_t++], parmValue[_v++],
                            parmNames[_i++], parmType[_t++], parmValue[_v++],
                            parmNames[_i++], parmType[_t++], parmValue[_v++],
                            parmNames[_i++], parmType[_t++], parmValue[_v++],
                            parmNames[_i++], parmType[_t++], parmValue[_v++],
                            parmNames[_i++], parmType[_t++], parmValue[_v++],
                            parmNames[_i++], parmType[_t++], parmValue[_v++],
                            parmNames[_i++], parmType[_t++], parmValue[_v++]);
                        break;
                    case 10:
                        result = submit.SubmitFunction(parmNames[_i++], parmType[_t++], parmValue[_v++],
                            parmNames[_i++], parmType[_t++], parmValue[_v++],
                            parmNames[_i++], parmType[_t++], parmValue[_v++],
                            parmNames[_i++], parmType[_t++], parmValue[_v++],
                            parmNames[_i++], parmType[_t++], parmValue[_v++],
                            parmNames[_i++], parmType[_t++], parmValue[_v++],
                            parmNames[_i++], parmType[_t++], parmValue[_v++],
                            parmNames[_i++], parmType[_t++], parmValue[_v++],
                            parmNames[_i++], parmType[_t++], parmValue[_v++],
                            parmNames[_i++], parmType[_t++], parmValue[_v++]);
                        break;
                    case 11:
                        result = submit.SubmitFunction(parmNames[_i++], parmType[_t++], parmValue[_v++],
                            parmNames[_i++], parmType[_t++], parmValue[_v++],
                            parmNames[_i++], parmType[_t++], parmValue[_v++],
                            parmNames[_i++], parmType[_t++], parmValue[_v++],
                            parmNames[_i++], parmType[_t++], parmValue[_v++],
                            parmNames[_i++], parmType[_t++], parmValue[_v++],
                            parmNames[_i++], parmType[_t++], parmValue[_v++],
                            parmNames[_i++], parmType[_t++], parmValue[_v++],
                            parmNames[_i++], parmType[_t++], parmValue[_v++],
                            parmNames[_i++], parmType[_t++], parmValue[_v++],
                            parmNames[_i++], parmType[_t++], parmValue[_v++]);
                        break;
                    case 12:
                        result = submit.SubmitFunction(parmNames[_i++], parmType[_t++], parmValue[_v++],
                            parmNames[_i++], parmType[_t++], parmValue[_v++],
                            parmNames[_i++], parmType[_t++], parmValue[_v++],
                            parmNames[_i++], parmType[_t++], parmValue[_v++],
                            parmNames[_i++], parmType[_t++], parmValue[_v++],
                            parmNames[_i++], parmType[_t++], parmValue[_v++],
                            parmNames[_i++], parmType[_t++], parmValue[_v++],
                            parmNames[_i++], parmType[_t++], parmValue[_v++],
                            parmNames[_i++], parmType[_t++], parmValue[_v++],
                            parmNames[_i++], parmType[_t++], parmValue[_v++],
                            parmNames[_i++], parmType[_t++], parmValue[_v++],
                            parmNames[_i++], parmType[_t++], parmValue[_v++]);
                        break;
                    case 13:
                        result = submit.SubmitFunction(parmNames[_i++], parmType[_t++], parmValue[_v++],
                            parmNames[_i++], parmType[_t++], parmValue[_v++],
                            parmNames[_i++], parmType[_t++], parmValue[_v++],
                            parmNames[_i++], parmType[_t++], parmValue[_v++],
                            parmNames[_i++], parmType[_t++], parmValue[_v++],
                            parmNames[_i++], parmType[_t++], parmValue[_v++],
                            parmNames[_i++], parmType[_t++], parmValue[_v++],
                            parmNames[_i++], parmType[_t++], parmValue[_v++],
                            parmNames[_i++], parmType[_t++], parmValue[_v++],
                            parmNames[_i++], parmType[_t++], parmValue[_v++],
                            parmNames[_i++], parmType[_t++], parmValue[_v++],
                            parmNames[_i++], parmType[_t++], parmValue[_v++],
                            parmNames[_i++], parmType[_t++], parmValue[_v++]);
                        break;
                    case 14:
                        result = submit.SubmitFunction(parmNames[_i++], parmType[_t++], parmValue[_v++],
                            parmNames[_i++], parmType[_t++], parmValue[_v++],
                            parmNames[_i++], parmType[_t++], parmValue[_v++],
                            parmNames[_i++], parmType[_t++], parmValue[_v++],
                            parmNames[_i++], parmType[_t++], parmValue[_v++],
                            parmNames[_i++], parmType[_t++], parmValue[_v++],
                            parmNames[_i++], parmType[_t++], parmValue[_v++],
                            parmNames[_i++], parmType[_t++], parmValue[_v++],
                            parmNames[_i++], parmType[_t++], parmValue[_v++],
                            parmNames[_i++], parmType[_t++], parmValue[_v++],
                            parmNames[_i++], parmType[_t++], parmValue[_v++],
                            parmNames[_i++], parmType[_t++], parmValue[_v++],
                            parmNames[_i++], parmType[_t++], parmValue[_v++],
                            parmNames[_i++], parmType[_t++], parmValue[_v++]);
                        break;
                    case 15:
                        result = submit.SubmitFunction(parmNames[_i++], parmType[_t++], parmValue[_v++],
                            parmNames[_i++], parmType[_t++], parmValue[_v++],
                            parmNames[_i++], parmType[_t++], parmValue[_v++],
                            parmNames[_i++], parmType[_t++], parmValue[_v++],
                            parmNames[_i++], parmType[_t++], parmValue[_v++],
                            parmNames[_i++], parmType[_t++], parmValue[_v++],
                            parmNames[_i++], parmType[_t++], parmValue[_v++],
                            parmNames[_i++], parmType[_t++], parmValue[_v++],
                            parmNames[_i++], parmType[_t++], parmValue[_v++],
                            parmNames[_i++], parmType[_t++], parmValue[_v++],
                            parmNames[_i++], parmType[_t++], parmValue[_v++],
                            parmNames[_i++], parmType[_t++], parmValue[_v++],
                            parmNames[_i++], parmType[_t++], parmValue[_v++],
                            parmNames[_i++], parmType[_t++], parmValue[_v++],
                            parmNames[_i++], parmType[_t++], parmValue[_v++]);
                        break;
                    default:
                        result = submit.SubmitFunction();
                        break;
                }

                ExceptionHelper.ThrowOnFail(submit, typeof(IbmSubmitFailException));
                if (result != "OK")
                {
                    string name = processName;
                    if (functionName != null)
                    {
                        name = name + "/" + functionName;
                    }
                    throw new IbmSubmitFailException(string.Format(Res.Text("Fail to submit process/function: {0}"), name));
                }
            }
        }

        // -------------------------------------------------
        // spool file list

        public SpoolFile[] GetSpoolFileListForQueue(string queueName)
        {
            return GetSpoolFileListImpl(queueName, null, null);
        }

        public SpoolFile[] GetSpoolFileListForQueue(string queueName, string libraryName)
        {
            return GetSpoolFileListImpl(queueName, libraryName, null);
        }

        public SpoolFile[] GetSpoolFileListForUser(string userName)
        {
            return GetSpoolFileListImpl(null, null, userName);
        }

        private SpoolFile[] GetSpoolFileListImpl(string queueName, string libraryName, string userName)
        {
            List<SpoolFile> spoolFiles = new List<SpoolFile>();
            using (SessionHandle s = GetSession())
            {
                IBMi i = (IBMi)s;
                List<IBMiSpoolFile> peers = new List<IBMiSpoolFile>();
                string result;

                // NOTE: 
                //  - The queue library doesn't make sense with a user, thus the user name is being ignored.
                if (queueName != null && libraryName != null)
                {
                    result = i.MakeSpoolFileListForQueue(queueName, libraryName, peers);
                }
                else if (queueName != null)
                {
                    result = i.MakeSpoolFileListForQueue(queueName, peers);
                }
                else
                {
                    result = i.MakeSpoolFileListForUser(userName, peers);
                }

                ExceptionHelper.ThrowOnFail(i, typeof(IbmGetSpoolFileListException));
                if (result != "OK")
                {
                    string message = "Fail to get a spool file list for {0}: {1}";

                    string who;
                    if (queueName != null)
                    {
                        who = "queue";
                    }
                    else
                    {
                        who = "user";
                    }

                    // The failure message names the queue as library/queue when a library was
                    // given.
                    string queueOrUserName;
                    if (queueName != null)
                    {
                        queueOrUserName = queueName;
                        if (libraryName != null)
                        {
                            queueOrUserName = libraryName + "/" + queueOrUserName;
                        }
                    }
                    else
                    {
                        queueOrUserName = userName;
                    }

                    throw new IbmGetSpoolFileListException(string.Format(message, who, queueOrUserName));
                }

                foreach (IBMiSpoolFile peer in peers)
                {
                    // Each SpoolFile gets the shared context and its peer object.
                    SpoolFile sp = new SpoolFile(context, peer);
                    spoolFiles.Add(sp);
                }
            }

            return spoolFiles.ToArray();
        }

        // -------------------------------------------------

        /// <summary>
        /// Read the content of a table as text.
        /// </summary>
        /// <param name="table">Name of the table to read from.</param>
        /// <param name="library">Name of the library the table resides in.</param>
        /// <param name="member">Member of the table to read from. Can be *FIRST for the first member, *ALL for all the members.</param>
        /// <exception cref="IbmReadTableFailException" />
        public string[] ReadTableAsText(string table, string library, string member)
        {
            using (SessionHandle s = GetSession())
            {
                IBMi i = (IBMi)s;
                List<string> data = new List<string>();
                string result = i.ReadTableAsText(table, library, member, data);

                ExceptionHelper.ThrowOnFail(i, typeof(IbmReadTableFailException));
                if (result != "OK")
                {
                    throw new IbmReadTableFailException(string.Format(Res.Text("Fail to read table {0}/{1}"), library, table));
                }

                return data.ToArray();
            }
        }

        /// <summary>
        /// Read the content of a table in binary format.
        /// </summary>
        /// <param name="table">Name of the table to read from.</param>
        /// <param name="library">Name of the library the table resides in.</param>
        /// <param name="member">Member of the table to read from. Can be *FIRST for the first member, *ALL for all the members.</param>
        /// <exception cref="IbmReadTableFailException" />
        public byte[][] ReadTableAsBinary(string table, string library, string member)
        {
            using (SessionHandle s = GetSession())
            {
                IBMi i = (IBMi)s;
                List<byte[]> data = new List<byte[]>();
                string result = i.ReadTableAsBinary(table, library, member, data);

                ExceptionHelper.ThrowOnFail(i, typeof(IbmReadTableFailException));
                if (result != "OK")
                {
                    throw new IbmReadTableFailException(string.Format(Res.Text("Fail to read table {0}/{1}"), library, table));
                }

                return data.ToArray();
            }
        }

        // -------------------------------------------------

        /// <summary>
        /// Receive a data from an IBM i data queue without waiting.
        /// </summary>
        /// <param name="name">Name of the data queue.</param>
        /// <param name="length">Length of data to receive. Maximum = 256.</param>
        /// <exception cref="IbmDataQueueFailException" />
        public string ReceiveFromDataQueue(string name, int length)
        {
            return ReceiveFromDataQueue(name, length, 0);
        }

        /// <summary>
        /// Receive a data from an IBM i data queue. LorvaVel will block until the data has been obtained if timeout is not set.
        /// </summary>
        /// <param name="name">Name of the data queue.</param>
        /// <param name="length">Length of data to receive. Maximum = 256.</param>
        /// <param name="wait">Time to wait (in seconds). If zero, return immediately even if there's no data in the queue. If int.MaxValue, wait indefinitely.</param>
        /// <exception cref="IbmDataQueueFailException" />
        public string ReceiveFromDataQueue(string name, int length, int wait)
        {
            // The length is cast to short below, so it stays within range only because of this
            // upper bound.
            if (length > 256)
            {
                throw new ArgumentException(Res.Text("length cannot exceed 256 characters"));
            }

            // int.MaxValue is turned into -1 before the range check, so it passes the 99999 limit
            // and is sent as -1. Other negative values are not rejected here.
            if (wait == int.MaxValue)
            {
                wait = -1;
            }

            if (wait > 99999)
            {
                throw new ArgumentException(Res.Text("wait cannot exceed 99999 seconds"));
            }

            using (SessionHandle s = GetSession())
            {
                IBMi i = (IBMi)s;
                string val;
                // The one-argument-shorter overload passes wait = 0, which returns at once.
                string result = i.ReceiveFromDataQueue(name, (short)length, wait, out val);

                ExceptionHelper.ThrowOnFail(i, typeof(IbmDataQueueFailException));
                if (result != "OK")
                {
                    throw new IbmDataQueueFailException(string.Format(Res.Text("Fail to receive data from data queue: {0}"), name));
                }

                return val;
            }
        }

        /// <summary>
        /// Send a data to an IBM i system data queue.
        /// </summary>
        /// <param name="name">Name of the data queue.</param>
        /// <param name="length">Length of data.</param>
        /// <param name="data">The data to send across data queue.</param>
        /// <exception cref="IbmDataQueueFailException" />
        public void SendToDataQueue(string name, int length, string data)
        {
            if (length > 256)
            {
                throw new ArgumentException(Res.Text("length cannot exceed 256 characters"));
            }

            using (SessionHandle s = GetSession())
            {
                IBMi i = (IBMi)s;
                string result = i.SendToDataQueue(name, (short)length, data);
                ExceptionHelper.ThrowOnFail(i, typeof(IbmDataQueueFailException));
                if (result != "OK")
                {
                    throw new IbmDataQueueFailException(string.Format(Res.Text("Fail to receive data from data queue: {0}"), name));
                }
            }
        }

        // -------------------------------------------------

        /// <summary>
        /// Get an IBM character data area.
        /// </summary>
        /// <param name="name">Name of the data area.</param>
        public StringDataArea GetCharacterDataArea(string name)
        {
            StringDataArea d = new StringDataArea(name, null);
            d.Context = context;
            return d;
        }

        /// <summary>
        /// Get an IBM character data area.
        /// </summary>
        /// <param name="name">Name of the data area.</param>
        /// <param name="library">Name of the library the data area resides.</param>
        public StringDataArea GetCharacterDataArea(string name, string library)
        {
            StringDataArea d = new StringDataArea(name, library);
            d.Context = context;
            return d;
        }

        /// <summary>
        /// Get an IBM numeric data area.
        /// </summary>
        /// <param name="name">Name of the data area.</param>
        public NumericDataArea GetNumericDataArea(string name)
        {
            NumericDataArea d = new NumericDataArea(name, null);
            d.Context = context;
            return d;
        }

        /// <summary>
        /// Get an IBM numeric data area.
        /// </summary>
        /// <param name="name">Name of the data area.</param>
        /// <param name="library">Name of the library the data area resides.</param>
        public NumericDataArea GetNumericDataArea(string name, string library)
        {
            NumericDataArea d = new NumericDataArea(name, library);
            d.Context = context;
            return d;
        }

        // - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - -

        #region Maps

        private IBMiEmailImportance Map(IbmMailImportance importance)
        {
            // An importance without a case keeps the value 0.
            IBMiEmailImportance retval = 0; // zero = default
            switch (importance)
            {
                case IbmMailImportance.High:
                    retval = IBMiEmailImportance.High;
                    break;
                case IbmMailImportance.Low:
                    retval = IBMiEmailImportance.Low;
                    break;
                case IbmMailImportance.Normal:
                    retval = IBMiEmailImportance.Normal;
                    break;
                default:
                    break;
            }
            return retval;
        }

        private IBMiEmailSensitivity Map(IbmMailSensitivity s)
        {
            // A sensitivity without a case keeps the value 0.
            IBMiEmailSensitivity retval = 0; // zero = default
            switch (s)
            {
                case IbmMailSensitivity.Confidential:
                    retval = IBMiEmailSensitivity.Confidential;
                    break;
                case IbmMailSensitivity.None:
                    retval = IBMiEmailSensitivity.None;
                    break;
                case IbmMailSensitivity.Personal:
                    retval = IBMiEmailSensitivity.Personal;
                    break;
                case IbmMailSensitivity.Private:
                    retval = IBMiEmailSensitivity.Private;
                    break;
                default:
                    break;
            }
            return retval;
        }

        private IBMiEmailPriority Map(IbmMailPriority p)
        {
            // A priority without a case keeps the value 0.
            IBMiEmailPriority retval = 0; // zero = default
            switch (p)
            {
                case IbmMailPriority.Low:
                    retval = IBMiEmailPriority.Low;
                    break;
                case IbmMailPriority.Normal:
                    retval = IBMiEmailPriority.Normal;
                    break;
                case IbmMailPriority.Urgent:
                    retval = IBMiEmailPriority.Urgent;
                    break;
                default:
                    break;
            }
            return retval;
        }

        private IBMiSpoolFilePrintControlCharacter Map(IbmSpoolFilePrintControlCharacter p)
        {
            // A format option without a case keeps the value 0.
            IBMiSpoolFilePrintControlCharacter retval = 0; // zero = default
            switch (p)
            {
                case IbmSpoolFilePrintControlCharacter.FirstCharacter:
                    retval = IBMiSpoolFilePrintControlCharacter.FirstCharacter;
                    break;
                case IbmSpoolFilePrintControlCharacter.None:
                    retval = IBMiSpoolFilePrintControlCharacter.None;
                    break;
                case IbmSpoolFilePrintControlCharacter.SkipAndSpaceBefore:
                    retval = IBMiSpoolFilePrintControlCharacter.SkipAndSpaceBefore;
                    break;
                default:
                    break;
            }
            return retval;
        }

        private global::LorvaVel.FieldType Map(FieldType p)
        {
            // FieldType here is this namespace's type, and the result is the global
            // LorvaVel.FieldType used by SubmitFunction.
            return Field.ToDaltavoFieldType(p);
        }

        private IBMiParameterDirection Map(IbmProgramParameterDirection p)
        {
            // A direction without a case keeps the value 0. CallProgram's copy-back checks only
            // Output and Both, so such a parameter is never updated.
            IBMiParameterDirection retval = 0; // zero = default
            switch (p)
            {
                case IbmProgramParameterDirection.Both:
                    retval = IBMiParameterDirection.InputAndOutput;
                    break;
                case IbmProgramParameterDirection.Input:
                    retval = IBMiParameterDirection.InputOnly;
                    break;
                case IbmProgramParameterDirection.Output:
                    retval = IBMiParameterDirection.OutputOnly;
                    break;
                default:
                    break;
            }
            return retval;
        }

        private IBMi3GLCallTypes Map(IbmProgramParameterType p)
        {
            // This is a plain numeric cast, so IbmProgramParameterType and IBMi3GLCallTypes must
            // keep the same underlying values member for member.
            return (IBMi3GLCallTypes)p;
        }

        #endregion
    }

    //////////////

    public class IbmOSObject
    {
        public string Name { get; private set; }
        public string Library { get; private set; }
        public string Type { get; private set; }
        public string Description { get; private set; }

        internal IbmOSObject(string name, string library, string type, string description)
        {
            Name = name;
            Library = library;
            Type = type;
            Description = description;
        }
    }

    //////////////

    public class IbmSubmitParameter
    {
        public string Name { get; set; }
        public object Value { get; set; }
        public FieldType Type { get; set; }

        public IbmSubmitParameter(string name, FieldType type, object value)
        {
            Name = name;
            Type = type;
            Value = value;
        }
    }

    //////////////

    public class IbmSubmitInfo
    {
        public string JobName { get; set; }
        public string JobQueue { get; set; }
        public string JobQueueLibrary { get; set; }
        public string JobDescription { get; set; }
        public string JobDescriptionLibrary { get; set; }
        public string OutputQueue { get; set; }
        public string OutputQueueLibrary { get; set; }

        public IbmSubmitInfo()
        {
            // Every field starts as "" rather than null, and SubmitImpl copies all of them to the
            // submit object unchanged.
            JobName = "";
            JobQueue = "";
            JobQueueLibrary = "";
            JobDescription = "";
            JobDescriptionLibrary = "";
            OutputQueue = "";
            OutputQueueLibrary = "";
        }
    }

    //////////////

    /// <summary>
    /// Encapsulates information of a parameter used for program call.
    /// </summary>
    public class IbmProgramParameter
    {
        /// <summary>
        /// Direction of the parameter. Input, output, or both.
        /// </summary>
        public IbmProgramParameterDirection Direction { get; set; }

        /// <summary>
        /// Type of the parameter.
        /// </summary>
        public IbmProgramParameterType Type { get; set; }

        /// <summary>
        /// Value of the parameter.
        /// </summary>
        public object Value { get; set; }

        public IbmProgramParameter(IbmProgramParameterDirection direction, IbmProgramParameterType type, object value)
        {
            Direction = direction;
            Type = type;
            Value = value;
        }

        public IbmProgramParameter(IbmProgramParameterDirection direction, IbmProgramParameterType type)
            : this(direction, type, null)
        {
            // Without a value, Alpha parameters start as an empty string and every other type
            // starts as a boxed int 0.
            if (type == IbmProgramParameterType.Alpha)
            {
                Value = "";
            }
            else
            {
                Value = 0;
            }
        }
    }

    //////////////

    public abstract class DataArea : Entity
    {
        protected abstract string Name { get; }
        protected abstract string Library { get; }
    }

    public abstract class StringDataAreaBase : DataArea
    {
        /// <summary>
        /// Only values that are present are checked. A null startPos later means position 1, and
        /// startPos must be 1..2000 and length 0..2000.
        /// </summary>
        private void VerifyArguments(int? startPos, int? length)
        {
            if (startPos != null)
            {
                if (startPos.Value < 1 || startPos.Value > 2000)
                {
                    throw new ArgumentException("startPos = 1..2000");
                }
            }

            if (length != null)
            {
                if (length.Value < 0 || length.Value > 2000)
                {
                    throw new ArgumentException("length = 0..2000");
                }
            }
        }

        private string GetValueImpl(int? startPos, int length, bool lockDataArea)
        {
            VerifyArguments(startPos, length);

            string data = "";

            if (startPos == null)
            {
                startPos = 1;
            }

            // A length of 0 returns "" without opening a session, so no lock is taken even if
            // lockDataArea is true.
            if (length > 0)
            {
                using (SessionHandle s = Context.GetSession(this, true))
                {
                    IBMi i = (IBMi)s;
                    IBMiDataAreaChar d = GetPeer(i);
                    // The position and length are set on the peer before each read, because a new
                    // peer is made per call.
                    d.StartPosition = startPos.Value;
                    d.Length = (short)length;
                    data = d.GetDataArea(lockDataArea);
                    ExceptionHelper.ThrowOnFail(d);
                }
            }

            return data;
        }

        private void SetValueImpl(int? startPos, int? length, string data, bool unlockDataArea)
        {
            VerifyArguments(startPos, length);

            if (length == null)
            {
                // With no explicit length, the whole string is written, up to 2000 characters. For
                // a 2500-character string, the length is 2000.
                length = Math.Min(2000, data.Length);
            }

            if (startPos == null)
            {
                startPos = 1;
            }

            // A length of 0, explicit or from empty data, skips the host call entirely, so nothing
            // is written and no lock or unlock happens.
            if (length > 0)
            {
                using (SessionHandle s = Context.GetSession(this, true))
                {
                    IBMi i = (IBMi)s;
                    IBMiDataAreaChar d = GetPeer(i);
                    d.Length = (short)length;
                    d.StartPosition = startPos.Value;
                    d.SetDataArea(data, unlockDataArea);
                    ExceptionHelper.ThrowOnFail(d);
                }
            }
        }

        /// <summary>
        /// Get value from the data area. The data area will be locked until SetValue is called.
        /// </summary>
        /// <param name="startPos">Starting position to read from. From 1 to 2000.</param>
        /// <param name="length">Length to read. From 0 to 2000.</param>
        /// <param name="lockDataArea">Should the data area be locked. Set it to false to prevent future writing to the data area.</param>
        public string GetValue(int startPos, int length, bool lockDataArea)
        {
            return GetValueImpl(startPos, length, lockDataArea);
        }

        /// <summary>
        /// Get value from the data area. The data area will be locked until SetValue is called.
        /// </summary>
        /// <param name="length">Length to read. From 0 to 2000.</param>
        /// <param name="lockDataArea">Should the data area be locked. Set it to false to prevent future writing to the data area.</param>
        public string GetValue(int length, bool lockDataArea)
        {
            return GetValueImpl(null, length, lockDataArea);
        }

        /// <summary>
        /// Get the value of a data area.
        /// </summary>
        /// <param name="startPos">Starting position to read from. From 1 to 2000.</param>
        /// <param name="length">Length to read. From 0 to 2000.</param>
        public string GetValue(int startPos, int length)
        {
            return GetValueImpl(startPos, length, false);
        }

        /// <summary>
        /// Get the value of a data area.
        /// </summary>
        /// <param name="length">Length to read. From 0 to 2000.</param>
        public string GetValue(int length)
        {
            return GetValueImpl(null, length, false);
        }

        /// <summary>
        /// Update the data in the internal buffer. Locks the data area while updating.
        /// </summary>
        /// <param name="startPos">Starting position to write. From 1 to 2000.</param>
        /// <param name="length">Length to write. From 0 to 2000.</param>
        /// <param name="data">Data to write.</param>
        public void SetValue(int startPos, int length, string data)
        {
            SetValueImpl(startPos, length, data, false);
        }

        /// <summary>
        /// Update the data in the internal buffer. Locks the data area while updating.
        /// </summary>
        /// <param name="startPos">Starting position to write. From 1 to 2000.</param>
        /// <param name="data">Data to write.</param>
        public void SetValue(int startPos, string data)
        {
            SetValueImpl(startPos, null, data, false);
        }

        /// <summary>
        /// Update the data in the internal buffer. Locks the data area while updating.
        /// </summary>
        /// <param name="data">Data to write.</param>
        public void SetValue(string data)
        {
            SetValueImpl(null, null, data, false);
        }

        /// <summary>
        /// Update the data in the internal buffer. Locks the data area while updating.
        /// </summary>
        /// <param name="startPos">Starting position to write. From 1 to 2000.</param>
        /// <param name="length">Length to write. From 0 to 2000.</param>
        /// <param name="data">Data to write.</param>
        /// <param name="unlockDataArea">Unlock the data area after performing the write opeation.</param>
        public void SetValue(int startPos, int length, string data, bool unlockDataArea)
        {
            SetValueImpl(startPos, length, data, unlockDataArea);
        }

        /// <summary>
        /// Update the data in the internal buffer. Locks the data area while updating.
        /// </summary>
        /// <param name="startPos">Starting position to write. From 1 to 2000.</param>
        /// <param name="data">Data to write.</param>
        /// <param name="unlockDataArea">Unlock the data area after performing the write opeation.</param>
        public void SetValue(int startPos, string data, bool unlockDataArea)
        {
            SetValueImpl(startPos, null, data, unlockDataArea);
        }

        /// <summary>
        /// Update the data in the internal buffer. Locks the data area while updating.
        /// </summary>
        /// <param name="data">Data to write.</param>
        /// <param name="unlockDataArea">Unlock the data area after performing the write opeation.</param>
        public void SetValue(string data, bool unlockDataArea)
        {
            SetValueImpl(null, null, data, unlockDataArea);
        }

        private IBMiDataAreaChar GetPeer(IBMi ibm)
        {
            IBMiDataAreaChar d;
            if (Library == null)
            {
                d = ibm.IBMiDataAreaChar(Name);
            }
            else
            {
                d = ibm.IBMiDataAreaChar(Name, Library);
            }
            ExceptionHelper.ThrowOnFail(ibm);
            return d;
        }
    }

    public class StringDataArea : StringDataAreaBase
    {
        private readonly string name;
        private readonly string library;

        protected override string Name
        {
            get { return name; }
        }

        protected override string Library
        {
            get { return library; }
        }

        internal StringDataArea(string name, string library)
        {
            this.name = name;
            // A null library is stored as null.
            this.library = library;
        }
    }

    public abstract class NumericDataAreaBase : DataArea
    {
        /// <summary>
        /// Get value from the data area. The data area will be locked until SetValue is called.
        /// </summary>
        /// <param name="lockDataArea">Should the data area be locked. Set it to false to prevent future writing to the data area.</param>
        public long GetValue(bool lockDataArea)
        {
            using (SessionHandle s = Context.GetSession(this, true))
            {
                IBMi i = (IBMi)s;
                IBMiDataAreaNumeric d = GetPeer(i);
                long val = d.GetDataArea(lockDataArea);
                ExceptionHelper.ThrowOnFail(d);
                return val;
            }
        }

        /// <summary>
        /// Update the data in the internal buffer. Locks the data area while updating.
        /// </summary>
        /// <param name="data">Data to write.</param>
        /// <param name="unlockDataArea">Unlock the data area after performing the write opeation.</param>
        public void SetValue(long data, bool unlockDataArea)
        {
            using (SessionHandle s = Context.GetSession(this, true))
            {
                IBMi i = (IBMi)s;
                IBMiDataAreaNumeric d = GetPeer(i);
                d.SetDataArea(data, unlockDataArea);
                ExceptionHelper.ThrowOnFail(d);
            }
        }

        /// <summary>
        /// Get the value of a data area.
        /// </summary>
        public long GetValue()
        {
            return GetValue(false);
        }

        /// <summary>
        /// Update the data in the internal buffer. Locks the data area while updating.
        /// </summary>
        /// <param name="data">Data to write.</param>
        public void SetValue(long data)
        {
            SetValue(data, false);
        }

        private IBMiDataAreaNumeric GetPeer(IBMi ibm)
        {
            IBMiDataAreaNumeric d;
            if (Library == null)
            {
                d = ibm.IBMiDataAreaNumeric(Name);
            }
            else
            {
                d = ibm.IBMiDataAreaNumeric(Name, Library);
            }
            ExceptionHelper.ThrowOnFail(ibm);
            return d;
        }
    }

    public class NumericDataArea : NumericDataAreaBase
    {
        private readonly string name;
        private readonly string library;

        protected override string Name
        {
            get { return name; }
        }

        protected override string Library
        {
            get { return library; }
        }

        internal NumericDataArea(string name, string library)
        {
            this.name = name;
            // A null library is stored as null.
            this.library = library;
        }
    }
}
