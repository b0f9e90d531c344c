using Evdenia.Properties;

namespace Evdenia.Communication.DataTransmit
{
    partial class DataTransmitProgressBar
    {
        [System.Diagnostics.DebuggerNonUserCode()]
        public DataTransmitProgressBar()
        {
            InitializeComponent();
        }

        //Form overrides dispose to clean up the component list.
        [System.Diagnostics.DebuggerNonUserCode()]
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components is not null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        //Required by the Windows Form Designer

        private System.ComponentModel.IContainer components;
        //NOTE: The following procedure is required by the Windows Form Designer
        //It can be modified using the Windows Form Designer.  
        //Do not modify it using the code editor.
        [System.Diagnostics.DebuggerStepThrough()]
        private void InitializeComponent()
        {
            _ButtonStorno = new System.Windows.Forms.Button();
            _ProgressBarTransfer = new System.Windows.Forms.ProgressBar();
            labelStatus = new System.Windows.Forms.Label();
            labelTransmitSpeed = new System.Windows.Forms.Label();
            pictureBoxTransmitIcon = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)pictureBoxTransmitIcon).BeginInit();
            SuspendLayout();
            // 
            // ButtonStorno
            // 
            _ButtonStorno.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            _ButtonStorno.BackColor = System.Drawing.SystemColors.Control;
            _ButtonStorno.Cursor = System.Windows.Forms.Cursors.Default;
            _ButtonStorno.ForeColor = System.Drawing.SystemColors.ControlText;
            _ButtonStorno.Location = new System.Drawing.Point(219, 52);
            _ButtonStorno.Name = "_ButtonStorno";
            _ButtonStorno.Size = new System.Drawing.Size(97, 27);
            _ButtonStorno.TabIndex = 1;
            _ButtonStorno.Text = "Storno";
            _ButtonStorno.UseVisualStyleBackColor = true;
            _ButtonStorno.Click += CancelButton_Click;
            // 
            // ProgressBarTransfer
            // 
            _ProgressBarTransfer.Dock = System.Windows.Forms.DockStyle.Top;
            _ProgressBarTransfer.Location = new System.Drawing.Point(10, 10);
            _ProgressBarTransfer.Name = "_ProgressBarTransfer";
            _ProgressBarTransfer.Size = new System.Drawing.Size(306, 29);
            _ProgressBarTransfer.TabIndex = 0;
            // 
            // labelStatus
            // 
            labelStatus.AutoSize = true;
            labelStatus.Location = new System.Drawing.Point(46, 48);
            labelStatus.Name = "labelStatus";
            labelStatus.Size = new System.Drawing.Size(0, 15);
            labelStatus.TabIndex = 2;
            // 
            // labelTransmitSpeed
            // 
            labelTransmitSpeed.AutoSize = true;
            labelTransmitSpeed.Font = new System.Drawing.Font("Segoe UI", 8F);
            labelTransmitSpeed.Location = new System.Drawing.Point(46, 63);
            labelTransmitSpeed.Name = "labelTransmitSpeed";
            labelTransmitSpeed.Size = new System.Drawing.Size(0, 13);
            labelTransmitSpeed.TabIndex = 3;
            // 
            // pictureBoxTransmitIcon
            // 
            pictureBoxTransmitIcon.BackgroundImage = Resources.Download_32x;
            pictureBoxTransmitIcon.Location = new System.Drawing.Point(10, 45);
            pictureBoxTransmitIcon.Name = "pictureBoxTransmitIcon";
            pictureBoxTransmitIcon.Size = new System.Drawing.Size(32, 32);
            pictureBoxTransmitIcon.TabIndex = 4;
            pictureBoxTransmitIcon.TabStop = false;
            // 
            // DataTransmitProgressBar
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            BackColor = System.Drawing.SystemColors.Control;
            ClientSize = new System.Drawing.Size(326, 92);
            ControlBox = false;
            Controls.Add(pictureBoxTransmitIcon);
            Controls.Add(labelTransmitSpeed);
            Controls.Add(labelStatus);
            Controls.Add(_ButtonStorno);
            Controls.Add(_ProgressBarTransfer);
            Cursor = System.Windows.Forms.Cursors.Default;
            Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            Location = new System.Drawing.Point(4, 4);
            Name = "DataTransmitProgressBar";
            Padding = new System.Windows.Forms.Padding(10);
            ShowInTaskbar = false;
            StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            Load += DataTransmitProgressBar_Load;
            ((System.ComponentModel.ISupportInitialize)pictureBoxTransmitIcon).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }

        private System.Windows.Forms.Button _ButtonStorno;

        public System.Windows.Forms.Button ButtonStorno
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            get
            {
                return _ButtonStorno;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                if (_ButtonStorno is not null)
                {
                    _ButtonStorno.Click -= CancelButton_Click;
                }

                _ButtonStorno = value;
                if (_ButtonStorno is not null)
                {
                    _ButtonStorno.Click += CancelButton_Click;
                }
            }
        }

        private System.Windows.Forms.ProgressBar _ProgressBarTransfer;
        public System.Windows.Forms.ProgressBar ProgressBarTransfer
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            get
            {
                return _ProgressBarTransfer;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                _ProgressBarTransfer = value;
            }
        }

        private System.Windows.Forms.Label labelStatus;
        private System.Windows.Forms.Label labelTransmitSpeed;
        private System.Windows.Forms.PictureBox pictureBoxTransmitIcon;
    }
}
