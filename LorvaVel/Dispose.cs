using System;
using System.Diagnostics;
using System.Security.Permissions;
using System.Runtime.Serialization;
using System.IO;
using System.Text;
using System.Threading;
using System.Globalization;

namespace LorvaVel
{
    /// <summary>
    /// Implements a logging facility with minimal dependancies so portability is enhanced.
    /// </summary>
    public class Logger: IDisposable
    {
        /// <summary>
        /// Initial startup logging level.
        /// </summary>
        public const LogLevel DefaultLevel = LogLevel.Error;

        /// <summary>
        /// Carriage return string.
        /// </summary>
        private const string p_carriageReturn = "\r";

        /// <summary>
        /// New line string.
        /// </summary>
        private const string p_newLine = "\n";
        
        /// <summary>
        /// Carriage return / new line string.
        /// </summary>
        private const string p_carriageReturnNewLine = "\r\n";

        /// <summary>
        /// Carriage return character
        /// </summary>
        private const char p_carriageReturnChar = '\r';

        /// <summary>
        /// New line character
        /// </summary>
        private const char p_newLineChar = '\n';

        /// <summary>
        /// Instance disposed flag.
        /// </summary>
        private bool p_disposed = false;
        /// <summary>
        /// Logger name (like a module name).
        /// </summary>
        private string p_name;
        /// <summary>
        /// File name for log file.
        /// </summary>
        private string p_fileName;
        /// <summary>
        /// Current logging level.
        /// </summary>
        private LogLevel p_level;
        /// <summary>
        /// Line break string.
        /// </summary>
        private string p_lineBreak;
        /// <summary>
        /// Line break bytes array.
        /// </summary>
        private byte[] p_lineBreakBytes;
        /// <summary>
        /// Line break DOS format flag.
        /// </summary>
        private bool p_dosFormat;
        /// <summary>
        /// Log-to-file enablement flag.
        /// </summary>
        private bool p_logToFileEnabled;
        /// <summary>
        /// Log-to-Debugger enablement flag.
        /// </summary>
        private bool p_logToDebuggerEnabled;
        /// <summary>
        /// Handle to alternate text output to write to.
        /// </summary>
        private TextWriter p_textOutput;
        /// <summary>
        /// Log-to-Text Handle enablement flag
        /// </summary>
        private bool p_logToTextOutputEnabled;
        /// <summary>
        /// Logger usage counter.
        /// </summary>
        private int p_usageCount;
        /// <summary>
        /// Identifier of system process
        /// </summary>
        private static int p_processId = -1;
        /// <summary>
        /// Name of system process
        /// </summary>
        private static string p_processName = "";

        /// <summary>
        /// Base name kept for a temp-directory log; Enable uses it only when p_fileName is empty.
        /// </summary>
        private String tempFileName = "";

        /// <summary>
        /// Log file handle.
        /// </summary>
        private FileStream p_logFile;
        /// <summary>
        /// Log file open reference count.
        /// </summary>
        private int p_openCount;

        /// <summary>
        /// Logger access locking facility.
        /// </summary>
        private Mutex p_mutex;
        /// <summary>
        /// Count of number of statements logged before lock operation started.
        /// </summary>
        private int p_usageBeforeLock;
        /// <summary>
        /// Lock count.
        /// </summary>
        private int p_lockCount;
        /// <summary>
        /// Logging delegate for general-purpose logging (not an exception).
        /// This includes a asking for a level that might have been specified at an instance of Logger where this delegate points.
        /// </summary>
        /// <param name="ll">Logging level</param>
        /// <param name="sourceFile">String containing the name of the source file that the log was requested.</param>
        /// <param name="lineNumber">Line number in the source file where the request was made.</param>
        /// <param name="function">Function name where the request was made.</param>
        /// <param name="format">FORMAT specification.</param>
        /// <param name="args">Associated arguments to the  FORMAT specification.</param>
        public delegate void LogCaller(LogLevel ll,
                                       string sourceFile, int lineNumber, string function,
                                       string format, params Object[] args);

        /// <summary>
        /// Logging delegate for general-purpose logging (not an exception)
        /// that that has requests for specific levels (Error, Warning, Info, Debug, Debug2, ...).
        /// </summary>
        /// <param name="sourceFile">String containing the name of the source file that the log was requested.</param>
        /// <param name="lineNumber">Line number in the source file where the request was made.</param>
        /// <param name="function">Function name where the request was made.</param>
        /// <param name="format">FORMAT specification.</param>
        /// <param name="args">Associated arguments to the  FORMAT specification.</param>
        public delegate void LogForLevelCaller(string sourceFile, int lineNumber, string function,
                                     string format, params Object[] args);

        /// <summary>
        /// Logging delegate for general-purpose logging (not an exception)
        /// This includes a asking for a level that might have been specified at an instance of Logger where this delegate points.
        /// </summary>
        /// <param name="ll">Logging level</param>
        /// <param name="format">FORMAT specification.</param>
        /// <param name="args">Associated arguments to the  FORMAT specification.</param>
        public delegate void PrintCaller(LogLevel ll, string format, params Object[] args);

        /// <summary>
        /// Logging delegate for general-purpose logging (not an exception) that has requests for specific 
        /// levels such as Warning, Error, Info, Debug, Debug2, ...
        /// </summary>
        /// <param name="format">FORMAT specification.</param>
        /// <param name="args">Associated arguments to the  FORMAT specification.</param>
        public delegate void PrintForLevelCaller(string format, params Object[] args);



        /// <summary>
        /// Constructor that specifies all log settings.
        /// </summary>
        /// <param name="name">Logger name to appear in log lines.</param>
        /// <param name="fileName">The name of the file to log to.</param>
        /// <param name="ll">Default log level on creation.</param>
        /// <param name="enabled">True to enable logging on create, false to disable.</param>
        /// <param name="createInTemp">Create the file in the temp directory false to leave as specified by filename.</param>
        /// <param name="dosFormat">Create in DOS format line breaks true, false to leave as Unix / Linux.</param>
        public Logger(string name, //Logger name to appear in log lines.
                      string fileName, //The name of the file to log to.
                      LogLevel ll, //Default log level on creation.
                      bool enabled, //True to enable logging on create, false to disable.
                      bool createInTemp, //Create the file in the temp directory false to leave as specified by filename.
                      bool dosFormat) //Create in DOS format line breaks true, false to leave as Unix / Linux.
        {
            Name = name;
            // With createInTemp the name is only remembered; p_fileName stays null until Enable
            // combines it with the temp directory. A null name in either case ends up as
            // lopennet.log in the temp directory once enabled.
            if (!createInTemp)
            {
            p_fileName = fileName;
            }
            else
            {
                tempFileName = fileName;
            }
            Level = ll;
            DosFormat = dosFormat;
            if (enabled)
            {
                Enable();
            }
            UsageCount = 0;
        }

        /// <summary>
        /// Constructor that specifies all log settings except the DOS format.
        /// </summary>
        /// <param name="name">Logger name to appear in log lines.</param>
        /// <param name="fileName">The name of the file to log to.</param>
        /// <param name="ll">Default log level on creation.</param>
        /// <param name="enabled">True to enable logging on create, false to disable.</param>
        /// <param name="createInTemp">Create the file in the temp directory false to leave as specified by filename.</param>
        public Logger(string name, //Logger name to appear in log lines.
                      string fileName, //The name of the file to log to.
                      LogLevel ll, //Default log level on creation.
                      bool enabled, //True to enable logging on create, false to disable.
                      bool createInTemp) //Create the file in the temp directory false to leave as specified by filename.
            : this(name, fileName, ll, enabled, createInTemp, true)
        {
        }

        /// <summary>
        /// Constructor that specifies most of the log settings including the log level.
        /// </summary>
        /// <param name="name">Logger name to appear in log lines.</param>
        /// <param name="fileName">The name of the file to log to.</param>
        /// <param name="ll">Default log level on creation.</param>
        /// <param name="enabled">True to enable logging on create, false to disable.</param>
        public Logger(string name, //Logger name to appear in log lines.
                      string fileName, //The name of the file to log to.
                      LogLevel ll, //Default log level on creation.
                      bool enabled) //True to enable logging on create, false to disable.
            : this(name, fileName, ll, enabled, false, true)
        {
        }

        /// <summary>
        /// Constructor that specifies the enable flag.  Filename and other settings will be defaulted.
        /// </summary>
        /// <param name="enabled">Turn on logging or not.</param>
        public Logger(bool enabled) : this(null, null, DefaultLevel, enabled, false, true)
        {
        }

        /// <summary>
        /// Default instance constructor.
        /// </summary>
        public Logger() : this(null, null, DefaultLevel, false, false, true)
        {
        }


        /// <summary>
        /// Finalizer for Logger class.
        /// </summary>
        ~Logger()
        {
            // Only flags are cleared here; handles are left to their own finalizers.
            Dispose(false);
        }


        /// <summary>
        /// Cleanup Logger instance.
        /// </summary>
        /// <param name="disposing">True for direct dispose, false for finalize.</param>
        protected virtual void Dispose(Boolean disposing)
        {
            if (!p_disposed)
            {
                // The file and mutex are released only on an explicit Dispose; on the finalizer
                // path they may already have been finalized.
                if (disposing)
                {
                    if (p_logFile != null)
                    {
                        p_logFile.Dispose();
                        p_logFile = null;
                    }

                    if (p_mutex != null)
                    {
                        p_mutex.Close();
                        p_mutex = null;
                    }
                }

                // Runs on both the dispose and the finalizer path; it only clears flags.
                Disable();
            }//end if
            // Set only after Disable has run, because the enable setters ignore writes once this
            // flag is true; from then on the logger cannot be switched back on.
            p_disposed = true;
        }

        /// <summary>
        /// Public implementation of Dispose pattern callable by consumers. 
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // The finalizer has nothing left to do after an explicit Dispose.
            GC.SuppressFinalize(this);
        }

        #region Property members
        /// <summary>
        /// Gets and sets the name of the logger required in log statements.
        /// </summary>
        public string Name
        {
            get
            {
                return p_name;
            }
            set
            {
                p_name = value;//You don't have to put a name in the log file, so there is no name check here.
            }
        }

        /// <summary>
        /// Gets or sets the name of the file to log to.  It may be relative or fully qualified.
        /// </summary>
        public string FileName
        {
            get
            {
                return p_fileName;
            }
            set
            {
                // Null or empty selects lopennet.log in the temp directory; SetTempFileName
                // assigns back through this setter with a non-empty path, so the recursion stops
                // after one step.
                if (String.IsNullOrEmpty(value))
                {
                    SetTempFileName(null);
                }
                else
                {
                    // A new name takes effect when the file is next opened; a handle already held
                    // open under Lock keeps writing to the old file.
                    p_fileName = value;
                }
            }
        }
        //=================================================
        /// <summary>
        /// Set the file name to have a directory of the user specifid temp directory and a file name that is passed in.
        /// If the specified file name is null or empty, the name "lopennet.log" is used.
        /// </summary>
        /// <param name="baseFileName">Null or empty to use the default temporary log file name, otherwise a user specified
        /// base file name for temporary logs.</param>
        public void SetTempFileName(String baseFileName)
        {
            if (String.IsNullOrEmpty(baseFileName))
            {
                baseFileName = "lopennet.log";
            }
            // Path.Combine returns baseFileName unchanged when it is rooted, so an absolute name
            // ignores the temp directory.
            FileName = System.IO.Path.Combine(System.IO.Path.GetTempPath(), baseFileName);
        }
        /// <summary>
       /// Converts a string name of a logging level to an integer value of the logging level used in this class to perform logging.  
       /// It is case insensitive, but must match the following:
       /// "always", "emerg", "alert", "crit", "error", "warn", "notice", "info", "debug" (optionally followed by a number),
       /// their two letter abbreviations, or an integer.
        /// </summary>
        /// <param name="ll"></param>
        /// <returns>A log level that has greater or equal than comparison with LogLevel parameters passed to 
        /// Log, LogInformation, LogWarning, etc. Returns DefaultLevel if the name is null or an empty string. </returns>
        /// <exception cref="FormatException">If the string is not null or empty and does not match one of the strings or is not 
        /// an integer.</exception>
       public static LogLevel LevelOf(String ll)
       {
           // Null or empty becomes DefaultLevel's name, "Error", which the ERROR test below maps
           // back to LogLevel.Error.
           if (string.IsNullOrEmpty(ll))
           {
               ll = DefaultLevel.ToString();
           }

           // Names and two-letter abbreviations match case-insensitively; the abbreviations are
           // the ones LevelAbbreviation writes.
           if (ll.Equals("ALWAYS", StringComparison.InvariantCultureIgnoreCase) || ll.Equals("a+", StringComparison.InvariantCultureIgnoreCase))
               return LogLevel.Always;
           if (ll.Equals("EMERG", StringComparison.InvariantCultureIgnoreCase) || ll.Equals("em", StringComparison.InvariantCultureIgnoreCase))
               return LogLevel.Emergency;
           if (ll.Equals("ALERT", StringComparison.InvariantCultureIgnoreCase) || ll.Equals("al", StringComparison.InvariantCultureIgnoreCase))
               return LogLevel.Alert;
           if (ll.Equals("CRIT", StringComparison.InvariantCultureIgnoreCase) || ll.Equals("cr", StringComparison.InvariantCultureIgnoreCase))
               return LogLevel.Critical;
           if (ll.Equals("ERROR", StringComparison.InvariantCultureIgnoreCase) || ll.Equals("er", StringComparison.InvariantCultureIgnoreCase))
               return LogLevel.Error;
           if (ll.Equals("WARN", StringComparison.InvariantCultureIgnoreCase) || ll.Equals("wa", StringComparison.InvariantCultureIgnoreCase))
               return LogLevel.Warning;
           if (ll.Equals("NOTICE", StringComparison.InvariantCultureIgnoreCase) || ll.Equals("no", StringComparison.InvariantCultureIgnoreCase))
               return LogLevel.Notice;
           if (ll.Equals("INFO", StringComparison.InvariantCultureIgnoreCase) || ll.Equals("in", StringComparison.InvariantCultureIgnoreCase))
               return LogLevel.Information;
           
           // The full word must be tested before the "de" prefix: "debug3" also starts with "de",
           // and its remainder "bug3" would fail to convert.
           if (ll.StartsWith("DEBUG", true, null))
           {
               int level = 0;
               if (ll.Length > "DEBUG".Length)
               {
                   // The suffix must be an integer or Convert throws FormatException; negatives
                   // clamp to 0. Example: "debug2" gives Debug + 2, "debug-4" gives Debug.
                   level = System.Convert.ToInt32(ll.Substring("DEBUG".Length), CultureInfo.InvariantCulture);
                   if (level < 0)
                   {
                       level = 0;
                   }
               }
               // Debug offsets are plain additions: Debug + 2 has no name of its own and LevelName
               // shows it as DEBUG+.
               return (LogLevel)((int)LogLevel.Debug + level);
           }
           if (ll.StartsWith("de", true, null))
           {
               int level = 0;
               if (ll.Length > "de".Length)
               {
                   // Same rule for the abbreviation: "de1" gives Debug + 1, while any other text
                   // after "de", as in "default", throws FormatException.
                   level = System.Convert.ToInt32(ll.Substring("de".Length), CultureInfo.InvariantCulture);
                   if (level < 0)
                   {
                       level = 0;
                   }
               }
               return (LogLevel)((int)LogLevel.Debug + level);
           }

           // Any integer is accepted, named or not, e.g. "12" becomes (LogLevel)12; text matching
           // nothing above throws FormatException here.
           int numericLevel = System.Convert.ToInt32(ll, CultureInfo.InvariantCulture); //Can throw an exception
           if (numericLevel < 0)
           {
               // Every negative number maps to Always.
               return LogLevel.Always;
           }
           return (LogLevel)numericLevel;
       }

        /// <summary>
        /// Gets or sets the logging level.
        /// </summary>
        public LogLevel Level
        {
            get
            {
                return p_level;
            }

            set
            {
                p_level = value;
            }
        }

        /// <summary>
        /// Throws whatever LevelOf throws, and Level is then left unchanged.
        /// </summary>
        public void SetLevel(string ll)
        {
            Level = LevelOf(ll);
        }

       public static String LevelName(LogLevel ll)
       {
           switch (ll)
           {
               case LogLevel.Emergency: return "EMERG";
               case LogLevel.Alert: return "ALERT";
               case LogLevel.Critical: return "CRIT";
               case LogLevel.Error: return "ERROR";
               case LogLevel.Warning: return "WARN";
               case LogLevel.Notice: return "NOTICE";
               case LogLevel.Information: return "INFO";
               case LogLevel.Debug: return "DEBUG";
               // Values without a case, such as Debug plus an offset, are named by sign only, so
               // the offset does not appear.
               default:
                   if ((int)ll < 0)
                   {
                       return "ALWAYS";
                   }
                   else
                   {
                       return "DEBUG+";
                   }
           }
       }


       public static String LevelAbbreviation(LogLevel ll)
       {
           switch (ll)
           {
               case LogLevel.Emergency: return "em";
               case LogLevel.Alert: return "al";
               case LogLevel.Critical: return "cr";
               case LogLevel.Error: return "er";
               case LogLevel.Warning: return "wa";
               case LogLevel.Notice: return "no";
               case LogLevel.Information: return "in";
               case LogLevel.Debug: return "de";
               // Same sign rule as LevelName.
               default:
                   if ((int)ll < 0)
                   {
                       return "a+";
                   }
                   else
                   {
                       return "d+";
                   }
           }
       }
        /// <summary>
        /// Gets the line break string.
        /// </summary>
        public string LineBreak
        {
            get
            {
                return p_lineBreak;
            }
        }


        /// <summary>
        /// Gets and sets DOS format line breaks.
        /// </summary>
        public bool DosFormat
        {
            get
            {
                return p_dosFormat;
            }

            set
            {
                p_dosFormat = value;
                // The string and its byte copy are set only here and must stay in sync: true gives
                // "\r\n" (bytes 0x0D 0x0A), false gives "\n" (0x0A). Every constructor runs this
                // setter, so both exist before the first write.
                p_lineBreak = p_dosFormat
                                ? p_carriageReturnNewLine
                                : p_newLine;
                p_lineBreakBytes = System.Text.Encoding.UTF8.GetBytes(p_lineBreak);
            }
        }

        /// <summary>
        /// Gets and sets whether logging to file is enabled or not enabled.
        /// </summary>
        public bool LogToFileEnabled
        {
            get
            {
                return p_logToFileEnabled;
            }
            set
            {
                // Ignored after Dispose, which is what keeps a disposed logger off.
                if (!p_disposed)
                {
                    p_logToFileEnabled = value;
                }
            }
        }

        /// <summary>
        /// Gets and sets whether logging to the debugger is anabled or not.
        /// </summary>
        public bool LogToDebuggerEnabled
        {
            get
            {
                return p_logToDebuggerEnabled;
            }

            set
            {
                if (!p_disposed)
                {
                    p_logToDebuggerEnabled = value;
                }
            }
        }

        /// <summary>
        /// Gets and sets a TextWriter handle to log to.
        /// </summary>
        public TextWriter TextOutput
        {
            get
            {
                return p_textOutput;
            }
            set
            {
                // Not owned by the logger: Dispose neither flushes nor closes it.
                p_textOutput = value;
            }
        }

        /// <summary>
        /// Gets and sets whether logging to the specified TextWriter (p_textOutput) is enabled or not.
        /// </summary>
        public bool LogToTextOutputEnabled
        {
            get
            {
                return p_logToTextOutputEnabled;
            }
            set
            {
                if (!p_disposed)
                {
                    p_logToTextOutputEnabled = value;
                }
            }
        }

        /// <summary>
        /// Gets whether logging is enabled or not.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                // Reflects only the file flag; a logger writing only to the debugger or a
                // TextWriter still reports false, and LogCreate will call Enable on it.
                return p_logToFileEnabled;
            }
        }

        /// <summary>
        /// Enable logging to the specified file, to the debugger and to the text output.
        /// </summary>
        public void Enable()
        {
            // lock(this) guards only these flags and fields; writing is serialized by p_mutex,
            // which is created here, so a logger never enabled does no thread exclusion at all.
            lock (this)
            {
                LogToFileEnabled = true;

                LogToDebuggerEnabled = true;

                LogToTextOutputEnabled = true;

                // A configured file name is kept; otherwise the remembered base name, or
                // lopennet.log when there is none, is placed in the temp directory.
                if (String.IsNullOrEmpty(p_fileName))
                {
                    SetTempFileName(tempFileName);
                }

                if (p_mutex == null)
                {
                    // An unnamed Mutex is local to this process; another process opening the same
                    // file for writing fails on the share mode instead.
                    p_mutex = new Mutex();
                }

                try
                {
                    // Process id and name are static and shared by all loggers; if reading them
                    // fails the header keeps -1 and an empty name.
                    p_processId = System.Diagnostics.Process.GetCurrentProcess().Id;
                    p_processName = Path.GetFileName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName);
                }
                catch
                {
                    //No worries.
                }
            }
        }

        /// <summary>
        /// Clears the flags only; a file held open by LockFile or Lock and the mutex stay as they
        /// are.
        /// </summary>
        public void Disable()
        {
            lock (this)
            {
                LogToFileEnabled = false;

                LogToDebuggerEnabled = false;

                LogToTextOutputEnabled = false;
            }
        }

        /// <summary>
        /// Gives the same answer as the gate in Log and Print.
        /// </summary>
        public bool IsLogging(LogLevel ll)
        {
            // With no output enabled nothing is logged, whatever the level.
            if ((!p_logToFileEnabled) && (!p_logToDebuggerEnabled) && (!p_logToTextOutputEnabled))
                return false;

            // LevelOf adds Debug offsets upward, so larger values are more verbose: a request
            // passes when its level is not above the configured one, and every request passes when
            // the configured level is at or below Always.
            if ((p_level < ll) && (p_level > LogLevel.Always))
                return false;
            
            return true;
        }

        /// <summary>
        /// Gets the logger usage reference count.
        /// </summary>
        public int UsageCount
        {
            get
            {
                return p_usageCount;
            }

            private set
            {
                p_usageCount = value;
            }
        }

        /// <summary>
        /// Gets whether the logger has been used since creation.
        /// </summary>
        public bool Used
        {
            get
            {
                return (p_usageCount > 0);
            }
        }
        #endregion Property members

        #region Log locking functions
        /// <summary>
        /// Open log file.
        /// </summary>
        private void OpenLogFile()
        {
            if (p_logFile == null)
            {
                // FileMode.Append creates the file if needed and writes at its end; FileShare.Read
                // lets others read it but makes a second writer on the same path, in this or
                // another process, fail with IOException while it is open.
                p_logFile = System.IO.File.Open(p_fileName, System.IO.FileMode.Append, System.IO.FileAccess.Write, System.IO.FileShare.Read);
                p_openCount = (p_logFile == null) ? 0 : 1;
            }
            else
            {
                // Nested opens only count; each needs a matching CloseLogFile.
                p_openCount++;
            }
        }

        /// <summary>
        /// Close log file.
        /// </summary>
        private void CloseLogFile()
        {
            if (p_logFile != null)
            {
                p_openCount--;
                if (p_openCount <= 0)
                {
                    p_logFile.Close();
                    p_logFile = null;
                    p_openCount = 0;
                }
            }
            else
            {
                // Closing with no file open leaves the count at 0 rather than negative.
                p_openCount = 0;
            }
        }

        /// <summary>
        /// Open and leave the file open as a reference counted
        /// object so that file open and close overhead is avoided
        /// when operations are enclosed by this call. 
        /// Call this once for several log operations, then unlock.
        /// Calls are recursive and must be "balanced".
        /// </summary>
        public void LockFile()
        {
            // Takes no mutex; when other threads share the logger use Lock, which takes both.
            OpenLogFile();
        }

        /// <summary>
        /// Unlock file that was opened by previous call of LockFile.
        /// </summary>
        public void UnlockFile()
        {
            CloseLogFile();
        }

        /// <summary>
        /// Lock the mutex to control threads sharing this log.
        /// </summary>
        public void LockMutex()
        {
            // Until Enable has created the mutex these calls do nothing. A Mutex is re-entrant for
            // its owner, so DoLog can take it again inside Lock.
            if (p_mutex != null)
            {
                p_mutex.WaitOne();
            }
        }

        /// <summary>
        /// Unlock the mutex to control threads sharing this log.
        /// </summary>
        public void UnlockMutex()
        {
            if (p_mutex != null)
            {
                // ReleaseMutex throws ApplicationException when the calling thread does not own
                // the mutex, so every release must pair with an earlier WaitOne on the same
                // thread.
                p_mutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Lock both the mutex and the file to improve performance
        /// when many logging operations are required.
        /// </summary>
        public void Lock()
        {
            // Mutex first, then file; Unlock releases them in reverse order.
            LockMutex();
            try
            {
                LockFile();
            }
            catch
            {
                UnlockMutex();
                throw;
            }
            if (p_lockCount == 0)
            {
                // Only the outermost Lock records the count, so Unlock can tell whether the whole
                // locked block wrote anything.
                p_usageBeforeLock = p_usageCount;
            }
            // Nested Lock calls are counted; each needs its own Unlock.
            p_lockCount++;
        }

        /// <summary>
        /// Unlock the mutex and the file.
        /// </summary>
        public void Unlock()
        {
            // At the outermost Unlock one line break separates the block from the next entry, and
            // only if something was written during it. The count is clamped at 0, but an extra
            // Unlock still calls UnlockFile and UnlockMutex.
            if ((--p_lockCount) <= 0)
            {
                //If we actually logged something
                if (p_usageCount > p_usageBeforeLock)
                {
                    //Write line break
                    WriteLineBreak();
                }
                p_lockCount = 0;
            }
            UnlockFile();
            UnlockMutex();
        }
        #endregion Log locking functions

        #region Write worker
        //..........................
        public void DebuggerLog(LogLevel ll , DateTime time, String msg)
        {
            if (Debugger.IsAttached)
            {
                String lines = "[" + time.ToString("HH:mm:ss.fff", CultureInfo.InvariantCulture) + "] ";
            
                if (String.IsNullOrEmpty(p_name))
                    lines = lines + "{" + LevelAbbreviation(ll) + "} ";
                else
                    lines = lines + "{" + p_name + ":" + LevelAbbreviation(ll) + "} ";
            }

        } //End of method

        public static void DebuggerPrint(string msg)
        {
            if (Debugger.IsAttached)
            {
            }

        } //End of method

        /// <summary>
        /// General routine to format a time stamp message.
        /// </summary>
        private static string TimeStamp(DateTime time)
        {
            // p_logTimer starts when the class is first initialized, so the second field is the
            // time since then. Example: 75042 ms gives " 75.042" after the wall-clock time.
            long logTime = p_logTimer.ElapsedMilliseconds;
            return time.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) +
                        String.Format(CultureInfo.InvariantCulture, " {0}.{1:000}", (logTime / 1000), (logTime % 1000));
        }

        /// <summary>
        /// Track first file opening and timing.
        /// </summary>
        private static readonly Stopwatch p_logTimer = Stopwatch.StartNew();

        /// <summary>
        /// General routine to log lines.
        /// </summary>
        /// <param name="text">Text to log.</param>
        private void Write(string text)
        {
            //Break it into manageable chunks for formatting.
            String[] formattedLines = text.Split(p_newLineChar);

            //Reformat the line breaks for processing on different OSs.
            if (formattedLines.Length > 0) //There is at least one line to log.
            {
                // Splits on LF, strips a trailing CR from each piece and rejoins with the target's
                // own break. Example: "a\r\nb\n" gives "a", "b", "" and becomes "a\r\nb\r\n" in
                // DOS format or "a\nb\n" otherwise.
                for (int i = 0; i < formattedLines.Length; i++)
                {
                    formattedLines[i] = formattedLines[i].TrimEnd(p_carriageReturnChar);//remove known line break chars end.
                }

                bool didSomething = false;//When something is logged.
                //Log to the text file.
                if (p_logToFileEnabled && (p_logFile != null))
                {
                    // Written only to a handle opened by DoLog, DoPrint or Lock; this method never
                    // opens the file.
                    byte[] fileBuffer = Encoding.UTF8.GetBytes(String.Join(p_lineBreak, formattedLines));
                    p_logFile.Write(fileBuffer, 0, fileBuffer.Length);
                    didSomething = true;
                }

                //Use an Alternate Stream for the log for convenience
                if (p_logToTextOutputEnabled && (p_textOutput!=null))
                {
                    // The TextWriter uses its own NewLine, not the DOS setting.
                    p_textOutput.Write(String.Join(p_textOutput.NewLine , formattedLines));
                    didSomething = true;
                }

                //Count the usage when something was logged.
                if (didSomething)
                {
                    // Counted once per call however many outputs were written; debugger output is
                    // not counted.
                    p_usageCount++;
                }
            }
        }

        /// <summary>
        /// Write a line break to the enabled destinations.
        /// </summary>
        private void WriteLineBreak()
        {
            bool didSomething = false;//When something is logged.
            //Log to the text file.
            if (p_logToFileEnabled && (p_logFile != null))
            {
                // Uses the bytes prepared by DosFormat, so the file gets the same break that Write
                // produces.
                p_logFile.Write(p_lineBreakBytes, 0, p_lineBreakBytes.Length);
                didSomething = true;
            }

            //Use an Alternate Stream for the log for convenience
            if (p_logToTextOutputEnabled && (p_textOutput != null))
            {
                // The TextWriter gets its own NewLine here as well.
                p_textOutput.WriteLine();
                didSomething = true;
            }

            //Count the usage when something was logged.
            if (didSomething)
            {
                // A lone line break also raises UsageCount.
                p_usageCount++;
            }


        }

        /// <summary>
        /// Perform data logging operation formatting and writing to various destinations.
        /// </summary>
        /// <param name="ll">Log levels to require before the logging action.</param>
        /// <param name="sourceFile">The value __FILE__</param>
        /// <param name="lineNumber">The value __LINE__</param>
        /// <param name="function">The value __FUNCTION__</param>
        /// <param name="format">c-std-lib printf format</param>
        /// <param name="args">args to printf format specifiers</param>
        public void DoLog(LogLevel ll, string sourceFile, int lineNumber, string function,
                          string format, params Object[] args)
        {
            // The mutex covers opening, formatting, writing and closing; the outer finally
            // releases it even when formatting throws.
            LockMutex();

            try
            {
                //Make a simple (local) file lock
                bool didOpen = false;
                // Opens the file only when no handle is open; inside Lock the held handle is
                // reused and left open afterwards.
                if (p_logToFileEnabled && p_logFile == null)
                {
                    OpenLogFile();
                    // didOpen records ownership: only the call that opened the file closes it, and
                    // only that call adds the trailing blank line.
                    didOpen = p_logFile != null;
                }

                try
                {
                    // Taken before formatting, so formatting time does not shift the stamp.
                    DateTime stamp = System.DateTime.Now; //Capture as close as otherwise possible.
                    // Formatting happens only when args are given: with none, braces in format are
                    // written literally; with args they must be doubled. format must not be null,
                    // as it becomes the message.
                    String msg = ((args != null) && (args.Length > 0))
                                        ? String.Format(CultureInfo.InvariantCulture, format, args)
                                        : format;
                    // Every entry ends in LF, which Write turns into the configured break.
                    if (!msg.EndsWith("\n"))
                    {
                        msg += "\n";
                    }

                    //Write the stamp and other data to a string
                    if (p_logToFileEnabled || p_logToTextOutputEnabled)
                    {
                        // Header shape: "[ <timestamp> <seconds> ] (pid=<process name>:<process
                        // id>,tid=<managed thread id>)". The process fields come from Enable.
                        string lines = String.Format(
                            CultureInfo.InvariantCulture,
                            "[ {0} ] (pid={1}:{2},tid={3})",
                            TimeStamp(stamp), p_processName, p_processId, Thread.CurrentThread.ManagedThreadId);

                        // Location suffix: both parts, file only, function only, or none when both
                        // are empty.
                        if (!String.IsNullOrEmpty(sourceFile)
                            && !String.IsNullOrEmpty(function))
                        {
                            lines += String.Format(CultureInfo.InvariantCulture,
                                                    " < {0} @ {1}:{2} >", function, sourceFile, lineNumber);
                        }
                        else if (!String.IsNullOrEmpty(sourceFile))
                        {
                            lines += String.Format(CultureInfo.InvariantCulture,
                                                    " < @ {0}:{1} >", sourceFile, lineNumber);
                        }
                        else if (!String.IsNullOrEmpty(function))
                        {
                            lines += String.Format(CultureInfo.InvariantCulture,
                                                    " < {0} >", function);
                        }

                        // Header and message go on separate lines.
                        lines += "\n" + msg;

                        //If a multi-line break happens, give it an extra line if already opened
                        //Don't allow blank entries to be "valid".
                        if (didOpen)
                        {
                            lines += "\n";
                        }

                        //Log the line
                        Write(lines);
                    }

                    //Log to the debugger
                    if (p_logToDebuggerEnabled)
                    {
                        DebuggerLog(ll, stamp, msg);
                    }

                }
                finally
                {
                    // Closes only a handle this call opened.
                    if (didOpen)
                    {
                        CloseLogFile();
                    }
                }
            }
            finally
            {
                UnlockMutex();
            }


        } //End of method


        /// <summary>
        /// Perform general print action.
        /// </summary>
        /// <param name="ll">Log level of the logging action.</param>
        /// <param name="function">Calling function name.</param>
        /// <param name="format">printf-like format string</param>
        /// <param name="args">args to printf format specifiers</param>
        public void DoLog(LogLevel ll, string function, string format, params Object[] args)
        {
            DoLog(ll, null, 0, function, format, args);
        } //End of method

        /// <summary>
        /// Perform printf-like logging operation.
        /// </summary>
        /// <param name="format">c-std-lib printf format</param>
        /// <param name="args">args to printf format specifiers</param>
        public void DoPrint(string format, params Object[] args)
        {
            LockMutex();

            try
            {
                //Make a simple (local) file lock
                bool didOpen=false;
                if (p_logToFileEnabled && p_logFile == null)
                {
                    OpenLogFile();
                    // Same ownership rule as in DoLog.
                    didOpen = p_logFile != null;
                }
                
                try
                {
                    // Unlike DoLog, format always goes through String.Format, so literal braces
                    // must be doubled even without args. No header is added and no line break is
                    // appended.
                    string msg = String.Format(CultureInfo.InvariantCulture, format, args);
                
                    //Log the line if it requires logging.
                    if (p_logToFileEnabled || p_logToTextOutputEnabled)
                    {
                       Write(msg);
                    }
                    //Log to the debugger
                    if (p_logToDebuggerEnabled)
                    {
                        DebuggerPrint(msg);
                    }

                }
                finally
                {
                    // Closes only a handle this call opened; no blank line is added here.
                    if (didOpen)
                    {
                        CloseLogFile();
                    }
                }
            }
            finally
            {
                // Released in finally so a FormatException from String.Format does not leave the
                // mutex held.
                UnlockMutex();
            }


        } //End of method


        /// <summary>
        /// Do a data logging operation (decision) based on the log level requested for the
        /// data logging operation and what is configured to actually to log.
        /// </summary>
        /// <param name="ll">Log level to require logging.</param>
        /// <param name="sourceFile">The value __FILE__</param>
        /// <param name="lineNumber">The value __LINE__</param>
        /// <param name="function">The value __FUNCTION__</param>
        /// <param name="format">c-std-lib printf format</param>
        /// <param name="args">args to printf format specifiers</param>
        public void Log(LogLevel ll, string sourceFile, int lineNumber, string function,
                        string format, params Object[] args)
        {
            // The level gate lives here; DoLog and DoPrint write without checking the level.
            if ((p_logToFileEnabled || p_logToDebuggerEnabled || p_logToTextOutputEnabled)
                && (((p_level >= ll) || (p_level <= LogLevel.Always))))
            {
                DoLog(ll, sourceFile, lineNumber, function, format, args);
            }
        } //End of method

        /// <summary>
        /// Perform data logging operation formatting and writing to various destinations.
        /// </summary>
        /// <param name="ll">Log level to require logging.</param>
        /// <param name="function">The value __FUNCTION__</param>
        /// <param name="format">c-std-lib printf format</param>
        /// <param name="args">args to printf format specifiers</param>
        public void Log(LogLevel ll, string function, string format, params Object[] args)
        {
            // Same gate as the full overload.
            if ((p_logToFileEnabled || p_logToDebuggerEnabled || p_logToTextOutputEnabled)
                && (((p_level >= ll) || (p_level <= LogLevel.Always))))
            {
                DoLog(ll, function, format, args);
            }
        } //End of method

        /// <summary>
        /// Perform printf-like logging operation based off logging legacy
        /// calculated with log levels supplied and established.
        /// </summary>
        /// <param name="ll">Log level to require logging.</param>
        /// <param name="format">c-std-lib printf format</param>
        /// <param name="args">args to printf format specifiers</param>
        public void Print(LogLevel ll, string format, params Object[] args)
        {
            // Same gate; output comes from DoPrint, without header or trailing break.
            if ((p_logToFileEnabled || p_logToDebuggerEnabled || p_logToTextOutputEnabled)
                && (((p_level >= ll) || (p_level <= LogLevel.Always))))
            {
                DoPrint(format, args);
            }
        } //End of method

        /// <summary>
        /// Do a data logging operation ignoring the log level settings.
        /// </summary>
        /// <param name="sourceFile">The value __FILE__</param>
        /// <param name="lineNumber">The value __LINE__</param>
        /// <param name="function">The value __FUNCTION__</param>
        /// <param name="format">c-std-lib printf format</param>
        /// <param name="args">args to printf format specifiers</param>
        public void LogAlways(string sourceFile, int lineNumber, string function,
                              string format, params Object[] args)
        {
            // Passes through the same gate as every other level.
            Log(LogLevel.Always, sourceFile, lineNumber, function, format, args);
        }

        /// <summary>
        /// Perform printf-like logging operation based off logging legacy
        /// calculated with log levels supplied and established.
        /// </summary>
        /// <param name="format">c-std-lib printf format</param>
        /// <param name="args">args to printf format specifiers</param>
        public void PrintAlways(string format, params Object[] args)
        {
            Print(LogLevel.Always, format, args);
        }

        /// <summary>
        /// Do a data logging operation with the level set explicitly at "EMERG".
        /// </summary>
        /// <param name="sourceFile">The value __FILE__</param>
        /// <param name="lineNumber">The value __LINE__</param>
        /// <param name="function">The value __FUNCTION__</param>
        /// <param name="format">c-std-lib printf format</param>
        /// <param name="args">args to printf format specifiers</param>
        public void LogEmergency(string sourceFile, int lineNumber, string function,
                                string format, params Object[] args)
        {
            Log(LogLevel.Emergency, sourceFile, lineNumber, function, format, args);
        }

        /// <summary>
        /// Perform printf-like logging operation based off logging legacy
        /// calculated with log levels supplied and established.
        /// Use a log level of Emergency.
        /// </summary>
        /// <param name="format">c-std-lib printf format</param>
        /// <param name="args">args to printf format specifiers</param>
        public void PrintEmergency(string format, params Object[] args)
        {
            Print(LogLevel.Emergency, format, args);
        }

        /// <summary>
        /// Do a data logging operation with the level set explicitly at "ALERT".
        /// </summary>
        /// <param name="sourceFile">The value __FILE__</param>
        /// <param name="lineNumber">The value __LINE__</param>
        /// <param name="function">The value __FUNCTION__</param>
        /// <param name="format">c-std-lib printf format</param>
        /// <param name="args">args to printf format specifiers</param>
        public void LogAlert(string sourceFile, int lineNumber, string function,
                             string format, params Object[] args)
        {
            Log(LogLevel.Alert, sourceFile, lineNumber, function, format, args);
        }

        /// <summary>
        /// Perform printf-like logging operation based off logging legacy
        /// calculated with log levels supplied and established.
        /// Use a log level of Alert.
        /// </summary>
        /// <param name="format">c-std-lib printf format</param>
        /// <param name="args">args to printf format specifiers</param>
        public void PrintAlert(string format, params Object[] args)
        {
            Print(LogLevel.Alert, format, args);
        }

        /// <summary>
        /// Do a data logging operation with the level set explicitly at "CRITICAL".
        /// </summary>
        /// <param name="sourceFile">The value __FILE__</param>
        /// <param name="lineNumber">The value __LINE__</param>
        /// <param name="function">The value __FUNCTION__</param>
        /// <param name="format">c-std-lib printf format</param>
        /// <param name="args">args to printf format specifiers</param>
        public void LogCritical(string sourceFile, int lineNumber, string function,
                              string format, params Object[] args)
        {
            Log(LogLevel.Critical, sourceFile, lineNumber, function, format, args);
        }

        /// <summary>
        /// Perform printf-like logging operation based off logging legacy
        /// calculated with log levels supplied and established.
        /// Use a log level of Critical.
        /// </summary>
        /// <param name="format">c-std-lib printf format</param>
        /// <param name="args">args to printf format specifiers</param>
        public void PrintCritical(string format, params Object[] args)
        {
            Print(LogLevel.Critical, format, args);
        }

        /// <summary>
        /// Do a data logging operation with the level set explicitly at "ERROR".
        /// </summary>
        /// <param name="sourceFile">The value __FILE__</param>
        /// <param name="lineNumber">The value __LINE__</param>
        /// <param name="function">The value __FUNCTION__</param>
        /// <param name="format">c-std-lib printf format</param>
        /// <param name="args">args to printf format specifiers</param>
        public void LogError(string sourceFile, int lineNumber, string function,
                             string format, params Object[] args)
        {
            Log(LogLevel.Error, sourceFile, lineNumber, function, format, args);
        }

        /// <summary>
        /// Perform printf-like logging operation based off logging legacy
        /// calculated with log levels supplied and established.
        /// Use a log level of Error.
        /// </summary>
        /// <param name="format">c-std-lib printf format</param>
        /// <param name="args">args to printf format specifiers</param>
        public void PrintError(string format, params Object[] args)
        {
            Print(LogLevel.Error, format, args);
        }


        /// <summary>
        /// Do a data logging operation with the level set explicitly at "WARNING".
        /// </summary>
        /// <param name="sourceFile">The value __FILE__</param>
        /// <param name="lineNumber">The value __LINE__</param>
        /// <param name="function">The value __FUNCTION__</param>
        /// <param name="format">c-std-lib printf format</param>
        /// <param name="args">args to printf format specifiers</param>
        public void LogWarning(string sourceFile, int lineNumber,
                               string function, string format, params Object[] args)
        {
            Log(LogLevel.Warning, sourceFile, lineNumber, function, format, args);
        }

        /// <summary>
        /// Perform printf-like logging operation based off logging legacy
        /// calculated with log levels supplied and established.
        /// Use a log level of Warning.
        /// </summary>
        /// <param name="format">c-std-lib printf format</param>
        /// <param name="args">args to printf format specifiers</param>
        public void PrintWarning(string format, params Object[] args)
        {
            Print(LogLevel.Warning, format, args);
        }


        /// <summary>
        /// Do a data logging operation with the level set explicitly at "NOTICE".
        /// </summary>
        /// <param name="sourceFile">The value __FILE__</param>
        /// <param name="lineNumber">The value __LINE__</param>
        /// <param name="function">The value __FUNCTION__</param>
        /// <param name="format">c-std-lib printf format</param>
        /// <param name="args">args to printf format specifiers</param>
        public void LogNotice(string sourceFile, int lineNumber, string function,
                              string format, params Object[] args)
        {
            Log(LogLevel.Notice, sourceFile, lineNumber, function, format, args);
        }

        /// <summary>
        /// Perform printf-like logging operation based off logging legacy
        /// calculated with log levels supplied and established.
        /// Use a log level of Notice.
        /// </summary>
        /// <param name="format">c-std-lib printf format</param>
        /// <param name="args">args to printf format specifiers</param>
        public void PrintNotice(string format, params Object[] args)
        {
            Print(LogLevel.Notice, format, args);
        }

        /// <summary>
        /// Do a data logging operation with the level set explicitly at "INFORMATIONAL".
        /// </summary>
        /// <param name="sourceFile">The value __FILE__</param>
        /// <param name="lineNumber">The value __LINE__</param>
        /// <param name="function">The value __FUNCTION__</param>
        /// <param name="format">c-std-lib printf format</param>
        /// <param name="args">args to printf format specifiers</param>
        public void LogInformation(string sourceFile, int lineNumber, string function,
                                   string format, params Object[] args)
        {
            Log(LogLevel.Information, sourceFile, lineNumber, function, format, args);
        }

        /// <summary>
        /// Perform printf-like logging operation based off logging legacy
        /// calculated with log levels supplied and established.
        /// Use a log level of Information.
        /// </summary>
        /// <param name="format">c-std-lib printf format</param>
        /// <param name="args">args to printf format specifiers</param>
        public void PrintInformation(string format, params Object[] args)
        {
            Print(LogLevel.Information, format, args);
        }

        /// <summary>
        /// Do a data logging operation with the level set explicitly at "DEBUG".
        /// </summary>
        /// <param name="sourceFile">The value __FILE__</param>
        /// <param name="lineNumber">The value __LINE__</param>
        /// <param name="function">The value __FUNCTION__</param>
        /// <param name="format">c-std-lib printf format</param>
        /// <param name="args">args to printf format specifiers</param>
        public void LogDebug(string sourceFile, int lineNumber, string function,
                             string format, params Object[] args)
        {
            Log(LogLevel.Debug, sourceFile, lineNumber, function, format, args);
        }

        /// <summary>
        /// Perform printf-like logging operation based off logging legacy
        /// calculated with log levels supplied and established.
        /// Use a log level of Debug.
        /// </summary>
        /// <param name="format">c-std-lib printf format</param>
        /// <param name="args">args to printf format specifiers</param>
        public void PrintDebug(string format, params Object[] args)
        {
            Print(LogLevel.Debug, format, args);
        }
        #endregion Write worker

        /// <summary>
        /// Delete the associated log file.
        /// </summary>
        public void Delete()
        {
            if (p_fileName != null)
            {
                // File.Delete does nothing when the file is missing, but throws IOException while
                // a handle holds it open, since the share mode does not allow deletion. With
                // createInTemp and no prior Enable, p_fileName is still null and nothing is
                // deleted.
                System.IO.File.Delete(p_fileName);
            }
        }
    }//END OF CLASS

    /// <summary>
    /// Base class of all library exceptions.
    /// </summary>
    [Serializable()]
    public abstract class BaseException : Exception
    {
        /// <summary>
        /// Logging level.
        /// </summary>
        private LogLevel p_logLevel;

        /// <summary>
        /// Constructor that takes a log level as an argument.
        /// </summary>
        /// <param name="ll"></param>
        protected BaseException(LogLevel ll)
            : base()
        {
            // The level must be stored before LogCreate, which reads p_logLevel.
            LogLevel = ll;
            LogCreate(p_logLevel, p_log, null, this);
        }

        /// <summary>
        /// Constructor that takes a string message as an argument.
        /// </summary>
        /// <param name="message"></param>
        protected BaseException(LogLevel ll, string message)
            : base(message)
        {
            LogLevel = ll;
            LogCreate(p_logLevel, p_log, null, this);
        }

        /// <summary>
        /// Constructor that takes a string message and inner exception as arguments.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="innerException"></param>
        protected BaseException(LogLevel ll, string message, Exception innerException)
            : base(message, innerException)
        {
            LogLevel = ll;
            LogCreate(p_logLevel, p_log, null, this);
        }

        /// <summary>
        /// Constructore that takes serialization information and streaming context as arguments.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected BaseException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // A deserialized copy does not log again; its level comes from the "LogLevel" entry
            // written by GetObjectData.
            if (info != null)
            {
                // GetInt32 throws SerializationException if the entry is missing, so the key must
                // match the one in GetObjectData.
                LogLevel = (LogLevel)info.GetInt32("LogLevel");
            }
        }

        /// <summary>
        /// Gets and sets the logging level that will be used for this exception.
        /// </summary>
        public LogLevel LogLevel
        {
            get
            {
                return p_logLevel;
            }

            // Only subclasses set the level, normally through the constructors.
            protected set
            {
                p_logLevel = value;
            }
        }

        /// <summary>
        /// Adds the logging level to the serialization info.
        /// </summary><param name="info">Representation of all the data needed to serialize or deserialize an object..</param><param name="context">Description of the source and destination of the specified serialized stream.</param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info != null)
            {
                // Stored as an int under the same key the serialization constructor reads.
                info.AddValue("LogLevel", (int)p_logLevel);
            }
            base.GetObjectData(info, context);
        }

        
        /// <summary>
        /// Gets the default logger that is configured when this library is first initialized.
        /// It logs to "lopennet.log" in the temp directory once enabled.
        /// </summary>
        public static Logger DefaultLog
        {
            get
            {
                // Created with createInTemp, no file name, DefaultLevel and logging off; the first
                // library exception enables it, and it then writes lopennet.log in the temp
                // directory.
                return p_defaultLog;
            }
        }

        /// <summary>
        /// Gets or sets the logger that is used.  Defaults to DefaultLog when simply the class is used.
        /// The Message is the only messages logged for exceptions.
        /// </summary>
        public static Logger Log
        {
            get
            {
                // Starts as p_defaultLog. This relies on p_defaultLog's initializer standing above
                // p_log's, since static field initializers run in textual order. Setting null
                // stops exceptions from logging.
                return p_log;
            }
            set
            {
                p_log = value;
            }
        }

        /// <summary>
        /// Creation logger for all child exceptions with the desired log level.
        /// </summary>
        /// <param name="ll">Logging level to request logging due to the creation of an exceptions here.</param>
        /// <param name="log">Log class to use to perform the logging operation.</param>
        /// <param name="function">Name of the function throwing this exception.</param>
        /// <param name="exc">Exception being thrown.</param>
        private static void LogCreate(LogLevel ll, Logger log, string function, Exception exc)
        {
            // With Log set to null, exceptions are created without any logging.
            if (log != null)
            {
                // Creating any library exception switches on every output of this logger, even one
                // turned off with Disable, and on first use builds a path in the temp directory. A
                // disposed logger stays off because its setters ignore writes.
                if (!log.IsEnabled)
                {
                    log.Enable();
                }

                // The exception is formatted while it is being constructed, before it is thrown,
                // so the entry holds its type and message but no stack trace yet.
                log.Log(ll, function, "<<EXCEPTION CREATED>>\n{0}", exc);
            }
        }

        /// <summary>
        /// The default logger that is configured when this library is first initialized.
        /// It logs to "lopennet.log" in the temp directory once enabled.
        /// </summary>
        private static Logger p_defaultLog = new Logger(null, null, Logger.DefaultLevel, false, true);

        /// <summary>
        /// The logger currently used for exceptions, initially the default logger.
        /// </summary>
        private static Logger p_log = p_defaultLog;
    }

    /// <summary>
    /// This class represents all exceptions defined to have a logging
    /// level of Critical, and otherwise simply inherits from the BaseException
    /// superclass.
    /// </summary>
    [Serializable()]
    public abstract class FatalException : BaseException
    {
        private const LogLevel p_logLevel = LogLevel.Critical;

        /// <summary>
        /// Constructor without arguments.
        /// </summary>
        protected FatalException()
            : base(LogLevel.Critical) { }

        /// <summary>
        /// Constructor that takes a string message as an argument.
        /// </summary>
        /// <param name="message">Exception message.</param>
        protected FatalException(string message)
            : base(LogLevel.Critical, message) { }

        /// <summary>
        /// Constructor that takes a string message and inner exception as arguments.
        /// </summary>
        /// <param name="message">Exception message.</param>
        /// <param name="innerException">Inner exception.</param>
        protected FatalException(string message, Exception innerException)
            : base(LogLevel.Critical, message, innerException) { }

        /// <summary>
        /// Constructore that takes serialization information and streaming context as arguments.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected FatalException(SerializationInfo info, StreamingContext context)
            : base(info, context) { }
    }//End of class

    /// <summary>
    /// This class represents all exceptions defined to have a logging
    /// level of Error, and otherwise simply inherits from the BaseException
    /// superclass.
    /// </summary>
    [Serializable()]
    public abstract class RecoverableException : BaseException
    {
        private const LogLevel p_logLevel = LogLevel.Error;

        /// <summary>
        /// Constructor without arguments.
        /// </summary>
        protected RecoverableException()
            : base(LogLevel.Error) { }

        /// <summary>
        /// Constructor that takes a string message as an argument.
        /// message now retrieved from the message file
        /// </summary>
        /// <param name="message">Exception message.</param>
        protected RecoverableException(string message)
            : base(LogLevel.Error, message) { }

        /// <summary>
        /// Constructor that takes a string message and inner exception as arguments.
        /// </summary>
        /// <param name="message">Exception message.</param>
        /// <param name="innerException">Inner exception.</param>
        protected RecoverableException(string message, Exception innerException)
            : base(LogLevel.Error, message, innerException) { }

        /// <summary>
        /// Constructore that takes serialization information and streaming context as arguments.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected RecoverableException(SerializationInfo info, StreamingContext context)
            : base(info, context) { }
    }//End of class


}//End of namespace
