/*
 * Renders a character stream that contains printer-style escape sequences onto pages through
 * System.Drawing.Printing. Init copies string settings onto a PrintDocument and records whether
 * the job can go ahead. DoPrint then stores the buffer and starts printing. PrintPageEventHandler
 * walks the buffer from a position shared by all calls, drawing one page per call until a form
 * feed ends the page or the input runs out. ESC-prefixed codes change font flags, colour, cursor
 * position or the global shift, or draw an embedded base64 image, and their argument parsers move
 * the same position past what they read. Flag changes become cell sizes in SetFont just before the
 * next character is handled, and all coordinates are in points.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.Drawing.Text;
using System.IO;
using System.Linq;
using Evdenia.Properties;
using Evdenia.Utils;
using FontStyle = System.Drawing.FontStyle;
using Image = System.Drawing.Image;

namespace Evdenia.Print
{
    /// <summary>
    ///     Printing support for the Evdenia IS L3 editor.
    /// </summary>
    internal class PrintWin : PrintBase
    {
        /// <summary>
        /// Job name used when the settings give an empty DocumentName.
        /// </summary>
        private const string DefaultDocumentName = "Dokument IS L3";
        /// <summary>
        /// Line width, in pica characters, that InitPrintVariables tries to reach: a page that fits
        /// 73 to 77 pica characters gets its glyphs narrowed so that 78 fit, while narrower or
        /// wider pages are left alone.
        /// </summary>
        private const int MinCharsPerLine = 78;
        /// <summary>
        /// Index into _charsBuffer of the character being handled; it is kept across PrintPage
        /// calls so each page resumes where the last one stopped, and the escape argument parsers
        /// move it forward over what they consume.
        /// </summary>
        private int _currentPosition;
        /// <summary>
        /// Set by DoPrint and cleared on the first PrintPage call, so the size tables and text
        /// state are set up once per job rather than once per page.
        /// </summary>
        private bool _firstPage;
        private PointF _globShift; // In pixels (inches).

        /// <summary>List of characters to print.</summary>
        private List<char> _charsBuffer;

        /// <summary>
        /// Stores previous settings if the font settings are changed on the current position in _charsBuffer.
        /// </summary>
        private FontFlags _lastFontFlags;

        /// <summary>True if form feed (#12) has just been processed.
        /// Causes PrintPage event to end and another call occurs (possibly creating new page on printer).
        /// False signals that a new page does not need to be opened (just started, CR, LF or continuing on newly created page).
        /// </summary>
        private bool _newPage;

        /// <summary>Pica character width in dots (0.01").</summary>
        private float _picaCharWidth;

        /// <summary>Pica-condensed character width in dots (0.01").</summary>
        private float _picaCondensedCharWidth;

        /// <summary>Elite character width in dots (0.01").</summary>
        private float _eliteCharWidth;

        /// <summary>Elite-condensed character width in dots (0.01").</summary>
        private float _eliteCondensedCharWidth;

        /// <summary>Character height in dots (0.01") with 6 chars per inch.</summary>
        private float _spacing6;

        /// <summary>Character height in dots (0.01") with 8 chars per inch.</summary>
        private float _spacing8;

        /// <summary>Printing parameters.</summary>
        private readonly PrintSettings _printSettings;

        /// <summary>
        ///     Initializes a new instance of the <see cref="PrintWin" /> class.
        /// </summary>
        /// <param name="printSettings">Print settings.</param>
        public PrintWin(PrintSettings printSettings)
        {
            _printSettings = printSettings;
        }

        /// <summary>
        /// Holds every printer option as a string; Init keeps the printer's own default for any
        /// empty field and ignores codes it does not recognise, but it reads Length on each field,
        /// so none of them may be null.
        /// </summary>
        public struct PrintSettings
        {
            /// <summary>
            /// Printer name, as returned from PrintDialog.PrintDocument.PrinterSettings.PrinterName.
            /// </summary>
            public string PrinterName;

            /// <summary>
            /// Printed document name can be changed by the user just before printing.
            /// </summary>
            public string DocumentName;

            /// <summary>
            /// PrintDocument.PrinterSettings.Copies.
            /// </summary>
            public string CopiesStr;

            /// <summary>
            /// Colour printing.
            /// "C" colour
            /// "M" monochrome (black and white).
            /// </summary>
            public string ColorPrint;

            /// <summary>
            /// PrintDocument.PrinterSettings.Collate
            /// "1" turns on collated printing.
            /// </summary>
            public string Collate;

            /// <summary>
            /// PrintDocument.PrinterSettings.Duplex.
            /// "S" simplex.
            /// "V" vertical.
            /// "H" horizontal.
            /// </summary>
            public string Duplex;

            /// <summary>
            /// PrintDocument.DefaultPageSettings.Landscape.
            /// "P" Portrait.
            /// "L" Landscape.
            /// </summary>
            public string Orientation;

            /// <summary>
            /// PrintDocument.DefaultPageSettings.PrinterResolution.Kind.
            /// "H" High
            /// "M" Medium
            /// "L" Low
            /// "D" Draft.
            /// </summary>
            public string Quality;

            /// <summary>
            /// PrintDocument.DefaultPageSettings.PaperSource.RawKind.
            /// </summary>
            public string PaperSourceRawKind;

            /// <summary>
            /// PrintDocument.DefaultPageSettings.PaperSize.RawKind.
            /// </summary>
            public string PaperSizeRawKind;
        }

        /// <summary>
        ///     Printer setup.
        /// </summary>
        public virtual void Init()
        {
            // With no installed printers nothing else is configured and PrintDocument is not
            // created, so the caller must check CurrentPrintTaskState before calling DoPrint.
            if (PrinterSettings.InstalledPrinters.Count == 0)
            {
                CurrentPrintTaskState = PrintTaskState.NoPrinterAvailable;
                return;
            }

            // A new PrintDocument targets the system default printer; an empty PrinterName keeps
            // that choice.
            PrintDocument = new PrintDocument();

            // Printer name.
            if (_printSettings.PrinterName.Length > 0)
            {
                PrintDocument.PrinterSettings.PrinterName = _printSettings.PrinterName;
            }

            // IsValid is false when the chosen name does not match an installed printer, and the
            // job stops here with that state.
            if (!PrintDocument.PrinterSettings.IsValid)
            {
                CurrentPrintTaskState = PrintTaskState.InvalidPrinterName;
                return;
            }

            // Document name.
            PrintDocument.DocumentName = _printSettings.DocumentName;
            if (PrintDocument.DocumentName.Length == 0)
            {
                PrintDocument.DocumentName = DefaultDocumentName;
            }

            // Copies.
            if (_printSettings.CopiesStr.Length > 0)
            {
                // A parsed value below 1 is raised to 1 so at least one copy prints; the result is
                // narrowed to short because PrinterSettings.Copies has that type.
                var copies = StringUtils.StringToInt(_printSettings.CopiesStr);
                if (copies < 1)
                {
                    copies = 1;
                }

                PrintDocument.PrinterSettings.Copies = (short)copies;
            }

            // Colour.
            if (_printSettings.ColorPrint.Length > 0)
            {
                // Any code other than C or M leaves the colour setting as the printer has it.
                if (StringUtils.Equals(_printSettings.ColorPrint, "C"))
                {
                    PrintDocument.DefaultPageSettings.Color = true;
                }
                else if (StringUtils.Equals(_printSettings.ColorPrint, "M"))
                {
                    PrintDocument.DefaultPageSettings.Color = false;
                }
            }

            // Collate.
            if (_printSettings.Collate.Length > 0)
            {
                // Unlike the other options, any non-empty value other than 1 turns collation off
                // instead of being ignored.
                PrintDocument.PrinterSettings.Collate = StringUtils.Equals(_printSettings.Collate, "1");
            }

            // Duplex.
            if (_printSettings.Duplex.Length > 0)
            {
                if (StringUtils.Equals(_printSettings.Duplex, "S"))
                {
                    PrintDocument.PrinterSettings.Duplex = Duplex.Simplex;
                }
                else if (StringUtils.Equals(_printSettings.Duplex, "V"))
                {
                    PrintDocument.PrinterSettings.Duplex = Duplex.Vertical;
                }
                else if (StringUtils.Equals(_printSettings.Duplex, "H"))
                {
                    PrintDocument.PrinterSettings.Duplex = Duplex.Horizontal;
                }
            }

            // Orientation.
            if (_printSettings.Orientation.Length > 0)
            {
                if (StringUtils.Equals(_printSettings.Orientation, "P"))
                {
                    PrintDocument.DefaultPageSettings.Landscape = false;
                }
                else if (StringUtils.Equals(_printSettings.Orientation, "L"))
                {
                    PrintDocument.DefaultPageSettings.Landscape = true;
                }
            }

            // Quality.
            if (_printSettings.Quality.Length > 0)
            {
                // Each quality code picks the first resolution of that kind the printer reports;
                // when there is none, the ?? keeps the current resolution, so an unsupported
                // quality has no effect.
                if (StringUtils.Equals(_printSettings.Quality, "H"))
                {
                    PrintDocument.DefaultPageSettings.PrinterResolution = PrintDocument.
                        PrinterSettings.PrinterResolutions.
                        Cast<PrinterResolution>().
                        FirstOrDefault(pr => pr.Kind == PrinterResolutionKind.High) ?? PrintDocument.DefaultPageSettings.PrinterResolution;
                }
                else if (StringUtils.Equals(_printSettings.Quality, "M"))
                {
                    PrintDocument.DefaultPageSettings.PrinterResolution = PrintDocument.
                        PrinterSettings.PrinterResolutions.
                        Cast<PrinterResolution>().
                        FirstOrDefault(pr => pr.Kind == PrinterResolutionKind.Medium) ?? PrintDocument.DefaultPageSettings.PrinterResolution;
                }
                else if (StringUtils.Equals(_printSettings.Quality, "L"))
                {
                    PrintDocument.DefaultPageSettings.PrinterResolution = PrintDocument.
                        PrinterSettings.PrinterResolutions.
                        Cast<PrinterResolution>().
                        FirstOrDefault(pr => pr.Kind == PrinterResolutionKind.Low) ?? PrintDocument.DefaultPageSettings.PrinterResolution;
                }
                else if (StringUtils.Equals(_printSettings.Quality, "D"))
                {
                    PrintDocument.DefaultPageSettings.PrinterResolution = PrintDocument.
                        PrinterSettings.PrinterResolutions.
                        Cast<PrinterResolution>().
                        FirstOrDefault(pr => pr.Kind == PrinterResolutionKind.Draft) ?? PrintDocument.DefaultPageSettings.PrinterResolution;
                }
            }

            // Paper source.
            if (_printSettings.PaperSourceRawKind.Length > 0)
            {
                // The loop does not stop at a match, so if several sources share the requested
                // RawKind the last one wins; with no match the default source stays.
                var paperSourceEnum = PrintDocument.PrinterSettings.PaperSources.GetEnumerator();
                while (paperSourceEnum.MoveNext())
                {
                    if (paperSourceEnum.Current != null &&
                        ((PaperSource)paperSourceEnum.Current).RawKind == StringUtils.StringToInt(_printSettings.PaperSourceRawKind))
                    {
                        PrintDocument.DefaultPageSettings.PaperSource = (PaperSource)paperSourceEnum.Current;
                    }
                }
            }

            // Paper size.
            if (_printSettings.PaperSizeRawKind.Length > 0)
            {
                // Same matching as for paper sources: the last size with the requested RawKind
                // wins, and with no match the default size stays.
                var paperSizeEnum = PrintDocument.PrinterSettings.PaperSizes.GetEnumerator();
                while (paperSizeEnum.MoveNext())
                {
                    if (paperSizeEnum.Current != null &&
                        ((PaperSize)paperSizeEnum.Current).RawKind == StringUtils.StringToInt(_printSettings.PaperSizeRawKind))
                    {
                        PrintDocument.DefaultPageSettings.PaperSize = (PaperSize)paperSizeEnum.Current;
                    }
                }
            }

            // The typeface is set only here; the escape sequences change style and size but never
            // the font name.
            CurrentFontFlags.FontName = PrintFontName;
            // Only this path reaches Initialized; every earlier return leaves an error state.
            CurrentPrintTaskState = PrintTaskState.Initialized;
        }

        /// <summary>
        /// Builds the size tables from the resolution passed in; the event handler passes points
        /// per inch on both axes, so all values are in points. At 72 per inch: pica 7.2 (10 per
        /// inch), elite 6 (12 per inch), pica condensed about 4.24 (about 17 per inch), elite
        /// condensed 3.6 (20 per inch), line spacing 12 at 6 per inch and 9 at 8 per inch.
        /// </summary>
        private void InitDpiAwareVariables(int dpiX, int dpiY)
        {
            // Colour is reset only here, once per job; ESC @ goes through InitPrintVariables and
            // leaves the colour as it is.
            CurrentFgColor = DefaultFgColor;
            PrinterDpi.X = dpiX;
            PrinterDpi.Y = dpiY;
            // PaperSize gives width and height in hundredths of an inch for the sheet in portrait,
            // so landscape swaps them to put the long side on X.
            if (PrintDocument.DefaultPageSettings.Landscape)
            {
                PrintAreaSize.X = MathUtils.InchesToPixelsFloor(PrintDocument.DefaultPageSettings.PaperSize.Height / 100.0, PrinterDpi.X);
                PrintAreaSize.Y = MathUtils.InchesToPixelsFloor(PrintDocument.DefaultPageSettings.PaperSize.Width / 100.0, PrinterDpi.Y);
            }
            else
            {
                PrintAreaSize.X = MathUtils.InchesToPixelsFloor(PrintDocument.DefaultPageSettings.PaperSize.Width / 100.0, PrinterDpi.X);
                PrintAreaSize.Y = MathUtils.InchesToPixelsFloor(PrintDocument.DefaultPageSettings.PaperSize.Height / 100.0, PrinterDpi.Y);
            }

            _picaCharWidth = (float)(PrinterDpi.X / 10.0);
            _eliteCharWidth = (float)(_picaCharWidth / 1.2);
            _picaCondensedCharWidth = (float)(_picaCharWidth / 1.7);
            _eliteCondensedCharWidth = (float)(_picaCharWidth / 2.0);
            _spacing6 = (float)(PrinterDpi.Y / 6.0);
            _spacing8 = (float)(PrinterDpi.Y / 8.0);
        }

        /// <summary>
        /// Restores the default text state: pica at 6 lines per inch, no sub- or superscript,
        /// regular style, and the cursor at the global shift's left edge, one line spacing below
        /// its top. Used at job start and by ESC @; the font name, user font size and colour are
        /// left as they are.
        /// </summary>
        private void InitPrintVariables()
        {
            CurrentCharSize.X = _picaCharWidth;
            CurrentCharSize.Y = _spacing6;
            CurrentSpacing = _spacing6;
            CurrentCoordinates.X = _globShift.X;
            // FormFeed uses the same starting Y, so every page begins at the same height.
            CurrentCoordinates.Y = _globShift.Y + CurrentSpacing;
            CurrentFontFlags.ExtraWidthScale = 1.0f;
            CurrentFontFlags.Subscript = false;
            CurrentFontFlags.Superscript = false;
            CurrentFontFlags.FontStyle = FontStyle.Regular;
            CurrentFontFlags.ExtraWidthScale = 1.0f;
            CurrentFontFlags.FontStretch = FontStretch.Pica;
            // Example: a 540-point area gives 540 / 7.2 = 75 characters, inside the 73 to 77 band,
            // so the expected width is 540 / 78 ≈ 6.92 and ExtraWidthScale ≈ 0.96; a 612-point
            // area gives 85 and keeps 1. The scale only narrows glyphs in PrintChar; the cursor
            // still advances by CurrentCharSize.X.
            var charsPerLine = MathUtils.IntFloor(PrintAreaSize.X / _picaCharWidth);
            if (charsPerLine < MinCharsPerLine && charsPerLine + 5 >= MinCharsPerLine)
            {
                var expectedCharWidth = (float)(PrintAreaSize.X / (double)MinCharsPerLine);
                var relExpectedCharWidth = expectedCharWidth / _picaCharWidth;
                CurrentFontFlags.ExtraWidthScale = relExpectedCharWidth;
            }

            CurrentFontFlags.FontSpacing = FontSpacing.SixCharsPerInch;
        }

        /// <summary>
        /// Turns CurrentFontFlags into CurrentCharSize and CurrentSpacing; it must run after any
        /// flag change and before the next character is drawn, which the event handler does by
        /// comparing the flags with _lastFontFlags.
        /// </summary>
        private void SetFont()
        {
            // A user size from ESC f takes precedence over every other stretch flag, and its line
            // spacing equals its height.
            if (CurrentFontFlags.FontStretch.HasFlag(FontStretch.User))
            {
                CurrentCharSize.X = CurrentFontFlags.UserFontWidth;
                CurrentCharSize.Y = CurrentFontFlags.UserFontHeight;
                CurrentSpacing = CurrentCharSize.Y;
            }
            else
            {
                // 8 lines per inch only tightens the line pitch; the glyph height stays at the
                // 6-per-inch value, so at 72 per inch a 12-point font is set on 9-point lines.
                if (CurrentFontFlags.FontSpacing == FontSpacing.EightCharsPerInch)
                {
                    CurrentCharSize.Y = _spacing6;
                    CurrentSpacing = _spacing8;
                }
                else
                {
                    CurrentCharSize.Y = _spacing6;
                    CurrentSpacing = _spacing6;
                }

                // The 20-per-inch flag takes precedence over elite and condensed; elite plus
                // condensed also gives the 20-per-inch width, while pica plus condensed gives the
                // 17-per-inch width.
                if (CurrentFontFlags.FontStretch.HasFlag(FontStretch.TwentyCharsPerInch))
                {
                    CurrentCharSize.X = _eliteCondensedCharWidth;
                }
                else if (CurrentFontFlags.FontStretch.HasFlag(FontStretch.Elite))
                {
                    CurrentCharSize.X = CurrentFontFlags.FontStretch.HasFlag(FontStretch.Condensed)
                        ? _eliteCondensedCharWidth
                        : _eliteCharWidth;
                }
                else
                {
                    CurrentCharSize.X = CurrentFontFlags.FontStretch.HasFlag(FontStretch.Condensed)
                        ? _picaCondensedCharWidth
                        : _picaCharWidth;
                }
            }

            // Subscript and Superscript.
            if (CurrentFontFlags.Superscript | CurrentFontFlags.Subscript)
            {
                // Sub- and superscript halve the font size but not the line spacing or cell width,
                // and no vertical offset is applied here or in PrintChar, so such text keeps the
                // top edge of normal text.
                CurrentCharSize.Y /= 2.0f;
            }
        }

        /// <summary>
        ///     Perform printing of ASCII characters (has no effect on semigraphical and graphical characters).
        /// </summary>
        /// <param name="chars">List of characters.</param>
        public void DoPrint(List<char> chars)
        {
            // The list is read across all PrintPage calls, so changing it before Print returns
            // changes what is printed.
            _charsBuffer = chars;

            // Skip the first 3 characters (FontSpacing related ESC-sequences).
            _currentPosition = 3;

            // Initialize printer.
            PrintDocument.PrintPage += PrintPageEventHandler;
            _firstPage = true;

            try
            {
                // Print calls PrintPageEventHandler once per page until it reports no more pages;
                // the first character is read before any end check, so the buffer needs at least
                // four characters. An exception raised while printing, including a parse error in
                // escape arguments, ends the job and is shown with its stack trace.
                PrintDocument.Print();
            }
            catch (Exception ex)
            {
                WindowsFormsUtils.ShowErrorMessageBox(ex.Message + Environment.NewLine + Environment.NewLine +
                                                      ex.StackTrace, Strings.PrintError);
            }
        }

        /// <summary>
        ///     Print chars from _charsBuffer starting from _currentPosition, until ASCII 12 is encountered (form feed).
        /// </summary>
        private void PrintPageEventHandler(object sender, PrintPageEventArgs ev)
        {
            // afterEsc lives only for this call, which is enough because only a processed
            // character can end a page, never an ESC by itself.
            var afterEsc = false;
            if (_firstPage)
            {
                _firstPage = false;
                // The sizes are computed once, on the first PrintPage call, in points (72 per inch).
                // Later pages keep the font state carried over from the previous page.
                InitDpiAwareVariables(PointsPerInch, PointsPerInch);
                InitPrintVariables();
                SetFont();
            }

            // All coordinates in this class are points, so the page unit must be points before
            // anything is drawn; fonts are sized in points too (libgdiplus takes font pixels on a
            // print page for points, so a layout in printer pixels prints only on Windows).
            ev.Graphics.PageUnit = GraphicsUnit.Point;
            // Kept for PrintChar and DrawImage, which draw on it; it belongs to this page only.
            CurrentPageGraphics = ev.Graphics;
            do
            {
                // The code after an ESC is read here on the next pass and handed to DoEsc; escapes
                // with arguments move _currentPosition on from there.
                var ch = _charsBuffer[_currentPosition];

                if (afterEsc)
                {
                    // Escape sequence processing.
                    DoEsc(ch);
                    afterEsc = false;
                }
                else if (ch == 0x1B)
                {
                    // ESC - Escape character.
                    afterEsc = true;
                }
                else
                {
                    // Sizes are recomputed only when a non-escape character arrives and the flags
                    // differ from those saved at the last recompute, so a run of escapes costs one
                    // SetFont, and a spacing change also takes effect for a following LF.
                    if (!_lastFontFlags.Equals(CurrentFontFlags))
                    {
                        _lastFontFlags = CurrentFontFlags;
                        SetFont();
                    }

                    switch (ch)
                    {
                        case '\n': // LF - Line Feed.
                            LineFeed();
                            break;
                        // A vertical tab is handled exactly like a form feed.
                        case '\v':
                        case '\f':
                            FormFeed();
                            break;
                        case '\r': // CR - Carriage Return.
                            CarriageReturn();
                            break;
                        default:
                            // Print a character.
                            if (!char.IsControl(ch))
                            {
                                // Other control characters are dropped without moving the cursor;
                                // printable ones always advance by the cell width, even when
                                // PrintChar did not draw them for being off the page.
                                PrintChar(ch);
                                CurrentCoordinates.X += CurrentCharSize.X;
                            }

                            break;
                    }
                }

                // The end check treats position Count - 1 as the end, so the buffer's last
                // character is never processed; a form feed just before it ends the job without an
                // empty trailing page.
                _currentPosition++;
                if (IsEndOfInput())
                {
                    ev.HasMorePages = false;
                    return;
                }
            } while (!_newPage);

            // Cleared so the next PrintPage call runs its loop until the next form feed.
            _newPage = false;
            ev.HasMorePages = true;
        }

        /// <summary>
        /// Handles the character after ESC: the first switch covers printer-style codes, each of
        /// which only changes flags and returns; anything else reaches the extension switch, and a
        /// code found in neither is consumed and ignored.
        /// </summary>
        private void DoEsc(char ch)
        {
            var charCode = (int)ch;
            switch (charCode)
            {
                // Switches to 8-characters/inch printing mode.
                case 0:
                    CurrentFontFlags.FontSpacing = FontSpacing.EightCharsPerInch;
                    return;

                // Switches to 6-characters/inch printing mode.
                case 2:
                    CurrentFontFlags.FontSpacing = FontSpacing.SixCharsPerInch;
                    return;

                // Turns on condensed printing (without changes in line spacing).
                case 15:
                    // The test is equality, not HasFlag, so only a stretch of exactly Elite stays
                    // elite; every other value, including one carrying the 20-per-inch flag,
                    // becomes plain Condensed.
                    if (CurrentFontFlags.FontStretch == FontStretch.Elite)
                    {
                        CurrentFontFlags.FontStretch = FontStretch.Elite | FontStretch.Condensed;
                    }
                    else
                    {
                        CurrentFontFlags.FontStretch = FontStretch.Condensed;
                    }
                    return;

                // Turns off condensed printing.
                case 16:
                    // Assigning a fresh value also clears the 20-per-inch flag and any user size
                    // mode.
                    CurrentFontFlags.FontStretch = CurrentFontFlags.FontStretch.HasFlag(FontStretch.Elite)
                        ? FontStretch.Elite
                        : FontStretch.Pica;
                    return;

                // Turns on 20 characters/inch printing.
                case 17:
                    CurrentFontFlags.FontStretch |= FontStretch.TwentyCharsPerInch;
                    return;

                // Turns off 20 characters/inch printing.
                case 18:
                    CurrentFontFlags.FontStretch &= ~FontStretch.TwentyCharsPerInch;
                    return;

                // Turns on pica printing (keeps condensed printing).
                case 'P':
                    // Assigning a fresh value clears the 20-per-inch flag and leaves user size
                    // mode.
                    CurrentFontFlags.FontStretch = CurrentFontFlags.FontStretch.HasFlag(FontStretch.Condensed)
                        ? FontStretch.Pica | FontStretch.Condensed
                        : FontStretch.Pica;
                    return;

                // Turns on elite printing (keeps condensed printing).
                case 'M':
                    // Equality again: only a stretch of exactly Condensed becomes condensed elite;
                    // any other value, whatever flags it carries, becomes plain Elite.
                    if (CurrentFontFlags.FontStretch == FontStretch.Condensed)
                    {
                        CurrentFontFlags.FontStretch = FontStretch.Elite | FontStretch.Condensed;
                    }
                    else
                    {
                        CurrentFontFlags.FontStretch = FontStretch.Elite;
                    }
                    return;

                // Cancels the superscript/subscript print.
                case 'T':
                    CurrentFontFlags.Subscript = false;
                    CurrentFontFlags.Superscript = false;
                    return;

                // Prints the character string following it in the subscript mode (1/144-inch LF of 8-line feed.)
                case 'S':
                    CurrentFontFlags.Subscript = true;
                    return;

                // Prints the character string following it in the superscript mode (1/144-inch REV. LF of 8-line feed.)
                case 'R':
                    CurrentFontFlags.Superscript = true;
                    return;

                // Avoids environmental differences and reset all except CurrentFgColor.
                case '@':
                    // Also moves the cursor back to the top of the page, not just the font state.
                    InitPrintVariables();
                    return;

                // Turns off boldface printing.
                case 'F':
                    CurrentFontFlags.FontStyle &= ~FontStyle.Bold;
                    return;

                // Turns on boldface printing.
                case 'E':
                    CurrentFontFlags.FontStyle |= FontStyle.Bold;
                    return;

                // Turns off italic printing.
                case '5':
                    CurrentFontFlags.FontStyle &= ~FontStyle.Italic;
                    return;

                // Turns on italic printing.
                case '4':
                    CurrentFontFlags.FontStyle |= FontStyle.Italic;
                    return;

                // Underlining.
                case ',':
                    CurrentFontFlags.FontStyle |= FontStyle.Underline;
                    return;

                // No-underlining.
                case '-':
                    CurrentFontFlags.FontStyle &= ~FontStyle.Underline;
                    return;

                // Strikethrough.
                case '.':
                    CurrentFontFlags.FontStyle |= FontStyle.Strikeout;
                    return;

                // No-strikethrough.
                case '/':
                    CurrentFontFlags.FontStyle &= ~FontStyle.Strikeout;
                    return;
            }

            // Extensions.
            switch (ch)
            {
                case 'c': // Set foreground color to default.
                    CurrentFgColor = DefaultFgColor;
                    break;

                // Expects nine digits directly after the code, three each for red, green and blue.
                case 'C': // Set foreground color.
                    CurrentFgColor = ParseForegroundColor();
                    break;

                // Draws an embedded image at once; the text cursor does not move.
                case 'O':
                    {
                        ParseImage(out float x, out float y, out float w, out float h, out string base64data);
                        DrawImage(x, y, w, h, Convert.FromBase64String(base64data));
                        break;
                    }

                // The global shift is the origin for CR, LF, form feed, absolute positions and
                // images.
                case 'G':
                    {
                        ParseGlobShift(out float posX, out float posY);
                        SetGlobShift(posX, posY);
                        break;
                    }

                case 'H':
                    {
                        ParseTextPositionTopEdge(out float posX, out float posY);
                        SetTextPosition(posX, posY);
                        break;
                    }

                case 'I':
                    {
                        ParseTextPositionBaseline(out float posX, out float posY);
                        SetTextPosition(posX, posY);
                        break;
                    }

                case 'f':
                    {
                        ParseUserFontSize(out float fontWidth, out float fontHeight);
                        SetUserFontSize(fontWidth, fontHeight);
                        break;
                    }
            }
        }

        /// <summary>
        ///     Core printing (actual drawing) routine.
        /// </summary>
        /// <param name="character">Character to print.</param>
        private void PrintChar(char character)
        {
            // Characters past the right or bottom edge are not drawn; the caller still advances X,
            // so the rest of that line is skipped too until CR or LF.
            if (CurrentCoordinates.X > PrintAreaSize.X ||
                CurrentCoordinates.Y > PrintAreaSize.Y)
            {
                return;
            }

            // Semigraphical characters always use the regular style, whatever bold, italic,
            // underline or strikeout flags are set.
            var charFontStyle = EncodingUtils.IsSemiGraphical(character) ? FontStyle.Regular : CurrentFontFlags.FontStyle;
            var stringFormat = StringFormat.GenericTypographic;
            // CurrentCharSize.Y is the em size in points, matching the page unit set by the event
            // handler.
            using (var font = new Font(CurrentFontFlags.FontName, CurrentCharSize.Y, charFontStyle, GraphicsUnit.Point))
            {
                // The width of a reference character, measured with the typographic format so no
                // padding is added, is the font's natural cell width used to stretch glyphs to the
                // target width.
                var charSize = CurrentPageGraphics.MeasureString(Strings.MeasuredCharacter, font, int.MaxValue, stringFormat);
                // Saving before the translate and scale and restoring after drawing keeps those
                // transforms from reaching later characters and images.
                var savedGStateCell = CurrentPageGraphics.Save();
                CurrentPageGraphics.TranslateTransform(CurrentCoordinates.X, CurrentCoordinates.Y);
                // Plain pica at scale 1 draws the font at its natural width; otherwise X is scaled
                // by target width over natural width, e.g. a 7.2-point reference character in a
                // 6-point elite cell gives 6 / 7.2 ≈ 0.83.
                if (CurrentFontFlags.FontStretch != FontStretch.Pica ||
                    CurrentFontFlags.ExtraWidthScale != 1.0f)
                {
                    CurrentPageGraphics.ScaleTransform(CurrentCharSize.X / charSize.Width *
                                                       CurrentFontFlags.ExtraWidthScale, 1.0f);
                }

                using (var brush = new SolidBrush(CurrentFgColor))
                {
                    // Drawing at the origin works because the translation has already moved the
                    // origin to the cursor.
                    CurrentPageGraphics.DrawString(character.ToString(), font, brush, Point.Empty, stringFormat);
                    CurrentPageGraphics.Restore(savedGStateCell);
                }
            }
        }

        private void CarriageReturn()
        {
            // Returns to the left edge of the global shift, not to zero.
            CurrentCoordinates.X = _globShift.X;
        }

        /// <summary>
        /// A line feed also returns the carriage; if the next line's cell would pass the bottom of
        /// the print area, it turns into a form feed and the page ends.
        /// </summary>
        private void LineFeed()
        {
            CurrentCoordinates.X = _globShift.X;
            CurrentCoordinates.Y += CurrentSpacing;
            if (CurrentCoordinates.Y + CurrentCharSize.Y > PrintAreaSize.Y)
            {
                FormFeed();
            }
        }

        /// <summary>
        /// Puts the cursor where InitPrintVariables does and marks the page as finished; the
        /// handler ends the page after the current character.
        /// </summary>
        private void FormFeed()
        {
            CurrentCoordinates.X = _globShift.X;
            CurrentCoordinates.Y = _globShift.Y + CurrentSpacing;
            _newPage = true;
        }

        private bool IsEndOfInput()
        {
            return _currentPosition >= _charsBuffer.Count - 1;
        }

        /// <summary>
        /// Reads the nine characters after the code as RRRGGGBBB, e.g. 255000128 gives red 255,
        /// green 0, blue 128, and leaves the position on the last digit. When fewer than nine
        /// remain, the position jumps to the end so printing stops, and an empty Color is returned.
        /// </summary>
        private Color ParseForegroundColor()
        {
            if (((_charsBuffer.Count - 1) - _currentPosition) < 9)
            {
                _currentPosition = _charsBuffer.Count - 1;
                return new Color();
            }

            var digits = string.Join("", _charsBuffer.GetRange(_currentPosition + 1, 9));
            _currentPosition += 9;
            var red = StringUtils.StringToInt(digits.Substring(0, 3));
            var green = StringUtils.StringToInt(digits.Substring(3, 3));
            var blue = StringUtils.StringToInt(digits.Substring(6, 3));
            return Color.FromArgb(red, green, blue);
        }

        /// <summary>
        /// Arguments are six '#'-terminated fields: the first is skipped, then x, y, width or the
        /// word DPI, height, and the byte count; the base64 text follows the last '#' with no
        /// separator. In DPI mode the height field holds the image's own resolution, and width is
        /// set to -1 to tell DrawImage.
        /// </summary>
        private void ParseImage(out float x, out float y, out float w, out float h, out string base64data)
        {
            var parameters = ReadParametersFromNextPosition(6);
            x = float.Parse(parameters[1], System.Globalization.CultureInfo.InvariantCulture);
            y = float.Parse(parameters[2], System.Globalization.CultureInfo.InvariantCulture);
            if (parameters[3].ToUpperInvariant() == "DPI")
            {
                w = -1;
            }
            else
            {
                w = float.Parse(parameters[3], System.Globalization.CultureInfo.InvariantCulture);
            }

            h = float.Parse(parameters[4], System.Globalization.CultureInfo.InvariantCulture);
            var size = StringUtils.StringToInt(parameters[5]);
            if (size <= 0)
            {
                // With no bytes announced nothing more is read, and the empty string goes on to
                // DrawImage.
                base64data = "";
                return;
            }

            // Padded base64 takes 4 characters per 3 bytes, rounded up: 10 bytes gives 3 × 4 = 12
            // plus 4 for the leftover byte, so 16 characters are read.
            var length = (size / 3) * 4;
            if (size % 3 > 0)
            {
                length += 4;
            }

            // Leaves the position on the last base64 character, so the handler's increment lands
            // on the first character after the image.
            base64data = string.Join("", _charsBuffer.GetRange(_currentPosition + 1, length));
            _currentPosition += length;
        }

        /// <summary>
        /// Places the image relative to the global shift only, independent of the text cursor; its
        /// position and any explicit size are scaled by MathUtils.DpiToDpcm of the printer
        /// resolution.
        /// </summary>
        private void DrawImage(float x, float y, float w, float h, byte[] bytes)
        {
            int width = 0, height = 0;
            using (var ms = new MemoryStream())
            {
                ms.Write(bytes, 0, bytes.Length);
                ms.Position = 0;
                using (var img = Image.FromStream(ms) as Bitmap)
                {
                    // A decoded image that is not a Bitmap is skipped without drawing anything.
                    if (img == null)
                    {
                        return;
                    }

                    var dipX = MathUtils.IntFloor(_globShift.X + MathUtils.DpiToDpcm(PrinterDpi.X) * x);
                    var dipY = MathUtils.IntFloor(_globShift.Y + MathUtils.DpiToDpcm(PrinterDpi.Y) * y);
                    // DPI mode: size = pixels × printer resolution / image resolution, so a
                    // 300-pixel-wide image at 300 with 72 points per inch prints 72 points wide,
                    // one inch.
                    if (w < 0)
                    {
                        width = MathUtils.IntFloor(img.Width * PrinterDpi.X / h);
                        height = MathUtils.IntFloor(img.Height * PrinterDpi.Y / h);
                    }
                    else
                    {
                        width = MathUtils.IntFloor(MathUtils.DpiToDpcm(PrinterDpi.X) * w);
                        height = MathUtils.IntFloor(MathUtils.DpiToDpcm(PrinterDpi.Y) * h);
                    }

                    // Drawing onto a white 24-bit bitmap first turns any transparent areas white
                    // before the image reaches the page.
                    using (var paddedBitmap = new Bitmap(img.Width, img.Height, System.Drawing.Imaging.PixelFormat.Format24bppRgb))
                    using (var paddedBitmapGfx = Graphics.FromImage(paddedBitmap))
                    {
                        paddedBitmapGfx.Clear(Color.White);
                        paddedBitmapGfx.CompositingMode = CompositingMode.SourceOver;
                        paddedBitmapGfx.DrawImage(img, new Rectangle(0, 0, img.Width, img.Height));
                        CurrentPageGraphics.DrawImage(paddedBitmap, new Rectangle(dipX, dipY, width, height));
                    }
                }
            }
        }

        /// <summary>
        /// Reads two '#'-terminated fields and scales both by MathUtils.DpiToDpcm of the printer
        /// resolution; an empty field is passed to float.Parse, which throws.
        /// </summary>
        private void ParseGlobShift(out float globX, out float globY)
        {
            var parameters = ReadParametersFromNextPosition(2);
            globX = float.Parse(parameters[0], System.Globalization.CultureInfo.InvariantCulture) * MathUtils.DpiToDpcm(PrinterDpi.X);
            globY = float.Parse(parameters[1], System.Globalization.CultureInfo.InvariantCulture) * MathUtils.DpiToDpcm(PrinterDpi.Y);
        }

        /// <summary>
        /// Moves the cursor by the change in shift so it keeps its place relative to the origin:
        /// with an old shift of 10, a new one of 30 and X at 50, X becomes 70.
        /// </summary>
        private void SetGlobShift(float globX, float globY)
        {
            CurrentCoordinates.X = CurrentCoordinates.X - _globShift.X + globX;
            CurrentCoordinates.Y = CurrentCoordinates.Y - _globShift.Y + globY;
            _globShift.X = globX;
            _globShift.Y = globY;
        }

        /// <summary>
        /// Works like the top-edge variant, but when Y has no relative offset (an absolute or empty
        /// Y, or +0) it raises the cursor by 0.8 of the current character height so the given Y
        /// becomes the baseline; a 12-point height raises it by 9.6.
        /// </summary>
        private void ParseTextPositionBaseline(out float posX, out float posY)
        {
            var prevPosX = CurrentCoordinates.X;
            var prevPosY = CurrentCoordinates.Y;
            var parameters = ReadParametersFromNextPosition(2);
            PositionTextVal(parameters[0], MathUtils.DpiToDpcm(PrinterDpi.X), ref prevPosX, out float relPosX, _globShift.X);
            PositionTextVal(parameters[1], MathUtils.DpiToDpcm(PrinterDpi.Y), ref prevPosY, out float relPosY, _globShift.Y);
            if (relPosY == 0)
            {
                prevPosY -= TopEdgeToBaseLineShift(CurrentCharSize.Y);
            }

            posX = prevPosX + relPosX;
            posY = prevPosY + relPosY;
        }

        private void ParseTextPositionTopEdge(out float posX, out float posY)
        {
            var prevPosX = CurrentCoordinates.X;
            var prevPosY = CurrentCoordinates.Y;
            var parameters = ReadParametersFromNextPosition(2);
            PositionTextVal(parameters[0], MathUtils.DpiToDpcm(PrinterDpi.X), ref prevPosX, out float relPosX, _globShift.X);
            PositionTextVal(parameters[1], MathUtils.DpiToDpcm(PrinterDpi.Y), ref prevPosY, out float relPosY, _globShift.Y);
            posX = prevPosX + relPosX;
            posY = prevPosY + relPosY;
        }

        /// <summary>
        /// Applies one coordinate argument: empty leaves it unchanged, a leading + or - gives an
        /// offset in relV, and anything else replaces absV with an absolute value measured from the
        /// global shift. Numbers are scaled by ratio and parsed with the invariant culture, so the
        /// decimal separator is a dot.
        /// </summary>
        private static void PositionTextVal(string s, float ratio, ref float absV, out float relV, float globV)
        {
            relV = 0.0f;
            if (s.Length == 0)
            {
                return;
            }

            switch (s.Substring(0, 1))
            {
                case "+":
                    relV = ratio * float.Parse(s.Substring(1), System.Globalization.CultureInfo.InvariantCulture);
                    break;
                case "-":
                    relV = ratio * -float.Parse(s.Substring(1), System.Globalization.CultureInfo.InvariantCulture);
                    break;
                default:
                    absV = globV + ratio * float.Parse(s, System.Globalization.CultureInfo.InvariantCulture);
                    break;
            }
        }

        private void SetTextPosition(float posX, float posY)
        {
            CurrentCoordinates.X = posX;
            CurrentCoordinates.Y = posY;
        }

        /// <summary>
        /// An empty field keeps the current cell width or height, so ESC f can change one dimension
        /// only; given values are scaled the same way as positions.
        /// </summary>
        private void ParseUserFontSize(out float fontWidth, out float fontHeight)
        {
            var parameters = ReadParametersFromNextPosition(2);
            if (parameters[0].Length == 0)
            {
                fontWidth = CurrentCharSize.X;
            }
            else
            {
                fontWidth = float.Parse(parameters[0], System.Globalization.CultureInfo.InvariantCulture) * MathUtils.DpiToDpcm(PrinterDpi.X);
            }

            if (parameters[1].Length == 0)
            {
                fontHeight = CurrentCharSize.Y;
            }
            else { fontHeight = float.Parse(parameters[1], System.Globalization.CultureInfo.InvariantCulture) * MathUtils.DpiToDpcm(PrinterDpi.Y); }
        }

        /// <summary>
        /// Switching to User makes SetFont use these sizes with line spacing equal to the height;
        /// escapes that assign a whole new stretch (P, M, 15, 16) leave user mode, while 17 only
        /// adds a flag that SetFont ignores in this mode.
        /// </summary>
        private void SetUserFontSize(float fontWidth, float fontHeight)
        {
            CurrentFontFlags.UserFontWidth = fontWidth;
            CurrentFontFlags.UserFontHeight = fontHeight;
            CurrentFontFlags.FontStretch = FontStretch.User;
            CurrentFontFlags.FontSpacing = FontSpacing.SixCharsPerInch;
        }

        /// <summary>
        /// Scans forward until the requested number of '#' characters has been seen, leaves the
        /// position on the last one, and returns the text in between split on '#'. Example: for
        /// 1.5#2# with two parameters the result is 1.5 and 2; empty fields come back as empty
        /// strings, and running past the buffer's end throws.
        /// </summary>
        private List<string> ReadParametersFromNextPosition(int numberOfParameters)
        {
            var start = _currentPosition + 1;
            var c = 0;
            while (c < numberOfParameters)
            {
                _currentPosition++;
                if (_currentPosition > _charsBuffer.Count - 1)
                {
                    throw new Exception(Strings.PositionOverflow);
                }

                if (_charsBuffer[_currentPosition] == '#')
                {
                    c++;
                }
            }

            var parameters = _charsBuffer.GetRange(start, _currentPosition - start);
            return string.Join("", parameters).Split('#').ToList();
        }

        /// <summary>
        ///     Get upper edge to baseline distance (in dots).
        /// </summary>
        /// <param name="charHeight">Character height (in dots).</param>
        /// <returns>Vertical distance (in dots).</returns>
        private static float TopEdgeToBaseLineShift(float charHeight)
        {
            // A fixed ratio rather than a font metric, so every font and size gets the same
            // proportion.
            return (float)(charHeight * 0.8);
        }
    }
}
