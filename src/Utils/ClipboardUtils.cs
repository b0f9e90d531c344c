/*
 * Wraps the Windows Forms clipboard for the program's copy and paste: text, RTF and a private
 * named format can be written and read back. Clipboard access failures become an exclamation
 * message box and an empty result instead of an exception. ClearClipboard also creates the shared
 * data object that SetText adds to, so it has to run before SetText. SetData builds a fresh object
 * each time.
 */
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Evdenia.Utils
{
    internal class ClipboardUtils
    {
        private const string FormatIsl3Name = "ISL3Box2";
        public const int MaxPasteLength = 32000;
        /// <summary>
        /// Passed as the copy flag of SetDataObject, so the placed data stays on the clipboard
        /// after the program exits.
        /// </summary>
        private const bool LeaveDataOnExit = true;

        /// <summary>
        /// Null until ClearClipboard runs. SetText keeps adding to this same object, so text set
        /// earlier is replaced and the object is placed on the clipboard again on each call.
        /// </summary>
        private static DataObject _dataObject;

        public static void ClearClipboard()
        {
            try
            {
                Clipboard.Clear();
            }
            catch (ExternalException)
            {
                ShowClipboardError(Properties.Strings.CantClearClipboard);
            }

            _dataObject = new DataObject();
        }

        public static bool ContainsText()
        {
            try
            {
                return Clipboard.ContainsText();
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        public static void SetText(string s)
        {
            try
            {
                // Empty text returns early and leaves the clipboard as it was.
                if (s.Length <= 0)
                {
                    return;
                }

                _dataObject.SetText(s);
                Clipboard.SetDataObject(_dataObject, LeaveDataOnExit);
            }
            catch (ExternalException)
            {
                ShowClipboardError(Properties.Strings.CantInsertClipboardText);
            }
        }

        public static void SetData(string dataIsL3Box, string dataRtf, string dataPlaintext)
        {
            try
            {
                var dataObject = new DataObject();
                if (dataIsL3Box.Length > 0)
                {
                    dataObject.SetData(FormatIsl3Name, dataIsL3Box);
                }

                if (dataRtf.Length > 0)
                {
                    dataObject.SetText(dataRtf, TextDataFormat.Rtf);
                }

                if (dataPlaintext.Length > 0)
                {
                    dataObject.SetText(dataPlaintext);
                }

                // When all three strings are empty, an empty data object is still placed on the
                // clipboard.
                Clipboard.SetDataObject(dataObject, LeaveDataOnExit);
            }
            catch (ExternalException)
            {
                ShowClipboardError(Properties.Strings.CantInsertClipboardText);
            }
        }

        public static string GetTxt()
        {
            try
            {
                return Clipboard.ContainsText() ? Clipboard.GetText() : "";
            }
            catch (ExternalException)
            {
                ShowClipboardError(Properties.Strings.CantRetrieveClipboardText);
                return "";
            }
        }

        public static string GetRtf()
        {
            try
            {
                return Clipboard.ContainsText(TextDataFormat.Rtf) ? Clipboard.GetText(TextDataFormat.Rtf) : "";
            }
            catch (ExternalException)
            {
                ShowClipboardError(Properties.Strings.CantRetrieveClipboardText);
                return "";
            }
        }

        public static string GetIsL3Box()
        {
            try
            {
                if (Clipboard.ContainsData(FormatIsl3Name))
                {
                    // Yields null when the stored data is not a string.
                    return Clipboard.GetData(FormatIsl3Name) as string;
                }

                return "";
            }
            catch (ExternalException)
            {
                ShowClipboardError(Properties.Strings.CantRetrieveClipboardText);
                return "";
            }
        }

        private static void ShowClipboardError(string message)
        {
            MessageBox.Show(message, Properties.Strings.ClipboardError, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        }
    }
}
