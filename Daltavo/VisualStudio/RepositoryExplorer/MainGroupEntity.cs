/*
 * Extends a top-level group node with a toggle for alphabetical grouping, stored per connection as
 * a list of group keys that are not grouped. GetActions offers the option opposite to the current
 * state. ExecuteAction edits the list and then refreshes only the immediate children so they can
 * be regrouped, and passes other actions to the Refresh handling of the base class. Without a
 * SchemaEntity ancestor neither toggle is offered or applied.
 */
namespace Daltavo.VisualStudio.RepositoryExplorer
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Drawing;
	using LorvaVel.ZenraVex;
	using Daltavo.VisualStudio;
	using Daltavo.VisualStudio.RepositoryExplorer;
	using System.Windows.Forms;

	/// <summary>
	/// This is a group entity that is presented at the top most level. There is only
	/// one per repository.
	/// </summary>
	internal abstract class MainGroupEntity : GroupEntity
	{
		static readonly EntityAction actionAlphaGrouping = new EntityAction(Localizable.Resources.DispGroupAlphabetically, Resources.MVar);
		static readonly EntityAction actionNoAlphaGrouping = new EntityAction(Localizable.Resources.DispDoNotGroupAlphabetically, Resources.MVar);

		public MainGroupEntity(string key, string text, Image image, int order)
			: base(key, text, image, order)
		{
		}

		public override IEnumerable<EntityAction> GetActions()
		{
			var actions = new List<EntityAction>(base.GetActions());

			var schemaEntity = GetAncestor<SchemaEntity>();

			if (schemaEntity != null)
			{
				// A key absent from the list means grouping is on, so the offered action turns it
				// off.
				bool alpha = !schemaEntity.Connection.NoAlphaGroupingList.Contains(this.Key);

				if (alpha)
				{
					actions.Add(actionNoAlphaGrouping);
				}
				else
				{
					actions.Add(actionAlphaGrouping);
				}
			}

			return actions;
		}

		public override EntityActionExecuteResult ExecuteAction(EntityAction action, Entity item)
		{
			// Stays null for both toggle actions.
			EntityActionExecuteResult result = null;
			var schemaEntity = GetAncestor<SchemaEntity>();

			if (action == actionAlphaGrouping)
			{
				if (schemaEntity != null)
				{
					schemaEntity.Connection.NoAlphaGroupingList.Remove(this.Key);
					this.Refresh(EntityRefreshBehaviour.ImmediateSubEntities);
				}
			}
			else if (action == actionNoAlphaGrouping)
			{
				if (schemaEntity != null)
				{
					if (!schemaEntity.Connection.NoAlphaGroupingList.Contains(this.Key))
					{
						// Don't add if it is already there
						schemaEntity.Connection.NoAlphaGroupingList.Add(this.Key);
					}
					this.Refresh(EntityRefreshBehaviour.ImmediateSubEntities);
				}
			}
			else
			{
				result = base.ExecuteAction(action, item);
			}
			return result;
		}
	}
}
