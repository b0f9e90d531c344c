/*
 * Prints through the main window's menu and through host data. Each new PDF that the printer
 * writes into the PDF folder of the home directory is read back as text with pdftotext, and its
 * lines are compared. Pdfs is snapshotted before each print, so WaitForPdfText picks only the file
 * that appeared after it. Error cases are read from Mono's message box form by reflection,
 * confirmed with OK and followed by Sync. The last test removes the printer with lpadmin and
 * restores it in a finally block.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Evdenia.Tests.Harness;
using Xunit;
using static Evdenia.Tests.Harness.Session;

namespace Evdenia.Tests
{
    /// <summary>
    /// Print screen and the host's print jobs, on the CUPS-PDF printer "PDF" that .ci/run sets up;
    /// the PDFs it writes are read back with pdftotext.
    /// </summary>
    public class PrintTests
    {
        /// <summary>
        /// Falls back to /root when HOME is not set.
        /// </summary>
        private static readonly string PdfFolder = Path.Combine(Environment.GetEnvironmentVariable("HOME") ?? "/root", "PDF");

        private static string[] Pdfs() => Directory.Exists(PdfFolder) ? Directory.GetFiles(PdfFolder, "*.pdf") : new string[0];

        /// <summary>
        /// Waits for the PDF that a print produces, and returns its text, pages separated by a form feed.
        /// </summary>
        private static string WaitForPdfText(string[] before)
        {
            var end = DateTime.UtcNow.AddSeconds(60);
            while (DateTime.UtcNow < end)
            {
                // The first file missing from the snapshot taken before printing is the new print,
                // so an earlier PDF is never read.
                var pdf = Pdfs().Except(before).FirstOrDefault();
                if (pdf != null)
                {
                    // A short pause before reading, so pdftotext does not get a file that is still
                    // being written.
                    System.Threading.Thread.Sleep(500);
                    return Run("pdftotext", $"-layout \"{pdf}\" -");
                }
                System.Threading.Thread.Sleep(200);
            }
            throw new TimeoutException("No PDF arrived in " + PdfFolder);
        }

        private static string Run(string file, string arguments)
        {
            using (var process = Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true }))
            {
                // Standard output is read to its end before WaitForExit, so a full pipe cannot
                // stall the process while the test waits for it.
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        /// <summary>
        /// The text of the open message box (Mono's message box draws it itself).
        /// </summary>
        private static string MessageBoxText() => UiThread.Run(() =>
        {
            var box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm");
            // Reads the private msgbox_text field; the result is null when no message box is open
            // or the field is absent.
            return box?.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(box) as string;
        });

        private static void ExpectErrorBox(Session session, string text)
        {
            UiThread.WaitUntil(() => MessageBoxText() != null, "the error box");
            Assert.Equal(text, MessageBoxText());
            UiThread.PressButtonOn("MessageBoxForm", "OK");
            session.Sync();
        }

        [Fact]
        public void PrintScreenPrintsTheScreensText()
        {
            using (var session = new Session())
            {
                session.Show("Print screen test\r\n  second line, indented\r\n\x1B[5;30Hcolumn thirty");
                var before = Pdfs();
                UiThread.Post(() => session.Window.MenuItemPrintScreen.PerformClick());
                var text = WaitForPdfText(before);
                // Lines are trimmed and blank lines dropped, so the -layout spacing and the indent
                // do not matter, only the text and its order.
                Assert.Equal(new[] { "Print screen test", "second line, indented", "column thirty" },
                    text.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0));
            }
        }

        [Fact]
        public void HostPrintJobCapturesDataAndPrintsTwoPages()
        {
            using (var session = new Session())
            {
                // Ten arguments with 'H' as the eighth. The ok reply must arrive before printing,
                // since printing without PRINT.INIT fails as the errors test shows.
                session.Command("PRINT.INIT", "", "", "", "", "", "", "", "H", "", "");
                session.Host.WaitFor(Reply + "ok\r\n");
                var before = Pdfs();
                var png = Convert.FromBase64String(
                    "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8DwHwAFBQIAX8jx0gAAAABJRU5ErkJggg==");
                // Everything between ESC [5i and ESC [4i goes to the print job, not the screen.
                // The string is split after each \x1B so the following letter or digit is not read
                // as part of the hex escape. The form feed before 'Second page' starts the second
                // page, and the ESC O command carries the image bytes with their length.
                session.Show("shown before\r\n\x1B[5i\x1B" + "A\x0C" + "First line\r\n\x1B" + "EBold\x1B" + "F plain\r\n\x1B\x0F" + "condensed words\x1B\x10\r\n\x0C"
                             + "Second page\r\n\x1B" + "O0#1#1#1#1#" + png.Length + "#" + Convert.ToBase64String(png) + "\r\nlast\r\n\x1B[4ishown after");
                var pages = WaitForPdfText(before).Split('\f');
                Assert.Equal(new[] { "First line", "Bold plain", "condensed words" }, pages[0].Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0));
                Assert.Equal(new[] { "Second page", "last" }, pages[1].Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0));
                // The screen keeps only the text outside the print job, so the captured data never
                // reaches the terminal.
                Assert.Equal("shown before\nshown after", session.Screen());
                // A well-formed job must open no error box.
                Assert.Null(MessageBoxText());
            }
        }

        [Fact]
        public void PrintErrorsShowTheirBoxesAndUnknownPrinterIsRefused()
        {
            using (var session = new Session())
            {
                // ESC 0 is an accepted start, so the error here comes only from the missing
                // PRINT.INIT.
                session.Host.Send("\x1B[5i\x1B" + "0text\r\n\x1B[4i");
                ExpectErrorBox(session, "Error: The print must first be initialized via the PRINT.INIT command!");

                session.Host.Clear();
                // An unknown printer name and a call with too few arguments are each answered with
                // error. The ten empty arguments then set up a working print again and get ok.
                session.Command("PRINT.INIT", B64("NoSuchPrinter"), "", "", "", "", "", "", "", "", "");
                session.Command("PRINT.INIT", "", "");
                session.Command("PRINT.INIT", "", "", "", "", "", "", "", "", "", "");
                // Telnet terminal-type replies are removed, so only the three command replies are
                // compared, in order.
                Assert.Equal(Reply + "error\r\n" + Reply + "error\r\n" + Reply + "ok\r\n", session.Host.ReceivedText().Replace(LoopbackHost.TelnetTypeReply, ""));

                // Data that does not begin with ESC and 0, A or a is refused.
                session.Host.Send("\x1B[5iplain text\r\n\x1B[4i");
                ExpectErrorBox(session, "Print data has invalid start sequence! (0, A or a expected)");

                // Removes the PDF printer, so the program finds none. The finally block recreates
                // it and makes it the default again, so later tests can still print.
                Run("lpadmin", "-x PDF");
                try
                {
                    session.Host.Send("\x1B[5i\x1B" + "0text\r\n\x1B[4i");
                    ExpectErrorBox(session, "No printer is available");
                }
                finally
                {
                    Run("lpadmin", "-p PDF -v cups-pdf:/ -P /usr/share/ppd/cups-pdf/CUPS-PDF_opt.ppd -E");
                    Run("lpoptions", "-d PDF");
                }
            }
        }
    }
}
