/*
 * Enumerations and one delegate type for the entity model, covering log entry kinds, log levels
 * and outputs, how relationship foreign key values are transferred, how rows are identified, and
 * text file line breaks.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Windows.Forms;

namespace LorvaVel.EntityModel
{
    enum LogEntryType
    {
        Info,
        Error,
        Warning
    }

    public enum RelationshipAutoTransferForeignKeyValues
    {
        BeforeDatabaseUpdate,
        AfterDatabaseUpdate
    }

    /// <summary>
    /// Members are bit values, so any subset can be combined, e.g. NewRelation | RemovedRelation =
    /// 5; None (0) means no relation kinds.
    /// </summary>
    [Flags()]
    public enum RelationshipAutoTransferForeignKeyValuesFor
    {
        None = 0,
        NewRelation = 1,
        ExistingRelation = 2,
        RemovedRelation = 4
    }

    public enum RowIdentityType
    {
        UseRelativeRecordNumberWhenAvailable = 1,
        AlwaysUsePrimaryKey = 2
    }

    public enum RelationshipForeignKeysLocation
    {
        Parent,
        Child
    }

    public enum TextFileLineBreakType
    {
        None,
        Any,
        CarriageReturn,
        CarriageReturnLineFeed,
        LineFeed,
        NewLine,
        LineFeedCarriageReturn
    }

    public enum LogLevel
    {
        /// <summary>
        /// Set to int.MinValue so it lies below every real level.
        /// </summary>
        Unchanged = int.MinValue,
        /// <summary>
        /// At -1 it sits just below Emergency; levels 0 to 7 follow the syslog severity numbering.
        /// </summary>
        Always = -1,
        Emergency = 0,
        Alert = 1,
        Critical = 2,
        Error = 3,
        Warning = 4,
        Notice = 5,
        Information = 6,
        Debug = 7
    }

    enum LogOutput
    {
        None,
        Desktop,
        File
    }

    public delegate void UnlockObjectEventHandler(object sender, UnlockObjectEventArgs args);

}
