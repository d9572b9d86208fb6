/*
 * Fatal exception for a field that does not belong to a working list; the multilingual constructor
 * names the field in the localized NotInWorkingList text.
 */
using System;
using System.Runtime.Serialization;

namespace LorvaVel
{
    [Serializable]
    public class WorkingListUnexpectedFieldException : FatalException
    {
        public WorkingListUnexpectedFieldException()
        {
        }

        public WorkingListUnexpectedFieldException(MultilingualString strings, String fieldName)
            : base(String.Format(strings.MString(MultilingualString.ReasonCode.NotInWorkingList), fieldName))
        {
        }

        public WorkingListUnexpectedFieldException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Lets the runtime serializer rebuild the exception by handing the serialized data to the
        /// base constructor.
        /// </summary>
        protected WorkingListUnexpectedFieldException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
