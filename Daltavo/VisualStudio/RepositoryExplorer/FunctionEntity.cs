/*
 * Shows a repository function as a draggable leaf node with no actions and no children. Each call
 * to GetActions or GenerateChildren returns a new empty list, and ExecuteAction always returns
 * null.
 */
namespace Daltavo.VisualStudio.RepositoryExplorer
{
	using System.Collections.Generic;
	using LorvaVel.ZenraVex;
	using Daltavo.VisualStudio.SchemaModel;
	using Daltavo.VisualStudio.RepositoryExplorer;
	using System.Windows.Forms;
	using Daltavo.Util;

	internal class FunctionEntity : DraggableItemEntity
	{
		Function Function
		{
			get
			{
				return AssociatedObject as Function;
			}
		}

		public override bool IsTerminal
		{
			get
			{
				return true;
			}
		}

		public FunctionEntity(Function function)
			: base(function)
		{
		}

		public override IEnumerable<EntityAction> GetActions()
		{
			var actions = new List<EntityAction>();
			return actions;
		}

		public override EntityActionExecuteResult ExecuteAction(EntityAction action, Entity item)
		{
			return null;
		}

		/// <summary>
		/// Returns an empty, writable list rather than null.
		/// </summary>
		protected override ICollection<Entity> GenerateChildren(Entity[] filters)
		{
            var newEntities = new List<Entity>();
            return newEntities;
		}
	}
}
