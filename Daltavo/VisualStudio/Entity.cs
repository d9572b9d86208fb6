using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Daltavo.VisualStudio
{
    /// <summary>
    /// Process-wide facts about how the designer runs.
    /// </summary>
    internal static class MyEnvironment
    {
        /// <summary>
        /// True when the designer runs as its own program rather than inside a host.
        /// </summary>
        public static bool Standalone;
    }

    /// <summary>
    /// A node of an entity tree (repository explorer, model editor). An entity knows its text,
    /// image, children and actions; the presentation (see <see cref="EntityTreeViewPresentation"/>)
    /// shows it and attaches itself through <see cref="peer"/>.
    /// </summary>
    internal abstract class Entity : IDisposable
    {
        /// <summary>
        /// Raised by a child generator when the children cannot be had now (e.g. the user
        /// declined to connect); the node stays collapsed and can be expanded again.
        /// </summary>
        public class GetChildrenInterruptedException : Exception
        {
        }

        /// <summary>
        /// The presentation's handle on this entity, set while the entity is shown.
        /// </summary>
        internal IEntityPeer peer;

        private Entity parent;
        private int initialIndex;
        private object tag;

        public virtual string Key
        {
            get { return Text; }
        }

        public virtual bool IsKeyUnique
        {
            get { return true; }
        }

        public virtual string Text
        {
            get { return ""; }
        }

        public virtual string Description
        {
            get { return null; }
        }

        public virtual Image Image
        {
            get { return null; }
        }

        public virtual int Order
        {
            get { return 0; }
        }

        public virtual bool IsGroup
        {
            get { return false; }
        }

        public virtual Image DefaultChildrenImage
        {
            get { return null; }
        }

        public virtual bool IsTerminal
        {
            get { return false; }
        }

        public virtual bool SortChildren
        {
            get { return true; }
        }

        public virtual bool LoadChildrenOnDemand
        {
            get { return true; }
        }

        public virtual EntityInitialState InitialState
        {
            get { return EntityInitialState.Default; }
        }

        public virtual EntityDragInfo DragInfo
        {
            get { return null; }
        }

        /// <summary>
        /// Position of this entity in the collection its parent generated.
        /// </summary>
        public int InitialIndex
        {
            get { return initialIndex; }
        }

        public object Tag
        {
            get { return tag; }
            set { tag = value; }
        }

        public Entity Parent
        {
            get { return parent; }
        }

        public IEntityPresentation Container
        {
            get
            {
                if (peer != null)
                    return peer.Container;
                return parent != null ? parent.Container : null;
            }
        }

        public T GetAncestor<T>() where T : Entity
        {
            Entity e = parent;
            while (e != null && !(e is T))
                e = e.parent;
            return (T)e;
        }

        /// <summary>
        /// Generates the children, lets <see cref="HandleGetChildrenException"/> decide on
        /// failures (retry, interrupt or pass on) and links each child to this parent.
        /// </summary>
        public ICollection<Entity> GetChildren()
        {
            while (true)
            {
                ICollection<Entity> children;
                try
                {
                    children = GenerateChildren(null) ?? new Entity[0];
                }
                catch (GetChildrenInterruptedException)
                {
                    throw;
                }
                catch (Exception e)
                {
                    bool handled;
                    bool repeat;
                    HandleGetChildrenException(e, out handled, out repeat);
                    if (!handled)
                        throw;
                    if (repeat)
                        continue;
                    throw new GetChildrenInterruptedException();
                }
                int index = 0;
                foreach (Entity child in children)
                {
                    child.parent = this;
                    child.initialIndex = index++;
                }
                return children;
            }
        }

        /// <summary>
        /// Creates the children. A group that does not generate its own children hands the call
        /// to its parent with itself prepended to the filters, so the nearest non-group ancestor
        /// receives [group, subgroup...].
        /// </summary>
        protected virtual ICollection<Entity> GenerateChildren(Entity[] filters)
        {
            if (IsGroup && parent != null)
            {
                List<Entity> chain = new List<Entity>();
                chain.Add(this);
                if (filters != null)
                    chain.AddRange(filters);
                return parent.GenerateChildren(chain.ToArray());
            }
            return new Entity[0];
        }

        protected virtual void HandleGetChildrenException(Exception e, out bool handled, out bool repeat)
        {
            handled = false;
            repeat = false;
        }

        public virtual IEnumerable<EntityAction> GetActions()
        {
            return new EntityAction[0];
        }

        public virtual EntityActionExecuteResult ExecuteAction(EntityAction action, Entity item)
        {
            return null;
        }

        public void Refresh(EntityRefreshBehaviour behaviour)
        {
            if (peer != null)
                peer.Refresh(behaviour);
        }

        public void Expand()
        {
            if (peer != null)
                peer.Expand();
        }

        public void Collapse(bool toInitialState)
        {
            if (peer != null)
                peer.Collapse(toInitialState);
        }

        public void Activate()
        {
            if (peer != null)
                peer.Activate();
        }

        public Entity FindChild(string key)
        {
            return peer != null ? peer.FindChild(key) : null;
        }

        protected virtual void Dispose()
        {
        }

        void IDisposable.Dispose()
        {
            Dispose();
        }
    }

    /// <summary>
    /// A command offered by an entity on the tool strip and in the context menu.
    /// </summary>
    internal class EntityAction
    {
        private readonly string text;
        private readonly Image image;
        private Keys shortcutKeys = Keys.None;
        private bool delegateExecution = true;

        public EntityAction(string text, Image image)
        {
            this.text = text;
            this.image = image;
        }

        public string Text
        {
            get { return text; }
        }

        public Image Image
        {
            get { return image; }
        }

        public Keys ShortcutKeys
        {
            get { return shortcutKeys; }
            set { shortcutKeys = value; }
        }

        /// <summary>
        /// True when the entity's ExecuteAction runs this action; false when <see cref="Execute"/> does.
        /// </summary>
        public bool DelegateExecution
        {
            get { return delegateExecution; }
            set { delegateExecution = value; }
        }

        public virtual void Execute(Entity entity)
        {
        }
    }

    /// <summary>
    /// A line of guidance shown among the actions; choosing it does nothing.
    /// </summary>
    internal class EntityHint : EntityAction
    {
        public EntityHint(string text)
            : base(text, null)
        {
            DelegateExecution = false;
        }

        public static implicit operator EntityHint(string text)
        {
            return new EntityHint(text);
        }
    }

    /// <summary>
    /// Result of an entity action; the actions return null when there is nothing to report.
    /// </summary>
    internal class EntityActionExecuteResult
    {
    }

    /// <summary>
    /// What an entity hands to a drag: the dragged object and the allowed effects.
    /// </summary>
    internal class EntityDragInfo
    {
        public object DraggedItem { get; set; }

        public DragDropEffects Effects { get; set; }
    }

    /// <summary>
    /// The data object format of entity drags: the dragged objects.
    /// </summary>
    internal class EntityDragContainer : IEnumerable
    {
        private readonly List<object> items = new List<object>();

        public void Add(object item)
        {
            items.Add(item);
        }

        public IEnumerator GetEnumerator()
        {
            return items.GetEnumerator();
        }
    }

    /// <summary>
    /// Events of entity presentations.
    /// </summary>
    internal static class EntityPresentation
    {
        public delegate void RefreshEntityEventHandler(object sender, RefreshEntityEventArgs args);

        public class RefreshEntityEventArgs : EventArgs
        {
            private readonly Entity entity;
            private readonly EntityRefreshBehaviour behaviour;

            public RefreshEntityEventArgs(Entity entity, EntityRefreshBehaviour behaviour)
            {
                this.entity = entity;
                this.behaviour = behaviour;
            }

            public Entity Entity
            {
                get { return entity; }
            }

            public EntityRefreshBehaviour Behaviour
            {
                get { return behaviour; }
            }
        }
    }

    /// <summary>
    /// The one image list of all entity trees; each image is added once.
    /// </summary>
    internal static class ResourceImageList
    {
        private static readonly Dictionary<Image, int> indexes = new Dictionary<Image, int>();
        private static ImageList instance;

        public static ImageList Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new ImageList();
                    instance.ColorDepth = ColorDepth.Depth32Bit;
                    instance.ImageSize = new Size(16, 16);
                }
                return instance;
            }
        }

        public static int GetIndex(this ImageList list, Image image)
        {
            if (image == null)
                return -1;
            int index;
            if (!indexes.TryGetValue(image, out index))
            {
                list.Images.Add(image);
                index = list.Images.Count - 1;
                indexes[image] = index;
            }
            return index;
        }
    }
}
