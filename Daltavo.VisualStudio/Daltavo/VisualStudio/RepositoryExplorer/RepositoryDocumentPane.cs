using System;
using System.Windows.Forms;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

namespace Daltavo.VisualStudio.RepositoryExplorer
{
    /// <summary>
    /// Document window of a repository table, created by RepositoryDocumentFactory as both doc view
    /// and doc data. It opens empty; the tool window then hands it the TableDocumentUI that shows
    /// the table's rows. Nothing is read from or saved to a file: the moniker is the table name.
    /// </summary>
    public sealed class RepositoryDocumentPane : WindowPane, IVsPersistDocData
    {
        private readonly Panel host = new Panel();
        private TableDocumentUI documentUI;

        public RepositoryDocumentPane(DaltavoConnectivity package)
            : base(package)
        {
        }

        /// <summary>
        /// The table view shown in the window; setting it replaces the one shown before.
        /// </summary>
        internal TableDocumentUI DocumentUI
        {
            get { return documentUI; }
            set
            {
                host.Controls.Clear();
                documentUI = value;
                if (documentUI != null)
                {
                    documentUI.Dock = DockStyle.Fill;
                    host.Controls.Add(documentUI);
                }
            }
        }

        public override IWin32Window Window
        {
            get { return host; }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                host.Dispose();
            }
            base.Dispose(disposing);
        }

        #region IVsPersistDocData

        public int GetGuidEditorType(out Guid pClassID)
        {
            pClassID = GuidList.guidRepositoryDocumentFactory;
            return VSConstants.S_OK;
        }

        public int IsDocDataDirty(out int pfDirty)
        {
            pfDirty = 0;
            return VSConstants.S_OK;
        }

        public int SetUntitledDocPath(string pszDocDataPath)
        {
            return VSConstants.S_OK;
        }

        public int LoadDocData(string pszMkDocument)
        {
            return VSConstants.S_OK;
        }

        public int SaveDocData(VSSAVEFLAGS dwSave, out string pbstrMkDocumentNew, out int pfSaveCanceled)
        {
            pbstrMkDocumentNew = null;
            pfSaveCanceled = 0;
            return VSConstants.S_OK;
        }

        public int Close()
        {
            return VSConstants.S_OK;
        }

        public int OnRegisterDocData(uint docCookie, IVsHierarchy pHierNew, uint itemidNew)
        {
            return VSConstants.S_OK;
        }

        public int RenameDocData(uint grfAttribs, IVsHierarchy pHierNew, uint itemidNew, string pszMkDocumentNew)
        {
            return VSConstants.S_OK;
        }

        public int IsDocDataReloadable(out int pfReloadable)
        {
            pfReloadable = 0;
            return VSConstants.S_OK;
        }

        public int ReloadDocData(uint grfFlags)
        {
            return VSConstants.S_OK;
        }

        #endregion
    }
}
