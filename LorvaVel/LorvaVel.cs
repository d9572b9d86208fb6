/*
 * Holds the results of system variable queries, their metadata, a singleton manager for named
 * sessions, and detailed status messages. The first GetInstance call builds the manager. Its
 * constructor reads the static logging flag and the LOPENLOG and LOPENLOGFILE environment
 * variables once to set up its Logger. Session registers sessions under an upper-cased name, so
 * names match case-insensitively. Dispose disconnects every registered session, deletes a
 * temporary folder named after the process id, and clears the singleton so the next GetInstance
 * builds a new manager. EnableLogging only affects a manager built after it is called.
 */
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.Principal;
using System.Security;

namespace LorvaVel
{
/// <summary>がSystemVariableQueryResult</summary>
/// <remarks>システム変数の問い合わせ結果を保有するオブジェクト。</remarks>
public class SystemVariableQueryResult
{
	/// <summary>
    /// システム変数名
    /// </summary>
    public string Name
    {
        get;
        private set;
    }

    /// <summary>
    /// システム変数の有無クエリ
    /// </summary>
    public bool Exists
    {
        get;
        private set;
    }

	/// <summary>
	/// 数値型か
	/// </summary>
	public bool IsNumber
	{
		get;
		private set;
	}
	
    /// <summary>
    /// システム変数の文字列値
    /// </summary>
    public string StringValue
    {
        get;
        private set;
    }

    /// <summary>
    /// システム変数の数値値
    /// </summary>
    public decimal NumberValue
    {
        get;
        private set;
    }

	/// <summary>
	/// システム変数の値
	/// </summary>
	public object Value
	{
		// Only one of the two values is meaningful for a given result, chosen by IsNumber. A
		// result built from the decimal 5 returns a boxed 5m, and a result built from "ABC"
		// returns "ABC".
		get
		{
			if (!IsNumber) {
				return StringValue;
			}
			return NumberValue;
		}
	}

	/// <summary>
	/// システム変数に対するクエリ結果を保有するオブジェクトのインスタンスを生成します。
	/// </summary>
	/// <param name="name">システム変数名</param>
	internal SystemVariableQueryResult(string name)
	{
		// Result for a variable that was not found: Exists is false, the string is empty, the
		// number is zero, and Value yields the empty string.
		Name = name;
		Exists = false;
        StringValue = "";
        NumberValue = 0;
        IsNumber = false;
	}

	/// <summary>
	/// システム変数に対するクエリ結果を保有するオブジェクトのインスタンスを生成します。
	/// </summary>
	/// <param name="name">システム変数名</param>
    /// <param name="value">システム変数の文字列値</param>
	internal SystemVariableQueryResult(string name, string value)
	{
        Name = name;
        // IsNumber stays false, so Value returns this string and NumberValue is left at zero.
        IsNumber = false;
        StringValue = value;
        NumberValue = 0;
		Exists = true;
	}

    /// <summary>
    /// システム変数に対するクエリ結果を保有するオブジェクトのインスタンスを生成します。
    /// </summary>
    /// <param name="name">システム変数名</param>
    /// <param name="value">システム変数の数値値</param>
    internal SystemVariableQueryResult(string name, decimal value)
    {
        Name = name;
        // IsNumber is true, so Value returns the decimal and StringValue is left empty.
        IsNumber = true;
        StringValue = "";
        NumberValue = value;
        Exists = true;
    }
}

/// <summary>
/// システム変数情報の格納の引き受けを行う
/// </summary>
public class SystemVariableInfo
{
	/// <summary>
	/// システム変数名を取得、設定する。
	/// </summary>
	public string Name { get; set; }

	/// <summary>
	/// データ型を取得、設定する。
	/// </summary>
	public SystemVariableDataType DataType { get; set; }

	/// <summary>
	/// システム変数の値の桁数を取得、設定する。
	/// </summary>
	public int Length { get; set; }

	/// <summary>
	/// システム変数の値の小数点以下の桁数を取得、設定する。
	/// </summary>
	public int Decimals { get; set; }

	/// <summary>
	/// システム変数の処理ルーチン名を取得、設定する。
	/// </summary>
	public string EvaluationRoutineName { get; set; }

	/// <summary>
	/// システム変数の処理ルーチンの種類を取得、設定する。
	/// </summary>
	public SystemVariableEvaluationRoutineType EvaluationRoutineType { get; set; }

}

/// <summary>がSessionManager</summary>
/// <remarks>このクラスには、セッションオブジェクトを管理する為のメソッドが用意されています。
/// 本クラスのメソッドを使用してセッションオブジェクトを取得する事により、データベースに対する接続、SQLおよびSQL拡張構文の実行、DDM操作等が可能になります。<para/>
///
/// 本クラスのメソッドを使用して取得したセッションオブジェクトインスタンスに対する処理が完了したら、必ずセッションオブジェクトインスタンスを Disposeしてください。<para/>
/// もし、セッションオブジェクトインスタンスの処理が途中で失敗した場合は、セッションオブジェクトのメンバーのInterruptメソッド（処理スレッドが既に走っている場合）またはDisconnectメソッド（処理スレッドが走っていない場合)を使用して、残務整理してください。<para/>
///
/// このクラスのインスタンスはシングルトンである。<para/>
/// 
/// <img src="img/SessionManager.png" alt="Class-SessionManager" >
/// </remarks>
public sealed class SessionManager:IDisposable
{
	/// <summary>
	/// Volatile, so that the unlocked first check in GetInstance sees a fully built instance.
	/// syncRoot guards both its creation and its reset in Dispose.
	/// </summary>
	private static volatile SessionManager instance;
	private static object syncRoot = new object();
	/// <summary>
	/// The constructor reads this only once. Changing it after the instance exists does not affect
	/// that instance's logger.
	/// </summary>
	private static volatile bool loggingEnabled = false;

	private bool disposed = false;
	/// <summary>
	/// Keys are upper-cased session names, and Session and Remove both build the key the same way.
	/// So "MySession" and "mysession" share one entry.
	/// </summary>
	private Dictionary<string,Session> m_Sessions;
	private string m_DisplayLanguage;
	private MultilingualString m_Strings;
	private Logger m_Log;

	/// <summary>がGetInstance</summary>
	/// <remarks>
	/// シングルトンのセッションマネージャインスタンスを取得するメソッド。
	/// インスタンスは最初の呼び出し時に生成されます。<para/>
	///
	/// このオブジェクトを使用して、セッションインスタンスを生成し、
	/// そのインスタンスのメソッドを用いて制御する。
	/// </remarks>
	/// <param name="displayLanguage">相応する言語に対応したリソースを使用して、例外のメッセージが返されます</param>
	/// <seealso cref="SessionManager.Session"/>
	/// <seealso cref="SessionManager.DisconnectAll"/>
	public static SessionManager GetInstance(string displayLanguage)
	{
		// Double-checked locking. The outer test skips the lock once the instance exists, and the
		// inner test stops two racing threads from both constructing one. displayLanguage only
		// counts on the creating call; later calls get the existing instance whatever language
		// they pass.
		if (instance == null) {
			lock (syncRoot) {
				if (instance == null) {
					instance = new SessionManager(displayLanguage);
				}
			}
		}

		return instance;
	}

	/// <summary>がEnableLogging</summary>
	/// <remarks>
	/// ロギングの有効化。このメソッドはGetInstanceでインスタンスが生成される前に呼び出す必要がある。
	/// </remarks>
	/// <param name="enabled">有効化の可否</param>
	/// <seealso cref="LogLevel"/>
	public static void EnableLogging(bool enabled)
	{
		loggingEnabled = enabled;
	}

	/// <summary>が
	/// Disable Unmanaged Mode。
	/// </summary>
	/// <remarks>
	/// 非管理モードの使用を無効にします。
	/// </remarks>
	public static void DisableUnmanaged()
	{
		DataHelper.DisableUnmanaged();
	}

	private SessionManager(string displayLanguage)
	{
		m_Sessions = new Dictionary<string,Session>();
		m_DisplayLanguage = displayLanguage;
		m_Strings = new MultilingualString(displayLanguage);

		bool enabled;
		LogLevel logLevel;
		string logFile;
		bool useTempDirectory;

		// Settings must be known before the Logger is built, because they are passed to its
		// constructor.
		GetLoggingStatus(out enabled, out logLevel, out logFile, out useTempDirectory);
		m_Log = new Logger("LOp", logFile, logLevel, enabled, useTempDirectory, true);
		m_Log.Log(LogLevel.Always, "LorvaVel::SessionManager", "\n==============================================================================="
																	+ "\n===============================================================================");
	 	return;
	}
	private void GetLoggingStatus(out bool enabled, out LogLevel logLevel, out string logFile, out bool useTempDirectory)
	{
		// Defaults used when the environment says nothing: the static flag, level Error, no file
		// name, and the temporary directory.
		enabled = loggingEnabled;
		logLevel = LogLevel.Error;
		logFile = "";
		useTempDirectory = true;

		int n;
		string v = null;

		// A failure while reading the variable is swallowed and treated the same as the variable
		// being unset.
		try {
			v = Environment.GetEnvironmentVariable("LOPENLOG");
		} catch {
		}
		// LOPENLOG counts only if it parses as an integer that is a defined LogLevel. Text such as
		// "abc" or an undefined number keeps the defaults. A valid value turns logging on even
		// after EnableLogging(false).
		if (v != null && int.TryParse(v, out n)) {
			bool isDefined = Enum.IsDefined(typeof(LogLevel), n);

			if (isDefined) {
				enabled =  true;
				logLevel = (LogLevel)n;
			}
		}
		// A missing or relative LOPENLOGFILE sets useTempDirectory to true, and a rooted path sets
		// it to false. For example, "a.log" gives true and "C:\logs\a.log" gives false.
		if (enabled) {
			logFile = null;
			try {
				logFile = Environment.GetEnvironmentVariable("LOPENLOGFILE");
			} catch {
			}
			if (string.IsNullOrEmpty(logFile)) {
				useTempDirectory = true;
			} else {
				useTempDirectory = !Path.IsPathRooted(logFile);
			}
		}
	}

	private void Dispose(bool disposing)
	{
		// The disposed flag makes any later call a no-op.
		if (!this.disposed) {
			if (disposing) {
				// Sessions are disconnected before the logger is disposed.
				DisconnectAll();
				if (m_Log != null) {
					m_Log.Dispose();
				}
			}
			// The base folder is LOPENTEMPDIR, falling back to TEMP and then to the current
			// directory. For example, with TEMP=C:\Temp and process id 4120, the folder
			// C:\Temp\4120 and everything in it are deleted.
			try {
				string tempDirectory = Environment.GetEnvironmentVariable("LOPENTEMPDIR");
				if (string.IsNullOrEmpty(tempDirectory)) {
					tempDirectory = Environment.GetEnvironmentVariable("TEMP");
					if (string.IsNullOrEmpty(tempDirectory)) {
						tempDirectory = Environment.CurrentDirectory;
					}
				}
				int processId = 0;
				processId = Process.GetCurrentProcess().Id;
				if (processId > 0) {
					tempDirectory = Path.Combine(tempDirectory, string.Format("{0}", processId));
					if (Directory.Exists(tempDirectory)) {
						Directory.Delete(tempDirectory, true);
					}
				}
			} catch (System.Security.SecurityException ex) {
				m_Log.Log(LogLevel.Warning, "LorvaVel::SessionManager::Dispose", "Failed to clean up temporary files: {0}: {1}", ex.GetType().Name, ex.Message);
			} catch (Exception ex) {
				m_Log.Log(LogLevel.Warning, "LorvaVel::SessionManager::Dispose", "Failed to clean up temporary files: {0}: {1}", ex.GetType().Name, ex.Message);
			}

			this.disposed = true;
		}
	}

	/// <summary>がDispose</summary>
	/// <remarks>
	/// すべてのセッションを切断し、リソースを解放する。
	/// </remarks>
	public void Dispose()
	{
		Dispose(true);
		// The singleton is cleared only if it is still this object, so a newer instance is not
		// discarded. The next GetInstance then constructs a fresh manager.
		lock (syncRoot) {
			if (instance == this) {
				instance = null;
			}
		}
		GC.SuppressFinalize(this);
	}

	/// <summary>がSession</summary>
	/// <remarks>
	/// セッションオブジェクトを取得するメソッド。同じ名前（大文字小文字を区別しない）のセッションが既にあればそれを返す。<para/>
	/// このメソッドを使用して生成したセッションオブジェクトインスタンスに対する処理が完了したら、必ずセッションオブジェクトインスタンスのDisposeメソッドを呼んで解放してください。
	/// </remarks>
	/// <example>
	/// <code>
	/// using(SessionManager mngr = SessionManager.GetInstance("ja")) {
	///    Session session = mngr.Session("MySession");
	///
	///    session.Connect("MySystem", "username", "password");
	///
	///    session.Execute("INSERT INTO QIWS/QCUSTCDT(CUSNUM, LSTNAM) VALUES(123456, 'BROWN')");
	///
	///    session.Disconnect();
	/// }
	/// </code></example>
	/// <param name="name">セッションに付与する名前。これはログに出力される</param>
	public Session Session(string name)
	{
		Session session = null;
		// ToUpper uses the current culture, and a null name throws before the dictionary is
		// touched.
		string sessionNameKey = name.ToUpper();
		bool foundSession;
		foundSession = m_Sessions.TryGetValue(sessionNameKey, out session);
		// An existing session is returned as is. A new one receives the manager's shared strings
		// and logger.
		if (!foundSession) {
			session = new Session(name, m_Strings, m_Log);
			m_Sessions.Add(sessionNameKey, session);
		}
		return session;
	}

	/// <summary>が
	/// Remove。
	/// </summary>
	/// <remarks>
	/// このセッションマネージャから対象となるセッションを削除する、内部で使用するのみ。
	/// </remarks>
	internal void Remove(Session session)
	{
		// Uses the same upper-casing as Session, so the entry added under any casing of the name
		// is removed.
		string sessionNameKey = session.Name.ToUpper();
		m_Sessions.Remove(sessionNameKey);
	}

	public void DisconnectAll()
	{
		// Sessions are disconnected but stay registered, so Session can still return them by name.
		foreach (KeyValuePair<string,Session> kv in m_Sessions) {
			kv.Value.Disconnect();
		}
	}

	/// <summary>がSetLoggingLevel</summary>
	/// <remarks>
	/// ロギングレベルをセットする。
	/// 
	/// クライアントの環境変数をセットしてロギングをコントロールする方法に加え、
	/// ユーザープログラムからロギングレベルをセットして、ログの出力をコントロールすることが出来ます。<para/>
	///
	/// このメソッドでセットされたレベルが優先されます。
	/// </remarks>
	/// <param name="logLevel">ロギングレベル</param>
	/// <seealso cref="LogLevel"/>
	public void SetLoggingLevel(int logLevel)
	{
		// The integer is cast without checking that it is a defined LogLevel. It is applied to the
		// manager's logger and to every session registered so far; sessions created later are not
		// touched here.
		m_Log.Level = (LogLevel)logLevel;
		foreach (KeyValuePair<string,Session> kv in m_Sessions) {
			kv.Value.SetLoggingLevel((LogLevel)logLevel);
		}
	}

	/// <summary>がVersion</summary>
	/// <remarks>
	/// アセンブリのバージョンを調べるためのもの。
	/// </remarks>
	public Version Version()
	{
		// Reports the version of the assembly that contains this class, not of the calling
		// program.
		AssemblyName a = Assembly.GetExecutingAssembly().GetName();

		return a.Version;
	}

}

/// <summary>がStatusMessage</summary>
/// <remarks>メッセージ情報を詳細にしたもの。</remarks>
public class StatusMessage
{
	private string m_MessageId;
	private string m_MessageFile;
	private string m_Text1stLevel;
	/// <summary>
	/// Stored as given, with no check against the actual length of m_Text2ndLevel.
	/// </summary>
	private int m_2ndLevelLength;
	private string m_Text2ndLevel;

	public StatusMessage(string messageId, string messageFile, string text1stLevel, int text2ndLevelLength, string text2ndLevel)
	{
		m_MessageId = messageId;
		m_MessageFile = messageFile;
		m_Text1stLevel = text1stLevel;
		m_2ndLevelLength = text2ndLevelLength;
		m_Text2ndLevel = text2ndLevel;
	}

	public string MessageId
	{
		get {
			return m_MessageId;
		}
	}
	public string MessageFile
	{
		get {
			return m_MessageFile;
		}
	}
	public string Text1stLevel
	{
		get {
			return m_Text1stLevel;
		}
	}
	public int Text2ndLevelLength
	{
		get {
			return m_2ndLevelLength;
		}
	}
	public string Text2ndLevel
	{
		get {
			return m_Text2ndLevel;
		}
	}
}

}
