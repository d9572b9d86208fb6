/*
 * Pairs a logical name with a physical name; a string converts to one using the same text for
 * both, and converting back yields only the logical name.
 */
namespace LorvaVel.EntityModel {
	public struct EntityName {
		
		/// <summary>
		/// Both names are null.
		/// </summary>
		public static readonly EntityName Empty = new EntityName();
		
		private readonly string physicalName;
		private readonly string name;

		public string PhysicalName { get { return this.physicalName; } }
		public string Name { get { return this.name; } }

		public static implicit operator EntityName(string name) {
			return new EntityName(name, name);
		}
		
		public static implicit operator string(EntityName entityName) {
			return entityName.Name;
		}

		public EntityName(string name, string physicalName) {
			this.name = name;
			this.physicalName = physicalName;
		}
	}
}
