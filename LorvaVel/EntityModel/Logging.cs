/*
 * Static logger whose destination is read from the LOPENNETENTITYLOG environment variable when the
 * class is first used. An unset or blank value means nothing is logged, "desktop" in any letter
 * case means a LogForm window, and any other value means a file. Error and Info join their
 * arguments with spaces, writing nulls as "(null)", and send the text to that destination. In file
 * mode the variable is read again on each write to find the file path.
 */
using System;
using System.Text;
using System.IO;
using System.Windows.Forms;
using LorvaVel.EntityModel.UI;

namespace LorvaVel.EntityModel
{
    public class Logging
    {
        /// <remarks>
        /// Name of the environment variable that sets where messages are logged: <c>desktop</c> shows them in a window,
        /// any other value is the log file name.
        ///</remarks>
        const string envVarName = "LOPENNETENTITYLOG";

        #region Logging

        /// <summary>
        /// Set once during type initialization, so changing the environment variable later cannot
        /// switch logging on, off, or between file and window.
        /// </summary>
        static LogOutput output = GetLogOutput();
        static LogForm logForm = null;

        public static void Error(params object[] infoList)
        {
            Log(LogEntryType.Error, infoList);
        }

        public static void Info(params object[] infoList)
        {
            Log(LogEntryType.Info, infoList);
        }

        static void Log(LogEntryType entryType, params object[] infoList)
        {
            if (Logging.output != LogOutput.None)
            {

                string message = "";

                // With no arguments the message stays "", and file mode still writes an empty
                // line.
                if (infoList.Length == 1)
                {
                    message = ToStr(infoList[0]);
                }
                else if (infoList.Length == 2)
                {
                    message = ToStr(infoList[0]) + " " + ToStr(infoList[1]);
                }
                else if (infoList.Length > 2)
                {
                    var b = new System.Text.StringBuilder();
                    foreach (var obj in infoList)
                    {
                        if (b.Length > 0)
                            b.Append(" ");
                        b.Append(ToStr(obj));
                    }
                    message = b.ToString();
                }

                switch (Logging.output)
                {
                    case LogOutput.None: break;
                    // Each message is appended with CRLF. Any failure to open or write the file is
                    // swallowed, so a logging call never throws from file output.
                    case LogOutput.File:
                        var path = GetLogFilePath();
                        if (path != null)
                        {
                            try
                            {
                                System.IO.File.AppendAllText(path, message + "\r\n");
                            }
                            catch { }
                        }
                        break;
                    case LogOutput.Desktop: OutputToDesktop(message); break;
                }
            }
        }

        /// <summary>
        /// Convert the object to a string
        /// </summary>
        static string ToStr(object obj)
        {
            if (obj == null)
                return "(null)";
            else
                return obj.ToString();
        }

        /// <summary>
        /// Get the log output destination set by the environment variable.
        /// </summary>
        static LogOutput GetLogOutput()
        {
            // Only Desktop, File or None can come from here.
            LogOutput res = LogOutput.None;

            string var = null;

            try
            {
                var = Environment.GetEnvironmentVariable(Logging.envVarName);
            }
            catch { }

            if (var == null)
                var = "";

            // For example, "  Desktop " becomes "desktop" and selects the window, while "em.log"
            // selects File.
            var = var.Trim().ToLower();

            if (var == "desktop")
                res = LogOutput.Desktop;
            else if (var.Length > 0)
                res = LogOutput.File;

            return res;
        }

        /// <summary>
        /// Retrieve the log file name from the envrionment variable, <value>Logging.envVarName</value>
        /// </summary>
        static string GetLogFilePath()
        {
            string path = null;
            string logFileName = null;

            try
            {
                logFileName = Environment.GetEnvironmentVariable(Logging.envVarName);
            }
            catch { }

            if (logFileName != null)
            {
                logFileName = logFileName.Trim();

                if (logFileName != "")
                {
                    // A relative name is placed in the temp folder, so "em.log" becomes
                    // Path.GetTempPath() combined with "em.log". A rooted path is used as given.
                    if (!System.IO.Path.IsPathRooted(logFileName))
                        logFileName = Path.Combine(Path.GetTempPath(), logFileName);
                    path = logFileName;
                }
            }

            return path;
        }

        ///<summary>
        ///Output the log to a log window.
        ///</summary>
        static void OutputToDesktop(string message)
        {
            DateTime time = DateTime.Now;
            // "hh" is the 12-hour clock and the format has no AM/PM marker, so morning and
            // afternoon times look the same.
            string formattedDate = time.ToString("dd/MM/yyyy hh:mm:ss");

            message = formattedDate + "\t" + message;

            if (logForm == null)
            {
                // The second null check inside the lock stops two threads that both saw null from
                // creating two windows; only the first one creates and shows the form.
                lock (typeof(LogForm))
                {
                    if (logForm == null)
                    {
                        logForm = new LogForm();
                        logForm.Show();
                    }

                    if (!logForm.Visible)
                    {
                        MethodInvoker d = delegate()
                        {
                            logForm.Show();
                        };

                        logForm.Invoke(d);
                    }
                }
            }

            logForm.Append(message);
        }
        #endregion
    }
}
