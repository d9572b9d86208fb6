/*
 * Wraps one document's editor control for a tab page and keeps the per-document state the
 * documents pane reads: file name, new and dirty markers, long title and the objects for the
 * property grid. It sits directly on a TabPage inside a DocumentsPane; FileName, Title and
 * SelectedObjects reach upward through that chain, while Content reaches down to the wrapped
 * editor.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;

namespace Daltavo.VisualStudio
{
	public class DocumentContentPane : UserControl
	{
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Panel contentPane;
		private string fileName = "";
		private bool isNew;
		private object[] selectedObjects = new object[0];
		private string longTitle = "";

		public TabPage TabPage 
		{
			get
			{
				return this.Parent as TabPage;
			}
		}

		public DocumentsPane DocumentsPane 
		{
			get
			{
				Control ctrl = this.Parent;
				// Walks up the parent chain, so the owning pane is found at any depth; returns
				// null until the control is placed inside one.
				while (ctrl != null && !(ctrl is DocumentsPane))
				{
					ctrl = ctrl.Parent;
				}
				DocumentsPane documentsPane = ctrl as DocumentsPane;
				return documentsPane;
			}
		}

		public bool IsNew
		{
			get
			{
				return isNew;
			}
			set
			{
				isNew = value;
			}
		}
		
		public string FileName
		{
			get
			{
				return fileName;
			}

			// The pane must already sit on a TabPage. The new tab text carries no asterisk, so
			// hasDirtyFlag is reset to keep DocumentsPane.RefreshStates from stripping a character
			// that is not there.
			set
			{
				fileName = value;
				TabPage.Text = Path.GetFileName(fileName);
				longTitle = fileName;
				hasDirtyFlag = false;
			}
		}

		public object[] SelectedObjects
		{
			get
			{
				return selectedObjects;
			}
			set
			{
				// Kept even when no pane is found, so it can be pushed to the grid again when this
				// tab is selected.
				selectedObjects = value;
				DocumentsPane documentsPane = DocumentsPane;
				if (documentsPane != null)
				{
					documentsPane.SetSelectedObjects(value);
				}
			}
		}

        public string Title
        {
            set
            {
                TabPage.Text = value;
				longTitle = value;
				hasDirtyFlag = false;
			}
            get
            {
                return TabPage.Text;
            }
        }

		public string LongTitle
		{
			get { return longTitle; }
		}

        public Control Content
        {
			get
			{
				Control ctrl = null;
				if (contentPane.Controls.Count > 0)
				{
					ctrl = contentPane.Controls[0];
				}
				return ctrl;
			}
		}

		private bool hasDirtyFlag;
		public bool HasDirtyFlag
		{
			get { return hasDirtyFlag; }
			set { hasDirtyFlag = value; }
		}

		/// <summary>
		/// A TabPage is searched downward through its first child; any other control is searched
		/// upward through its parents.
		/// </summary>
		public static DocumentContentPane GetDocumentContentPaneOf(Control control)
		{
			DocumentContentPane documentContentPane = null;
			if (control is TabPage)
			{
				TabPage tabPage = (TabPage)control;
				if (tabPage.Controls.Count > 0)
				{
					documentContentPane = tabPage.Controls[0] as DocumentContentPane;
				}
			}
			else
			{
				while (control != null && !(control is DocumentContentPane))
				{
					control = control.Parent;
				}
				documentContentPane = control as DocumentContentPane;
			}

			return documentContentPane;
		}

		public DocumentContentPane(Control documentUI)
		{
			InitializeComponent();

			documentUI.Dock = DockStyle.Fill;
			this.contentPane.Controls.Add(documentUI);
		}

		public bool Save(string saveAs)
		{
			bool ok = true;

			IDocument doc = Content as IDocument;
			if (doc != null)
			{
				// A null saveAs saves under the current file name; on failure the dirty and new
				// markers are left unchanged.
				ok = doc.Save(saveAs ?? this.fileName);
				if (ok)
				{
					doc.IsDirty = false;
					this.IsNew = false;
					if (saveAs != null)
					{
						this.FileName = saveAs;
					}
				}
			}

			return ok;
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
			this.contentPane = new System.Windows.Forms.Panel();
			this.SuspendLayout();
			// 
			// contentPane
			// 
			this.contentPane.Dock = System.Windows.Forms.DockStyle.Fill;
			this.contentPane.Location = new System.Drawing.Point(0, 0);
			this.contentPane.Name = "contentPane";
			this.contentPane.Size = new System.Drawing.Size(565, 517);
			this.contentPane.TabIndex = 1;
			// 
			// DocumentContentPane
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.contentPane);
			this.Name = "DocumentContentPane";
			this.Size = new System.Drawing.Size(565, 517);
			this.ResumeLayout(false);
		}
	}
}
