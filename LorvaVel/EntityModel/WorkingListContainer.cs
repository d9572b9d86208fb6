using System.IO;

namespace LorvaVel.EntityModel
{
    /// <summary>
    /// The working lists of one server function; the generated subclass lists them in a fixed
    /// order, which serialization relies on.
    /// </summary>
    public abstract class WorkingListContainer
    {
        protected internal abstract WorkingList[] GetWorkingLists();

        internal void Serialize(SerializationContext sc, BinaryWriter writer)
        {
            foreach (WorkingList list in GetWorkingLists())
            {
                list.Serialize(sc, writer);
            }
        }

        internal void Deserialize(SerializationContext sc, BinaryReader reader)
        {
            foreach (WorkingList list in GetWorkingLists())
            {
                list.Deserialize(sc, reader);
            }
        }
    }
}
