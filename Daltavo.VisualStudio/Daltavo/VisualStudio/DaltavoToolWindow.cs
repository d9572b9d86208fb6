/*
 * Hosts a RepositoryExplorerControl in a Visual Studio tool window and forwards its selection to
 * the Properties window. When the control raises SelectedObjectChanged, SelectObject puts the
 * selected object, or nothing, into a SelectionContainer. On first use it also fetches
 * ITrackSelection and forces a tool window frame open, then pushes the container through
 * OnSelectChange. It also installs ViewTableContent as TableEntity's static view handler, which
 * opens the table's file with the repository document factory and gives the resulting
 * RepositoryDocumentPane its document UI.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.PlatformUI;
using Daltavo.VisualStudio.Localizable;

namespace Daltavo.VisualStudio
{
    using RepositoryExplorer;

    /// <summary>
    /// This class implements a tool window that contains a user control within it.
    /// </summary>
    [Guid("c91da625-442d-404e-8823-97d1606e1534")]
    public class DaltavoToolWindow : ToolWindowPane
    {
        /// <summary>
        /// Created in the constructor and returned by Window; its SelectedObjectChanged event
        /// drives SelectObject.
        /// </summary>
        private RepositoryExplorerControl control;
        private readonly SelectionContainer selectionContainer;
        /// <summary>
        /// Stays null until the first selection change, when SelectObject fetches it once and then
        /// reuses it.
        /// </summary>
        private ITrackSelection trackSelection;

        /// <summary>
        /// A construtor of the tool window.
        /// </summary>
        public DaltavoToolWindow() : base(null)
        {
            // The caption for your window.
            Caption = Localizable.Resources.ToolWindowTitle;
            // The bitmap strip that has the toolbar image list.  There must be at least one
            // image in this image list.  The Image index is a zero based index into this strip.
            BitmapResourceID = 2001;
            BitmapIndex = 0;

            control = new RepositoryExplorerControl();
            control.SelectedObjectChanged += new EventHandler(SelectObject);
            selectionContainer = new SelectionContainer(true, false);
        }

        /// <summary>
        /// Publish selected object to Properties.
        /// </summary>
        private void SelectObject(object sender, EventArgs e)
        {
            object selected = control.SelectedObject;
            // An empty array rather than an array holding null, so that clearing the selection
            // empties the Properties window.
            object[] selection = selected != null ? new object[] { selected } : new object[] { };
            // Selectable and selected objects are the same array, so the Properties window's
            // object list offers only the current object.
            selectionContainer.SelectableObjects = selection;
            selectionContainer.SelectedObjects = selection;

            // Only the first selection change runs this block, so the service lookup and the
            // forced Show of the frame happen once.
            if (trackSelection == null)
            {
                trackSelection = GetService<ITrackSelection>();
                // Make the Properties window visible.

                var shell = GetService<IVsUIShell>();
                var guidRepositoryExplorer = new Guid("{EEFA5220-E298-11D0-8F78-00A0C9110057}");
                IVsWindowFrame frame;
                // FTW_fForceCreate makes the shell create the window if it does not exist yet,
                // which is why frame is used without a null check.
                shell.FindToolWindow((uint)__VSFINDTOOLWIN.FTW_fForceCreate, ref guidRepositoryExplorer, out frame);
                frame.Show();
            }
            trackSelection.OnSelectChange(selectionContainer);

            // Reassigned on every selection change; because the handler is static, view requests
            // from any TableEntity go to ViewTableContent, but only after the first selection.
            Daltavo.VisualStudio.RepositoryExplorer.TableEntity.ViewDataHandler = ViewTableContent;
        }
        
        /// <summary>
        /// Returns null when the service is unavailable or does not implement S.
        /// </summary>
        private S GetService<S>() where S : class
        {
            return GetService(typeof(S)) as S;
        }

        /// <summary>
        /// Opens the table entity's file in the repository document editor and binds documentUI to
        /// the pane that editor creates.
        /// </summary>
        static void ViewTableContent(RepositoryExplorer.TableEntity te, RepositoryExplorer.TableDocumentUI documentUI)
        {
            var openDoc = (IVsUIShellOpenDocument)DaltavoConnectivity.Service(typeof(IVsUIShellOpenDocument));
            string tableFileName = te.File.Name;
            Guid editorFactoryGuid = GuidList.guidRepositoryDocumentFactory;
            string editorType = null;
            Guid LogViewGuid  = VSConstants.LOGVIEWID_Primary;
            Microsoft.VisualStudio.OLE.Interop.IServiceProvider ppSP;
            IVsUIHierarchy hierarchy;
            uint itemid;
            IVsWindowFrame windowFrame;

            // Requests the primary logical view from the factory whose GUID matches
            // RepositoryDocumentFactory's Guid attribute, holding a read lock on the document.
            int hr = openDoc.OpenDocumentViaProjectWithSpecific(
                tableFileName,
                (uint)_VSRDTFLAGS.RDT_ReadLock,
                ref editorFactoryGuid,
                editorType,
                ref LogViewGuid,
                out ppSP,
                out hierarchy,
                out itemid,
                out windowFrame);

            // Nothing is shown when the open fails or no frame comes back.
            if (hr == VSConstants.S_OK && windowFrame != null)
            {
                object docView;
                // RepositoryDocumentFactory returns the same pane as both view and document data,
                // so casting DocData yields the pane.
                windowFrame.GetProperty((int)__VSFPROPID.VSFPROPID_DocData, out docView);
                var repositoryPane = docView as RepositoryDocumentPane;
                if (repositoryPane != null)
                {
                    repositoryPane.DocumentUI = documentUI;
                    windowFrame.Show();
                    // The window caption comes from documentUI.Title, after the frame is shown.
                    windowFrame.SetProperty((int)__VSFPROPID.VSFPROPID_OwnerCaption, documentUI.Title);
                }
            }
        }

        /// <summary>
        /// This property returns the handle to the user control that should
        /// be hosted in the Tool Window.
        /// </summary>
        public override IWin32Window Window
        {
            get
            {
                return control;
            }
        }
    }

    /// <summary>
    /// Mouse-button window message constants and a SendMessage import that marshals its last
    /// parameter out as a COM object.
    /// </summary>
    internal class NativeMethods
    {
        public const int WM_LBUTTONDOWN = 0x201;
        public const int WM_LBUTTONDBLCLK = 0x203;
        public const int WM_RBUTTONDOWN = 0x204;
        public const int WM_MBUTTONDOWN = 0x207;

        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        public static extern IntPtr SendMessage(IntPtr hwnd, int Msg, IntPtr wParam, [MarshalAs(UnmanagedType.IUnknown), Out] out object lParam);
    }
}
