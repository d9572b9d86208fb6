/*
 * Records why a data object failed, in one of two shapes. The first is a server outcome built from
 * a return code plus status messages. The second is a prevalidation outcome built from per-field
 * validation errors. Both shapes expose the same reason, message, errors, columns and
 * prevalidation-error arrays, and any array a path does not fill stays empty rather than null.
 * Serialize writes an entry and Deserialize reads it back in the same order, resolving the object
 * through the context's tracked objects and its columns by name; the private constructor lets
 * Deserialize rebuild an instance from those stored parts.
 */
namespace LorvaVel.EntityModel {
 using System.Collections.Generic;
 using System.IO;
 using System.Text;
 public class DataObjectErrorInfo {
 private readonly DataObjectErrorReason errorReason;
 private readonly DataObject @object;
 private readonly Error[] errors;
 private readonly string message;
 private readonly bool isPrevalidationError;
 /// <summary>
 /// Starts as an empty array so Columns is not null when the server constructor receives no fields
 /// to check.
 /// </summary>
 private readonly Column[] columns = new Column[0];
 /// <summary>
 /// Stays empty on the server path; only the prevalidation constructor and Deserialize fill it.
 /// </summary>
 private readonly BasicValidationError[] prevalidationColumnErrors = new BasicValidationError[0];
 internal DataObjectErrorInfo(string rawReturnCode, DataObject @object, IEnumerable<StatusMessage> messages, ICollection<LorvaVel.Field> fieldsToCheckForValidationErrors) {
  // Any return code not matched by the cases below keeps this initial PrevalidationError reason.
  DataObjectErrorReason reason = DataObjectErrorReason.PrevalidationError;
  switch (rawReturnCode) {
  case "BF":
   reason = DataObjectErrorReason.BeginningOfFileReached;
   break;
  case "EF":
   reason = DataObjectErrorReason.EndOfFileReached;
   break;
  case "EQ":
   reason = DataObjectErrorReason.KeyAlreadyExists;
   break;
  case "ER":
   reason = DataObjectErrorReason.FatalError;
   break;
  case "NR":
   reason = DataObjectErrorReason.NoRecord;
   break;
  case "NE":
   reason = DataObjectErrorReason.KeyNotFound;
   break;
  case "VE":
   reason = DataObjectErrorReason.ValidationError;
   break;
  }
  errorReason = reason;
  this.@object = @object;
  isPrevalidationError = false;
  List<Error> errorList = new List<Error>();
  List<string> texts = new List<string>();
  // Each status message becomes one Error, and Message is those Errors' texts joined by newlines;
  // with no messages Errors is empty and Message is an empty string.
  foreach (StatusMessage statusMessage in messages) {
   Error error = new Error(statusMessage);
   errorList.Add(error);
   texts.Add(error.ToString());
  }
  errors = errorList.ToArray();
  message = string.Join("\n", texts.ToArray());
  // Only fields the server flagged with ValidationError contribute a column, looked up by the
  // field definition's name on the object's base view; a null or empty collection leaves Columns
  // empty.
  if (fieldsToCheckForValidationErrors != null && fieldsToCheckForValidationErrors.Count > 0) {
   List<Column> columnList = new List<Column>();
   foreach (LorvaVel.Field field in fieldsToCheckForValidationErrors) {
    if (field.ValidationError) {
     columnList.Add(@object.BaseView.GetColumn(field.Definition.Name));
    }
   }
   columns = columnList.ToArray();
  }
 }
 /// <summary>
 /// Errors stays empty, and each dictionary entry adds a column and its error at the same index, so
 /// Columns[i] pairs with PrevalidationColumnErrors[i].
 /// </summary>
 internal DataObjectErrorInfo(DataObject @object, Dictionary<Field, BasicValidationError> simpleValidationErrors) {
  this.@object = @object;
  errors = new Error[0];
  isPrevalidationError = true;
  errorReason = DataObjectErrorReason.PrevalidationError;
  List<Column> columnList = new List<Column>();
  List<BasicValidationError> errorList = new List<BasicValidationError>();
  StringBuilder builder = new StringBuilder();
  foreach (KeyValuePair<Field, BasicValidationError> pair in simpleValidationErrors) {
   Column column = @object.BaseView.GetColumn(pair.Key);
   columnList.Add(column);
   errorList.Add(pair.Value);
   // Separates entries so that, for example, entries on columns A and B with errors e1 and e2 give
   // the message {A: e1, B: e2}; an empty dictionary gives {}.
   if (builder.Length > 0) {
    builder.Append(", ");
   }
   builder.Append(column.Name);
   builder.Append(": ");
   builder.Append(pair.Value.ToString());
  }
  columns = columnList.ToArray();
  prevalidationColumnErrors = errorList.ToArray();
  message = "{" + builder + "}";
 }
 /// <summary>
 /// Called by Deserialize to restore the stored parts as they are, without recomputing the message
 /// or the columns.
 /// </summary>
 private DataObjectErrorInfo(DataObjectErrorReason errorReason, DataObject @object, string message, bool isPrevalidationError, Error[] errors, BasicValidationError[] prevalidationErrors, Column[] columns) {
  this.errorReason = errorReason;
  this.@object = @object;
  this.message = message;
  this.isPrevalidationError = isPrevalidationError;
  this.errors = errors;
  prevalidationColumnErrors = prevalidationErrors;
  this.columns = columns;
 }
 public DataObjectErrorReason ErrorReason {
  get { return errorReason; }
 }
 public DataObject Object {
  get { return @object; }
 }
 public Error[] Errors {
  get { return errors; }
 }
 public string Message {
  get { return message; }
 }
 public Column[] Columns {
  get { return columns; }
 }
 public BasicValidationError[] PrevalidationColumnErrors {
  get { return prevalidationColumnErrors; }
 }
 public bool IsPrevalidationError {
  get { return isPrevalidationError; }
 }
 public override string ToString() {
  return Message;
 }
 /// <summary>
 /// Writes, in order: the object's tracking ID, the reason as an int, the message, the
 /// prevalidation flag, then each array as a count followed by its items. Errors go through
 /// Error.Serialize, validation errors are written as ints and columns as their field names.
 /// Deserialize must read in exactly this order.
 /// </summary>
 internal void Serialize(SerializationContext sc, BinaryWriter writer) {
  @object.TrackingID.Serialize(sc, writer);
  writer.Write((int) errorReason);
  writer.Write(message);
  writer.Write(isPrevalidationError);
  writer.Write(errors.Length);
  foreach (Error error in errors) {
   error.Serialize(sc, writer);
  }
  writer.Write(prevalidationColumnErrors.Length);
  foreach (BasicValidationError validationError in prevalidationColumnErrors) {
   writer.Write((int) validationError);
  }
  writer.Write(columns.Length);
  foreach (Column column in columns) {
   writer.Write(column.Field.Name);
  }
 }
 /// <summary>
 /// Returns null when the tracked object is not in this context. In that case the rest of the
 /// entry is still read, so the caller's stream ends at the close of this entry.
 /// </summary>
 internal static DataObjectErrorInfo Deserialize(SerializationContext sc, BinaryReader reader) {
  Context context = sc.Context;
  DataObjectErrorInfo info = null;
  TrackingIdentity identity = TrackingIdentity.Deserialize(sc, reader);
  DataObject dataObject = context.GetTrackedObject(identity);
  // The reason is rebuilt from its stored int, so reordering DataObjectErrorReason members would
  // change the meaning of entries already written.
  DataObjectErrorReason reason = (DataObjectErrorReason) reader.ReadInt32();
  string text = reader.ReadString();
  bool prevalidation = reader.ReadBoolean();
  Error[] errorArray = new Error[reader.ReadInt32()];
  for (int i = 0; i < errorArray.Length; i++) {
   errorArray[i] = Error.Deserialize(sc, reader);
  }
  BasicValidationError[] validationErrors = new BasicValidationError[reader.ReadInt32()];
  for (int i = 0; i < validationErrors.Length; i++) {
   validationErrors[i] = (BasicValidationError) reader.ReadInt32();
  }
  // Names are resolved on the tracked object's base view; for an untracked object the slots stay
  // null, because that instance is never built.
  Column[] columnArray = new Column[reader.ReadInt32()];
  for (int i = 0; i < columnArray.Length; i++) {
   string columnName = reader.ReadString();
   if (dataObject != null) {
    columnArray[i] = dataObject.BaseView.GetColumn(columnName);
   }
  }
  if (dataObject != null) {
   info = new DataObjectErrorInfo(reason, dataObject, text, prevalidation, errorArray, validationErrors, columnArray);
  }
  return info;
 }
}
}
