using System.Windows.Forms;
using Evdenia.Properties;

namespace Evdenia.Communication.Tcp;

partial class CertificateAlertDialog
{
	private System.ComponentModel.IContainer components;

	private Panel panel1;

	private Panel panel2;

	private PictureBox StatusIconPictureBox;

	private Label HeadingLabel;

	private TextBox MessagesTextBox;

	private Label MessagesCaptionLabel;

	private Label BottomLabel;

	private Button YesButton;

	private Button NoButton;

	private Button ViewCertificateButton;

	private Label CertificateNameLabel;

	private Label ServerNameLabel;

	protected override void Dispose(bool disposing)
	{
		if (disposing && components != null)
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	private void InitializeComponent()
	{
		System.ComponentModel.ComponentResourceManager componentResourceManager = new System.ComponentModel.ComponentResourceManager(typeof(CertificateAlertDialog));
		HeadingLabel = new System.Windows.Forms.Label();
		MessagesCaptionLabel = new System.Windows.Forms.Label();
		BottomLabel = new System.Windows.Forms.Label();
		YesButton = new System.Windows.Forms.Button();
		NoButton = new System.Windows.Forms.Button();
		ViewCertificateButton = new System.Windows.Forms.Button();
		panel1 = new System.Windows.Forms.Panel();
		CertificateNameLabel = new System.Windows.Forms.Label();
		ServerNameLabel = new System.Windows.Forms.Label();
		MessagesTextBox = new System.Windows.Forms.TextBox();
		StatusIconPictureBox = new System.Windows.Forms.PictureBox();
		panel2 = new System.Windows.Forms.Panel();
		panel1.SuspendLayout();
		((System.ComponentModel.ISupportInitialize)StatusIconPictureBox).BeginInit();
		panel2.SuspendLayout();
		SuspendLayout();
		componentResourceManager.ApplyResources(HeadingLabel, "HeadingLabel");
		HeadingLabel.Name = "HeadingLabel";
		componentResourceManager.ApplyResources(MessagesCaptionLabel, "MessagesCaptionLabel");
		MessagesCaptionLabel.ForeColor = System.Drawing.SystemColors.ControlText;
		MessagesCaptionLabel.Name = "MessagesCaptionLabel";
		componentResourceManager.ApplyResources(BottomLabel, "BottomLabel");
		BottomLabel.Name = "BottomLabel";
		YesButton.DialogResult = System.Windows.Forms.DialogResult.Yes;
		componentResourceManager.ApplyResources(YesButton, "YesButton");
		YesButton.Name = "YesButton";
		YesButton.UseVisualStyleBackColor = true;
		NoButton.DialogResult = System.Windows.Forms.DialogResult.No;
		componentResourceManager.ApplyResources(NoButton, "NoButton");
		NoButton.Name = "NoButton";
		NoButton.UseVisualStyleBackColor = true;
		componentResourceManager.ApplyResources(ViewCertificateButton, "ViewCertificateButton");
		ViewCertificateButton.Name = "ViewCertificateButton";
		ViewCertificateButton.UseVisualStyleBackColor = true;
		ViewCertificateButton.Click += new System.EventHandler(viewCertificateButton_Click);
		componentResourceManager.ApplyResources(panel1, "panel1");
		panel1.Controls.Add(CertificateNameLabel);
		panel1.Controls.Add(ServerNameLabel);
		panel1.Controls.Add(MessagesTextBox);
		panel1.Controls.Add(MessagesCaptionLabel);
		panel1.Controls.Add(HeadingLabel);
		panel1.Controls.Add(StatusIconPictureBox);
		panel1.Name = "panel1";
		componentResourceManager.ApplyResources(CertificateNameLabel, "CertificateNameLabel");
		CertificateNameLabel.Name = "CertificateNameLabel";
		componentResourceManager.ApplyResources(ServerNameLabel, "ServerNameLabel");
		ServerNameLabel.Name = "ServerNameLabel";
		MessagesTextBox.BackColor = System.Drawing.SystemColors.ControlLightLight;
		MessagesTextBox.Cursor = System.Windows.Forms.Cursors.Default;
		componentResourceManager.ApplyResources(MessagesTextBox, "MessagesTextBox");
		MessagesTextBox.Name = "MessagesTextBox";
		MessagesTextBox.ReadOnly = true;
		MessagesTextBox.TabStop = false;
		StatusIconPictureBox.BackgroundImage = Resources.StatusSecurityWarning_32x;
		componentResourceManager.ApplyResources(StatusIconPictureBox, "StatusIconPictureBox");
		StatusIconPictureBox.Name = "StatusIconPictureBox";
		StatusIconPictureBox.TabStop = false;
		panel2.Controls.Add(ViewCertificateButton);
		panel2.Controls.Add(NoButton);
		panel2.Controls.Add(YesButton);
		panel2.Controls.Add(BottomLabel);
		componentResourceManager.ApplyResources(panel2, "panel2");
		panel2.Name = "panel2";
		componentResourceManager.ApplyResources(this, "$this");
		base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		base.CancelButton = NoButton;
		base.Controls.Add(panel2);
		base.Controls.Add(panel1);
		base.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
		base.MaximizeBox = false;
		base.MinimizeBox = false;
		base.Name = "CertificateAlertDialog";
		panel1.ResumeLayout(false);
		panel1.PerformLayout();
		((System.ComponentModel.ISupportInitialize)StatusIconPictureBox).EndInit();
		panel2.ResumeLayout(false);
		panel2.PerformLayout();
		ResumeLayout(false);
		PerformLayout();
	}
}
