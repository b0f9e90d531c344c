/*
 * Drives the terminal through its host command protocol and checks the replies for file dialogs,
 * started programs, a secondary terminal, host information and TLS connections. Each test opens a
 * Session and sends a command whose fields are base64 text. It then waits for the reply line, or
 * first operates the window the command opened on the UI thread. Ask is the shared path for
 * commands that need no user action. Every test instance owns a fresh temporary folder: the
 * constructor creates it and Dispose removes it with its contents.
 */
using System;
using System.Diagnostics;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using Evdenia.Communication.Tcp;
using Evdenia.Tests.Harness;
using Xunit;
using static Evdenia.Tests.Harness.Session;

namespace Evdenia.Tests
{
    /// <summary>
    /// Dialogs, programs and information on the host's behalf, and the TLS connection.
    /// </summary>
    public class SystemTests : IDisposable
    {
        /// <summary>
        /// A new GUID per instance keeps runs from sharing files; whatever a test writes here goes
        /// away with the folder.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "evdenia-tests-" + Guid.NewGuid().ToString("N"));

        public SystemTests()
        {
            Directory.CreateDirectory(_folder);
            // The two text files give the open dialog something to list and select.
            File.WriteAllText(Path.Combine(_folder, "a.txt"), "a");
            File.WriteAllText(Path.Combine(_folder, "b.txt"), "b");
        }

        public void Dispose()
        {
            // The delete is recursive because tests leave files here, such as ran.txt, the PEM
            // files and the PFX.
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// Turns a base64 reply field back into text by reading its bytes as UTF-8.
        /// </summary>
        private static string Decode(string field) => System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(field));

        /// <summary>
        /// Sends a command and returns its reply's fields.
        /// </summary>
        private static string[] Ask(Session session, string name, params string[] fields)
        {
            // Clearing first means the WaitFor below can only match this command's reply, not
            // older buffered text.
            session.Host.Clear();
            session.SendCommand(name, fields);
            // The Substring below assumes the returned text ends with this CRLF.
            var reply = session.Host.WaitFor("\r\n", 30000);
            Assert.StartsWith(Reply, reply);
            // Strips the Reply prefix and the two-character CRLF, then splits on '#'. For example,
            // Reply + "ok#abc\r\n" gives ["ok", "abc"]. A reply with no body gives one empty
            // field, which is why INFO.ID is expected as [""].
            return reply.Substring(Reply.Length, reply.Length - Reply.Length - 2).Split('#');
        }

        /// <summary>
        /// Selects files in the open Mono file dialog and presses its button.
        /// </summary>
        private static void ChooseInFileDialog(string button, params string[] names)
        {
            // The dialog is matched by type name only, so this waits for whichever window of that
            // name is open.
            UiThread.WaitUntil(() => Application.OpenForms.Cast<Form>().Any(f => f.GetType().Name == "DialogForm"), "the file dialog");
            UiThread.Run(() =>
            {
                var dialog = Application.OpenForms.Cast<Form>().Single(f => f.GetType().Name == "DialogForm");
                var view = dialog.Controls.OfType<ListView>().Single();
                foreach (ListViewItem item in view.Items)
                {
                    // Every item is assigned, not only the named ones, so earlier selection is
                    // cleared; passing no names deselects all, as the cancel case does.
                    item.Selected = names.Contains(item.Text);
                }
            });
            UiThread.PressButtonOn("DialogForm", button);
        }

        [Fact]
        public void DialogsReplyTheChosenNamesOrStorno()
        {
            using (var session = new Session())
            {
                // The dialog commands skip Ask because the dialog has to be operated between
                // sending and waiting for the reply.
                session.Host.Clear();
                session.SendCommand("DIALOG.OPEN", B64(_folder), B64("Text|*.txt"), "1", B64("Vyberte"), "1");
                ChooseInFileDialog("Open", "a.txt", "b.txt");
                var reply = session.Host.WaitFor("\r\n");
                // Both chosen paths come back in list order, each as its own base64 field after
                // "ok".
                Assert.Equal(Reply + "ok#" + B64(Path.Combine(_folder, "a.txt")) + "#" + B64(Path.Combine(_folder, "b.txt")) + "\r\n", reply);

                session.Host.Clear();
                session.SendCommand("DIALOG.OPEN", B64(_folder), B64("Text|*.txt"), "1", B64("Vyberte"), "0");
                // Cancel yields the bare word storno with no fields.
                ChooseInFileDialog("Cancel");
                Assert.Equal(Reply + "storno\r\n", session.Host.WaitFor("\r\n"));

                session.Host.Clear();
                session.SendCommand("DIALOG.SAVE", B64(_folder), B64("nový.txt"), B64("Text|*.txt|All|*.*"), "2", B64("txt"), B64("Uložit"), "1");
                ChooseInFileDialog("Save");
                // The save reply is the folder joined with the suggested name, then the filter
                // index that was sent, 2, unencoded.
                Assert.Equal(Reply + "ok#" + B64(Path.Combine(_folder, "nový.txt")) + "#2\r\n", session.Host.WaitFor("\r\n"));

                session.Host.Clear();
                session.SendCommand("DIALOG.FOLDER", B64("Vyberte složku"), B64(_folder));
                // The folder dialog is confirmed unchanged, so the reply is the folder given as
                // its starting point.
                UiThread.PressButtonOn("DialogForm", "OK");
                Assert.Equal(Reply + "ok#" + B64(_folder) + "\r\n", session.Host.WaitFor("\r\n"));

                // A filter field that is not valid base64 is refused with error without any dialog
                // to answer, so Ask can wait without pressing anything.
                Assert.Equal(new[] { "error" }, Ask(session, "DIALOG.OPEN", B64(_folder), "not*base64", "1", "", "0"));
            }
        }

        [Fact]
        public void ProgramRunStartsAProgramOrAnswersError()
        {
            using (var session = new Session())
            {
                var written = Path.Combine(_folder, "ran.txt");
                // With sh -c, the first word after the script becomes $0 and the second $1. The
                // script therefore writes "first second" plus echo's newline into the test folder.
                Assert.Equal(new[] { "ok" }, Ask(session, "PROGRAM.RUN", B64("/bin/sh"), B64($"-c 'echo \"$0 $1\" > {written}' first second"), "", B64(_folder), ""));
                // The ok reply can precede the shell's write, hence polling until the file exists
                // and is non-empty.
                UiThread.WaitUntil(() => File.Exists(written) && File.ReadAllText(written).Length > 0, "the program's file");
                Assert.Equal("first second\n", File.ReadAllText(written));
                Assert.Equal(new[] { "error" }, Ask(session, "PROGRAM.RUN", B64("/no/such/program"), "", "", "", ""));
                // An existing program is still refused when the last field is "x".
                Assert.Equal(new[] { "error" }, Ask(session, "PROGRAM.RUN", B64("/bin/sh"), "", "", "", "x"));
            }
        }

        [Fact]
        public void ProgramTerminalStartsASecondaryTerminalThatReportsItsId()
        {
            // A separate terminal process is launched under mono with /S pointing at the first
            // host's port. The second host is where that process must open the secondary terminal.
            using (var first = new LoopbackHost())
            using (var second = new LoopbackHost())
            using (var program = Process.Start(new ProcessStartInfo("mono",
                       $"\"{Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Evdenia.exe")}\" /S:127.0.0.1:{first.Port}") { UseShellExecute = false }))
            {
                try
                {
                    // The terminal connects by itself at start-up; its telnet offers, read as
                    // Latin-1, show it is ready for commands.
                    first.Accept(30000);
                    first.WaitFor(LoopbackHost.TelnetOffers, 30000, LoopbackHost.Latin1);
                    // Commands from the host carry the same Reply prefix and end with a bare
                    // newline. The fields are the second host's base64 address and port, 0, the id
                    // "proc-7" in base64, 1250 and 0.
                    first.Send(Reply + "PROGRAM.TERMINAL#" + B64("127.0.0.1") + "#" + second.Port + "#0#" + B64("proc-7") + "#1250#0\n");
                    first.WaitFor(Reply + "ok\r\n");
                    second.Accept(30000);
                    second.WaitFor(LoopbackHost.TelnetOffers, 30000, LoopbackHost.Latin1);
                    second.Send(Reply + "INFO.ID\n");
                    // EndsWith allows for other text received before this reply; the secondary
                    // terminal answers INFO.ID with the id it was given.
                    Assert.EndsWith(Reply + B64("proc-7") + "\r\n", second.WaitFor("\r\n"));
                    second.CloseClient();
                    first.CloseClient();
                    // Closing both connections must end the launched process within 20 seconds.
                    Assert.True(program.WaitForExit(20000), "the first terminal did not end");
                }
                finally
                {
                    // Kill only if still running, so a failed assertion does not leave the process
                    // behind.
                    if (!program.HasExited)
                    {
                        program.Kill();
                    }
                }
            }
        }

        [Fact]
        public void InformationCommandsReplyTheirValues()
        {
            using (var session = new Session())
            {
                Assert.Equal(new[] { B64(Environment.MachineName) }, Ask(session, "INFO.COMPUTER"));
                Assert.Equal(new[] { B64(Environment.UserName) }, Ask(session, "INFO.USER"));
                var os = Ask(session, "INFO.OS");
                // INFO.OS sends the platform as a plain number in field 0 and the version string
                // base64-encoded in field 2; field 1 is not checked.
                Assert.Equal(((int)Environment.OSVersion.Platform).ToString(), os[0]);
                Assert.Equal(Environment.OSVersion.VersionString, Decode(os[2]));
                Assert.Equal(new[] { "", "" }, Ask(session, "INFO.DOTNET"));
                Assert.Equal(new[] { B64(Environment.GetEnvironmentVariable("HOME")) }, Ask(session, "INFO.ENV", B64("HOME")));
                // An unset variable gives one empty field, not error.
                Assert.Equal(new[] { "" }, Ask(session, "INFO.ENV", B64("EVDENIA_NO_SUCH_VARIABLE")));
                var printers = Ask(session, "INFO.PRINTERS");
                // The installed printers are read on the UI thread for comparison; the reply lists
                // them base64-encoded from field 1 on, in the same order.
                var installed = UiThread.Run(() => PrinterSettings.InstalledPrinters.Cast<string>().ToList());
                Assert.Equal(installed, printers.Skip(1).Select(Decode));
                // Field 0 is the default printer's 1-based position in that list; a default not in
                // the list makes IndexOf return -1, so 0 would be expected.
                Assert.Equal(installed.IndexOf(UiThread.Run(() => new PrinterSettings().PrinterName)) + 1, int.Parse(printers[0]));
                Assert.Equal(new[] { "1.0.0", "1000000" }, Ask(session, "INFO.VERSION"));
                var folders = Ask(session, "INFO.FOLDERS").Select(Decode).ToArray();
                // The temporary folder must come back with exactly one trailing slash, whatever
                // GetTempPath returns.
                Assert.Equal(Path.GetTempPath().TrimEnd('/') + "/", folders[1]);
                Assert.Equal(session.Window.ConfigManager.Documents, folders[2]);
                var address = Ask(session, "INFO.ADDRESS");
                Assert.Equal("127.0.0.1", address[0]);
                // The second address field must not be the host's listening port.
                Assert.NotEqual(session.Host.Port.ToString(), address[1]);
                // The main session has no id, so INFO.ID answers one empty field.
                Assert.Equal(new[] { "" }, Ask(session, "INFO.ID"));
                // INFO.ENV without its name field is an error.
                Assert.Equal(new[] { "error" }, Ask(session, "INFO.ENV"));
            }
        }

        private X509Certificate2 SelfSignedCertificate()
        {
            // Standard error is redirected so openssl's messages stay off the console; each call
            // blocks until the tool exits.
            void Openssl(string arguments) => Process.Start(new ProcessStartInfo("openssl", arguments) { UseShellExecute = false, RedirectStandardError = true }).WaitForExit();
            var key = Path.Combine(_folder, "key.pem");
            var cert = Path.Combine(_folder, "cert.pem");
            var pfx = Path.Combine(_folder, "host.pfx");
            // A 2048-bit RSA key without a passphrase and a certificate valid for two days; its
            // common name later shows in the alert dialog.
            Openssl($"req -x509 -newkey rsa:2048 -nodes -keyout {key} -out {cert} -days 2 -subj /CN=evdenia-test-host");
            // Mono reads PKCS#12 files protected the older way.
            Openssl($"pkcs12 -export -out {pfx} -inkey {key} -in {cert} -passout pass:test -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1");
            return new X509Certificate2(pfx, "test");
        }

        private static void ConnectWithTls(int port)
        {
            var dialog = UiThread.WaitForForm<ConnectDialog>();
            UiThread.Run(() =>
            {
                dialog.TextBoxRemoteHost.Text = "127.0.0.1";
                dialog.TextBoxRemotePort.Text = port.ToString();
                // The TLS check box is reached through Field by its name rather than through a
                // public member.
                Field<CheckBox>(dialog, "CheckBoxTls").Checked = true;
                dialog.ButtonOk.PerformClick();
            });
        }

        [Fact]
        public void TlsAsksOnceAboutAnUntrustedCertificate()
        {
            // One certificate serves all four parts, so later parts can meet the certificate
            // remembered in the first.
            var certificate = SelfSignedCertificate();
            int port;
            using (var session = new Session(connect: false))
            {
                // The port is kept so the second part can listen on the same one.
                port = session.Host.Port;
                ConnectWithTls(session.Host.Port);
                // The host greets as soon as the handshake is done, before the terminal's telnet offers.
                var accepting = System.Threading.Tasks.Task.Run(() =>
                {
                    // Accept runs in the background because the handshake cannot finish until the
                    // alert below is answered.
                    session.Host.Accept(30000, certificate);
                    session.Host.Send("over TLS");
                });
                // The alert shows the address dialled, the certificate's common name and chain
                // messages that include UntrustedRoot.
                var alert = UiThread.WaitForForm<CertificateAlertDialog>(30000);
                UiThread.Run(() =>
                {
                    Assert.Equal("Server name: 127.0.0.1", Field<Label>(alert, "ServerNameLabel").Text);
                    Assert.Equal("Selvadex Terminal: evdenia-test-host", Field<Label>(alert, "CertificateNameLabel").Text);
                    Assert.Contains("UntrustedRoot", Field<TextBox>(alert, "MessagesTextBox").Text);
                });
                // Yes makes the terminal connect again. HandshakesRefused of 1 below records that
                // the first handshake was refused before the second one succeeded.
                UiThread.PressButtonOn("CertificateAlertDialog", "Yes");
                Assert.True(accepting.Wait(30000), "the terminal did not connect again");
                session.Host.WaitFor(LoopbackHost.TelnetOffers, 30000, LoopbackHost.Latin1);
                session.Sync();
                Assert.Equal("over TLS", session.Line(0));
                Assert.Equal(1, session.Host.HandshakesRefused);
            }

            // The same host and port again: the remembered certificate is trusted without asking.
            using (var session = new Session(connect: false, resetSettings: false, host: new LoopbackHost(port)))
            {
                // resetSettings: false keeps the certificate trusted in the first part, and the
                // host listens on the same port. No alert appears and no handshake is refused.
                ConnectWithTls(session.Host.Port);
                session.Host.Accept(30000, certificate);
                session.Host.WaitFor(LoopbackHost.TelnetOffers, 30000, LoopbackHost.Latin1);
                Assert.Equal(0, session.Host.HandshakesRefused);
            }

            // Another port asks again; No leaves the terminal not connected.
            using (var session = new Session(connect: false, resetSettings: false))
            {
                // A new host gets another port, which the remembered certificate does not cover,
                // so the alert returns.
                ConnectWithTls(session.Host.Port);
                // After No, Accept fails within its short timeout, and Task.Wait wraps that
                // failure in AggregateException.
                var accepting = System.Threading.Tasks.Task.Run(() => session.Host.Accept(5000, certificate));
                UiThread.WaitForForm<CertificateAlertDialog>(30000);
                UiThread.PressButtonOn("CertificateAlertDialog", "No");
                UiThread.WaitUntil(() => session.Line(10).Contains("Není navázáno"), "the not-connected box");
                Assert.Throws<AggregateException>(() => accepting.Wait());
                UiThread.Run(() => Assert.Equal("Not connected", session.Window.StatusLabelConnectionState.Text));
            }

            // A host that answers the handshake retried after Yes with no TLS: not connected. Enter
            // then connects once more, and that failed handshake is not retried.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var clients = new System.Collections.Generic.List<TcpClient>();
            // Each accepted client is kept so all can be closed once the session has ended.
            TcpClient Accept()
            {
                var accept = listener.AcceptTcpClientAsync();
                Assert.True(accept.Wait(30000), "the terminal did not connect");
                clients.Add(accept.Result);
                return accept.Result;
            }
            void AnswerWithoutTls()
            {
                var stream = Accept().GetStream();
                // One read takes in what the terminal sent first, up to 16384 bytes. A plain-text
                // line answers it, which cannot complete a TLS handshake.
                stream.Read(new byte[16384], 0, 16384);
                var text = System.Text.Encoding.ASCII.GetBytes("no TLS here\r\n");
                stream.Write(text, 0, text.Length);
            }
            using (var session = new Session(connect: false))
            {
                ConnectWithTls(((IPEndPoint)listener.LocalEndpoint).Port);
                // The first connection gets a real handshake with the untrusted certificate, which
                // brings up the alert.
                var first = Accept();
                // The terminal breaks this handshake off once the user has answered.
                _ = System.Threading.Tasks.Task.Run(() => new SslStream(first.GetStream()).AuthenticateAsServer(certificate));
                UiThread.PressButtonOn("CertificateAlertDialog", "Yes");
                // After Yes the terminal connects again, is answered with plain text and must end
                // up not connected.
                AnswerWithoutTls();
                UiThread.WaitUntil(() => session.Window.StatusLabelConnectionState.Text == "Not connected", "not connected", 30000);
                // Enter while not connected makes one more attempt, which is also answered with
                // plain text.
                session.Press(Keys.Enter, '\r');
                AnswerWithoutTls();
                UiThread.WaitUntil(() => session.Window.StatusLabelConnectionState.Text == "Not connected", "not connected again", 30000);
                // No further connection is waiting, so the failed handshake was not retried.
                Assert.False(listener.Pending());
            }
            clients.ForEach(c => c.Close());
            listener.Stop();
        }
    }
}
