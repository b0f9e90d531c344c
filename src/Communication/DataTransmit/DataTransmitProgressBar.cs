/*
 * Shows a small tool window with a progress bar, status line and transfer speed, plus a Storno
 * button. Callers set the total, call StartProgress to show the form and start the clock, then
 * report progress with SetProgress or DoProgressStep. Pressing Storno only sets CanceledByUser and
 * runs the optional callback, so the transfer code must poll that flag.
 */
using System.Windows.Forms;
using Evdenia.Properties;
using System.Threading.Tasks;
using Evdenia.Utils;
using System.Diagnostics;
using System;

namespace Evdenia.Communication.DataTransmit
{
    internal partial class DataTransmitProgressBar : Form
    {
        private const int MeasureIntervalMillis = 1000;
        private const int DelayOnCloseMillis = 700;

        private int _transmitted;
        private int _transmittedFromLastMeasure;
        private long _lastMeasuredMillis;
        private Stopwatch _atTransmitStartWatch;
        private Action _canceledCallback;

        public int TotalSize { get; private set; }
        public bool CanceledByUser { get; private set; }

        public DataTransmitProgressBar(string status, bool uploadMode, ProgressBarStyle style = ProgressBarStyle.Blocks)
        {
            InitializeComponent();
            labelStatus.Text = status;
            pictureBoxTransmitIcon.BackgroundImage = uploadMode ? Resources.Upload_32x : Resources.Download_32x;
            // -1 means the total is unknown; until SetTotal runs, DoProgressStep still measures
            // speed but leaves the bar alone.
            TotalSize = -1;
            ProgressBarTransfer.Style = style;
            if (style == ProgressBarStyle.Marquee)
                ProgressBarTransfer.MarqueeAnimationSpeed = 35;
        }

        public bool IsTotalSizeInitialized()
        {
            return TotalSize != -1;
        }

        public void SetTotal(int totalSize)
        {
            TotalSize = totalSize;
        }

        public void SetCanceledCallBack(Action callback)
        {
            _canceledCallback = callback;
        }

        public void StartProgress(Form parent)
        {

            // The form is shown through the parent's Invoke so it is created on the thread that
            // owns the parent.
            parent.Invoke(
                new Action(() =>
                {
                    Show(parent);
                }));


            // DoProgressStep reads this stopwatch, so StartProgress must be called before any
            // progress is reported.
            _atTransmitStartWatch = Stopwatch.StartNew();
            _lastMeasuredMillis = 0;
        }

        /// <summary>
        /// Turns an absolute count into a step: with 300 already counted, SetProgress(500) adds
        /// 200.
        /// </summary>
        public void SetProgress(int transmitted)
        {
            DoProgressStep(transmitted - _transmitted);
        }

        public void DoProgressStep(int step)
        {
            _transmittedFromLastMeasure += step;
            var atMillis = _atTransmitStartWatch.ElapsedMilliseconds;

            var millisSinceLastMeasure = atMillis - _lastMeasuredMillis;
            if (millisSinceLastMeasure > MeasureIntervalMillis)
            {
                // Bytes per millisecond equal kB per second, so 5000 bytes over 1250 ms shows 4.00
                // kB/s; 1000 per ms or more is divided by 1000 and shown as MB/s.
                var bytesPerMs = (float)_transmittedFromLastMeasure / millisSinceLastMeasure;
                if (bytesPerMs >= 1000)
                    labelTransmitSpeed.Text = $@"{bytesPerMs / 1000:F2} MB/s";
                else
                    labelTransmitSpeed.Text = $@"{bytesPerMs:F2} kB/s";


                _transmittedFromLastMeasure = 0;
                _lastMeasuredMillis = atMillis;
            }

            _transmitted += step;
            if (!IsTotalSizeInitialized())
                return;
            // For example 300 of 1200 gives 25; once the count reaches or passes the total the
            // value is clamped to 100 and the clock stops.
            var percent = 100.0f * ((float)_transmitted / TotalSize);
            if (_transmitted >= TotalSize)
            {
                percent = 100;
                _atTransmitStartWatch.Stop();
            }
            ProgressBarTransfer.Value = MathUtils.IntRound(percent);
            // Pumps pending window messages so the bar repaints while the caller keeps the UI
            // thread busy.
            Application.DoEvents();
        }

        private void DataTransmitProgressBar_Load(object eventSender, System.EventArgs eventArgs)
        {
            if (Owner is not null)
            {
                // Centres the form over its owner: an owner at X 100 that is 800 wide, with this
                // form 300 wide, gives X 350.
                Location = new System.Drawing.Point(MathUtils.IntRound(Owner.Location.X + (Owner.Width / 2.0) - (Width / 2.0)), MathUtils.IntRound(Owner.Location.Y + (Owner.Height / 2.0) - (Height / 2.0)));
            }
        }

        private void CancelButton_Click(object eventSender, System.EventArgs eventArgs)
        {
            CanceledByUser = true;
            _canceledCallback?.Invoke();
        }

        public void SetStatus(string status)
        {
            labelStatus.Text = status;
        }

        public void SetStyle(ProgressBarStyle style)
        {
            ProgressBarTransfer.Style = style;
            if (style == ProgressBarStyle.Marquee)
                ProgressBarTransfer.MarqueeAnimationSpeed = 35;
        }

        /// <summary>
        /// Keeps the form, with its last status, on screen for 700 ms before it closes.
        /// </summary>
        public async Task DelayedClose()
        {
            await Task.Delay(DelayOnCloseMillis);

            Close();
        }
    }
}
