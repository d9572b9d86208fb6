using Daltavo.VisualStudio.ComponentModel.PersistentObjects;

namespace Daltavo.VisualStudio.ComponentModel.Operations
{
	/// <summary>
	/// Undoable and redoable operation that will shift the specified object toward the
	/// start or the end of the of the collection in which it is contained in the document.
	/// </summary>
	internal class ShiftObjectOperation : Operation
	{
		private readonly ItemEntity entity;
		private readonly bool moveUp;

		/// <summary>
		/// Constructs an instance of the operation.
		/// </summary>
		/// <param name="entity">The entity representing the object to shift.</param>
		/// <param name="moveUp">True if the object should move toward the start of the collection; False to move toward the end.</param>
		public ShiftObjectOperation(ItemEntity entity, bool moveUp)
		{
			this.entity = entity;
			this.moveUp = moveUp;
		}

		/// <summary>
		/// Executes the operation.
		/// </summary>
		/// <param name="info">The operation information.</param>
		public override void Do(OperationInfo info)
		{
			// Shifting works on the object's own parent collection. An object without a parent
			// collection is left where it is, and the document is not marked modified.
			PersistentObject obj = this.entity.PersistentObject;
			PersistentObjectCollection container = obj.ParentCollection;
			if (container != null)
			{
				// A step of -1 moves the object one place toward the start of the collection, and
				// +1 moves it one place toward the end.
				container.MoveBy(obj, moveUp ? -1 : 1);
				// The parent entity is refreshed so that the sibling nodes show the new order.
				this.entity.Parent.Refresh(EntityRefreshBehaviour.ImmediateSubEntities);
				info.Result.DocumentModified = true;
			}
		}
	}
}
