/*
 * Drives each private command end to end. A Session starts the real window against a loopback
 * host, and the test sends ESC # $ % & commands or host bytes through it. It then checks the
 * window's state on the window thread through UiThread.Run, and checks what the terminal sent back
 * through the host's received text. Each Command call waits for a telnet terminal-type round trip,
 * so the command has been handled before the next assertion runs. Many checks read private fields
 * or raise protected handlers by reflection. Waits for a reply are preceded by Host.Clear so that
 * older output cannot satisfy them.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Evdenia.CommonForms;
using Evdenia.Tests.Harness;
using Evdenia.Utils;
using Xunit;
using static Evdenia.Tests.Harness.Session;

namespace Evdenia.Tests
{
    /// <summary>
    /// The host's private commands for the window, drawing, toolbars, preview, drop, message box
    /// and clipboard.
    /// </summary>
    public class CommandTests
    {

        [Fact]
        public void CaptionCloseAndEscapeCommands()
        {
            using (var session = new Session())
            {
                // Titles travel as base64 of UTF-8, so the Czech diacritics and the en dash must
                // come back unchanged in Window.Text.
                session.Command("TITLE.SET", B64("Účetnictví – žluťoučký"));
                session.Command("TITLE.FLICK", B64("Nová zpráva"));
                UiThread.Run(() =>
                {
                    Assert.Equal("Účetnictví – žluťoučký", session.Window.Text);
                    Assert.True(session.Window.TimerFlickInfo.Enabled);
                    // The flicker timer is ticked by hand through its protected OnTick. One tick
                    // shows the title, then five spaces, then the flick text.
                    Session.Invoke(session.Window.TimerFlickInfo, "OnTick", EventArgs.Empty);
                    Assert.Equal("Účetnictví – žluťoučký     Nová zpráva", session.Window.Text);
                });
                // An empty flick field stops the timer and puts the plain title back.
                session.Command("TITLE.FLICK", "");
                UiThread.Run(() =>
                {
                    Assert.False(session.Window.TimerFlickInfo.Enabled);
                    Assert.Equal("Účetnictví – žluťoučký", session.Window.Text);
                });

                session.Command("SYSTEM.ON");
                // With SYSTEM.ON and CLOSE.ALLOW 1, a close request does not close the window: the
                // terminal sends ESC ESC c to the host and the window stays visible. The "c" is a
                // separate literal because \x reads up to four hex digits and would swallow it.
                session.Command("CLOSE.ALLOW", "1");
                session.Host.Clear();
                UiThread.Run(() => session.Window.Close());
                session.Host.WaitFor("\x1B\x1B" + "c");
                UiThread.Run(() => Assert.True(session.Window.Visible));

                // With CLOSE.ALLOW 0, the base64 third field becomes the message shown when the
                // user tries to close.
                session.Command("CLOSE.ALLOW", "0", B64("Nejdřív uložte práci"));
                Assert.Equal("Nejdřív uložte práci", UiThread.Run(() => session.Window.CantCloseMessage));
                // This is posted rather than run because the close opens a modal MessageBoxForm,
                // and the call only returns after PressButtonOn answers it.
                UiThread.Post(() => session.Window.Close());
                UiThread.PressButtonOn("MessageBoxForm", "OK");
                UiThread.Run(() => Assert.True(session.Window.Visible));

                // With KEYS.ESCSEQ 1, the Escape key is sent as ESC [ ~ rather than as a lone ESC
                // byte.
                session.Command("KEYS.ESCSEQ", "1");
                session.Host.Clear();
                session.Press(Keys.Escape, '\x1B');
                Assert.Equal("\x1B[~", session.Host.WaitFor("\x1B[~"));
            }
        }

        [Fact]
        public void SystemOnOffAndExtendedEvents()
        {
            using (var session = new Session())
            {
                // Gives a pixel just inside zero-based cell (x, y). The cell size comes from
                // integer division of the picture box size by the column and line counts, and the
                // +3 keeps the point off the cell's edge.
                Point Cell(int x, int y) => UiThread.Run(() =>
                {
                    var box = session.Window.PictureBoxTerminal;
                    return new Point(box.Width / session.Columns * x + 3, box.Height / session.Lines * y + 3);
                });
                // Raises a protected mouse handler of the picture box by reflection, on the window
                // thread.
                void Mouse(string method, MouseButtons button, Point at) => UiThread.Run(() =>
                    Session.Invoke(session.Window.PictureBoxTerminal, method, new MouseEventArgs(button, 1, at.X, at.Y, 0)));

                session.Command("SYSTEM.ON");
                // The Esc button is enabled here only to show later that SYSTEM.OFF disables it
                // again.
                session.Command("TOOLBAR.ENABLE", "ESC");
                session.Host.Clear();
                // Zero-based cell (4, 2) is reported one-based as column 005, row 003. The
                // expected text holds only two reports before the paste, so only two of these four
                // mouse calls produce output. The second report, 001001, is for pixel (10, 10),
                // which falls in the first cell.
                Mouse("OnMouseDown", MouseButtons.Left, Cell(4, 2));
                Mouse("OnMouseClick", MouseButtons.Left, Cell(4, 2));
                Mouse("OnMouseWheel", MouseButtons.None, Cell(4, 2));
                UiThread.Run(() => Session.Invoke(session.Window.PictureBoxTerminal, "OnMouseWheel", new MouseEventArgs(MouseButtons.None, 0, 10, 10, -120)));
                // Paste from the menu is sent as ESC ( V. The test also waits for this as the end
                // of the output.
                UiThread.Run(() => session.Window.MenuItemPaste.PerformClick());
                Assert.Equal("\x1B\x1B 005003\x1B\x1B.001001\x1B(V", session.Host.WaitFor("\x1B(V"));
                session.Host.Clear();
                var pastLastCell = UiThread.Run(() => new Point(session.Window.PictureBoxTerminal.Width + 1, session.Window.PictureBoxTerminal.Height + 1));
                Mouse("OnMouseDown", MouseButtons.Left, pastLastCell);
                Mouse("OnMouseClick", MouseButtons.Left, pastLastCell);
                UiThread.Run(() => session.Window.MenuItemPaste.PerformClick());
                Assert.Equal("\x1B\x1B 080025\x1B(V", session.Host.WaitFor("\x1B(V"));

                // SYSTEM.OFF disables the toolbar again. EVENTS.EXT 1 then makes right-button
                // press, drag and release reportable.
                session.Command("SYSTEM.OFF");
                UiThread.Run(() => Assert.False(session.Window.ToolStripButtonEsc.Enabled));
                session.Command("EVENTS.EXT", "1");
                session.Host.Clear();
                // The right press at (1, 1) is expected as ' 002002, the move to (2, 1) as ,
                // 003002, and the release as 2 003002. The "2" is split into its own literal
                // because \x would read it as part of the hex escape before it.
                Mouse("OnMouseDown", MouseButtons.Right, Cell(1, 1));
                Mouse("OnMouseMove", MouseButtons.None, Cell(2, 1));
                Mouse("OnMouseUp", MouseButtons.Right, Cell(2, 1));
                UiThread.Run(() =>
                {
                    // The window's idle handler runs by hand before the menu clicks. Copy and cut
                    // are then sent as ESC ( C and ESC ( X.
                    session.Window.Application_Idle(null, EventArgs.Empty);
                    session.Window.MenuItemCopy.PerformClick();
                    session.Window.MenuItemCut.PerformClick();
                });
                Assert.Equal("\x1B\x1B'002002\x1B\x1B,003002\x1B\x1B" + "2003002\x1B(C\x1B(X", session.Host.WaitFor("\x1B(X"));
            }
        }

        [Fact]
        public void TerminalSizeResolutionModeAndCursorType()
        {
            using (var session = new Session())
            {
                session.Host.Clear();
                // TERMINAL.SIZE answers with the reply prefix and four #-separated numbers ending
                // in CR LF. The first two carry two decimals, and the third is the picture box
                // width in pixels.
                session.Command("TERMINAL.SIZE");
                var size = session.Host.WaitFor("\r\n");
                var width = UiThread.Run(() => session.Window.PictureBoxTerminal.Width);
                // The terminal-type answers from Sync share the received text, so they are
                // stripped before the anchored regex is matched.
                Assert.Matches(new Regex(@"^\x1B#\$%&\d*\.\d\d#\d*\.\d\d#" + width + @"#\d+\r\n$"), size.Replace(LoopbackHost.TelnetTypeReply, ""));

                session.Show("kept");
                session.Command("TERMINAL.RESOLUTION", "100", "30", "1");
                Assert.Equal((100, 30), (session.Columns, session.Lines));
                Assert.Equal("kept", session.Line(0));
                session.Command("TERMINAL.RESOLUTION", "90", "28", "0");
                Assert.Equal((90, 28), (session.Columns, session.Lines));
                Assert.Equal("", session.Screen());

                session.Show("\x1B[Hwide");
                // Setting DEC mode ?3 switches to 132 columns by 25 lines and keeps the text.
                // Resetting it returns to 80 columns.
                session.Command("MODE.SET", "?3");
                Assert.Equal((132, 25), (session.Columns, session.Lines));
                Assert.Equal("wide", session.Line(0));
                session.Command("MODE.RESET", "?3");
                Assert.Equal(80, session.Columns);

                // CURSOR.TYPE 13 gives a cursor half a cell wide, read back from the private
                // _cursorWidth. A non-numeric value leaves that width unchanged.
                session.Command("CURSOR.TYPE", "13");
                Assert.Equal(0.5f, UiThread.Run(() => Field<float>(session.Window.Terminal, "_cursorWidth")));
                session.Command("CURSOR.TYPE", "x");
                Assert.Equal(0.5f, UiThread.Run(() => Field<float>(session.Window.Terminal, "_cursorWidth")));
            }
        }

        [Fact]
        public void DrawingScrollingAndScreenSaveRestore()
        {
            using (var session = new Session())
            {
                // The draw commands take a one-based column and row, then sizes. The box is 4 wide
                // and 3 tall at (1, 1), the horizontal line is 3 long at column 6, and the
                // vertical line is 2 long at column 10.
                session.Command("DRAW.BOX", "1", "1", "4", "3", "1");
                session.Command("DRAW.HLINE", "6", "1", "3");
                session.Command("DRAW.VLINE", "10", "1", "2");
                session.Show("\x1B[3;7H");
                // Given only a length, a line starts at the cursor. The HLINE of 2 lands on row 3,
                // columns 7 and 8, and the VLINE of 2 lands on column 9, rows 4 and 5, which
                // matches the expected screen.
                session.Command("DRAW.HLINE", "2");
                session.Show("\x1B[4;9H");
                session.Command("DRAW.VLINE", "2");
                Assert.Equal("┌──┐ ─── │\n│  │     │\n└──┘  ──\n        │\n        │", session.Screen());

                // Writes xx inside the first box, moves the cursor, and sets blue on yellow (SGR
                // 34 and 43) for the commands that follow.
                session.Show("\x1B[2;2Hxx\x1B[2;3H\x1B[34;43m");
                // After this box, whose last field is 2, the cells that held xx read as blanks
                // while the first box's borders stay, as the check on Line(1) shows.
                session.Command("DRAW.BOX", "2", "2", "2", "1", "2");
                Assert.Equal("│  │", session.Line(1).Substring(0, 4));
                // DRAW.COLOR 1 1 2 1 paints two cells of row 1 with the current colors. Zero-based
                // cells (0, 0) and (1, 0) take them, while (2, 0) keeps its old background.
                session.Command("DRAW.COLOR", "1", "1", "2", "1");
                Assert.Equal(ColorUtils.GetStandardColor(4).ToArgb(), session.Cell(1, 0).ForegroundColor.ToArgb());
                Assert.Equal(ColorUtils.GetStandardColor(3).ToArgb(), session.Cell(0, 0).BackgroundColor.ToArgb());
                Assert.NotEqual(ColorUtils.GetStandardColor(3).ToArgb(), session.Cell(2, 0).BackgroundColor.ToArgb());

                // Resets colors, clears the screen and writes three three-letter rows for the area
                // scrolls.
                session.Show("\x1B[0m\x1B[2J\x1B[1;1Habc\r\ndef\r\nghi");
                // SCROLL.AREA takes a direction, then column, row, width and height. Scrolling the
                // 3 by 3 block up drops abc and leaves row 3 blank.
                session.Command("SCROLL.AREA", "U", "1", "1", "3", "3");
                Assert.Equal("def\nghi", session.Screen());
                session.Command("SCROLL.AREA", "D", "1", "1", "3", "3");
                Assert.Equal("\ndef\nghi", session.Screen());
                // Scrolling left over columns 1 to 3 of rows 2 to 4 drops d and g. Scrolling right
                // then pushes each row one cell over, leaving column 1 blank.
                session.Command("SCROLL.AREA", "L", "1", "2", "3", "3");
                Assert.Equal("\nef\nhi", session.Screen());
                session.Command("SCROLL.AREA", "R", "1", "2", "3", "3");
                Assert.Equal("\n ef\n hi", session.Screen());

                // Red text, the cursor at (5, 5) and shift-out are saved together. The next Show
                // undoes all three and writes X in the corner before the restore.
                session.Show("\x1B[31m\x1B[5;5H\x0E");
                session.Command("SCREEN.SAVE");
                session.Show("\x0F\x1B[0m\x1B[2J\x1B[HX");
                session.Command("SCREEN.RESTORE");
                // The raw byte sent after the restore is drawn as ╔ at the restored cursor in the
                // restored red. So the character set, position and color all came back, and X is
                // gone.
                session.Host.Send(new byte[] { 0xC9 });
                session.Sync();
                Assert.Equal("\n ef\n hi\n\n    ╔", session.Screen());
                Assert.Equal(ColorUtils.GetStandardColor(1).ToArgb(), session.Cell(4, 4).ForegroundColor.ToArgb());

                // A DRAW.BOX with too few fields and a SCROLL.AREA with a non-numeric column both
                // leave the screen exactly as it was.
                session.Command("DRAW.BOX", "1", "1");
                session.Command("SCROLL.AREA", "U", "x", "1", "3", "3");
                Assert.Equal("\n ef\n hi\n\n    ╔", session.Screen());
            }
        }

        /// <summary>
        /// Drawn on the window thread: libgdiplus is not safe to use from two threads at once.
        /// </summary>
        private static string Png(Color color, int width, int height) => UiThread.Run(() =>
        {
            using (var bitmap = new Bitmap(width, height))
            using (var graphics = Graphics.FromImage(bitmap))
            using (var stream = new System.IO.MemoryStream())
            {
                graphics.Clear(color);
                bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                // The user toolbar and preview commands carry pictures as this base64 PNG.
                return Convert.ToBase64String(stream.ToArray());
            }
        });

        [Fact]
        public void ToolbarAndUserToolbarButtons()
        {
            using (var session = new Session())
            {
                // The second TOOLBAR.ENABLE replaces the first set instead of adding to it, and
                // its unknown name is passed over. Only Help and Search end up enabled.
                session.Command("TOOLBAR.ENABLE", "ESC", "F1", "F6", "F7", "F8");
                session.Command("TOOLBAR.ENABLE", "F1", "F7", "UNKNOWN");
                // USERBAR.SET takes groups of id, base64 tooltip and base64 PNG. The third group's
                // picture does not decode.
                session.Command("USERBAR.SET", "1", B64("Červené"), Png(Color.Red, 32, 24), "22", B64("Modré"), Png(Color.Blue, 32, 24), "3", B64("Rozbité"), "notbase64");
                // Only the listed ids 1 and 3 are enabled; 22 stays disabled.
                session.Command("USERBAR.ENABLE", "1", "3");
                session.Host.Clear();
                UiThread.Run(() =>
                {
                    var window = session.Window;
                    Assert.Equal(new[] { false, true, false, true, false },
                        new[] { window.ToolStripButtonEsc, window.ToolStripButtonHelp, window.ToolStripButtonPrint, window.ToolStripButtonSearch, window.ToolStripButtonPatient }.Select(b => b.Enabled));
                    // The Help and Search clicks are sent as ESC [ M and ESC [ S, the first two
                    // entries of the expected text.
                    window.ToolStripButtonHelp.PerformClick();
                    window.ToolStripButtonSearch.PerformClick();

                    var items = window.ToolStripUserToolbar.Items.Cast<ToolStripItem>().ToList();
                    Assert.Equal(new[] { "Červené", "Modré", "Rozbité" }, items.Select(i => i.ToolTipText));
                    Assert.Equal(new[] { true, false, true }, items.Select(i => i.Enabled));
                    var images = window.ToolStripUserToolbar.ImageList.Images;
                    // Images are keyed by K plus the id. The undecodable picture of id 3 is
                    // replaced by the system error icon.
                    Assert.Equal(Color.Red.ToArgb(), ((Bitmap)images["K1"]).GetPixel(5, 5).ToArgb());
                    Assert.Equal(SystemIcons.Error.ToBitmap().GetPixel(16, 16).ToArgb(), ((Bitmap)images["K3"]).GetPixel(16, 16).ToArgb());
                    // The handler is raised directly, so both items report: ESC ESC ( followed by
                    // the id padded with spaces to five characters. Id 1 becomes 1 plus four
                    // spaces, and id 22 becomes 22 plus three spaces.
                    Session.Invoke(window.ToolStripUserToolbar, "OnItemClicked", new ToolStripItemClickedEventArgs(items[0]));
                    Session.Invoke(window.ToolStripUserToolbar, "OnItemClicked", new ToolStripItemClickedEventArgs(items[1]));
                });
                Assert.Equal("\x1B[M\x1B[S\x1B\x1B(1    \x1B\x1B(22   ", session.Host.WaitFor("(22   "));
            }
        }

        [Fact]
        public void PreviewBarShowsPicturesSendsTagsAndHides()
        {
            using (var session = new Session())
            {
                var fullWidth = UiThread.Run(() => session.Window.PictureBoxTerminal.Width);
                // Each position is shown and answered with ok. All but position 1 are hidden
                // again, so the bar left open is the 150-pixel one at position 1.
                foreach (var position in new[] { "2", "3", "4", "1" })
                {
                    session.Host.Clear();
                    session.Command("PREVIEW.SHOW", position, "150");
                    Assert.Equal(Reply + "ok\r\n", session.Host.WaitFor("\r\n").Replace(LoopbackHost.TelnetTypeReply, ""));
                    if (position != "1")
                    {
                        session.Command("PREVIEW.HIDE");
                    }
                }
                // While the preview is open, the terminal loses at least the bar's width.
                UiThread.Run(() => Assert.True(session.Window.PictureBoxTerminal.Width <= fullWidth - 150));
                session.Host.Clear();
                // Showing again while the bar is open answers error, and so does a non-numeric
                // width. The count of 2 waits for both.
                session.Command("PREVIEW.SHOW", "1", "150");
                session.Command("PREVIEW.SHOW", "1", "x");
                Assert.Equal(2, LoopbackHost.Count(session.Host.WaitFor(Reply + "error\r\n", count: 2), Reply + "error"));

                // Each preview entry is four #-terminated fields: base64 title, base64 second
                // text, base64 tag and base64 PNG.
                var data = string.Concat(new[] { ("Jedna", "první", "TAG-1", Color.Yellow), ("Dvě", "druhý", "TAG-2", Color.Green) }
                    .Select(p => B64(p.Item1) + "#" + B64(p.Item2) + "#" + B64(p.Item3) + "#" + Png(p.Item4, 40, 30) + "#"));
                session.Host.Clear();
                // PREVIEW.UPDATE announces a picture size of 60 by 45 and the byte length of the
                // data that follows. The terminal answers ok to the header and again once the data
                // has arrived.
                session.Host.Send(Reply + "PREVIEW.UPDATE#1#" + B64("Náhledy") + "#60#45#" + data.Length + "\n");
                session.Host.WaitFor(Reply + "ok");
                // The text held, typed between the header and the data, never reaches the host.
                // The expected text holds the two oks and then only the z typed afterwards.
                session.Type("held");
                session.Host.Send(data);
                session.Host.WaitFor(Reply + "ok", count: 2);
                session.Type("z");
                Assert.Equal(Reply + "ok\r\n" + Reply + "ok\r\nz", session.Host.WaitFor("z").Replace(LoopbackHost.TelnetTypeReply, ""));

                session.Host.Clear();
                UiThread.Run(() =>
                {
                    var list = session.Window.ListViewPreview;
                    Assert.Equal(new[] { "Jedna", "Dvě" }, list.Items.Cast<ListViewItem>().Select(i => i.Text));
                    Assert.Equal(new Size(60, 45), session.Window.ImageListPreview.ImageSize);
                    var bounds = list.Items[1].Bounds;
                    // Double-clicking the middle of the second item sends its tag after two FS
                    // bytes, ended by CR LF.
                    Session.Invoke(list, "OnMouseDoubleClick", new MouseEventArgs(MouseButtons.Left, 2, bounds.X + bounds.Width / 2, bounds.Y + bounds.Height / 2, 0));
                });
                Assert.Equal("\x1C\x1CTAG-2\r\n", session.Host.WaitFor("\r\n"));

                // Hiding the preview gives the terminal its full width back.
                session.Command("PREVIEW.HIDE");
                UiThread.Run(() =>
                {
                    Assert.False(session.Window.ListViewPreview.Visible);
                    Assert.Equal(fullWidth, session.Window.PictureBoxTerminal.Width);
                });
            }
        }

        [Fact]
        public void DropSendsFilesAndTextOnlyInsideAllowedAreas()
        {
            using (var session = new Session())
            {
                // Builds a client point two pixels above and to the left of the far corner of
                // one-based cell (cellX, cellY) on a fixed 80 by 25 grid. The point is turned into
                // screen coordinates because DragEventArgs carries screen positions.
                DragEventArgs Drag(object data, string format, int cellX, int cellY) => UiThread.Run(() =>
                {
                    var window = session.Window;
                    var box = window.PictureBoxTerminal;
                    var client = new Point(box.Width / 80 * cellX - 2 + box.Left, box.Height / 25 * cellY - 2 + box.Top);
                    var screen = window.PointToScreen(client);
                    var dataObject = new DataObject(format, data);
                    return new DragEventArgs(dataObject, 0, screen.X, screen.Y, DragDropEffects.Copy, DragDropEffects.None);
                });

                // DROP.ALLOW without areas accepts drops anywhere. A file drop is sent as FILE,
                // then each path in base64, #-separated and ended by CR LF.
                session.Command("DROP.ALLOW");
                UiThread.Run(() => Assert.True(session.Window.AllowDrop));
                session.Host.Clear();
                var drop = Drag(new[] { "/tmp/a b.txt", "/tmp/č.txt" }, DataFormats.FileDrop, 3, 3);
                UiThread.Run(() => Session.Invoke(session.Window, "OnDragDrop", drop));
                Assert.EndsWith("FILE#" + B64("/tmp/a b.txt") + "#" + B64("/tmp/č.txt") + "\r\n", session.Host.WaitFor("\r\n"));

                // Each area is kind, column, row, width, height: text over columns 1 to 10 and
                // files over columns 20 to 24, both on rows 1 to 5.
                session.Command("DROP.ALLOW", "TEXT,1,1,10,5", "FILE,20,1,5,5");
                var inside = Drag("žluť", DataFormats.UnicodeText, 2, 2);
                var outside = Drag("žluť", DataFormats.UnicodeText, 15, 2);
                var fileOverTextArea = Drag(new[] { "/tmp/x" }, DataFormats.FileDrop, 2, 2);
                UiThread.Run(() =>
                {
                    Session.Invoke(session.Window, "OnDragOver", inside);
                    Session.Invoke(session.Window, "OnDragOver", outside);
                    Session.Invoke(session.Window, "OnDragOver", fileOverTextArea);
                });
                // OnDragOver sets Effect to Copy for text inside its area, None outside every
                // area, and None for a file over a text-only area.
                Assert.Equal(new[] { DragDropEffects.Copy, DragDropEffects.None, DragDropEffects.None }, new[] { inside.Effect, outside.Effect, fileOverTextArea.Effect });
                session.Host.Clear();
                UiThread.Run(() => Session.Invoke(session.Window, "OnDragDrop", inside));
                Assert.EndsWith("TEXT#" + B64("žluť") + "\r\n", session.Host.WaitFor("\r\n"));

                // DROP.DISABLE turns AllowDrop off. A later DROP.ALLOW with only a file area still
                // refuses text.
                session.Command("DROP.DISABLE");
                UiThread.Run(() => Assert.False(session.Window.AllowDrop));

                session.Command("DROP.ALLOW", "FILE,20,1,5,5");
                var textWithFileAreasOnly = Drag("žluť", DataFormats.UnicodeText, 2, 2);
                UiThread.Run(() => Session.Invoke(session.Window, "OnDragOver", textWithFileAreasOnly));
                Assert.Equal(DragDropEffects.None, textWithFileAreasOnly.Effect);
            }
        }

        [Fact]
        public void MessageBoxShowsAndRepliesWhenClosed()
        {
            using (var session = new Session())
            {
                session.Host.Clear();
                // Four numeric fields come first, then the base64 caption and one base64 field per
                // body line. In the label, each line ends in a newline.
                session.Host.Send(Reply + "MESSAGE.SHOW#2#3#2#1#" + B64("Upozornění") + "#" + B64("První řádek") + "#" + B64("Druhý") + "\n");
                var message = UiThread.WaitForForm<FormMessage>();
                UiThread.Run(() =>
                {
                    // These numbers give a dark red caption band, centred body text and a visible
                    // icon. Nothing is sent to the host while the box is open.
                    Assert.Equal("Upozornění", message.CaptionTextLabel.Text);
                    Assert.Equal("První řádek\r\nDruhý\r\n".Replace("\r\n", Environment.NewLine), message.MessageBodyLabel.Text);
                    Assert.Equal(ContentAlignment.TopCenter, message.MessageBodyLabel.TextAlign);
                    Assert.True(message.IconPictureBox.Visible);
                    Assert.Equal(Color.DarkRed, message.CaptionTextLabel.BackColor);
                    Assert.Equal("", session.Host.ReceivedText());
                    message.ButtonOk.PerformClick();
                });
                // Closing with OK sends the reply prefix and ok.
                Assert.Equal(Reply + "ok\r\n", session.Host.WaitFor("\r\n"));

                session.Host.Clear();
                // A body field that is not base64, and a command with too few fields, each answer
                // error and leave no message form open.
                session.Command("MESSAGE.SHOW", "1", "1", "1", "1", "not*base64");
                session.Command("MESSAGE.SHOW", "1", "1");
                Assert.Equal(2, LoopbackHost.Count(session.Host.ReceivedText(), Reply + "error\r\n"));
                UiThread.Run(() => Assert.DoesNotContain(Application.OpenForms.Cast<Form>(), f => f is FormMessage));
            }
        }

        [Fact]
        public void ClipboardSetAndGet()
        {
            using (var session = new Session())
            {
                // CLIPBOARD.SET takes three base64 fields in order: data for the ISL3Box2 format,
                // RTF, and plain text.
                session.Command("CLIPBOARD.SET", B64("box data"), B64("{\\rtf1 bold}"), B64("Příliš"));
                UiThread.Run(() =>
                {
                    Assert.Equal("Příliš", Clipboard.GetText());
                    Assert.Equal("{\\rtf1 bold}", Clipboard.GetText(TextDataFormat.Rtf));
                    Assert.Equal("box data", Clipboard.GetData("ISL3Box2"));
                    // Replacing the clipboard with plain text alone leaves the other two formats
                    // empty.
                    Clipboard.SetText("jen text");
                });
                session.Host.Clear();
                session.Command("CLIPBOARD.GET");
                var reply = session.Host.WaitFor("\r\n").Replace(LoopbackHost.TelnetTypeReply, "");
                // CLIPBOARD.GET answers in the same order. A format that is absent comes back as
                // the base64 of an empty string.
                Assert.Equal(Reply + B64("") + "#" + B64("") + "#" + B64("jen text") + "\r\n", reply);

                // A field that is not base64 makes the whole SET do nothing, so the plain text set
                // by the test is still there.
                session.Command("CLIPBOARD.SET", B64("x"), "bad*", B64("y"));
                UiThread.Run(() => Assert.Equal("jen text", Clipboard.GetText()));
            }
        }
    }
}
