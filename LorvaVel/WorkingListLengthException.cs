/*
 * Fatal exception for working list length errors, with the standard serializable exception
 * constructors.
 */
using System;
using System.Runtime.Serialization;

namespace LorvaVel
{
    [Serializable]
    public class WorkingListLengthException : FatalException
    {
        public WorkingListLengthException()
        {
        }

        public WorkingListLengthException(string message)
            : base(message)
        {
        }

        public WorkingListLengthException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Lets the runtime serializer rebuild the exception by handing the serialized data to the
        /// base constructor.
        /// </summary>
        protected WorkingListLengthException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
