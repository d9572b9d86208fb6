using System;
using System.Windows.Forms;

namespace LorvaVel.EntityModel.UI
{
    /// <summary>
    /// Window that shows the entity model's log lines when LOPENNETENTITYLOG is "desktop". Closing
    /// it only hides it, so later lines can still be appended.
    /// </summary>
    internal class LogForm : Form
    {
        readonly TextBox lines = new TextBox();

        public LogForm()
        {
            this.Text = "LorvaVel.EntityModel log";
            lines.Multiline = true;
            lines.ReadOnly = true;
            lines.WordWrap = false;
            lines.ScrollBars = ScrollBars.Both;
            lines.Dock = DockStyle.Fill;
            this.Controls.Add(lines);
        }

        public void Append(string message)
        {
            if (this.InvokeRequired)
            {
                this.Invoke((MethodInvoker)delegate { Append(message); });
                return;
            }
            lines.AppendText(message + Environment.NewLine);
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                this.Hide();
            }
            base.OnFormClosing(e);
        }
    }
}
