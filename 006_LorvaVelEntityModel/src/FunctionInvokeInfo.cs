/*
 * Holds the input parameters, output parameters and working lists for one function call, each
 * created once when the holder is built, and serializes them as three consecutive parts.
 */
namespace LorvaVel.EntityModel {
 using System;
 using System.IO;
 public abstract class FunctionInvokeInfo<T, U, V> : FunctionInvokeInfo
  where T : FunctionParameters, new()
  where U : FunctionParameters, new()
  where V : WorkingListContainer, new() {
 private readonly T input = Activator.CreateInstance<T>();
 private readonly U output = Activator.CreateInstance<U>();
 private readonly V lists = Activator.CreateInstance<V>();
 protected FunctionInvokeInfo() {
 }
 public T In {
  get { return input; }
 }
 public U Out {
  get { return output; }
 }
 public V Lists {
  get { return lists; }
 }
 internal override void Serialize(SerializationContext sc, BinaryWriter writer) {
  In.Serialize(sc, writer);
  Out.Serialize(sc, writer);
  Lists.Serialize(sc, writer);
 }
 /// <summary>
 /// Reads into the existing instances in the same In, Out, Lists order that Serialize writes.
 /// </summary>
 internal override void Deserialize(SerializationContext sc, BinaryReader reader) {
  In.Deserialize(sc, reader);
  Out.Deserialize(sc, reader);
  Lists.Deserialize(sc, reader);
 }
}
}
