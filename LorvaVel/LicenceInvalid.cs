/*
 * Fatal exception signalling an invalid licence, with the standard serializable exception
 * constructors.
 */
using System;
using System.Runtime.Serialization;

namespace LorvaVel
{
    [Serializable]
    public class LicenceInvalid : FatalException
    {
        public LicenceInvalid()
        {
        }

        public LicenceInvalid(string message)
            : base(message)
        {
        }

        public LicenceInvalid(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Rebuilds the exception during runtime deserialization by passing the data to the base
        /// constructor.
        /// </summary>
        protected LicenceInvalid(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
