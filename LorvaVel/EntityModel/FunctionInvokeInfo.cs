/*
 * Holds a function call's input parameters, output parameters and working lists, each created once
 * by its parameterless constructor. The non-generic base lets serialization handle any call
 * without knowing its type arguments. Both directions visit In, Out and Lists in that order, and
 * reading fills the existing instances rather than replacing them.
 */
using System.IO;

namespace LorvaVel.EntityModel
{
    /// <summary>
    /// What Context.Serialize needs of any function call's parameters, whatever their types.
    /// </summary>
    public abstract class FunctionInvokeInfo
    {
        internal abstract void Serialize(SerializationContext sc, BinaryWriter writer);
        internal abstract void Deserialize(SerializationContext sc, BinaryReader reader);
    }

    public abstract class FunctionInvokeInfo<T, U, V> : FunctionInvokeInfo
        where T : FunctionParameters, new()
        where U : FunctionParameters, new()
        where V : WorkingListContainer, new()
    {
        private readonly T input = new T();
        private readonly U output = new U();
        private readonly V lists = new V();

        public T In
        {
            get { return input; }
        }
        public U Out
        {
            get { return output; }
        }
        public V Lists
        {
            get { return lists; }
        }

        internal override void Serialize(SerializationContext sc, BinaryWriter writer)
        {
            In.Serialize(sc, writer);
            Out.Serialize(sc, writer);
            Lists.Serialize(sc, writer);
        }
        /// <summary>
        /// Reading out of Serialize's order would hand one part's bytes to another.
        /// </summary>
        internal override void Deserialize(SerializationContext sc, BinaryReader reader)
        {
            In.Deserialize(sc, reader);
            Out.Deserialize(sc, reader);
            Lists.Deserialize(sc, reader);
        }
    }
}
