/*
 * Recoverable exception used when an operation needs a connection and none exists; Function.Call
 * throws it through the multilingual constructor.
 */
using System;
using System.Runtime.Serialization;

namespace LorvaVel
{
    [Serializable]
    public class NoConnectionException : RecoverableException
    {
        public NoConnectionException()
        {
        }

        public NoConnectionException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// The NoConnection text is formatted with no arguments, so it is used as-is apart from
        /// brace sequences, which String.Format still interprets.
        /// </summary>
        public NoConnectionException(MultilingualString strings)
            : base(String.Format(strings.MString(MultilingualString.ReasonCode.NoConnection)))
        {
        }

        public NoConnectionException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected NoConnectionException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
