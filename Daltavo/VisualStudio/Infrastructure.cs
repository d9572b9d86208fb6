using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using LorvaVel;
using System.Security;
using System.Security.Principal;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using Daltavo.Util;
using Utility = Daltavo.Util.Utility;

namespace Daltavo.VisualStudio
{
    #region Entity Tree View Presentation

    /// <summary> 
    /// Handles the presentation of entities in a tree view. 
    /// This class coordinates the progressive population and the 
    /// the context menu support, as well as events from the tree 
    /// view, such as node expansion, right-click selections, etc.
    /// </summary>
    internal class EntityTreeViewPresentation : IDisposable, IEntityPresentation
    {
        /// <summary>
        /// treeView object fired when current entity updated.
        /// </summary>
        public event EventHandler CurrentEntityChanged;
        
        /// <summary> 
        /// The refresh entity event handler. 
        /// </summary>
        public event EntityPresentation.RefreshEntityEventHandler RefreshEntity;

        /// <summary>
        /// The tree view to presentation
        /// </summary>
        readonly TreeView treeView;
        /// <summary>
        /// The tool strip button
        /// </summary>
        readonly ToolStrip toolStrip;
        /// <summary>
        /// The context menu strip
        /// </summary>
        readonly ContextMenuStrip contextMenuStrip = new ContextMenuStrip();
        /// <summary>
        /// Dictionary of entities
        /// </summary>
        readonly Dictionary<string, Entity> entityDict = new Dictionary<string, Entity>();

        /// <summary>
        /// The hide action strip when empty
        /// </summary>
        bool hideActionStripWhenEmpty = true;
        /// <summary>
        /// The tree view update count
        /// </summary>
        int treeViewUpdateCount;
        /// <summary>
        /// The tree view disable events count
        /// </summary>
        int treeViewDisableEventsCount;
        /// <summary>
        /// The data
        /// </summary>
        object data;
        /// <summary>
        /// Reference count to allow reentrance into BeginUpdate()/EndUpdate() - needed for right-click-select interplay with the standard editor.
        /// </summary>
        int updateRefCount;

        /// <summary> 
        /// Initializes a new instance of the <see cref="EntityTreeViewPresentation"/> class. 
        /// </summary>
        /// <param name="treeView">
        /// The tree view.
        /// </param>
        /// <param name="actionStrip">
        /// The action Strip.
        /// </param>
        public EntityTreeViewPresentation(TreeView treeView, ToolStrip actionStrip)
            : this(treeView, actionStrip, true)
        {
        }

        /// <summary> 
        /// Initializes a new instance of the <see cref="EntityTreeViewPresentation"/> class. 
        /// </summary>
        /// <param name="treeView">
        /// The tree view.
        /// </param>
        /// <param name="actionStrip">
        /// The action Strip.
        /// </param>
        /// <param name="showNodeImages">
        /// The show node images.
        /// </param>
        public EntityTreeViewPresentation(TreeView treeView, ToolStrip actionStrip, bool showNodeImages)
        {
            this.treeView = treeView;
            this.toolStrip = actionStrip;
            if (showNodeImages)
                this.treeView.ImageList = ResourceImageList.Instance;
            this.treeView.LabelEdit = false;
            this.treeView.AfterExpand += new TreeViewEventHandler(TreeViewAfterExpand);
            this.treeView.ContextMenuStrip = contextMenuStrip;
            this.treeView.MouseDown += new MouseEventHandler(TreeViewMouseDown);
            this.treeView.KeyDown += new KeyEventHandler(this.TreeViewKeyDown);
            this.treeView.ItemDrag += new ItemDragEventHandler(TreeViewItemDrag);
            this.treeView.AfterSelect += new TreeViewEventHandler(TreeViewAfterSelect);
            if (toolStrip != null)
                toolStrip.ItemClicked += new ToolStripItemClickedEventHandler(ContextMenuStripItemClicked);

            contextMenuStrip.Opening += new System.ComponentModel.CancelEventHandler(this.ContextMenuStripOpening);
            contextMenuStrip.ItemClicked += new ToolStripItemClickedEventHandler(ContextMenuStripItemClicked);

            RefreshToolStrip();
        }

        /// <summary>
        /// Gets or sets a value indicating whether hide action strip when empty.
        /// </summary>
        /// <value>
        /// The hide action strip when empty.
        /// </value>
        public bool HideActionStripWhenEmpty
        {
            get
            {
                return hideActionStripWhenEmpty;
            }
            set
            {
                hideActionStripWhenEmpty = value;
            }
        }

        /// <summary>
        /// Gets the entity.
        /// </summary>
        /// <param name="key">
        /// The key.
        /// </param>
        /// <returns>
        /// entity from the dictionary.
        /// </returns>
        public Entity GetEntity(string key)
        {
            Entity entity;
            if (!entityDict.TryGetValue(key, out entity))
                entity = null;
            return entity;
        }
        public ICollection<Entity> GetEntities(Predicate<Entity> match)
        {
            // Get all entities in our cache that match the given predicate, which is an Entity
            // guard method (see the Entity class).
            if (match == null)
                return entityDict.Values;
            else
            {
                // Hmmm... surprised that .NET 2.0 doesn't have support for this type of filtering
                // upfront.
                List<Entity> entities = new List<Entity>();
                foreach (Entity entity in entityDict.Values)
                {
                    if (match(entity))
                        entities.Add(entity);
                }
                return entities;
            }
        }

        /// <summary>
        /// treeview object selection changed.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void TreeViewAfterSelect(object sender, TreeViewEventArgs e)
        {
            // The toolbar is refreshed even while events are suppressed, so it always tracks the
            // current selection; only the CurrentEntityChanged notification is skipped.
            if (treeViewDisableEventsCount <= 0)
            {
                if (CurrentEntityChanged != null)
                {
                    CurrentEntityChanged(this, EventArgs.Empty);
                }
            }
            RefreshToolStrip();
        }

        /// <summary>
        /// Refreshs the tool strip.
        /// </summary>
        private void RefreshToolStrip()
        {
            if (toolStrip != null)
            {
                // Hide all the buttons.
                foreach (ToolStripItem item in toolStrip.Items)
                {
                    item.Visible = false;
                }
                // With no selection the root node's actions are shown; with an empty tree both are
                // null and the strip ends up with no visible buttons.
                TreeNode sn = CurrentNode ?? RootNode;
                Entity entity = GetEntity(sn);
                int toolIndex = 0;
                int k = 0;
                if (entity != null)
                {
                    foreach (EntityAction action in entity.GetActions())
                    {
                        ToolStripButton item;
                        // Buttons are reused in order starting after the last one taken, so each
                        // action claims the next ToolStripButton and new buttons are appended only
                        // when none remain. Non-button items on the strip are skipped and stay
                        // hidden.
                        FindFreeItem<ToolStripButton>(toolIndex, out item, out toolIndex);
                        item.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
                        item.Image = action.Image;
                        item.Text = action.Text;
                        item.Visible = true;
                        item.Tag = new EntityTreeViewPresentation.ActionItemData(entity, action, sn);
                        k++;
                    }
                }
                // k counts the buttons shown for this entity, so when hiding is on, a strip with
                // no actions disappears entirely.
                if (HideActionStripWhenEmpty)
                    toolStrip.Visible = k > 0;
                else
                    toolStrip.Visible = true;
            }
        }

        /// <summary>
        /// Finds the free.
        /// </summary>
        /// <param name="startIndex">
        /// The start Index.
        /// </param>
        /// <param name="item">
        /// The item.
        /// </param>
        /// <param name="nextIndex">
        /// The next Index.
        /// </param>
        /// <typeparam name="T">
        /// Windows Tool Strip Item.
        /// </typeparam>
        private void FindFreeItem<T>(int startIndex, out T item, out int nextIndex) where T : ToolStripItem, new()
        {
            item = null;
            nextIndex = 0;
            // Find the next free button.
            for (int i = startIndex; i < toolStrip.Items.Count; i++)
            {
                // The search starts at startIndex so a button already claimed in the current
                // refresh is never handed out twice.
                if (toolStrip.Items[i] is T)
                {
                    item = (T)toolStrip.Items[i];
                    item.Visible = true;
                    nextIndex = i + 1;
                    break;
                }
            }

            // Create a new button if required.
            if (item == null)
            {
                item = new T();
                toolStrip.Items.Add(item);
                // The new item is appended last, so the next search starts past the end and
                // creates another one.
                nextIndex = toolStrip.Items.Count;
            }
        }

        /// <summary> 
        /// Disposes the presentation. 
        /// </summary>
        public void Dispose()
        {
            // Entities are disposed depth-first, children before parents. The tree view is
            // disposed here as well, although it was supplied by the caller.
            foreach (TreeNode entityNode in treeView.Nodes)
                DisposeEntity(entityNode);
            treeView.Dispose();
            contextMenuStrip.Dispose();
        }

        /// <summary>
        /// Refresh view
        /// </summary>
        public void Refresh()
        {
            if (treeView.Nodes.Count > 0)
            {
                Entity entity = GetEntity(treeView.Nodes[0]);
                if (entity != null)
                    entity.Refresh(EntityRefreshBehaviour.Self | EntityRefreshBehaviour.AllSubEntities);
            }
        }

        /// <summary>
        /// Dispose materialised entities. 
        /// </summary>
        /// <param name="entityNode">
        /// The entity node.
        /// </param>
        private void DisposeEntity(TreeNode entityNode)
        {
            foreach (TreeNode node in entityNode.Nodes)
                DisposeEntity(node);
            Entity entity = GetEntity(entityNode);
            if (entity != null)
                ((IDisposable)entity).Dispose();
        }

        /// <summary>
        /// Tree view key down event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="KeyEventArgs"/> instance containing the event data.</param>
        private void TreeViewKeyDown(object sender, KeyEventArgs e)
        {
            EntityAction itemMatched = null;
            Entity entity = null;
            TreeNode node = treeView.SelectedNode;
            if (node != null)
                entity = GetEntity(node);
            if (entity != null)
            {
                IEnumerable<EntityAction> actions = entity.GetActions();
                if (actions != null)
                {
                    foreach (EntityAction action in actions)
                    {
                        // Only the key code is compared, so modifier keys are ignored and the
                        // first action in the entity's list with that key wins. F5 refreshes only
                        // when no action claims it.
                        if (action.ShortcutKeys == e.KeyCode)
                        {
                            itemMatched = action;
                            break;
                        }
                    }
                }
                if (itemMatched != null)
                {
                    ExecuteEntityAction(entity, itemMatched);
                }
                else if (e.KeyCode == Keys.F5)
                {
                    entity.Refresh(
                        EntityRefreshBehaviour.Self
                        | EntityRefreshBehaviour.AllSubEntities
                        | EntityRefreshBehaviour.ReloadUnderlyingData);
                }
            }
        }

        /// <summary>
        /// Handle the invoke refresh event.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <param name="behaviour">The behaviour.</param>
        private void InvokeRefreshEntityEventHandler(Entity entity, EntityRefreshBehaviour behaviour)
        {
            if (RefreshEntity != null)
            {
                EntityPresentation.RefreshEntityEventArgs e = new EntityPresentation.RefreshEntityEventArgs(entity, behaviour);
                RefreshEntity(this, e);
            }
        }

        /// <summary>
        /// Tree View Item Drag.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="ItemDragEventArgs"/> instance containing the event data.</param>
        private void TreeViewItemDrag(object sender, ItemDragEventArgs e)
        {
            TreeNode treeNode = e.Item as TreeNode;
            if (treeNode != null)
            {
                Entity entity = GetEntity(treeNode);
                if (entity != null)
                {
                    EntityDragInfo dragInfo = entity.DragInfo;
                    if (dragInfo != null)
                    {
                        EntityDragContainer container = new EntityDragContainer();
                        container.Add(dragInfo.DraggedItem);
                        treeView.DoDragDrop(container, dragInfo.Effects);
                    }
                }
            }
        }

        /// <summary>
        /// Check yes/no for refresh behaviour.
        /// </summary>
        /// <param name="valueToCheck">The value to check.</param>
        /// <param name="flag">The flag.</param>
        /// <returns><sees langword="yes"/> if value set; otherwise, <seealso langword="no"/>.</returns>
        private bool HasFlag(EntityRefreshBehaviour valueToCheck, EntityRefreshBehaviour flag)
        {
            return ((valueToCheck & flag) != 0);
        }

        /// <summary>
        /// Execute entity action.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="ToolStripItemClickedEventArgs"/> instance containing the event data.</param>
        private void ContextMenuStripItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            if (e.ClickedItem != null)
            {
                // The toolbar also routes clicks here; any clicked item whose tag is not
                // ActionItemData would make this cast throw, so only items built by this class
                // should be placed on the strip.
                EntityTreeViewPresentation.ActionItemData itemData = (EntityTreeViewPresentation.ActionItemData)e.ClickedItem.Tag;
                if (itemData != null)
                {
                    EntityAction action = itemData.Action;
                    Entity entity = itemData.Entity;
                    ExecuteEntityAction(entity, action);
                    // The toolbar is rebuilt after every action, because the action may have
                    // changed the entity's available actions or the selection.
                    RefreshToolStrip();
                }
            }
        }

        /// <summary>
        /// Execute action
        /// </summary>
        /// <param name="entity">
        /// The entity.
        /// </param>
        /// <param name="action">
        /// The action.
        /// </param>
        private void ExecuteEntityAction(Entity entity, EntityAction action)
        {
            try
            {
                // Either the entity or the action runs the action, depending on DelegateExecution.
                // Any exception is shown as a message instead of propagating into the UI event
                // loop.
                if (action.DelegateExecution)
                    entity.ExecuteAction(action, entity);
                else
                    action.Execute(entity);
            }
            catch (Exception e)
            {
                Utility.ShowError(e.Message);
            }
        }

        /// <summary>
        /// Tree view mouse down event
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="MouseEventArgs"/> instance containing the event data.</param>
        private void TreeViewMouseDown(object sender, MouseEventArgs e)
        {
            // Right-clicking normally does not change the selection; selecting the node under the
            // mouse first makes the context menu and toolbar act on the clicked node.
            TreeNode node = treeView.GetNodeAt(e.X, e.Y);
            if (node != null)
                treeView.SelectedNode = node;
        }

        /// <summary>
        /// Context menu strip open
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.ComponentModel.CancelEventArgs"/> instance containing the event data.</param>
        private void ContextMenuStripOpening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Items are copied to a separate list before being disposed, because disposing an item
            // removes it from the collection being enumerated.
            List<ToolStripItem> items = new List<ToolStripItem>();
            foreach (ToolStripItem childItem in contextMenuStrip.Items)
                items.Add(childItem);
            foreach (ToolStripItem childItem in items)
                childItem.Dispose();
            contextMenuStrip.Items.Clear();
            TreeNode node = treeView.SelectedNode;
            if (node != null)
            {
                Entity entity = GetEntity(node);
                if (entity != null)
                {
                    foreach (EntityAction action in entity.GetActions())
                    {
                        ToolStripMenuItem item = new ToolStripMenuItem(action.Text, action.Image);
                        item.Tag = new EntityTreeViewPresentation.ActionItemData(entity, action, node);
                        contextMenuStrip.Items.Add(item);
                    }
                }
            }
            // Opening is cancelled when there are no actions, so no empty menu appears.
            e.Cancel = contextMenuStrip.Items.Count == 0;
        }

        /// <summary>
        /// Return true or false is children retrieved.
        /// </summary>
        /// <param name="parentNode">The parent node.</param>
        /// <returns><sees langword="yes"/> if value set; otherwise, <seealso langword="no"/>.</returns>
        private bool IsChildrenRetrieved(TreeNode parentNode)
        {
            // Terminal entities and nodes without an entity always report false here, even though
            // they have nothing to load.
            bool retrieved = false;
            Entity parentEntity = GetEntity(parentNode);
            if (parentEntity != null && !parentEntity.IsTerminal)
                retrieved = GetDummyNode(parentNode) == null;
            return retrieved;
        }

        /// <summary>
        /// Tree view node expand.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="TreeViewEventArgs"/> instance containing the event data.</param>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void TreeViewAfterExpand(object sender, TreeViewEventArgs e)
        {
            if (treeViewDisableEventsCount <= 0)
            {
                // Repainting before the fetch lets the expansion become visible while children
                // load.
                treeView.Refresh();
                TreeNode sn = e.Node;
                if (sn != null)
                {
                    try
                    {
                        EntityNodeData data = GetData(sn);
                        // Children are fetched only on the first expansion; after the placeholder
                        // is gone, later expansions just show the existing nodes.
                        if (data != null && !IsChildrenRetrieved(sn))
                        {
                            // A false result means the fetch was interrupted; the node is
                            // collapsed so it still shows its placeholder and can be expanded
                            // again to retry.
                            if (!MaterialiseChildrenNodes(sn))
                                sn.Collapse();
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any failure leaves the node collapsed. An interrupted fetch is expected
                        // and shown silently; every other exception is reported to the user by
                        // message.
                        sn.Collapse();
                        if (!(ex is Entity.GetChildrenInterruptedException))
                            Utility.ShowError(ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the dummy node.
        /// </summary>
        /// <param name="parentNode">
        /// The parent node.
        /// </param>
        /// <returns>
        /// The dummy node.
        /// </returns>
        private TreeNode GetDummyNode(TreeNode parentNode)
        {
            TreeNode retVal = null;
            // The placeholder is recognised purely by shape: exactly one child that carries no
            // entity data. A parent whose only real child lacks data would be mistaken for
            // unloaded.
            if (parentNode.Nodes.Count == 1 && GetData(parentNode.Nodes[0]) == null)
                retVal = parentNode.Nodes[0];
            return retVal;
        }

        /// <summary>
        /// Gets the node comparison.
        /// </summary>
        /// <param name="virtualSort">
        /// The virtual Sort.
        /// </param>
        /// <returns>
        /// Comparision of node type.
        /// </returns>
        private static Comparison<TreeNode> GetNodeComparison(bool virtualSort)
        {
            return virtualSort ? VirtualSortNodeComparisonDelegate : new Comparison<TreeNode>(StandardNodeComparisonDelegate);
        }

        /// <summary>
        /// Standard node comparison delegate.
        /// </summary>
        /// <param name="n1">
        /// The node 1.
        /// </param>
        /// <param name="n2">
        /// The node 2.
        /// </param>
        /// <returns>
        /// value of integer type.
        /// </returns>
        private static int StandardNodeComparisonDelegate(TreeNode n1, TreeNode n2)
        {
            int cmp = 0;
            Entity e1 = GetEntity(n1);
            Entity e2 = GetEntity(n2);
            if (e1 != null && e2 != null)
                cmp = e1.Order - e2.Order;
            if (cmp == 0)
                cmp = string.Compare(n1.Text, n2.Text, StringComparison.InvariantCultureIgnoreCase);
            return cmp;
        }

        /// <summary>
        /// Virtual sort node comparison delegate.
        /// </summary>
        /// <param name="n1">
        /// The n1.
        /// </param>
        /// <param name="n2">
        /// The n2.
        /// </param>
        /// <returns>
        /// comparision of node type.
        /// </returns>
        private static int VirtualSortNodeComparisonDelegate(TreeNode n1, TreeNode n2)
        {
            int cmp = 0;
            Entity e1 = GetEntity(n1);
            Entity e2 = GetEntity(n2);
            if (e1 != null && e2 != null)
                cmp = e1.InitialIndex - e2.InitialIndex;
            return cmp;
        }

        /// <summary>
        /// Sorts the nodes.
        /// </summary>
        /// <param name="nodes">
        /// The nodes.
        /// </param>
        /// <param name="virtualSort">
        /// The virtual Sort.
        /// </param>
        private void SortNodes(List<TreeNode> nodes, bool virtualSort)
        {
            Comparison<TreeNode> comparisonDelegate = GetNodeComparison(virtualSort);
            nodes.Sort(comparisonDelegate);
        }

        /// <summary>
        /// Materialize children nodes of a given parent node.
        /// </summary>
        /// <param name="parentNode">
        /// The parent node.
        /// </param>
        /// <returns>
        /// The materialize children nodes.
        /// </returns>
        private bool MaterialiseChildrenNodes(TreeNode parentNode)
        {
            Entity parentEntity = GetEntity(parentNode);
            // The placeholder is located before new children are added, because once real children
            // exist GetDummyNode no longer recognises it.
            TreeNode dummyNode = GetDummyNode(parentNode);
            BeginTreeViewUpdate();
            try
            {
                List<TreeNode> nodes = new List<TreeNode>();
                // Children are collected and sorted in a separate list before touching the tree,
                // so an interrupted fetch adds nothing and the placeholder stays in place.
                foreach (Entity entity in parentEntity.GetChildren())
                {
                    TreeNode node = CreateNode(entity);
                    nodes.Add(node);
                }
                if (parentEntity.SortChildren)
                    SortNodes(nodes, false);
                foreach (TreeNode node in nodes)
                    parentNode.Nodes.Add(node);
                if (dummyNode != null)
                    dummyNode.Remove();
                return true;
            }
            catch (Entity.GetChildrenInterruptedException)
            {
                // Returning false rather than rethrowing lets callers collapse the node; any other
                // exception still propagates to them.
                return false;
            }
            finally
            {
                EndTreeViewUpdate();
            }
        }

        /// <summary>
        /// Begins the tree view update.
        /// </summary>
        private void BeginTreeViewUpdate()
        {
            if (treeViewUpdateCount == 0)
                treeView.BeginUpdate();
            treeViewUpdateCount++;
        }

        /// <summary>
        /// Disable the events
        /// </summary>
        private void DisableEvents()
        {
            treeViewDisableEventsCount++;
        }

        /// <summary>
        /// Enable the events
        /// </summary>
        private void EnableEvents()
        {
            treeViewDisableEventsCount--;
        }

        /// <summary>
        /// Ends the tree view update.
        /// </summary>
        private void EndTreeViewUpdate()
        {
            treeViewUpdateCount--;
            if (treeViewUpdateCount <= 0)
            {
                // The count is clamped at zero so an extra EndTreeViewUpdate cannot leave it
                // negative and suppress the next BeginUpdate.
                treeViewUpdateCount = 0;
                treeView.EndUpdate();
            }
        }

        /// <summary>
        /// Present
        /// </summary>
        /// <param name="root">
        /// The root.
        /// </param>
        public void Present(Entity root)
        {
            // Old associations are removed before the tree is cleared, so entities from the
            // previous hierarchy leave the dictionary and drop their peers before the new root
            // registers its keys.
            foreach (TreeNode node in treeView.Nodes)
            {
                RemoveEntityAssociations(node, true);
            }
            TreeNode rootNode = CreateNode(root);
            treeView.Nodes.Clear();
            treeView.Nodes.Add(rootNode);
            RefreshToolStrip();
        }

        /// <summary>
        /// Gets selected current node.
        /// </summary>
        public TreeNode CurrentNode
        {
            [DebuggerStepThrough]
            get { return treeView.SelectedNode; }
        }

        /// <summary>
        /// Gets current entity.
        /// </summary>
        public Entity CurrentEntity
        {
            [DebuggerStepThrough]
            get { return GetEntity(CurrentNode); }
        }

        /// <summary>
        /// Gets root node.
        /// </summary>
        public TreeNode RootNode
        {
            get
            {
                if (treeView.Nodes.Count > 0)
                    return treeView.Nodes[0];
                else
                    return null;
            }
        }

        /// <summary>
        /// Gets root entity.
        /// </summary>
        public Entity RootEntity
        {
            [DebuggerStepThrough]
            get { return GetEntity(RootNode); }
        }

        /// <summary>
        /// Gets data.
        /// </summary>
        /// <returns>
        /// return the data.
        /// </returns>
        public object GetData()
        {
            return this.data;
        }

        /// <summary>
        /// Sets data.
        /// </summary>
        /// <param name="data">
        /// The data.
        /// </param>
        public void SetData(object data)
        {
            this.data = data;
        }

        /// <summary>
        /// Associate the tree node entity with Entity Node.
        /// </summary>
        /// <param name="entity">
        /// The entity.
        /// </param>
        /// <param name="node">
        /// The node.
        /// </param>
        private void Associate(Entity entity, TreeNode node)
        {
            // Any entity previously attached to this node is detached first, its peer cleared and
            // its key removed from the dictionary, so one node never holds two entities and the
            // dictionary never keeps a stale entry.
            EntityNodeData currentData = GetData(node);
            if (currentData != null)
            {
                currentData.Entity.peer = null;
                if (currentData.Entity.IsKeyUnique)
                    entityDict.Remove(currentData.Entity.Key);
            }
            // The tag is cleared before the new data is built, so during the swap the node reads
            // as having no entity.
            node.Tag = null;

            EntityNodeData newData = null;
            if (entity != null)
            {
                newData = new EntityNodeData(this, entity, node);
                entity.peer = newData;
                // Only entities whose key is unique go into the lookup dictionary. Dictionary.Add
                // throws if that key is already registered, so the same unique key must not be
                // associated with two live nodes at once.
                if (entity.IsKeyUnique)
                    entityDict.Add(entity.Key, entity);
            }
            node.Tag = newData;
        }

        /// <summary>
        /// Remove entity associations
        /// </summary>
        /// <param name="node">
        /// The node.
        /// </param>
        /// <param name="includeSubNodes">
        /// The include Sub Nodes.
        /// </param>
        private void RemoveEntityAssociations(TreeNode node, bool includeSubNodes)
        {
            Associate(null, node);
            if (includeSubNodes)
            {
                foreach (TreeNode childNode in node.Nodes)
                    RemoveEntityAssociations(childNode, true);
            }
        }

        /// <summary>
        /// Create node
        /// </summary>
        /// <param name="entity">
        /// The entity.
        /// </param>
        /// <returns>
        /// The create node.
        /// </returns>
        private TreeNode CreateNode(Entity entity)
        {
            return CreateNode(entity, null);
        }

        /// <summary>
        /// Create new node
        /// </summary>
        /// <param name="entity">
        /// The entity.
        /// </param>
        /// <param name="reuseNode">
        /// The reuse node.
        /// </param>
        /// <returns>
        /// return the node
        /// </returns>
        private TreeNode CreateNode(Entity entity, TreeNode reuseNode)
        {
            TreeNode node;
            if (reuseNode != null)
            {
                // A reused node is stripped of its own and all descendant associations before its
                // children are cleared; otherwise the removed descendants' entities would remain
                // in the dictionary with peers pointing at detached nodes.
                RemoveEntityAssociations(reuseNode, true);
                reuseNode.Nodes.Clear();
                node = reuseNode;
            }
            else
            {
                node = new TreeNode();
            }

            // The entity is attached before children are materialised because
            // MaterialiseChildrenNodes and the later UI refresh read the entity back from the
            // node's tag.
            Associate(entity, node); // We want to track entity deletion.

            try
            {
                // A node is filled in immediately when its entity starts expanded or does not load
                // children on demand, and never when the entity is terminal. Non-terminal entities
                // that wait get a placeholder child instead so the expand glyph still shows.
                bool itemToBeExpanded = (entity.InitialState & EntityInitialState.ShowChildren) != 0;
                // Work out if the node is to have its children materialised.
                bool materialise = itemToBeExpanded || !entity.LoadChildrenOnDemand;
                if (materialise)
                    materialise = !entity.IsTerminal;
                if (materialise)
                {
                    // Get child nodes now.
                    if (MaterialiseChildrenNodes(node))
                    {
                        if (itemToBeExpanded)
                        {
                            // Expanding here would fire AfterExpand; events are disabled so that
                            // handler does not try to fetch the children that were just loaded.
                            DisableEvents();
                            try
                            {
                                node.Expand();
                            }
                            finally
                            {
                                EnableEvents();
                            }
                        }
                    }
                }
                else if (!entity.IsTerminal)
                {
                    // Push a dummy node in just to give the appearance of children to be fetched later.
                    PutDummyNode(node);
                }

                // Refresh UI to reflect node state and info.
                RefreshNodeUI(node, EntityRefreshBehaviour.Self);
                return node;
            }
            catch
            {
                // On any failure the half-built node is detached from its entity, so the
                // dictionary and the entity's peer do not point at a node that was never added to
                // the tree, and the exception is rethrown.
                Associate(null, node);
                throw;
            }
        }

        /// <summary>
        /// Push a dummy node in just to give the appearance of children to be fetched later.
        /// </summary>
        /// <param name="parentNode">
        /// The parent node.
        /// </param>
        private void PutDummyNode(TreeNode parentNode)
        {
            TreeNodeCollection subNodes = parentNode.Nodes;
            TreeNode dummyNode = new TreeNode(Localizable.Resources.TreeLoadingNodeText);
            dummyNode.ImageIndex = ResourceImageList.Instance.GetIndex(Resources.LoadingImage);
            subNodes.Add(dummyNode);
        }

        /// <summary>
        /// Begins the update.
        /// </summary>
        private void BeginUpdate()
        {
            if (updateRefCount == 0)
                treeView.BeginUpdate();
            updateRefCount++;
        }

        /// <summary>
        /// Ends the update.
        /// </summary>
        private void EndUpdate()
        {
            updateRefCount--;
            if (updateRefCount == 0)
                treeView.EndUpdate();
        }

        /// <summary>
        /// Refresh UI to reflect node state and info
        /// </summary>
        /// <param name="rootNode">
        /// The root Node.
        /// </param>
        /// <param name="mode">
        /// The mode.
        /// </param>
        private void RefreshNodeUI(TreeNode rootNode, EntityRefreshBehaviour mode)
        {
            // Uses the reference-counted BeginUpdate/EndUpdate pair, so this method can recurse
            // into child nodes, and be entered from CreateNode, without ending the outer update
            // early.
            BeginUpdate();
            try
            {
                EntityNodeData data = GetData(rootNode);
                if (data != null)
                {
                    Entity rootEntity = data.Entity;
                    if (HasFlag(mode, EntityRefreshBehaviour.Self))
                    {
                        RefreshNodeSelfOnly(rootNode);
                    }
                    // Child refresh only applies once children have been loaded; a node still
                    // showing its loading placeholder is left alone and will fetch on expansion
                    // instead.
                    if (IsChildrenRetrieved(rootNode))
                    {
                        if (HasFlag(mode, EntityRefreshBehaviour.ImmediateSubEntities)
                            || HasFlag(mode, EntityRefreshBehaviour.AllSubEntities))
                        {
                            // Existing children are indexed by entity key so the refresh can tell
                            // which fetched entities already have a node. If two nodes share a
                            // key, the later one wins this lookup.
                            Dictionary<string, TreeNode> originalNodes = new Dictionary<string, TreeNode>();
                            foreach (TreeNode node in rootNode.Nodes)
                            {
                                string key = GetNodeKey(node);
                                if (key != null)
                                    originalNodes[key] = node;
                            }
                            Dictionary<string, Entity> currentEntities = new Dictionary<string, Entity>();
                            foreach (Entity entity in rootEntity.GetChildren())
                            {
                                // If two children report the same key, only the last one is kept,
                                // so at most one node per key survives the refresh.
                                currentEntities[entity.Key] = entity;
                            }

                            // First, remove input nodes that are not meant to exist any more from the tree.
                            for (int index = 0; index < rootNode.Nodes.Count; )
                            {
                                string key = GetNodeKey(rootNode.Nodes[index]);
                                if (key == null || currentEntities.ContainsKey(key))
                                {
                                    index++;
                                }
                                else
                                {
                                    TreeNode redundantNode = rootNode.Nodes[index];
                                    RemoveEntityAssociations(redundantNode, true);
                                    redundantNode.Remove();
                                }
                            }

                            // Second, refresh the nodes.
                            foreach (TreeNode node in rootNode.Nodes)
                            {
                                // This loop visits only nodes that survived the removal pass, so
                                // every non-null key here is present in currentEntities and the
                                // indexer cannot throw for a missing key.
                                string key = GetNodeKey(node);
                                if (key != null)
                                {
                                    Entity entity = currentEntities[key];
                                    // Re-associating moves the node onto the freshly fetched
                                    // entity instance; Associate clears the old entity's peer and
                                    // dictionary entry first, so the key is re-added rather than
                                    // duplicated.
                                    Associate(entity, node);
                                    RefreshNodeSelfOnly(node);
                                    // Recursion passes AllSubEntities only, without Self, because
                                    // RefreshNodeSelfOnly has just updated this child.
                                    if (HasFlag(mode, EntityRefreshBehaviour.AllSubEntities))
                                        RefreshNodeUI(node, EntityRefreshBehaviour.AllSubEntities);
                                }
                            }

                            // Third, add nodes for entities that had not been retrieved so far.
                            if (originalNodes != null && currentEntities != null)
                            {
                                List<TreeNode> nodesToAdd = new List<TreeNode>();
                                foreach (TreeNode node in rootNode.Nodes)
                                    nodesToAdd.Add(node);
                                bool expanded = rootNode.IsExpanded;
                                TreeNode selectedNode = treeView.SelectedNode;
                                // All children are detached and re-added in one batch so that
                                // existing and newly created nodes end up in a single sorted
                                // order. The expanded state and the selection are captured first
                                // because clearing the collection loses both.
                                rootNode.Nodes.Clear();
                                foreach (KeyValuePair<string, Entity> current in currentEntities)
                                {
                                    string key = current.Key;
                                    Entity entity = current.Value;
                                    if (!originalNodes.ContainsKey(key))
                                    {
                                        TreeNode node = CreateNode(entity);
                                        nodesToAdd.Add(node);
                                    }
                                }
                                // The flag is inverted here: when the parent asks for sorted
                                // children the standard order-then-text comparison is used,
                                // otherwise nodes are ordered by each entity's initial index so
                                // that unsorted children keep their retrieval order.
                                SortNodes(nodesToAdd, !rootEntity.SortChildren);
                                // Events are suppressed while nodes are re-added, expanded and
                                // reselected, so AfterExpand does not try to materialise children
                                // and AfterSelect does not raise CurrentEntityChanged for this
                                // internal reshuffle.
                                DisableEvents();
                                try
                                {
                                    rootNode.Nodes.AddRange(nodesToAdd.ToArray());
                                    if (expanded)
                                        rootNode.Expand();
                                    treeView.SelectedNode = selectedNode;
                                }
                                finally
                                {
                                    EnableEvents();
                                }
                            }
                        }
                    }
                }
            }
            finally
            {
                EndUpdate();
            }
        }

        /// <summary>
        /// Refresh self node only
        /// </summary>
        /// <param name="node">
        /// The node.
        /// </param>
        private void RefreshNodeSelfOnly(TreeNode node)
        {
            Entity entity = GetEntity(node);
            if (entity != null)
            {
                int defaultImageIndex = -1;
                if (treeView.ImageList != null)
                {
                    Image defaultImage = null;
                    // The fallback image is taken from the nearest ancestor that defines a default
                    // image for its children.
                    for (Entity e = entity.Parent; e != null && defaultImage == null; e = e.Parent)
                        defaultImage = e.DefaultChildrenImage;
                    if (defaultImage != null)
                        defaultImageIndex = ResourceImageList.Instance.GetIndex(defaultImage);
                }

                // Text is trimmed and a non-empty description is appended in brackets. For
                // example, text "Orders " with description "open" becomes "Orders (open)".
                string text = entity.Text.Trim();
                string description = entity.Description;
                if (description != null)
                {
                    description = description.Trim();
                    if (description.Length > 0)
                        text += " (" + description + ")";
                }
                node.Text = text;
                if (entity.IsGroup)
                {
                    // this is to make similar to registry nodes
                    node.NodeFont = new Font(treeView.Font, FontStyle.Bold);
                    node.Text += "    ";
                }

                if (treeView.ImageList != null)
                {
                    // An entity without its own image uses the inherited default, or -1 when there
                    // is none. The selected image is kept the same as the normal one.
                    node.ImageIndex = entity.Image == null ? defaultImageIndex : ResourceImageList.Instance.GetIndex(entity.Image);
                    node.SelectedImageIndex = node.ImageIndex;
                }
            }
        }

        /// <summary>
        /// Gets node key
        /// </summary>
        /// <param name="node">
        /// The node.
        /// </param>
        /// <returns>
        /// return the node key
        /// </returns>
        private string GetNodeKey(TreeNode node)
        {
            string key = null;
            EntityNodeData data = GetData(node);
            if (data != null)
                key = data.Entity.Key;
            return key;
        }

        /// <summary>
        /// Gets data.
        /// </summary>
        /// <param name="node">
        /// The node.
        /// </param>
        /// <returns>
        /// The entity node data.
        /// </returns>
        private static EntityNodeData GetData(TreeNode node)
        {
            return (EntityNodeData)node.Tag;
        }

        /// <summary>
        /// Gets entity.
        /// </summary>
        /// <param name="node">
        /// The node.
        /// </param>
        /// <returns>
        /// The entity.
        /// </returns>
        private static Entity GetEntity(TreeNode node)
        {
            Entity entity = null;
            if (node != null)
            {
                EntityNodeData data = GetData(node);
                if (data != null)
                    entity = data.Entity;
            }
            return entity;
        }

        /// <summary>
        /// Finds entity by key
        /// </summary>
        /// <param name="uniqueKey">
        /// The unique key.
        /// </param>
        /// <returns>
        /// return the entity
        /// </returns>
        public Entity FindEntity(string uniqueKey)
        {
            return GetEntity(uniqueKey);
        }

        /// <summary>
        /// Finds the entities with tag.
        /// </summary>
        /// <param name="tag">
        /// The tag.
        /// </param>
        /// <returns>
        /// Returns the array of entities.
        /// </returns>
        public Entity[] FindEntitiesWithTag(object tag)
        {
            List<Entity> entities = new List<Entity>();
            foreach (Entity entity in entityDict.Values)
            {
                // Only entities with unique keys are in the dictionary, so entities without one
                // are never found by tag.
                if (entity.Tag != null && entity.Tag.Equals(tag))    
                    entities.Add(entity);
            }
            return entities.ToArray();
        }

        #region Nested Type: ActionItemData

        /// <summary>
        /// Action item data
        /// </summary>
        private class ActionItemData
        {
            /// <summary>
            /// The entity.
            /// </summary>
            private readonly Entity entity;
            /// <summary>
            /// The action.
            /// </summary>
            private readonly EntityAction action;
            /// <summary>
            /// The node.
            /// </summary>
            private readonly TreeNode node;

            /// <summary>
            /// Initializes a new instance of the <see cref="ActionItemData"/> class.
            /// </summary>
            /// <param name="entity">
            /// The entity.
            /// </param>
            /// <param name="action">
            /// The action.
            /// </param>
            /// <param name="node">
            /// The node.
            /// </param>
            public ActionItemData(Entity entity, EntityAction action, TreeNode node)
            {
                this.entity = entity;
                this.action = action;
                this.node = node;
            }

            /// <summary>
            /// Gets entity.
            /// </summary>
            /// <value>
            /// The entity.
            /// </value>
            public Entity Entity
            {
                get { return entity; }
            }

            /// <summary>
            /// Gets action.
            /// </summary>
            /// <value>
            /// The action.
            /// </value>
            public EntityAction Action
            {
                get { return action; }
            }

            /// <summary>
            /// Gets node.
            /// </summary>
            /// <value>
            /// The node.
            /// </value>
            public TreeNode Node
            {
                get { return node; }
            }
        }

        #endregion

        #region Nested Type: EntityNodeData

        /// <summary>
        /// Node data for the entity.
        /// </summary>
        private class EntityNodeData : IEntityPeer
        {
            /// <summary>
            /// The owner.
            /// </summary>
            private readonly EntityTreeViewPresentation owner;
            /// <summary>
            /// The entity.
            /// </summary>
            private readonly Entity entity;
            /// <summary>
            /// The tree view node.
            /// </summary>
            private readonly TreeNode treeNode;

            /// <summary>
            /// Initializes a new instance of the <see cref="EntityNodeData"/> class.
            /// </summary>
            /// <param name="owner">
            /// The owner.
            /// </param>
            /// <param name="entity">
            /// The entity.
            /// </param>
            /// <param name="treeNode">
            /// The tree node.
            /// </param>
            public EntityNodeData(EntityTreeViewPresentation owner, Entity entity, TreeNode treeNode)
            {
                this.owner = owner;
                this.entity = entity;
                this.treeNode = treeNode;
            }

            /// <summary>
            /// Gets container.
            /// </summary>
            /// <value>
            /// The container.
            /// </value>
            public IEntityPresentation Container
            {
                get { return owner; }
            }

            /// <summary>
            /// Gets entity.
            /// </summary>
            /// <value>
            /// The entity.
            /// </value>
            public Entity Entity
            {
                get { return entity; }
            }

            /// <summary>
            /// Gets tree node.
            /// </summary>
            /// <value>
            /// The tree node.
            /// </value>
            public TreeNode TreeNode
            {
                get { return treeNode; }
            }

            /// <summary>
            /// Gets key.
            /// </summary>
            /// <value>
            /// The key.
            /// </value>
            public object Key
            {
                get { return entity.Key; }
            }

            /// <summary>
            /// Activates this instance.
            /// </summary>
            public void Activate()
            {
                if (TreeNode.TreeView != null)
                    TreeNode.TreeView.SelectedNode = TreeNode;
            }

            /// <summary>
            /// Finds the child.
            /// </summary>
            /// <param name="key">
            /// The key.
            /// </param>
            /// <returns>
            /// returns an entity.
            /// </returns>
            public Entity FindChild(string key)
            {
                Entity childEntity = null;
                foreach (TreeNode childNode in TreeNode.Nodes)
                {
                    EntityNodeData data = EntityTreeViewPresentation.GetData(childNode);
                    // All children are scanned and the last match wins if keys repeat.
                    if (data != null && data.Entity.Key == key)
                        childEntity = data.Entity;
                }
                return childEntity;
            }

            /// <summary>
            /// Expands this instance.
            /// </summary>
            public void Expand()
            {
                TreeNode.Expand();
            }

            /// <summary>
            /// Collapses the specified to initial state.
            /// </summary>
            /// <param name="toInitialState">
            /// if set to <c>true</c> [to initial state].
            /// </param>
            public void Collapse(bool toInitialState)
            {
                // The node is only collapsed if the tree view is still alive. Rebuilding to the
                // initial state reuses this same node, so its children are discarded and reloaded
                // according to the entity's initial state.
                if (!TreeNode.TreeView.IsDisposed)
                {
                    TreeNode.Collapse();
                    if (toInitialState)
                        owner.CreateNode(this.Entity, TreeNode);
                }
            }

            /// <summary>
            /// Refreshes the specified behaviour.
            /// </summary>
            /// <param name="behaviour">
            /// The behaviour.
            /// </param>
            public void Refresh(EntityRefreshBehaviour behaviour)
            {
                owner.RefreshNodeUI(TreeNode, behaviour);
                // The node is updated first, then listeners are told, so they see the refreshed
                // tree.
                owner.InvokeRefreshEntityEventHandler(this.Entity, behaviour);
            }

            /// <summary>
            /// Removes this instance.
            /// </summary>
            public void Remove()
            {
                owner.RemoveEntityAssociations(TreeNode, true);
                TreeNode.Remove();
            }

            /// <summary>
            /// Adds the child.
            /// </summary>
            /// <param name="entity">
            /// The entity.
            /// </param>
            public void AddChild(Entity entity)
            {
                // A parent still showing its loading placeholder fetches all its children on
                // first expansion, so no node is added here.
                if (owner.GetDummyNode(TreeNode) != null)
                    return;
                TreeNode node = owner.CreateNode(entity);
                // CreateNode has already associated this entity with the node. Calling Associate
                // again detaches it and adds it back, so the unique key is removed from the
                // dictionary and added again.
                owner.Associate(entity, node);
                TreeNode parentNode = TreeNode;
                int position = -1;
                if (this.Entity.SortChildren)
                {
                    Comparison<TreeNode> comparisonDelegate = GetNodeComparison(false);
                    position = 0;
                    // The insertion point is the first existing child that sorts after the new
                    // node, so equal nodes keep their arrival order.
                    foreach (TreeNode scanNode in parentNode.Nodes)
                    {
                        if (comparisonDelegate(scanNode, node) > 0)
                            break;
                        position++;
                    }
                }
                if (position >= 0 && position < parentNode.Nodes.Count)
                    parentNode.Nodes.Insert(position, node);
                else
                    parentNode.Nodes.Add(node);
            }
        }

        #endregion
    }
    #endregion


    #region Exception Helper

    /// <summary>
    /// Exceptions helper class.
    /// </summary>
    [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1600:ElementsMustBeDocumented", Justification = "The below classes are self explanatory.")]
    internal static class ExceptionHelper
    {
        /// <summary>
        /// Throws the exception.
        /// </summary>
        /// <param name="messages">The messages.</param>
        /// <param name="exceptionType">Type of the exception.</param>
        private static void ThrowException(ICollection<StatusMessage> messages, Type exceptionType)
        {
            Exception exception;
            // A custom exception type must have a public constructor taking the message
            // collection; otherwise Activator throws instead of returning the intended exception.
            if (exceptionType != null)
                exception = (Exception)Activator.CreateInstance(exceptionType, messages);
            else
                exception = new OperationException(messages);
            throw exception;
        }

        public static void ThrowOnFail(Session obj)
        {
            ThrowOnFail(obj, null);
        }

        public static void ThrowOnFail(Session obj, Type exceptionType)
        {
            if (obj.ReturnCode == "ER")
                ThrowException(obj.Messages, exceptionType);
        }

        public static void ThrowOnFail(IBMi obj)
        {
            ThrowOnFail(obj, null);
        }

        public static void ThrowOnFail(IBMi obj, Type exceptionType)
        {
            if (obj.ReturnCode == "ER")
                ThrowException(obj.Messages, exceptionType);
        }

        public static void ThrowOnFail(File file)
        {
            ThrowOnFail(file, null);
        }

        public static void ThrowOnFail(File file, Type exceptionType)
        {
            // Files treat both "ER" and "VE" as failure.
            if (file.ReturnCode == "ER" || file.ReturnCode == "VE")
                ThrowException(file.Messages, exceptionType);
        }

        public static void ThrowOnFail(Function function)
        {
            // Functions, data areas and emails fail on any code other than "OK", unlike sessions
            // and files, which only fail on listed error codes.
            if (function.ReturnCode != "OK")
                throw new OperationException((ICollection<StatusMessage>)function.Messages);
        }

        public static void ThrowOnFail(IBMiDataArea obj)
        {
            if (obj.ReturnCode != "OK")
                throw new OperationException((ICollection<StatusMessage>)obj.Messages);
        }

        public static void ThrowOnFail(IBMiEmail obj)
        {
            if (obj.ReturnCode != "OK")
                throw new OperationException((ICollection<StatusMessage>)obj.Messages);
        }
    }
    #endregion
}
