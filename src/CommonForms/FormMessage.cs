/*
 * Shows a borderless message window whose caption band, icon, alignment, topmost state and body
 * lines are all set from one string array passed to Init. Init reads four style codes, then
 * decodes the caption and each remaining entry from UTF-8 Base64 and passes them to the caption
 * and text setters, which cut text to 80 characters per line and 20 lines. Init must run after the
 * constructor, because it writes into the controls that InitializeComponent creates. The OK button
 * closes the window through its dialog result, and F12 closes it from the keyboard.
 */
using Evdenia.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace Evdenia.CommonForms
{
    internal class FormMessage : Form
    {
        /// <summary>
        /// The caption and each body line are cut to this many characters; for example, a
        /// 100-character line keeps its first 80.
        /// </summary>
        private const int MaxCharsPerLine = 80;

        /// <summary>
        /// Body lines beyond this count are dropped.
        /// </summary>
        private const int MaxLines = 20;

        /// <summary>
        /// Owns the ImageList, so Dispose releases it together with the form.
        /// </summary>
        private IContainer components;
        private ImageList _ImageListIcon;
        private Button _ButtonOk;
        private Label _MessageBodyLabel;
        private PictureBox _IconPictureBox;
        private Label _CaptionTextLabel;
        private Panel panel1;

        [DebuggerNonUserCode]
        public FormMessage()
        {
            InitializeComponent();
        }

        [DebuggerNonUserCode]
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// These accessors lock on the form instance through MethodImplOptions.Synchronized, and
        /// Init reaches the controls through them.
        /// </summary>
        public ImageList ImageListIcon
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            get { return _ImageListIcon; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { _ImageListIcon = value; }
        }

        public Button ButtonOk
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            get { return _ButtonOk; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { _ButtonOk = value; }
        }

        internal Label MessageBodyLabel
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            get { return _MessageBodyLabel; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { _MessageBodyLabel = value; }
        }

        internal PictureBox IconPictureBox
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            get { return _IconPictureBox; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { _IconPictureBox = value; }
        }

        internal Label CaptionTextLabel
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            get { return _CaptionTextLabel; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { _CaptionTextLabel = value; }
        }

        /// <summary>
        /// Adds one class style bit to the parameters used when the window handle is created, and
        /// keeps every style from the base.
        /// </summary>
        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams createParams = base.CreateParams;
                createParams.ClassStyle |= 131072;
                return createParams;
            }
        }

        /// <summary>
        /// F12 closes the window. Tab makes the OK button the accept button, so Enter presses it
        /// from then on. KeyPreview lets the form see these keys before the focused control does,
        /// and other keys are ignored.
        /// </summary>
        private void FormMessage_KeyDown(object eventSender, KeyEventArgs eventArgs)
        {
            Keys keyCode = eventArgs.KeyCode;
            if (keyCode != Keys.Tab)
            {
                if (keyCode == Keys.F12)
                {
                    Close();
                    return;
                }
            }
            else
            {
                AcceptButton = ButtonOk;
            }
        }

        private void FormMessage_Paint(object eventSender, EventArgs eventArgs)
        {
        }

        /// <summary>
        /// Expects the caption style, icon, text style, foreground state and Base64 caption in that
        /// order, then zero or more Base64 body lines. With fewer than five entries, reading s[4]
        /// throws after the earlier style steps have already been applied.
        /// </summary>
        public void Init(string[] s)
        {
            InitCaptionStyle(s[0]);
            InitIcon(s[1]);
            InitTextStyle(s[2]);
            InitForeground(s[3]);

            InitCaption(EncodingUtils.StringFromUtf8Base64(s[4]));

            // Everything from index 5 on is body text. With exactly five entries this array is
            // empty and the body stays blank.
            string[] text = new string[s.Length - 5];
            Array.Copy(s, 5, text, 0, s.Length - 5);
            text = Array.ConvertAll(text, EncodingUtils.StringFromUtf8Base64);

            InitText(text);
        }

        /// <summary>
        /// Codes 1, 2 and 4 select blue, red and green; any other code, including 3, falls back to
        /// blue. The panel and the label are both painted so the caption band shows a single color.
        /// </summary>
        private void InitCaptionStyle(string captionStyleNumber)
        {
            switch (captionStyleNumber)
            {
                case "1":
                    panel1.BackColor = Color.DarkBlue;
                    CaptionTextLabel.BackColor = Color.DarkBlue;
                    break;
                case "2":
                    panel1.BackColor = Color.DarkRed;
                    CaptionTextLabel.BackColor = Color.DarkRed;
                    break;
                case "4":
                    panel1.BackColor = Color.DarkGreen;
                    CaptionTextLabel.BackColor = Color.DarkGreen;
                    break;
                default:
                    panel1.BackColor = Color.DarkBlue;
                    CaptionTextLabel.BackColor = Color.DarkBlue;
                    break;
            }
        }

        /// <summary>
        /// Codes 1 to 3 select images 0 to 2 and move the body 50 pixels right to clear the
        /// 32-pixel icon. A number outside that range returns without touching the icon, which the
        /// designer leaves hidden. Text that is not a byte hides the icon explicitly.
        /// </summary>
        private void InitIcon(string s)
        {
            byte iconNumber;
            if (byte.TryParse(s, out iconNumber))
            {
                if (iconNumber < 1 || iconNumber > 3) return;

                IconPictureBox.Image = ImageListIcon.Images[iconNumber - 1];
                IconPictureBox.Visible = true;
                MessageBodyLabel.Location = new Point(MessageBodyLabel.Location.X + 50, MessageBodyLabel.Location.Y);
            }
            else
            {
                IconPictureBox.Visible = false;
            }
        }

        /// <summary>
        /// Unknown codes keep the designer's alignment. Code 4 also replaces the form's bold font
        /// with a regular one of the same family and size.
        /// </summary>
        private void InitTextStyle(string textStyleNumber)
        {
            switch (textStyleNumber)
            {
                case "1":
                    MessageBodyLabel.TextAlign = ContentAlignment.TopLeft;
                    break;
                case "2":
                    MessageBodyLabel.TextAlign = ContentAlignment.TopCenter;
                    break;
                case "3":
                    MessageBodyLabel.TextAlign = ContentAlignment.TopRight;
                    break;
                case "4":
                    MessageBodyLabel.TextAlign = ContentAlignment.TopLeft;
                    MessageBodyLabel.Font = new Font(MessageBodyLabel.Font.FontFamily, MessageBodyLabel.Font.SizeInPoints, FontStyle.Regular);
                    break;
            }
        }

        private void InitCaption(string caption)
        {
            CaptionTextLabel.Text = caption.Length > MaxCharsPerLine
                ? caption.Substring(0, MaxCharsPerLine)
                : caption;
        }

        /// <summary>
        /// Only "2" keeps the window above others; any other value leaves TopMost unchanged.
        /// </summary>
        private void InitForeground(string foregroundStateNumber)
        {
            if (foregroundStateNumber == "2")
                TopMost = true;
        }

        private void InitText(IList<string> messageText)
        {
            // The body is cleared first because lines are appended to it. Each line, including the
            // last, ends with a newline; for example, 25 input lines give 20 lines of text.
            MessageBodyLabel.Text = "";
            for (int i = 0; i < messageText.Count; i++)
            {
                // Stops once the index reaches MaxLines, so at most MaxLines lines are shown.
                if (i >= MaxLines)
                    break;

                string text = messageText[i];
                if (text.Length > MaxCharsPerLine)
                {
                    MessageBodyLabel.Text += text.Substring(0, MaxCharsPerLine) + Environment.NewLine;
                }
                else
                {
                    MessageBodyLabel.Text += text + Environment.NewLine;
                }
            }
        }

        /// <summary>
        /// Layout is suspended while the controls are built and resumed at the end. The form has no
        /// border and sizes itself to its content between 220x120 and 760x403. The body label grows
        /// up to 640x280. Because the OK button carries DialogResult.OK, clicking it closes the
        /// form.
        /// </summary>
        [DebuggerStepThrough]
        private void InitializeComponent()
        {
            components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(FormMessage));
            _ImageListIcon = new ImageList(components);
            _ButtonOk = new Button();
            _MessageBodyLabel = new Label();
            _IconPictureBox = new PictureBox();
            _CaptionTextLabel = new Label();
            panel1 = new Panel();
            ((ISupportInitialize)_IconPictureBox).BeginInit();
            panel1.SuspendLayout();
            SuspendLayout();

            _ImageListIcon.ImageStream = (ImageListStreamer)resources.GetObject("_ImageListIcon.ImageStream");
            _ImageListIcon.TransparentColor = Color.FromArgb(0, 128, 128);
            _ImageListIcon.Images.SetKeyName(0, "StatusCriticalError_32x.png");
            _ImageListIcon.Images.SetKeyName(1, "StatusWarning_32x.png");
            _ImageListIcon.Images.SetKeyName(2, "StatusInformation_32x.png");

            _ButtonOk.Anchor = AnchorStyles.Bottom;
            _ButtonOk.AutoSize = true;
            _ButtonOk.BackColor = SystemColors.Control;
            _ButtonOk.Cursor = Cursors.Default;
            _ButtonOk.DialogResult = DialogResult.OK;
            _ButtonOk.ForeColor = SystemColors.ControlText;
            _ButtonOk.Location = new Point(68, 94);
            _ButtonOk.Name = "_ButtonOk";
            _ButtonOk.Size = new Size(100, 26);
            _ButtonOk.TabIndex = 5;
            _ButtonOk.TabStop = false;
            _ButtonOk.Text = "OK";
            _ButtonOk.UseVisualStyleBackColor = true;

            _MessageBodyLabel.AutoSize = true;
            _MessageBodyLabel.Location = new Point(12, 36);
            _MessageBodyLabel.Margin = new Padding(50, 0, 3, 50);
            _MessageBodyLabel.MaximumSize = new Size(640, 280);
            _MessageBodyLabel.MinimumSize = new Size(1, 1);
            _MessageBodyLabel.Name = "_MessageBodyLabel";
            _MessageBodyLabel.Size = new Size(1, 16);
            _MessageBodyLabel.TabIndex = 3;

            _IconPictureBox.Location = new Point(15, 36);
            _IconPictureBox.Name = "_IconPictureBox";
            _IconPictureBox.Size = new Size(32, 32);
            _IconPictureBox.TabIndex = 7;
            _IconPictureBox.TabStop = false;
            _IconPictureBox.Visible = false;

            _CaptionTextLabel.AutoSize = true;
            _CaptionTextLabel.BackColor = Color.DarkBlue;
            _CaptionTextLabel.ForeColor = Color.White;
            _CaptionTextLabel.Location = new Point(3, 1);
            _CaptionTextLabel.MaximumSize = new Size(594, 60);
            _CaptionTextLabel.MinimumSize = new Size(1, 1);
            _CaptionTextLabel.Name = "_CaptionTextLabel";
            _CaptionTextLabel.Padding = new Padding(3, 3, 3, 0);
            _CaptionTextLabel.Size = new Size(6, 19);
            _CaptionTextLabel.TabIndex = 8;

            panel1.AutoSize = true;
            panel1.BackColor = Color.DarkBlue;
            panel1.Controls.Add(_CaptionTextLabel);
            panel1.Dock = DockStyle.Top;
            panel1.Location = new Point(0, 0);
            panel1.Name = "panel1";
            panel1.Padding = new Padding(0, 2, 0, 2);
            panel1.Size = new Size(241, 22);
            panel1.TabIndex = 9;

            AutoScaleDimensions = new SizeF(7f, 16f);
            AutoScaleMode = AutoScaleMode.Font;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            BackColor = SystemColors.Control;
            ClientSize = new Size(241, 132);
            Controls.Add(panel1);
            Controls.Add(_IconPictureBox);
            Controls.Add(_MessageBodyLabel);
            Controls.Add(_ButtonOk);
            Cursor = Cursors.Default;
            Font = new Font("Courier New", 9f, FontStyle.Bold);
            FormBorderStyle = FormBorderStyle.None;
            KeyPreview = true;
            Location = new Point(9, 9);
            MaximizeBox = false;
            MaximumSize = new Size(760, 403);
            MinimizeBox = false;
            MinimumSize = new Size(220, 120);
            Name = "FormMessage";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Paint += new PaintEventHandler(FormMessage_Paint);
            KeyDown += new KeyEventHandler(FormMessage_KeyDown);

            ((ISupportInitialize)_IconPictureBox).EndInit();
            panel1.ResumeLayout(false);
            panel1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
