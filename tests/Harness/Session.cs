using System;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Evdenia.Communication.Tcp;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Evdenia.Tests.Harness
{
    /// <summary>
    /// One run of the program: the real MainWindow, connected through its own connect dialog to a
    /// loopback host, with its settings in a fresh registry key.
    /// </summary>
    internal sealed class Session : IDisposable
    {
        public const string SettingsKey = @"Software\Selvadex\Evdenia";

        /// <summary>
        /// The prefix of the private commands and of the terminal's replies.
        /// </summary>
        public const string Reply = "\x1B#$%&";

        public LoopbackHost Host { get; }
        public MainWindow Window { get; private set; }

        /// <summary>
        /// Opens the window; with connect set, fills in the connect dialog it shows at start and
        /// waits until the telnet offers have arrived.
        /// </summary>
        public Session(bool connect = true, bool resetSettings = true, LoopbackHost host = null)
        {
            Host = host ?? new LoopbackHost();
            if (resetSettings)
            {
                Registry.CurrentUser.DeleteSubKeyTree(SettingsKey, false);
            }
            UiThread.Post(() =>
            {
                Window = new MainWindow();
                Window.Show();
            });
            if (connect)
            {
                Connect(UiThread.WaitForForm<ConnectDialog>(), Host.Port);
                Host.Accept();
                Host.WaitFor(LoopbackHost.TelnetOffers, encoding: LoopbackHost.Latin1);
                UiThread.WaitUntil(() => Window.DataRouter.TcpManager.Connected, "the connection");
            }
        }

        public static void Connect(ConnectDialog dialog, int port)
        {
            UiThread.Run(() =>
            {
                dialog.TextBoxRemoteHost.Text = "127.0.0.1";
                dialog.TextBoxRemotePort.Text = port.ToString();
                dialog.ButtonOk.PerformClick();
            });
        }

        public Terminal Terminal => UiThread.Run(() => Window.Terminal);

        public static T Field<T>(object target, string name) =>
            (T)target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);

        public Terminal.OutputCell Cell(int x, int y) => UiThread.Run(() =>
            Field<Terminal.OutputCell[]>(Window.Terminal, "_terminalCells")[y * Columns + x]);

        public int Columns => UiThread.Run(() => Field<int>(Window.Terminal, "_columns"));

        public int Lines => UiThread.Run(() => Field<int>(Window.Terminal, "_lines"));

        public (int X, int Y) Cursor => UiThread.Run(() =>
            (Field<int>(Window.Terminal, "_cursorPositionX"), Field<int>(Window.Terminal, "_cursorPositionY")));

        public SequencesParser Parser => UiThread.Run(() => Field<SequencesParser>(Window, "_sequencesParser"));

        /// <summary>
        /// The text of one screen line, without trailing blanks.
        /// </summary>
        public string Line(int y) => UiThread.Run(() =>
        {
            var cells = Field<Terminal.OutputCell[]>(Window.Terminal, "_terminalCells");
            var columns = Field<int>(Window.Terminal, "_columns");
            return new string(cells.Skip(y * columns).Take(columns).Select(c => c.Character).ToArray()).TrimEnd(' ', '\0');
        });

        public string Screen() => string.Join("\n", Enumerable.Range(0, Lines).Select(Line)).TrimEnd('\n');


        /// <summary>
        /// Sends host output, then a telnet terminal-type request, and waits for its answer: the
        /// bytes are handled in order, so everything before it has been processed.
        /// </summary>
        public void Show(string hostText, Encoding encoding = null)
        {
            Host.Send(hostText, encoding);
            Sync();
        }

        /// <summary>
        /// Sends a private command, ESC # $ % &amp; NAME #fields LF, and waits until it is handled.
        /// </summary>
        public void Command(string name, params string[] fields)
        {
            SendCommand(name, fields);
            Sync();
        }

        /// <summary>
        /// Sends a private command without waiting, for commands that data follows.
        /// </summary>
        public void SendCommand(string name, params string[] fields)
        {
            Host.Send(Reply + string.Join("#", new[] { name }.Concat(fields)) + "\n");
        }

        public static string B64(string text) => Convert.ToBase64String(Encoding.UTF8.GetBytes(text));

        public void Sync()
        {
            var before = LoopbackHost.Count(Host.ReceivedText(), LoopbackHost.TelnetTypeReply);
            Host.Send(new byte[] { 255, 250, 24, 1, 255, 240 });
            Host.WaitFor(LoopbackHost.TelnetTypeReply, count: before + 1);
        }

        /// <summary>
        /// A key as Windows Forms raises it: KeyDown, then KeyPress when the key has a character.
        /// </summary>
        public void Press(Keys keyData, char? keyChar = null)
        {
            UiThread.Run(() =>
            {
                Invoke(Window, "OnKeyDown", new KeyEventArgs(keyData));
                if (keyChar.HasValue)
                {
                    Invoke(Window, "OnKeyPress", new KeyPressEventArgs(keyChar.Value));
                }
            });
        }

        public void Type(string text)
        {
            foreach (var ch in text)
            {
                Press(Keys.None, ch);
            }
        }

        public static void Invoke(object target, string method, params object[] args)
        {
            target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, args);
        }

        public void Dispose()
        {
            UiThread.Run(() =>
            {
                foreach (var form in Application.OpenForms.Cast<Form>().Where(f => f != Window).ToList())
                {
                    form.Dispose();
                }
                if (Window != null && !Window.IsDisposed)
                {
                    if (Window.DataRouter?.TcpManager.Connected == true)
                    {
                        Window.DataRouter.Disconnect();
                    }
                    Window.Dispose();
                }
            });
            Host.Dispose();
            Assert.Empty(UiThread.TakeErrors());
        }
    }
}
