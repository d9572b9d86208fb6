/*
 * Writes formatted log entries to up to three sinks: an append-only UTF-8 file, an optional
 * TextWriter, and the debugger while one is attached. The public Log and Print calls filter by
 * numeric level, then DoLog or DoPrint take an in-process mutex, open the file for that call
 * unless a Lock already holds it open, and hand the text to Write, which normalizes line endings
 * for each sink. Lock and Unlock bracket several entries under one mutex hold and one open file,
 * adding a single separating line break at the end if anything was written. Enable is what
 * normally switches the sinks on, resolves an empty file name into the temp directory and creates
 * the mutex.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Text;


namespace LorvaVel {
  internal class Logger : IDisposable  {

    #region Public Methods

    //
    // Constructors
    //
    public Logger(string name, string fileName, LogLevel ll, bool enabled, bool createInTemp, bool dosFormat) {
      Name = name;

      // With createInTemp the name is only kept as a base name; Enable later joins it to the
      // system temp path, but only if no FileName has been set by then.
      if(!createInTemp)
        p_fileName = fileName;
      else
        tempFileName = fileName;
        
      Level = ll;
      DosFormat = dosFormat;
      // Enabling here also creates the mutex and captures the process id and name; a disabled
      // logger leaves the mutex null until Enable is called.
      if(enabled) {
        Enable();
      }
      UsageCount = 0;
    }

    public Logger(string name, string fileName, LogLevel ll, bool enabled, bool createInTemp)
         : this(name, fileName, ll, enabled, createInTemp, true) {
    }
     public Logger(string name, string fileName, LogLevel ll, bool enabled)
         : this(name, fileName, ll, enabled, false, true) {
     }

    /// <summary>
    /// Both short forms pass null names, so Enable falls back to the default temp-directory file,
    /// and the level is DefaultLevel.
    /// </summary>
    public Logger(bool enabled)
        : this(null, null, DefaultLevel, enabled, false, true) {
    }

    public Logger()
        : this(null, null, DefaultLevel, false, false, true) {
    }

    //
    // Deconstructors
    //

    ~Logger() {
      Dispose(false);
    }

    /// <summary>
    /// Only an explicit Dispose releases the file stream and the mutex; the finalizer path just
    /// clears the sink flags. Disable runs before p_disposed is set, so the flags are cleared
    /// first, and after that the property setters ignore any attempt to turn them back on.
    /// </summary>
    protected virtual void Dispose(bool disposing) {
      if(!p_disposed) {
        if(disposing) {
          if(p_logFile != null) {
            p_logFile.Dispose();
            p_logFile = null;
          }
          if(p_mutex != null) {
            p_mutex.Close();
            p_mutex = null;
          }
        }
        Disable();
      }
      p_disposed = true;
    }

    public void Dispose() {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    //
    // Properties
    //
    public string Name {
      get {
        return p_name;
      }
      set {
        p_name = value;
      }
    }

    public string FileName {
      get {
        return p_fileName;
      }
      set {
        // A null or empty name is replaced by the default temp-directory path rather than stored;
        // SetTempFileName assigns back through this setter with a non-empty path, so the recursion
        // stops after one step.
        if(string.IsNullOrEmpty(value)) {
          SetTempFileName(null);
          return;
        }

        p_fileName = value;
      }
    }

    /// <summary>
    /// Base name kept for Enable when the constructor was asked to create the file in the temp
    /// directory; it is ignored once p_fileName is non-empty.
    /// </summary>
    private string tempFileName = "";

    public void SetTempFileName(string baseFileName) {
      // Example: a null or empty argument yields the temp directory joined with lopennet.log.
      if(string.IsNullOrEmpty(baseFileName))
        baseFileName = "lopennet.log";

      FileName = Path.Combine(Path.GetTempPath(), baseFileName);
    }

    /// <summary>
    /// Accepts full names and two-letter abbreviations case-insensitively, the same forms LevelName
    /// and LevelAbbreviation produce. It also accepts a DEBUG or de prefix with an optional offset,
    /// or a bare integer. Null or empty gives DefaultLevel.
    /// </summary>
    public static LogLevel LevelOf(string ll) {
      if(string.IsNullOrEmpty(ll))
        return DefaultLevel;

      if(ll.Equals("ALWAYS", StringComparison.InvariantCultureIgnoreCase) || ll.Equals("a+", StringComparison.InvariantCultureIgnoreCase))
        return LogLevel.Always;
      if(ll.Equals("EMERG", StringComparison.InvariantCultureIgnoreCase) || ll.Equals("em", StringComparison.InvariantCultureIgnoreCase))
        return LogLevel.Emergency;
      if(ll.Equals("ALERT", StringComparison.InvariantCultureIgnoreCase) || ll.Equals("al", StringComparison.InvariantCultureIgnoreCase))
        return LogLevel.Alert;
      if(ll.Equals("CRIT", StringComparison.InvariantCultureIgnoreCase) || ll.Equals("cr", StringComparison.InvariantCultureIgnoreCase))
        return LogLevel.Critical;
      if(ll.Equals("ERROR", StringComparison.InvariantCultureIgnoreCase) || ll.Equals("er", StringComparison.InvariantCultureIgnoreCase))
        return LogLevel.Error;
      if(ll.Equals("WARN", StringComparison.InvariantCultureIgnoreCase) || ll.Equals("wa", StringComparison.InvariantCultureIgnoreCase))
        return LogLevel.Warning;
      if(ll.Equals("NOTICE", StringComparison.InvariantCultureIgnoreCase) || ll.Equals("no", StringComparison.InvariantCultureIgnoreCase))
        return LogLevel.Notice;
      if(ll.Equals("INFO", StringComparison.InvariantCultureIgnoreCase) || ll.Equals("in", StringComparison.InvariantCultureIgnoreCase))
        return LogLevel.Information;

      // DEBUG is tested before de because every DEBUG string also starts with de. A trailing
      // number is added to Debug and negatives clamp to zero: DEBUG3 and de3 both give Debug + 3,
      // and DEBUG-2 gives Debug. A non-numeric suffix makes Convert.ToInt32 throw FormatException.
      if(ll.StartsWith("DEBUG", true, null)) {
        int dbgLevel = 0;
        if(ll.Length > "DEBUG".Length) {
          dbgLevel = Convert.ToInt32(ll.Substring("DEBUG".Length), CultureInfo.InvariantCulture);
          if(dbgLevel < 0) dbgLevel = 0;
        }
        return LogLevel.Debug + dbgLevel;
      }
      if(ll.StartsWith("de", true, null)) {
        int dbgLevel = 0;
        if(ll.Length > "de".Length) {
          dbgLevel = Convert.ToInt32(ll.Substring("de".Length), CultureInfo.InvariantCulture);
          if(dbgLevel < 0) dbgLevel = 0;
        }
        return LogLevel.Debug + dbgLevel;
      }

      // Any other string must be an integer. A negative value maps to Always; others are cast
      // directly, so 7 gives (LogLevel)7 whether or not a named member has that value.
      int level = Convert.ToInt32(ll, CultureInfo.InvariantCulture);
      if(level < 0)
        return LogLevel.Always;

      return (LogLevel)level;
    }

    public LogLevel Level {
      get {
        return p_level;
      }
      set {
        p_level = value;
      }
    }

    public void SetLevel(string ll) {
      Level = LevelOf(ll);
    }

    public static string LevelName(LogLevel ll) {
      switch(ll) {
        case LogLevel.Emergency: return "EMERG";
        case LogLevel.Alert: return "ALERT";
        case LogLevel.Critical: return "CRIT";
        case LogLevel.Error: return "ERROR";
        case LogLevel.Warning: return "WARN";
        case LogLevel.Notice: return "NOTICE";
        case LogLevel.Information: return "INFO";
        case LogLevel.Debug: return "DEBUG";
      }
      // Values outside the switch are summarized: negative ones print as ALWAYS and all others as
      // DEBUG+, so Debug + 2 prints the same as Debug + 5.
      if(ll < (LogLevel)0) return "ALWAYS";
      return "DEBUG+";
    }

    /// <summary>
    /// Same mapping as LevelName, but in the two-letter forms that LevelOf also accepts; these
    /// appear in the debugger prefix.
    /// </summary>
    public static string LevelAbbreviation(LogLevel ll) {
      switch(ll) {
        case LogLevel.Emergency: return "em";
        case LogLevel.Alert: return "al";
        case LogLevel.Critical: return "cr";
        case LogLevel.Error: return "er";
        case LogLevel.Warning: return "wa";
        case LogLevel.Notice: return "no";
        case LogLevel.Information: return "in";
        case LogLevel.Debug: return "de";
      }
      if(ll < (LogLevel)0) return "a+";
      return "d+";
    }

    public string LineBreak {
      get {
        return p_lineBreak;
      }
    }

    public bool DosFormat {
      get {
        return p_dosFormat;
      }
      set {
        p_dosFormat = value;
        // The line break and its UTF-8 bytes are cached together so Write and WriteLineBreak never
        // recompute them; the constructor sets this property, so both exist before any write.
        p_lineBreak = p_dosFormat ? p_carriageReturnNewLine : p_newLine;
        p_lineBreakBytes = Encoding.UTF8.GetBytes(p_lineBreak);
      }
    }

    public bool LogToFileEnabled {
      get {
        return p_logToFileEnabled;
      }
      set {
        // After disposal the assignment is silently ignored, so a disposed logger stays off; the
        // other two sink flags follow the same rule.
        if(!p_disposed)
          p_logToFileEnabled = value;
      }
    }

    public bool LogToDebuggerEnabled {
      get {
        return p_logToDebuggerEnabled;
      }
      set {
        if(!p_disposed)
          p_logToDebuggerEnabled = value;
      }
    }

    public TextWriter TextOutput {
      get {
        return p_textOutput;
      }
      set {
        p_textOutput = value;
      }
    }

    public bool LogToTextOutputEnabled {
      get {
        return p_logToTextOutputEnabled;
      }
      set {
        if(!p_disposed)
          p_logToTextOutputEnabled = value;
      }
    }

    /// <summary>
    /// Reports only the file flag, so a logger writing solely to the debugger or TextOutput reads
    /// as disabled here.
    /// </summary>
    public bool IsEnabled {
      get {
        return p_logToFileEnabled;
      }
    }

    public void Enable() {
      // Locks on the instance, so Enable and Disable serialize with each other but not with
      // logging calls, which use the mutex instead.
      lock(this) {
        LogToFileEnabled = true;
        LogToDebuggerEnabled = true;
        LogToTextOutputEnabled = true;
  
        // An explicit file name wins; otherwise the temp-directory path is built from
        // tempFileName, or from the default base name if that is empty.
        if(string.IsNullOrEmpty(p_fileName))
          SetTempFileName(tempFileName);

        // The mutex has no name, so it orders threads within this process only; it is created once
        // and kept across Disable and Enable cycles.
        if(p_mutex == null)
          p_mutex = new Mutex();

        // Process id and name go into static fields shared by every Logger; if the lookup throws,
        // the catch keeps the earlier values, initially -1 and an empty name.
        try {
          p_processId = Process.GetCurrentProcess().Id;
          p_processName = Path.GetFileName(Process.GetCurrentProcess().MainModule.FileName);
        }
        catch {}
      }
    }

    public void Disable() {
      lock(this) {
        LogToFileEnabled = false;
        LogToDebuggerEnabled = false;
        LogToTextOutputEnabled = false;
      }
    }

    /// <summary>
    /// A message passes when at least one sink is on and either its level is numerically no greater
    /// than the logger's level, or the logger's level is at or below Always. Example: with Level at
    /// Debug + 2, a Debug + 1 message passes and a Debug + 3 message does not.
    /// </summary>
    public bool IsLogging(LogLevel ll) {
      return (p_logToFileEnabled || p_logToDebuggerEnabled || p_logToTextOutputEnabled)
          && ((p_level >= ll) || (p_level <= LogLevel.Always));
    }

    public int UsageCount {
      get {
        return p_usageCount;
      }
      private set {
        p_usageCount = value;
      }
    }

    /// <summary>
    /// True once any write has reached a sink since construction; the count is never reset
    /// afterwards.
    /// </summary>
    public bool Used {
      get {
        return p_usageCount > 0;
      }
    }

    /// <summary>
    /// Reference-counted open: the first call opens the file in append mode with read sharing, and
    /// each later call only raises p_openCount. CloseLogFile undoes one call and closes the stream
    /// when the count reaches zero.
    /// </summary>
    private void OpenLogFile() {
      if(p_logFile == null) {
        p_logFile = File.Open(p_fileName, FileMode.Append, FileAccess.Write, FileShare.Read);
        p_openCount = (p_logFile == null) ? 0 : 1;
      }
      else
        ++p_openCount;
    }

    private void CloseLogFile() {
      if(p_logFile != null) {
        --p_openCount;
        if(p_openCount <= 0) {
          p_logFile.Close();
          p_logFile = null;
          p_openCount = 0;
        }
      }
      else
        p_openCount = 0;
    }

    public void LockFile() {
      OpenLogFile();
    }

    public void UnlockFile() {
      CloseLogFile();
    }

    /// <summary>
    /// Both mutex calls are no-ops until Enable has created the mutex. Mutex ownership is per
    /// thread and recursive, so DoLog can take it again inside a Lock and Unlock pair on the same
    /// thread, and release must happen on the thread that acquired it.
    /// </summary>
    public void LockMutex() {
      if(p_mutex != null)
        p_mutex.WaitOne();
    }

    public void UnlockMutex() {
      if(p_mutex != null)
        p_mutex.ReleaseMutex();
    }

    /// <summary>
    /// Holds the mutex and keeps the file open across several DoLog or DoPrint calls until the
    /// matching Unlock. If opening the file throws, the mutex is released before rethrowing, so a
    /// failed Lock leaves nothing held. The outermost Lock snapshots the usage count so Unlock can
    /// tell whether anything was written inside the bracket.
    /// </summary>
    public void Lock() {
      LockMutex();
      try {
        LockFile();
      } catch {
        UnlockMutex();
        throw;
      }
      if(p_lockCount == 0) {
        p_usageBeforeLock = p_usageCount;
      }
      ++p_lockCount;
    }

    public void Unlock() {
      --p_lockCount;
      if(p_lockCount <= 0) {
        // Only the outermost Unlock adds the separator, and it does so before UnlockFile, while
        // the stream is still open. Example: Lock at usage 4, two entries raise it to 6, and the
        // final Unlock writes one break, making 7.
        if(p_usageCount > p_usageBeforeLock) {
          WriteLineBreak();
        }
        p_lockCount = 0;
      }
      UnlockFile();
      UnlockMutex();
    }

    /// <summary>
    /// While a debugger is attached, builds a prefix from the time with milliseconds and, in
    /// braces, the logger name if set plus the level abbreviation.
    /// </summary>
    public void DebuggerLog(LogLevel ll, DateTime time, string msg) {
      if(Debugger.IsAttached) {
        string prefix = "[" + time.ToString("HH:mm:ss.fff", CultureInfo.InvariantCulture) + "] ";
        if(string.IsNullOrEmpty(p_name))
          prefix += "{" + LevelAbbreviation(ll) + "} ";
        else
          prefix += "{" + p_name + ":" + LevelAbbreviation(ll) + "} ";
      }
    }

    public static void DebuggerPrint(string msg) {
      if(Debugger.IsAttached) {
      }
    }

    /// <summary>
    /// Delegate shapes matching the Log and Print overloads, with and without a fixed level, so a
    /// method such as LogError or PrintError can be passed as a value.
    /// </summary>
    public delegate void LogCaller(LogLevel ll, string sourceFile, int lineNumber, string function, string format, params object[] args);
    public delegate void LogForLevelCaller(string sourceFile, int lineNumber, string function, string format, params object[] args);

    public delegate void PrintCaller(LogLevel ll, string format, params object[] args);
    public delegate void PrintForLevelCaller(string format, params object[] args);
    
    // Simple, low-cost, high-clock-precision timing

    private static string TimeStamp(DateTime time) {
      // Holds milliseconds elapsed since p_logTimer started, which is shared by all instances;
      // they are appended as seconds with three decimals after the wall-clock time. Example: 83456
      // ms gives 83.456.
      long seconds = p_logTimer.ElapsedMilliseconds;
      return time.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) 
            + string.Format(CultureInfo.InvariantCulture, " {0}.{1:000}", seconds / 1000, seconds % 1000);
    }

    private static int p_processId = -1;
    private static string p_processName = "";
    private static readonly Stopwatch p_logTimer = System.Diagnostics.Stopwatch.StartNew();

    /// <summary>
    /// Splits on newline, strips a trailing carriage return from each piece, and rejoins with each
    /// sink's own break: p_lineBreak for the file, the writer's NewLine for TextOutput. Example:
    /// with DosFormat, a\r\nb\n becomes a\r\nb\r\n in the file. A call that reaches either sink
    /// counts as one use, however many lines it has.
    /// </summary>
    private void Write(string text) {
      string[] lines = text.Split('\n');
      if(lines.Length > 0) {
        for(int i = 0; i < lines.Length; ++i) {
          lines[i] = lines[i].TrimEnd('\r');
        }

        bool wrote = false;

        // The file is written only while a stream is open; DoLog, DoPrint and Lock are what open
        // it.
        if(p_logToFileEnabled && p_logFile != null) {
          byte[] buffer = Encoding.UTF8.GetBytes(String.Join(p_lineBreak, lines));
          p_logFile.Write(buffer, 0, buffer.Length);
          wrote = true;
        }

        if(p_logToTextOutputEnabled && p_textOutput != null) {
          p_textOutput.Write(String.Join(p_textOutput.NewLine, lines));
          wrote = true;
        }

        if(wrote)
          ++p_usageCount;
      }
    }

    /// <summary>
    /// Writes one break to each active sink and counts as a use, like Write.
    /// </summary>
    private void WriteLineBreak() {
      bool wrote = false;

      if(p_logToFileEnabled && p_logFile != null) {
        p_logFile.Write(p_lineBreakBytes, 0, p_lineBreakBytes.Length);
        wrote = true;
      }

      if(p_logToTextOutputEnabled && p_textOutput != null) {
        p_textOutput.WriteLine();
        wrote = true;
      }

      if(wrote)
        ++p_usageCount;
    }

    public void DoLog(LogLevel ll, string sourceFile, int lineNumber, string function, string format, params object[] args) {
      LockMutex();
      try {
        bool closeLogFile = false;
        // The file is opened for this call only when file logging is on and no Lock is holding it
        // open; closeLogFile then records that this call owns the matching close.
        if(p_logToFileEnabled && p_logFile == null) {
          OpenLogFile();
          closeLogFile = (p_logFile != null);
        }
        try {
          DateTime time = DateTime.Now;
          // The format is expanded only when arguments are given, so braces in a message without
          // arguments are logged literally; the next step makes the text end with a newline.
          string text = ((args != null) && (args.Length > 0)) ? String.Format(CultureInfo.InvariantCulture, format, args) : format;
          if(!text.EndsWith(p_newLine)) text = text + p_newLine;
          if(p_logToFileEnabled || p_logToTextOutputEnabled) {
            // Header line: timestamp and elapsed seconds, process name, process id and managed
            // thread id, then the function and source location when known.
            string prefix = String.Format(CultureInfo.InvariantCulture, "[ {0} ] (pid={1}:{2},tid={3})",
                      TimeStamp(time), p_processName, p_processId, Thread.CurrentThread.ManagedThreadId);
            if(!string.IsNullOrEmpty(sourceFile) && !string.IsNullOrEmpty(function))
              prefix += String.Format(CultureInfo.InvariantCulture, " < {0} @ {1}:{2} >", function, sourceFile, lineNumber);
            else if(!string.IsNullOrEmpty(sourceFile))
              prefix += String.Format(CultureInfo.InvariantCulture, " < @ {0}:{1} >", sourceFile, lineNumber);
            else if(!string.IsNullOrEmpty(function))
              prefix += String.Format(CultureInfo.InvariantCulture, " < {0} >", function);
            prefix = prefix + p_newLine + text;
            // A standalone call ends its entry with a blank line; under Lock this is left to
            // Unlock, which adds one break for the whole group.
            if(closeLogFile)
              prefix += p_newLine;
            Write(prefix);
          }
          // The debugger receives the body text only, without the header.
          if(p_logToDebuggerEnabled) {
            DebuggerLog(ll, time, text);
          }
        }
        finally {
          if(closeLogFile) {
            CloseLogFile();
          }
        }
      }
      finally {
        UnlockMutex();
      }
    }

    public void DoLog(LogLevel ll, string function, string format, params object[] args) {
      DoLog(ll, null, 0, function, format, args);
    }

    /// <summary>
    /// Unlike DoLog, it opens the file without checking the file flag (Write still checks it),
    /// always runs String.Format so literal braces must be doubled, and adds no header, newline or
    /// separator.
    /// </summary>
    public void DoPrint(string format, params object[] args) {
      LockMutex();
      try {
        bool closeLogFile = false;
        if(p_logFile == null) {
          OpenLogFile();
          closeLogFile = (p_logFile != null);
        }
        try {
          string text = String.Format(CultureInfo.InvariantCulture, format, args);
          if(p_logToFileEnabled || p_logToTextOutputEnabled) {
            Write(text);
          }
          if(p_logToDebuggerEnabled) {
            DebuggerPrint(text);
          }
        }
        finally {
          if(closeLogFile) {
            CloseLogFile();
          }
        }
      }
      finally {
        UnlockMutex();
      }
    }

    public void Log(LogLevel ll, string sourceFile, int lineNumber, string function, string format, params object[] args) {
      // The sink and level checks repeat IsLogging inline, so a filtered message costs no mutex
      // and no formatting.
      if(p_logToFileEnabled || p_logToDebuggerEnabled || p_logToTextOutputEnabled) {
        if((p_level >= ll) || (p_level <= LogLevel.Always)) {
          DoLog(ll, sourceFile, lineNumber, function, format, args);
        }
      }
    }

    public void Log(LogLevel ll, string function, string format, params object[] args) {
      if(p_logToFileEnabled || p_logToDebuggerEnabled || p_logToTextOutputEnabled) {
        if((p_level >= ll) || (p_level <= LogLevel.Always)) {
          DoLog(ll, function, format, args);
        }
      }
    }

    public void Print(LogLevel ll, string format, params object[] args) {
      if(p_logToFileEnabled || p_logToDebuggerEnabled || p_logToTextOutputEnabled) {
        if((p_level >= ll) || (p_level <= LogLevel.Always)) {
          DoPrint(format, args);
        }
      }
    }

    public void LogAlways(string sourceFile, int lineNumber, string function, string format, params object[] args) {
      // Every level is either at least Always or at most Always, so the level test always passes
      // here; the entry is written whenever any sink is on.
      Log(LogLevel.Always, sourceFile, lineNumber, function, format, args);
    }

    public void PrintAlways(string format, params object[] args) {
      Print(LogLevel.Always, format, args);
    }

    /// <summary>
    /// Each level-specific pair below fixes the level and forwards its arguments to Log or Print
    /// unchanged.
    /// </summary>
    public void LogEmergency(string sourceFile, int lineNumber, string function, string format, params object[] args) {
      Log(LogLevel.Emergency, sourceFile, lineNumber, function, format, args);
    }

    public void PrintEmergency(string format, params object[] args) {
      Print(LogLevel.Emergency, format, args);
    }

    public void LogAlert(string sourceFile, int lineNumber, string function, string format, params object[] args) {
      Log(LogLevel.Alert, sourceFile, lineNumber, function, format, args);
    }

    public void PrintAlert(string format, params object[] args) {
      Print(LogLevel.Alert, format, args);
    }

    public void LogCritical(string sourceFile, int lineNumber, string function, string format, params object[] args) {
      Log(LogLevel.Critical, sourceFile, lineNumber, function, format, args);
    }

    public void PrintCritical(string format, params object[] args) {
      Print(LogLevel.Critical, format, args);
    }

    public void LogError(string sourceFile, int lineNumber, string function, string format, params object[] args) {
      Log(LogLevel.Error, sourceFile, lineNumber, function, format, args);
    }

    public void PrintError(string format, params object[] args) {
      Print(LogLevel.Error, format, args);
    }

    public void LogWarning(string sourceFile, int lineNumber, string function, string format, params object[] args) {
      Log(LogLevel.Warning, sourceFile, lineNumber, function, format, args);
    }

    public void PrintWarning(string format, params object[] args) {
      Print(LogLevel.Warning, format, args);
    }

    public void LogNotice(string sourceFile, int lineNumber, string function, string format, params object[] args) {
      Log(LogLevel.Notice, sourceFile, lineNumber, function, format, args);
    }

    public void PrintNotice(string format, params object[] args) {
      Print(LogLevel.Notice, format, args);
    }

    public void LogInformation(string sourceFile, int lineNumber, string function, string format, params object[] args) {
      Log(LogLevel.Information, sourceFile, lineNumber, function, format, args);
    }

    public void PrintInformation(string format, params object[] args) {
      Print(LogLevel.Information, format, args);
    }

    public void LogDebug(string sourceFile, int lineNumber, string function, string format, params object[] args) {
      Log(LogLevel.Debug, sourceFile, lineNumber, function, format, args);
    }

    public void PrintDebug(string format, params object[] args) {
      Print(LogLevel.Debug, format, args);
    }

    public void Delete() {
      // Removes the file named by FileName; a null name is skipped.
      if(p_fileName != null) File.Delete(p_fileName);
    }

    // ---------------------------

    string p_name;
    string p_fileName;
    LogLevel p_level;
    string p_lineBreak;
    byte[] p_lineBreakBytes;
    bool p_dosFormat;
    bool p_logToFileEnabled;
    bool p_logToDebuggerEnabled;
    TextWriter p_textOutput;
    bool p_logToTextOutputEnabled;
    /// <summary>
    /// Counts writes that reached a sink, not log calls; Unlock compares it with p_usageBeforeLock.
    /// </summary>
    int p_usageCount;
    FileStream p_logFile;
    /// <summary>
    /// Number of outstanding OpenLogFile calls; the stream closes when this returns to zero.
    /// </summary>
    int p_openCount;
    Mutex p_mutex;
    int p_usageBeforeLock;
    /// <summary>
    /// Nesting depth of Lock; only the outermost Lock and Unlock take the usage snapshot and write
    /// the separator.
    /// </summary>
    int p_lockCount;
    bool p_disposed;

    /// <summary>
    /// Used when LevelOf gets no level string and by the two shortest constructors.
    /// </summary>
    public const LogLevel DefaultLevel = LogLevel.Error;

    // --

    const string p_carriageReturn = "\r";
    const string p_newLine = "\n";
    const string p_carriageReturnNewLine = "\r\n";
    const char p_carriageReturnChar = '\r';
    const char p_newLineChar = '\n';
    #endregion
    

  }

}
