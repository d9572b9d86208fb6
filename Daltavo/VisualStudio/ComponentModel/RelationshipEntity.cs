/*
 * Shows one relationship as a deletable node that expands into the columns of its associated
 * table, and adds an action that opens that table's properties. A view is resolved through its
 * BaseTable, so its columns are those of the base table. The associated table or view itself is
 * still passed to each ColumnEntity.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Daltavo.VisualStudio.ComponentModel.PersistentObjects;
using Daltavo.VisualStudio.Localizable;
using Daltavo.Util;

namespace Daltavo.VisualStudio.ComponentModel
{
    internal class RelationshipEntity : ItemEntity
    {
        private static readonly EntityAction gotoAssociatedTableAction = new EntityAction(Resources.ModelEditorViewRelationAssocTableProperties, Resources.File);

        private static readonly EntityAction[] actions = new[] { gotoAssociatedTableAction };

        /// <summary>
        /// Created once per entity and returned on each top-level expansion, so later calls see the
        /// same instance.
        /// </summary>
        private readonly GroupEntity columnGroupEntity = new GroupEntity(Resources.DispColumns, "COLUMNS", Resources.Field, 1, false, true);

        public RelationshipEntity(PersistentObject obj)
            : base(obj, ItemEntityOptions.AllowDelete)
        {
        }

        private Relationship Relationship
        {
            get { return (Relationship)PersistentObject; }
        }

        public override IEnumerable<EntityAction> GetActions()
        {
            // Combines the associated-table action with whatever actions the base class offers.
            return Utility.Append(actions, base.GetActions());
        }

        /// <summary>
        /// Without filters, only the column group is returned. With any filters, every column of
        /// the resolved table becomes a ColumnEntity carrying this entity's Key and the associated
        /// table; the filters' contents are not inspected.
        /// </summary>
        protected override ICollection<Entity> GenerateChildren(Entity[] filters)
        {
            var entities = new List<Entity>();
            TableBase tableBase = Relationship.AssociatedTable;
            Table table;

            if (tableBase is Table)
            {
                table = (Table)tableBase;
            }
            else
            {
                // Anything that is not a Table is treated as a View here.
                table = (tableBase as View).BaseTable;
            }

            if (filters == null)
            {
                // everything should be toplevel
                entities.Add(columnGroupEntity);
            }
            else
            {
                foreach (var column in table.Columns)
                {
                    Entity columnEntity = new ColumnEntity(column, Key, tableBase);
                    entities.Add(columnEntity);
                }
            }

            return entities;
        }

        public override EntityActionExecuteResult ExecuteAction(EntityAction action, Entity item)
        {
            EntityActionExecuteResult result = null;

            // The action is applied to the item passed in, which must itself be a
            // RelationshipEntity; other items are ignored, and null is returned. Other actions go
            // to the base implementation.
            if (action == gotoAssociatedTableAction)
            {
                RelationshipEntity entity = item as RelationshipEntity;
                if (entity != null)
                {
                    Relationship objectEnt = entity.Relationship;
                    IEntityPresentation presentation = entity.Container;
                    TableBase targetObj = objectEnt.AssociatedTable;

                    //  Ensure this is a ComponentModelEditor
                    ComponentModelEditor editor = presentation.GetData() as ComponentModelEditor;
                    if (editor != null)
                    {
                        editor.ShowObjectProperties(targetObj);
                    }
                }
            }
            else
            {
                result = base.ExecuteAction(action, item);
            }

            return result;
        }

    }
}
