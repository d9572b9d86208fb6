namespace LorvaVel
{
    using System;

    /// <summary>LorvaVel user has mistakenly tried to call allocate() when there is already an active connection</summary>
    class XComConnectionExistsException : XComRecoverableException
    {
        public XComConnectionExistsException(MultilingualString strings, Exception innerException)
            : base(strings.MString(1), innerException)
        {
        }

        public XComConnectionExistsException(MultilingualString strings)
            : base(strings.MString(1))
        {
        }

        public XComConnectionExistsException()
        {
        }
    }

    /// <summary>LorvaVel user has mistakenly tried to call allocate() and the userID property is blank</summary>
    class XComUserIdBlankException : XComRecoverableException
    {
        public XComUserIdBlankException(MultilingualString strings, Exception innerException)
            : base(strings.MString(2), innerException)
        {
        }

        public XComUserIdBlankException(MultilingualString strings)
            : base(strings.MString(2))
        {
        }

        public XComUserIdBlankException()
        {
        }
    }

    /// <summary>LorvaVel user has mistakenly tried to call functions requiring Commitment Control is not enabled</summary>
    class CommitmentControlRequiredException : XComRecoverableException
    {
        public CommitmentControlRequiredException(MultilingualString strings, Exception innerException)
            : base(strings.MString(8), innerException)
        {
        }

        public CommitmentControlRequiredException(MultilingualString strings)
            : base(strings.MString(8))
        {
        }

        public CommitmentControlRequiredException()
        {
        }
    }

    /// <summary>Useage errors, attempting to call a function when not allocated and hence not connected</summary>
    class XComNoConnectionException : XComRecoverableException
    {
        public XComNoConnectionException(MultilingualString strings, Exception innerException)
            : base(strings.MString(3), innerException)
        {
        }

        public XComNoConnectionException(MultilingualString strings)
            : base(strings.MString(3))
        {
        }

        public XComNoConnectionException()
        {
        }
    }

    /// <summary>LorvaVel user has sent more data into the Comms Buffer than will fit in 4096 or it is receiving too much</summary>
    class CommsBufferOverflowException : XComFatalException
    {
        public CommsBufferOverflowException(MultilingualString strings, Exception innerException)
            : base(strings.MString(5), innerException)
        {
        }

        public CommsBufferOverflowException(MultilingualString strings)
            : base(strings.MString(5))
        {
        }

        /// <summary>
        /// Used by XCom with pre-resolved strings for send and receive overflows.
        /// </summary>
        public CommsBufferOverflowException(string message)
            : base(message)
        {
        }
        public CommsBufferOverflowException()
        {
        }
    }

    /// <summary>LorvaVel has received something other than it expects</summary>
    class WrongRecordException : XComFatalException
    {
        public WrongRecordException(MultilingualString strings, Exception innerException)
            : base(strings.MString(10), innerException)
        {
        }

        public WrongRecordException(MultilingualString strings)
            : base(strings.MString(10))
        {
        }

        public WrongRecordException()
        {
        }
    }

    /// <summary>A null pointer has been passed to the named function</summary>
    class XComNullPointerPassedException : XComFatalException
    {
        public XComNullPointerPassedException(MultilingualString strings, string functionName, Exception innerException)
            : base(string.Format(strings.MString(12), functionName), innerException)
        {
        }

        public XComNullPointerPassedException(MultilingualString strings, string functionName)
            : base(string.Format(strings.MString(12), functionName))
        {
        }

        public XComNullPointerPassedException(string message)
            : base(message)
        {
        }

        public XComNullPointerPassedException()
        {
        }
    }

    /// <summary>LorvaVel is trying to translate data from an I5 double byte languge but does not have a table defined</summary>
    class XComNoDBCSTranslationTableException : XComFatalException
    {
        public XComNoDBCSTranslationTableException(MultilingualString strings, string functionName, Exception innerException)
            : base(string.Format(strings.MString(14), functionName), innerException)
        {
        }

        public XComNoDBCSTranslationTableException(MultilingualString strings, string language)
            : base(string.Format(strings.MString(14), language))
        {
        }

        public XComNoDBCSTranslationTableException()
        {
        }
    }

    /// <summary>An invalid data conversion type has been encountered</summary>
    class XComConvertionTypeException : XComFatalException
    {
        public XComConvertionTypeException(MultilingualString strings, Exception innerException)
            : base(strings.MString(16), innerException)
        {
        }

        public XComConvertionTypeException(MultilingualString strings)
            : base(strings.MString(16))
        {
        }

        public XComConvertionTypeException()
        {
        }
    }

    /// <summary>The vector exchanged with the remote program is incompatible</summary>
    class XComIncompatibleVectorException : XComFatalException
    {
        public XComIncompatibleVectorException(MultilingualString strings, Exception innerException)
            : base(strings.MString(21), innerException)
        {
        }

        public XComIncompatibleVectorException(MultilingualString strings)
            : base(strings.MString(21))
        {
        }

        public XComIncompatibleVectorException()
        {
        }
    }

    /// <summary>The named list is larger than allowed</summary>
    class XComListOversizedListException : XComFatalException
    {
        public XComListOversizedListException(MultilingualString strings, string listName, Exception innerException)
            : base(string.Format(strings.MString(22), listName), innerException)
        {
        }

        public XComListOversizedListException(MultilingualString strings, string listName)
            : base(string.Format(strings.MString(22), listName))
        {
        }

        public XComListOversizedListException()
        {
        }
    }

    /// <summary>Generic error while handling a field</summary>
    class XComGenericFieldException : XComFatalException
    {
        public XComGenericFieldException(MultilingualString strings, Exception innerException)
            : base(strings.MString(24), innerException)
        {
        }

        public XComGenericFieldException(MultilingualString strings)
            : base(strings.MString(24))
        {
        }

        public XComGenericFieldException()
        {
        }
    }

    /// <summary>A commit or rollback on the remote server has failed</summary>
    class XComCommitRollbackException : XComRecoverableException
    {
        public XComCommitRollbackException(MultilingualString strings, Exception innerException)
            : base(strings.MString(30), innerException)
        {
        }

        public XComCommitRollbackException(MultilingualString strings)
            : base(strings.MString(30))
        {
        }

        public XComCommitRollbackException()
        {
        }
    }
}
