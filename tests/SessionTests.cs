/*
 * Covers the program's start, connection and disconnection. Most tests drive a Session inside the
 * test process, whose LoopbackHost accepts the connection and checks what the program sends. One
 * test starts Evdenia.exe under mono as a process of its own, to cover the command line and the
 * exit when the host closes. Connect dialogs are found with WaitForForm, and modal message boxes
 * are answered with PressButtonOn after the action that opens them was posted. Saved connections
 * and window placement are read from the registry key that Session uses, and a Session with
 * resetSettings: false checks that the next start uses them.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using Evdenia.Communication.Tcp;
using Evdenia.Configuration;
using Evdenia.Tests.Harness;
using Microsoft.Win32;
using Xunit;

namespace Evdenia.Tests
{
    /// <summary>
    /// Start, connect dialog, connection and disconnection, window placement.
    /// </summary>
    public class SessionTests
    {
        [Fact]
        public void StartShowsWindowAndConnectDialogWithOkDisabledWhileHostIsEmpty()
        {
            using (var session = new Session(connect: false))
            {
                // Without connect the program opens the connect dialog at start; OK stays disabled
                // until both host and port are filled.
                var dialog = UiThread.WaitForForm<ConnectDialog>();
                UiThread.Run(() =>
                {
                    Assert.True(session.Window.MenuStripMainMenu.Visible);
                    Assert.True(session.Window.PanelToolbar.Visible);
                    Assert.True(session.Window.StatusStripBottom.Visible);
                    Assert.True(session.Window.PictureBoxTerminal.Visible);
                    Assert.Equal("Not connected", session.Window.StatusLabelConnectionState.Text);
                    Assert.False(dialog.ButtonOk.Enabled);
                    dialog.TextBoxRemoteHost.Text = "127.0.0.1";
                    dialog.TextBoxRemotePort.Text = "";
                    Assert.False(dialog.ButtonOk.Enabled);
                    dialog.TextBoxRemotePort.Text = "23";
                    Assert.True(dialog.ButtonOk.Enabled);
                });
            }
        }

        [Fact]
        public void ConnectDialogSavesLoadsAndDeletesNamedConnections()
        {
            using (var session = new Session(connect: false))
            {
                var dialog = UiThread.WaitForForm<ConnectDialog>();
                // Posted because the bad name opens a modal message box, which PressButtonOn then
                // closes.
                UiThread.Post(() =>
                {
                    dialog.TextBoxRemoteHost.Text = "127.0.0.1";
                    dialog.TextBoxRemotePort.Text = session.Host.Port.ToString();
                    Session.Field<CheckBox>(dialog, "CheckBoxTls").Checked = true;
                    // A backslash in the name is refused and nothing is saved, as the empty list
                    // of names below confirms.
                    dialog.TextBoxConnectionName.Text = @"bad\name";
                    dialog.ButtonSave.PerformClick();
                });
                UiThread.PressButtonOn("MessageBoxForm", "OK");
                UiThread.Run(() =>
                {
                    Assert.Empty(ConfigManager.GetConnectionNames());
                    dialog.TextBoxConnectionName.Text = "office";
                    dialog.ButtonSave.PerformClick();
                    // A successful save clears the fields, which disables OK again.
                    Assert.Equal("", dialog.TextBoxRemoteHost.Text);
                    Assert.False(dialog.ButtonOk.Enabled);
                    dialog.ButtonCancel.PerformClick();
                });

                // A new dialog reads the saved connection back from the registry.
                UiThread.Post(() => session.Window.MenuItemConnect.PerformClick());
                dialog = UiThread.WaitForForm<ConnectDialog>();
                UiThread.Run(() =>
                {
                    Assert.Equal(new object[] { "office" }, dialog.ListBoxConnections.Items.Cast<object>());
                    dialog.ListBoxConnections.SelectedIndex = 0;
                    Assert.True(dialog.ButtonLoad.Enabled);
                    dialog.ButtonLoad.PerformClick();
                    Assert.Equal("127.0.0.1", dialog.TextBoxRemoteHost.Text);
                    Assert.Equal(session.Host.Port.ToString(), dialog.TextBoxRemotePort.Text);
                    Assert.Equal("office", dialog.TextBoxConnectionName.Text);
                    // The TLS box checked before the first save was stored with the connection and
                    // comes back with it.
                    Assert.True(ConfigManager.GetTlsOfConnection("office"));
                    dialog.ListBoxConnections.SelectedIndex = 0;
                    // Deleting removes the name from the list and from the registry at once.
                    dialog.ButtonDelete.PerformClick();
                    Assert.Empty(dialog.ListBoxConnections.Items);
                    Assert.Empty(ConfigManager.GetConnectionNames());
                    Session.Field<CheckBox>(dialog, "CheckBoxTls").Checked = false;
                    dialog.ButtonOk.PerformClick();
                });
                // The program connects with the loaded settings, and the status bar shows the
                // connection's name in brackets.
                session.Host.Accept();
                UiThread.WaitUntil(() => session.Window.StatusLabelAddressServer.Text.StartsWith("Server: [office] 127.0.0.1:"), "the status bar");
            }
        }

        [Fact]
        public void CommandLineConnectsAtStartAnswersEnquiryAndHostCloseEndsTheProgram()
        {
            using (var host = new LoopbackHost())
            {
                var exe = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Evdenia.exe");
                var ini = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Telnet.ini");
                // The program reads the port from Telnet.ini beside the executable, so it connects
                // to the loopback host; the file is deleted in finally.
                System.IO.File.WriteAllText(ini, "[PRIPOJENI]\nPort=" + host.Port + "\n");
                using (var program = Process.Start(new ProcessStartInfo("mono",
                           $"\"{exe}\" /S:127.0.0.1 /CP:UTF-8 /A:answer-42") { UseShellExecute = false }))
                {
                    try
                    {
                        // The long timeout allows for the start of a separate mono process.
                        host.Accept(30000);
                        // Waits for the Telnet option offers first, read as Latin-1 so bytes above
                        // 127 keep their values.
                        host.WaitFor(LoopbackHost.TelnetOffers, 30000, LoopbackHost.Latin1);
                        // 0x05 is ENQ; the program answers with the /A text.
                        host.Send("\x05");
                        host.WaitFor("answer-42");
                        // Closing from the host side must end the process within 20 seconds.
                        host.CloseClient();
                        Assert.True(program.WaitForExit(20000), "the window did not close");
                    }
                    finally
                    {
                        System.IO.File.Delete(ini);
                        // The program is killed only if it is still running, as after a failed
                        // assert.
                        if (!program.HasExited)
                        {
                            program.Kill();
                        }
                    }
                }
            }
        }

        [Fact]
        public void TelnetTerminalTypeIsAnsweredAndStatusBarShowsTheServer()
        {
            using (var session = new Session())
            {
                // IAC SB TERMINAL-TYPE SEND IAC SE from the Telnet terminal-type option. The
                // program must answer with IS (0) and DEC-VT100.
                session.Host.Send(new byte[] { 255, 250, 24, 1, 255, 240 });
                // Latin-1 maps each byte to one char, so 255, 250 and 240 compare as the bytes
                // sent.
                session.Host.WaitFor("\u00ff\u00fa\u0018\u0000DEC-VT100\u00ff\u00f0", encoding: LoopbackHost.Latin1);
                UiThread.Run(() =>
                {
                    Assert.Equal("Connected to 127.0.0.1", session.Window.StatusLabelConnectionState.Text);
                    Assert.Equal("Server: 127.0.0.1:" + session.Host.Port, session.Window.StatusLabelAddressServer.Text);
                    Assert.True(session.Window.MenuItemDisconnect.Enabled);
                });
            }
        }

        [Fact]
        public void DisconnectAsksThenShowsNotConnectedAndTheConnectDialog()
        {
            using (var session = new Session())
            {
                session.Show("some text");
                // Posted since the confirmation box is modal; pressing OK confirms the disconnect.
                UiThread.Post(() => session.Window.MenuItemDisconnect.PerformClick());
                UiThread.PressButtonOn("MessageBoxForm", "OK");
                session.Host.WaitForClose();
                UiThread.WaitForForm<ConnectDialog>();
                UiThread.Run(() =>
                {
                    Assert.Equal("Not connected", session.Window.StatusLabelConnectionState.Text);
                    Assert.False(session.Window.MenuItemDisconnect.Enabled);
                    Assert.True(session.Window.MenuItemConnect.Enabled);
                });
                // The screen is empty once the connection has ended.
                Assert.Equal("", session.Screen());
            }
        }

        [Fact]
        public void HostClosingTheConnectionClosesTheWindow()
        {
            using (var session = new Session())
            {
                session.Host.CloseClient();
                // Either state counts, since by the time it is checked the window may be disposed
                // or only hidden.
                UiThread.WaitUntil(() => session.Window.IsDisposed || !session.Window.Visible, "the window to close");
            }
        }

        [Fact]
        public void UnreachableHostShowsNotConnectedBoxAndEnterConnectsAgain()
        {
            // Port 0 lets the system pick a free port, which is released at once so the connection
            // below is refused.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            using (var session = new Session(connect: false))
            {
                Session.Connect(UiThread.WaitForForm<ConnectDialog>(), port);
                UiThread.WaitUntil(() => session.Line(10).Contains("Není navázáno"), "the not-connected box");
                Assert.Contains("spojení se serverem", session.Line(11));
                UiThread.Run(() => Assert.True(session.Window.Visible));

                // Listens on the same port, so Enter on the failure message must try to connect
                // again.
                listener = new TcpListener(IPAddress.Loopback, port);
                listener.Start();
                try
                {
                    session.Press(Keys.Enter, '\r');
                    Assert.True(listener.AcceptTcpClientAsync().Wait(10000), "Enter did not connect again");
                }
                finally
                {
                    listener.Stop();
                }
            }
        }

        [Fact]
        public void WindowPlacementIsSavedOnCloseAndUsedAtTheNextStart()
        {
            using (var session = new Session(connect: false))
            {
                var dialog = UiThread.WaitForForm<ConnectDialog>();
                UiThread.Run(() => dialog.ButtonCancel.PerformClick());
                UiThread.Run(() =>
                {
                    session.Window.WindowState = FormWindowState.Normal;
                    // The window is set to Normal first, so SetBounds sets the restored placement
                    // that Close saves.
                    session.Window.SetBounds(40, 30, 700, 500);
                    session.Window.Close();
                });
                // Placement is saved as x,y,width,height.
                Assert.Equal("40,30,700,500", Registry.GetValue(@"HKEY_CURRENT_USER\" + Session.SettingsKey, "StartPosition", null));
            }
            using (var session = new Session(connect: false, resetSettings: false))
            {
                var dialog = UiThread.WaitForForm<ConnectDialog>();
                UiThread.Run(() => dialog.ButtonCancel.PerformClick());
                UiThread.Run(() => Assert.Equal(new System.Drawing.Rectangle(40, 30, 700, 500), session.Window.Bounds));
                UiThread.Run(() => session.Window.Close());
            }
            // The value Max in StartPosition asks for a maximized start.
            Registry.SetValue(@"HKEY_CURRENT_USER\" + Session.SettingsKey, "StartPosition", "Max");
            using (var session = new Session(connect: false, resetSettings: false))
            {
                var dialog = UiThread.WaitForForm<ConnectDialog>();
                UiThread.Run(() => dialog.ButtonCancel.PerformClick());
                // Xvfb has no window manager to maximize a window, so the state the start applies is checked.
                UiThread.Run(() => Assert.Equal(ConfigManager.CustomWindowState.Maximized, session.Window.ConfigManager.WindowState.State));
                UiThread.Run(() => session.Window.Close());
            }
        }
    }
}
