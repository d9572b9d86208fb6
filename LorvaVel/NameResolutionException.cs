/*
 * Fatal exception for a name that could not be resolved; one constructor inserts the name into the
 * localized NameResolution text as its first format item.
 */
using System;
using System.Runtime.Serialization;

namespace LorvaVel
{
    [Serializable]
    public class NameResolutionException : FatalException
    {
        public NameResolutionException()
        {
        }

        public NameResolutionException(MultilingualString strings, String name)
            : base(String.Format(strings.MString(MultilingualString.ReasonCode.NameResolution), name))
        {
        }

        public NameResolutionException(string message)
            : base(message)
        {
        }

        public NameResolutionException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Lets the runtime serializer rebuild the exception by handing the serialized data to the
        /// base constructor.
        /// </summary>
        protected NameResolutionException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
