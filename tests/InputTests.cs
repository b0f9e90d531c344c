/*
 * Drives the main window of a connected Session from the test thread through UiThread. Keys are
 * fed in and the bytes the loopback host receives are compared. Mouse events are invoked on the
 * terminal picture box by reflection. Dialogs are opened with Post and found with WaitForForm,
 * because their modal loops would keep Run from returning. The settings test then opens a second
 * Session without resetting settings, so that start reads the registry the first one wrote.
 */
using System.Linq;
using System.Windows.Forms;
using Evdenia.CommonForms;
using Evdenia.Configuration;
using Evdenia.Tests.Harness;
using Microsoft.Win32;
using Xunit;

namespace Evdenia.Tests
{
    /// <summary>
    /// Keys, mouse, clipboard and the settings and about dialogs of the main window.
    /// </summary>
    public class InputTests
    {
        [Fact]
        public void KeysReachTheHostAsMainWindowEncodesThem()
        {
            using (var session = new Session())
            {
                // Clears what the host has received so far, so only the bytes of the presses below
                // are compared.
                session.Host.Clear();
                session.Type("ahoj");
                session.Press(Keys.Enter, '\r');
                session.Press(Keys.Tab, '\t');
                session.Press(Keys.Tab | Keys.Shift);
                session.Press(Keys.Up);
                session.Press(Keys.Left | Keys.Shift);
                session.Press(Keys.Home);
                session.Press(Keys.End | Keys.Control);
                session.Press(Keys.PageUp);
                session.Press(Keys.PageDown | Keys.Control | Keys.Shift);
                session.Press(Keys.F1);
                session.Press(Keys.F5 | Keys.Shift);
                session.Press(Keys.F12 | Keys.Control);
                session.Press(Keys.Insert);
                session.Press(Keys.Delete);
                session.Press(Keys.Escape, '\x1B');
                session.Press(Keys.Enter | Keys.Control, '\n');
                // The pieces follow the presses in order. Enter gives CR LF and Up gives ESC [ A.
                // Shift replaces the leading ESC with 0x1D and Control replaces it with 0x1C.
                // Control with Shift, as on PageDown, gives 0x1C and also turns '[' into '('.
                // Delete gives 0x7F, and Control with Enter ends the string with ESC [ e.
                const string expected = "ahoj\r\n\t\x1B[Z\x1B[A\x1D[D\x1B[H\x1C[F\x1B[I\x1C(G\x1B[M\x1D[Q\x1C[X\x1B[L\x7F\x1B\x1B[e";
                // ESC [ e comes from the last press, so once it arrives every earlier piece has
                // arrived too.
                Assert.Equal(expected, session.Host.WaitFor("\x1B[e"));
            }
        }

        [Fact]
        public void MouseSelectionIsCopiedAndPasteTypesTheClipboard()
        {
            using (var session = new Session())
            {
                session.Show("\x1B[2;3Hhello world");
                UiThread.Run(() =>
                {
                    var box = session.Window.PictureBoxTerminal;
                    // One character cell: the box is split into 80 columns and 25 rows, and each
                    // point below is the middle of a cell.
                    int w = box.Width / 80, h = box.Height / 25;
                    // The press lands on row index 1, column index 2, where ESC [2;3H put 'hello'.
                    // Dragging to column index 6 covers exactly its five letters.
                    Session.Invoke(box, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 2 * w + w / 2, h + h / 2, 0));
                    Session.Invoke(box, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, 4 * w + w / 2, h + h / 2, 0));
                    Session.Invoke(box, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, 6 * w + w / 2, h + h / 2, 0));
                    Session.Invoke(box, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 6 * w + w / 2, h + h / 2, 0));
                });
                UiThread.WaitUntil(() => session.Window.MenuItemCopy.Enabled, "Copy to be enabled");
                UiThread.Run(() => session.Window.MenuItemCopy.PerformClick());
                Assert.Equal("hello", UiThread.Run(() => Clipboard.GetText()));

                session.Host.Clear();
                UiThread.Run(() =>
                {
                    // The tab and the 0x07 test how pasting rewrites control characters. The
                    // expected text shows the tab typed as '  |  ' and 0x07 dropped, while CR LF
                    // passes unchanged.
                    Clipboard.SetText("a\tb\r\nc\u0007d");
                    session.Window.MenuItemPaste.PerformClick();
                });
                Assert.Equal("a  |  b\r\ncd", session.Host.WaitFor("cd"));
            }
        }

        [Fact]
        public void SettingsAreSavedAndAppliedNowAndAtTheNextStart()
        {
            using (var session = new Session())
            {
                // Post, not Run: the settings dialog's modal loop would keep Run from returning
                // until the dialog closed.
                UiThread.Post(() => session.Window.MenuItemSettings.PerformClick());
                var dialog = UiThread.WaitForForm<SettingsDialog>();
                UiThread.Run(() =>
                {
                    Assert.True(dialog.CheckBoxToolbar.Checked);
                    Assert.DoesNotContain("Consolas", dialog.ComboBoxFont.Items.Cast<object>());
                    dialog.CheckBoxToolbar.Checked = false;
                    dialog.CheckBoxStatusBar.Checked = false;
                    dialog.CheckBoxConnectDialog.Checked = true;
                    dialog.ComboBoxFont.SelectedItem = "DejaVu Sans Mono";
                    dialog.ButtonOk.PerformClick();
                });
                UiThread.WaitUntil(() => !dialog.Visible, "the settings dialog to close");
                UiThread.Run(() =>
                {
                    Assert.False(session.Window.PanelToolbar.Visible);
                    Assert.False(session.Window.StatusStripBottom.Visible);
                    Assert.Equal("DejaVu Sans Mono", session.Window.Terminal.GetFont(System.Drawing.FontStyle.Regular).Name);
                });
                // Only the connect-dialog bit is left in Flag, since the toolbar and status bar
                // boxes were cleared. GetValue returns a boxed int, which Equal compares with the
                // enum's value.
                Assert.Equal((int)ConfigManager.ViewOptions.ShowConnectDialog, Registry.GetValue(@"HKEY_CURRENT_USER\" + Session.SettingsKey, "Flag", null));
            }
            // A second start that keeps the registry: the connect dialog now opens because of the
            // saved flag, and the toolbar and font come from the saved settings.
            using (var session = new Session(connect: false, resetSettings: false))
            {
                var dialog = UiThread.WaitForForm<Communication.Tcp.ConnectDialog>();
                UiThread.Run(() =>
                {
                    Assert.False(session.Window.PanelToolbar.Visible);
                    Assert.Equal("DejaVu Sans Mono", session.Window.ConfigManager.Font);
                    dialog.ButtonCancel.PerformClick();
                });
            }
        }

        [Fact]
        public void AboutDialogOpens()
        {
            using (var session = new Session(connect: false))
            {
                // Without a connection the connect dialog opens first and is cancelled before the
                // main menu is used.
                var connect = UiThread.WaitForForm<Communication.Tcp.ConnectDialog>();
                UiThread.Run(() => connect.ButtonCancel.PerformClick());
                UiThread.Post(() => session.Window.MenuItemAbout.PerformClick());
                var about = UiThread.WaitForForm<FormAbout>();
                UiThread.Run(() =>
                {
                    Assert.Equal("Evdenia", about.LabelTitle.Text);
                    Assert.Equal("&Level 2-3 terminal", about.LabelSystem.Text);
                    Assert.Equal("Evdenia terminal emulator\r\nVersion: 1.0.0", about.LabelVersion.Text);
                    about.ButtonOk.PerformClick();
                });
                UiThread.WaitUntil(() => !about.Visible, "the about dialog to close");
            }
        }
    }
}
