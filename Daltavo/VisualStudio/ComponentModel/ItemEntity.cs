/*
 * Builds the nodes of a model editor tree over an in-memory model of persistent objects. Item
 * nodes wrap a single object and group nodes list the members of a collection. Each group turns
 * its collection into child item nodes and offers "new" actions. Those actions, together with the
 * delete and move actions of items, become operations that run through the Document reached from
 * the enclosing RootEntity. Which abilities an item has comes from ItemEntityOptions flags.
 * Actions that a parent hands to its items are sent back up to that parent to run.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Daltavo.VisualStudio.ComponentModel.Operations;
using Daltavo.VisualStudio.ComponentModel.PersistentObjects;
using Daltavo.VisualStudio.ComponentModel.PersistentObjectFeatures;

namespace Daltavo.VisualStudio.ComponentModel
{
    /// <summary>
    /// A model editor node that shows one persistent object. Its key is the object's runtime
    /// identity and its tag the object, so operations find it again. The options add the
    /// delete, move up/down and drag abilities.
    /// </summary>
    internal class ItemEntity : Entity
    {
        /// <summary>
        /// Shared static instances: ExecuteAction tells actions apart by reference, so every node
        /// must hand out these same objects.
        /// </summary>
        private static readonly EntityAction deleteAction = new EntityAction(Resources.ModelEditorDeleteObject, Resources.DeleteItem);
        private static readonly EntityAction moveUpAction = new EntityAction(Resources.ModelEditorMoveUp, null);
        private static readonly EntityAction moveDownAction = new EntityAction(Resources.ModelEditorMoveDown, null);

        private readonly PersistentObject persistentObject;
        private readonly ItemEntityOptions options;
        private readonly EntityAction[] miscActions;

        /// <summary>
        /// Zero options give an item with no delete, move or drag ability.
        /// </summary>
        public ItemEntity(PersistentObject persistentObject)
            : this(persistentObject, 0)
        {
        }

        public ItemEntity(PersistentObject persistentObject, ItemEntityOptions options)
            : this(persistentObject, options, null)
        {
        }

        /// <summary>
        /// A null action list becomes an empty array, so GetActions and the Array.IndexOf lookup in
        /// ExecuteAction never meet null.
        /// </summary>
        public ItemEntity(PersistentObject persistentObject, ItemEntityOptions options, EntityAction[] miscActions)
        {
            this.persistentObject = persistentObject;
            this.options = options;
            this.miscActions = miscActions ?? new EntityAction[0];
            // Setting Tag to the wrapped object links the node back to it.
            Tag = persistentObject;
        }

        public PersistentObject PersistentObject
        {
            get { return persistentObject; }
        }

        public RootEntity RootEntity
        {
            // Returns the node itself when it is the root, and otherwise searches up the tree. A
            // node that is not yet under a root gets whatever GetAncestor returns.
            get { return this as RootEntity ?? GetAncestor<RootEntity>(); }
        }

        public override string Key
        {
            // The runtime identity is cast to string, so it must hold a string for the key to
            // work.
            get { return (string)persistentObject.RuntimeIdentity; }
        }

        /// <summary>
        /// The model is in memory, so children are built at once; new objects then show (and
        /// get selected) as soon as their group is refreshed.
        /// </summary>
        public override bool LoadChildrenOnDemand
        {
            get { return false; }
        }

        public override string Text
        {
            get { return persistentObject.ToString(); }
        }

        /// <summary>
        /// Null when the object does not implement IDescription.
        /// </summary>
        public override string Description
        {
            get
            {
                IDescription description = persistentObject as IDescription;
                return description != null ? description.Description : null;
            }
        }

        public override EntityDragInfo DragInfo
        {
            get
            {
                // Returns null, meaning no drag, unless the Draggable flag is set.
                if ((options & ItemEntityOptions.Draggable) == 0)
                    return null;
                return new EntityDragInfo { DraggedItem = persistentObject, Effects = DragDropEffects.Move };
            }
        }

        /// <summary>
        /// Actions come in a fixed order: the misc actions first, then move up and move down, then
        /// delete. For example, AllowShift | AllowDelete with no misc actions gives [move up, move
        /// down, delete].
        /// </summary>
        public override IEnumerable<EntityAction> GetActions()
        {
            List<EntityAction> actions = new List<EntityAction>(miscActions);
            if ((options & ItemEntityOptions.AllowShift) != 0)
            {
                actions.Add(moveUpAction);
                actions.Add(moveDownAction);
            }
            if ((options & ItemEntityOptions.AllowDelete) != 0)
                actions.Add(deleteAction);
            return actions;
        }

        /// <summary>
        /// The node the action was invoked on is the target when it is an item; otherwise the
        /// action applies to this node. Delete and shift become undoable document operations, with
        /// shift told its direction by the flag (true means up). Misc actions go to the parent only
        /// when this node has one. Every other case returns null.
        /// </summary>
        public override EntityActionExecuteResult ExecuteAction(EntityAction action, Entity item)
        {
            ItemEntity target = item as ItemEntity ?? this;
            if (action == deleteAction)
                RootEntity.Document.DoOperation(new DeleteObjectOperation(target));
            else if (action == moveUpAction || action == moveDownAction)
                RootEntity.Document.DoOperation(new ShiftObjectOperation(target, action == moveUpAction));
            else if (Array.IndexOf(miscActions, action) >= 0 && Parent != null)
                // Actions handed in by the parent group are carried out by that group.
                return Parent.ExecuteAction(action, item);
            return null;
        }
    }

    /// <summary>
    /// A model editor group node (e.g. "Tables", "Columns").
    /// </summary>
    internal class GroupEntity : Entity
    {
        private readonly string text;
        private readonly string key;
        private readonly Image image;
        private readonly int order;
        /// <summary>
        /// False keeps children in generation order; the item nodes depend on this wherever order
        /// matters.
        /// </summary>
        private readonly bool sortChildren;
        private readonly bool showChildren;

        /// <summary>
        /// The shorter constructors default to no image (so the folder icon is used), sorted
        /// children and a collapsed group.
        /// </summary>
        public GroupEntity(string text, string key, int order)
            : this(text, key, null, order)
        {
        }

        public GroupEntity(string text, string key, Image image, int order)
            : this(text, key, image, order, true)
        {
        }

        public GroupEntity(string text, string key, Image image, int order, bool sortChildren)
            : this(text, key, image, order, sortChildren, false)
        {
        }

        /// <param name="sortChildren">false keeps the children in the order they are generated (e.g. columns)</param>
        /// <param name="showChildren">true shows the group expanded</param>
        public GroupEntity(string text, string key, Image image, int order, bool sortChildren, bool showChildren)
        {
            this.text = text;
            this.key = key;
            this.image = image;
            this.order = order;
            this.sortChildren = sortChildren;
            this.showChildren = showChildren;
        }

        public RootEntity RootEntity
        {
            get { return GetAncestor<RootEntity>(); }
        }

        public override string Text
        {
            get { return text; }
        }

        public override string Key
        {
            get { return key; }
        }

        /// <summary>
        /// Group keys may repeat across the tree. Subclasses that list a single model-wide
        /// collection override this to true.
        /// </summary>
        public override bool IsKeyUnique
        {
            get { return false; }
        }

        public override Image Image
        {
            get { return image ?? Resources.TreeViewFolderImage; }
        }

        public override Image DefaultChildrenImage
        {
            // Children with no image of their own use the group's image, which is the folder icon
            // when none was given.
            get { return Image; }
        }

        public override int Order
        {
            get { return order; }
        }

        public override bool IsGroup
        {
            get { return true; }
        }

        public override bool SortChildren
        {
            get { return sortChildren; }
        }

        public override bool LoadChildrenOnDemand
        {
            get { return false; }
        }

        public override EntityInitialState InitialState
        {
            get { return showChildren ? EntityInitialState.ShowChildren : EntityInitialState.Default; }
        }
    }

    /// <summary>
    /// A column of a table; shown under its table, or under a view or relationship, whose key
    /// then prefixes the column's key so the same column can be shown more than once.
    /// </summary>
    internal class ColumnEntity : ItemEntity
    {
        private readonly string ownerKey;
        private readonly PersistentObject owner;

        public ColumnEntity(PersistentObjects.Column column, string ownerKey, PersistentObject owner)
            : base(column, ItemEntityOptions.Draggable)
        {
            this.ownerKey = ownerKey;
            this.owner = owner;
        }

        public PersistentObject Owner
        {
            get { return owner; }
        }

        public override string Key
        {
            // An owner key is prefixed with a slash so that repeated columns get distinct keys:
            // owner key "V1" and column key "C" give "V1/C". With no owner key the plain object
            // key is used.
            get { return ownerKey == null ? base.Key : ownerKey + "/" + base.Key; }
        }

        public override bool IsTerminal
        {
            get { return true; }
        }

        public override Image Image
        {
            get
            {
                PersistentObjects.Column column = (PersistentObjects.Column)PersistentObject;
                // The key icon is shown only for a column that has a parent and is a key; every
                // other column gets the field icon.
                return column.Parent != null && column.IsKey ? Resources.KeyColumn : Resources.Field;
            }
        }
    }

    /// <summary>
    /// Base of the groups that list one collection of the model and may create new members.
    /// </summary>
    internal abstract class CollectionGroupEntity<T> : GroupEntity where T : PersistentObject, new()
    {
        private readonly PersistentObjectCollection<T> objects;
        private readonly ItemEntityOptions childOptions;
        private readonly EntityAction[] actions;

        /// <summary>
        /// Because actions is a params array, a subclass that passes no actions ends up with an
        /// empty array rather than null.
        /// </summary>
        protected CollectionGroupEntity(PersistentObjectCollection<T> objects, string text, string key, int order, ItemEntityOptions childOptions, params EntityAction[] actions)
            : base(text, key, order)
        {
            this.objects = objects;
            this.childOptions = childOptions;
            this.actions = actions;
        }

        /// <summary>
        /// The filters are ignored. One terminal item is built per object, in collection order, and
        /// each gets the same childOptions.
        /// </summary>
        protected override ICollection<Entity> GenerateChildren(Entity[] filters)
        {
            List<Entity> list = new List<Entity>();
            foreach (T obj in objects)
                list.Add(new TerminalItemEntity(obj, childOptions));
            return list;
        }

        public override IEnumerable<EntityAction> GetActions()
        {
            return actions;
        }

        /// <summary>
        /// Creates a new member of type TNew in the document root's collection for it.
        /// </summary>
        protected void DefineInRoot<TNew>() where TNew : PersistentObject, new()
        {
            Document document = RootEntity.Document;
            document.DoOperation(new DefineObjectOperation<TNew>(document.Root, this));
        }
    }

    internal class LogicalLockGroupEntity : CollectionGroupEntity<LogicalLock>
    {
        private static readonly EntityAction newAction = new EntityAction(Resources.ModelEditorNewLogicalLock, Resources.NewItem);

        public LogicalLockGroupEntity(PersistentObjectCollection<LogicalLock> objects, string text, string key, int order)
            : base(objects, text, key, order, ItemEntityOptions.AllowDelete, newAction)
        {
        }

        public override bool IsKeyUnique
        {
            get { return true; }
        }

        /// <summary>
        /// Only the new action is handled; any other action returns null without effect.
        /// </summary>
        public override EntityActionExecuteResult ExecuteAction(EntityAction action, Entity item)
        {
            if (action == newAction)
                DefineInRoot<LogicalLock>();
            return null;
        }
    }

    /// <summary>
    /// Offers no actions, so its GetActions yields an empty array; items can only be deleted.
    /// </summary>
    internal class SystemVariableGroupEntity : CollectionGroupEntity<PersistentObjects.SystemVariable>
    {
        public SystemVariableGroupEntity(PersistentObjectCollection<PersistentObjects.SystemVariable> objects, string text, string key, int order)
            : base(objects, text, key, order, ItemEntityOptions.AllowDelete)
        {
        }

        public override bool IsKeyUnique
        {
            get { return true; }
        }

        public override Image Image
        {
            get { return Resources.SysVar; }
        }
    }

    /// <summary>
    /// Fields are both deletable and draggable. A drag carries the Field object with a Move effect.
    /// </summary>
    internal class FieldGroupEntity : CollectionGroupEntity<PersistentObjects.Field>
    {
        public FieldGroupEntity(PersistentObjectCollection<PersistentObjects.Field> objects, string text, string key, int order)
            : base(objects, text, key, order, ItemEntityOptions.AllowDelete | ItemEntityOptions.Draggable)
        {
        }

        public override bool IsKeyUnique
        {
            get { return true; }
        }

        public override Image Image
        {
            get { return Resources.Field; }
        }
    }

    /// <summary>
    /// The columns of a working list; fields dropped here become new columns.
    /// </summary>
    internal class WorkingListFieldGroupEntity : CollectionGroupEntity<WorkingListField>
    {
        public WorkingListFieldGroupEntity(PersistentObjectCollection<WorkingListField> objects, string text, string key, int order)
            : base(objects, text, key, order, ItemEntityOptions.AllowDelete | ItemEntityOptions.AllowShift)
        {
        }

        /// <summary>
        /// Sorting is turned off so that the move up/down operations on the columns show their real
        /// order.
        /// </summary>
        public override bool SortChildren
        {
            get { return false; }
        }

        public override Image Image
        {
            get { return Resources.Field; }
        }
    }

    internal class DataQueueGroupEntity : CollectionGroupEntity<IbmDataQueue>
    {
        private static readonly EntityAction newAction = new EntityAction(Resources.ModelEditorNewDataQueue, Resources.NewItem);

        public DataQueueGroupEntity(PersistentObjectCollection<IbmDataQueue> objects, string text, string key, int order)
            : base(objects, text, key, order, ItemEntityOptions.AllowDelete, newAction)
        {
        }

        public override EntityActionExecuteResult ExecuteAction(EntityAction action, Entity item)
        {
            if (action == newAction)
                DefineInRoot<IbmDataQueue>();
            return null;
        }
    }

    /// <summary>
    /// The collection holds the shared base type, so each of the two actions picks the concrete
    /// data area type to create.
    /// </summary>
    internal class IbmDataAreaGroupEntity : CollectionGroupEntity<IbmDataAreaBase>
    {
        private static readonly EntityAction newStringAction = new EntityAction(Resources.ModelEditorNewStringDataArea, Resources.String);
        private static readonly EntityAction newNumericAction = new EntityAction(Resources.ModelEditorNewNumericDataArea, Resources.Number);

        public IbmDataAreaGroupEntity(PersistentObjectCollection<IbmDataAreaBase> objects, string text, string key, int order)
            : base(objects, text, key, order, ItemEntityOptions.AllowDelete, newStringAction, newNumericAction)
        {
        }

        public override EntityActionExecuteResult ExecuteAction(EntityAction action, Entity item)
        {
            if (action == newStringAction)
                DefineInRoot<IbmStringDataArea>();
            else if (action == newNumericAction)
                DefineInRoot<IbmNumericDataArea>();
            return null;
        }
    }

    /// <summary>
    /// An OS command; its parameters are listed below it in order.
    /// </summary>
    internal class OSCommandEntity : ItemEntity
    {
        private static readonly EntityAction newParameterAction = new EntityAction(Resources.ModelEditorNewOSCommandParam, Resources.NewItem);

        /// <summary>
        /// The new-parameter action is passed as a misc action so that it appears in the command's
        /// action list. The override below handles it before the base class would forward it to the
        /// parent.
        /// </summary>
        public OSCommandEntity(IbmOSCommand command)
            : base(command, ItemEntityOptions.AllowDelete, new[] { newParameterAction })
        {
        }

        public override Image Image
        {
            get { return Resources.OSCommand; }
        }

        public override bool SortChildren
        {
            get { return false; }
        }

        /// <summary>
        /// Parameters keep their collection order (SortChildren is false). Each one can be deleted
        /// and moved.
        /// </summary>
        protected override ICollection<Entity> GenerateChildren(Entity[] filters)
        {
            List<Entity> list = new List<Entity>();
            foreach (OSCommandParameter parameter in ((IbmOSCommand)PersistentObject).Parameters)
                list.Add(new TerminalItemEntity(parameter, ItemEntityOptions.AllowDelete | ItemEntityOptions.AllowShift));
            return list;
        }

        public override EntityActionExecuteResult ExecuteAction(EntityAction action, Entity item)
        {
            if (action == newParameterAction)
            {
                // The new parameter is defined under the command object rather than the document
                // root.
                RootEntity.Document.DoOperation(new DefineObjectOperation<OSCommandParameter>(PersistentObject, this));
                return null;
            }
            // Delete falls through to ItemEntity, which acts on the clicked item.
            return base.ExecuteAction(action, item);
        }
    }
}
