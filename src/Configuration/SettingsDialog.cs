/*
 * A WinForms settings form that copies values from a ConfigManager into its controls on Load and
 * writes them back only in the OK button's Click handler; Cancel has no handler and changes
 * nothing. The font list comes from resources and is trimmed on load to fonts that resolve on this
 * machine. Controls are reached through synchronized wrapper properties, and two of these move a
 * Click handler when a new control is assigned.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace Evdenia.Configuration
{
    internal class SettingsDialog : Form
    {
        private readonly ConfigManager _configManager;

        private IContainer components;
        private Button _ButtonDocumentsBrowser;
        private TextBox _TextBoxDocuments;
        private GroupBox _GroupBoxDocuments;
        private CheckBox _CheckBoxStatusBar;
        private CheckBox _CheckBoxToolbar;
        private GroupBox _GroupBoxAppearance;
        private CheckBox _CheckBoxConnectDialog;
        private GroupBox _GroupBoxOther;
        private Button _ButtonOk;
        private Button _ButtonCancel;
        private FolderBrowserDialog _FolderBrowserDialog1;
        private GroupBox _GroupBoxFont;
        private ComboBox _ComboBoxFont;

        /// <summary>
        /// Chains to the parameterless constructor so InitializeComponent runs first. The documents
        /// group is then disabled, which also disables its browse button and path box.
        /// </summary>
        public SettingsDialog(ConfigManager configManager) : this()
        {
            _configManager = configManager;
            GroupBoxDocuments.Enabled = false;
        }

        [DebuggerNonUserCode]
        public SettingsDialog()
        {
            InitializeComponent();
        }

        [DebuggerNonUserCode]
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void documentsBrowserButton_Click(object eventSender, EventArgs eventArgs)
        {
            // Only an OK result from the folder browser replaces the path; cancelling keeps the
            // previous text.
            if (FolderBrowserDialog1.ShowDialog(this) == DialogResult.OK)
            {
                TextBoxDocuments.Text = FolderBrowserDialog1.SelectedPath;
            }
        }

        private void RemoveUnknownFonts()
        {
            List<object> unknownFonts = new List<object>();

            foreach (object font in ComboBoxFont.Items)
            {
                // When the requested family is not installed, a substitute family is used, so Name
                // differs from OriginalFontName and the entry is marked for removal.
                using (Font myFont = new Font(font.ToString(), 10))
                {
                    if ((myFont.OriginalFontName ?? "") != myFont.Name)
                    {
                        unknownFonts.Add(font);
                    }
                }
            }

            // Removal happens in a second loop so that Items is not changed while the first loop
            // is enumerating it.
            foreach (object unknownFont in unknownFonts)
            {
                ComboBoxFont.Items.Remove(unknownFont);
            }
        }

        private void SettingsDialog_Load(object eventSender, EventArgs eventArgs)
        {
            // Fonts are filtered before the saved font is looked up, so a saved font that no
            // longer resolves makes FindStringExact return -1 and leaves nothing selected.
            RemoveUnknownFonts();

            TextBoxDocuments.Text = _configManager.Documents;
            ComboBoxFont.SelectedIndex = ComboBoxFont.FindStringExact(_configManager.Font);
            CheckBoxToolbar.Checked = _configManager.Toolbar;
            CheckBoxStatusBar.Checked = _configManager.StatusBar;
            CheckBoxConnectDialog.Checked = _configManager.ConnectDialog;
        }

        /// <summary>
        /// Writes all five settings back unconditionally, including the documents path, even though
        /// its box is read-only and its group disabled.
        /// </summary>
        private void OkButton_Click(object eventSender, EventArgs eventArgs)
        {
            _configManager.Documents = TextBoxDocuments.Text;
            // With a DropDownList and no selection, Text is empty, so an unresolved saved font is
            // written back as an empty string.
            _configManager.Font = ComboBoxFont.Text;
            _configManager.Toolbar = CheckBoxToolbar.Checked;
            _configManager.StatusBar = CheckBoxStatusBar.Checked;
            _configManager.ConnectDialog = CheckBoxConnectDialog.Checked;
        }

        public Button ButtonDocumentsBrowser
        {
            // Synchronized makes each accessor take a lock on the form instance for the duration
            // of the get or set.
            [MethodImpl(MethodImplOptions.Synchronized)]
            get { return _ButtonDocumentsBrowser; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                // Detaching from the old button before attaching to the new one means a replaced
                // button stops calling the handler, and reassigning the same button does not
                // attach it twice.
                if (_ButtonDocumentsBrowser != null)
                {
                    _ButtonDocumentsBrowser.Click -= documentsBrowserButton_Click;
                }

                _ButtonDocumentsBrowser = value;

                if (_ButtonDocumentsBrowser != null)
                {
                    _ButtonDocumentsBrowser.Click += documentsBrowserButton_Click;
                }
            }
        }

        public TextBox TextBoxDocuments
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            get { return _TextBoxDocuments; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { _TextBoxDocuments = value; }
        }

        public GroupBox GroupBoxDocuments
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            get { return _GroupBoxDocuments; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { _GroupBoxDocuments = value; }
        }

        public CheckBox CheckBoxStatusBar
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            get { return _CheckBoxStatusBar; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { _CheckBoxStatusBar = value; }
        }

        public CheckBox CheckBoxToolbar
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            get { return _CheckBoxToolbar; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { _CheckBoxToolbar = value; }
        }

        public GroupBox GroupBoxAppearance
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            get { return _GroupBoxAppearance; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { _GroupBoxAppearance = value; }
        }

        public CheckBox CheckBoxConnectDialog
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            get { return _CheckBoxConnectDialog; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { _CheckBoxConnectDialog = value; }
        }

        public GroupBox GroupBoxOther
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            get { return _GroupBoxOther; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { _GroupBoxOther = value; }
        }

        public Button ButtonOk
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            get { return _ButtonOk; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                // Moves OkButton_Click from the old button to the new one, so the settings are
                // saved only from whichever button is current.
                if (_ButtonOk != null)
                {
                    _ButtonOk.Click -= OkButton_Click;
                }

                _ButtonOk = value;

                if (_ButtonOk != null)
                {
                    _ButtonOk.Click += OkButton_Click;
                }
            }
        }

        public Button ButtonCancel
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            get { return _ButtonCancel; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { _ButtonCancel = value; }
        }

        internal FolderBrowserDialog FolderBrowserDialog1
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            get { return _FolderBrowserDialog1; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { _FolderBrowserDialog1 = value; }
        }

        internal GroupBox GroupBoxFont
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            get { return _GroupBoxFont; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { _GroupBoxFont = value; }
        }

        internal ComboBox ComboBoxFont
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            get { return _ComboBoxFont; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { _ComboBoxFont = value; }
        }

        /// <summary>
        /// Builds the controls and assigns the backing fields directly, bypassing the property
        /// setters, so the Click and Load handlers are attached here by hand. Text, layout and the
        /// five font names all come from the form's resources.
        /// </summary>
        [DebuggerStepThrough]
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(SettingsDialog));
            _GroupBoxDocuments = new GroupBox();
            _ButtonDocumentsBrowser = new Button();
            _TextBoxDocuments = new TextBox();
            _GroupBoxAppearance = new GroupBox();
            _CheckBoxStatusBar = new CheckBox();
            _CheckBoxToolbar = new CheckBox();
            _GroupBoxOther = new GroupBox();
            _CheckBoxConnectDialog = new CheckBox();
            _ButtonOk = new Button();
            _ButtonCancel = new Button();
            _FolderBrowserDialog1 = new FolderBrowserDialog();
            _GroupBoxFont = new GroupBox();
            _ComboBoxFont = new ComboBox();
            _GroupBoxDocuments.SuspendLayout();
            _GroupBoxAppearance.SuspendLayout();
            _GroupBoxOther.SuspendLayout();
            _GroupBoxFont.SuspendLayout();
            SuspendLayout();
            //
            // _GroupBoxDocuments
            //
            _GroupBoxDocuments.BackColor = SystemColors.Control;
            _GroupBoxDocuments.Controls.Add(_ButtonDocumentsBrowser);
            _GroupBoxDocuments.Controls.Add(_TextBoxDocuments);
            resources.ApplyResources(_GroupBoxDocuments, "_GroupBoxDocuments");
            _GroupBoxDocuments.ForeColor = SystemColors.ControlText;
            _GroupBoxDocuments.Name = "_GroupBoxDocuments";
            _GroupBoxDocuments.TabStop = false;
            //
            // _ButtonDocumentsBrowser
            //
            _ButtonDocumentsBrowser.BackColor = SystemColors.Control;
            _ButtonDocumentsBrowser.Cursor = Cursors.Default;
            resources.ApplyResources(_ButtonDocumentsBrowser, "_ButtonDocumentsBrowser");
            _ButtonDocumentsBrowser.ForeColor = SystemColors.ControlText;
            _ButtonDocumentsBrowser.Name = "_ButtonDocumentsBrowser";
            _ButtonDocumentsBrowser.UseVisualStyleBackColor = true;
            _ButtonDocumentsBrowser.Click += documentsBrowserButton_Click;
            //
            // _TextBoxDocuments
            //
            _TextBoxDocuments.AcceptsReturn = true;
            _TextBoxDocuments.BackColor = SystemColors.Control;
            _TextBoxDocuments.Cursor = Cursors.IBeam;
            _TextBoxDocuments.ForeColor = SystemColors.WindowText;
            resources.ApplyResources(_TextBoxDocuments, "_TextBoxDocuments");
            _TextBoxDocuments.Name = "_TextBoxDocuments";
            _TextBoxDocuments.ReadOnly = true;
            //
            // _GroupBoxAppearance
            //
            _GroupBoxAppearance.BackColor = SystemColors.Control;
            _GroupBoxAppearance.Controls.Add(_CheckBoxStatusBar);
            _GroupBoxAppearance.Controls.Add(_CheckBoxToolbar);
            _GroupBoxAppearance.ForeColor = SystemColors.ControlText;
            resources.ApplyResources(_GroupBoxAppearance, "_GroupBoxAppearance");
            _GroupBoxAppearance.Name = "_GroupBoxAppearance";
            _GroupBoxAppearance.TabStop = false;
            //
            // _CheckBoxStatusBar
            //
            _CheckBoxStatusBar.BackColor = SystemColors.Control;
            _CheckBoxStatusBar.Cursor = Cursors.Default;
            _CheckBoxStatusBar.ForeColor = SystemColors.ControlText;
            resources.ApplyResources(_CheckBoxStatusBar, "_CheckBoxStatusBar");
            _CheckBoxStatusBar.Name = "_CheckBoxStatusBar";
            _CheckBoxStatusBar.UseVisualStyleBackColor = true;
            //
            // _CheckBoxToolbar
            //
            _CheckBoxToolbar.BackColor = SystemColors.Control;
            _CheckBoxToolbar.Cursor = Cursors.Default;
            _CheckBoxToolbar.ForeColor = SystemColors.ControlText;
            resources.ApplyResources(_CheckBoxToolbar, "_CheckBoxToolbar");
            _CheckBoxToolbar.Name = "_CheckBoxToolbar";
            _CheckBoxToolbar.UseVisualStyleBackColor = true;
            //
            // _GroupBoxOther
            //
            _GroupBoxOther.BackColor = SystemColors.Control;
            _GroupBoxOther.Controls.Add(_CheckBoxConnectDialog);
            _GroupBoxOther.ForeColor = SystemColors.ControlText;
            resources.ApplyResources(_GroupBoxOther, "_GroupBoxOther");
            _GroupBoxOther.Name = "_GroupBoxOther";
            _GroupBoxOther.TabStop = false;
            //
            // _CheckBoxConnectDialog
            //
            _CheckBoxConnectDialog.BackColor = SystemColors.Control;
            _CheckBoxConnectDialog.Cursor = Cursors.Default;
            _CheckBoxConnectDialog.ForeColor = SystemColors.ControlText;
            resources.ApplyResources(_CheckBoxConnectDialog, "_CheckBoxConnectDialog");
            _CheckBoxConnectDialog.Name = "_CheckBoxConnectDialog";
            _CheckBoxConnectDialog.UseVisualStyleBackColor = true;
            //
            // _ButtonOk
            //
            _ButtonOk.BackColor = SystemColors.Control;
            _ButtonOk.Cursor = Cursors.Default;
            _ButtonOk.DialogResult = DialogResult.OK;
            _ButtonOk.ForeColor = SystemColors.ControlText;
            resources.ApplyResources(_ButtonOk, "_ButtonOk");
            _ButtonOk.Name = "_ButtonOk";
            _ButtonOk.UseVisualStyleBackColor = true;
            _ButtonOk.Click += OkButton_Click;
            //
            // _ButtonCancel
            //
            _ButtonCancel.BackColor = SystemColors.Control;
            _ButtonCancel.Cursor = Cursors.Default;
            _ButtonCancel.DialogResult = DialogResult.Cancel;
            _ButtonCancel.ForeColor = SystemColors.ControlText;
            resources.ApplyResources(_ButtonCancel, "_ButtonCancel");
            _ButtonCancel.Name = "_ButtonCancel";
            _ButtonCancel.UseVisualStyleBackColor = true;
            //
            // _FolderBrowserDialog1
            //
            resources.ApplyResources(_FolderBrowserDialog1, "_FolderBrowserDialog1");
            //
            // _GroupBoxFont
            //
            _GroupBoxFont.Controls.Add(_ComboBoxFont);
            resources.ApplyResources(_GroupBoxFont, "_GroupBoxFont");
            _GroupBoxFont.Name = "_GroupBoxFont";
            _GroupBoxFont.TabStop = false;
            //
            // _ComboBoxFont
            //
            _ComboBoxFont.DropDownStyle = ComboBoxStyle.DropDownList;
            _ComboBoxFont.FormattingEnabled = true;
            _ComboBoxFont.Items.AddRange(new object[]
            {
                resources.GetString("_ComboBoxFont.Items"),
                resources.GetString("_ComboBoxFont.Items1"),
                resources.GetString("_ComboBoxFont.Items2"),
                resources.GetString("_ComboBoxFont.Items3"),
                resources.GetString("_ComboBoxFont.Items4")
            });
            resources.ApplyResources(_ComboBoxFont, "_ComboBoxFont");
            _ComboBoxFont.Name = "_ComboBoxFont";
            //
            // SettingsDialog
            //
            AcceptButton = _ButtonOk;
            resources.ApplyResources(this, "$this");
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = SystemColors.Control;
            CancelButton = _ButtonCancel;
            Controls.Add(_GroupBoxFont);
            Controls.Add(_GroupBoxDocuments);
            Controls.Add(_GroupBoxAppearance);
            Controls.Add(_GroupBoxOther);
            Controls.Add(_ButtonOk);
            Controls.Add(_ButtonCancel);
            Cursor = Cursors.Default;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "SettingsDialog";
            ShowInTaskbar = false;
            Load += SettingsDialog_Load;
            _GroupBoxDocuments.ResumeLayout(false);
            _GroupBoxDocuments.PerformLayout();
            _GroupBoxAppearance.ResumeLayout(false);
            _GroupBoxOther.ResumeLayout(false);
            _GroupBoxFont.ResumeLayout(false);
            ResumeLayout(false);
        }
    }
}
