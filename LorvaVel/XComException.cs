/*
 * Defines an exception hierarchy split into a recoverable branch and a fatal branch, where each
 * class only forwards the usual three constructors (none, message, message plus inner exception)
 * to its base. The DBCS translation, IO server and LOB file errors all derive from
 * XComFatalException, so a handler catching that type, or FatalException, also catches them.
 */
using System;

namespace LorvaVel
{
    /// <summary>
    /// The only class here on the recoverable branch; a handler catching XComFatalException does
    /// not catch it.
    /// </summary>
    internal class XComRecoverableException : RecoverableException
    {
        /// <summary>
        /// Pass the underlying exception here so its message and stack trace stay reachable through
        /// InnerException.
        /// </summary>
        public XComRecoverableException(string message, System.Exception innerException)
            : base(message, innerException)
        {
        }

        public XComRecoverableException(string message)
            : base(message)
        {
        }

        public XComRecoverableException()
            : base()
        {
        }
    }
    internal class XComFatalException : FatalException
    {
        public XComFatalException(string message, System.Exception innerException)
            : base(message, innerException)
        {
        }

        public XComFatalException(string message)
            : base(message)
        {
        }

        public XComFatalException()
            : base()
        {
        }
    }
    /// <summary>
    /// Adds no members, so it can be told apart from other fatal errors only by its type.
    /// </summary>
    internal class XComDBCSTranslationException : XComFatalException
    {
        public XComDBCSTranslationException(string message, System.Exception innerException)
            : base(message, innerException)
        {
        }

        public XComDBCSTranslationException(string message)
            : base(message)
        {
        }

        public XComDBCSTranslationException()
            : base()
        {
        }
    }
    internal class XComIOServerException : XComFatalException
    {
        public XComIOServerException(string message, System.Exception innerException)
            : base(message, innerException)
        {
        }

        public XComIOServerException(string message)
            : base(message)
        {
        }

        public XComIOServerException()
            : base()
        {
        }
    }
    internal class XComLOBFileException : XComFatalException
    {
        public XComLOBFileException(string message, System.Exception innerException)
            : base(message, innerException)
        {
        }

        public XComLOBFileException(string message)
            : base(message)
        {
        }

        public XComLOBFileException()
            : base()
        {
        }
    }
}
