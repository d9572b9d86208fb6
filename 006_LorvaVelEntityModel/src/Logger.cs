namespace LorvaVel.EntityModel
{
	/// <summary>
	/// Internal categories of log entry; values run from zero in declaration order.
	/// </summary>
	enum LogEntryType
	{
		Info = 0,
		Error,
		Warning
	}

	/// <summary>
	/// Defines verbosity levels for logging.
	/// </summary>
	public enum LogLevel 
	{ 
		/// <summary>
		/// Always writes to the log; unless logging is disabled.
		/// </summary>
		Always = -1,		// Always logs to the log

		/// <summary>
		/// System is unusable
		/// </summary>
		Emergency = 0,		// Corresponds to Syslog 0 - Emergency: system is unusable

		/// <summary>
		/// Corresponds to Syslog 1 - Alert: action must be taken immediately
		/// </summary>
		Alert = 1,			// Corresponds to Syslog 1 - Alert: action must be taken immediately

		/// <summary>
		/// Corresponds to Syslog 2 - Critical: critical condition.
		/// </summary>
		Critical = 2,		// Corresponds to Syslog 2 - Critical: critical condition.

		/// <summary>
		/// Corresponds to Syslog 3 - Error: error conditions.
		/// </summary>
		Error = 3,			// Corresponds to Syslog 3 - Error: error conditions.

		/// <summary>
		/// Corresponds to Syslog 4 - Warning: Warning conditions.
		/// </summary>
		Warning = 4,		// Corresponds to Syslog 4 - Warning: Warning conditions.

		/// <summary>
		/// Corresponds to Syslog 5 - Notice: normal but significant condition.
		/// </summary>
		Notice = 5,			// Corresponds to Syslog 5 - Notice: normal but significant condition.

		/// <summary>
		/// Corresponds to Syslog 6 - Information: messages of importance to userspace.
		/// </summary>
		Information = 6,	// Corresponds to Syslog 6 - Information: messages of importance to userspace.

		/// <summary>
		/// "This is low level messages that helps to identify, isolate, and fix the problem during the test 
		/// (debugging mode). Tracing types of messages is allowed". Corresponds to Syslog 7 - Debug: debug messages.
		/// </summary>
		Debug = 7			// Corresponds to Syslog 7 - Debug: debug messages.
	}

	/// <summary>
	/// Where log output is sent; None turns output off.
	/// </summary>
	internal enum LogOutput
	{
		None = 0,
		Desktop = 1,
		File = 2
	}

	// Information on SysLog from http://en.wikipedia.org/wiki/Syslog
	// Numerical 	Severity 	Description 					LorvaVel
	// Code			Code
	// 0			Emergency	system is unusable				Emergency
	// 1			Alert		action must be taken immediately.Alert
	// 2			Critical	critical conditions				Critical
	// 3			Error		error conditions				Error
	// 4			Warning		warning conditions				Warning
	// 5			Notice		normal but significant condition Notice
	// 6			Informational informational messages			Information
	// 7			Debug		debug-level messages			Debug
}
