/*
 * Hosts a tree of entities, driven by an EntityTreeViewPresentation over the tree view and tool
 * strip and started from a RootEntity, and mirrors the current entity's schema object into an
 * optional property grid. When the presentation's current entity changes, the control resolves the
 * associated SchemaObject, updates the grid and splitter, then raises SelectedObjectChanged.
 * Refresh requests that ask to reload underlying data clear the cache of the nearest ItemEntity's
 * schema object. The presentation is disposed together with the control.
 */
using System;
using System.Drawing.Imaging;
using System.Windows.Forms;
using Daltavo.VisualStudio.Localizable;
using Daltavo.VisualStudio.SchemaModel;

namespace Daltavo.VisualStudio.RepositoryExplorer
{
    public partial class RepositoryExplorerControl : UserControl
    {
        public event EventHandler SelectedObjectChanged;

        private readonly EntityTreeViewPresentation presentation;
        private object selectedObject;
        private bool showPropertyGrid;

        public object SelectedObject
        {
            get { return selectedObject; }
        }

        [System.ComponentModel.DefaultValue(false)]
        public bool ShowPropertyGrid
        {
            get { return showPropertyGrid; }
            set
            {
                if (showPropertyGrid != value)
                {
                    showPropertyGrid = value;
                    // The grid is only updated when the flag actually changes.
                    UpdatePropertyGrid();
                }
            }
        }

        public RepositoryExplorerControl()
        {
            InitializeComponent();
            presentation = new EntityTreeViewPresentation(treeView1, toolStrip);
            presentation.CurrentEntityChanged += new EventHandler(presentation_CurrentEntityChanged);
            presentation.RefreshEntity += new EntityPresentation.RefreshEntityEventHandler(presentation_RefreshEntity);

            presentation.HideActionStripWhenEmpty = false;
            presentation.Present(new RootEntity());

            this.Disposed += new EventHandler(RepositoryExplorerControl_Disposed);
        }

        void presentation_CurrentEntityChanged(object sender, EventArgs e)
        {
            // Cleared first, so a non-item entity or an item without an associated object leaves
            // the selection null.
            selectedObject = null;
            Entity entity = presentation.CurrentEntity;
            ItemEntity item = entity as ItemEntity;
            if (item != null)
            {
                SchemaObject x = item.AssociatedObject;
                if (x != null) selectedObject = x;
            }
            UpdatePropertyGrid();

            if (SelectedObjectChanged != null)
                SelectedObjectChanged(this, EventArgs.Empty);
        }

        private void UpdatePropertyGrid()
        {
            // The grid's object is only assigned while the grid is enabled, so a disabled grid
            // keeps whatever it showed last.
            if (ShowPropertyGrid) propertyGrid.SelectedObject = SelectedObject;
            // The grid and splitter appear only when the grid is enabled and something is
            // selected.
            bool show = ShowPropertyGrid && SelectedObject != null;
            splitter.Visible = show;
            propertyGrid.Visible = show;
        }

        void presentation_RefreshEntity(object sender, EntityPresentation.RefreshEntityEventArgs args)
        {
            // Refreshes whose Behaviour flags lack ReloadUnderlyingData are ignored.
            if ((args.Behaviour & EntityRefreshBehaviour.ReloadUnderlyingData) != EntityRefreshBehaviour.ReloadUnderlyingData)
                return;

            Entity entity = args.Entity;
            // Walks up to the nearest ItemEntity; if there is none, entity becomes null and
            // nothing is cleared.
            if (entity != null && !(entity is ItemEntity))
                entity = entity.GetAncestor<ItemEntity>();
            if (entity != null)
            {
                var x = (entity as ItemEntity).AssociatedObject;
                if (x != null) x.ClearCache();
            }
        }

        void RepositoryExplorerControl_Disposed(object sender, EventArgs e)
        {
            presentation.Dispose();
        }
    }
}
