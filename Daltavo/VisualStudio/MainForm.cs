/*
 * Runs the designer's main window: a menu bar above a repository explorer on the left and a tab
 * pane of documents on the right. Menu handlers create or load model editors through one factory,
 * hand them to the documents pane, and route each editor's selection events to the property
 * display of the pane that hosts it. Loading and saving keep a newline-separated recent-file list
 * in user settings, capped at eight entries, and rebuild the Recent Files menu from it. An
 * Application.Idle handler recomputes which menu items are enabled. The Build command serializes
 * the current model, generates C# from it and compiles that into a library on disk, and the
 * window's bounds and state are read from settings at start and written back on close.
 */
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Daltavo.Util;
using Daltavo.VisualStudio.ComponentModel;
using Daltavo.VisualStudio.ComponentModel.PersistentObjectFeatures;
using Daltavo.VisualStudio.RepositoryExplorer;
using TableEntity = Daltavo.VisualStudio.RepositoryExplorer.TableEntity;
using Microsoft.CSharp;

namespace Daltavo.VisualStudio
{
    /// <summary>
    /// This is the main window of the application.
    /// It hosts the menu bar, the repository explorer and the
    /// document tabs holding the model editors.
    /// </summary>
    public class MainForm : Form
    {
        private IContainer components;
        private MenuStrip toolStrip;
        private ToolStripMenuItem fileItem;
        private Panel panel1;
        private Splitter splitter1;
        private Panel panel2;
        /// <summary>
        /// Tab host for every open editor; its CurrentDocument and CurrentDocumentContentPane drive
        /// the Save, Save As and Build commands.
        /// </summary>
        private DocumentsPane documents;
        private ToolStripMenuItem openModelItem;
        private ToolStripSeparator toolStripMenuItem1;
        private ToolStripMenuItem saveItem;
        private ToolStripMenuItem saveAsItem;
        private ToolStripSeparator toolStripMenuItem2;
        private ToolStripMenuItem exitItem;
        private ToolStripMenuItem newModelItem;
        /// <summary>
        /// Shared by opening and Save As work; the filter is assigned before each ShowDialog call
        /// rather than once here.
        /// </summary>
        private OpenFileDialog openFileDialog;
        private RepositoryExplorerControl repositoryExplorerControl;
        private SaveFileDialog saveFileDialog;
        /// <summary>
        /// Its drop-down items are reused across rebuilds: surplus entries are hidden rather than
        /// removed, so the collection can hold more items than there are recent files.
        /// </summary>
        private ToolStripMenuItem recentFilesItem;
        private ToolStripSeparator toolStripMenuItem3;
        private ToolStripMenuItem buildItem;
        private ToolStripMenuItem buildSelectedModelItem;

        /// <summary>
        /// Constructs the main form.
        /// </summary>
        public MainForm()
        {
            InitializeComponent();

            // Runs after InitializeComponent so the localized strings replace the fixed English
            // texts the designer code assigns.
            Text = Localizable.Resources.DesignerWindowTitle;

            // Menu bar
            fileItem.Text = Localizable.Resources.MenuFile;
            newModelItem.Text = Localizable.Resources.MenuNewModel;
            newModelItem.Image = Resources.NewItem;
            openModelItem.Text = Localizable.Resources.MenuOpenModel;
            openModelItem.Image = Resources.Edit;
            saveItem.Text = Localizable.Resources.MenuSave;
            saveItem.Image = Resources.Save;
            saveAsItem.Text = Localizable.Resources.MenuSaveAs;
            recentFilesItem.Text = Localizable.Resources.MenuRecentFiles;
            exitItem.Text = Localizable.Resources.MenuExit;
            exitItem.Image = Resources.Disconnect;
            buildItem.Text = Localizable.Resources.MenuBuild;
            // Only the image is set here; this item's text depends on the open file and is rebuilt
            // on every idle pass.
            buildSelectedModelItem.Image = Resources.Build;

            // Handler for opening a table
            TableEntity.ViewDataHandler = new TableEntityViewDataHandler(ViewTableData);

            // Get recent files into menu
            UpdateRecentFileListMenu();

            // Restore the position and size of the window
            RestoreWindowBounds();

            // The enabled state of Save, Save As and Build is computed only here, so these items
            // keep their last state until the message queue next empties.
            Application.Idle += new EventHandler(Application_Idle);
        }

        /// <summary>
        /// Restore the position and the size of the window.
        /// </summary>
        private void RestoreWindowBounds()
        {
            // Restore the position from the settings
            if (!Settings.Default.AppWindowBounds.IsEmpty)
            {
                // Bounds are applied before WindowState so that a restored maximized window still
                // has the right normal-size rectangle to return to.
                Rectangle bounds = Settings.Default.AppWindowBounds;
                SetBounds(bounds.Left, bounds.Top, bounds.Width, bounds.Height);

                WindowState = Settings.Default.AppWindowState;
                StartPosition = FormStartPosition.Manual;
            }
            else
            {
                // The default setting "0, 0, 0, 0" gives an empty rectangle, so on first run the
                // window opens maximized.
                WindowState = FormWindowState.Maximized;
                StartPosition = FormStartPosition.CenterScreen;
            }
        }

        /// <summary>
        /// Save the position and the size of the window.
        /// </summary>
        private void SaveWindowBounds()
        {
            Settings.Default.AppWindowState = WindowState;
            // Bounds are stored only in the Normal state, so a window closed while maximized keeps
            // the last normal rectangle; the next start applies that rectangle and then maximizes.
            if (WindowState == FormWindowState.Normal)
                Settings.Default.AppWindowBounds = Bounds;
            Settings.Default.Save();
        }

        /// <summary>
        /// Called when the application is idle (all events are processed).
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Application_Idle(object sender, EventArgs e)
        {
            IDocument document = documents.CurrentDocument as IDocument;
            DocumentContentPane contentPane = documents.CurrentDocumentContentPane;

            // Save As needs only a saveable document, while Save also requires unsaved changes; a
            // current document that is not an IDocument disables both.
            bool isModel = document != null && document.CanSave;
            bool isDirty = document != null && document.IsDirty;

            saveItem.Enabled = isModel && isDirty;
            saveAsItem.Enabled = isModel;

            // Build is keyed to the content pane, not to the editor type; the click handler checks
            // separately for a ComponentModelEditor.
            buildItem.Enabled = contentPane != null;
            if (buildItem.Enabled)
                buildSelectedModelItem.Text = string.Format(Localizable.Resources.MenuGenerateAssembly, contentPane.FileName);

            // Lets the documents pane refresh its own per-tab state on the same idle cycle.
            documents.RefreshStates();
        }

        /// <summary>
        /// Called when a table entity is requested to be displayed (opened).
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="documentUI"></param>
        private void ViewTableData(TableEntity entity, TableDocumentUI documentUI)
        {
            // The entity argument is not used; only the supplied document UI becomes a new tab.
            documents.AddDocument(documentUI);
        }

        /// <summary>
        /// Notify that the window is about to close.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // The base call raises FormClosing, so MainForm_FormClosing runs first and may cancel;
            // the window bounds are saved whether or not the close was cancelled.
            base.OnFormClosing(e);
            SaveWindowBounds();
        }

        /// <summary>
        /// Factory to create the model editor.
        /// </summary>
        /// <returns></returns>
        private static ComponentModelEditor ComponentModelEditorFactory()
        {
            // The one place editors are built, so every new or loaded model gets the same event
            // wiring.
            ComponentModelEditor editor = new ComponentModelEditor();

            // Event handlers

            editor.CurrentEntityChanged += new EventHandler(ComponentModel_CurrentPersistentObjectChanged);
            // Both the entity-changed and object-changed events go to one handler, which reads the
            // editor's CurrentPersistentObject in either case.
            editor.CurrentPersistentObjectChanged += new EventHandler(ComponentModel_CurrentPersistentObjectChanged);
            editor.ShowObjectPropertiesRequested += new ComponentModelEditorShowObjectPropertiesEventHandler(ComponentModel_ShowObjectPropertiesRequested);
            editor.ShowObjectList = true;

            return editor;
        }

        /// <summary>
        /// Called when the Exit button is pressed to exit the main application.
        /// </summary>
        private void exitItem_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Called when the New DALTAVO Component Model button is pressed.
        /// </summary>
        private void newModelItem_Click(object sender, EventArgs e)
        {
            ComponentModelEditor editor = ComponentModelEditorFactory();
            editor.NewDocument();
            // The extension "lcm" matches the *.lcm pattern used by the open and save dialogs.
            documents.NewFile(editor, "Model", "lcm");
        }

        /// <summary>
        /// Called when the Open DALTAVO Component Model button is pressed.
        /// </summary>
        private void openModelItem_Click(object sender, EventArgs e)
        {
            LoadDaltavoComponentModel(null);
        }

        /// <summary>
        /// Loads a DALTAVO Component Model file.
        /// </summary>
        /// <param name="fileName">The file name of the model to load. If null, present
        /// an open dialog.</param>
        private void LoadDaltavoComponentModel(string fileName)
        {
            // A null name means the call came from the Open menu; if the dialog is cancelled the
            // name stays null and nothing further happens.
            if (fileName == null)
            {
                openFileDialog.Filter = componentModelFileFilter;
                if (openFileDialog.ShowDialog() == DialogResult.OK)
                    fileName = openFileDialog.FileName;
            }

            // When ActivateFile returns true no second editor is created, so the same path is not
            // loaded twice.
            if (fileName != null && !documents.ActivateFile(fileName))
            {
                ComponentModelEditor editor = ComponentModelEditorFactory();
                try
                {
                    // Loading comes before the recent-list update and the tab creation, so a file
                    // that fails to load is not recorded; the unused editor is disposed in the
                    // catch block.
                    editor.LoadDocument(fileName);
                    AddToRecentFileList(fileName);
                    documents.OpenFile(editor, fileName);
                }
                catch (Exception exc)
                {
                    editor.Dispose();
                    Utility.ShowError(exc);
                }
            }
        }

        /// <summary>
        /// Called when the current entity has changed in the model editor.
        /// </summary>
        /// <param name="sender">The model editor.</param>
        /// <param name="e"></param>
        private static void ComponentModel_CurrentPersistentObjectChanged(object sender, EventArgs e)
        {
            ComponentModelEditor editor = sender as ComponentModelEditor;
            if (editor != null)
            {
                // Notify the property grid (if any) that the current object has changed
                ShowObjectProperties(editor, editor.CurrentPersistentObject);
            }
        }

        /// <summary>
        /// Called when the model editor has requested to display
        /// a particular object's properties.
        /// </summary>
        /// <param name="sender">The model editor.</param>
        /// <param name="args"></param>
        private static void ComponentModel_ShowObjectPropertiesRequested(object sender, ComponentModelEditorShowObjectPropertiesEventArgs args)
        {
            ComponentModelEditor editor = sender as ComponentModelEditor;
            if (editor != null)
            {
                // Notify the property grid (if any) that the current object has changed
                ShowObjectProperties(editor, args.Object);
            }
        }

        /// <summary>
        /// Notifies the content pane containing the model editor that the current object
        /// has changed.
        /// </summary>
        /// <param name="editor"></param>
        /// <param name="obj"></param>
        private static void ShowObjectProperties(ComponentModelEditor editor, object obj)
        {
            // Only objects implementing IProperties are shown; anything else, null included,
            // leaves an empty array that clears the selection.
            object[] objectsToShow = new object[0];
            if (obj is IProperties)
                objectsToShow = new object[] {obj};

            // A null result means the editor is not hosted in a content pane, and nothing is
            // updated.
            DocumentContentPane contentPane = DocumentContentPane.GetDocumentContentPaneOf(editor);
            if (contentPane != null)
                contentPane.SelectedObjects = objectsToShow;
        }

        /// <summary>
        /// Saves the current document.
        /// </summary>
        /// <returns>True if the document was saved; false if the user canceled.</returns>
        public bool Save()
        {
            bool isSaved = true;

            try
            {
                DocumentContentPane contentPane = documents.CurrentDocumentContentPane;
                // With no current pane nothing is saved and the method still returns true.
                if (contentPane != null)
                {
                    // If is a new file, use SaveAs()
                    if (contentPane.IsNew)
                        isSaved = SaveAs();
                    else
                        isSaved = contentPane.Save(null);
                }
            }
            catch (Exception exc)
            {
                // Any exception from either save path is shown to the user and reported as not
                // saved.
                isSaved = false;
                Utility.ShowError(exc);
            }

            return isSaved;
        }

        /// <summary>
        /// Saves the current document, presenting a file dialog for
        /// the file name.
        /// </summary>
        /// <returns>True if the document was saved; false if the user canceled the dialog.</returns>
        public bool SaveAs()
        {
            bool isSaved = true;

            try
            {
                DocumentContentPane contentPane = documents.CurrentDocumentContentPane;
                if (contentPane != null)
                {
                    // Set to false before the dialog so a cancelled dialog returns false, which
                    // callers treat as a cancelled save.
                    isSaved = false;
                    saveFileDialog.Filter = componentModelFileFilter;
                    if (saveFileDialog.ShowDialog() == DialogResult.OK)
                    {
                        string fileName = saveFileDialog.FileName;
                        isSaved = contentPane.Save(fileName);
                        if (isSaved)
                            AddToRecentFileList(fileName);
                    }
                }
            }
            catch (Exception exc)
            {
                Utility.ShowError(exc);
            }

            return isSaved;
        }

        /// <summary>
        /// Adds the file to the recent files list.
        /// </summary>
        /// <param name="path">The file to add to the list.</param>
        private void AddToRecentFileList(string path)
        {
            // Entries are stored oldest first, newest last. Example: "a\nb\nc" plus "B" drops "b"
            // (case and surrounding spaces ignored), appends "B" and stores "a\nc\nB"; a ninth
            // entry pushes out the first, oldest one.
            string settingsRecentFiles = Settings.Default.RecentFiles;
            string[] separators = new string[] {"\n"};
            var recentFiles =
                new List<string>(settingsRecentFiles.Split(separators, StringSplitOptions.RemoveEmptyEntries));

            // Remove path from recent files list
            string normalizedPath = path.Trim().ToLowerInvariant();
            // Removal stops at the first match, so one earlier entry for the same path is removed
            // before it is re-added at the end.
            for (int i = 0; i < recentFiles.Count; i++)
            {
                string fileName = recentFiles[i];
                if (fileName.Trim().ToLowerInvariant() == normalizedPath)
                {
                    recentFiles.RemoveAt(i);
                    break;
                }
            }

            //Insert path as most recent file
            recentFiles.Add(path);

            // Remove oldest file if too many
            while (recentFiles.Count > 8)
                recentFiles.RemoveAt(0);

            // Save the settings
            Settings.Default.RecentFiles = string.Join("\n", recentFiles.ToArray());
            // The settings are saved at once, so the list persists even if the application later
            // ends without closing normally.
            Settings.Default.Save();

            // Update the menu
            UpdateRecentFileListMenu();
        }

        /// <summary>
        /// Updates the recent list files menu from the settings.
        /// </summary>
        private void UpdateRecentFileListMenu()
        {
            ToolStripItemCollection items = recentFilesItem.DropDownItems;

            string settingsRecentFiles = Settings.Default.RecentFiles;

            // Update the list with the saved settings
            string[] separators = new string[] {"\n"};
            // Empty entries are dropped, so the default empty setting gives zero files and
            // disables the menu.
            string[] recentFiles = settingsRecentFiles.Split(separators, StringSplitOptions.RemoveEmptyEntries);

            recentFilesItem.Enabled = recentFiles.Length > 0;
            for (int i = 0; i < recentFiles.Length; i++)
            {
                // Reads the list backwards, so the newest file is item 1. Example: stored
                // "a\nc\nB" shows "&1 B", "&2 c", "&3 a".
                string fileName = recentFiles[recentFiles.Length - i - 1];
                ToolStripItem menuItem;

                // New menu items are created only when the list is longer than any earlier one;
                // otherwise the existing item at that position is reused.
                if (i >= items.Count)
                {
                    menuItem = new ToolStripMenuItem();
                    items.Add(menuItem);
                }
                else
                    menuItem = items[i];

                menuItem.Visible = true;
                // The leading "&" makes the number the item's keyboard mnemonic; the plain path
                // goes into Tag for the click handler.
                menuItem.Text = "&" + (i + 1) + " " + fileName;
                menuItem.Tag = fileName;
            }

            // Items beyond the current count are hidden rather than removed, and keep their old
            // text and tag.
            for (int i = recentFiles.Length; i < items.Count; i++)
                items[i].Visible = false;
        }

        /// <summary>
        /// Called when the Save item has been pressed.
        /// </summary>
        private void saveItem_Click(object sender, EventArgs e)
        {
            Save();
        }

        /// <summary>
        /// Called when the Save As item has been pressed.
        /// </summary>
        private void saveAsItem_Click(object sender, EventArgs e)
        {
            SaveAs();
        }

        /// <summary>
        /// Called when the form is to close.
        /// </summary>
        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Notify whether all documents have been closed, i.e. whether the user
            // has cancelled the saving of some of the documents.
            e.Cancel = !documents.CloseAllTabs();
        }

        /// <summary>
        /// Called when a recent file item has been pressed.
        /// </summary>
        private void recentFilesItem_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            if (e.ClickedItem != null)
            {
                // Tag holds the path set by UpdateRecentFileListMenu; the same loader as Open is
                // used, so an already open file is just activated.
                string settingsRecentFiles = e.ClickedItem.Tag as string;
                if (settingsRecentFiles != null)
                    LoadDaltavoComponentModel(settingsRecentFiles);
            }
        }

        /// <summary>
        /// Builds the current model into a .dll: serialize the editor's model to a string, generate
        /// C# source from it, then compile that source to the chosen path.
        /// </summary>
        private void buildSelectedModelItem_Click(object sender, EventArgs e)
        {
            try
            {
                ComponentModelEditor editor = documents.CurrentDocument as ComponentModelEditor;
                DocumentContentPane contentPane = documents.CurrentDocumentContentPane;
                if (editor != null)
                {
                    string assemblyFileName = null;
                    using (SaveFileDialog saveDialog = new SaveFileDialog())
                    {
                        // The title is the sender's text, which the idle handler has formatted
                        // with the current file name.
                        saveDialog.Title = ((ToolStripMenuItem) sender).Text;
                        // The dialog proposes the model's file name without its extension, with
                        // .dll added on save.
                        saveDialog.FileName = Path.GetFileNameWithoutExtension(contentPane.FileName);
                        saveDialog.DefaultExt = ".dll";
                        saveDialog.Filter = ".NET Assembly|*.dll";
                        saveDialog.AddExtension = true;
                        saveDialog.OverwritePrompt = true;

                        if (saveDialog.ShowDialog() == DialogResult.OK)
                        {
                            assemblyFileName = saveDialog.FileName;
                        }
                    }

                    // A cancelled dialog leaves the name null and ends the build without
                    // generating anything.
                    if (assemblyFileName != null)
                    {
                        CodeDomProvider codeProvider = CodeDomProvider.CreateProvider("CSharp");

                        // Get the model of the editor
                        string codeModel;
                        using (StringWriter writer = new StringWriter())
                        {
                            // The model text comes from the editor's in-memory state, so unsaved
                            // edits are included in the build.
                            editor.Save(writer);
                            codeModel = writer.ToString();
                        }

                        // Generate the code
                        string compilationUnitCode;
                        using (StringWriter writer = new StringWriter())
                        {
                            ComponentModel.CodeGenerator generator = new ComponentModel.CodeGenerator();
                            // The generator receives the serialized model and a C# CodeDom
                            // provider, and writes one compilation unit into the writer.
                            generator.GenerateCode(codeModel, codeProvider, writer);

                            compilationUnitCode = writer.ToString();
                        }

                        // Compile the code
                        CSharpCodeProvider csProvider = new CSharpCodeProvider();
                        {
                            var compilerParams = new CompilerParameters();
                            {
                                // Generate an assembly
                                compilerParams.OutputAssembly = assemblyFileName;
                                compilerParams.GenerateExecutable = true;
                                compilerParams.IncludeDebugInformation = false;
                                compilerParams.GenerateInMemory = false;
                                compilerParams.WarningLevel = 3;
                                compilerParams.TreatWarningsAsErrors = false;
                                // The compiler options ask for a library with optimization; the
                                // result is written to the file chosen above, not kept in memory.
                                compilerParams.CompilerOptions = "/target:library /optimize";

                                // Add the assembly references
                                string directory = Path.GetDirectoryName(Application.ExecutablePath);
                                // EntityModel.dll is looked up in an "assemblies" folder next to
                                // the running executable; the other references are framework
                                // assemblies.
                                directory = Path.Combine(directory, "assemblies");

                                compilerParams.ReferencedAssemblies.Add("mscorlib.dll");
                                compilerParams.ReferencedAssemblies.Add("System.dll");
                                compilerParams.ReferencedAssemblies.Add("System.Data.dll");
                                compilerParams.ReferencedAssemblies.Add("System.Xml.dll");
                                compilerParams.ReferencedAssemblies.Add(Path.Combine(directory, "EntityModel.dll"));

                                // The generated source is compiled as a single string, so the
                                // errors form can show it together with the diagnostics.
                                CompilerResults results = csProvider.CompileAssemblyFromSource(compilerParams, compilationUnitCode);
                                // CompilerResults.Errors holds warnings as well as errors, so any
                                // diagnostic at warning level 3 or below shows the errors form
                                // instead of the success message.
                                if (results.Errors.Count > 0)
                                {
                                    using (CompileErrorsForm errorsForm = new CompileErrorsForm(compilationUnitCode, results))
                                    {
                                        errorsForm.Icon = this.Icon;
                                        errorsForm.ShowDialog();
                                    }
                                }
                                else
                                {
                                    // Only the file name, without its folder, goes into the
                                    // success message.
                                    string fileName = Path.GetFileName(assemblyFileName);
                                    string message =
                                        string.Format(Localizable.Resources.ModelAssemblyGeneratedSuccessfully, fileName);

                                    ShowMessage(message);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // Any exception along the way, including one from code generation, ends the build
                // with its message in an error box.
                ShowError(exc.Message);
            }
        }

        /// <summary>
        /// Uses the form's title as the caption, so message boxes carry the localized window title.
        /// </summary>
        private void ShowMessage(string message)
        {
            MessageBox.Show(message, Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        private void ShowError(string message)
        {
            MessageBox.Show(message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Disposes the designer's component container when called with disposing set to true; the
        /// base call handles the form's own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Controls are added fill panel first and menu last; docking runs in reverse order of
        /// addition, so the menu takes the top, the explorer panel and the splitter (Left by
        /// default) take the left side, and the documents panel fills the rest.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new ComponentResourceManager(typeof (MainForm));
            this.toolStrip = new System.Windows.Forms.MenuStrip();
            this.fileItem = new System.Windows.Forms.ToolStripMenuItem();
            this.newModelItem = new System.Windows.Forms.ToolStripMenuItem();
            this.openModelItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
            this.saveItem = new System.Windows.Forms.ToolStripMenuItem();
            this.saveAsItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem2 = new System.Windows.Forms.ToolStripSeparator();
            this.recentFilesItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem3 = new System.Windows.Forms.ToolStripSeparator();
            this.exitItem = new System.Windows.Forms.ToolStripMenuItem();
            this.buildItem = new System.Windows.Forms.ToolStripMenuItem();
            this.buildSelectedModelItem = new System.Windows.Forms.ToolStripMenuItem();
            this.panel1 = new System.Windows.Forms.Panel();
            this.repositoryExplorerControl = new Daltavo.VisualStudio.RepositoryExplorer.RepositoryExplorerControl();
            this.splitter1 = new System.Windows.Forms.Splitter();
            this.panel2 = new System.Windows.Forms.Panel();
            this.documents = new Daltavo.VisualStudio.DocumentsPane();
            this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            this.toolStrip.SuspendLayout();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStrip
            // 
            this.toolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileItem,
            this.buildItem});
            this.toolStrip.Location = new System.Drawing.Point(0, 0);
            this.toolStrip.Name = "toolStrip";
            this.toolStrip.Size = new System.Drawing.Size(862, 24);
            this.toolStrip.TabIndex = 0;
            // 
            // fileItem
            // 
            this.fileItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.newModelItem,
            this.openModelItem,
            this.toolStripMenuItem1,
            this.saveItem,
            this.saveAsItem,
            this.toolStripMenuItem2,
            this.recentFilesItem,
            this.toolStripMenuItem3,
            this.exitItem});
            this.fileItem.Name = "fileItem";
            this.fileItem.Size = new System.Drawing.Size(35, 20);
            this.fileItem.Text = "&File";
            // 
            // newModelItem
            // 
            this.newModelItem.Name = "newModelItem";
            this.newModelItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.N)));
            this.newModelItem.Size = new System.Drawing.Size(279, 22);
            this.newModelItem.Text = "New DALTAVO Component Model ...";
            this.newModelItem.Click += new System.EventHandler(this.newModelItem_Click);
            // 
            // openModelItem
            // 
            this.openModelItem.Name = "openModelItem";
            this.openModelItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.O)));
            this.openModelItem.Size = new System.Drawing.Size(279, 22);
            this.openModelItem.Text = "Open DALTAVO Component Model ...";
            this.openModelItem.Click += new System.EventHandler(this.openModelItem_Click);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new System.Drawing.Size(276, 6);
            // 
            // saveItem
            // 
            this.saveItem.Name = "saveItem";
            this.saveItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.S)));
            this.saveItem.Size = new System.Drawing.Size(279, 22);
            this.saveItem.Text = "Save";
            this.saveItem.Click += new System.EventHandler(this.saveItem_Click);
            // 
            // saveAsItem
            // 
            this.saveAsItem.Name = "saveAsItem";
            this.saveAsItem.Size = new System.Drawing.Size(279, 22);
            this.saveAsItem.Text = "Save As";
            this.saveAsItem.Click += new System.EventHandler(this.saveAsItem_Click);
            // 
            // toolStripMenuItem2
            // 
            this.toolStripMenuItem2.Name = "toolStripMenuItem2";
            this.toolStripMenuItem2.Size = new System.Drawing.Size(276, 6);
            // 
            // recentFilesItem
            // 
            this.recentFilesItem.Name = "recentFilesItem";
            this.recentFilesItem.Size = new System.Drawing.Size(279, 22);
            this.recentFilesItem.Text = "Recent Files";
            this.recentFilesItem.DropDownItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.recentFilesItem_DropDownItemClicked);
            // 
            // toolStripMenuItem3
            // 
            this.toolStripMenuItem3.Name = "toolStripMenuItem3";
            this.toolStripMenuItem3.Size = new System.Drawing.Size(276, 6);
            // 
            // exitItem
            // 
            this.exitItem.Name = "exitItem";
            this.exitItem.Size = new System.Drawing.Size(279, 22);
            this.exitItem.Tag = "";
            this.exitItem.Text = "Exit";
            this.exitItem.Click += new System.EventHandler(this.exitItem_Click);
            // 
            // buildItem
            // 
            this.buildItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.buildSelectedModelItem});
            this.buildItem.Name = "buildItem";
            this.buildItem.Size = new System.Drawing.Size(41, 20);
            this.buildItem.Text = "&Build";
            // 
            // buildSelectedModelItem
            // 
            this.buildSelectedModelItem.Name = "buildSelectedModelItem";
            this.buildSelectedModelItem.ShortcutKeys = System.Windows.Forms.Keys.F6;
            this.buildSelectedModelItem.Size = new System.Drawing.Size(154, 22);
            this.buildSelectedModelItem.Text = "Build (Model)";
            this.buildSelectedModelItem.Click += new System.EventHandler(this.buildSelectedModelItem_Click);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.repositoryExplorerControl);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Left;
            this.panel1.Location = new System.Drawing.Point(0, 24);
            this.panel1.Name = "panel1";
            this.panel1.Padding = new System.Windows.Forms.Padding(3, 0, 0, 3);
            this.panel1.Size = new System.Drawing.Size(246, 407);
            this.panel1.TabIndex = 1;
            // 
            // repositoryExplorerControl
            // 
            this.repositoryExplorerControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.repositoryExplorerControl.Location = new System.Drawing.Point(3, 0);
            this.repositoryExplorerControl.Name = "repositoryExplorerControl";
            this.repositoryExplorerControl.ShowPropertyGrid = true;
            this.repositoryExplorerControl.Size = new System.Drawing.Size(243, 404);
            this.repositoryExplorerControl.TabIndex = 0;
            // 
            // splitter1
            // 
            this.splitter1.Location = new System.Drawing.Point(246, 24);
            this.splitter1.Name = "splitter1";
            this.splitter1.Size = new System.Drawing.Size(3, 407);
            this.splitter1.TabIndex = 2;
            this.splitter1.TabStop = false;
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.documents);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel2.Location = new System.Drawing.Point(249, 24);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(613, 407);
            this.panel2.TabIndex = 3;
            // 
            // documents
            // 
            this.documents.Dock = System.Windows.Forms.DockStyle.Fill;
            this.documents.Location = new System.Drawing.Point(0, 0);
            this.documents.Name = "documents";
            this.documents.Size = new System.Drawing.Size(613, 407);
            this.documents.TabIndex = 0;
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(862, 431);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.splitter1);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.toolStrip);
            this.Icon = ((System.Drawing.Icon) (resources.GetObject("$this.Icon")));
            this.Name = "MainForm";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            this.toolStrip.ResumeLayout(false);
            this.toolStrip.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Initialized once when the type is first used and shared by the open and save dialogs;
        /// the pattern matches the "lcm" extension given to new models.
        /// </summary>
        private static readonly string componentModelFileFilter = Localizable.Resources.rc_106 + "|*.lcm";

        #endregion
    }
}
