using System;
using System.Collections.Generic;
using System.IO;

namespace LorvaVel.EntityModel
{
    /// <summary>
    /// One row of a working list: values keyed by field name, as FunctionParameters holds them. A
    /// field that was never set reads as its default.
    /// </summary>
    public abstract class WorkingListItem
    {
        private Dictionary<string, object> values = new Dictionary<string, object>();

        protected internal object GetValue(Field field)
        {
            object value;
            if (!values.TryGetValue(field.Name, out value))
            {
                value = field.GetDefaultValue();
            }
            return value;
        }

        protected internal void SetValue(Field field, object value)
        {
            if (value == null || Convert.IsDBNull(value))
            {
                value = field.GetDefaultValue();
            }
            values[field.Name] = field.EnsureCorrectRuntimeValue(value);
        }

        internal void Serialize(SerializationContext sc, BinaryWriter writer)
        {
            sc.WriteSimpleDictionary<string, object>(values, writer);
        }

        internal void Deserialize(SerializationContext sc, BinaryReader reader)
        {
            values = sc.ReadSimpleDictionary<string, object, Dictionary<string, object>>(reader);
        }
    }
}
