/*
 * Fatal exception signalling that no DBCS translation table is available, offering only the
 * standard serializable exception constructors.
 */
using System;
using System.Runtime.Serialization;

namespace LorvaVel
{
    [Serializable]
    public class NoDBCSTranslationTableException : FatalException
    {
        public NoDBCSTranslationTableException()
        {
        }

        public NoDBCSTranslationTableException(string message)
            : base(message)
        {
        }

        public NoDBCSTranslationTableException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Lets the runtime serializer rebuild the exception by handing the serialized data to the
        /// base constructor.
        /// </summary>
        protected NoDBCSTranslationTableException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
