/*
 * Defines exceptions that carry a ReturnCode. A fatal base derives from LorvaVel.FatalException
 * and a recoverable base from LorvaVel.RecoverableException, and concrete subclasses each fix one
 * code. Without an explicit message, the message is the code's enum name from ReturnCodeMessage.
 * Both bases write the code into serialization data as an int under "ReturnCode" and read it back
 * in their serialization constructors, so the code survives a serialization round trip.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace LorvaVel.ZenraVex
{
    /// <summary>
    /// Public base. DeallocatedAbendException derives from it publicly and
    /// CorruptedCommunicationException internally.
    /// </summary>
    [Serializable]
    public abstract class FatalException : LorvaVel.FatalException
    {
        /// <summary>
        /// Set by every constructor and exposed read-only through ReturnCode.
        /// </summary>
        private ReturnCode p_returnCode;

        /// <summary>
        /// The message is the code's enum name: a code named NotConnected gives "NotConnected", and
        /// a value with no name gives its number as text.
        /// </summary>
        protected FatalException(ReturnCode rc) : base(ReturnCodeMessage(rc))
        {
            this.p_returnCode = rc;
        }

        protected FatalException(ReturnCode rc, Exception innerException)
            : base(ReturnCodeMessage(rc), innerException)
        {
            this.p_returnCode = rc;
        }

        /// <summary>
        /// The given message replaces the enum-name text, but the code is still stored.
        /// </summary>
        protected FatalException(ReturnCode rc, string message)
            : base(message)
        {
            this.p_returnCode = rc;
        }

        protected FatalException(ReturnCode rc, string message, Exception innerException)
            : base(message, innerException)
        {
            this.p_returnCode = rc;
        }

        /// <summary>
        /// Reads the int stored by GetObjectData; GetInt32 throws if the "ReturnCode" entry is
        /// absent. A null info skips the read and leaves the default code.
        /// </summary>
        protected FatalException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            if (info != null)
            {
                this.p_returnCode = (ReturnCode)info.GetInt32("ReturnCode");
            }
        }

        /// <summary>
        /// Shared by both base classes to turn a code into default message text.
        /// </summary>
        public static String ReturnCodeMessage(ReturnCode rc)
        {
            return rc.ToString();
        }

        /// <summary>
        /// Writes the code under the key the serialization constructor reads, then lets the base
        /// add its own data.
        /// </summary>
        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info != null)
            {
                info.AddValue("ReturnCode", (int)this.p_returnCode);
            }
            base.GetObjectData(info, context);
        }

        public ReturnCode ReturnCode
        {
            get
            {
                return (p_returnCode);
            }
        }
    }

    /// <summary>
    /// Internal counterpart of FatalException with the same code storage and serialization; it uses
    /// FatalException.ReturnCodeMessage for its default text.
    /// </summary>
    [Serializable]
    internal abstract class RecoverableException : LorvaVel.RecoverableException
    {
        private ReturnCode p_returnCode;

        protected RecoverableException(ReturnCode rc) : base(FatalException.ReturnCodeMessage(rc))
        {
            this.p_returnCode = rc;
        }

        protected RecoverableException(ReturnCode rc, Exception innerException)
            : base(FatalException.ReturnCodeMessage(rc), innerException)
        {
            this.p_returnCode = rc;
        }

        protected RecoverableException(ReturnCode rc, string message)
            : base(message)
        {
            this.p_returnCode = rc;
        }

        protected RecoverableException(ReturnCode rc, string message, Exception innerException)
            : base(message, innerException)
        {
            this.p_returnCode = rc;
        }

        protected RecoverableException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            if (info != null)
            {
                this.p_returnCode = (ReturnCode)info.GetInt32("ReturnCode");
            }
        }

        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info != null)
            {
                info.AddValue("ReturnCode", (int)this.p_returnCode);
            }
            base.GetObjectData(info, context);
        }

        public ReturnCode ReturnCode
        {
            get
            {
                return (p_returnCode);
            }
        }
    }

    /// <summary>
    /// First of the recoverable subclasses. Each one passes its fixed ReturnCode and offers the
    /// same constructor set, with the parameterless one using the code name as message.
    /// </summary>
    [Serializable]
    internal class ProductSpecificErrorException : RecoverableException
    {
        public ProductSpecificErrorException()
            : base(ReturnCode.ProductSpecificError)
        {
        }

        public ProductSpecificErrorException(string message)
            : base(ReturnCode.ProductSpecificError, message)
        {
        }

        public ProductSpecificErrorException(string message, Exception innerException)
            : base(ReturnCode.ProductSpecificError, message, innerException)
        {
        }

        /// <summary>
        /// Lets deserialization rebuild the object; the base reads the stored code.
        /// </summary>
        protected ProductSpecificErrorException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Recoverable, code ProgramStateCheck; catching the ZenraVex RecoverableException base also
    /// catches it.
    /// </summary>
    [Serializable]
    internal class ProgramStateCheckException : RecoverableException
    {
        public ProgramStateCheckException()
            : base(ReturnCode.ProgramStateCheck)
        {
        }

        public ProgramStateCheckException(string message)
            : base(ReturnCode.ProgramStateCheck, message)
        {
        }

        public ProgramStateCheckException(string message, Exception innerException)
            : base(ReturnCode.ProgramStateCheck, message, innerException)
        {
        }

        protected ProgramStateCheckException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Recoverable, code NotConnected, same constructor pattern as the other recoverable
    /// subclasses.
    /// </summary>
    [Serializable]
    internal class NotConnectedException : RecoverableException
    {
        public NotConnectedException()
            : base(ReturnCode.NotConnected)
        {
        }

        public NotConnectedException(string message)
            : base(ReturnCode.NotConnected, message)
        {
        }

        public NotConnectedException(string message, Exception innerException)
            : base(ReturnCode.NotConnected, message, innerException)
        {
        }

        protected NotConnectedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Recoverable, code AlreadyConnected, same constructor pattern as the other recoverable
    /// subclasses.
    /// </summary>
    [Serializable]
    internal class AlreadyConnectedException : RecoverableException
    {
        public AlreadyConnectedException()
            : base(ReturnCode.AlreadyConnected)
        {
        }

        public AlreadyConnectedException(string message)
            : base(ReturnCode.AlreadyConnected, message)
        {
        }

        public AlreadyConnectedException(string message, Exception innerException)
            : base(ReturnCode.AlreadyConnected, message, innerException)
        {
        }

        protected AlreadyConnectedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Recoverable, code SecurityNotValid, same constructor pattern as the other recoverable
    /// subclasses.
    /// </summary>
    [Serializable]
    internal class SecurityNotValidException : RecoverableException
    {
        public SecurityNotValidException()
            : base(ReturnCode.SecurityNotValid)
        {
        }

        public SecurityNotValidException(string message)
            : base(ReturnCode.SecurityNotValid, message)
        {
        }

        public SecurityNotValidException(string message, Exception innerException)
            : base(ReturnCode.SecurityNotValid, message, innerException)
        {
        }

        protected SecurityNotValidException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Fatal, code DeallocatedAbend; unlike the other subclasses here it is visible outside the
    /// assembly.
    /// </summary>
    [Serializable]
    public class DeallocatedAbendException : FatalException
    {
        public DeallocatedAbendException()
            : base(ReturnCode.DeallocatedAbend)
        {
        }

        public DeallocatedAbendException(string message)
            : base(ReturnCode.DeallocatedAbend, message)
        {
        }

        public DeallocatedAbendException(string message, Exception innerException)
            : base(ReturnCode.DeallocatedAbend, message, innerException)
        {
        }

        protected DeallocatedAbendException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Fatal and internal, code CorruptedCommunication; catching the ZenraVex FatalException base
    /// also catches it.
    /// </summary>
    [Serializable]
    internal class CorruptedCommunicationException : FatalException
    {
        public CorruptedCommunicationException()
            : base(ReturnCode.CorruptedCommunication)
        {
        }

        public CorruptedCommunicationException(string message)
            : base(ReturnCode.CorruptedCommunication, message)
        {
        }

        public CorruptedCommunicationException(string message, Exception innerException)
            : base(ReturnCode.CorruptedCommunication, message, innerException)
        {
        }

        protected CorruptedCommunicationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
