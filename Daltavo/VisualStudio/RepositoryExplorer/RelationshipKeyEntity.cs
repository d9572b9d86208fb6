/*
 * Shows a relationship key as a leaf node captioned with the key's own string form, or with an
 * empty caption when the associated object is not a RelationshipKey.
 */
namespace Daltavo.VisualStudio.RepositoryExplorer
{
	using LorvaVel.ZenraVex;
	using Daltavo.VisualStudio.SchemaModel;

	internal class RelationshipKeyEntity : TerminalEntity
	{
		public override string Text
		{
			get
			{
				string text = "";

				var key = AssociatedObject as RelationshipKey;

				if (key != null)
				{
					text = key.ToString();
				}
				return text;
			}
		}

		public RelationshipKeyEntity(RelationshipKey key)
			: base(key)
		{
		}
	}
}
