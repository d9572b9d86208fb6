/*
 * Registers an object's children with a serialization context, then writes or reads its state in
 * binary.
 */
using System.IO;

namespace LorvaVel.EntityModel
{
	internal interface ISerializable
	{
		void RegisterChildren(SerializationContext sc);
		void Serialize(SerializationContext sc, BinaryWriter writer);
		void Deserialize(SerializationContext sc, BinaryReader reader);
	}
}
