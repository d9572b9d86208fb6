/*
 * Shows a repository column as a draggable leaf node with one help-text action. Its icon tells key
 * columns apart from columns that are not real, and its caption falls back to a placeholder when
 * the associated object is not a Column.
 */
namespace Daltavo.VisualStudio.RepositoryExplorer
{
	using System.Collections.Generic;
	using System.Collections;
	using System.Drawing;
	using Daltavo.VisualStudio;
	using Daltavo.VisualStudio.SchemaModel;
	using Daltavo.VisualStudio.RepositoryExplorer;
	using System.Windows.Forms;
	using Daltavo.Util;
	using LorvaVel.ZenraVex;

	internal class ColumnEntity : DraggableItemEntity
	{
		public override bool IsTerminal
		{
			get
			{
				return true;
			}
		}

		public override Image Image
		{
			get
			{
				Image image = base.Image;

				// Without a Column the inherited image is kept, and a key column wins over the
				// not-real check.
				if (Column != null)
				{
					if (Column.IsKey)
					{
						image = Resources.KeyColumn;
					}
					else if (Column.ColumnType != ColumnType.Real)
					{
						image = Resources.VirtualField;
					}
				}

				return image;
			}
		}

		private Column Column
		{
			get
			{
				return AssociatedObject as Column;
			}
		}

		public override string Text
		{
			get
			{
				string text;
				if (Column != null)
				{
					text = base.Text;
				}
				else
				{
					// Shown when the associated object is missing or not a Column, so the node
					// still has a caption.
					text = "<" + Localizable.Resources.FieldNotInRepository + ">";
				}
				return text;
			}
		}

		static EntityAction actionViewHelpText = new EntityAction(Localizable.Resources.RepositoryExplorerViewHelpText,
			Resources.Info);

		static EntityAction[] actions = new EntityAction[] {
			actionViewHelpText
		};

		public ColumnEntity(Column field)
			: base(field)
		{
		}

		public override IEnumerable<EntityAction> GetActions()
		{
			return actions;
		}

		public override EntityActionExecuteResult ExecuteAction(EntityAction action, Entity item)
		{
			// The null check skips the help dialog for placeholder nodes, and every call returns
			// null.
			if (action == actionViewHelpText && Column != null)
			{
				ViewHelpText.Show(Column.Field.GetHelpText(), Column.Field.Name);
			}
			return null;
		}
	}
}
