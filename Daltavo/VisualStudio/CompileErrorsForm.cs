/*
 * Shows the source text that failed to compile beside a list of its compiler errors, and moves the
 * caret to an error's line when that error is double-clicked. The constructor fills one row per
 * error and keeps each CompilerError in the row's Tag, so the double-click handler can read its
 * line back.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.CodeDom.Compiler;

namespace Daltavo.VisualStudio
{
	public class CompileErrorsForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label messageLabel;
		private System.Windows.Forms.ListView errorList;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.RichTextBox sourceBox;
		private System.Windows.Forms.Splitter splitter1;
		private System.Windows.Forms.ColumnHeader columnMessage;
		private System.Windows.Forms.ColumnHeader columnLineNo;
		private System.Windows.Forms.ColumnHeader columnColNo;

		/// <summary>
		/// Localized captions overwrite the designer's placeholder texts; an empty cr.Errors leaves
		/// the list empty.
		/// </summary>
		public CompileErrorsForm(string sourceCode, CompilerResults cr)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			this.Text = Localizable.Resources.ModelBuildErrorTitle;
			messageLabel.Text = Localizable.Resources.ModelBuildErrorMessage;
			columnMessage.Text = Localizable.Resources.ModelBuildErrorDesc;
			columnColNo.Text = Localizable.Resources.ModelBuildErrorColNo;
			columnLineNo.Text = Localizable.Resources.ModelBuildErrorLineNo;

			sourceBox.Text = sourceCode;
			foreach (CompilerError error in cr.Errors)
			{
				// The order here must match the designer's column order: message, line, column.
				string[] items = { error.ErrorText, error.Line.ToString(), error.Column.ToString() };
				ListViewItem item = new ListViewItem(items);
				item.Tag = error;
				errorList.Items.Add(item);
			}
		}

		private void errorList_DoubleClick(object sender, System.EventArgs e)
		{
			if (errorList.SelectedItems.Count > 0)
			{
				ListViewItem item = errorList.SelectedItems[0];
				CompilerError error = item.Tag as CompilerError;
				if (error != null)
				{
					int lineIndex = Math.Max(0, error.Line - 1);
					int charIndex = sourceBox.GetFirstCharIndexFromLine(lineIndex);
					// GetFirstCharIndexFromLine returns -1 for a line past the end of the text,
					// and this clamp turns that into the start of the text.
					sourceBox.SelectionStart = Math.Max(0, charIndex);
					sourceBox.SelectionLength = 0 ;
					sourceBox.Focus();
				}
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.messageLabel = new System.Windows.Forms.Label();
            this.errorList = new System.Windows.Forms.ListView();
            this.columnMessage = new System.Windows.Forms.ColumnHeader();
            this.columnLineNo = new System.Windows.Forms.ColumnHeader();
            this.columnColNo = new System.Windows.Forms.ColumnHeader();
            this.sourceBox = new System.Windows.Forms.RichTextBox();
            this.splitter1 = new System.Windows.Forms.Splitter();
            this.SuspendLayout();
            // 
            // messageLabel
            // 
            this.messageLabel.Dock = System.Windows.Forms.DockStyle.Top;
            this.messageLabel.Location = new System.Drawing.Point(0, 0);
            this.messageLabel.Name = "messageLabel";
            this.messageLabel.Padding = new System.Windows.Forms.Padding(5);
            this.messageLabel.Size = new System.Drawing.Size(627, 47);
            this.messageLabel.TabIndex = 0;
            this.messageLabel.Text = "[Message]";
            // 
            // errorList
            // 
            this.errorList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnMessage,
            this.columnLineNo,
            this.columnColNo});
            this.errorList.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.errorList.FullRowSelect = true;
            this.errorList.Location = new System.Drawing.Point(0, 317);
            this.errorList.Name = "errorList";
            this.errorList.Size = new System.Drawing.Size(627, 108);
            this.errorList.TabIndex = 1;
            this.errorList.UseCompatibleStateImageBehavior = false;
            this.errorList.View = System.Windows.Forms.View.Details;
            this.errorList.DoubleClick += new System.EventHandler(this.errorList_DoubleClick);
            // 
            // columnMessage
            // 
            this.columnMessage.Text = "Message";
            this.columnMessage.Width = 500;
            // 
            // columnLineNo
            // 
            this.columnLineNo.Text = "Line";
            this.columnLineNo.Width = 61;
            // 
            // columnColNo
            // 
            this.columnColNo.Text = "Col";
            // 
            // sourceBox
            // 
            this.sourceBox.DetectUrls = false;
            this.sourceBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.sourceBox.Location = new System.Drawing.Point(0, 47);
            this.sourceBox.Name = "sourceBox";
            this.sourceBox.ReadOnly = true;
            this.sourceBox.Size = new System.Drawing.Size(627, 270);
            this.sourceBox.TabIndex = 2;
            this.sourceBox.Text = "";
            this.sourceBox.WordWrap = false;
            // 
            // splitter1
            // 
            this.splitter1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.splitter1.Location = new System.Drawing.Point(0, 314);
            this.splitter1.Name = "splitter1";
            this.splitter1.Size = new System.Drawing.Size(627, 3);
            this.splitter1.TabIndex = 3;
            this.splitter1.TabStop = false;
            // 
            // CompileErrorsForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(627, 425);
            this.Controls.Add(this.splitter1);
            this.Controls.Add(this.sourceBox);
            this.Controls.Add(this.errorList);
            this.Controls.Add(this.messageLabel);
            this.Name = "CompileErrorsForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "CompileErrorsForm";
            this.ResumeLayout(false);

		}
		#endregion
	}
}
