/*
 * Recoverable exception for data whose length does not suit a server field; the multilingual
 * constructor names the field in the localized InvalidDataLength text.
 */
using System;
using System.Runtime.Serialization;

namespace LorvaVel
{
    [Serializable]
    public class InvalidDataLengthForServerFieldException : RecoverableException
    {
        public InvalidDataLengthForServerFieldException()
        {
        }

        public InvalidDataLengthForServerFieldException(MultilingualString strings, String fieldName)
            : base(String.Format(strings.MString(MultilingualString.ReasonCode.InvalidDataLength), fieldName))
        {
        }

        public InvalidDataLengthForServerFieldException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Needed with the Serializable attribute so the runtime can rebuild the exception from
        /// serialized data.
        /// </summary>
        protected InvalidDataLengthForServerFieldException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
