/*
 * Shows a relationship as a draggable node whose children are its keys, loaded only after the
 * repository connection is ensured.
 */
namespace Daltavo.VisualStudio.RepositoryExplorer
{
	using System.Collections.Generic;
	using Daltavo.VisualStudio.SchemaModel;

	internal class RelationshipEntity : DraggableItemEntity
	{
		Relationship Relationship
		{
			get
			{
				return AssociatedObject as Relationship;
			}
		}

		public RelationshipEntity(Relationship relationship)
			: base(relationship)
		{
		}

		protected override ICollection<Entity> GenerateChildren(Entity[] filters)
		{
			// Make sure we are connected first
			this.EnsureConnected<NotConnectedException>();

			List<Entity> newEntities = new List<Entity>();
			// Generate relationship keys
			foreach (RelationshipKey rkey in Relationship.GetKeys())
			{
				RelationshipKeyEntity rkeyEntity = new RelationshipKeyEntity(rkey);
				newEntities.Add(rkeyEntity);
			}

			// Children come back read-only, one RelationshipKeyEntity per key, in the order
			// GetKeys yields them.
			return newEntities.AsReadOnly();
		}
	}
}
