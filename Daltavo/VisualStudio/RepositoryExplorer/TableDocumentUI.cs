/*
 * Shows the rows of one repository table, or of a view under a base table, in a grid that the user
 * can edit and save. Execute looks up the table named by DocumentObject, loads its data and
 * accepts it, so that later change checks see only the user's edits. Edit mode is nothing more
 * than the grid's ReadOnly flag. UpdateUI derives the toolbar buttons and the error panel from
 * that flag and from the message list, so it runs after every state change. Save and Cancel end
 * any pending edit before checking for changes, then commit through the schema table or reject the
 * changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Daltavo.VisualStudio.SchemaModel;
using Daltavo.Util;
using Daltavo.VisualStudio.Localizable;

namespace Daltavo.VisualStudio.RepositoryExplorer
{
    internal class TableDocumentUI : UserControl, DocumentUIBase, IDocument
    {
        /// <summary>
        /// Created on first read of DocumentObject, so callers never see null through the property.
        /// </summary>
        private TableDocumentObject documentObject = null;
        /// <summary>
        /// Set by Execute only when a lookup succeeds; a later failed lookup unbinds the grid but
        /// leaves this value in place.
        /// </summary>
        private TableBase schemaTable = null;

        private IContainer components = null;
        private DataGridView dataGridView;
        private ToolStrip toolStrip1;
        private ToolStripButton editButton;
        private ToolStripButton saveButton;
        private ToolStripButton cancelButton;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripButton deleteRowButton;
        private Panel messagePanel;
        private Splitter splitter;
        private ListView messageListView;
        private ColumnHeader columnText;
        private ColumnHeader columnId;
        private ToolStripButton insertDbNullButton;

        public TableDocumentObject DocumentObject
        {
            get
            {
                if (documentObject == null)
                    documentObject = new TableDocumentObject();
                return documentObject;
            }
        }

        /// <summary>
        /// Null while the grid is unbound, or bound to anything other than a DataTable.
        /// </summary>
        private DataTable DataTable
        {
            get { return dataGridView.DataSource as DataTable; }
        }

        private TableBase SchemaTable
        {
            get { return schemaTable; }
        }
        
        /// <summary>
        /// The localized texts replace the designer's default captions. The grid starts ReadOnly,
        /// so UpdateUI shows only the Edit button.
        /// </summary>
        public TableDocumentUI()
        {
            InitializeComponent();
            editButton.Text = Resources.EditTableContent;
            saveButton.Text = Resources.SaveTableContent;
            cancelButton.Text = Resources.CancelEditTableContent;
            deleteRowButton.Text = Resources.DeleteRowInEditTableContent;
            insertDbNullButton.Text = Resources.SetDbNullInEditTableContent;

            UpdateUI();
        }

        /// <summary>
        /// With a null repository no lookup happens and only UpdateUI runs.
        /// </summary>
        public void Execute(Schema repository)
        {
            if (repository != null && DocumentObject != null)
            {
                TableDocumentObject doc = DocumentObject;
                TableBase table = null;
                // A non-empty BaseName means Name is a logical table (view) under that base table.
                // The base table is found by BaseName and Library first, then the view is matched
                // by Name; if either lookup misses, table stays null.
                if (doc.BaseName.Length > 0)
                {
                    TableRef tableRef = new TableRef(doc.BaseName, doc.Library);
                    TableSearchConstraint filter = new TableSearchConstraint.NameIn(new TableRef[] { tableRef });
                    Daltavo.VisualStudio.SchemaModel.Table baseTable = Utility.First<TableBase, Daltavo.VisualStudio.SchemaModel.Table>(repository.GetTables(filter));
                    if (baseTable != null)
                    {
                        LogicalTableSearchConstraint viewFilter = new LogicalTableSearchConstraint.NameIn(new string[] {doc.Name});
                        table = Utility.First<Daltavo.VisualStudio.SchemaModel.View>(baseTable.GetLogicalTables(viewFilter));
                    }
                }
                else
                {
                    TableRef tableRef = new TableRef(doc.Name, doc.Library);
                    TableSearchConstraint filter = new TableSearchConstraint.NameIn(new TableRef[] { tableRef });
                    table = Utility.First<TableBase, Daltavo.VisualStudio.SchemaModel.Table>(repository.GetTables(filter));
                }

                if (table != null)
                {
                    schemaTable = table;
                    DataTable dt = table.GetData();
                    // Marks every loaded row Unchanged, so GetChanges returns null in Save and
                    // Cancel until the user edits something.
                    dt.AcceptChanges();
                    dataGridView.DataSource = dt;
                }
                else
                {
                    // The lookup failed, so the grid is cleared and the DataTable property becomes
                    // null.
                    dataGridView.DataSource = null;
                }
            }

            UpdateUI();
        }

        #region DocumentUIBase Members

        DocumentObjectBase DocumentUIBase.DocumentObject
        {
            get { return DocumentObject; }
        }

        #endregion

        /// <summary>
        /// Callers must call UpdateUI afterwards, because this only flips ReadOnly. Leaving edit
        /// mode also drops any shown save errors.
        /// </summary>
        private void SetEditMode(bool editMode)
        {
            dataGridView.ReadOnly = !editMode;

            if (!editMode)
            {
                ClearMessages();
            }
        }

        private void editButton_Click(object sender, EventArgs e)
        {
            SetEditMode(true);
            UpdateUI();
        }

        /// <summary>
        /// A cell reports ReadOnly while the grid is read-only, so this does nothing outside edit
        /// mode. The value is written both to the cell and, by column name, to the bound row, so
        /// the DataRow holds DBNull even if the cell edit is never committed.
        /// </summary>
        private void setDbNullButton_Click(object sender, EventArgs e)
        {
            DataGridViewCell currentCell = dataGridView.CurrentCell;
            if (currentCell == null || currentCell.ReadOnly)
            {
                return;
            }
            currentCell.Value = Convert.DBNull;
            DataRowView row = currentCell.OwningRow.DataBoundItem as DataRowView;
            if (row != null)
            {
                row[currentCell.OwningColumn.Name] = Convert.DBNull;
            }
        }

        private void saveButton_Click(object sender, EventArgs e)
        {
            // End cell edit, and commit ONLY the cell edit, not the whole datatable.
            dataGridView.EndEdit();

            // Commit table row edit
            DataTable dt = DataTable;
            try
            {
                // Pushes a pending row edit into the DataTable so that GetChanges sees it.
                CurrencyManager cm = (CurrencyManager)this.dataGridView.BindingContext[dt];
                cm.EndCurrentEdit();

                bool proceedToCommit = true;
                // With nothing changed, proceedToCommit stays true, so the control still leaves
                // edit mode.
                if (dt.GetChanges() == null)
                {
                    Utility.ShowMessage(Resources.TableContentEditNoChange);
                }
                else
                {
                    string message = Resources.QueryCommitTableContentEdit;
                    Dictionary<DataRowState, int> rowCountDict = GetChangedRowCount(dt);
                    int modifyCount = rowCountDict.ContainsKey(DataRowState.Modified) ? rowCountDict[DataRowState.Modified] : 0;
                    int addCount = rowCountDict.ContainsKey(DataRowState.Added) ? rowCountDict[DataRowState.Added] : 0;
                    int deleteCount = rowCountDict.ContainsKey(DataRowState.Deleted) ? rowCountDict[DataRowState.Deleted] : 0;

                    // The resource takes modified, added and deleted counts as {0}, {1} and {2};
                    // for example two edited rows and one new row give 2, 1, 0.
                    message = string.Format(message, modifyCount, addCount, deleteCount);
                    proceedToCommit = Utility.Ask(message);

                    if (proceedToCommit)
                    {
                        TableBase.Message[] errorMessages;
                        // SaveChanges is called with true first, and with false only when that
                        // call returned no messages. The messages shown are from whichever call
                        // ran last.
                        schemaTable.SaveChanges(true, dt, out errorMessages);
                        proceedToCommit = (errorMessages == null || errorMessages.Length == 0);
                        if (proceedToCommit)
                        {
                            schemaTable.SaveChanges(false, dt, out errorMessages);
                            proceedToCommit = (errorMessages == null || errorMessages.Length == 0);
                        }

                        // Display error messages
                        ClearMessages();
                        if (errorMessages != null && errorMessages.Length > 0)
                        {
                            foreach (TableBase.Message m in errorMessages)
                            {
                                string[] row = new string[] { m.Id, m.Text };
                                ListViewItem lvi = new ListViewItem(row);
                                this.messageListView.Items.Add(lvi);
                            }
                        }
                    }
                }
                
                // False when the user declined or a save returned messages; the grid then stays in
                // edit mode with its changes kept.
                if (proceedToCommit)
                {
                    dt.AcceptChanges();
                    SetEditMode(false);
                }
                UpdateUI();
            }
            catch (Exception ex)
            {
                // UpdateUI is skipped here, so edit mode and the message panel stay as they were
                // before the failure.
                Utility.ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Counts changed rows by RowState; only states that occur get a key, which is why the
        /// caller checks ContainsKey. For example, three edited rows and one deleted row give
        /// {Modified: 3, Deleted: 1}. This relies on GetChanges being non-null, which the caller
        /// ensures.
        /// </summary>
        private Dictionary<DataRowState, int> GetChangedRowCount(DataTable dt)
        {
            Dictionary<DataRowState, int> rowCountDict  = new Dictionary<DataRowState,int>();

            // get changes from DataTable
            DataTable changes = dt.GetChanges();
            foreach (DataRow dr in changes.Rows)
            {
                if (!rowCountDict.ContainsKey(dr.RowState))
                {
                    rowCountDict[dr.RowState] = 0;
                }

                rowCountDict[dr.RowState]++;
            }

            return rowCountDict;
        }

        private void ClearMessages()
        {
            messageListView.Items.Clear();
        }

        /// <summary>
        /// Every visible control state is recomputed from the grid's ReadOnly flag and the message
        /// count, not tracked separately.
        /// </summary>
        private void UpdateUI()
        {
            bool editMode = !dataGridView.ReadOnly;
            editButton.Visible = !editMode;
            saveButton.Visible = editMode;
            cancelButton.Visible = editMode;
            deleteRowButton.Visible = editMode;
            insertDbNullButton.Visible = editMode;
            dataGridView.AllowUserToDeleteRows = editMode;

            // Display Message Panel
            bool hasMessage = messageListView.Items.Count > 0;
            splitter.Visible = hasMessage;
            messagePanel.Visible = hasMessage;

            // Set Column size
            if (hasMessage)
            {
                // Sizes both columns to their headers once there are rows to show.
                messageListView.AutoResizeColumns(ColumnHeaderAutoResizeStyle.HeaderSize);
            }
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            DataTable dt = DataTable;
            bool proceedToCancel = true;
            // A cell or row still being edited is ended first, so it counts as a change and is
            // reverted with the others. With no changes, edit mode is left without asking.
            if (dt != null && dataGridView.EndEdit())
                ((CurrencyManager)this.dataGridView.BindingContext[dt]).EndCurrentEdit();
            if (dt != null && dt.GetChanges() != null)
            {
                proceedToCancel = Utility.Ask(Resources.QueryCancelTableContentEdit);
                if (proceedToCancel)
                {
                    // Pending grid and row edits are cancelled before RejectChanges, which
                    // restores edited and deleted rows and drops added ones. Declining the prompt
                    // keeps edit mode and all changes.
                    dataGridView.CancelEdit();
                    CurrencyManager cm = (CurrencyManager)this.dataGridView.BindingContext[dt];
                    cm.CancelCurrentEdit();
                    dt.RejectChanges();
                }
            }

            if (proceedToCancel)
            {
                SetEditMode(false);
                UpdateUI();
            }
        }

        /// <summary>
        /// Deleting a row that was added in this session detaches it instead of marking it Deleted,
        /// so it drops out of the add count rather than being counted as deleted.
        /// </summary>
        private void deleteRowButton_Click(object sender, EventArgs e)
        {
            DataRowView dr = dataGridView.CurrentRow == null ? null : dataGridView.CurrentRow.DataBoundItem as DataRowView;
            if (dr != null)
            {
                // Deleting the bound DataRow (Mono's grid drops only its own row on Rows.Remove)
                // removes the grid row too. That row is what the Deleted count reports.
                dr.Delete();
            }
        }

        #region IDocument Members

        /// <summary>
        /// Built as Name, then " | ", then Server.
        /// </summary>
        public string Title
        {
            get
            {
                string title = "";
                if (DocumentObject != null)
                {
                    TableDocumentObject obj = DocumentObject;
                    title = obj.Name + " | " + obj.Server;
                }
                return title;
            }
        }

        /// <summary>
        /// The document never reports unsaved changes and rejects Save; table edits are committed
        /// only through the Save toolbar button.
        /// </summary>
        bool IDocument.IsDirty
        {
            get { return false; }
            set { }
        }

        bool IDocument.CanSave
        {
            get { return false; }
        }

        bool IDocument.Save(string path)
        {
            return false;
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Controls added later are docked first, so the tool strip takes the top, the message
        /// panel the bottom, the splitter sits above the panel and the grid fills the rest. The
        /// grid starts ReadOnly, and the panel and splitter start hidden until UpdateUI finds
        /// messages.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(TableDocumentUI));
            this.dataGridView = new DataGridView();
            this.toolStrip1 = new ToolStrip();
            this.editButton = new ToolStripButton();
            this.saveButton = new ToolStripButton();
            this.cancelButton = new ToolStripButton();
            this.toolStripSeparator1 = new ToolStripSeparator();
            this.deleteRowButton = new ToolStripButton();
            this.insertDbNullButton = new ToolStripButton();
            this.messagePanel = new Panel();
            this.messageListView = new ListView();
            this.columnId = new ColumnHeader();
            this.columnText = new ColumnHeader();
            this.splitter = new Splitter();
            ((ISupportInitialize)this.dataGridView).BeginInit();
            this.toolStrip1.SuspendLayout();
            this.messagePanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // dataGridView
            // 
            this.dataGridView.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView.Dock = DockStyle.Fill;
            this.dataGridView.Location = new Point(0, 25);
            this.dataGridView.Name = "dataGridView";
            this.dataGridView.ReadOnly = true;
            this.dataGridView.Size = new Size(572, 154);
            this.dataGridView.TabIndex = 0;
            // 
            // toolStrip1
            // 
            this.toolStrip1.Items.AddRange(new ToolStripItem[] {
                this.editButton,
                this.saveButton,
                this.cancelButton,
                this.toolStripSeparator1,
                this.deleteRowButton,
                this.insertDbNullButton});
            this.toolStrip1.Location = new Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new Size(572, 25);
            this.toolStrip1.TabIndex = 1;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // editButton
            // 
            this.editButton.Image = (Image)resources.GetObject("editButton.Image");
            this.editButton.ImageTransparentColor = Color.Magenta;
            this.editButton.Name = "editButton";
            this.editButton.Size = new Size(45, 22);
            this.editButton.Text = "Edit";
            this.editButton.Click += new EventHandler(this.editButton_Click);
            // 
            // saveButton
            // 
            this.saveButton.Image = (Image)resources.GetObject("saveButton.Image");
            this.saveButton.ImageTransparentColor = Color.Magenta;
            this.saveButton.Name = "saveButton";
            this.saveButton.Size = new Size(51, 22);
            this.saveButton.Text = "Save";
            this.saveButton.Click += new EventHandler(this.saveButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.Image = (Image)resources.GetObject("cancelButton.Image");
            this.cancelButton.ImageTransparentColor = Color.Magenta;
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new Size(59, 22);
            this.cancelButton.Text = "Cancel";
            this.cancelButton.Click += new EventHandler(this.cancelButton_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new Size(6, 25);
            // 
            // deleteRowButton
            // 
            this.deleteRowButton.Image = (Image)resources.GetObject("deleteRowButton.Image");
            this.deleteRowButton.ImageTransparentColor = Color.Magenta;
            this.deleteRowButton.Name = "deleteRowButton";
            this.deleteRowButton.Size = new Size(82, 22);
            this.deleteRowButton.Text = "Delete Row";
            this.deleteRowButton.Click += new EventHandler(this.deleteRowButton_Click);
            // 
            // insertDbNullButton
            // 
            this.insertDbNullButton.Image = (Image)resources.GetObject("insertDbNullButton.Image");
            this.insertDbNullButton.ImageTransparentColor = Color.Magenta;
            this.insertDbNullButton.Name = "insertDbNullButton";
            this.insertDbNullButton.Size = new Size(92, 22);
            this.insertDbNullButton.Text = "Insert DB Null";
            this.insertDbNullButton.Click += new EventHandler(this.setDbNullButton_Click);
            // 
            // messagePanel
            // 
            this.messagePanel.Controls.Add(this.messageListView);
            this.messagePanel.Dock = DockStyle.Bottom;
            this.messagePanel.Location = new Point(0, 182);
            this.messagePanel.Name = "messagePanel";
            this.messagePanel.Size = new Size(572, 151);
            this.messagePanel.TabIndex = 2;
            this.messagePanel.Visible = false;
            // 
            // messageListView
            // 
            this.messageListView.Columns.AddRange(new ColumnHeader[] {
                this.columnId,
                this.columnText});
            this.messageListView.Dock = DockStyle.Fill;
            this.messageListView.FullRowSelect = true;
            this.messageListView.HeaderStyle = ColumnHeaderStyle.Nonclickable;
            this.messageListView.Location = new Point(0, 0);
            this.messageListView.MultiSelect = false;
            this.messageListView.Name = "messageListView";
            this.messageListView.Size = new Size(572, 151);
            this.messageListView.TabIndex = 0;
            this.messageListView.UseCompatibleStateImageBehavior = false;
            this.messageListView.View = System.Windows.Forms.View.Details;
            // 
            // columnId
            // 
            this.columnId.Text = "ID";
            // 
            // columnText
            // 
            this.columnText.Text = "Error";
            // 
            // splitter
            // 
            this.splitter.Dock = DockStyle.Bottom;
            this.splitter.Location = new Point(0, 179);
            this.splitter.Name = "splitter";
            this.splitter.Size = new Size(572, 3);
            this.splitter.TabIndex = 3;
            this.splitter.TabStop = false;
            this.splitter.Visible = false;
            // 
            // TableDocumentUI
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.dataGridView);
            this.Controls.Add(this.splitter);
            this.Controls.Add(this.messagePanel);
            this.Controls.Add(this.toolStrip1);
            this.Name = "TableDocumentUI";
            this.Size = new Size(572, 333);
            ((ISupportInitialize)this.dataGridView).EndInit();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.messagePanel.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
