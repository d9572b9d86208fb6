/*
 * Serves as the base exception for failed server operations, carrying the server status messages
 * as Error objects alongside the exception message. It can be built from status messages, which
 * become both Errors and the message text, or from plain text, which leaves Errors empty. The
 * subclasses add no members and only forward both constructors, so a caller can catch one specific
 * failure type or catch OperationException for all of them.
 */
namespace LorvaVel.EntityModel {
 using System;
 using System.Collections.Generic;
 using System.Text;
 public class OperationException : Exception {
 private readonly Error[] errors;
 internal OperationException(ICollection<StatusMessage> errors) : this(PreprocessParams(errors)) {
 }
 internal OperationException(string message) : this(new Preprocessed(message)) {
 }
 /// <summary>
 /// Both internal paths go through one Preprocessed value because the base constructor needs the
 /// message text before the body can set errors, and a static helper can compute both parts in one
 /// pass.
 /// </summary>
 private OperationException(Preprocessed preprocessed) : base(preprocessed.MessageText) {
  errors = preprocessed.Errors;
 }
 /// <summary>
 /// Returns the stored array typed as a collection; on the plain-text path it is empty, not null.
 /// </summary>
 public ICollection<Error> Errors {
  get { return errors; }
 }
 /// <summary>
 /// Each status message adds one Error and one appended text line; for example, two messages give
 /// two Errors and two lines. A null collection gives no Errors and an empty message.
 /// </summary>
 private static Preprocessed PreprocessParams(ICollection<StatusMessage> errors) {
  List<Error> errorList = new List<Error>();
  StringBuilder builder = new StringBuilder();
  if (errors != null) {
   foreach (StatusMessage statusMessage in errors) {
    Error error = new Error(statusMessage);
    errorList.Add(error);
    builder.AppendLine(error.ToString());
   }
  }
  return new Preprocessed(errorList.ToArray(), builder.ToString());
 }
 /// <summary>
 /// Pairs the Error array with the message text so a single constructor argument can carry both.
 /// </summary>
 private class Preprocessed {
  public readonly Error[] Errors;
  public readonly string MessageText;
  public Preprocessed(Error[] errors, string messageText) {
   Errors = errors;
   MessageText = messageText;
  }
  public Preprocessed(string messageText) {
   Errors = new Error[0];
   MessageText = messageText;
  }
 }
}
 public class IbmGetSpoolFileFailException : OperationException {
 public IbmGetSpoolFileFailException(ICollection<StatusMessage> errors) : base(errors) {
 }
 public IbmGetSpoolFileFailException(string message) : base(message) {
 }
}
 public class DataUpdateException : OperationException {
 public DataUpdateException(ICollection<StatusMessage> errors) : base(errors) {
 }
 public DataUpdateException(string message) : base(message) {
 }
}
 public class IbmGetSpoolFileListException : OperationException {
 public IbmGetSpoolFileListException(ICollection<StatusMessage> errors) : base(errors) {
 }
 public IbmGetSpoolFileListException(string message) : base(message) {
 }
}
 public class IbmReadTableFailException : OperationException {
 public IbmReadTableFailException(ICollection<StatusMessage> errors) : base(errors) {
 }
 public IbmReadTableFailException(string message) : base(message) {
 }
}
 public class IbmExecuteOSCommandFailException : OperationException {
 public IbmExecuteOSCommandFailException(ICollection<StatusMessage> errors) : base(errors) {
 }
 public IbmExecuteOSCommandFailException(string message) : base(message) {
 }
}
 public class ServerFileReadException : OperationException {
 public ServerFileReadException(ICollection<StatusMessage> errors) : base(errors) {
 }
 public ServerFileReadException(string message) : base(message) {
 }
}
 public class ServerFileWriteException : OperationException {
 public ServerFileWriteException(ICollection<StatusMessage> errors) : base(errors) {
 }
 public ServerFileWriteException(string message) : base(message) {
 }
}
 public class FileTransferException : OperationException {
 public FileTransferException(ICollection<StatusMessage> errors) : base(errors) {
 }
 public FileTransferException(string message) : base(message) {
 }
}
 public class IbmDataQueueFailException : OperationException {
 public IbmDataQueueFailException(ICollection<StatusMessage> errors) : base(errors) {
 }
 public IbmDataQueueFailException(string message) : base(message) {
 }
}
 public class IbmOSFailGetObjectListException : OperationException {
 public IbmOSFailGetObjectListException(ICollection<StatusMessage> errors) : base(errors) {
 }
 public IbmOSFailGetObjectListException(string message) : base(message) {
 }
}
 public class IbmSendMailFailException : OperationException {
 public IbmSendMailFailException(ICollection<StatusMessage> errors) : base(errors) {
 }
 public IbmSendMailFailException(string message) : base(message) {
 }
}
 public class IbmCallProgramFailException : OperationException {
 public IbmCallProgramFailException(ICollection<StatusMessage> errors) : base(errors) {
 }
 public IbmCallProgramFailException(string message) : base(message) {
 }
}
 public class IbmSubmitFailException : OperationException {
 public IbmSubmitFailException(ICollection<StatusMessage> errors) : base(errors) {
 }
 public IbmSubmitFailException(string message) : base(message) {
 }
}
}
