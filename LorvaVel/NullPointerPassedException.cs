/*
 * Recoverable exception for a null argument; the multilingual constructor puts the method name
 * into the localized NullPointerPassed text.
 */
using System;
using System.Runtime.Serialization;

namespace LorvaVel
{
    [Serializable]
    public class NullPointerPassedException : RecoverableException
    {
        public NullPointerPassedException()
        {
        }

        /// <summary>
        /// Function.PassFields and ReceiveFields pass the current method's name obtained by
        /// reflection, so "PassFields" becomes the first format item.
        /// </summary>
        public NullPointerPassedException(MultilingualString strings, String functionName)
            : base(String.Format(strings.MString(MultilingualString.ReasonCode.NullPointerPassed), functionName))
        {
        }

        public NullPointerPassedException(string message)
            : base(message)
        {
        }

        public NullPointerPassedException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected NullPointerPassedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
