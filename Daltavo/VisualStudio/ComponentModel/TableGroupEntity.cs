/*
 * Provides a tree node that groups persistent objects, building one TableEntity child for each
 * object in its collection. A flag chooses between the logical view and the plain file image, and
 * between the drag hints returned as its actions.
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
	internal class TableGroupEntity : GroupEntity
	{
        private readonly PersistentObjectCollection objects;
        /// <summary>
        /// Chooses both the node image and the hint list that GetActions returns.
        /// </summary>
        private readonly bool isLogicalView;

		#region Entity Overrides

        public override System.Drawing.Image Image
        {
            get { return isLogicalView ? Resources.LogicalView : Resources.File; }
        }

		public override bool IsKeyUnique
		{
			get { return true; }
		}

		#endregion Entity Overrides

        public TableGroupEntity(PersistentObjectCollection objects, string text, string key, int order, bool isLogicalView)
            : base(text, key, order)
		{
            this.objects = objects;
            this.isLogicalView = isLogicalView;
		}

		/// <summary>
		/// Builds a fresh TableEntity for each object on every call; filters are not applied here.
		/// </summary>
		protected override ICollection<Entity> GenerateChildren(Entity[] filters)
		{
            List<Entity> res = new List<Entity>();

			foreach (PersistentObject obj in objects)
			{
				TableEntity entity = new TableEntity(obj);
				res.Add(entity);
			}

			return res;
		}

		public override IEnumerable<EntityAction> GetActions()
		{
			// The logical view hints at dragging a view, the other at dragging a table.
			return isLogicalView ? actions2 : actions1;
		}

        private static EntityHint[] actions1 = new EntityHint[] { Daltavo.VisualStudio.Localizable.Resources.HintDragTable };
        private static EntityHint[] actions2 = new EntityHint[] { Daltavo.VisualStudio.Localizable.Resources.HintDragView };
	}
}
