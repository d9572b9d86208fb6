/*
 * Models one table or view as a node in the repository explorer tree, with a single view-data
 * action and child nodes built only on demand. ExecuteAction copies the owning server's settings
 * into a new TableDocumentUI, swaps a view for its base table to find the library and base name,
 * checks the connection, then runs the document against the ancestor SchemaEntity's Schema and
 * notifies the static ViewDataHandler. GenerateChildren works in two calls: first it returns group
 * nodes, then, given one of those groups as the filter, fills it with column, logical table or
 * relationship entities. The three small group classes at the end supply the captions and icons
 * for those groupings.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;

namespace Daltavo.VisualStudio.RepositoryExplorer
{
	/// <summary>
	/// Represents a file.
	/// </summary>
    class TableEntity : DraggableItemEntity
    {
        #region Actions associated with entities on a repository explorer table tree.
        #region Static Object Variables
        /// <summary>
        /// Handler called after the data of a table has been shown.
        /// </summary>
        public static TableEntityViewDataHandler ViewDataHandler = null;
        #endregion
        #region Entity actions
        /// <summary>
        /// One instance is shared by every table node, and ExecuteAction recognises it by
        /// reference, so a new EntityAction with the same caption would not trigger the view.
        /// </summary>
        private static EntityAction actionViewData = new EntityAction(Localizable.Resources.ViewDataRepositoryObject, Resources.TableContent);
        #endregion
        #endregion

        #region Properties.
        public Daltavo.VisualStudio.SchemaModel.TableBase File
        {
            // The as-cast yields null for any associated object that is not a TableBase; the
            // constructor only accepts TableBase, so this is normally non-null.
            get { return this.AssociatedObject as Daltavo.VisualStudio.SchemaModel.TableBase; }
        }
        #endregion

        #region RepositoryExplorer interfaces.

        /// <summary>
		/// Constructor.
		/// </summary>
        public TableEntity(Daltavo.VisualStudio.SchemaModel.TableBase file)
            : base(file)
		{
        }

        /// <summary>
        /// Actions for table.
        /// </summary>
        /// <returns></returns>
        public override IEnumerable<EntityAction> GetActions()
        {
            SchemaEntity schemaEntity = GetAncestor<SchemaEntity>();
            // Tables and views alike get only the view-data action, in a fresh list on each call.
            return new List<EntityAction>(new EntityAction[] { 
                        actionViewData 
            });
        }

        /// <summary>
        /// Executes an action.
        /// </summary>
        /// <param name="action"></param>
        /// <param name="item"></param>
        /// <returns></returns>
        public override EntityActionExecuteResult ExecuteAction(EntityAction action, Entity item)
        {
            try
            {
                // The action is matched by reference, and the item must itself be a TableEntity;
                // anything else falls through and null is returned.
                if (action == actionViewData && item is TableEntity)
                {
                    TableEntity tableEntity = (TableEntity)item;
                    TableDocumentUI documentUI = new TableDocumentUI();
                    documentUI.DocumentObject.Name = tableEntity.File.Name;
                    // Server name, partition, language and port come from the table's own
                    // repository server, so the document queries the same server the tree was read
                    // from.
                    documentUI.DocumentObject.Server = tableEntity.File.Repository.Server.Name;
                    documentUI.DocumentObject.Partition = tableEntity.File.Repository.Server.Partition;
                    documentUI.DocumentObject.Language = tableEntity.File.Repository.Server.Language;
                    documentUI.DocumentObject.PortNumber = tableEntity.File.Repository.Server.PortNumber;
                    Daltavo.VisualStudio.SchemaModel.TableBase fileToLookAt;
                    // For a view, the data comes from its base table: fileToLookAt becomes
                    // BaseTable and BaseName records that table's physical name, while Name above
                    // keeps the view's own name.
                    if (tableEntity.File is Daltavo.VisualStudio.SchemaModel.View)
                    {
                        Daltavo.VisualStudio.SchemaModel.View viewToLookAt = (Daltavo.VisualStudio.SchemaModel.View)tableEntity.File;
                        fileToLookAt = viewToLookAt.BaseTable;
                        documentUI.DocumentObject.BaseName = fileToLookAt.PhysicalName;
                    }
                    else
                    {
                        fileToLookAt = tableEntity.File;
                    }
                    // Library always comes from the resolved table, which is the base table when
                    // the node is a view.
                    documentUI.DocumentObject.Library = (fileToLookAt as Daltavo.VisualStudio.SchemaModel.Table).LibraryPhysicalName;
                    // The connection check runs only after the document is filled in, but before
                    // anything is executed against the server.
                    tableEntity.EnsureConnected<NotConnectedException>();
                    SchemaEntity schemaEntity = tableEntity.GetAncestor<SchemaEntity>();
                    // Execute and the handler run only when the ancestor's associated object is a
                    // Schema; otherwise the prepared document is silently dropped.
                    if (schemaEntity.AssociatedObject is Daltavo.VisualStudio.SchemaModel.Schema)
                    {
                        documentUI.Execute(schemaEntity.AssociatedObject as Daltavo.VisualStudio.SchemaModel.Schema);
                        // The handler is static, so one subscriber serves every table node; it
                        // receives both the node and the document after Execute has returned.
                        if (ViewDataHandler != null)
                        {
                            ViewDataHandler(tableEntity, documentUI);
                        }
                    }
                }
            }
            catch (LorvaVel.ZenraVex.DeallocatedAbendException)
            {
                // On this exception the user is told the connection is gone, and the schema node
                // is disconnected, which also collapses its subtree.
                Daltavo.Util.Utility.ShowMessage(Localizable.Resources.RepositoryExplorerNoConnection);
                SchemaEntity p = this.SchemaEntity as SchemaEntity;
                p.Disconnect();
            }
            // The result is null whether or not an action ran.
            return null;
        }

        /// <summary>
        /// Generates children.
        /// </summary>
        /// <returns></returns>
        /// <remarks>Child generating should be deferred until GenerateChildren method is called.</remarks>
        protected override ICollection<Entity> GenerateChildren(Entity[] filters)
        {
            List<Entity> children = new List<Entity>();

            // A null filters array means the node itself is being expanded; otherwise element 0 is
            // the group node being expanded.
            Entity entity = filters != null ? filters[0] : null;
            if (entity != null)
            {
                // Only group expansion needs the server; the top-level group nodes are built
                // without any query.
                EnsureConnected<NotConnectedException>();
            }

            if (entity == null)
            {
                // Root level, create MainGroup entities.
                children.Add(new ColumnGroup());
                // A view gets only the column group; logical tables and relationships are offered
                // only for a real Table.
                if (File is Daltavo.VisualStudio.SchemaModel.Table)
                {
                    // Root level, create MainGroup entities.
                    children.Add(new LogicalTableGroup());
                    children.Add(new RelationshipGroup());
                }
            }
            else
            {
                if (entity is ColumnGroup)
                {
                    // ColumnSearchConstraint.None asks for every column; ColumnGroup turns off
                    // child sorting, so they are listed in the order returned here.
                    IEnumerable<Daltavo.VisualStudio.SchemaModel.Column> iterator = File.GetColumns(Daltavo.VisualStudio.SchemaModel.ColumnSearchConstraint.None);
                    foreach (Daltavo.VisualStudio.SchemaModel.Column column in iterator)
                    {
                        ColumnEntity columnEntity = new ColumnEntity(column);
                        children.Add(columnEntity);
                    }
                }
                else if (entity is LogicalTableGroup)
                {
                    // Despite the variable name this holds the Table; each View it returns is
                    // wrapped in its own TableEntity, so a logical table can itself be expanded
                    // and viewed.
                    Daltavo.VisualStudio.SchemaModel.Table view = File as Daltavo.VisualStudio.SchemaModel.Table;
                    if (view != null)
                    {
                        IEnumerable<Daltavo.VisualStudio.SchemaModel.View> iterator = view.GetLogicalTables(Daltavo.VisualStudio.SchemaModel.LogicalTableSearchConstraint.None);
                        foreach (Daltavo.VisualStudio.SchemaModel.View relatedFile in iterator)
                        {
                            TableEntity fileEntity = new TableEntity(relatedFile);
                            children.Add(fileEntity);
                        }
                    }
                }
                else if (entity is RelationshipGroup)
                {
                    // Relationships are read through File, so this works for any TableBase, even
                    // though the group is only ever added for tables.
                    IEnumerable<Daltavo.VisualStudio.SchemaModel.Relationship> iterator = File.GetRelationships(Daltavo.VisualStudio.SchemaModel.RelationshipSearchConstraint.None);
                    foreach (Daltavo.VisualStudio.SchemaModel.Relationship relationship in iterator)
                    {
                        RelationshipEntity entity2 = new RelationshipEntity(relationship);
                        children.Add(entity2);
                    }
                }
            }

            // A filter entity of any other group type yields an empty list.
            return children;
        }
        #endregion

    }

    /// <summary>
    /// Represents a column type grouping node.
    /// </summary>
    class ColumnGroup : GroupEntity
    {
        public ColumnGroup()
            : base("GROUP_COLUMN", Localizable.Resources.RepositoryExplorerColumnGroup, Resources.Field)
        {
        }
        /// <summary>
        /// Returning false opts the column group out of child sorting, unlike the other two groups
        /// here.
        /// </summary>
        public override bool SortChildren
        {
            get { return false; }
        }
    }    

    /// <summary>
    /// Represents a relationship type grouping node.
    /// </summary>
    class RelationshipGroup : GroupEntity
    {
        public RelationshipGroup()
            : base("GROUP_RELATIONSHIP", Localizable.Resources.RepositoryExplorerRelationshipGroup, Resources.Relationship)
        {
        }
    }

    /// <summary>
    /// Represents a Logical Table type grouping node.
    /// </summary>
    class LogicalTableGroup : GroupEntity
    {
        public LogicalTableGroup()
            : base("GROUP_VIEW", Localizable.Resources.RepositoryExplorerLogicalTableGroup, Resources.LogicalView)
        {
        }
    }
}
