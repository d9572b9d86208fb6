// Example: runs the Daltavo Visual Studio package's jobs, doing Visual Studio's part for them.
//   mono DaltavoVsHost.exe MODEL.lcm    (under Xvfb: the windows are Windows Forms forms)
// 1. The custom tool turns the model into C# (a project without a CodeDom service) and into VB
//    (sited on a VB project item), written beside the model; 2. the Repository Explorer tool
//    window shows the repository explorer in a frame; 3. the repository document factory opens a
//    table's document window; 4. a New Item wizard on the package's wizard base adds its
//    parameters on Finish and none on Cancel. Loading the package (registration, menu command),
//    publishing the explorer's selection and handing "View data" on need the shell's services,
//    which the package's library reaches only on Visual Studio's UI thread (see README).
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Daltavo.VisualStudio.ComponentModel;
using Daltavo.VisualStudio.RepositoryExplorer;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Designer.Interfaces;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.TemplateWizard;
using IOleServiceProvider = Microsoft.VisualStudio.OLE.Interop.IServiceProvider;

namespace Daltavo.VisualStudio.Example
{
    static class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: DaltavoVsHost.exe MODEL.lcm");
                return 2;
            }
            Console.WriteLine("Custom tool DaltavoComponentModelGenerator on " + args[0]);
            RunCustomTool(args[0], null);
            RunCustomTool(args[0], new Microsoft.VisualBasic.VBCodeProvider());

            Console.WriteLine("Tool window DaltavoToolWindow");
            var toolWindow = new DaltavoToolWindow();
            var toolFrame = ShowInFrame(toolWindow, toolWindow.Caption);
            var tree = FindControl<TreeView>(toolFrame);
            Console.WriteLine("  explorer tree: " + string.Join(", ", tree.Nodes.Cast<TreeNode>().Select(n => n.Text)));

            Console.WriteLine("Repository document CUSTOMERS through RepositoryDocumentFactory");
            var package = new DaltavoConnectivity();
            var documentFrame = OpenDocument(new RepositoryDocumentFactory(package), "CUSTOMERS");

            Console.WriteLine("Template wizard, Finish");
            RunWizard(true);
            Console.WriteLine("Template wizard, Cancel");
            RunWizard(false);

            toolFrame.Close();
            documentFrame.Close();
            return 0;
        }

        /// <summary>
        /// What a project does on "Run Custom Tool": site the generator on the project item, ask
        /// the output's extension, generate, and write the output file beside the input.
        /// </summary>
        static void RunCustomTool(string modelPath, CodeDomProvider projectLanguage)
        {
            var generator = new DaltavoComponentModelGenerator();
            if (projectLanguage != null) generator.SetSite(new ProjectItemSite(projectLanguage));
            var tool = (IVsSingleFileGenerator)generator;
            string extension;
            ErrorHandler.ThrowOnFailure(tool.DefaultExtension(out extension));
            var output = new IntPtr[1];
            uint length;
            var progress = new GeneratorProgress();
            int hr = tool.Generate(Path.GetFullPath(modelPath), File.ReadAllText(modelPath), "", output, out length, progress);
            if (ErrorHandler.Failed(hr))
            {
                Console.WriteLine("  no output (hr 0x" + hr.ToString("X8") + ")");
                return;
            }
            var bytes = new byte[length];
            Marshal.Copy(output[0], bytes, 0, (int)length);
            Marshal.FreeCoTaskMem(output[0]);
            string outputPath = Path.ChangeExtension(modelPath, extension);
            File.WriteAllBytes(outputPath, bytes);
            Console.WriteLine("  " + outputPath + ": " + bytes.Length + " bytes");
        }

        /// <summary>
        /// What the shell does with a pane it has created: a frame (here a form) hosts the pane's
        /// window. The frame is not shown: a focused explorer selects its first node, and
        /// publishing a selection needs the shell's services (see the top of this file).
        /// </summary>
        static Form ShowInFrame(WindowPane pane, string caption)
        {
            var frame = new Form { Text = caption, Width = 640, Height = 400 };
            var window = (Control)pane.Window;
            window.Dock = DockStyle.Fill;
            frame.Controls.Add(window);
            frame.CreateControl();
            Console.WriteLine("  frame \"" + caption + "\" hosts " + window.GetType().Name);
            return frame;
        }

        /// <summary>
        /// What the shell does to open a document with a given editor factory: map the primary
        /// view, create the editor instance, let the doc data load the moniker, host the view.
        /// </summary>
        static Form OpenDocument(IVsEditorFactory factory, string moniker)
        {
            Guid logicalView = VSConstants.LOGVIEWID_Primary;
            string physicalView;
            ErrorHandler.ThrowOnFailure(factory.MapLogicalView(ref logicalView, out physicalView));
            IntPtr view, data;
            string caption;
            Guid commandUI;
            int flags;
            ErrorHandler.ThrowOnFailure(factory.CreateEditorInstance((uint)__VSCREATEEDITORFLAGS.CEF_OPENFILE, moniker, physicalView,
                null, 0, IntPtr.Zero, out view, out data, out caption, out commandUI, out flags));
            var docView = (WindowPane)Marshal.GetObjectForIUnknown(view);
            var docData = (IVsPersistDocData)Marshal.GetObjectForIUnknown(data);
            Marshal.Release(view);
            Marshal.Release(data);
            ErrorHandler.ThrowOnFailure(docData.LoadDocData(moniker));
            Console.WriteLine("  " + docView.GetType().Name + " is doc view and doc data: " + ReferenceEquals(docView, docData) + ", command UI " + commandUI.ToString("B"));
            return ShowInFrame(docView, moniker + caption);
        }

        /// <summary>
        /// What the template engine does: start the wizard (the user presses Finish or Cancel on
        /// its last page), then ask for each file of the template whether to add it.
        /// </summary>
        static void RunWizard(bool finish)
        {
            IWizard wizard = new ModelItemWizard();
            var parameters = new Dictionary<string, string> { { "$safeitemname$", "Orders" } };
            var timer = new Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                var form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal);
                if (form == null) return;
                timer.Stop();
                var buttons = FindControl<FlowLayoutPanel>(form).Controls.Cast<Button>().ToArray();
                buttons[finish ? 2 : 3].PerformClick();
            };
            timer.Start();
            wizard.RunStarted(null, parameters, WizardRunKind.AsNewItem, new object[0]);
            timer.Dispose();
            Console.WriteLine("  parameters: " + string.Join(", ", parameters.Select(p => p.Key + "=" + p.Value)));
            Console.WriteLine("  add Orders.lcm: " + wizard.ShouldAddProjectItem("Orders.lcm"));
        }

        static T FindControl<T>(Control parent) where T : Control
        {
            foreach (Control child in parent.Controls)
            {
                var found = child as T ?? FindControl<T>(child);
                if (found != null) return found;
            }
            return null;
        }
    }

    /// <summary>
    /// The project item a custom tool is sited on: it gives the project's CodeDom provider.
    /// </summary>
    class ProjectItemSite : IOleServiceProvider, IVSMDCodeDomProvider
    {
        readonly CodeDomProvider provider;

        public ProjectItemSite(CodeDomProvider provider)
        {
            this.provider = provider;
        }

        public object CodeDomProvider
        {
            get { return provider; }
        }

        public int QueryService(ref Guid guidService, ref Guid riid, out IntPtr ppvObject)
        {
            ppvObject = IntPtr.Zero;
            if (guidService != typeof(SVSMDCodeDomProvider).GUID) return VSConstants.E_NOINTERFACE;
            IntPtr unknown = Marshal.GetIUnknownForObject(this);
            try
            {
                return Marshal.QueryInterface(unknown, ref riid, out ppvObject);
            }
            finally
            {
                Marshal.Release(unknown);
            }
        }
    }

    /// <summary>
    /// The Error List and status bar of a custom tool run.
    /// </summary>
    class GeneratorProgress : IVsGeneratorProgress
    {
        public int GeneratorError(int fWarning, uint dwLevel, string bstrError, uint dwLine, uint dwColumn)
        {
            Console.WriteLine("  Error List: (" + (dwLine + 1) + "," + (dwColumn + 1) + ") " + bstrError.Split('\n')[0]);
            return VSConstants.S_OK;
        }

        public int Progress(uint nComplete, uint nTotal)
        {
            Console.WriteLine("  progress " + nComplete + "/" + nTotal);
            return VSConstants.S_OK;
        }
    }

    class ModelItemSettings
    {
        public string Namespace = "Model";
    }

    /// <summary>
    /// A New Item wizard on the package's wizard base: one page that asks for the model's namespace.
    /// </summary>
    class ModelItemWizard : Wizard<ModelItemSettings>
    {
        readonly Content[] pages = { new NamespacePage() };

        protected override Size StartSize
        {
            get { return new Size(400, 200); }
        }

        protected override IEnumerable<Content> ContentSequence
        {
            get { return pages; }
        }

        protected override void AddCustomParameters(Dictionary<string, string> dictionary)
        {
            dictionary["$modelnamespace$"] = Data.Namespace;
        }

        class NamespacePage : Content
        {
            readonly TextBox text = new TextBox { Dock = DockStyle.Top, Text = "Sales" };

            public NamespacePage()
            {
                Controls.Add(text);
            }

            public override void End(ModelItemSettings data)
            {
                data.Namespace = text.Text;
            }
        }
    }
}
