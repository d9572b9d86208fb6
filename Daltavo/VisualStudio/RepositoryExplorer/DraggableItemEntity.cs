/*
 * Gives item nodes drag support: each drag carries the associated schema object and allows only a
 * move effect, with a new info object built on every read.
 */
namespace Daltavo.VisualStudio.RepositoryExplorer
{
	using Daltavo.VisualStudio.SchemaModel;
	using System.Windows.Forms;

	internal abstract class DraggableItemEntity : ItemEntity
	{
		public override EntityDragInfo DragInfo
		{
			get
			{
				EntityDragInfo dragInfo = new EntityDragInfo
				{
					DraggedItem = AssociatedObject,
					Effects = DragDropEffects.Move
				};
				return dragInfo;
			}
		}

		public DraggableItemEntity()
		{
		}

		public DraggableItemEntity(SchemaObject associatedObject)
			: base(associatedObject)
		{
		}
	}
}
