/*
 * Defines the exception types the entity model throws for usage, connection, transaction, lock and
 * data errors. Most carry only a fixed message; some pass it through Res.Text and some use a
 * literal string. A few also keep data for a handler, such as the missing field names, the object
 * whose lock timed out, or lock-owner details. ApplyChangesException is the composite type: it
 * gathers per-object error entries and change conflicts, builds its message from them, and can be
 * written to and read from a binary stream so the whole result survives a round trip.
 */
namespace LorvaVel.EntityModel {
 using System;
 using System.Collections.Generic;
 using System.Collections.ObjectModel;
 using System.IO;
 using System.Text;
 public class InvalidDataTypeException : Exception {
 public InvalidDataTypeException() : base(Res.Text("The data type of the value specified is not valid for this operation.")) {
 }
}
 public class WhereClauseSyntaxErrorException : Exception {
 public WhereClauseSyntaxErrorException(string errorMessage) : base(Res.Text("WHERE clause syntax error:\n") + errorMessage) {
 }
}
 public class InvalidLicenseException : Exception {
 public InvalidLicenseException() : base(Res.Text("The server does not have a valid license.")) {
 }
}
 public class FieldsNotFoundException : Exception {
 private readonly string[] fields;
 /// <summary>
 /// The field names are joined into the text before it is passed to Res.Text, and the array itself
 /// is kept as given for Fields.
 /// </summary>
 public FieldsNotFoundException(string[] fields) : base(Res.Text("Fields do not exist in the model: " + string.Join(", ", fields))) {
  this.fields = fields;
 }
 public string[] Fields {
  get { return fields; }
 }
}
 public class InvalidOrNoLanguageException : Exception {
 public InvalidOrNoLanguageException() : base(Res.Text("No language has been specified or specified language is not valid")) {
 }
}
 public class RelativeRecordNumberNotSupportedException : Exception {
 public RelativeRecordNumberNotSupportedException() : base(Res.Text("Table rows do not have relative record numbers")) {
 }
}
 public class ObjectContextMismatchedIdentitySystemException : Exception {
 public ObjectContextMismatchedIdentitySystemException() : base(Res.Text("The identity system of row to be attached and the context do not match. Row to be attached uses RRN but the context uses primary keys.")) {
 }
}
 public class DataObjectNotAttachedToContextException : Exception {
 public DataObjectNotAttachedToContextException() : base(Res.Text("This data object is not attached to any context.")) {
 }
}
 public class ColumnsNotPresentInDatasetException : Exception {
 public ColumnsNotPresentInDatasetException() : base(Res.Text("The requested column is not present in the specified table in the dataset")) {
 }
}
 public class SerializedContextVersionMismatchException : Exception {
 /// <summary>
 /// Both versions are placed into the {0} and {1} slots of the text after Res.Text returns it.
 /// </summary>
 public SerializedContextVersionMismatchException(string serializedVersion, string currentVersion) : base(string.Format(Res.Text("The serialized Context's data model version is different with the version of the current Context used to deserialize the string.\nThe version of the serialized Context was {0} and the current Context's version is {1}"), serializedVersion, currentVersion)) {
 }
}
 public class DbNullNotAllowedException : Exception {
 public DbNullNotAllowedException() : base(Res.Text("DbNull value is not allowed")) {
 }
}
 public class ChangeIdentityTypeFailException : Exception {
 public ChangeIdentityTypeFailException() : base(Res.Text("Unable to change row identity type as the context already contains some objects. Use the 'Clear' method to reset the context, note that this will discard any changes you made to any objects in the context.")) {
 }
}
 public class DatasetUnsupportedOperationException : Exception {
 public DatasetUnsupportedOperationException() : base(Res.Text("The requested operation is not supported when data is coming from the context's dataset")) {
 }
}
 public class AcquireUpdateLockTimeoutException : Exception {
 /// <summary>
 /// The object whose lock could not be taken is exposed through Object, so a handler can tell which
 /// one timed out.
 /// </summary>
 public AcquireUpdateLockTimeoutException(object obj) : base(Res.Text("Fail to acquire update lock for the specified object")) {
  Object = obj;
 }
 public object Object {
  get;
  private set;
 }
}
 public class AlreadyConnectedException : Exception {
 public AlreadyConnectedException() : base(Res.Text("A connection has been established")) {
 }
}
 public class SimpleColumnUnusableException : Exception {
 public SimpleColumnUnusableException() : base(Res.Text("Column shortcuts are not associated with any context. To access text resources associated with shortcut columns, use either one of the following way: (supposing you want to get access to 'Surname' column of 'Employee'):\n1) context.Employees.Columns.Surname\n2) context.Localized[EmployeeCols.Surname]")) {
 }
}
 public class InvalidOperationWhileConnectedException : Exception {
 public InvalidOperationWhileConnectedException() : base(Res.Text("Unable to perform the requested operation while a connection is in place")) {
 }
}
 public class NoUserNameSpecifiedException : Exception {
 public NoUserNameSpecifiedException() : base(Res.Text("No user name has been supplied")) {
 }
}
 public class NoServerSpecifiedException : Exception {
 public NoServerSpecifiedException() : base(Res.Text("No server name or address has been supplied")) {
 }
}
 public class NoPartitionSpecifiedException : Exception {
 public NoPartitionSpecifiedException() : base(Res.Text("No partition has been supplied")) {
 }
}
 public class NotRootContextException : Exception {
 public NotRootContextException() : base(Res.Text("Operation can only be performed on the main context")) {
 }
}
 public class NotConnectedException : Exception {
 public NotConnectedException() : base("Connection has not been opened") {
 }
}
 public class TransactionNotSupportedException : Exception {
 public TransactionNotSupportedException() : base("Transaction is not supported on the current platform") {
 }
}
 public class NotConnectedToIbmSystemException : Exception {
 public NotConnectedToIbmSystemException() : base("Not connected to IBM System") {
 }
}
 public class AlreadyInTransactionException : Exception {
 public AlreadyInTransactionException() : base("A transaction has already been started") {
 }
}
 public class NotInTransactionException : Exception {
 public NotInTransactionException() : base("No transaction has been started") {
 }
}
 public class TooManyUpdateCycleException : Exception {
 public TooManyUpdateCycleException() : base("Update cycle has been interrupted as it has repeated too many times.") {
 }
}
 public class ApplyChangesException : Exception {
 private readonly ReadOnlyCollection<DataObjectErrorInfo> errors;
 private readonly ReadOnlyCollection<ObjectChangeConflict> changeConflicts;
 /// <summary>
 /// The message is built from the collections as passed, before the constructor body runs. The body
 /// then replaces a null collection with an empty one and copies each collection into a new list
 /// wrapped read-only, so later changes to the caller's collections do not show through Errors or
 /// ChangeConflicts.
 /// </summary>
 public ApplyChangesException(ICollection<DataObjectErrorInfo> errors, ICollection<ObjectChangeConflict> changeConflicts) : base(GenerateMessage(errors, changeConflicts)) {
  this.errors = new List<DataObjectErrorInfo>(errors ?? (ICollection<DataObjectErrorInfo>) new DataObjectErrorInfo[0]).AsReadOnly();
  this.changeConflicts = new List<ObjectChangeConflict>(changeConflicts ?? (ICollection<ObjectChangeConflict>) new ObjectChangeConflict[0]).AsReadOnly();
 }
 public ReadOnlyCollection<DataObjectErrorInfo> Errors {
  get { return errors; }
 }
 public ReadOnlyCollection<ObjectChangeConflict> ChangeConflicts {
  get { return changeConflicts; }
 }
 /// <summary>
 /// Appends one conflict line when there are conflicts, then a header and one line per error
 /// message. For example, one conflict and two errors append the conflict line, the header and two
 /// message lines. Null or empty inputs give an empty string.
 /// </summary>
 private static string GenerateMessage(ICollection<DataObjectErrorInfo> errors, ICollection<ObjectChangeConflict> changeConflicts) {
  StringBuilder builder = new StringBuilder();
  if (changeConflicts != null && changeConflicts.Count > 0) {
   builder.AppendLine("Update conflict: some objects have been changed.");
  }
  if (errors != null && errors.Count > 0) {
   builder.AppendLine("Validation/commit errors:");
   foreach (DataObjectErrorInfo info in errors) {
    builder.AppendLine(info.Message);
   }
  }
  return builder.ToString();
 }
 /// <summary>
 /// Writes the error count and entries, then the conflict count and entries, and Deserialize reads
 /// them in the same order; the message itself is not stored.
 /// </summary>
 internal void Serialize(SerializationContext sc, BinaryWriter writer) {
  writer.Write(errors.Count);
  foreach (DataObjectErrorInfo info in errors) {
   info.Serialize(sc, writer);
  }
  writer.Write(changeConflicts.Count);
  foreach (ObjectChangeConflict conflict in changeConflicts) {
   conflict.Serialize(sc, writer);
  }
 }
 /// <summary>
 /// DataObjectErrorInfo.Deserialize returns null for objects not tracked in this context; such
 /// entries and null conflicts are skipped, so counts can shrink. The exception is rebuilt through
 /// the public constructor, which regenerates the message from the entries that remain.
 /// </summary>
 internal static ApplyChangesException Deserialize(SerializationContext sc, BinaryReader reader) {
  List<DataObjectErrorInfo> errorList = new List<DataObjectErrorInfo>();
  List<ObjectChangeConflict> conflictList = new List<ObjectChangeConflict>();
  int errorCount = reader.ReadInt32();
  for (int i = 0; i < errorCount; i++) {
   DataObjectErrorInfo info = DataObjectErrorInfo.Deserialize(sc, reader);
   if (info != null) {
    errorList.Add(info);
   }
  }
  int conflictCount = reader.ReadInt32();
  for (int i = 0; i < conflictCount; i++) {
   ObjectChangeConflict conflict = ObjectChangeConflict.Deserialize(sc, reader);
   if (conflict != null) {
    conflictList.Add(conflict);
   }
  }
  return new ApplyChangesException(errorList, conflictList);
 }
}
 public class CrossThreadException : Exception {
 public CrossThreadException() : base("An instance of a Context can only be used in the same thread as the one it is created on.") {
 }
}
 public class ObjectAlreadyLockedException : Exception {
 private readonly bool isLockedByCurrentSession;
 private readonly LockOwnerJobInfo jobInfo;
 /// <summary>
 /// Carries whether the lock holder is the current session and the holder's job details, with the
 /// message text supplied by the caller.
 /// </summary>
 public ObjectAlreadyLockedException(bool isLockedByCurrentSession, LockOwnerJobInfo jobInfo, string message) : base(message) {
  this.jobInfo = jobInfo;
  this.isLockedByCurrentSession = isLockedByCurrentSession;
 }
 public bool IsLockedByCurrentSession {
  get { return isLockedByCurrentSession; }
 }
 public LockOwnerJobInfo JobInfo {
  get { return jobInfo; }
 }
}
 public class ObjectUnlockFailException : Exception {
 public ObjectUnlockFailException(string message) : base(message) {
 }
}
}
