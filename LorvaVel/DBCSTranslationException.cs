/*
 * Fatal exception for DBCS translation failures, with only the standard message and
 * inner-exception constructors plus the serialization one.
 */
using System;
using System.Runtime.Serialization;

namespace LorvaVel
{
    [Serializable]
    public class DBCSTranslationException : FatalException
    {
        public DBCSTranslationException()
        {
        }

        public DBCSTranslationException(string message)
            : base(message)
        {
        }

        public DBCSTranslationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Lets the runtime serializer rebuild the exception by passing the serialized data on to
        /// the base constructor.
        /// </summary>
        protected DBCSTranslationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
