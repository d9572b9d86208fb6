/*
 * Supplies tree nodes for working lists. A group node lists one WorkingListEntity per list in its
 * collection and offers a command that defines a new list. Each list node can be deleted and shows
 * a single child group holding its columns.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Daltavo.VisualStudio.ComponentModel.Operations;
using Daltavo.VisualStudio.ComponentModel.PersistentObjects;
using Microsoft.Win32;
using Daltavo.Util;

namespace Daltavo.VisualStudio.ComponentModel
{
    internal class WorkingListEntity : ItemEntity
    {
        public WorkingList WorkingList
        {
            // Null when the wrapped persistent object is not a WorkingList.
            get { return PersistentObject as WorkingList; }
        }

        public WorkingListEntity(WorkingList workingList)
            : base(workingList, ItemEntityOptions.AllowDelete)
        {
        }

        protected override ICollection<Entity> GenerateChildren(Entity[] filters)
        {
            // The node always has exactly this one child, keyed "COLS" with order 1 and built
            // fresh from the list's fields.
            ICollection<Entity> res =
                new Entity[] 
				{ 
					new WorkingListFieldGroupEntity(WorkingList.Fields, Daltavo.VisualStudio.Localizable.Resources.DispWorkingListColumns, "COLS", 1) };

            return res;
        }
    }

	internal class WorkingListGroupEntity : GroupEntity
	{
        private readonly PersistentObjectCollection<WorkingList> ownerCollection;

		#region Entity Overrides

        public override System.Drawing.Image Image
        {
            get { return Resources.List; }
        }

		#endregion Entity Overrides

        public WorkingListGroupEntity(PersistentObjectCollection<WorkingList> ownerCollection, string text, string key, int order)
            : base(text, key, order)
		{
            this.ownerCollection = ownerCollection;
		}

		protected override ICollection<Entity> GenerateChildren(Entity[] filters)
		{
            List<Entity> res = new List<Entity>();

            // Builds a fresh node per list on every call; filters are not applied.
            foreach (WorkingList obj in ownerCollection)
			{
                WorkingListEntity entity = new WorkingListEntity(obj);
				res.Add(entity);
			}

			return res;
		}

		public override IEnumerable<EntityAction> GetActions()
		{
			return new EntityAction[] { newAction };
		}

		/// <summary>
		/// Only the new action does anything, and both paths return null. The group must sit under
		/// a FunctionEntity, because the new list is defined on that function's persistent object
		/// through the document's DoOperation.
		/// </summary>
		public override EntityActionExecuteResult ExecuteAction(EntityAction action, Entity item)
		{
			Document doc = RootEntity.Document;
            
            if (action == newAction)
			{
                FunctionEntity functionEntity = GetAncestor<FunctionEntity>();
                Operation operation = new DefineObjectOperation<WorkingList>(functionEntity.PersistentObject, this);
				doc.DoOperation(operation);
				return null;
			}

			return null;
		}

        /// <summary>
        /// Static, so every group compares against the same instance in ExecuteAction.
        /// </summary>
        private static readonly EntityAction newAction = new EntityAction(Daltavo.VisualStudio.Localizable.Resources.ModelEditorNewListParam, Resources.NewItem);
	}
}
