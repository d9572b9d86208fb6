/*
 * Manages the tabs of open documents, each holding one DocumentContentPane, plus a shared property
 * grid for the selected tab's objects and a tool strip with a close button and the long title.
 * NewFile and OpenFile both go through AddDocument; CloseCurrentTab asks about unsaved changes
 * before removing a tab. UpdateStates hides the tabs, grid, splitter and tool strip when they have
 * nothing to show and is rerun after each tab or selection change. RefreshStates keeps the
 * asterisk on tab captions in step with each document's dirty state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Daltavo.Util;

namespace Daltavo.VisualStudio
{
	public class DocumentsPane : UserControl
	{
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.PropertyGrid propertyGrid;
		private System.Windows.Forms.Splitter splitter1;
		private System.Windows.Forms.TabControl tabControl;
		private System.Windows.Forms.ToolStrip toolStrip;
		private System.Windows.Forms.ToolStripButton closeButton;
		private System.Windows.Forms.ToolStripLabel longTitle;

		public DocumentsPane()
		{
			InitializeComponent();

			closeButton.Text = Localizable.Resources.DispCloseCurrentTab;
			closeButton.Image = Resources.Close;

			UpdateStates();
		}

		public DocumentContentPane CurrentDocumentContentPane
		{
			get
			{
				DocumentContentPane contentPane = null;
				if (tabControl.TabPages.Count > 0)
				{
					TabPage tabPage = tabControl.SelectedTab;
					contentPane = DocumentContentPane.GetDocumentContentPaneOf(tabPage);
				}
				return contentPane;
			}
		}

		public Control CurrentDocument
		{
			get
			{
				Control document = null;
				DocumentContentPane contentPane = CurrentDocumentContentPane;
				if (contentPane != null)
				{
					document = contentPane.Content;
				}
				return document;
			}
		}

		public bool ActivateFile(string filePath)
		{
			// Matching ignores case and surrounding blanks; when no tab matches, the selection is
			// left alone and false is returned.
			filePath = filePath.Trim().ToLowerInvariant();
			bool focused = false;

			foreach (TabPage tabPage in tabControl.TabPages)
			{
				DocumentContentPane contentPane = DocumentContentPane.GetDocumentContentPaneOf(tabPage);
				if (contentPane != null)
				{
					string curFileName = contentPane.FileName.Trim().ToLowerInvariant();
					if (curFileName == filePath)
					{
						tabControl.SelectedTab = tabPage;
						focused = true;
						break;
					}
				}
			}

			return focused;
		}

		private void UpdateStates()
		{
			object[] objects = propertyGrid.SelectedObjects;
			bool anyTab = tabControl.TabCount > 0;
			tabControl.Visible = anyTab;
			// The grid and splitter show only while a tab exists and at least one object is
			// selected; a null or empty array hides them.
			bool anyObjects = anyTab && objects != null && objects.Length > 0;
			splitter1.Visible = anyObjects;
			propertyGrid.Visible = anyObjects;
			toolStrip.Visible = anyTab;
		}

		public void SetSelectedObjects(object[] objects)
		{
			propertyGrid.SelectedObjects = objects;
			UpdateStates();
		}
		
		private void closeButton_Click(object sender, EventArgs e)
		{
			CloseCurrentTab();
		}

		public bool CloseCurrentTab()
		{
			bool ok = true;
			DocumentContentPane currentPane = this.CurrentDocumentContentPane;
			if (currentPane != null && currentPane.TabPage != null)
			{
				IDocument doc = currentPane.Content as IDocument;
				if (doc != null && doc.IsDirty)
				{
					string msg = String.Format(Localizable.Resources.QuerySave, currentPane.FileName);
					// A true answer saves through the top-level MainForm and closes only if that
					// save succeeds; false closes without saving; null keeps the tab and returns
					// false.
					bool? yesNoCancel = Utility.AskAllowCancel(msg);
					if (yesNoCancel ?? false)
					{
						MainForm form = this.TopLevelControl as MainForm;
						if (form != null)
						{
							ok = form.Save();
						}
					}
					else if (yesNoCancel == null)
					{
						ok = false;
					}
				}
				if (ok)
				{
					this.tabControl.TabPages.Remove(currentPane.TabPage);
					UpdateStates();
				}
			}
			return ok;
		}

		public bool CloseAllTabs()
		{
			bool ok = true;
			// Each pass closes the selected tab, so it stops at the first refused close and
			// returns false, leaving that tab and the rest open.
			while (this.tabControl.TabPages.Count > 0 && ok != false)
			{
				ok = CloseCurrentTab();
			}

			return ok;
		}
		
		public DocumentContentPane AddDocument(Control documentUI)
		{
			string title = null;
			IDocument doc = documentUI as IDocument;
			if (doc != null)
			{
				title = doc.Title;
			}
			if (title == null)
			{
				title = "";
			}
			TabPage tabPage = new TabPage();
			DocumentContentPane contentPane = new DocumentContentPane(documentUI);
			tabPage.Controls.Add(contentPane);
			this.tabControl.TabPages.Add(tabPage);
			// The content pane goes onto the tab before Title is set, because Title writes through
			// its parent TabPage.
			tabControl.SelectedTab = tabPage;

			contentPane.Dock = DockStyle.Fill;
            contentPane.Title = title;
            UpdateStates();
            return contentPane;
		}

		public DocumentContentPane NewFile(Control documentUI, string fileNameTemplate, string extTemplate)
		{
			DocumentContentPane contentPane = AddDocument(documentUI);
			contentPane.IsNew = true;
			IDocument doc = documentUI as IDocument;
			if (doc != null)
			{
				doc.IsDirty = true;
			}
			
			// Collects the lower-cased names of all open tabs, including the new tab's still-empty
			// name, so a free name can be picked.
			Dictionary<string, bool> map = new Dictionary<string, bool>();
			foreach (TabPage tabPage in tabControl.TabPages)
			{
				DocumentContentPane tab = DocumentContentPane.GetDocumentContentPaneOf(tabPage);
				if (tab != null)
				{
					map[tab.FileName.Trim().ToLowerInvariant()] = true;
				}
			}

			int postfix = 1;
			while (true)
			{
				// With template "Model" and extension "xml" this tries Model1.xml, then
				// Model2.xml; if model1.xml is already open, the tab gets Model2.xml.
				string fileName = fileNameTemplate + postfix + "." + extTemplate;
				postfix++;

				if (!map.ContainsKey(fileName.Trim().ToLowerInvariant()))
				{
					contentPane.FileName = fileName;
					return contentPane;
				}
			}
		}

		public DocumentContentPane OpenFile(Control documentUI, string fileName)
		{
			DocumentContentPane contentPane = AddDocument(documentUI);
			contentPane.IsNew = false;
			contentPane.FileName = fileName;
			return contentPane;
		}
		
		public void RefreshStates()
		{
			foreach (TabPage tabPage in tabControl.TabPages)
			{
				DocumentContentPane contentPane = (tabPage.Controls.Count > 0) ?
					tabPage.Controls[0] as DocumentContentPane : null;
				if (contentPane != null)
				{
					IDocument doc = contentPane.Content as IDocument;
					// HasDirtyFlag records whether the caption already ends in an asterisk, so the
					// asterisk is added or removed only when the dirty state changes.
					if (doc != null && doc.IsDirty != contentPane.HasDirtyFlag)
					{
						if (doc.IsDirty)
						{
							tabPage.Text += "*";
						}
						else
						{
							tabPage.Text = tabPage.Text.Substring(0, tabPage.Text.Length - 1);
						}
						contentPane.HasDirtyFlag = doc.IsDirty;
					}
				}
			}

			DocumentContentPane currentDocumentContentPane = CurrentDocumentContentPane;
			if (currentDocumentContentPane != null)
			{
				string title = currentDocumentContentPane.LongTitle;
				if (currentDocumentContentPane.IsNew)
				{
					// Documents not yet saved get the localized new-document indicator after their
					// long title.
					title += " " + Localizable.Resources.NewDocumentIndicator;
				}
				this.longTitle.Text = title;
			}
		}

		private void tabControl_Selected(object sender, TabControlEventArgs e)
		{
			DocumentContentPane contentPane = DocumentContentPane.GetDocumentContentPaneOf(e.TabPage);
			if (contentPane != null)
			{
				// The grid is shared by all tabs, so it is reloaded with the objects the newly
				// selected document last set.
				SetSelectedObjects(contentPane.SelectedObjects);
			}
		}

		private void DocumentsPane_Resize(object sender, EventArgs e)
		{
			// Leaves room for the close button plus a 50-pixel margin: at width 591 with a
			// 23-pixel button the title gets 518 pixels, and never less than 1.
			int longTitleWidth = this.Width - closeButton.Width - 50;
			longTitle.Width = Math.Max(1, longTitleWidth);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DocumentsPane));
			this.propertyGrid = new System.Windows.Forms.PropertyGrid();
			this.splitter1 = new System.Windows.Forms.Splitter();
			this.tabControl = new System.Windows.Forms.TabControl();
			this.toolStrip = new System.Windows.Forms.ToolStrip();
			this.closeButton = new System.Windows.Forms.ToolStripButton();
			this.longTitle = new System.Windows.Forms.ToolStripLabel();
			this.toolStrip.SuspendLayout();
			this.SuspendLayout();
			// 
			// propertyGrid
			// 
			this.propertyGrid.Dock = System.Windows.Forms.DockStyle.Right;
			this.propertyGrid.Location = new System.Drawing.Point(360, 25);
			this.propertyGrid.Name = "propertyGrid";
			this.propertyGrid.PropertySort = System.Windows.Forms.PropertySort.Alphabetical;
			this.propertyGrid.Size = new System.Drawing.Size(231, 454);
			this.propertyGrid.TabIndex = 0;
			// 
			// splitter1
			// 
			this.splitter1.Dock = System.Windows.Forms.DockStyle.Right;
			this.splitter1.Location = new System.Drawing.Point(357, 25);
			this.splitter1.Name = "splitter1";
			this.splitter1.Size = new System.Drawing.Size(3, 454);
			this.splitter1.TabIndex = 1;
			this.splitter1.TabStop = false;
			// 
			// tabControl
			// 
			this.tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tabControl.Location = new System.Drawing.Point(0, 25);
			this.tabControl.Name = "tabControl";
			this.tabControl.SelectedIndex = 0;
			this.tabControl.Size = new System.Drawing.Size(357, 454);
			this.tabControl.TabIndex = 2;
			this.tabControl.Selected += new System.Windows.Forms.TabControlEventHandler(this.tabControl_Selected);
			// 
			// toolStrip
			// 
			this.toolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.closeButton,
			this.longTitle});
			this.toolStrip.Location = new System.Drawing.Point(0, 0);
			this.toolStrip.Name = "toolStrip";
			this.toolStrip.Size = new System.Drawing.Size(591, 25);
			this.toolStrip.TabIndex = 3;
			// 
			// closeButton
			// 
			this.closeButton.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
			this.closeButton.Image = ((System.Drawing.Image)(resources.GetObject("closeButton.Image")));
			this.closeButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.closeButton.Name = "closeButton";
			this.closeButton.Size = new System.Drawing.Size(23, 22);
			this.closeButton.Click += new System.EventHandler(this.closeButton_Click);
			// 
			// longTitle
			// 
			this.longTitle.AutoSize = false;
			this.longTitle.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.longTitle.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
			this.longTitle.Name = "longTitle";
			this.longTitle.Overflow = System.Windows.Forms.ToolStripItemOverflow.Never;
			this.longTitle.Size = new System.Drawing.Size(100, 22);
			this.longTitle.Text = "[title]";
			this.longTitle.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// DocumentsPane
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.tabControl);
			this.Controls.Add(this.splitter1);
			this.Controls.Add(this.propertyGrid);
			this.Controls.Add(this.toolStrip);
			this.Name = "DocumentsPane";
			this.Size = new System.Drawing.Size(591, 479);
			this.Resize += new System.EventHandler(this.DocumentsPane_Resize);
			this.toolStrip.ResumeLayout(false);
			this.toolStrip.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
