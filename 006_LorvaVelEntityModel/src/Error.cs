/*
 * Turns one server status message into an identifier, a list of non-blank text levels and a
 * combined message, and writes and reads these three parts as a binary entry.
 */
namespace LorvaVel.EntityModel {
 using System.Collections.Generic;
 using System.IO;
 public class Error {
 private readonly string[] messages;
 private readonly string message;
 private readonly string messageIdentifier;
 internal Error(StatusMessage daltavoMessage) {
  messageIdentifier = daltavoMessage.MessageId;
  string[] levels = new string[] { daltavoMessage.Text1stLevel, daltavoMessage.Text2ndLevel };
  List<string> texts = new List<string>();
  foreach (string text in levels) {
   // Null, empty or whitespace-only levels are dropped; for example, identifier X with levels "A"
   // and "  " gives Messages ["A"] and Message "X: A", while two blank levels give "X: ".
   if (text != null && text.Trim().Length > 0) {
    texts.Add(text);
   }
  }
  messages = texts.ToArray();
  message = messageIdentifier + ": ";
  message += string.Join("\n", messages);
 }
 internal Error(string[] messages, string message, string messageIdentifier) {
  this.messages = messages;
  this.message = message;
  this.messageIdentifier = messageIdentifier;
 }
 public string[] Messages {
  get { return messages; }
 }
 public string Message {
  get { return message; }
 }
 public string MessageIdentifier {
  get { return messageIdentifier; }
 }
 public override string ToString() {
  return Message;
 }
 internal void Serialize(SerializationContext sc, BinaryWriter writer) {
  writer.Write(message);
  writer.Write(messageIdentifier);
  writer.Write(Messages.Length);
  foreach (string text in Messages) {
   writer.Write(text);
  }
 }
 /// <summary>
 /// Reads the combined message, then the identifier, then the texts, matching Serialize's write
 /// order; the stored message is kept as written rather than rebuilt from the texts.
 /// </summary>
 internal static Error Deserialize(SerializationContext sc, BinaryReader reader) {
  string text = reader.ReadString();
  string identifier = reader.ReadString();
  int count = reader.ReadInt32();
  string[] texts = new string[count];
  for (int i = 0; i < count; i++) {
   texts[i] = reader.ReadString();
  }
  return new Error(texts, text, identifier);
 }
}
}
