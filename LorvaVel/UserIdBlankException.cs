/*
 * Recoverable exception signalling a blank user id, with the standard serializable exception
 * constructors.
 */
using System;
using System.Runtime.Serialization;

namespace LorvaVel
{
    [Serializable]
    public class UserIdBlankException : RecoverableException
    {
        public UserIdBlankException()
        {
        }

        public UserIdBlankException(string message)
            : base(message)
        {
        }

        public UserIdBlankException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Lets the runtime serializer rebuild the exception by handing the serialized data to the
        /// base constructor.
        /// </summary>
        protected UserIdBlankException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
