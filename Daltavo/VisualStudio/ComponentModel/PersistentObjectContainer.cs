/*
 * Base for a PersistentObject's child-holding fields. PersistentObject.Initialize sets Owner, and
 * UpdateRegisteredStatus reads Owner.IsInDocument to decide whether the items that reference this
 * container belong in the Document.
 */
using System.Collections;
using System.Collections.Generic;

namespace Daltavo.VisualStudio.ComponentModel
{
	internal abstract class PersistentObjectContainer : IEnumerable<PersistentObject>
	{
        PersistentObject owner;

        public abstract IEnumerable<PersistentObject> AsPersistentObjects();
        public abstract void Clear();
        public abstract void Add(PersistentObject obj);
        public abstract bool Remove(PersistentObject obj);

        /// <summary>
        /// Null until Initialize runs; until then, items referencing this container keep their
        /// registration unchanged.
        /// </summary>
        public PersistentObject Owner { get { return owner; } }

		public void Initialize(PersistentObject owner)
		{
			this.owner = owner;
		}

        System.Collections.Generic.IEnumerator<PersistentObject> IEnumerable<PersistentObject>.GetEnumerator()
		{
			// Both enumerators go through AsPersistentObjects.
			return AsPersistentObjects().GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return AsPersistentObjects().GetEnumerator();
		}
	}
}
