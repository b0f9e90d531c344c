/*
 * Wraps Windows Forms access for the rest of the program: finding the main window among the open
 * forms, measuring how much of a rectangle lies on the screens, and showing message boxes,
 * certificate alerts and file and folder dialogs. Most helpers rely on GetMainForm, which finds
 * the window by its Name. Each dialog reports the user's choice as a bool, and on cancel its out
 * values are null, empty or -1. MouseButtonsMapper converts the Windows Forms button flags into
 * GeneralUtils.MouseButtons for the id helpers there.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Evdenia.Communication.Tcp;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace Evdenia.Utils
{
	internal class WindowsFormsUtils
	{
        /// <summary>
        /// Forms are matched by their Name property, not by their type or caption.
        /// </summary>
        private const string MainFormName = "MainWindow";

        public static Rectangle GetWorkingArea()
		{
            // Uses the screen holding the largest part of the main window, so GetMainForm must
            // find an open form for this to work.
            return Screen.FromControl(GetMainForm()).WorkingArea;
		}

        // Returns the percentage (0 to 100) of formRectangle that is on screen
        public static float GetPercentageOnScreen(Rectangle formRectangle)
		{
            // Sums the intersections with each screen's working area: a 200x100 form with a
            // 100x100 part on a screen gives 10000 / 20000 = 50. A zero-area rectangle returns 0
            // before any division.
            int totalArea = formRectangle.Width * formRectangle.Height;
            if (totalArea == 0)
            {
                return 0;
            }

            // Working areas exclude taskbars, so a part covered by one does not count as on
            // screen.
            int screenArea = Screen.AllScreens.Select(screen =>
            {
                Rectangle r = formRectangle;
                r.Intersect(screen.WorkingArea);
                return r.Width * r.Height;
            }).Aggregate(0, (total, x) => total + x);
            return 100f * screenArea / totalArea;
        }

        public static string GetStartupPath()
        {
            return Application.StartupPath;
        }

        public static string GetExecutablePath()
        {
            return Application.ExecutablePath;
        }

        public static Form GetMainForm()
        {
            // Returns the first open form named MainWindow, or null when none is open.
            return (from Form form in Application.OpenForms where form.Name == MainFormName select form).FirstOrDefault();
        }

        public static bool ShowSecurityAlertDialog(bool critical, string host, X509Certificate2 certificate,
            List<string> messages)
        {
            // Certificate validation runs on the thread that completes the handshake; the dialog
            // belongs to the main window's thread.
            var mainForm = GetMainForm();
            // Off the UI thread, the method re-enters itself through Invoke, which blocks until
            // the user answers and then returns the same bool.
            if (mainForm.InvokeRequired)
            {
                return (bool)mainForm.Invoke(new Func<bool>(() => ShowSecurityAlertDialog(critical, host, certificate, messages)));
            }

            using (var securityAlert = new CertificateAlertDialog(critical, host, certificate))
            {
                securityAlert.SetMessages(messages);
                securityAlert.StartPosition = FormStartPosition.CenterParent;
                // Only a Yes answer counts as acceptance; closing the dialog or any other result
                // returns false.
                return securityAlert.ShowDialog(GetMainForm()) == DialogResult.Yes;
            }
        }

        public static string GetVersion()
        {
            return Application.ProductVersion;
        }

        /// <summary>
        /// When the main window is open it owns the box, which keeps the box in front of it;
        /// otherwise an unowned box is shown.
        /// </summary>
        public static void ShowErrorMessageBox(string text, string caption)
        {
            var mainForm = GetMainForm();

            if (mainForm == null)
            {
                MessageBox.Show(
                    text,
                    caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            else
            {
                MessageBox.Show(
                    mainForm,
                    text,
                    caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        public static bool OpenFileDialog(string initialDirectory, string filter, int filterIndex, string title,
            bool multiSelect, out string[] fileNames)
        {
            using (var openFileDialog = new OpenFileDialog
            {
                InitialDirectory = initialDirectory,
                Filter = filter,
                FilterIndex = filterIndex,
                Title = title,
                Multiselect = multiSelect,
                FileName = ""
            })
            {
                // Returns copies of the chosen names: all of them in multi-select mode, one
                // otherwise. On cancel fileNames is an empty array, never null.
                if (openFileDialog.ShowDialog() == DialogResult.OK)
                {
                    if (openFileDialog.Multiselect)
                    {
                        fileNames = new string[openFileDialog.FileNames.Length];
                        openFileDialog.FileNames.CopyTo(fileNames, 0);
                    }
                    else
                    {
                        fileNames = new string[1];
                        fileNames[0] = openFileDialog.FileName;
                    }

                    return true;
                }

                fileNames = Array.Empty<string>();
                return false;
            }
        }

        public static bool SaveFileDialog(string initialDirectory, string fileName, string filter, int filterIndex,
            string defaultExt, string title, bool overwritePrompt, out string fileNameOut, out int filterIndexOut)
        {
            using (var saveFileDialog = new SaveFileDialog
            {
                InitialDirectory = initialDirectory, FileName = fileName,
                Filter = filter, FilterIndex = filterIndex, DefaultExt = defaultExt, Title = title,
                OverwritePrompt = overwritePrompt
            })
            {
                // On cancel fileNameOut is null and filterIndexOut is -1. The dialog's FilterIndex
                // is 1-based, so -1 cannot be mistaken for a real choice.
                if (saveFileDialog.ShowDialog() == DialogResult.OK)
                {
                    fileNameOut = saveFileDialog.FileName;
                    filterIndexOut = saveFileDialog.FilterIndex;

                    return true;
                }

                fileNameOut = null;
                filterIndexOut = -1;
                return false;
            }
        }

        public static bool FolderBrowserDialog(string description, string selectedPath, out string selectedPathOut)
        {
            using (var fbd = new FolderBrowserDialog {Description = description, SelectedPath = selectedPath})
            {
                if (fbd.ShowDialog() == DialogResult.OK)
                {
                    selectedPathOut = fbd.SelectedPath;
                    return true;
                }

                // A cancelled dialog yields a null path and false.
                selectedPathOut = null;
                return false;
            }
        }

        /// <summary>
        /// The parameter is the Windows Forms MouseButtons flags type. Combined flags such as Left
        /// | Right, and the extra X buttons, match no case and map to None.
        /// </summary>
        public static GeneralUtils.MouseButtons MouseButtonsMapper(MouseButtons buttons)
        {
            switch (buttons)
            {
                case MouseButtons.None:
                    return GeneralUtils.MouseButtons.None;
                case MouseButtons.Left:
                    return GeneralUtils.MouseButtons.Left;
                case MouseButtons.Right:
                    return GeneralUtils.MouseButtons.Right;
                case MouseButtons.Middle:
                    return GeneralUtils.MouseButtons.Middle;
                default:
                    return GeneralUtils.MouseButtons.None;
            }
        }
    }
}
