using System.IO;

namespace LorvaVel.EntityModel
{
    /// <summary>
    /// One row of a working list: values keyed by field name, held by a FunctionParameters. A
    /// field that was never set reads as its default.
    /// </summary>
    public abstract class WorkingListItem
    {
        private sealed class Values : FunctionParameters
        {
            protected internal override Field[] GetFields()
            {
                return new Field[0];
            }
        }

        private readonly Values values = new Values();

        protected internal object GetValue(Field field)
        {
            return values.GetValue(field);
        }

        protected internal void SetValue(Field field, object value)
        {
            values.SetValue(field, value);
        }

        internal void Serialize(SerializationContext sc, BinaryWriter writer)
        {
            values.Serialize(sc, writer);
        }

        internal void Deserialize(SerializationContext sc, BinaryReader reader)
        {
            values.Deserialize(sc, reader);
        }
    }
}
