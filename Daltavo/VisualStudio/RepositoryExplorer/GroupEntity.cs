/*
 * Supplies a fixed-caption folder node for the tree, with key, caption, icon and sort order set
 * once in the constructor. Keys need not be unique, and children take the folder's icon by
 * default. Its one Refresh action reloads the chosen node, all of its descendants and their
 * underlying data.
 */
namespace Daltavo.VisualStudio.RepositoryExplorer
{
	using System.Collections.Generic;
	using System.Drawing;
	using LorvaVel.ZenraVex;
	using Daltavo.VisualStudio;
	using Daltavo.VisualStudio.RepositoryExplorer;
	using System.Windows.Forms;

	internal abstract class GroupEntity : EntityBase
	{
		static readonly EntityAction actionRefresh = new EntityAction(Localizable.Resources.DispRefresh, Resources.Refresh);
		static readonly EntityAction[] actions = new EntityAction[] {
			actionRefresh
		};

		private readonly string text;
		private readonly string key;
		private readonly Image image;
		private readonly int order;

		public override bool IsKeyUnique
		{
			get
			{
				return false;
			}
		}

		public override string Text
		{
			get
			{
				return text;
			}
		}

		public override string Key
		{
			get
			{
				return key;
			}
		}

		public override Image Image
		{
			get
			{
				return image;
			}
		}

		public override int Order
		{
			get
			{
				return order;
			}
		}

		public override bool IsGroup
		{
			get
			{
				return true;
			}
		}

		public override Image DefaultChildrenImage
		{
			get
			{
				return Image;
			}
		}

		public GroupEntity(string key, string text, Image image, int order)
		{
			this.key = key;
			this.text = text;
			this.image = image;
			this.order = order;
		}

		public GroupEntity(string key, string text, Image image)
			: this(key, text, image, 0)
		{
		}

		/// <summary>
		/// Uses the folder image and order 0 by chaining through the three-argument constructor.
		/// </summary>
		public GroupEntity(string key, string text)
			: this(key, text, Resources.TreeViewFolderImage)
		{
		}

		public override IEnumerable<EntityAction> GetActions()
		{
			return actions;
		}

		public override EntityActionExecuteResult ExecuteAction(EntityAction action, Entity item)
		{
			if (action == actionRefresh)
			{
				// Refreshes the item passed in, not necessarily this node; the combined flags let
				// one call cover the node, its whole subtree and a data reload.
				item.Refresh(EntityRefreshBehaviour.Self |
					EntityRefreshBehaviour.AllSubEntities | EntityRefreshBehaviour.ReloadUnderlyingData);
			}
			return null;
		}
	}
}
