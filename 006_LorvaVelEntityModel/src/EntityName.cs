namespace LorvaVel.EntityModel
{
	/// <summary>
	/// Struct useful when your model entity physical name corresponds to local name.
	/// </summary>
	public struct EntityName
	{
		/// <summary>
		/// Default struct, where both names are null.
		/// </summary>
		public static readonly EntityName Empty = new EntityName();

		private readonly string physicalName;
		private readonly string name;

		public string PhysicalName { get { return this.physicalName; } }
		public string Name { get { return this.name; } }

		public EntityName(string name, string physicalName)
		{
			this.name = name;
			this.physicalName = physicalName;
		}

		/// <summary>
		/// Lets a plain string serve where both names match.
		/// </summary>
		public static implicit operator EntityName(string name)
		{
			return new EntityName(name, name);
		}

		public static implicit operator string(EntityName entityName)
		{
			return entityName.Name;
		}
	}
}
