using System;
using System.Windows.Forms;
using Daltavo.VisualStudio.ComponentModel.PersistentObjects;
using PO = Daltavo.VisualStudio.ComponentModel.PersistentObjects;
using Daltavo.VisualStudio.Localizable;
using Resources = Daltavo.VisualStudio.Localizable.Resources;


namespace Daltavo.VisualStudio.ComponentModel.Operations
{
	/// <summary>
	/// Undoable and redoable operation that defines a new persistent object and
	/// adds it to the appropriate container in the document.
	/// </summary>
	internal class DefineObjectOperation<T> : Operation
		where T : PersistentObject, new()
	{
		private readonly PersistentObject parentObject;
		private readonly string preferredName;
		private readonly PersistentObjectContainer container;
		private readonly Entity parentEntity;

		/// <summary>
		/// Constructs an instance of the operation.
		/// </summary>
		/// <param name="parentObject">The parent object the new object is a child of.</param>
		public DefineObjectOperation(PersistentObject parentObject)
			: this(null, parentObject, null, null)
		{
		}

		/// <summary>
		/// Constructs an instance of the operation.
		/// </summary>
		/// <param name="parentObject">The parent object the new object is a child of.</param>
		/// <param name="parentEntity">The parent entity or null to use the container to locate an object's entity if any.</param>
		public DefineObjectOperation(PersistentObject parentObject, Entity parentEntity)
			: this(null, parentObject, null, parentEntity)
		{
		}

		/// <summary>
		/// Constructs an instance of the operation.
		/// </summary>
		/// <param name="parentObject">The parent object the new object is a child of.</param>
		/// <param name="container">The container where the new object is to be added to or null to use the default collection.</param>
		public DefineObjectOperation(PersistentObject parentObject, PersistentObjectContainer container)
			: this(null, parentObject, container, null)
		{
		}

		/// <summary>
		/// Constructs an instance of the operation.
		/// </summary>
		/// <param name="parentObject">The parent object the new object is a child of.</param>
		/// <param name="container">The container where the new object is to be added to or null to use the default collection.</param>
		/// <param name="parentEntity">The parent entity or null to use the container to locate an object's entity if any.</param>
		public DefineObjectOperation(PersistentObject parentObject, PersistentObjectContainer container, Entity parentEntity)
			: this(null, parentObject, container, parentEntity)
		{
		}

		/// <summary>
		/// Constructs an instance of the operation.
		/// </summary>
		/// <param name="namePrefix">The new object's name with a prefix.</param>
		/// <param name="parentObject">The parent object the new object is a child of.</param>
		/// <param name="container">The container where the new object is to be added to or null to use the default collection.</param>
		/// <param name="parentEntity">The parent entity or null to use the container to locate an object's entity if any.</param>
		public DefineObjectOperation(string namePrefix, PersistentObject parentObject, PersistentObjectContainer container, Entity parentEntity)
		{
			this.parentObject = parentObject;
			// The name prefix is trimmed and stored, but Do never reads it.
			this.preferredName = namePrefix != null ? namePrefix.Trim() : null;
			this.container = container;
			this.parentEntity = parentEntity;
		}

		/// <summary>
		/// Executes the operation.
		/// </summary>
		/// <param name="info">The operation information.</param>
		public override void Do(OperationInfo info)
		{
			PersistentObject parentObject = this.parentObject;
			// New creates the object for this parent, but it is only placed in a container by
			// AttachNewObject. If that fails, nothing is refreshed and the document is not marked
			// modified.
			T persistentObject = info.Document.New<T>(parentObject);
			if (AttachNewObject(persistentObject, parentObject))
			{
				IEntityPresentation container = info.Document.EntityContainer;
				Entity entity = this.parentEntity;
				// When the caller gives a parent entity, only its direct children are rebuilt.
				// When the parent entity has to be looked up by runtime identity, its whole
				// subtree is refreshed instead.
				EntityRefreshBehaviour refreshBehaviour = EntityRefreshBehaviour.ImmediateSubEntities;
				if (entity == null)
				{
					// The parent's runtime identity is used as the entity lookup key, so
					// parentObject must not be null on this path.
					entity = container.FindEntity((string)parentObject.RuntimeIdentity);
					refreshBehaviour = EntityRefreshBehaviour.AllSubEntities;
				}

				if (entity != null)
				{
					entity.Refresh(refreshBehaviour);
					// The new entity can only be found after the parent has been refreshed, which
					// is why the refresh comes first.
					Entity newEntity = container.FindEntity((string)persistentObject.RuntimeIdentity);
					if (newEntity != null)
					{
						newEntity.Activate();
					}
				}

				info.Result.DocumentModified = true;
			}
		}

        /// <summary>
        /// Attaches a new object to its container.
        /// </summary>
        /// <param name="persistentObject">The persistent object being attached to the specified parent object.</param>
        /// <param name="parentObject">The persistent object to which the specified object will be attached to.</param>
        /// <returns>True if the object is attached successfully; False otherwise.</returns>
        protected virtual bool AttachNewObject(T persistentObject, PersistentObject parentObject)
        {
            bool isSuccessful = false;
            // An explicit container takes priority. Otherwise the parent chooses its default
            // collection for the object's type, and a null result means the object is not
            // attached.
            PersistentObjectContainer container = this.container;
            if (container == null)
            {
                container = parentObject.GetDefaultCollectionFor(persistentObject);
            }

            if (container != null)
            {
                container.Add(persistentObject);
                // Subclasses can override this method to attach objects in some other way.
                // Returning false cancels the refresh and the modified flag in Do.
                isSuccessful = true;
            }

            return isSuccessful;
        }
	}
}
