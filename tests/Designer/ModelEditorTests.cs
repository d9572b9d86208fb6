// The model (.lcm) jobs of the designer's main window, run through MainForm's own handlers, the
// editor's tree actions and drops, and the property grid's descriptors as a user runs them; the
// modal windows they open (file dialog, save question) are answered by Answers.
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Daltavo.VisualStudio;
using Daltavo.VisualStudio.ComponentModel;
using Microsoft.CSharp;
using Tests.RepositoryExplorer;
using Xunit;

namespace Tests.Designer
{
    /// <summary>
    /// xUnit builds a new instance for each test and disposes it afterwards, so every test gets its
    /// own temporary folder and its own shown MainForm.
    /// </summary>
    public class ModelEditorTests : IDisposable
    {
        /// <summary>A model with one function, as a drag of it from the repository leaves it.</summary>
        const string OrdersModel = "<Document xmlns:d1p1=\"http://schemas.datacontract.org/2004/07/Daltavo.VisualStudio.ComponentModel.PersistentObjects\" xmlns:i=\"http://www.w3.org/2001/XMLSchema-instance\" z:Id=\"1\" xmlns:z=\"http://schemas.microsoft.com/2003/10/Serialization/\" xmlns=\"www.daltavo.com\">"
            + "<Name xmlns=\"http://schemas.datacontract.org/2004/07/Daltavo.VisualStudio.ComponentModel\">Orders</Name><d1p1:Connection z:Id=\"2\"><d1p1:Port>0</d1p1:Port></d1p1:Connection>"
            + "<d1p1:ContextClass>OrdersContext</d1p1:ContextClass><d1p1:Dta z:Size=\"0\" /><d1p1:Dtq z:Size=\"0\" /><d1p1:FldHlp>false</d1p1:FldHlp><d1p1:FldRes>Embedded</d1p1:FldRes><d1p1:Flds z:Size=\"0\" /><d1p1:FormatVer>1</d1p1:FormatVer>"
            + "<d1p1:Functions z:Size=\"1\"><d1p1:Function z:Id=\"3\"><Parent z:Ref=\"1\" i:nil=\"true\" xmlns=\"http://schemas.datacontract.org/2004/07/Daltavo.VisualStudio.ComponentModel\" /><Name xmlns=\"http://schemas.datacontract.org/2004/07/Daltavo.VisualStudio.ComponentModel\">GETORDER</Name>"
            + "<d1p1:LocalFields z:Size=\"0\" /><d1p1:Params z:Size=\"0\" /><d1p1:Proc>SALES</d1p1:Proc><d1p1:WorkingLists z:Size=\"0\" /></d1p1:Function></d1p1:Functions>"
            + "<d1p1:LLocks z:Size=\"0\" /><d1p1:Languages z:Size=\"0\" /><d1p1:MVarRes>Embedded</d1p1:MVarRes><d1p1:MVars z:Size=\"0\" /><d1p1:ModelVer>1.0.0.0</d1p1:ModelVer><d1p1:Namespace>Acme.Sales</d1p1:Namespace>"
            + "<d1p1:OSCommands z:Size=\"0\" /><d1p1:Programs z:Size=\"0\" /><d1p1:SVars z:Size=\"0\" /><d1p1:SpoolFileCollections z:Size=\"0\" /><d1p1:Tables z:Size=\"0\" /><d1p1:Views z:Size=\"0\" /></Document>";

        /// <summary>
        /// The "N" format writes the Guid as 32 hex digits without hyphens, which gives each test
        /// instance a folder name of its own.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), "lcm-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// An Answers made with no action, kept for the whole test and disposed after the form.
        /// </summary>
        readonly Answers unexpected = new Answers();
        MainForm form;

        public ModelEditorTests()
        {
            Directory.CreateDirectory(folder);
            // The setting is cleared so that recent-file checks see only the files this test
            // opens; it holds paths joined by "\n", as the eight-files test shows.
            Settings.Default.RecentFiles = "";
            form = new MainForm();
            form.Show();
        }

        public void Dispose()
        {
            // The form is disposed before the folder is removed; the recursive delete then takes
            // every model and assembly the test wrote.
            form.Dispose();
            unexpected.Dispose();
            Directory.Delete(folder, true);
        }

        object Call(string handler, params object[] args)
        {
            // Reflection reaches MainForm's private instance handlers, so a test runs the same
            // code a menu click does. A wrong name makes GetMethod return null and the Invoke call
            // then throws, and an exception raised inside the handler arrives wrapped in a
            // TargetInvocationException.
            return typeof(MainForm).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, args);
        }

        T Field<T>(string name)
        {
            // Reads a private field of the form; a wrong type argument throws
            // InvalidCastException.
            return (T)typeof(MainForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        DocumentsPane Documents
        {
            get { return Field<DocumentsPane>("documents"); }
        }

        ComponentModelEditor Editor
        {
            get { return (ComponentModelEditor)Documents.CurrentDocument; }
        }

        int Tabs
        {
            // Single requires exactly one TabControl directly among the pane's controls; its
            // TabCount is the number of open documents.
            get { return Documents.Controls.OfType<TabControl>().Single().TabCount; }
        }

        string Model(string name)
        {
            string file = Path.Combine(folder, name);
            // Each call overwrites the file with the one-function model, so several tests can
            // reuse the same file name.
            File.WriteAllText(file, OrdersModel);
            return file;
        }

        /// <summary>Opens a model as a click on its entry in the Recent files menu does.</summary>
        void OpenRecent(string file)
        {
            ToolStripMenuItem recent = Field<ToolStripMenuItem>("recentFilesItem");
            // Entries are matched by their Tag, which holds the full path, and not by their Text,
            // which carries an accelerator prefix such as "&1 "; First throws when the path is not
            // on the menu.
            ToolStripItem item = recent.DropDownItems.Cast<ToolStripItem>().First(i => (string)i.Tag == file);
            // The drop-down handler is called directly with the chosen item, so the menu never has
            // to be opened.
            Call("recentFilesItem_DropDownItemClicked", recent, new ToolStripItemClickedEventArgs(item));
        }

        static Control[] All(Control control)
        {
            // Flattens the control tree in pre-order, each child followed by all of its
            // descendants; the control passed in is not part of the result.
            return control.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c))).ToArray();
        }

        /// <summary>Types a path into a save dialog and presses its Save button.</summary>
        static Action<Form> Choose(string path)
        {
            return f =>
            {
                // The file-name box is taken to be the first editable drop-down combo box found in
                // the dialog's controls.
                All(f).OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
                All(f).OfType<Button>().First(b => b.Text == "Save").PerformClick();
            };
        }

        /// <summary>The node at the path of keys below the model's root, its parents expanded as clicks on them do.</summary>
        static Entity Node(ComponentModelEditor editor, params string[] path)
        {
            // For each key the current entity is expanded first, as a click on it would, and only
            // then is the child looked up. When the last key has no child the result is null (the
            // delete test relies on this), while a missing key earlier in the path makes the next
            // Expand call throw.
            Entity entity = editor.Document.EntityContainer.RootEntity;
            foreach (string key in path)
            {
                entity.Expand();
                entity = entity.FindChild(key);
            }
            return entity;
        }

        /// <summary>Selects the node and clicks the button of the action on the editor's action strip.</summary>
        static void Act(ComponentModelEditor editor, string action, params string[] path)
        {
            // Activating the node first makes the strip offer that node's actions; Single then
            // throws unless exactly one available button carries the action's text.
            Node(editor, path).Activate();
            ToolStrip strip = editor.Controls.OfType<ToolStrip>().Single();
            ToolStripItem button = strip.Items.Cast<ToolStripItem>().Single(i => i.Available && i.Text == action);
            // ToolStrip.OnItemClicked is protected, so it is invoked by reflection to raise
            // ItemClicked for the button as a real click would.
            typeof(ToolStrip).GetMethod("OnItemClicked", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(strip, new object[] { new ToolStripItemClickedEventArgs(button) });
        }

        /// <summary>Drags the node at one path over the node at the other and drops it there, as the mouse does.</summary>
        static void Drop(ComponentModelEditor editor, string[] from, params string[] onto)
        {
            EntityDragContainer dragged = new EntityDragContainer();
            // The container carries the drag item that the source node itself supplies.
            dragged.Add(Node(editor, from).DragInfo.DraggedItem);
            Entity target = Node(editor, onto);
            // The target's TreeView node is read by reflection from its peer, so the drop can be
            // aimed at that node's place on screen.
            TreeNode node = (TreeNode)target.peer.GetType().GetProperty("TreeNode").GetValue(target.peer);
            // DragEventArgs carries screen coordinates, so a point 2 pixels inside the node's
            // top-left corner is converted from tree coordinates; at (10, 40) in the tree it
            // becomes the tree's screen origin plus (12, 42).
            System.Drawing.Point at = node.TreeView.PointToScreen(new System.Drawing.Point(node.Bounds.X + 2, node.Bounds.Y + 2));
            // A key state of 0 means no mouse button or modifier key is held; Move is both the
            // allowed and the proposed effect.
            DragEventArgs args = new DragEventArgs(new DataObject(dragged), 0, at.X, at.Y, DragDropEffects.Move, DragDropEffects.Move);
            // Enter, Over and Drop are raised on the tree view in that order, the sequence a real
            // mouse drag produces, all with the same arguments.
            foreach (string handler in new[] { "OnDragEnter", "OnDragOver", "OnDragDrop" })
                typeof(Control).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(node.TreeView, new object[] { args });
        }

        static string Key(PersistentObject obj)
        {
            // RuntimeIdentity is the key that Node paths use for objects; the cast throws if it is
            // not a string.
            return (string)obj.RuntimeIdentity;
        }

        static string Text(ComponentModelEditor editor)
        {
            StringWriter writer = new StringWriter();
            // Saving to a StringWriter gives the exact text a file save writes, so models can be
            // compared as strings without touching disk.
            editor.Save(writer);
            return writer.ToString();
        }

        /// <summary>Opens the Orders model and gives its function a local field, a working list with that field as column, and a program with a parameter.</summary>
        ComponentModelEditor EditOrders(string file)
        {
            // Loading makes the new editor the current document, which the Editor property then
            // returns.
            Call("LoadDaltavoComponentModel", file);
            ComponentModelEditor editor = Editor;
            var function = editor.Document.Root.Functions[0];
            Act(editor, "New local field", "FUNCTIONS", Key(function), "LFIELDS");
            Act(editor, "New working list", "FUNCTIONS", Key(function), "LISTS");
            // Dropping the new local field on the list's COLS node gives the working list a column
            // bound to that same field object, which the round-trip test checks with Assert.Same.
            Drop(editor, new[] { "FUNCTIONS", Key(function), "LFIELDS", Key(function.LocalFields[0]) },
                "FUNCTIONS", Key(function), "LISTS", Key(function.WorkingLists[0]), "COLS");
            Act(editor, "New program", "IBM", "PROGRAM");
            Act(editor, "New string parameter", "IBM", "PROGRAM", Key(editor.Document.Root.IbmPrograms[0]), "PARAMS");
            return editor;
        }

        /// <summary>
        /// Build > Generate assembly's steps as MainForm takes them: the editor's model to C# by the
        /// CodeGenerator, compiled by the C# provider against EntityModel.dll (MainForm takes the copy
        /// in "assemblies" beside the program; here the one the tests load).
        /// </summary>
        CompilerResults Build(string assembly, out string code)
        {
            StringWriter source = new StringWriter();
            // The generator reads the model as saved text, not the live document, so what is
            // compiled is exactly what Save would write.
            new Daltavo.VisualStudio.ComponentModel.CodeGenerator().GenerateCode(Text(Editor), CodeDomProvider.CreateProvider("CSharp"), source);
            code = source.ToString();
            CompilerParameters parameters = new CompilerParameters
            {
                OutputAssembly = assembly,
                GenerateExecutable = true,
                WarningLevel = 3,
                CompilerOptions = "/target:library /optimize",
            };
            parameters.ReferencedAssemblies.AddRange(new[] { "mscorlib.dll", "System.dll", "System.Data.dll", "System.Xml.dll", typeof(LorvaVel.EntityModel.Context).Assembly.Location });
            // The output file is written only when compilation succeeds (the errors test checks
            // that none is left); callers read Errors from the returned results.
            return new CSharpCodeProvider().CompileAssemblyFromSource(parameters, code);
        }

        [Fact]
        public void ModelIsSavedAndOpenedAgainEqual()
        {
            string file = Model("Orders.lcm");
            ComponentModelEditor editor = EditOrders(file);
            var function = editor.Document.Root.Functions[0];
            Assert.Same(function.LocalFields[0], function.WorkingLists[0].Fields[0].Field);
            string model = Text(editor);
            Assert.True(editor.IsDirty);
            // a save that fails (the file's place taken by a folder) reports false and leaves the model unsaved
            File.Delete(file);
            Directory.CreateDirectory(file);
            Assert.False(form.Save());
            Assert.True(editor.IsDirty);
            // With the folder gone, the next Save can write the file at the same path.
            Directory.Delete(file);

            // No Answers is set up here: a model opened from a file is saved to its own path
            // without a dialog.
            Assert.True(form.Save());
            Assert.False(editor.IsDirty);
            Assert.Equal(model, File.ReadAllText(file));
            // Closing succeeds without any question because the saved model is no longer dirty.
            Assert.True(Documents.CloseCurrentTab());

            // The file can be reopened from Recent files because loading it added its path to that
            // menu.
            OpenRecent(file);
            // NotSame shows that a new editor was built from the file instead of the closed one
            // being reused.
            Assert.NotSame(editor, Editor);
            Assert.False(Editor.IsDirty);
            Assert.Equal(model, Text(Editor));
            function = Editor.Document.Root.Functions[0];
            // After a save and a load, the column still refers to the local field object itself,
            // not to a copy of it.
            Assert.Same(function.LocalFields[0], function.WorkingLists[0].Fields[0].Field);
            // Parameters get back their program as Parent when the model is loaded.
            Assert.Same(Editor.Document.Root.IbmPrograms[0], Editor.Document.Root.IbmPrograms[0].Parameters[0].Parent);
        }

        [Fact]
        public void NewModelIsSavedAsTheChosenFile()
        {
            // Runs the New model handler with no sender, as the menu item does.
            Call("newModelItem_Click", null, EventArgs.Empty);
            Act(Editor, "New OS command", "IBM", "OSCOMMAND");
            Act(Editor, "New user spool file collection", "IBM", "SPOOLFILE");
            string model = Text(Editor);
            string file = Path.Combine(folder, "New.lcm");

            // A new model has no file yet, so Save opens a save dialog; Choose types the path into
            // it and presses Save, and the Answers is disposed once Save returns.
            using (new Answers(Choose(file)))
                Assert.True(form.Save());

            Assert.Equal(model, File.ReadAllText(file));
            Assert.False(Documents.CurrentDocumentContentPane.IsNew);
            Assert.Equal(file, Documents.CurrentDocumentContentPane.FileName);
            // Only this path is listed, because the constructor cleared the recent files before
            // the test.
            Assert.Equal(file, Settings.Default.RecentFiles);
        }

        [Fact]
        public void RecentFilesKeepTheLastEightNewestLastAndAnOpenModelIsOnlyActivated()
        {
            // Nine files, M1.lcm to M9.lcm, one more than the list keeps.
            string[] files = Enumerable.Range(1, 9).Select(i => Model("M" + i + ".lcm")).ToArray();
            foreach (string file in files)
                Call("LoadDaltavoComponentModel", file);
            Assert.Equal(9, Tabs);
            // After nine loads the setting lists M2 to M9, oldest first, joined by "\n"; M1 has
            // dropped out.
            Assert.Equal(string.Join("\n", files.Skip(1)), Settings.Default.RecentFiles);
            // The menu shows the setting in reverse: its first entry, numbered "&1 ", is the
            // newest file, M9.
            Assert.Equal("&1 " + files[8], Field<ToolStripMenuItem>("recentFilesItem").DropDownItems[0].Text);

            // M4 is already open, so opening it again adds no tab and only makes its tab current.
            OpenRecent(files[3]);
            Assert.Equal(9, Tabs);
            Assert.Equal(files[3], Documents.CurrentDocumentContentPane.FileName);
        }

        [Fact]
        public void ClosingADirtyModelAsksToSaveIt()
        {
            string file = Model("Orders.lcm");
            Call("LoadDaltavoComponentModel", file);
            Act(Editor, "New program", "IBM", "PROGRAM");

            // The save question is answered with Cancel; Shown must hold exactly one message, and
            // its text names the file.
            using (Answers cancel = new Answers(Answers.Press(DialogResult.Cancel)))
            {
                // A cancelled question makes CloseCurrentTab return false, leaving the tab open
                // and the file as it was written.
                Assert.False(Documents.CloseCurrentTab());
                Assert.Contains("Orders.lcm", cancel.Shown.Single());
            }
            Assert.Equal(1, Tabs);
            Assert.Equal(OrdersModel, File.ReadAllText(file));

            string model = Text(Editor);
            // Answering Yes when the window closes saves the dirty model before the form is
            // disposed.
            using (new Answers(Answers.Press(DialogResult.Yes)))
                form.Close();
            Assert.True(form.IsDisposed);
            Assert.Equal(model, File.ReadAllText(file));
        }

        [Fact]
        public void WindowBoundsAreKeptBetweenRuns()
        {
            // The bounds are set in the Normal state, the state the new window is then expected to
            // open in.
            form.WindowState = FormWindowState.Normal;
            form.SetBounds(40, 30, 700, 500);
            // Closing a shown, non-modal form also disposes it, so a fresh MainForm is built and
            // shown; Dispose later disposes this new one.
            form.Close();

            form = new MainForm();
            form.Show();
            Assert.Equal(FormWindowState.Normal, form.WindowState);
            Assert.Equal(new System.Drawing.Rectangle(40, 30, 700, 500), form.Bounds);
        }

        [Fact]
        public void ObjectsAreDeletedAndShifted()
        {
            Call("newModelItem_Click", null, EventArgs.Empty);
            Act(Editor, "New program", "IBM", "PROGRAM");
            string program = Key(Editor.Document.Root.IbmPrograms[0]);
            Act(Editor, "New string parameter", "IBM", "PROGRAM", program, "PARAMS");
            Act(Editor, "New numeric parameter", "IBM", "PROGRAM", program, "PARAMS");
            // This is the live list of the program, so the moves and deletes below show up in it
            // without reading it again.
            var parameters = Editor.Document.Root.IbmPrograms[0].Parameters;
            var numeric = parameters[1];

            // Moving the second parameter up puts it at index 0.
            Act(Editor, "Move up", "IBM", "PROGRAM", program, "PARAMS", Key(numeric));
            Assert.Same(numeric, parameters[0]);
            string stringParameter = Key(parameters[1]);
            Act(Editor, "Delete", "IBM", "PROGRAM", program, "PARAMS", stringParameter);
            Assert.Equal(1, parameters.Count);
            Assert.Same(numeric, parameters[0]);
            // Deleting the object also removes its node, so the path no longer leads to anything.
            Assert.Null(Node(Editor, "IBM", "PROGRAM", program, "PARAMS", stringParameter));
        }

        [Fact]
        public void ADropThatAddsNothingLeavesTheModelDirty()
        {
            Call("LoadDaltavoComponentModel", Model("Orders.lcm"));
            var function = Editor.Document.Root.Functions[0];
            Act(Editor, "New local field", "FUNCTIONS", Key(function), "LFIELDS");
            string model = Text(Editor);

            // The field is dropped on the logical locks node, which takes nothing from it.
            Drop(Editor, new[] { "FUNCTIONS", Key(function), "LFIELDS", Key(function.LocalFields[0]) }, "LLOCKS");

            Assert.Equal(model, Text(Editor));
            // The editor was already dirty from the new field; the refused drop must neither
            // change the text nor clear that flag.
            Assert.True(Editor.IsDirty);
        }

        [Fact]
        public void BlankOrRepeatedNameIsRefused()
        {
            Call("newModelItem_Click", null, EventArgs.Empty);
            Act(Editor, "New program", "IBM", "PROGRAM");
            Act(Editor, "New program", "IBM", "PROGRAM");
            var first = Editor.Document.Root.IbmPrograms[0];
            var second = Editor.Document.Root.IbmPrograms[1];
            // The grid edits through the descriptors the object hands it.
            PropertyDescriptor name = TypeDescriptor.GetProperties(second, new Attribute[] { BrowsableAttribute.Yes })["LocalName"];

            string kept = second.LocalName;

            Assert.Throws<InvalidPropertyValueException>(() => name.SetValue(second, "  "));
            // A name that differs from the first program's only by a trailing space counts as a
            // repeat and is refused too.
            Assert.Throws<InvalidPropertyValueException>(() => name.SetValue(second, first.LocalName + " "));
            // A refused value leaves the name as it was.
            Assert.Equal(kept, second.LocalName);
            name.SetValue(second, "PRICES");
            Assert.Equal("PRICES", second.LocalName);
            // The tree node shows the new name while its key, the runtime identity, still finds
            // it.
            Assert.Equal("PRICES", Node(Editor, "IBM", "PROGRAM", Key(second)).Text);
        }

        [Fact]
        public void BuildGivesAnAssemblyWhoseContextIsAnEntityModelContext()
        {
            ComponentModelEditor editor = EditOrders(Model("Orders.lcm"));
            // More objects of several kinds are added so that the generator has code to write for
            // each of them.
            Act(editor, "New numeric parameter", "IBM", "PROGRAM", Key(editor.Document.Root.IbmPrograms[0]), "PARAMS");
            Act(editor, "New OS command", "IBM", "OSCOMMAND");
            Act(editor, "New parameter", "IBM", "OSCOMMAND", Key(editor.Document.Root.IbmOSCommands[0]));
            Act(editor, "New user spool file collection", "IBM", "SPOOLFILE");
            Act(editor, "New queue spool file collection", "IBM", "SPOOLFILE");
            Act(editor, "New string data area", "IBM", "DTA");
            Act(editor, "New numeric data area", "IBM", "DTA");
            Act(editor, "New data queue", "IBM", "OSDTQ");
            Act(editor, "New logical lock", "LLOCKS");
            string assembly = Path.Combine(folder, "Orders.dll");
            string code;

            Assert.Empty(Build(assembly, out code).Errors);

            // The type name joins the model's Namespace, Acme.Sales, and its ContextClass,
            // OrdersContext; passing true makes GetType throw if the type is missing.
            Type context = Assembly.LoadFrom(assembly).GetType("Acme.Sales.OrdersContext", true);
            Assert.True(typeof(LorvaVel.EntityModel.Context).IsAssignableFrom(context));
        }

        [Fact]
        public void ModelThatDoesNotCompileShowsItsErrors()
        {
            string file = Model("Orders.lcm");
            Call("LoadDaltavoComponentModel", file);
            // The descriptor is taken from the model's root object, which carries the context
            // class name.
            PropertyDescriptor contextClass = TypeDescriptor.GetProperties(Editor.Document.Root, new Attribute[] { BrowsableAttribute.Yes })["ContextClass"];
            // The context class takes the name that begins its namespace, which then no longer leads to the model's other classes.
            contextClass.SetValue(Editor.Document.Root, "Acme");
            string code;
            CompilerResults results = Build(Path.Combine(folder, "Orders.dll"), out code);

            string[] errors;
            // The errors window is built but never shown; its single ListView has one item per
            // compiler error.
            using (CompileErrorsForm shown = new CompileErrorsForm(code, results))
                errors = All(shown).OfType<ListView>().Single().Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();
            Assert.NotEmpty(errors);
            Assert.Contains(errors, e => e.Contains("Sales"));
            // The failed compile wrote no assembly file.
            Assert.False(File.Exists(Path.Combine(folder, "Orders.dll")));

            // Set back after the Build, the name is what Save writes.
            contextClass.SetValue(Editor.Document.Root, "OrdersContext");
            // Save succeeds without a dialog because the model came from a file.
            Assert.True(form.Save());
            Assert.Contains(">OrdersContext</d1p1:ContextClass>", File.ReadAllText(file));
        }
    }
}
