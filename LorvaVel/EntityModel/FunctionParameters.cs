/*
 * Stores a function's parameter values by field name and substitutes each field's default when a
 * value is unset, null or DBNull. The value map is round-tripped through the serialization
 * context. DefaultValues supplies a zero-like value per CLR type: zero for numerics, an empty
 * string or byte array, false, or a fixed DateTime.
 */
namespace LorvaVel.EntityModel {
 using System;
 using System.Collections.Generic;
 using System.IO;
 internal static class DefaultValues {
 public static object Get(Type type) {
  object value = null;
  if (type == typeof(byte)) {
   value = (byte) 0;
  } else if (type == typeof(sbyte)) {
   value = (sbyte) 0;
  } else if (type == typeof(string)) {
   value = "";
  } else if (type == typeof(short)) {
   value = (short) 0;
  } else if (type == typeof(int)) {
   value = 0;
  } else if (type == typeof(ushort)) {
   value = (ushort) 0;
  } else if (type == typeof(uint)) {
   value = 0u;
  } else if (type == typeof(long)) {
   value = 0L;
  } else if (type == typeof(decimal)) {
   value = 0m;
  } else if (type == typeof(float)) {
   value = 0f;
  } else if (type == typeof(double)) {
   value = 0d;
  } else if (type == typeof(DateTime)) {
   value = new DateTime(1990, 1, 1, 0, 0, 0);
  } else if (type == typeof(byte[])) {
   value = new byte[0];
  } else if (type == typeof(bool)) {
   value = false;
  }
  // Any type not listed above, including nullable value types, returns null.
  return value;
 }
}
 public abstract class FunctionParameters {
 /// <summary>
 /// Keyed by field name, so two fields with the same name share one value; it is not readonly
 /// because Deserialize replaces the whole map.
 /// </summary>
 private Dictionary<string, object> values = new Dictionary<string, object>();
 protected FunctionParameters() {
 }
 protected internal abstract Field[] GetFields();
 protected internal object GetValue(Field field) {
  object value;
  if (!values.TryGetValue(field.Name, out value)) {
   value = field.GetDefaultValue();
  }
  return value;
 }
 protected internal void SetValue(Field field, object value) {
  if (value == null || Convert.IsDBNull(value)) {
   value = field.GetDefaultValue();
  }
  values[field.Name] = field.EnsureCorrectRuntimeValue(value);
 }
 internal void Serialize(SerializationContext sc, BinaryWriter writer) {
  sc.WriteSimpleDictionary<string, object>(values, writer);
 }
 internal void Deserialize(SerializationContext sc, BinaryReader reader) {
  values = sc.ReadSimpleDictionary<string, object, Dictionary<string, object>>(reader);
 }
}
}
