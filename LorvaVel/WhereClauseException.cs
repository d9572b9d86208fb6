/*
 * Fatal exception for a where-clause parsing error, reporting the offending character and its
 * position.
 */
using System;
using System.Runtime.Serialization;

namespace LorvaVel
{
    [Serializable]
    public class WhereClauseException : FatalException
    {
        public WhereClauseException()
        {
        }

        /// <summary>
        /// Character and position fill the first and second format items of the
        /// WhereClauseParsingError text, so ')' and 7 replace {0} and {1}.
        /// </summary>
        public WhereClauseException(MultilingualString strings, char character, int position)
            : base(String.Format(strings.MString(MultilingualString.ReasonCode.WhereClauseParsingError), character, position))
        {
        }

        public WhereClauseException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected WhereClauseException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
