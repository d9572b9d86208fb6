/*
 * Recoverable exception reporting a field that could not be resolved; one constructor formats the
 * localized FieldNotResolved text with the field's name.
 */
using System;
using System.Runtime.Serialization;

namespace LorvaVel
{
    [Serializable]
    public class FieldNotSynchronizedException : RecoverableException
    {
        public FieldNotSynchronizedException()
        {
        }

        /// <summary>
        /// The field name fills the first format item of the looked-up text, so a text containing
        /// {0} with fieldName "CUSTNO" yields that text with CUSTNO in place of {0}.
        /// </summary>
        public FieldNotSynchronizedException(MultilingualString strings, String fieldName)
            : base(String.Format(strings.MString(MultilingualString.ReasonCode.FieldNotResolved), fieldName))
        {
        }

        public FieldNotSynchronizedException(string message)
            : base(message)
        {
        }

        public FieldNotSynchronizedException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected FieldNotSynchronizedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
