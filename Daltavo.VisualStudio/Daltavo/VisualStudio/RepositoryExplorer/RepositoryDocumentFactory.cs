/*
 * Editor factory the shell calls to open repository documents. SetSite wraps the shell's service
 * provider, and MapLogicalView accepts only the primary view. CreateEditorInstance builds a
 * RepositoryDocumentPane and returns it as both document view and document data. DaltavoToolWindow
 * opens table files with this factory's GUID, then reads the pane back from the frame's DocData.
 * Dispose releases the wrapped service provider when one was set.
 */
using System;
using System.ComponentModel.Design;
using System.Runtime.InteropServices;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using System.Security.Permissions;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.OLE.Interop;
using IServiceProvider = Microsoft.VisualStudio.OLE.Interop.IServiceProvider;

namespace Daltavo.VisualStudio.RepositoryExplorer
{
    [Guid(GuidList.guidRepositoryDocumentFactoryString)]
    public sealed class RepositoryDocumentFactory : IVsEditorFactory, IDisposable
    {
        private DaltavoConnectivity editorPackage;
        private ServiceProvider vsServiceProvider;

        public RepositoryDocumentFactory(DaltavoConnectivity package)
        {
            this.editorPackage = package;
        }

        #region IDisposable
        public void Dispose()
        {
            if (this.vsServiceProvider != null)
            {
                this.vsServiceProvider.Dispose();
            }
        }
        #endregion

        #region IVsEditorFactory

        /// <summary>
        /// GetService relies on this having run first, since it reads vsServiceProvider.
        /// </summary>
        public int SetSite(IServiceProvider psp)
        {
            this.vsServiceProvider = new ServiceProvider(psp);

              return VSConstants.S_OK;
        }

        public object GetService(Type serviceType)
        {
            return this.vsServiceProvider.GetService(serviceType);
        }

        public int MapLogicalView(ref Guid rguidLogicalView, out string pbstrPhysicalView)
        {
            // Only the primary logical view is accepted, and its physical view is null; any other
            // view gets E_NOTIMPL.
            pbstrPhysicalView = null;
            int result = VSConstants.E_NOTIMPL;

            // we support only a view with an unspecified guid.
            if (rguidLogicalView == VSConstants.LOGVIEWID_Primary) // Primary view uses NULL as pbstrPhysicalView
            {
                result = VSConstants.S_OK;
            }
            return result;
        }

        /// <summary>
        /// Close IVsEditorFactory2 Interface 
        /// </summary>
        public int Close()
        {
            return VSConstants.S_OK;
        }

        [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.UnmanagedCode)]
        public int CreateEditorInstance(
            uint    grfCreateDoc,
            string  pszMkDocument,
            string  pszPhysicalView,
            IVsHierarchy    pvHier,
            uint    itemid,
            IntPtr  punkDocDataExisting,
            out IntPtr  ppunkDocView,
            out IntPtr  ppunkDocData,
            out string pbstrEditorCaption,
            out Guid pguidCmdUI,
            out int  pgrfCDW)
        {
            // Initialize to null
            ppunkDocView            = IntPtr.Zero;
            ppunkDocData            = IntPtr.Zero;
            // The command UI context is set to the factory's own GUID, even on the failure returns
            // below.
            pguidCmdUI              = GuidList.guidRepositoryDocumentFactory;
            pgrfCDW                 = 0;
            pbstrEditorCaption      = null;

            // Validate inputs
            if ((grfCreateDoc & (VSConstants.CEF_OPENFILE | VSConstants.CEF_SILENT)) == 0)
            {
                return VSConstants.E_INVALIDARG;
                }
            if (punkDocDataExisting != IntPtr.Zero)
            {
                // Existing document data cannot be shared, so the shell is told it is incompatible
                // instead of having the pane attach to it.
                return VSConstants.VS_E_INCOMPATIBLEDOCDATA;
                }

            RepositoryDocumentPane editorPane = new RepositoryDocumentPane(this.editorPackage);

            // The one pane serves as both view and data; DaltavoToolWindow's DocData cast depends
            // on this.
            ppunkDocView = Marshal.GetIUnknownForObject(editorPane);
            ppunkDocData = Marshal.GetIUnknownForObject(editorPane);
            pbstrEditorCaption = "";
            return VSConstants.S_OK;
            }
        #endregion
    }
}
