/*
 * Shows a repository field as a draggable leaf node with one help-text action that opens the
 * field's help text under its name.
 */
namespace Daltavo.VisualStudio.RepositoryExplorer
{
	using System.Collections.Generic;
	using Daltavo.VisualStudio.SchemaModel;
	using System.Windows.Forms;

	internal class FieldEntity : DraggableItemEntity
	{
		static EntityAction actionViewHelpText = new EntityAction(Localizable.Resources.RepositoryExplorerViewHelpText,
			Resources.Info);

		static EntityAction[] actions = new EntityAction[] {
			actionViewHelpText
		};

		private Field Field
		{
			get
			{
				return AssociatedObject as Field;
			}
		}

		public override bool IsTerminal
		{
			get
			{
				return true;
			}
		}

		public FieldEntity(Field field)
			: base(field)
		{
		}

		public override IEnumerable<EntityAction> GetActions()
		{
			return actions;
		}

		public override EntityActionExecuteResult ExecuteAction(EntityAction action, Entity item)
		{
			// Field is read without a null check here, so this action needs the associated object
			// to be a Field; the result is always null.
			if (action == actionViewHelpText)
			{
                ViewHelpText.Show(Field.GetHelpText(), Field.Name);
			}
			return null;
		}
	}
}
