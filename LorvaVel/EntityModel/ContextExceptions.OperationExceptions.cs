/*
 * Base exception for failed operations whose failure comes back as status messages, plus a family
 * of subclasses that differ only by type. A status-message collection is turned into Error objects
 * and a message with one line per error; a plain string gives that message and no errors. Every
 * subclass forwards both constructors unchanged, so callers tell failures apart by the type they
 * catch and read the details from Errors.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace LorvaVel.EntityModel
{
    public class OperationException : Exception
    {
        readonly Error[] errors;

        /// <summary>
        /// Returns the stored array itself; on the string path it is an empty array, never null.
        /// </summary>
        public ICollection<Error> Errors
        {
            get { return errors; }
        }

        /// <summary>
        /// Constructor chaining allows only one expression before the base call, so
        /// PreprocessParams computes the error array and the message together, and the private
        /// constructor unpacks them.
        /// </summary>
        internal OperationException(ICollection<StatusMessage> errors)
            : this(PreprocessParams(errors))
        {
        }

        /// <summary>
        /// Errors stays empty on this path, and the string is used unchanged as the message.
        /// </summary>
        internal OperationException(string message)
            : this(new Preprocessed(message))
        {
        }

        /// <summary>
        /// Both other constructors end here, so base(itm.MessageText) and errors always come from
        /// the same Preprocessed instance.
        /// </summary>
        OperationException(Preprocessed itm) : base(itm.MessageText)
        {
            this.errors = itm.Errors;
        }

        /// <summary>
        /// A null collection yields no errors and an empty message. Each StatusMessage becomes one
        /// Error and adds its ToString text (identifier, colon, texts) followed by a newline, so
        /// two messages give two lines in collection order.
        /// </summary>
        static Preprocessed PreprocessParams(ICollection<StatusMessage> errors)
        {
            List<Error> el = new List<Error>();
            StringBuilder sb = new StringBuilder();

            if (errors != null)
            {
                foreach (StatusMessage s in errors)
                {
                    Error ei = new Error(s);
                    el.Add(ei);
                    sb.AppendLine(ei.ToString());
                }
            }

            return new Preprocessed(el.ToArray(), sb.ToString());
        }

        /// <summary>
        /// Carries the two results of preprocessing across the constructor chain; the string-only
        /// form supplies an empty Error array.
        /// </summary>
        private class Preprocessed
        {
            public readonly Error[] Errors;
            public readonly string MessageText;

            public Preprocessed(Error[] errors, string messageText) { Errors = errors; MessageText = messageText; }
            public Preprocessed(string messageText) { Errors = new Error[0]; MessageText = messageText; }
        }
    }

    /// <summary>
    /// Each subclass below only forwards to the OperationException constructors, so the message and
    /// Errors are built the same way for all of them.
    /// </summary>
    public class IbmGetSpoolFileFailException : OperationException
    {
        public IbmGetSpoolFileFailException(ICollection<StatusMessage> errors) : base(errors) { }
        public IbmGetSpoolFileFailException(string message) : base(message) { }
    }
    public class DataUpdateException : OperationException
    {
        public DataUpdateException(ICollection<StatusMessage> errors) : base(errors) { }
        public DataUpdateException(string message) : base(message) { }
    }
    public class IbmGetSpoolFileListException : OperationException
    {
        public IbmGetSpoolFileListException(ICollection<StatusMessage> errors) : base(errors) { }
        public IbmGetSpoolFileListException(string message) : base(message) { }
    }
    public class IbmReadTableFailException : OperationException
    {
        public IbmReadTableFailException(ICollection<StatusMessage> errors) : base(errors) { }
        public IbmReadTableFailException(string message) : base(message) { }
    }
    public class IbmExecuteOSCommandFailException : OperationException
    {
        public IbmExecuteOSCommandFailException(ICollection<StatusMessage> errors) : base(errors) { }
        public IbmExecuteOSCommandFailException(string message) : base(message) { }
    }
    public class ServerFileReadException : OperationException
    {
        public ServerFileReadException(ICollection<StatusMessage> errors) : base(errors) { }
        public ServerFileReadException(string message) : base(message) { }
    }
    public class ServerFileWriteException : OperationException
    {
        public ServerFileWriteException(ICollection<StatusMessage> errors) : base(errors) { }
        public ServerFileWriteException(string message) : base(message) { }
    }
    public class FileTransferException : OperationException
    {
        public FileTransferException(ICollection<StatusMessage> errors) : base(errors) { }
        public FileTransferException(string message) : base(message) { }
    }
    public class IbmDataQueueFailException : OperationException
    {
        public IbmDataQueueFailException(ICollection<StatusMessage> errors) : base(errors) { }
        public IbmDataQueueFailException(string message) : base(message) { }
    }
    public class IbmOSFailGetObjectListException : OperationException
    {
        public IbmOSFailGetObjectListException(ICollection<StatusMessage> errors) : base(errors) { }
        public IbmOSFailGetObjectListException(string message) : base(message) { }
    }
    public class IbmSendMailFailException : OperationException
    {
        public IbmSendMailFailException(ICollection<StatusMessage> errors) : base(errors) { }
        public IbmSendMailFailException(string message) : base(message) { }
    }
    public class IbmCallProgramFailException : OperationException
    {
        public IbmCallProgramFailException(ICollection<StatusMessage> errors) : base(errors) { }
        public IbmCallProgramFailException(string message) : base(message) { }
    }
    public class IbmSubmitFailException : OperationException
    {
        public IbmSubmitFailException(ICollection<StatusMessage> errors) : base(errors) { }
        public IbmSubmitFailException(string message) : base(message) { }
    }
}
