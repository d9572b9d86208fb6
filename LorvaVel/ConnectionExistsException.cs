/*
 * Recoverable exception signalling that a connection already exists, offering the standard
 * constructor set of a serializable exception.
 */
using System;
using System.Runtime.Serialization;

namespace LorvaVel
{
    [Serializable]
    public class ConnectionExistsException : RecoverableException
    {
        public ConnectionExistsException()
        {
        }

        public ConnectionExistsException(string message)
            : base(message)
        {
        }

        public ConnectionExistsException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Used by runtime serialization, together with the Serializable attribute, to rebuild the
        /// exception from stored data.
        /// </summary>
        protected ConnectionExistsException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
