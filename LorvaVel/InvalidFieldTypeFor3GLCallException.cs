/*
 * Fatal exception for a field type not allowed in a 3GL call, whose multilingual constructor uses
 * the looked-up text as the message.
 */
using System;
using System.Runtime.Serialization;

namespace LorvaVel
{
    [Serializable]
    public class InvalidFieldTypeFor3GLCallException : FatalException
    {
        public InvalidFieldTypeFor3GLCallException()
        {
        }

        /// <summary>
        /// Unlike most sibling exceptions, the text is passed without String.Format, so any braces
        /// in it are kept literally.
        /// </summary>
        public InvalidFieldTypeFor3GLCallException(MultilingualString strings)
            : base(strings.MString(MultilingualString.ReasonCode.Fata3GLCallInvalidFieldType))
        {
        }

        public InvalidFieldTypeFor3GLCallException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected InvalidFieldTypeFor3GLCallException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
