/*
 * Shows a table or a view as a deletable node and expands it in two steps. Without filters, it
 * returns group nodes: relationships and columns for a table, columns only for a view. With
 * filters, the first filter tells which of those group instances is being expanded, and its
 * members are produced. Views also get an action that opens their base table's properties, and
 * their columns come from that base table.
 */
using System.Collections.Generic;
using System.IO;
using Daltavo.VisualStudio.ComponentModel.PersistentObjects;
using Daltavo.VisualStudio.Localizable;
using Daltavo.Util;

namespace Daltavo.VisualStudio.ComponentModel
{
    internal class TableEntity : ItemEntity
    {

        private static readonly EntityAction gotoBaseTableAction = new EntityAction(Resources.ModelEditorViewBaseTableProperties, Resources.File);
        private static readonly EntityAction[] actions1 = new[] { gotoBaseTableAction };
        private static readonly EntityAction[] actions2 = new EntityAction[] { };

        /// <summary>
        /// GenerateChildren tests AsTable and treats every other wrapped object as a View.
        /// </summary>
        private Table AsTable
        {
            get { return PersistentObject as Table; }
        }

        private View AsView
        {
            get { return PersistentObject as View; }
        }

        /// <summary>
        /// These group nodes are created once per entity. GenerateChildren matches filters[0]
        /// against them by reference, so the same instances must be handed out at the top level and
        /// come back as the filter.
        /// </summary>
        private readonly GroupEntity relationshipEntity = new GroupEntity(Resources.DispRelationships, "RELATIONSHIPS", Resources.Relationship, 2);
        private readonly GroupEntity tableColumnGroupEntity = new GroupEntity(Resources.DispColumns, "COLUMNS", Resources.Field, 1, false);
        /// <summary>
        /// The view's column group is a separate instance built with an extra true argument, not
        /// the table's column group.
        /// </summary>
        private readonly GroupEntity viewColumnGroupEntity = new GroupEntity(Resources.DispColumns, "COLUMNS", Resources.Field, 1, false, true);

        public TableEntity(PersistentObject obj)
            : base(obj, ItemEntityOptions.AllowDelete)
        {
        }

        protected override ICollection<Entity> GenerateChildren(Entity[] filters)
        {
            var entities = new List<Entity>();

            if (AsTable != null)
            {
                if (filters == null)
                {
                    // everything should be toplevel
                    entities.Add(this.relationshipEntity);
                    entities.Add(this.tableColumnGroupEntity);
                }
                else
                {
                    // A first filter that matches neither group yields an empty list.
                    if (filters[0] == this.tableColumnGroupEntity)
                    {
                        foreach (var column in AsTable.Columns)
                        {
                            // Table columns get null for both extra arguments, whereas view
                            // columns below receive this entity's Key and the view.
                            Entity columnEntity = new ColumnEntity(column, null, null);
                            entities.Add(columnEntity);
                        }
                    }
                    else if (filters[0] == this.relationshipEntity)
                    {
                        foreach (var relationship in AsTable.Relationships)
                        {
                            // Each relationship becomes a RelationshipEntity, which in turn
                            // expands into the columns of its associated table.
                            Entity relationshipEntity = new RelationshipEntity(relationship);
                            entities.Add(relationshipEntity);
                        }
                    }
                }

            }
            else
            {
                // A view's columns are read from its base table.
                var table = AsView.BaseTable;

                if (filters == null)
                {
                    // everything should be toplevel
                    entities.Add(viewColumnGroupEntity);
                }
                else
                {
                    if (filters[0] == this.viewColumnGroupEntity)
                    {
                        foreach (var column in table.Columns)
                        {
                            Entity columnEntity = new ColumnEntity(column, this.Key, AsView);
                            entities.Add(columnEntity);
                        }
                    }
                }
            }

            return entities;
        }

        /// <summary>
        /// Views get the go-to-base-table action combined with the base class actions; tables get
        /// an empty array, so only the base actions remain.
        /// </summary>
        public override IEnumerable<EntityAction> GetActions()
        {
            EntityAction[] actions;

            if (AsView != null)
            {
                actions = actions1;
            }
            else
            {
                actions = actions2;
            }

            return Utility.Append(actions, base.GetActions());
        }

        /// <summary>
        /// The action is applied to the item passed in: only a TableEntity wrapping a View opens
        /// its base table's properties, through the editor found in that item's container. Other
        /// items do nothing and give null; other actions go to the base implementation.
        /// </summary>
        public override EntityActionExecuteResult ExecuteAction(EntityAction action, Entity item)
        {
            EntityActionExecuteResult result = null;

            if (action == gotoBaseTableAction)
            {
                TableEntity entity = item as TableEntity;
                if (entity != null)
                {
                    View objectEnt = entity.AsView;
                    if (objectEnt != null)
                    {
                        IEntityPresentation presentation = entity.Container;
                        TableBase targetObj = objectEnt.BaseTable;

                        //  Ensure this is a ComponentModelEditor
                        ComponentModelEditor editor = presentation.GetData() as ComponentModelEditor;
                        if (editor != null)
                        {
                            editor.ShowObjectProperties(targetObj);
                        }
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
