using System.Drawing;
using System.Windows.Forms;

using Evdenia.Properties;

namespace Evdenia.Communication.Tcp;

internal partial class ConnectDialog
{
	#region form designer definitions

	[System.Diagnostics.DebuggerNonUserCode]
	public ConnectDialog()
	{
		InitializeComponent();
	}

	/// <summary>
	/// Disposes the components of the form.
	/// </summary>
	[System.Diagnostics.DebuggerNonUserCode]
	protected override void Dispose(bool disposing)
	{
		if (disposing && components != null)
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	/// <summary>
	/// Required by the Win Form Designer to create and position the title
	/// </summary>
	private System.ComponentModel.IContainer components;

	private Button _ButtonDelete;
	private Button _ButtonSave;
	private Button _ButtonLoad;
	private TextBox _TextBoxConnectionName;
	private ListBox _ListBoxConnections;
	private GroupBox _GroupBoxSavedConnections;
	private TextBox _TextBoxRemoteHost;
	private TextBox _TextBoxRemotePort;
	private Label _LabelPort;
	private Label _LabelServer;
	private GroupBox _GroupBoxCurrentConnection;
	private Button _ButtonCancel;
	private Button _ButtonOk;

	public Button ButtonDelete
	{
		set
		{
			if (_ButtonDelete != null)
			{
				_ButtonDelete.Click -= HandleDeleteClick;
			}

			_ButtonDelete = value;
			if (_ButtonDelete != null)
			{
				_ButtonDelete.Click += HandleDeleteClick;
			}
		}

		get => _ButtonDelete;
	}

	public Button ButtonSave
	{
		set
		{
			if (_ButtonSave != null)
			{
				_ButtonSave.Click -= HandleSaveClick;
			}

			_ButtonSave = value;
			if (_ButtonSave != null)
			{
				_ButtonSave.Click += HandleSaveClick;
			}
		}

		get => _ButtonSave;
	}

	public Button ButtonLoad
	{
		set
		{
			if (_ButtonLoad != null)
			{
				_ButtonLoad.Click -= HandleLoadClick;
			}

			_ButtonLoad = value;
			if (_ButtonLoad != null)
			{
				_ButtonLoad.Click += HandleLoadClick;
			}
		}

		get => _ButtonLoad;
	}

	public TextBox TextBoxConnectionName
	{
		set
		{
			if (_TextBoxConnectionName != null)
			{
				_TextBoxConnectionName.TextChanged -= HandleTextChanged;
			}

			_TextBoxConnectionName = value;
			if (_TextBoxConnectionName != null)
			{
				_TextBoxConnectionName.TextChanged += HandleTextChanged;
			}
		}

		get => _TextBoxConnectionName;
	}

	public ListBox ListBoxConnections
	{
		set
		{
			if (_ListBoxConnections != null)
			{
				_ListBoxConnections.SelectedIndexChanged -= HandleSelectedConnectionChanged;
				_ListBoxConnections.DoubleClick -= HandleConnectionsDoubleClick;
			}

			_ListBoxConnections = value;
			if (_ListBoxConnections != null)
			{
				_ListBoxConnections.SelectedIndexChanged += HandleSelectedConnectionChanged;
				_ListBoxConnections.DoubleClick += HandleConnectionsDoubleClick;
			}
		}

		get => _ListBoxConnections;
	}

	public GroupBox GroupBoxSavedConnections
	{
		set
		{
			_GroupBoxSavedConnections = value;
		}

		get => _GroupBoxSavedConnections;
	}

	public TextBox TextBoxRemoteHost
	{
		set
		{
			if (_TextBoxRemoteHost != null)
			{
				_TextBoxRemoteHost.Enter -= HandleRemoteHostEnter;
				_TextBoxRemoteHost.TextChanged -= HandleTextChanged;
			}

			_TextBoxRemoteHost = value;
			if (_TextBoxRemoteHost != null)
			{
				_TextBoxRemoteHost.Enter += HandleRemoteHostEnter;
				_TextBoxRemoteHost.TextChanged += HandleTextChanged;
			}
		}

		get => _TextBoxRemoteHost;
	}

	public TextBox TextBoxRemotePort
	{
		set
		{
			if (_TextBoxRemotePort != null)
			{
				_TextBoxRemotePort.Enter -= HandleRemotePortEnter;
				_TextBoxRemotePort.TextChanged -= HandleTextChanged;
			}

			_TextBoxRemotePort = value;
			if (_TextBoxRemotePort != null)
			{
				_TextBoxRemotePort.Enter += HandleRemotePortEnter;
				_TextBoxRemotePort.TextChanged += HandleTextChanged;
			}
		}
		get => _TextBoxRemotePort;
	}

	public Label LabelPort
	{
		set
		{
			_LabelPort = value;
		}

		get => _LabelPort;
	}

	public Label LabelServer
	{
		set
		{
			_LabelServer = value;
		}

		get => _LabelServer;
	}

	public GroupBox GroupBoxCurrentConnection
	{
		set
		{
			_GroupBoxCurrentConnection = value;
		}

		get => _GroupBoxCurrentConnection;
	}

	public Button ButtonCancel
	{
		set
		{
			if (_ButtonCancel != null)
			{
				_ButtonCancel.Click -= HandleCancelClick;
			}

			_ButtonCancel = value;
			if (_ButtonCancel != null)
			{
				_ButtonCancel.Click += HandleCancelClick;
			}
		}

		get => _ButtonCancel;
	}

	public Button ButtonOk
	{
		set
		{
			if (_ButtonOk != null)
			{
				_ButtonOk.Click -= HandleOkClick;
			}

			_ButtonOk = value;
			if (_ButtonOk != null)
			{
				_ButtonOk.Click += HandleOkClick;
			}

		}

		get => _ButtonOk;
	}

	/// <summary>
	/// Required by the Win Form Designer.
	///	Can be modified using the Win Form Designer.
	///	Do not modify with the code editor.
	/// </summary>
	[System.Diagnostics.DebuggerStepThrough]
	private void InitializeComponent()
	{
		var resources = new System.ComponentModel.ComponentResourceManager(typeof(ConnectDialog));
		_GroupBoxSavedConnections = new GroupBox();
		_ButtonDelete = new Button();
		_ButtonSave = new Button();
		_ButtonLoad = new Button();
		_TextBoxConnectionName = new TextBox();
		_ListBoxConnections = new ListBox();
		_GroupBoxCurrentConnection = new GroupBox();
		CheckBoxTls = new CheckBox();
		_TextBoxRemoteHost = new TextBox();
		_TextBoxRemotePort = new TextBox();
		_LabelPort = new Label();
		_LabelServer = new Label();
		_ButtonCancel = new Button();
		_ButtonOk = new Button();
		this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
		this.flowLayoutPanel2 = new System.Windows.Forms.FlowLayoutPanel();
		_GroupBoxSavedConnections.SuspendLayout();
		_GroupBoxCurrentConnection.SuspendLayout();
		this.flowLayoutPanel1.SuspendLayout();
		this.flowLayoutPanel2.SuspendLayout();
		SuspendLayout();

		//
		// _GroupBoxSavedConnections
		//
		resources.ApplyResources(_GroupBoxSavedConnections, "_GroupBoxSavedConnections");
		_GroupBoxSavedConnections.BackColor = SystemColors.Control;
		_GroupBoxSavedConnections.Controls.Add(_ButtonDelete);
		_GroupBoxSavedConnections.Controls.Add(_ButtonSave);
		_GroupBoxSavedConnections.Controls.Add(_ButtonLoad);
		_GroupBoxSavedConnections.Controls.Add(_TextBoxConnectionName);
		_GroupBoxSavedConnections.Controls.Add(_ListBoxConnections);
		_GroupBoxSavedConnections.ForeColor = SystemColors.ControlText;
		_GroupBoxSavedConnections.Name = "_GroupBoxSavedConnections";
		_GroupBoxSavedConnections.TabStop = false;
		//
		// _ButtonDelete
		//
		_ButtonDelete.BackColor = SystemColors.Control;
		_ButtonDelete.Cursor = Cursors.Default;
		resources.ApplyResources(_ButtonDelete, "_ButtonDelete");
		_ButtonDelete.ForeColor = SystemColors.ControlText;
		_ButtonDelete.Name = "_ButtonDelete";
		_ButtonDelete.UseVisualStyleBackColor = true;
		_ButtonDelete.Click += HandleDeleteClick;
		//
		// _ButtonSave
		//
		_ButtonSave.BackColor = SystemColors.Control;
		_ButtonSave.Cursor = Cursors.Default;
		resources.ApplyResources(_ButtonSave, "_ButtonSave");
		_ButtonSave.ForeColor = SystemColors.ControlText;
		_ButtonSave.Name = "_ButtonSave";
		_ButtonSave.UseVisualStyleBackColor = true;
		_ButtonSave.Click += HandleSaveClick;
		//
		// _ButtonLoad
		//
		_ButtonLoad.BackColor = SystemColors.Control;
		_ButtonLoad.Cursor = Cursors.Default;
		resources.ApplyResources(_ButtonLoad, "_ButtonLoad");
		_ButtonLoad.ForeColor = SystemColors.ControlText;
		_ButtonLoad.Name = "_ButtonLoad";
		_ButtonLoad.UseVisualStyleBackColor = true;
		_ButtonLoad.Click += HandleLoadClick;
		//
		// _TextBoxConnectionName
		//
		_TextBoxConnectionName.AcceptsReturn = true;
		_TextBoxConnectionName.BackColor = SystemColors.Window;
		_TextBoxConnectionName.Cursor = Cursors.IBeam;
		_TextBoxConnectionName.ForeColor = SystemColors.WindowText;
		resources.ApplyResources(_TextBoxConnectionName, "_TextBoxConnectionName");
		_TextBoxConnectionName.Name = "_TextBoxConnectionName";
		_TextBoxConnectionName.TextChanged += HandleTextChanged;
		//
		// _ListBoxConnections
		//
		_ListBoxConnections.BackColor = SystemColors.Window;
		_ListBoxConnections.Cursor = Cursors.Default;
		_ListBoxConnections.ForeColor = SystemColors.WindowText;
		resources.ApplyResources(_ListBoxConnections, "_ListBoxConnections");
		_ListBoxConnections.Name = "_ListBoxConnections";
		_ListBoxConnections.Sorted = true;
		_ListBoxConnections.SelectedIndexChanged += HandleSelectedConnectionChanged;
		_ListBoxConnections.DoubleClick += HandleConnectionsDoubleClick;
		//
		// _GroupBoxCurrentConnection
		//
		resources.ApplyResources(_GroupBoxCurrentConnection, "_GroupBoxCurrentConnection");
		_GroupBoxCurrentConnection.BackColor = SystemColors.Control;
		_GroupBoxCurrentConnection.Controls.Add(CheckBoxTls);
		_GroupBoxCurrentConnection.Controls.Add(_TextBoxRemoteHost);
		_GroupBoxCurrentConnection.Controls.Add(_TextBoxRemotePort);
		_GroupBoxCurrentConnection.Controls.Add(_LabelPort);
		_GroupBoxCurrentConnection.Controls.Add(_LabelServer);
		_GroupBoxCurrentConnection.ForeColor = SystemColors.ControlText;
		_GroupBoxCurrentConnection.Name = "_GroupBoxCurrentConnection";
		_GroupBoxCurrentConnection.TabStop = false;
		//
		// checkBoxTls
		//
		resources.ApplyResources(this.CheckBoxTls, "CheckBoxTls");
		this.CheckBoxTls.Name = "CheckBoxTls";
		this.CheckBoxTls.UseVisualStyleBackColor = true;
		//
		// _TextBoxRemoteHost
		//
		_TextBoxRemoteHost.AcceptsReturn = true;
		_TextBoxRemoteHost.BackColor = SystemColors.Window;
		_TextBoxRemoteHost.Cursor = Cursors.IBeam;
		_TextBoxRemoteHost.ForeColor = SystemColors.WindowText;
		resources.ApplyResources(_TextBoxRemoteHost, "_TextBoxRemoteHost");
		_TextBoxRemoteHost.Name = "_TextBoxRemoteHost";
		_TextBoxRemoteHost.TextChanged += HandleTextChanged;
		_TextBoxRemoteHost.Enter += HandleRemoteHostEnter;
		//
		// _TextBoxRemotePort
		//
		_TextBoxRemotePort.AcceptsReturn = true;
		_TextBoxRemotePort.BackColor = SystemColors.Window;
		_TextBoxRemotePort.Cursor = Cursors.IBeam;
		_TextBoxRemotePort.ForeColor = SystemColors.WindowText;
		resources.ApplyResources(_TextBoxRemotePort, "_TextBoxRemotePort");
		_TextBoxRemotePort.Name = "_TextBoxRemotePort";
		_TextBoxRemotePort.TextChanged += HandleTextChanged;
		_TextBoxRemotePort.Enter += HandleRemotePortEnter;
		//
		// _LabelPort
		//
		_LabelPort.BackColor = SystemColors.Control;
		_LabelPort.Cursor = Cursors.Default;
		_LabelPort.ForeColor = SystemColors.ControlText;
		resources.ApplyResources(_LabelPort, "_LabelPort");
		_LabelPort.Name = "_LabelPort";
		//
		// _LabelServer
		//
		_LabelServer.BackColor = SystemColors.Control;
		_LabelServer.Cursor = Cursors.Default;
		_LabelServer.ForeColor = SystemColors.ControlText;
		resources.ApplyResources(_LabelServer, "_LabelServer");
		_LabelServer.Name = "_LabelServer";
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
		_ButtonCancel.Click += HandleCancelClick;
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
		_ButtonOk.Click += HandleOkClick;
		//
		// flowLayoutPanel1
		//
		resources.ApplyResources(this.flowLayoutPanel1, "flowLayoutPanel1");
		this.flowLayoutPanel1.Controls.Add(this._GroupBoxCurrentConnection);
		this.flowLayoutPanel1.Controls.Add(this._GroupBoxSavedConnections);
		this.flowLayoutPanel1.Controls.Add(this.flowLayoutPanel2);
		this.flowLayoutPanel1.Name = "flowLayoutPanel1";
		//
		// flowLayoutPanel2
		//
		resources.ApplyResources(this.flowLayoutPanel2, "flowLayoutPanel2");
		this.flowLayoutPanel2.Controls.Add(this._ButtonOk);
		this.flowLayoutPanel2.Controls.Add(this._ButtonCancel);
		this.flowLayoutPanel2.Name = "flowLayoutPanel2";
		//
		// ConnectDialog
		//
		AcceptButton = _ButtonOk;
		resources.ApplyResources(this, "$this");
		this.AutoScaleMode = AutoScaleMode.Font;
		BackColor = SystemColors.Control;
		CancelButton = _ButtonCancel;
		Controls.Add(this.flowLayoutPanel1);
		Cursor = Cursors.Default;
		FormBorderStyle = FormBorderStyle.FixedDialog;
		MaximizeBox = false;
		MinimizeBox = false;
		Name = "ConnectDialog";
		ShowInTaskbar = false;
		_GroupBoxSavedConnections.ResumeLayout(false);
		_GroupBoxSavedConnections.PerformLayout();
		_GroupBoxCurrentConnection.ResumeLayout(false);
		_GroupBoxCurrentConnection.PerformLayout();
		this.flowLayoutPanel1.ResumeLayout(false);
		this.flowLayoutPanel1.PerformLayout();
		this.flowLayoutPanel2.ResumeLayout(false);
		ResumeLayout(false);
		PerformLayout();
	}
	private CheckBox CheckBoxTls;
	private FlowLayoutPanel flowLayoutPanel1;
	private FlowLayoutPanel flowLayoutPanel2;
	#endregion
}
