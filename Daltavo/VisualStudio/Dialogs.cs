/*
 * Provides the designer's WinForms dialogs and the setting and editor types that support them.
 * DialogBox hosts any content control with OK and Cancel buttons and sizes itself from the
 * content's preferred size. The contents derive from FieldsControl, which places labelled inputs
 * row by row in a two-column table, so the order of Add calls sets the layout. WorkUnit runs work
 * on the calling thread and keeps a progress window painted while it runs. A settings class keeps
 * the saved repositories, and a property grid editor edits flag enums with check boxes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace Daltavo.VisualStudio
{
    /// <summary>
    /// A modal dialog around a content control, with OK and Cancel buttons.
    /// </summary>
    internal class DialogBox : Form
    {
        public DialogBox(Control content)
        {
            Text = Localizable.Resources.DefaultMessageBoxTitle;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;

            Button ok = new Button { Text = Localizable.Resources.DispOK, DialogResult = DialogResult.OK };
            Button cancel = new Button { Text = Localizable.Resources.DispCancel, DialogResult = DialogResult.Cancel };
            // With right-to-left flow the first control added sits rightmost, so Cancel ends up at
            // the right edge and OK to its left.
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true, Padding = new Padding(6) };
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(ok);
            AcceptButton = ok;
            CancelButton = cancel;

            // Content is added before the bottom-docked button row. Docking runs in reverse
            // z-order, so the buttons claim the bottom first and the content fills what remains.
            content.Dock = DockStyle.Fill;
            Controls.Add(content);
            Controls.Add(buttons);
            // The width is at least 360, and 48 pixels are reserved for the button row. For
            // example, content preferring 300x200 gives a 360x248 client area.
            ClientSize = new Size(Math.Max(content.PreferredSize.Width, 360), content.PreferredSize.Height + 48);
        }
    }

    /// <summary>
    /// Base of the dialog contents: a column of labelled inputs.
    /// </summary>
    internal class FieldsControl : UserControl
    {
        /// <summary>
        /// The first column autosizes to the widest label and the second takes all remaining width.
        /// </summary>
        private readonly TableLayoutPanel table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, AutoSize = true, Padding = new Padding(6) };

        public FieldsControl()
        {
            table.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            Controls.Add(table);
            AutoSize = true;
        }

        /// <summary>
        /// Each call adds two cells, a label and an input, so with two columns every call makes one
        /// new row. The control is returned so it can be stored in a field.
        /// </summary>
        protected T Add<T>(string label, T control) where T : Control
        {
            control.Dock = DockStyle.Fill;
            if (control is CheckBox)
            {
                // A check box carries its own text and sits in the input column.
                control.Text = label;
                label = "";
            }
            table.Controls.Add(new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left });
            table.Controls.Add(control);
            return control;
        }

        /// <summary>
        /// Input that cannot be parsed gives 0: " 12 " gives 12 and "abc" gives 0.
        /// </summary>
        protected static int ToInt(string text)
        {
            int value;
            int.TryParse(text.Trim(), out value);
            return value;
        }

        /// <summary>
        /// Reports the table's size, which DialogBox reads to size its window.
        /// </summary>
        public override Size GetPreferredSize(Size proposedSize)
        {
            return table.GetPreferredSize(proposedSize);
        }
    }

    /// <summary>
    /// User name, password and whether to keep them.
    /// </summary>
    internal class AuthenticationDetailsControl : FieldsControl
    {
        private readonly TextBox userName;
        private readonly TextBox password;
        private readonly CheckBox saveAuthenticationInfo;

        public AuthenticationDetailsControl()
        {
            userName = Add(Localizable.Resources.DispUserName, new TextBox());
            password = Add(Localizable.Resources.DispPassword, new TextBox { UseSystemPasswordChar = true });
            saveAuthenticationInfo = Add(Localizable.Resources.DispSaveAuthenticationInfo, new CheckBox());
        }

        public string UserName
        {
            get { return userName.Text; }
            // Null is stored as an empty string, here and in the other text setters.
            set { userName.Text = value ?? ""; }
        }

        public string Password
        {
            get { return password.Text; }
            set { password.Text = value ?? ""; }
        }

        public bool SaveAuthenticationInfo
        {
            get { return saveAuthenticationInfo.Checked; }
            set { saveAuthenticationInfo.Checked = value; }
        }
    }

    /// <summary>
    /// Base of the connection dialogs: server, port and partition, then (AddLogOn) user name and
    /// password.
    /// </summary>
    internal abstract class ServerFieldsControl : FieldsControl
    {
        private readonly TextBox server;
        private readonly TextBox portNumber;
        private readonly TextBox partition;
        private TextBox userName;
        private TextBox password;

        /// <summary>
        /// Server, port and partition always form the first three rows. Subclasses add their rows
        /// after these.
        /// </summary>
        protected ServerFieldsControl()
        {
            server = Add(Resources.DispServerName, new TextBox());
            portNumber = Add(Resources.DispServerPort, new TextBox());
            partition = Add(Resources.DispServerPartition, new TextBox());
        }

        /// <summary>
        /// Creates the user name and password boxes. UserName and Password can only be used once a
        /// subclass has called this, because until then the fields are unset.
        /// </summary>
        protected void AddLogOn()
        {
            userName = Add(Localizable.Resources.DispUserName, new TextBox());
            password = Add(Localizable.Resources.DispPassword, new TextBox { UseSystemPasswordChar = true });
        }

        public string Server
        {
            get { return server.Text.Trim(); }
            set { server.Text = value ?? ""; }
        }

        public int PortNumber
        {
            get { return ToInt(portNumber.Text); }
            // The getter trims and parses the text, so anything other than a number reads back as
            // 0.
            set { portNumber.Text = value.ToString(); }
        }

        public string Partition
        {
            get { return partition.Text.Trim(); }
            set { partition.Text = value ?? ""; }
        }

        public string UserName
        {
            get { return userName.Text; }
            set { userName.Text = value ?? ""; }
        }

        public string Password
        {
            get { return password.Text; }
            set { password.Text = value ?? ""; }
        }
    }

    /// <summary>
    /// The settings of a repository connection.
    /// </summary>
    internal class EditConnectionControl : ServerFieldsControl
    {
        private readonly TextBox language;
        private readonly TextBox codePage;
        private readonly CheckBox saveAuthenticationInfo;

        public EditConnectionControl()
        {
            language = Add(Resources.DispServerLanguage, new TextBox());
            codePage = Add(Resources.DispLangCodePage, new TextBox());
            // The row order is server, port, partition, language, code page, user name, password
            // and then the save check box.
            AddLogOn();
            saveAuthenticationInfo = Add(Localizable.Resources.DispSaveAuthenticationInfo, new CheckBox());
        }

        public string Language
        {
            get { return language.Text.Trim(); }
            set { language.Text = value ?? ""; }
        }

        public int CodePage
        {
            get { return ToInt(codePage.Text); }
            set { codePage.Text = value.ToString(); }
        }

        public bool SaveAuthenticationInfo
        {
            get { return saveAuthenticationInfo.Checked; }
            set { saveAuthenticationInfo.Checked = value; }
        }
    }

    /// <summary>
    /// The "refresh objects" dialog: the server of a model, the languages to refresh and what to
    /// refresh.
    /// </summary>
    internal class ConnectionControl : ServerFieldsControl
    {
        private readonly CheckedListBox languages;
        private readonly CheckBox refreshSchema;
        private readonly CheckBox refreshMultilingualTexts;

        public ConnectionControl()
        {
            // Logon rows follow the server rows, then come the language list and the two refresh
            // options.
            AddLogOn();
            languages = Add(Localizable.Resources.DispLanguages, new CheckedListBox { CheckOnClick = true, Height = 80 });
            refreshSchema = Add(Localizable.Resources.DispRefreshSchema, new CheckBox());
            refreshMultilingualTexts = Add(Localizable.Resources.DispRefreshMultilingualTexts, new CheckBox());
        }

        public bool ShouldRefreshSchema
        {
            get { return refreshSchema.Checked; }
            set { refreshSchema.Checked = value; }
        }

        public bool ShouldRefreshMultilingualTexts
        {
            get { return refreshMultilingualTexts.Checked; }
            set { refreshMultilingualTexts.Checked = value; }
        }

        /// <summary>
        /// Offers a language of the model; it starts selected.
        /// </summary>
        public void AddLanguage(ComponentModel.PersistentObjects.Language language)
        {
            languages.Items.Add(language, true);
        }

        public IEnumerable<ComponentModel.PersistentObjects.Language> SelectedLanguages
        {
            // Yielded lazily, so the checked items are read when the result is enumerated, not
            // when the property is read.
            get
            {
                foreach (object item in languages.CheckedItems)
                    yield return (ComponentModel.PersistentObjects.Language)item;
            }
        }
    }

    /// <summary>
    /// Runs a long piece of work on the user interface thread while a window shows its progress.
    /// </summary>
    internal class WorkUnit : Form, IProgress
    {
        private readonly Label message = new Label { Dock = DockStyle.Top, Height = 40 };
        private readonly ProgressBar bar = new ProgressBar { Dock = DockStyle.Top };

        private WorkUnit()
        {
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            ControlBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(420, 80);
            Padding = new Padding(8);
            Controls.Add(bar);
            Controls.Add(message);
        }

        /// <summary>
        /// Work runs synchronously on the caller's thread, with the window passed as its IProgress.
        /// The finally block hides the window even when the work throws, and using then disposes
        /// it.
        /// </summary>
        public static void Run(WorkUnitDelegate work)
        {
            using (WorkUnit progress = new WorkUnit())
            {
                progress.Show();
                try
                {
                    work(progress);
                }
                finally
                {
                    progress.End();
                }
            }
        }

        public string Title
        {
            get { return Text; }
            // Update repaints at once, because the message loop is not running while the work
            // runs.
            set { Text = value; Update(); }
        }

        public string Message
        {
            get { return message.Text; }
            set { message.Text = value; Update(); }
        }

        public int MinValue
        {
            get { return bar.Minimum; }
            set { bar.Minimum = value; }
        }

        public int MaxValue
        {
            get { return bar.Maximum; }
            set { bar.Maximum = value; }
        }

        public int CurrentValue
        {
            get { return bar.Value; }
            set
            {
                // Out-of-range values are clamped instead of rejected: with range 0–100, 150 shows
                // as 100 and -5 as 0. DoEvents then pumps pending messages so the window keeps
                // painting.
                bar.Value = Math.Max(bar.Minimum, Math.Min(bar.Maximum, value));
                Application.DoEvents();
            }
        }

        public void End()
        {
            Hide();
        }
    }

    /// <summary>
    /// The designer's own user settings.
    /// </summary>
    internal sealed class Settings1 : ApplicationSettingsBase
    {
        /// <summary>
        /// One synchronized wrapper is shared by every caller of Default.
        /// </summary>
        private static readonly Settings1 defaultInstance = (Settings1)Synchronized(new Settings1());

        public static Settings1 Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// The saved repository connections (XML of a ConnectionList).
        /// </summary>
        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("")]
        public string Repositories
        {
            // The indexer key must match the property name, since settings are looked up by that
            // name.
            get { return (string)this["Repositories"]; }
            set { this["Repositories"] = value; }
        }
    }
}

namespace Daltavo.VisualStudio.Utils
{
    /// <summary>
    /// Edits a [Flags] enum property in the property grid with a list of check boxes.
    /// </summary>
    internal class FlagEnumUIEditor : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.DropDown;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            // Without the editor service, or when there is no value, the value is returned
            // unchanged.
            IWindowsFormsEditorService service = provider == null ? null : (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
            if (service == null || value == null)
                return value;
            Type enumType = value.GetType();
            long current = Convert.ToInt64(value);
            CheckedListBox list = new CheckedListBox { CheckOnClick = true, BorderStyle = BorderStyle.None };
            foreach (object flag in Enum.GetValues(enumType))
            {
                long bits = Convert.ToInt64(flag);
                // Zero-valued members are left out because they have no bits to check. A member is
                // checked only when all of its bits are set, so given A=1, B=2 and AB=3, a current
                // value of 3 checks all three.
                if (bits != 0)
                    list.Items.Add(flag, (current & bits) == bits);
            }
            // Room is left for one extra row, and the height is capped at 200 pixels.
            list.Height = Math.Min(list.ItemHeight * (list.Items.Count + 1), 200);
            // Blocks until the drop-down closes.
            service.DropDownControl(list);
            // The result is rebuilt by OR-ing the checked members, so any bits of the old value
            // that match no listed member are dropped.
            long result = 0;
            foreach (object flag in list.CheckedItems)
                result |= Convert.ToInt64(flag);
            return Enum.ToObject(enumType, result);
        }
    }
}
