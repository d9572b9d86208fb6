/*
 * Shows a system variable as a draggable leaf node that drags its associated object.
 */
namespace Daltavo.VisualStudio.RepositoryExplorer
{
	using Daltavo.VisualStudio.SchemaModel;

	internal class SystemVariableEntity : DraggableItemEntity
	{
		public override bool IsTerminal
		{
			get
			{
				return true;
			}
		}

		public SystemVariableEntity(SystemVariable sysVar)
			: base(sysVar)
		{
		}
	}
}
