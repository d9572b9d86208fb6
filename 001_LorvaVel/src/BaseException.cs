/*
 * Abstract exception base that carries a log level and writes every instance built through its
 * level-taking constructors to a shared static logger. The level survives serialization: it is
 * stored as an integer under "LogLevel" and read back in the deserializing constructor, which does
 * not log.
 */
using System;
using System.Runtime.Serialization;

namespace LorvaVel
{
	[Serializable]
	internal abstract class BaseException : Exception
	{
		private LogLevel p_logLevel;
		private static Logger p_defaultLog = new Logger(null, null, LogLevel.Error, false, true);
		private static Logger p_log = p_defaultLog;

		protected BaseException(LogLevel ll)
		{
			// The level is stored before LogCreate so the entry is written at the level passed in.
			LogLevel = ll;
			// Log the creation of the exception
			LogCreate(p_logLevel, p_log, null, this);
		}
		protected BaseException(LogLevel ll, string message) : base(message)
		{
			LogLevel = ll;

			// Log the creation of the exception
			LogCreate(p_logLevel, p_log, null, this);
		}
		protected BaseException(LogLevel ll, string message, Exception innerException) :
			base(message, innerException)
		{
			LogLevel = ll;

			// Log the creation of the exception
			LogCreate(p_logLevel, p_log, null, this);
		}
		protected BaseException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			if (info != null)
			{
				LogLevel = (LogLevel)info.GetInt32("LogLevel");
			}
		}

		public LogLevel LogLevel
		{
			get
			{
				return p_logLevel;
			}
			protected set
			{
				p_logLevel = value;
			}
		}
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			if (info != null)
			{
				info.AddValue("LogLevel", (int)p_logLevel);
			}

			base.GetObjectData(info, context);
		}

		public static Logger DefaultLog
		{
			get
			{
				return p_defaultLog;
			}
		}
		/// <summary>
		/// Setting this to null makes later constructors skip logging, while DefaultLog still
		/// returns the original logger.
		/// </summary>
		public static Logger Log
		{
			get
			{
				return p_log;
			}
			set
			{
				p_log = value;
			}
		}

		static void LogCreate(LogLevel ll, Logger log, string function, Exception exc)
		{
			if (log != null)
			{
				// A disabled logger is switched on before writing, so creating an exception
				// changes the logger's state.
				if (!log.IsEnabled)
				{
					log.Enable();
				}
				log.Log(ll, function, "<<EXCEPTION CREATED>>\n{0}", exc.ToString());
			}
		}
	}
}
