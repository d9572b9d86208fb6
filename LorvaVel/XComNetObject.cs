/*
 * Immutable pair of identifiers, one for an object and one for the object it is linked to, each
 * with a sequence number; only the constructor sets the values.
 */
using System;

namespace LorvaVel
{
    class XComNetObject
    {
        private UInt32 m_ObjectId;
        private UInt32 m_Sequence;
        private UInt32 m_LinkedObjectId;
        private UInt32 m_LinkedObjectSequence;

        /// <summary>
        /// XComNetObjectManager creates these, taking the object id from its per-type counter and
        /// the other three values from its own caller.
        /// </summary>
        public XComNetObject(uint objectId, uint sequence, uint linkedObjectId, uint LinkedObjectSequence)
        {
            m_ObjectId = objectId;
            m_Sequence = sequence;
            m_LinkedObjectId = linkedObjectId;
            m_LinkedObjectSequence = LinkedObjectSequence;
        }

        public UInt32 ObjectId
        {
            get { return m_ObjectId; }
        }

        public UInt32 Sequence
        {
            get { return m_Sequence; }
        }

        public UInt32 LinkedObjectId
        {
            get { return m_LinkedObjectId; }
        }

        public UInt32 LinkedObjectSequence
        {
            get { return m_LinkedObjectSequence; }
        }
    }
}
