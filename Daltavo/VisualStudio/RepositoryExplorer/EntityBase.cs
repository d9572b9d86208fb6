namespace Daltavo.VisualStudio.RepositoryExplorer
{
	using System;
	using System.Windows.Forms;
	using LorvaVel.ZenraVex;
	using Daltavo.Util;

	/// <summary>
	/// Provides some generic common implementation for a Entity item.
	/// </summary>
	internal abstract class EntityBase : Entity
	{
		/// <summary>
		/// Gets the schema entity node.
		/// </summary>
		/// <value>The schema entity node.</value>
		protected SchemaEntity SchemaEntity
		{
			get
			{
				return this as SchemaEntity ?? GetAncestor<SchemaEntity>();
			}
		}

		/// <summary>
		/// Only a DeallocatedAbendException is treated as handled, and it is never retried; any
		/// other exception leaves both flags false for the caller to deal with.
		/// </summary>
		protected override void HandleGetChildrenException(Exception e, out bool handled, out bool repeat)
		{
			handled = false;
			repeat = false;
			if (e is DeallocatedAbendException)
			{
				Utility.ShowMessage(Localizable.Resources.RepositoryExplorerNoConnection);
				// SchemaEntity is read before disconnecting because the node may itself be the
				// schema entity; a node with no schema ancestor would fail at Disconnect.
				var schemaEntity = SchemaEntity;
				handled = true;
				schemaEntity.Disconnect();
			}
		}
	}
}
