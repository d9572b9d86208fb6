// The designer's main window, built as Program.Main builds it (the runner runs inside Xvfb).
using System.Linq;
using System.Windows.Forms;
using Daltavo.VisualStudio;
using Daltavo.VisualStudio.ComponentModel;
using Daltavo.VisualStudio.RepositoryExplorer;
using Xunit;

namespace Tests.Designer
{
    public class MainWindowTest
    {
        /// <summary>
        /// Depth-first, pre-order search: the control itself is tested first, then each child in
        /// Controls order, so the first match found that way wins; the result is null when no
        /// control of type T lies anywhere below.
        /// </summary>
        static T Find<T>(Control control) where T : Control
        {
            if (control is T)
                return (T)control;
            foreach (Control child in control.Controls)
            {
                T found = Find<T>(child);
                if (found != null)
                    return found;
            }
            return null;
        }

        [Fact]
        public void MainWindowShowsMenuRepositoryExplorerAndDocumentsPane()
        {
            // The standalone flag is static and is set before MainForm's constructor runs, so the
            // form is built in that mode.
            MyEnvironment.Standalone = true;
            using (MainForm form = new MainForm())
            {
                form.Show();
                // DoEvents processes the window messages queued by Show before any control below
                // is read.
                Application.DoEvents();

                MenuStrip menu = Find<MenuStrip>(form);
                // File must come first, because both tests reach the File menu as Items[0].
                Assert.Equal(new[] { "&File", "&Build" }, menu.Items.Cast<ToolStripItem>().Select(i => i.Text));
                var file = (ToolStripMenuItem)menu.Items[0];
                // OfType keeps only menu items, so separators in the drop-down are not part of the
                // compared sequence.
                Assert.Equal(new[] { "&New model", "&Open model...", "&Save", "Save &as...", "Recent files", "E&xit" },
                    file.DropDownItems.OfType<ToolStripMenuItem>().Select(i => i.Text));

                RepositoryExplorerControl explorer = Find<RepositoryExplorerControl>(form);
                // Find searches only below the explorer, so this tree view is the explorer's own
                // tree and not one elsewhere in the window.
                TreeView repository = Find<TreeView>(explorer);
                Assert.Equal("DALTAVO repository", repository.Nodes[0].Text);

                DocumentsPane documents = Find<DocumentsPane>(form);
                Assert.True(documents.Visible);
                Assert.Null(documents.CurrentDocument);
            }
        }

        [Fact]
        public void NewModelOpensAnEditorTabWithTheModelTree()
        {
            using (MainForm form = new MainForm())
            {
                form.Show();
                var menu = (ToolStripMenuItem)Find<MenuStrip>(form).Items[0];
                // First() takes the first menu item of File's drop-down, which the previous test
                // shows is "&New model".
                menu.DropDownItems.OfType<ToolStripMenuItem>().First().PerformClick();
                Application.DoEvents();

                DocumentsPane documents = Find<DocumentsPane>(form);
                var editor = Assert.IsType<ComponentModelEditor>(documents.CurrentDocument);
                Assert.Equal("Model1.lcm", documents.CurrentDocumentContentPane.FileName);
                Assert.True(editor.IsDirty);
                // The first tree view inside the editor holds the model; its first node is the
                // model's root.
                TreeNode root = Find<TreeView>(editor).Nodes[0];
                Assert.Equal("Model", root.Text.Trim());
                Assert.Contains("IBM i objects", root.Nodes.Cast<TreeNode>().Select(n => n.Text.Trim()));
                // The tab is left dirty: closing the window would ask to save it.
                editor.IsDirty = false;
            }
        }
    }
}
