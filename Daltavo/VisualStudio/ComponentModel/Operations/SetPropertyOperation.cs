using System.Reflection;
using Daltavo.VisualStudio.ComponentModel.PersistentObjects;

namespace Daltavo.VisualStudio.ComponentModel.Operations
{
	/// <summary>
	/// Undoable and redoable operation that will set an object property value.
	/// </summary>
	internal class SetPropertyOperation : Operation
	{
		private readonly object obj;
		private readonly PropertyInfo property;
		private readonly object value;
		private readonly bool refreshAllObjectInstances;

		/// <summary>
		/// Constructs an instance of the operation.
		/// </summary>
		/// <param name="obj">The object to set the property for or null if the main document is the object.</param>
		/// <param name="property">The name of the property to set.</param>
		/// <param name="value">The new value of the property.</param>
		/// <param name="refreshAllObjectInstances">True if all entities for the object should be refreshed; False to refresh only the object referenced by the entity.</param>
		public SetPropertyOperation(object obj, PropertyInfo property, object value, bool refreshAllObjectInstances)
		{
			this.obj = obj;
			this.property = property;
			this.value = value;
			this.refreshAllObjectInstances = refreshAllObjectInstances;
		}

		/// <summary>
		/// Executes the operation.
		/// </summary>
		/// <param name="info">The operation information.</param>
		public override void Do(OperationInfo info)
		{
			// A null obj sets a static property, or the document-level property described in the
			// constructor comment. Only persistent objects cause entities to be refreshed.
			property.SetValue(obj, value, null);
			info.Result.DocumentModified = true;
			if (obj is PersistentObject)
			{
				if (refreshAllObjectInstances)
				{
					PersistentObject persistentObject = (PersistentObject)obj;
					// The same object can be shown by several entities, for example through
					// references. Each one is refreshed so that every view shows the new value.
					Entity[] entities = info.Document.EntityContainer.FindEntitiesWithTag(persistentObject);
					foreach (Entity entity in entities)
					{
						entity.Refresh(EntityRefreshBehaviour.Self);
					}
				}
				else
				{
					PersistentObject persistentObject = (PersistentObject)obj;
					// Only the entity found by the object's runtime identity is refreshed. If no
					// entity is shown for the object, nothing is refreshed.
					Entity entity = info.Document.EntityContainer.FindEntity((string)persistentObject.RuntimeIdentity);
					if (entity != null)
					{
						entity.Refresh(EntityRefreshBehaviour.Self);
					}
				}
			}
		}
	}
}
