using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Daltavo.VisualStudio.ComponentModel.Operations;

namespace Daltavo.VisualStudio.ComponentModel
{
    /// <summary>
    /// Identity of a persistent object while its document is open. The text form is the key of
    /// the object's entities in the model editor tree.
    /// </summary>
    internal struct RuntimeIdentity : IEquatable<RuntimeIdentity>
    {
        private readonly int value;

        private RuntimeIdentity(int value)
        {
            this.value = value;
        }

        /// <summary>
        /// Empty means no identity assigned yet, and RegisterObject gives such an object the next
        /// one. Assigned identities start at First.
        /// </summary>
        public static readonly RuntimeIdentity Empty = new RuntimeIdentity(0);
        public static readonly RuntimeIdentity First = new RuntimeIdentity(1);

        /// <summary>
        /// Returns the next value without changing the operand, so "x++" yields the old identity
        /// and stores the new one. From #4, the caller gets #4 and the field holds #5.
        /// </summary>
        public static RuntimeIdentity operator ++(RuntimeIdentity identity)
        {
            return new RuntimeIdentity(identity.value + 1);
        }

        public static bool operator ==(RuntimeIdentity a, RuntimeIdentity b)
        {
            return a.value == b.value;
        }

        public static bool operator !=(RuntimeIdentity a, RuntimeIdentity b)
        {
            return a.value != b.value;
        }

        public static explicit operator string(RuntimeIdentity identity)
        {
            return identity.ToString();
        }

        public bool Equals(RuntimeIdentity other)
        {
            return value == other.value;
        }

        public override bool Equals(object obj)
        {
            return obj is RuntimeIdentity && Equals((RuntimeIdentity)obj);
        }

        public override int GetHashCode()
        {
            // Equal values give equal hashes, as Dictionary keys need.
            return value;
        }

        public override string ToString()
        {
            // Identity 3 gives "#3".
            return "#" + value;
        }
    }

    /// <summary>
    /// Marks the persistent objects that the editor's object list offers.
    /// </summary>
    internal interface IMemberOfInspectableList
    {
    }

    internal class ComponentModelEditorShowObjectPropertiesEventArgs : EventArgs
    {
        private readonly object obj;

        public ComponentModelEditorShowObjectPropertiesEventArgs(object obj)
        {
            this.obj = obj;
        }

        public object Object
        {
            get { return obj; }
        }
    }

    /// <summary>
    /// The model (.lcm) editor: an object list, an action strip and the model tree. Objects
    /// dragged from the repository explorer onto the tree are added to the model.
    /// </summary>
    internal class ComponentModelEditor : UserControl, IDocument
    {
        public event EventHandler CurrentEntityChanged;
        public event EventHandler CurrentPersistentObjectChanged;
        public event ComponentModelEditorShowObjectPropertiesEventHandler ShowObjectPropertiesRequested;

        private readonly ComboBox objectList = new ComboBox();
        private readonly ToolStrip actionStrip = new ToolStrip();
        private readonly Panel treeHost = new Panel();
        private readonly TreeView treeView = new TreeView();
        private readonly EntityTreeViewPresentation presentation;
        private readonly DropTargetRegister dropTargetRegister = new DropTargetRegister();
        private readonly Document document;
        private PersistentObject currentPersistentObject;
        private bool updatingObjectList;

        public ComponentModelEditor()
        {
            objectList.Dock = DockStyle.Top;
            objectList.DropDownStyle = ComboBoxStyle.DropDownList;
            objectList.Sorted = true;
            objectList.Visible = false;
            objectList.SelectedIndexChanged += ObjectListSelectedIndexChanged;
            actionStrip.Dock = DockStyle.Top;
            actionStrip.GripStyle = ToolStripGripStyle.Hidden;
            treeView.Dock = DockStyle.Fill;
            treeView.HideSelection = false;
            treeHost.Dock = DockStyle.Fill;
            treeHost.AllowDrop = true;
            treeHost.Controls.Add(treeView);
            Controls.Add(treeHost);
            Controls.Add(actionStrip);
            // Docking is laid out from the last-added control backwards. The object list takes the
            // top edge, the action strip sits below it, and the tree host, added first, fills what
            // remains.
            Controls.Add(objectList);

            presentation = new EntityTreeViewPresentation(treeView, actionStrip);
            presentation.SetData(this);
            // A strip that comes and goes would move the tree under a drag.
            presentation.HideActionStripWhenEmpty = false;
            presentation.CurrentEntityChanged += PresentationCurrentEntityChanged;
            document = new Document(presentation);
            document.AfterOperation += DocumentAfterOperation;
            dropTargetRegister.Register(treeHost);
            // Mono delivers drops only to the control under the mouse.
            treeView.AllowDrop = true;
            dropTargetRegister.Register(treeView);
            dropTargetRegister.ObjectDrop += DropTargetObjectDrop;
        }

        public Document Document
        {
            get { return document; }
        }

        public bool ShowObjectList
        {
            get { return objectList.Visible; }
            set { objectList.Visible = value; }
        }

        /// <summary>
        /// The object selected in the tree or in the object list.
        /// </summary>
        public PersistentObject CurrentPersistentObject
        {
            get { return currentPersistentObject; }
        }

        public void NewDocument()
        {
            document.Load(null);
            Present();
        }

        public void LoadDocument(string fileName)
        {
            // Only deserialization errors are handled inside Document.Load. A missing or
            // unreadable file throws from here to the caller.
            using (StreamReader reader = new StreamReader(fileName))
            {
                document.Load(reader);
            }
            Present();
        }

        public void Save(TextWriter writer)
        {
            document.Save(writer);
        }

        /// <summary>
        /// Asks the host to show the properties of the given object.
        /// </summary>
        public void ShowObjectProperties(object obj)
        {
            if (ShowObjectPropertiesRequested != null)
                ShowObjectPropertiesRequested(this, new ComponentModelEditorShowObjectPropertiesEventArgs(obj));
        }

        /// <summary>
        /// Rebuilds the object list from the document, e.g. after a name changed.
        /// </summary>
        public void RefreshObjectList()
        {
            // Clearing and refilling the items also fires SelectedIndexChanged. With the flag set,
            // currentPersistentObject is kept and the selection is restored from it below.
            updatingObjectList = true;
            try
            {
                objectList.BeginUpdate();
                objectList.Items.Clear();
                foreach (PersistentObject obj in document.AllObjects)
                {
                    if (obj is IMemberOfInspectableList)
                        objectList.Items.Add(new ObjectListItem(obj));
                }
                SelectInObjectList(currentPersistentObject);
                objectList.EndUpdate();
            }
            finally
            {
                updatingObjectList = false;
            }
        }

        #region IDocument

        public string Title
        {
            get { return Resources.DispDaltavoModel; }
        }

        public bool IsDirty
        {
            get { return document.IsDirty; }
            set { document.IsDirty = value; }
        }

        public bool CanSave
        {
            get { return true; }
        }

        public bool Save(string path)
        {
            // Overwrites any existing file, and Encoding.UTF8 writes a byte order mark first.
            // Errors propagate, so true is returned only after the write completed.
            using (StreamWriter writer = new StreamWriter(path, false, Encoding.UTF8))
            {
                Save(writer);
            }
            return true;
        }

        #endregion

        private void Present()
        {
            presentation.Present(new RootEntity(document.Root));
            // Set before RefreshObjectList so the rebuilt list starts with no selection.
            currentPersistentObject = null;
            RefreshObjectList();
        }

        private void PresentationCurrentEntityChanged(object sender, EventArgs e)
        {
            ItemEntity item = presentation.CurrentEntity as ItemEntity;
            currentPersistentObject = item != null ? item.PersistentObject : null;
            // Selecting in the list fires SelectedIndexChanged. The flag stops that handler from
            // activating the entity again and from raising CurrentPersistentObjectChanged for a
            // change that came from the tree.
            updatingObjectList = true;
            try
            {
                SelectInObjectList(currentPersistentObject);
            }
            finally
            {
                updatingObjectList = false;
            }
            if (CurrentEntityChanged != null)
                CurrentEntityChanged(this, EventArgs.Empty);
        }

        private void ObjectListSelectedIndexChanged(object sender, EventArgs e)
        {
            if (updatingObjectList)
                return;
            ObjectListItem item = objectList.SelectedItem as ObjectListItem;
            currentPersistentObject = item != null ? item.Object : null;
            if (currentPersistentObject != null)
            {
                // The tree keys entities by the identity's text form, such as "#3". An object
                // without an entity in the tree is not activated, but the event below still fires.
                Entity entity = presentation.FindEntity((string)currentPersistentObject.RuntimeIdentity);
                if (entity != null)
                    entity.Activate();
            }
            if (CurrentPersistentObjectChanged != null)
                CurrentPersistentObjectChanged(this, EventArgs.Empty);
        }

        private void SelectInObjectList(PersistentObject obj)
        {
            // Cleared first, so that null, or an object not in the list, ends with nothing
            // selected.
            objectList.SelectedIndex = -1;
            for (int i = 0; i < objectList.Items.Count; i++)
            {
                // Every item is an ObjectListItem, as only RefreshObjectList adds items.
                if (((ObjectListItem)objectList.Items[i]).Object == obj)
                {
                    objectList.SelectedIndex = i;
                    break;
                }
            }
        }

        private void DocumentAfterOperation(object sender, AfterOperationEventArgs args)
        {
            if (args.ObjectRegisterModified)
                RefreshObjectList();
        }

        private void DropTargetObjectDrop(object sender, ObjectDropEventArgs args)
        {
            // All dropped objects go into one batch, so the object list is rebuilt at most once,
            // through AfterOperation.
            List<Operation> operations = new List<Operation>();
            foreach (object obj in args.Objects)
                operations.Add(new AddObjectOperation(obj));
            try
            {
                document.DoOperation(operations);
            }
            catch (Exception e)
            {
                // A failing batch skips the dirty flag update and AfterOperation, so the list is
                // not rebuilt after the error.
                Daltavo.Util.Utility.ShowError(e.Message);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                dropTargetRegister.Dispose();
                presentation.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// An entry of the object list: "name (class)".
        /// </summary>
        private class ObjectListItem
        {
            public readonly PersistentObject Object;

            public ObjectListItem(PersistentObject obj)
            {
                Object = obj;
            }

            public override string ToString()
            {
                string className = System.ComponentModel.TypeDescriptor.GetClassName(Object);
                // Without a class name, only the object's own text is shown.
                return string.IsNullOrEmpty(className) ? Object.ToString() : Object + " (" + className + ")";
            }
        }
    }
}
