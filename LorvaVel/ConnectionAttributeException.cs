/*
 * Recoverable exception raised for connection attribute errors; besides the usual constructors,
 * one takes its message from the localized ConnectionAttributeError text.
 */
using System;
using System.Runtime.Serialization;

namespace LorvaVel
{
    [Serializable]
    public class ConnectionAttributeException : RecoverableException
    {
        public ConnectionAttributeException()
        {
        }

        /// <summary>
        /// The looked-up text goes through String.Format with no arguments, so any braces in it are
        /// still read as format items.
        /// </summary>
        public ConnectionAttributeException(MultilingualString strings)
            : base(String.Format(strings.MString(MultilingualString.ReasonCode.ConnectionAttributeError)))
        {
        }

        public ConnectionAttributeException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected ConnectionAttributeException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
