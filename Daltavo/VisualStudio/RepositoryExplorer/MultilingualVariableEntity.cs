/*
 * Shows a multilingual variable as a draggable leaf node, adding nothing to the shared item
 * behaviour but the terminal flag.
 */
namespace Daltavo.VisualStudio.RepositoryExplorer
{
	using Daltavo.VisualStudio.SchemaModel;
	using Daltavo.VisualStudio.RepositoryExplorer;
	using System.Windows.Forms;
	using Daltavo.Util;
	using LorvaVel.ZenraVex;

	internal class MultilingualVariableEntity : DraggableItemEntity
	{
		public override bool IsTerminal
		{
			get
			{
				return true;
			}
		}

		public MultilingualVariableEntity(MultilingualVariable mvar)
			: base(mvar)
		{
		}
	}
}
