namespace Daltavo.VisualStudio.RepositoryExplorer
{
    partial class ViewHelpText
    {
        private System.ComponentModel.IContainer components = null;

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
            this.contentBox = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // contentBox
            // 
            this.contentBox.BackColor = System.Drawing.SystemColors.Window;
            this.contentBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.contentBox.Location = new System.Drawing.Point(7, 7);
            this.contentBox.Multiline = true;
            this.contentBox.Name = "contentBox";
            this.contentBox.ReadOnly = true;
            this.contentBox.Size = new System.Drawing.Size(523, 320);
            this.contentBox.TabIndex = 0;
            this.contentBox.Enter += new System.EventHandler(this.contentBox_Enter);
            // 
            // ViewHelpText
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(537, 334);
            this.Controls.Add(this.contentBox);
            this.Name = "ViewHelpText";
            this.Padding = new System.Windows.Forms.Padding(7);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.TextBox contentBox;
    }
}
