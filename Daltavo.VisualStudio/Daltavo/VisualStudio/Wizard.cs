/*
 * Runs a modal, multi-page Windows Forms dialog from a Visual Studio template wizard and feeds the
 * result into template generation. A subclass supplies an ordered sequence of Content pages that
 * share one data object of type T. WizardForm shows one page at a time and keeps a stack of
 * visited pages: Back pops the stack, and Next asks GetNextContent for the page after the current
 * one. When the dialog returns OK, RunStarted lets the subclass add replacement parameters.
 * Otherwise the run is marked canceled, and ShouldAddProjectItem then refuses every item.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.VisualStudio.TemplateWizard;
using System.Drawing;

namespace Daltavo.VisualStudio
{
    public abstract class Wizard<T> : IWizard
        where T : new()
    {
        /// <summary>
        /// Client-area size applied to the dialog before any page is added.
        /// </summary>
        protected abstract Size StartSize { get; }

        /// <summary>
        /// When this returns null, the form hides its icon.
        /// </summary>
        protected virtual Icon Icon
        {
            get { return null; }
        }

        protected virtual string Title
        {
            get { return ""; }
        }

        /// <summary>
        /// GetNextContent finds the current page by reference, so this must yield the same page
        /// instances on every read. Null means there are no pages.
        /// </summary>
        protected virtual IEnumerable<Content> ContentSequence
        {
            get { return null; }
        }

        protected T Data
        {
            get { return this.data; }
        }

        /// <summary>
        /// Top of the visited stack, or null before the first page is pushed.
        /// </summary>
        public Content CurrentContent
        {
            get
            {
                var result = (Content)null;
                if (this.visitedContents.Count > 0)
                {
                    result = this.visitedContents[this.visitedContents.Count - 1];
                }

                return result;
            }
        }

        protected virtual bool CanGoNext
        {
            get
            {
                var result = false;
                result = this.GetNextContent() != null;

                return result;
            }
        }

        /// <summary>
        /// By default Finish is enabled only when no page follows the current one.
        /// </summary>
        protected virtual bool CanFinish
        {
            get { return !this.CanGoNext; }
        }

        /// <summary>
        /// Walks the sequence to the current page and returns the element after it. Example: for
        /// A,B,C with current B it returns C. With current C, or a current page not in the
        /// sequence, it returns null. With no current page it returns A.
        /// </summary>
        protected virtual Content GetNextContent()
        {
            var result = (Content)null;
            var contents = this.ContentSequence;
            if (contents != null)
            {
                var enumerator = contents.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    if (this.CurrentContent == null)
                    {
                        result = enumerator.Current;
                        break;
                    }
                    else
                    {
                        if (enumerator.Current == this.CurrentContent)
                        {
                            // The current page is the last one, so the result stays null.
                            if (!enumerator.MoveNext()) break;
                            result = enumerator.Current;
                            break;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Called only after the dialog closes with OK, so subclasses can add template replacement
        /// entries.
        /// </summary>
        protected virtual void AddCustomParameters(Dictionary<string, string> dictionary)
        {
        }

        /// <summary>
        /// Receives the first file name of each generated project item.
        /// </summary>
        protected virtual void SetupFileContent(string filePath)
        {
        }

        private class WizardForm : Form
        {
            private List<Content> VisitedContents
            {
                get { return this.wizard.visitedContents; }
            }

            private Content CurrentContent
            {
                get { return this.wizard.CurrentContent; }
            }

            private Wizard<T> Wizard
            {
                get { return this.wizard; }
            }

            readonly Wizard<T> wizard;

            readonly Button previousButton = new Button();
            readonly Button nextButton = new Button();
            readonly Button finishButton = new Button();
            readonly Button cancelButton = new Button();

            readonly Panel buttonsPanel = new FlowLayoutPanel();

            /// <summary>
            /// Shows the first page of the sequence and pushes it as the only visited page.
            /// </summary>
            public WizardForm(Wizard<T> wizard)
            {
                this.wizard = wizard;

                var content = wizard.GetNextContent();
                var startSize = wizard.StartSize;
                var icon = wizard.Icon;

                this.StartPosition = FormStartPosition.CenterScreen;
                this.ShowIcon = (icon != null);
                this.Icon = icon;
                // Sets the size of the client area, not the outer window, so StartSize excludes
                // borders and title bar.
                this.SetClientSizeCore(startSize.Width, startSize.Height);
                this.Text = wizard.Title;

                this.previousButton.Text = Localizable.Resources.WizardBack;
                this.nextButton.Text = Localizable.Resources.WizardNext;
                this.finishButton.Text = Localizable.Resources.WizardFinish;
                this.cancelButton.Text = Localizable.Resources.Cancel;
                // Cancel closes the modal dialog through its DialogResult. ButtonClick only
                // refreshes for it.
                this.cancelButton.DialogResult = DialogResult.Cancel;

                this.buttonsPanel.Controls.Add(this.previousButton);
                this.buttonsPanel.Controls.Add(this.nextButton);
                this.buttonsPanel.Controls.Add(this.finishButton);
                this.buttonsPanel.Controls.Add(this.cancelButton);

                this.buttonsPanel.Height = 50;
                this.buttonsPanel.Dock = DockStyle.Bottom;
                this.buttonsPanel.Padding = new Padding(10, 0, 10, 0);
                this.Controls.Add(this.buttonsPanel);

                // One handler serves all four buttons and branches on the sender.
                foreach (Button button in buttonsPanel.Controls)
                {
                    button.Click += new EventHandler(ButtonClick);
                }

                content.Dock = DockStyle.Fill;
                this.Controls.Add(content);
                this.VisitedContents.Add(content);

                this.Refresh();
            }

            /// <summary>
            /// The old page gets End and is detached before the stack changes, because
            /// CurrentContent follows the top of the stack. Back then pops, while Next pushes the
            /// following page. The new top page is docked, attached and given Start.
            /// </summary>
            void ButtonClick(object sender, EventArgs e)
            {
                if (sender == this.previousButton || sender == this.nextButton)
                {
                    if (this.CurrentContent != null)
                    {
                        this.CurrentContent.End(this.Wizard.Data);
                        this.CurrentContent.Parent = null;
                    }

                    if (sender == this.previousButton)
                    {
                        // The earlier page instance is reattached, so its controls keep what was
                        // entered.
                        this.VisitedContents.RemoveAt(this.VisitedContents.Count - 1);
                    }
                    else
                    {
                        // Computed while the old page is still on top, so it returns the page that
                        // follows it.
                        var currentContent = this.wizard.GetNextContent();
                        this.VisitedContents.Add(currentContent);
                    }

                    this.CurrentContent.Dock = DockStyle.Fill;
                    this.CurrentContent.Parent = this;
                    this.CurrentContent.Start(this.Wizard.Data);
                }
                else if (sender == this.finishButton)
                {
                    if (this.CurrentContent != null) this.CurrentContent.End(this.Wizard.Data);
                    // Setting DialogResult closes the modal form, and ShowDialog returns OK.
                    this.DialogResult = DialogResult.OK;
                }

                this.Refresh();
            }

            /// <summary>
            /// Recomputes button states after every click. For example, the stack [A,B] enables
            /// Back, while [A] does not.
            /// </summary>
            public override void Refresh()
            {
                base.Refresh();

                this.previousButton.Enabled = this.VisitedContents.Count > 1;
                this.nextButton.Enabled = this.wizard.CanGoNext;
                this.finishButton.Enabled = this.wizard.CanFinish;
            }
        }

        /// <summary>
        /// Base for wizard pages. Start runs when navigation shows a page, and End runs when it is
        /// left or Finish is pressed; both get the shared data.
        /// </summary>
        public class Content : UserControl
        {
            public virtual void Start(T data)
            {
            }

            public virtual void End(T data)
            {
            }
        }

        /// <summary>
        /// Stack of shown pages, whose last entry is the current page. WizardForm changes it
        /// directly.
        /// </summary>
        readonly List<Content> visitedContents;
        /// <summary>
        /// Set when the dialog closes without OK.
        /// </summary>
        bool canceled;

        void IWizard.BeforeOpeningFile(EnvDTE.ProjectItem projectItem)
        {
        }

        void IWizard.ProjectFinishedGenerating(EnvDTE.Project project)
        {
        }

        void IWizard.ProjectItemFinishedGenerating(EnvDTE.ProjectItem projectItem)
        {
            // Index 0 selects the item's first file path.
            this.SetupFileContent(projectItem.FileNames[0]);
        }

        void IWizard.RunFinished()
        {
        }

        void IWizard.RunStarted(object automationObject, Dictionary<string, string> replacementsDictionary, WizardRunKind runKind, object[] customParams)
        {
            // ShowDialog blocks until the form closes, and the form is disposed afterwards.
            using (var form = new WizardForm(this))
            {
                if (form.ShowDialog() == DialogResult.OK)
                {
                    this.AddCustomParameters(replacementsDictionary);
                }
                else
                {
                    this.canceled = true;
                }
            }
        }

        bool IWizard.ShouldAddProjectItem(string filePath)
        {
            // After a cancel this returns false for every path, so no files are added.
            return !this.canceled;
        }

        T data;

        /// <summary>
        /// Creates the empty stack and one T through the new() constraint. That single data object
        /// is shared by every page for the wizard's lifetime.
        /// </summary>
        protected Wizard()
        {
            this.visitedContents = new List<Content>();
            this.data = new T();
        }
    }
}
