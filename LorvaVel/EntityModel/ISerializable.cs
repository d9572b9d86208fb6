/*
 * Contract for objects that read and write themselves through BinaryReader and BinaryWriter with a
 * shared SerializationContext.
 */
using System.IO;

namespace LorvaVel.EntityModel
{
  interface ISerializable
  {
    void RegisterChildren(SerializationContext sc);
    void Serialize(SerializationContext sc, BinaryWriter writer);
    void Deserialize(SerializationContext sc, BinaryReader reader);
  }
}
