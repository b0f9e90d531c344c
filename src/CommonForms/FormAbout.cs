/*
 * Shows an about dialog. InitializeComponent creates the controls, takes their sizes, positions
 * and other settings from the form's resources, nests them in panels, and hooks the OK click, the
 * website link click and the Load event. The Load handler then fills the labels and text box from
 * Strings and the running product version. Clicking OK closes the form, and clicking the link
 * starts its address and marks it visited.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Evdenia.Properties;

namespace Evdenia.CommonForms;

internal class FormAbout : Form
{
	private Label _LabelSystem;

	private Label _LabelTitle;

	private Label _LabelVersion;

	private IContainer components;

	private TextBox _TextBoxDescription;

	private Button _ButtonOk;

	private PictureBox _PictureBoxLogo;

	private LinkLabel _LinkLabelWebsite;

	private Panel panel1;

	private FlowLayoutPanel flowLayoutPanel1;

	private FlowLayoutPanel flowLayoutPanel2;

	private FlowLayoutPanel flowLayoutPanel3;

	public TextBox TextBoxDescription
	{
		// Synchronized makes each accessor call lock on this form instance.
		[MethodImpl(MethodImplOptions.Synchronized)]
		get
		{
			return _TextBoxDescription;
		}
		[MethodImpl(MethodImplOptions.Synchronized)]
		set
		{
			_TextBoxDescription = value;
		}
	}

	public Button ButtonOk
	{
		[MethodImpl(MethodImplOptions.Synchronized)]
		get
		{
			return _ButtonOk;
		}
		[MethodImpl(MethodImplOptions.Synchronized)]
		set
		{
			// Unhooks the handler from the button being replaced so that button no longer closes
			// this form, then hooks the new one. InitializeComponent sets the field directly and
			// subscribes on its own, so this setter is not run there.
			if (_ButtonOk != null)
			{
				_ButtonOk.Click -= HandleOkButtonClick;
			}
			_ButtonOk = value;
			if (_ButtonOk != null)
			{
				_ButtonOk.Click += HandleOkButtonClick;
			}
		}
	}

	public PictureBox PictureBoxLogo
	{
		[MethodImpl(MethodImplOptions.Synchronized)]
		get
		{
			return _PictureBoxLogo;
		}
		[MethodImpl(MethodImplOptions.Synchronized)]
		set
		{
			_PictureBoxLogo = value;
		}
	}

	public Label LabelSystem
	{
		[MethodImpl(MethodImplOptions.Synchronized)]
		get
		{
			return _LabelSystem;
		}
		[MethodImpl(MethodImplOptions.Synchronized)]
		set
		{
			_LabelSystem = value;
		}
	}

	public Label LabelTitle
	{
		[MethodImpl(MethodImplOptions.Synchronized)]
		get
		{
			return _LabelTitle;
		}
		[MethodImpl(MethodImplOptions.Synchronized)]
		set
		{
			_LabelTitle = value;
		}
	}

	public Label LabelVersion
	{
		[MethodImpl(MethodImplOptions.Synchronized)]
		get
		{
			return _LabelVersion;
		}
		[MethodImpl(MethodImplOptions.Synchronized)]
		set
		{
			_LabelVersion = value;
		}
	}

	internal LinkLabel LinkLabelWebsite
	{
		[MethodImpl(MethodImplOptions.Synchronized)]
		get
		{
			return _LinkLabelWebsite;
		}
		[MethodImpl(MethodImplOptions.Synchronized)]
		set
		{
			if (_LinkLabelWebsite != null)
			{
				_LinkLabelWebsite.Click -= HandleWebsiteLinkClick;
			}
			_LinkLabelWebsite = value;
			if (_LinkLabelWebsite != null)
			{
				_LinkLabelWebsite.Click += HandleWebsiteLinkClick;
			}
		}
	}

	private void HandleOkButtonClick(object eventSender, EventArgs eventArgs)
	{
		Close();
	}

	private void HandleFormAboutLoad(object eventSender, EventArgs eventArgs)
	{
		LabelTitle.Text = Strings.Evdenia;
		// Application.ProductVersion fills the format items of the Strings.Version pattern.
		LabelVersion.Text = string.Format(Strings.Version, Application.ProductVersion);
		TextBoxDescription.Text = "Example Soft Ltd." + Environment.NewLine + "Sample Street 12/34" + Environment.NewLine + "000 00 Sampletown";
		LinkLabelWebsite.Text = Strings.HomePageSelvadex;
		LabelSystem.Text = Strings.IsL3;
		// Replaces the IBeam cursor set in InitializeComponent with an arrow, as the box is
		// read-only and not a tab stop.
		TextBoxDescription.Cursor = Cursors.Arrow;
	}

	private void HandleWebsiteLinkClick(object eventSender, EventArgs eventArgs)
	{
		Process.Start(Strings.HomePageSelvadexHttps);
		// Makes the link draw in its visited colour once it has been opened.
		LinkLabelWebsite.LinkVisited = true;
	}

	[DebuggerNonUserCode]
	public FormAbout()
	{
		InitializeComponent();
	}

	[DebuggerNonUserCode]
	protected override void Dispose(bool disposing)
	{
		// disposing is false when called from the finalizer; other managed objects must not be
		// touched then.
		if (disposing && components != null)
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	/// <summary>
	/// Suspends layout on the form and its panels while properties and nesting are set, then
	/// resumes it. The OK button is both AcceptButton and CancelButton and has DialogResult.Cancel,
	/// so Enter and Esc both dismiss the form, and a modal ShowDialog returns Cancel.
	/// </summary>
	[DebuggerStepThrough]
	private void InitializeComponent()
	{
		System.ComponentModel.ComponentResourceManager componentResourceManager = new System.ComponentModel.ComponentResourceManager(typeof(FormAbout));
		_TextBoxDescription = new TextBox();
		_ButtonOk = new Button();
		_ButtonOk.Click += HandleOkButtonClick;
		_PictureBoxLogo = new PictureBox();
		_LabelSystem = new Label();
		_LabelTitle = new Label();
		_LabelVersion = new Label();
		_LinkLabelWebsite = new LinkLabel();
		_LinkLabelWebsite.Click += HandleWebsiteLinkClick;
		panel1 = new Panel();
		flowLayoutPanel1 = new FlowLayoutPanel();
		flowLayoutPanel2 = new FlowLayoutPanel();
		flowLayoutPanel3 = new FlowLayoutPanel();
		((System.ComponentModel.ISupportInitialize)_PictureBoxLogo).BeginInit();
		panel1.SuspendLayout();
		flowLayoutPanel1.SuspendLayout();
		flowLayoutPanel2.SuspendLayout();
		flowLayoutPanel3.SuspendLayout();
		SuspendLayout();
		_TextBoxDescription.AcceptsReturn = true;
		_TextBoxDescription.BackColor = System.Drawing.SystemColors.Control;
		_TextBoxDescription.BorderStyle = BorderStyle.None;
		_TextBoxDescription.Cursor = Cursors.IBeam;
		_TextBoxDescription.ForeColor = System.Drawing.SystemColors.WindowText;
		componentResourceManager.ApplyResources(_TextBoxDescription, "_TextBoxDescription");
		_TextBoxDescription.Name = "_TextBoxDescription";
		_TextBoxDescription.ReadOnly = true;
		_TextBoxDescription.TabStop = false;
		componentResourceManager.ApplyResources(_ButtonOk, "_ButtonOk");
		_ButtonOk.BackColor = System.Drawing.SystemColors.Control;
		_ButtonOk.Cursor = Cursors.Default;
		_ButtonOk.DialogResult = DialogResult.Cancel;
		_ButtonOk.ForeColor = System.Drawing.SystemColors.ControlText;
		_ButtonOk.Name = "_ButtonOk";
		_ButtonOk.UseVisualStyleBackColor = true;
		_PictureBoxLogo.Cursor = Cursors.Default;
		componentResourceManager.ApplyResources(_PictureBoxLogo, "_PictureBoxLogo");
		_PictureBoxLogo.Name = "_PictureBoxLogo";
		_PictureBoxLogo.TabStop = false;
		componentResourceManager.ApplyResources(_LabelSystem, "_LabelSystem");
		_LabelSystem.Cursor = Cursors.Default;
		_LabelSystem.Name = "_LabelSystem";
		componentResourceManager.ApplyResources(_LabelTitle, "_LabelTitle");
		_LabelTitle.BackColor = System.Drawing.SystemColors.Control;
		_LabelTitle.Cursor = Cursors.Default;
		_LabelTitle.ForeColor = System.Drawing.Color.Black;
		_LabelTitle.Name = "_LabelTitle";
		componentResourceManager.ApplyResources(_LabelVersion, "_LabelVersion");
		_LabelVersion.BackColor = System.Drawing.SystemColors.Control;
		_LabelVersion.Cursor = Cursors.Default;
		_LabelVersion.ForeColor = System.Drawing.SystemColors.ControlText;
		_LabelVersion.Name = "_LabelVersion";
		componentResourceManager.ApplyResources(_LinkLabelWebsite, "_LinkLabelWebsite");
		_LinkLabelWebsite.Name = "_LinkLabelWebsite";
		panel1.BackColor = System.Drawing.Color.White;
		panel1.Controls.Add(_PictureBoxLogo);
		componentResourceManager.ApplyResources(panel1, "panel1");
		panel1.Name = "panel1";
		componentResourceManager.ApplyResources(flowLayoutPanel1, "flowLayoutPanel1");
		flowLayoutPanel1.Controls.Add(flowLayoutPanel2);
		flowLayoutPanel1.Controls.Add(flowLayoutPanel3);
		flowLayoutPanel1.Name = "flowLayoutPanel1";
		componentResourceManager.ApplyResources(flowLayoutPanel2, "flowLayoutPanel2");
		flowLayoutPanel2.Controls.Add(_LabelTitle);
		flowLayoutPanel2.Controls.Add(_LabelSystem);
		flowLayoutPanel2.Controls.Add(_LabelVersion);
		flowLayoutPanel2.Controls.Add(_TextBoxDescription);
		flowLayoutPanel2.Controls.Add(_LinkLabelWebsite);
		flowLayoutPanel2.Name = "flowLayoutPanel2";
		componentResourceManager.ApplyResources(flowLayoutPanel3, "flowLayoutPanel3");
		flowLayoutPanel3.Controls.Add(_ButtonOk);
		flowLayoutPanel3.Name = "flowLayoutPanel3";
		flowLayoutPanel3.TabStop = true;
		AcceptButton = _ButtonOk;
		componentResourceManager.ApplyResources(this, "$this");
		AutoScaleMode = AutoScaleMode.Font;
		BackColor = System.Drawing.SystemColors.Control;
		CancelButton = _ButtonOk;
		Controls.Add(flowLayoutPanel1);
		Controls.Add(panel1);
		Cursor = Cursors.Default;
		FormBorderStyle = FormBorderStyle.FixedDialog;
		MaximizeBox = false;
		MinimizeBox = false;
		Name = "FormAbout";
		ShowInTaskbar = false;
		Load += HandleFormAboutLoad;
		((System.ComponentModel.ISupportInitialize)_PictureBoxLogo).EndInit();
		panel1.ResumeLayout(false);
		flowLayoutPanel1.ResumeLayout(false);
		flowLayoutPanel1.PerformLayout();
		flowLayoutPanel2.ResumeLayout(false);
		flowLayoutPanel2.PerformLayout();
		flowLayoutPanel3.ResumeLayout(false);
		ResumeLayout(false);
		PerformLayout();
	}
}
