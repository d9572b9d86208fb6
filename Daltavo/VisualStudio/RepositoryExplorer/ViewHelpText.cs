/*
 * Shows caller-supplied text read-only in a modal, centred dialog with the given title; the static
 * Show method creates, displays and disposes the form in one call. Whenever the text box gains
 * focus, the caret moves to the start with nothing selected.
 */
using System;
using System.Windows.Forms;

namespace Daltavo.VisualStudio.RepositoryExplorer
{
    internal partial class ViewHelpText : Form
    {
        public ViewHelpText(string text, string title)
        {
            InitializeComponent();

            this.Text = title;
            this.contentBox.Text = text;
        }

        public static void Show(string text, string title)
        {
            using (ViewHelpText form = new ViewHelpText(text, title))
            {
                form.ShowDialog();
            }
        }

        private void contentBox_Enter(object sender, EventArgs e)
        {
            contentBox.Select(0, 0);
        }
    }
}
