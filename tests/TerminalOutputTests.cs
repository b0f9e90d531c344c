/*
 * Sends host output through a Session and checks the resulting screen for encodings, cursor
 * movement, erasing, line and character editing, attributes, modes and parser recovery. Each test
 * writes text with Show, or raw bytes with Host.Send followed by Sync, then reads Line, Screen or
 * Cell. Screen text omits trailing blanks, so erased areas simply vanish from the expected
 * strings.
 */
using System.Drawing;
using System.Text;
using System.Threading;
using Evdenia.Tests.Harness;
using Evdenia.Utils;
using Xunit;

namespace Evdenia.Tests
{
    /// <summary>
    /// Host output through DataRouter and SequencesParser onto the terminal's screen.
    /// </summary>
    public class TerminalOutputTests
    {
        /// <summary>
        /// Holds accented letters outside ASCII, so a wrong decoding shows up as different
        /// characters.
        /// </summary>
        private const string Czech = "Příliš žluťoučký kůň úpěl ďábelské ódy";

        [Fact]
        public void TextInCodePage1250AndUtf8()
        {
            using (var session = new Session())
            {
                session.Show(Czech + "\r\n");
                Assert.Equal(Czech, session.Line(0));

                session.Parser.CurrentCodePage = EncodingUtils.CodePage.Utf8;
                session.Show(Czech.ToUpperInvariant(), Encoding.UTF8);
                Assert.Equal(Czech.ToUpperInvariant(), session.Line(1));
            }
        }

        [Fact]
        public void CursorMovesControlsAndErase()
        {
            using (var session = new Session())
            {
                // ESC[3;5H puts A at row 2, column 4, counting from zero. 2B moves down to row 4
                // for B, 3A moves up to row 1 for C, and 4C then 10D move along that row for D and
                // E. On row 9, ab, backspace and c give "ac", then CR and d give "dc". LF keeps
                // the column, so e lands at column 1 of row 10.
                session.Show("\x1B[3;5HA\x1B[2BB\x1B[3AC\x1B[4CD\x1B[10DE\x1B[HF\x1B[10;1Hab\bc\rd\ne\x1B[11;3fg");
                Assert.Equal("F\n  E   C    D\n    A\n\n     B\n\n\n\n\ndc\n eg", session.Screen());

                // K erases from column 7 to the row's end, removing D. 1K erases row 2 from its
                // start through column 4, removing A. 2K clears row 4, removing B.
                session.Show("\x1B[2;8H\x1B[K\x1B[3;5H\x1B[1K\x1B[5;1H\x1B[2K");
                Assert.Equal("F\n  E   C\n\n\n\n\n\n\n\ndc\n eg", session.Screen());

                // J erases from row 9, column 1 to the end, leaving "d". 1J then erases from the
                // top through row 1, column 3, so F and E go but C at column 6 stays.
                session.Show("\x1B[10;2H\x1B[J");
                Assert.Equal("F\n  E   C\n\n\n\n\n\n\n\nd", session.Screen());
                session.Show("\x1B[2;4H\x1B[1J");
                Assert.Equal("\n      C\n\n\n\n\n\n\n\nd", session.Screen());
                session.Show("\x1B[2J");
                Assert.Equal("", session.Screen());
            }
        }

        [Fact]
        public void InsertAndDeleteLinesAndCharactersInsideTheScrollRegion()
        {
            using (var session = new Session())
            {
                session.Show("1\r\n2\r\n3\r\n4\r\n5\x1B[2;1H\x1B[2L");
                Assert.Equal("1\n\n\n2\n3\n4\n5", session.Screen());
                session.Show("\x1B[2;1H\x1B[2M");
                Assert.Equal("1\n2\n3\n4\n5", session.Screen());

                session.Show("\x1B[2;4r\x1B[2;1H\x1B[L");
                Assert.Equal("1\n\n2\n3\n5", session.Screen());
                // An empty r resets the region to the whole screen, so M at row 0 shifts every
                // line up.
                session.Show("\x1B[r\x1B[1;1H\x1B[M");
                Assert.Equal("\n2\n3\n5", session.Screen());

                // 2P deletes and shifts the rest left; 2X below blanks in place without shifting.
                session.Show("\x1B[1;1Habcdef\x1B[1;2H\x1B[2P");
                Assert.Equal("adef", session.Line(0));
                session.Show("\x1B[1;2H\x1B[2X");
                Assert.Equal("a  f", session.Line(0));
            }
        }

        [Fact]
        public void AttributesColoursAndModes()
        {
            using (var session = new Session())
            {
                // 38 and 48 are given in colon-and-comma form as RGB triples.
                session.Show("\x1B[1;4;31;42mX\x1B[0mY\x1B[38:10,20,30;48:1,2,3mZ\x1B[7mR\x1B[mN");
                var x = session.Cell(0, 0);
                Assert.Equal(FontStyle.Bold | FontStyle.Underline, x.FontStyle);
                Assert.Equal(ColorUtils.GetStandardColor(1).ToArgb(), x.ForegroundColor.ToArgb());
                Assert.Equal(ColorUtils.GetStandardColor(2).ToArgb(), x.BackgroundColor.ToArgb());
                Assert.Equal(FontStyle.Regular, session.Cell(1, 0).FontStyle);
                Assert.Equal(Color.FromArgb(10, 20, 30).ToArgb(), session.Cell(2, 0).ForegroundColor.ToArgb());
                Assert.Equal(Color.FromArgb(1, 2, 3).ToArgb(), session.Cell(2, 0).BackgroundColor.ToArgb());
                // With reverse video on, R is asserted with standard colour 0 in front and 7
                // behind, not Z's RGB pair. The empty m then restores Y's foreground for N.
                Assert.Equal(ColorUtils.GetStandardColor(7).ToArgb(), session.Cell(3, 0).BackgroundColor.ToArgb());
                Assert.Equal(ColorUtils.GetStandardColor(0).ToArgb(), session.Cell(3, 0).ForegroundColor.ToArgb());
                Assert.Equal(session.Cell(1, 0).ForegroundColor.ToArgb(), session.Cell(4, 0).ForegroundColor.ToArgb());

                session.Show("\x1B[?25l");
                Assert.False(session.Terminal.CursorOn);
                session.Show("\x1B[?25h");
                Assert.True(session.Terminal.CursorOn);

                // With autowrap off, b, c and d all land in the last column and d wins. With it
                // on, c and d go on to the next line.
                session.Show("\x1B[?7l\x1B[3;79Habcd\x1B[?7h\x1B[5;79Habcd");
                Assert.Equal(new string(' ', 78) + "ad", session.Line(2));
                Assert.Equal(new string(' ', 78) + "ab", session.Line(4));
                Assert.Equal("cd", session.Line(5));
                // A wrap left pending after "ab" in one write still applies when "cd" arrives in
                // the next.
                session.Show("\x1B[7;79Hab");
                session.Show("cd");
                Assert.Equal("cd", session.Line(7));

                // In insert mode Q pushes xyz right; after mode 4 is reset, R overwrites Q.
                session.Show("\x1B[8;1Hxyz\x1B[4h\x1B[8;1HQ\x1B[4l\x1B[8;1HR");
                Assert.Equal("Rxyz", session.Line(7));

                session.Show("\x1B[?3h");
                Assert.Equal(132, session.Columns);
                Assert.Equal("", session.Screen());
                session.Show("\x1B[?3l");
                Assert.Equal(80, session.Columns);
            }
        }

        [Fact]
        public void SaveRestoreCursorLineControlsAndReset()
        {
            using (var session = new Session())
            {
                session.Show("\x1B[5;5H\x1B[s\x1B[10;10H\x1B[uA");
                Assert.Equal("    A", session.Line(4));

                // ESC 7 and ESC 8 also restore the colour: red is saved, reset by 0m, and B still
                // comes out red. Each escape is split from its letter because C# would read \x1B7
                // as one longer hex escape; D, E and c below are hex digits too.
                session.Show("\x1B[31m\x1B[6;6H\x1B" + "7\x1B[0m\x1B[12;12H\x1B" + "8B");
                Assert.Equal("     B", session.Line(5));
                Assert.Equal(ColorUtils.GetStandardColor(1).ToArgb(), session.Cell(5, 5).ForegroundColor.ToArgb());

                // ESC D moves down one row keeping the column, so Y lands at column 3; ESC E moves
                // down to column 0.
                session.Show("\x1B[7;3HX\x1B" + "DY\x1B" + "EZ");
                Assert.Equal("  X", session.Line(6));
                Assert.Equal("   Y", session.Line(7));
                Assert.Equal("Z", session.Line(8));

                // Full reset clears the screen and, as asserted, leaves the cursor off.
                session.Show("\x1B" + "c");
                Assert.Equal("", session.Screen());
                Assert.False(session.Terminal.CursorOn);
            }
        }

        [Fact]
        public void ShiftOutSelectsSemigraphicsAndShiftInTheCodePage()
        {
            using (var session = new Session())
            {
                // SO switches the following bytes to semigraphics until SI. After SI the same
                // byte, 0xC9, shows as a code-page letter instead of a box corner.
                session.Host.Send(new byte[] { 0x0E, 0xC9, 0xCD, 0xBB, 0x80, 0x0F, 0xC9 });
                session.Sync();
                Assert.Equal("╔═╗É", session.Line(0));
            }
        }

        [Fact]
        public void SequencesAndCharactersSplitAcrossReadsAndUnknownSequencesDropped()
        {
            using (var session = new Session())
            {
                // The sleeps make each fragment arrive in its own read, so the parser must carry a
                // partial sequence over; ESC[3;7H then puts Q at row 2, column 6.
                session.Host.Send("\x1B[");
                Thread.Sleep(200);
                session.Host.Send("3;");
                Thread.Sleep(200);
                session.Show("7HQ");
                Assert.Equal("      Q", session.Line(2));

                session.Show("\x1B[1;1H\x1B[5q\x1BZ\x1B#$%&NO.SUCH#x\r\n\x1B#X\x1B(B\x1B)0\x1B%G\x1B[1:2;?H\x1B#$%&TITLE.NONE\nok");
                Assert.Equal("ok", session.Line(0));

                session.Parser.CurrentCodePage = EncodingUtils.CodePage.Utf8;
                var z = Encoding.UTF8.GetBytes("ž");
                // A stray 0x9D leaves nothing on the line, and the two bytes of ž, split across
                // reads, still join into one character.
                session.Host.Send(new byte[] { 0x9D, z[0] });
                Thread.Sleep(200);
                session.Host.Send(new[] { z[1] });
                session.Sync();
                Assert.Equal("okž", session.Line(0));
            }
        }
    }
}
