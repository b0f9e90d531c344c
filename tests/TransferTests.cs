/*
 * Exercises the file transfer commands. In FILE.DOWNLOAD the host streams base64 blocks into a
 * local file, and in FILE.UPLOAD the host pulls a file block by block. HTTP.DOWNLOAD and
 * HTTP.UPLOAD make the terminal talk to a local HttpListener. Replies are read from the loopback
 * host, usually after removing the telnet terminal-type reply mixed among them, and compared as
 * whole strings. Each instance owns a fresh temporary folder that the constructor creates and
 * Dispose deletes with its files.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Evdenia.Communication.DataTransmit;
using Evdenia.Tests.Harness;
using Xunit;
using static Evdenia.Tests.Harness.Session;

namespace Evdenia.Tests
{
    /// <summary>
    /// Files through the connection, and HTTP on the host's behalf.
    /// </summary>
    public class TransferTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "evdenia-tests-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Multiplying by 7, an odd number, cycles through all 256 byte values, so the content
        /// holds every value and repeats only every 256 bytes.
        /// </summary>
        private readonly byte[] _file = Enumerable.Range(0, 10000).Select(i => (byte)(i * 7)).ToArray();

        public TransferTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// The block is cut short at the end of the file: start 9000 with count 3000 gives the last
        /// 1000 bytes.
        /// </summary>
        private static string Block(byte[] file, int start, int count) =>
            Convert.ToBase64String(file, start, Math.Min(count, file.Length - start));

        [Fact]
        public void DownloadWritesTheFileBlockByBlockWhileKeysAreHeldBack()
        {
            using (var session = new Session())
            {
                // A file name with accented letters checks that such paths arrive intact.
                var path = Path.Combine(_folder, "příliš.bin");
                session.Host.Clear();
                // Fields: target path, 3000 and the total length 10000. The loop below sends four
                // blocks of 3000, 3000, 3000 and 1000 bytes.
                session.SendCommand("FILE.DOWNLOAD", B64(path), "3000", _file.Length.ToString());
                // The first ok accepts the transfer and opens the progress window.
                session.Host.WaitFor(Reply + "ok");
                UiThread.Run(() => Assert.Contains(System.Windows.Forms.Application.OpenForms.Cast<System.Windows.Forms.Form>(), f => f is DataTransmitProgressBar && f.Visible));
                for (var start = 0; start < _file.Length; start += 3000)
                {
                    // A key typed during the transfer must not reach the host.
                    session.Type("x");
                    session.Host.Send(Block(_file, start, 3000));
                    // After the command's ok each block adds one more, so the block at start 6000
                    // waits for four ok replies in total.
                    session.Host.WaitFor(Reply + "ok", count: start / 3000 + 2);
                }
                UiThread.WaitUntil(() => !System.Windows.Forms.Application.OpenForms.Cast<System.Windows.Forms.Form>().Any(f => f is DataTransmitProgressBar), "the progress window to close");
                session.Type("y");
                // Five ok lines, one for the command and one per block, and then only y: none of
                // the four x keystrokes arrives.
                Assert.Equal(string.Concat(Enumerable.Repeat(Reply + "ok\r\n", 5)) + "y", session.Host.WaitFor("y").Replace(LoopbackHost.TelnetTypeReply, ""));
                Assert.Equal(_file, File.ReadAllBytes(path));
            }
        }

        [Fact]
        public void DownloadStornoEmptyFileAndUnwritablePath()
        {
            using (var session = new Session())
            {
                var path = Path.Combine(_folder, "cancelled.bin");
                session.Host.Clear();
                session.SendCommand("FILE.DOWNLOAD", B64(path), "3000", _file.Length.ToString());
                session.Host.Send(Block(_file, 0, 3000));
                // The count of 2 covers the command's ok and the first block's.
                session.Host.WaitFor(Reply + "ok", count: 2);
                var progress = UiThread.Run(() => System.Windows.Forms.Application.OpenForms.Cast<System.Windows.Forms.Form>().OfType<DataTransmitProgressBar>().Single());
                UiThread.Run(() => progress.ButtonStorno.PerformClick());
                session.Host.Send(Block(_file, 3000, 3000));
                // The block after Storno is answered with storno, and the partly written file is
                // not kept.
                session.Host.WaitFor(Reply + "storno\r\n");
                Assert.False(File.Exists(path));

                var empty = Path.Combine(_folder, "empty.bin");
                File.WriteAllText(empty, "old content");
                session.Host.Clear();
                // A length of 0 is accepted at once and truncates the existing file to empty. A
                // missing directory and a non-numeric second field are both refused.
                session.Command("FILE.DOWNLOAD", B64(empty), "3000", "0");
                session.Command("FILE.DOWNLOAD", B64(Path.Combine(_folder, "no", "such", "dir.bin")), "3000", "10");
                session.Command("FILE.DOWNLOAD", B64(empty), "x", "10");
                Assert.Equal(Reply + "ok\r\n" + Reply + "error\r\n" + Reply + "error\r\n", session.Host.ReceivedText().Replace(LoopbackHost.TelnetTypeReply, ""));
                Assert.Equal(0, new FileInfo(empty).Length);
            }
        }

        [Fact]
        public void UploadSendsBlocksOnRequestAndEndsOnOtherCharacters()
        {
            var path = Path.Combine(_folder, "upload.bin");
            File.WriteAllBytes(path, _file);
            using (var session = new Session())
            {
                session.Host.Clear();
                // The first reply line is the file's length; each "1" from the host requests the
                // next base64 block line.
                session.SendCommand("FILE.UPLOAD", B64(path), "4000");
                for (var i = 0; i < 4; i++)
                {
                    session.Host.Send("1");
                    // i + 2 counts the command's length line plus the block lines received so far.
                    session.Host.WaitFor("\r\n", count: i + 2);
                }
                session.Host.Send("1");
                var replies = session.Host.WaitFor(Reply + "ok\r\n").Replace(LoopbackHost.TelnetTypeReply, "")
                    .Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).Select(r => r.Substring(Reply.Length)).ToArray();
                Assert.Equal("10000", replies[0]);
                // The four replies after the length, decoded and joined in order, must equal the
                // file, and the fifth request is answered with ok.
                Assert.Equal(_file, replies.Skip(1).Take(4).SelectMany(Convert.FromBase64String).ToArray());
                Assert.Equal("ok", replies[5]);

                session.Host.Clear();
                session.SendCommand("FILE.UPLOAD", B64(path), "4000");
                session.Host.Send("1");
                session.Host.WaitFor("\r\n", count: 2);
                // A character other than 1 ends the upload with error.
                session.Host.Send("X");
                session.Host.WaitFor(Reply + "error\r\n");
                // A file that cannot be opened gets -1 where the length would be.
                session.Command("FILE.UPLOAD", B64(Path.Combine(_folder, "missing.bin")), "4000");
                session.Host.WaitFor(Reply + "-1\r\n");
                session.Show("after");
                Assert.Equal("after", session.Line(0));
            }
        }

        [Fact]
        public void HttpDownloadAndUploadWithALocalServer()
        {
            var listener = new HttpListener();
            var port = FreePort();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            byte[] uploaded = null;
            // The server answers GET /file.bin with three bytes only when X-Test: yes is sent,
            // records any POST body, and returns 404 for anything else.
            var server = Task.Run(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    // Stopping the listener in finally makes GetContext throw, which ends this
                    // loop and the server task.
                    try { context = listener.GetContext(); } catch (Exception) { return; }
                    if (context.Request.HttpMethod == "POST")
                    {
                        using (var body = new MemoryStream())
                        {
                            context.Request.InputStream.CopyTo(body);
                            uploaded = body.ToArray();
                        }
                    }
                    else if (context.Request.Url.AbsolutePath == "/file.bin" && context.Request.Headers["X-Test"] == "yes")
                    {
                        context.Response.OutputStream.Write(new byte[] { 1, 2, 3 }, 0, 3);
                    }
                    else
                    {
                        context.Response.StatusCode = 404;
                    }
                    context.Response.Close();
                }
            });
            // This listener is started but never accepts, so a request to it gets no response and
            // must end in timeout.
            var silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            try
            {
                using (var session = new Session())
                {
                    var target = Path.Combine(_folder, "http.bin");
                    var source = Path.Combine(_folder, "source.bin");
                    File.WriteAllBytes(source, _file);
                    session.Host.Clear();
                    // The extra headers travel as one base64 field, with lines separated by CRLF.
                    session.Command("HTTP.DOWNLOAD", B64($"http://127.0.0.1:{port}/file.bin"), B64(target), "10", "1", "0", B64("X-Test: yes\r\nAccept: */*"));
                    session.Host.WaitFor("\r\n", 20000);
                    session.Command("HTTP.DOWNLOAD", B64($"http://127.0.0.1:{port}/missing"), B64(target + "2"), "10", "1", "0");
                    session.Host.WaitFor("\r\n", 20000, count: 2);
                    // The third field is 1 here instead of 10, and the reply expected from the
                    // silent port is timeout.
                    session.Command("HTTP.DOWNLOAD", B64($"http://127.0.0.1:{((IPEndPoint)silent.LocalEndpoint).Port}/"), B64(target + "3"), "1", "1", "0");
                    session.Host.WaitFor("\r\n", 20000, count: 3);
                    session.Command("HTTP.UPLOAD", B64(source), B64($"http://127.0.0.1:{port}/up"), "10", "1", "0");
                    session.Host.WaitFor("\r\n", 20000, count: 4);
                    // The last three commands go out without waiting in between; their replies are
                    // collected together below.
                    session.Command("HTTP.UPLOAD", B64(source + "-missing"), B64($"http://127.0.0.1:{port}/up"), "10", "1", "0");
                    session.Command("HTTP.DOWNLOAD", B64("not a url"), B64(target), "10", "1", "0");
                    session.Command("HTTP.DOWNLOAD", B64("http://127.0.0.1/"), B64(target), "ten", "1", "0");
                    var replies = session.Host.WaitFor("\r\n", 20000, count: 7).Replace(LoopbackHost.TelnetTypeReply, "");
                    // Replies carry a status, '#', then a code that is empty except 404 for the
                    // missing page. The malformed URL and the non-numeric "ten" give a bare error
                    // without '#'.
                    Assert.Equal(Reply + "ok#\r\n" + Reply + "error#404\r\n" + Reply + "timeout#\r\n" + Reply + "ok#\r\n"
                                 + Reply + "file_error#\r\n" + Reply + "error\r\n" + Reply + "error\r\n", replies);
                    Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(target));
                    // The POST body is searched for the file's bytes rather than compared whole,
                    // so the check holds whether or not the body carries extra bytes around the
                    // file.
                    Assert.True(uploaded != null && Contains(uploaded, _file), "the uploaded file did not arrive");
                }
            }
            finally
            {
                silent.Stop();
                listener.Stop();
                // The wait is bounded so a server loop that does not stop cannot hang the test.
                server.Wait(5000);
            }
        }

        private static int FreePort()
        {
            // Binding to port 0 makes the system pick a free port, which is read and released so
            // HttpListener's prefix can name it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>
        /// Tries each start offset from 0 to haystack.Length - needle.Length and compares that
        /// slice; a 5-byte haystack and a 3-byte needle check offsets 0, 1 and 2.
        /// </summary>
        private static bool Contains(byte[] haystack, byte[] needle) =>
            Enumerable.Range(0, haystack.Length - needle.Length + 1).Any(i => haystack.Skip(i).Take(needle.Length).SequenceEqual(needle));
    }
}
