using Daltavo.VisualStudio.ComponentModel.PersistentObjects;
using Daltavo.VisualStudio.Localizable;
using Resources = Daltavo.VisualStudio.Localizable.Resources;

namespace Daltavo.VisualStudio.ComponentModel.Operations
{
	/// <summary>
	/// Undoable and redoable operation that will remove the specified object
	/// from the container in which it is contained.
	/// </summary>
	internal class DeleteObjectOperation : Operation
	{
		private readonly ItemEntity entity;

		/// <summary>
		/// Constructs an instance of the operation.
		/// </summary>
		/// <param name="entity">The entity representing the object to delete.</param>
		public DeleteObjectOperation(ItemEntity entity)
		{
			this.entity = entity;
		}

		/// <summary>
		/// Executes the operation.
		/// </summary>
		/// <param name="info">The operation information.</param>
		public override void Do(OperationInfo info)
		{
			PersistentObject obj = this.entity.PersistentObject;
			// Removal only goes through when AllowDelete agrees, and only for an object that sits
			// in a parent collection.
			if (AllowDelete(obj))
			{
				PersistentObjectContainer container = obj.ParentCollection;
				if (container != null)
				{
					container.Remove(obj);
					// The parent entity is refreshed because the deleted object's own entity no
					// longer has anything to show.
					this.entity.Parent.Refresh(EntityRefreshBehaviour.ImmediateSubEntities);
					info.Result.DocumentModified = true;
				}
			}
		}

		bool AllowDelete(PersistentObject obj)
		{
			bool allow = true;

			return allow;
		}
	}
}
