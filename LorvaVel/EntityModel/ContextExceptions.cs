/*
 * Exceptions for connection, context and transaction state, each with a parameterless constructor
 * and a fixed message. Some messages pass through Res.Text before reaching Exception, and others
 * are literal strings. None of these types holds extra data, so the type alone identifies which
 * precondition failed.
 */
using System;

namespace LorvaVel.EntityModel
{
    public class AlreadyConnectedException : Exception
    {
        public AlreadyConnectedException() : base(Res.Text("A connection has been established")) { }
    }

    /// <summary>
    /// Table does not expose shortcut columns, as the context is null
    /// </summary>
    public class SimpleColumnUnusableException : Exception
    {
        /// <summary>
        /// The message uses \n line breaks to list two alternative ways of reaching a column, with
        /// the 'Surname' column of 'Employee' as its worked example.
        /// </summary>
        public SimpleColumnUnusableException() : base(Res.Text("Column shortcuts are not associated with any context. To access text resources associated with shortcut columns, use either one of the following way: (supposing you want to get access to 'Surname' column of 'Employee'):\n1) context.Employees.Columns.Surname\n2) context.Localized[EmployeeCols.Surname]")) { }
    }

    public class InvalidOperationWhileConnectedException : Exception
    {
        public InvalidOperationWhileConnectedException() : base(Res.Text("Unable to perform the requested operation while a connection is in place")) { }
    }

    public class NoUserNameSpecifiedException : Exception
    {
        public NoUserNameSpecifiedException() : base(Res.Text("No user name has been supplied")) { }
    }

    public class NoServerSpecifiedException : Exception
    {
        public NoServerSpecifiedException() : base(Res.Text("No server name or address has been supplied")) { }
    }

    public class NoPartitionSpecifiedException : Exception
    {
        public NoPartitionSpecifiedException() : base(Res.Text("No partition has been supplied")) { }
    }


    public class NotRootContextException : Exception
    {
        public NotRootContextException() : base(Res.Text("Operation can only be performed on the main context")) { }
    }

    /// <summary>
    /// Unlike the messages above, this one and the ones that follow are passed to the base
    /// constructor as literal strings, without Res.Text.
    /// </summary>
    public class NotConnectedException : Exception
    {
        public NotConnectedException() : base("Connection has not been opened") { }
    }

    public class TransactionNotSupportedException : Exception
    {
        public TransactionNotSupportedException() : base("Transaction is not supported on the current platform") { }
    }

    public class NotConnectedToIbmSystemException : Exception
    {
        public NotConnectedToIbmSystemException() : base("Not connected to IBM System") { }
    }

    /// <summary>
    /// AlreadyInTransactionException and NotInTransactionException form a pair: one for starting a
    /// transaction twice, the other for needing a transaction when none was started.
    /// </summary>
    public class AlreadyInTransactionException : Exception
    {
        public AlreadyInTransactionException() : base("A transaction has already been started") { }
    }

    public class NotInTransactionException : Exception
    {
        public NotInTransactionException() : base("No transaction has been started") { }
    }

    /// <summary>
    /// Carries no count, so the message does not say how many cycles ran or what limit applied.
    /// </summary>
    public class TooManyUpdateCycleException : Exception
    {
        public TooManyUpdateCycleException() : base("Update cycle has been interrupted as it has repeated too many times.") { }
    }
}
