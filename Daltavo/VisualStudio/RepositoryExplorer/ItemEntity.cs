namespace Daltavo.VisualStudio.RepositoryExplorer
{
	using System;
	using System.Windows.Forms;
	using LorvaVel.ZenraVex;
	using Daltavo.VisualStudio.SchemaModel;

	/// <summary>
	/// Provides some generic common implementation for a Entity item.
	/// </summary>
	internal abstract class ItemEntity : EntityBase
	{
		/// <summary>
		/// Keys come from the associated object and the same object can appear under several
		/// groups, so keys are not unique across the tree.
		/// </summary>
		public override bool IsKeyUnique
		{
			get
			{
				return false;
			}
		}

		public SchemaObject AssociatedObject
		{
			get
			{
				return associatedObject;
			}
			protected set
			{
				associatedObject = value;
			}
		}
		public override string Text
		{
			get
			{
				string text = "";
				// An object without a logical name shows an empty label, and a null alternate name
				// is also turned into "".
				var obj = AssociatedObject as ILogicalName;
				if (obj != null)
				{
					text = obj.AlternateName;
				}
				return text ?? "";
			}
		}

		public override string Description
		{
			get
			{
				string text = "";

				var obj = AssociatedObject as IDescription;

				if (obj != null)
				{
					text = obj.Description;
				}
				return text ?? "";
			}
		}
		/// <summary>
		/// This throws if the entity was built with the parameterless constructor and no associated
		/// object was ever set.
		/// </summary>
		public override string Key
		{
			get
			{
				return AssociatedObject.UniqueKey;
			}
		}
		SchemaObject associatedObject;

		public ItemEntity()
		{
		}

		public ItemEntity(SchemaObject associatedObject)
		{
			this.associatedObject = associatedObject;
		}

		/// <summary>
		/// Ensures that the repository is connected.
		/// </summary>
		/// <typeparam name="E">If there is no connection is made, an entity of this type will be instatiated and thrown.</typeparam>
		public void EnsureConnected<E>() where E : Exception, new()
		{
			if (!EnsureConnected())
			{
				throw new E();
			}
		}

		/// <summary>
		/// Ensures that the repository is connected.
		/// </summary>
		public bool EnsureConnected()
		{
			bool isConnected = false;

			// Returns false when there is no schema ancestor, and only tries to connect when the
			// schema is not already connected.
			var schemaEntity = this as SchemaEntity ?? GetAncestor<SchemaEntity>();

			if (schemaEntity != null)
			{
				if (!schemaEntity.IsConnected)
				{
					isConnected = schemaEntity.Connect();
				}
				else
				{
					isConnected = true;
				}
			}

			return isConnected;
		}
	}
}
