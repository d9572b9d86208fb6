using System;
using System.ComponentModel.Design;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

namespace Daltavo.VisualStudio
{
    using RepositoryExplorer;

    /// <summary>
    /// The package Visual Studio loads: it registers the Repository Explorer tool window and the
    /// repository document factory, and shows the tool window on its menu command.
    /// </summary>
    [PackageRegistration(UseManagedResourcesOnly = true)]
    [ProvideMenuResource("Menus.ctmenu", 1)]
    [ProvideToolWindow(typeof(DaltavoToolWindow))]
    [ProvideEditorFactory(typeof(RepositoryDocumentFactory), 110)]
    [Guid(GuidList.guidDaltavoVsPackagePkgString)]
    public sealed class DaltavoConnectivity : Package
    {
        /// <summary>
        /// A service of the Visual Studio shell, for code that has no site of its own.
        /// </summary>
        public static object Service(Type serviceType)
        {
            return GetGlobalService(serviceType);
        }

        protected override void Initialize()
        {
            base.Initialize();

            RegisterEditorFactory(new RepositoryDocumentFactory(this));

            var commandService = GetService(typeof(IMenuCommandService)) as OleMenuCommandService;
            if (commandService != null)
            {
                var toolWindowCommand = new CommandID(GuidList.guidDaltavoVsPackageCmdSet, (int)PkgCmdIDList.commandRepositoryExplorer);
                commandService.AddCommand(new MenuCommand(ShowToolWindow, toolWindowCommand));
            }
        }

        private void ShowToolWindow(object sender, EventArgs e)
        {
            ToolWindowPane window = FindToolWindow(typeof(DaltavoToolWindow), 0, true);
            if (window == null || window.Frame == null)
            {
                throw new NotSupportedException("The Repository Explorer tool window cannot be created.");
            }
            ErrorHandler.ThrowOnFailure(((IVsWindowFrame)window.Frame).Show());
        }
    }
}
