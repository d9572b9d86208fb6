/*
 * Collects the error entries for objects that failed validation; the result counts as successful
 * exactly when that collection is empty. Deserialize reads as many entries as Serialize counted
 * but keeps only those whose object is tracked in the current context, so the restored count can
 * be lower.
 */
namespace LorvaVel.EntityModel {
 using System.Collections.Generic;
 using System.IO;
 public class DataValidationResult {
 private readonly List<DataObjectErrorInfo> invalidObjects = new List<DataObjectErrorInfo>();
 internal DataValidationResult() {
 }
 public bool IsSuccessful {
  get { return InvalidObjects.Count == 0; }
 }
 public ICollection<DataObjectErrorInfo> InvalidObjects {
  get { return invalidObjects; }
 }
 internal void Add(DataObjectErrorInfo obj) {
  invalidObjects.Add(obj);
 }
 internal void Serialize(SerializationContext sc, BinaryWriter writer) {
  writer.Write(invalidObjects.Count);
  foreach (DataObjectErrorInfo info in invalidObjects) {
   info.Serialize(sc, writer);
  }
 }
 internal static DataValidationResult Deserialize(SerializationContext sc, BinaryReader reader) {
  DataValidationResult result = new DataValidationResult();
  int count = reader.ReadInt32();
  for (int i = 0; i < count; i++) {
   DataObjectErrorInfo info = DataObjectErrorInfo.Deserialize(sc, reader);
   if (info != null) {
    result.invalidObjects.Add(info);
   }
  }
  return result;
 }
}
}
