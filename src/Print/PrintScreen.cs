/*
 * Prints a snapshot of terminal cells onto a single page, one character per cell, through the
 * System.Drawing printing pipeline. Init must run first: it creates the PrintDocument only when a
 * printer is installed, and DoPrintScreen depends on that document. When the page is requested,
 * the handler sizes everything in points, narrows the character width if a row would not fit, and
 * draws each cell at running coordinates, wrapping after every _columns cells. Printing errors are
 * shown in a message box rather than thrown.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;

using Evdenia.Properties;
using Evdenia.Utils;

using static Evdenia.Utils.WindowsFormsUtils;
using static Evdenia.Properties.Strings;

namespace Evdenia.Print
{
    /// <summary>
    /// Handling prints without the usage of printer language.
    /// </summary>
    class PrintScreen : PrintBase
    {
        private readonly int _columns;
        private readonly Terminal.OutputCell[] _terminalCells;

        private float _picaCharWidth;
        private float _lineSpacing;

        public PrintScreen(int columns, Terminal.OutputCell[] terminalCells)
        {
            this._columns = columns;
            this._terminalCells = terminalCells;
        }

        public virtual void Init()
        {
            // With no printer installed, PrintDocument stays null, so DoPrintScreen must not be
            // called in this state.
            if (PrinterSettings.InstalledPrinters.Count == 0)
            {
                CurrentPrintTaskState = PrintTaskState.NoPrinterAvailable;
                return;
            }

            PrinterSettings printerSettings = new PrinterSettings();
            PrintDocument = new PrintDocument { PrinterSettings = printerSettings };

            CurrentPrintTaskState = PrintTaskState.Initialized;
        }

        private void InitDpiAwareVariables(int dpiX, int dpiY)
        {
            CurrentFgColor = DefaultFgColor;
            PrinterDpi.X = dpiX;
            PrinterDpi.Y = dpiY;
            // The page is drawn from the corner of the printable area, so that area is what fits; a
            // printer that reports none (as under Mono) gives the whole paper.
            var printableArea = PrintDocument.DefaultPageSettings.PrintableArea;
            var paperSize = PrintDocument.DefaultPageSettings.PaperSize;
            var areaSize = printableArea.IsEmpty ? new SizeF(paperSize.Width, paperSize.Height) : printableArea.Size;
            if (PrintDocument.DefaultPageSettings.Landscape)
            {
                // The area is in hundredths of an inch, and landscape swaps width and height. For
                // example, 850 at 600 dpi gives 8.5 in, which is 5100 px.
                PrintAreaSize.X = MathUtils.InchesToPixelsFloor(areaSize.Height / 100.0, PrinterDpi.X);
                PrintAreaSize.Y = MathUtils.InchesToPixelsFloor(areaSize.Width / 100.0, PrinterDpi.Y);
            }
            else
            {
                PrintAreaSize.X = MathUtils.InchesToPixelsFloor(areaSize.Width / 100.0, PrinterDpi.X);
                PrintAreaSize.Y = MathUtils.InchesToPixelsFloor(areaSize.Height / 100.0, PrinterDpi.Y);
            }
            // Pica is ten characters per inch and lines are six per inch; at 72 points per inch
            // this gives 7.2-point characters and 12-point lines.
            _picaCharWidth = (float)(PrinterDpi.X / 10.0);
            _lineSpacing = (float)(PrinterDpi.Y / 6.0);
        }

        private void InitPrintVariables()
        {
            CurrentCharSize.X = _picaCharWidth;
            CurrentCharSize.Y = _lineSpacing;
            CurrentSpacing = _lineSpacing;
            CurrentCoordinates.X = 0;
            // The first row starts one line spacing below the top of the printable area.
            CurrentCoordinates.Y = CurrentSpacing;
            // For example, 132 columns at 7.2 points needs 950.4 points; an area 576 points wide
            // then gets a width of floor(576 / 132) = 4 points, and the User stretch turns on
            // horizontal scaling in the page handler.
            if (_picaCharWidth * _columns > PrintAreaSize.X)
            {
                CurrentFontFlags.FontStretch = FontStretch.User;
                CurrentCharSize.X = MathUtils.IntFloor(PrintAreaSize.X / (double)_columns);
            }
        }

        public void DoPrintScreen()
        {
            // Print raises PrintPage, and that handler does all of the drawing.
            PrintDocument.PrintPage += PrintScreenEventHandler;
            try
            {
                PrintDocument.Print();
            }
            catch (Exception ex)
            {
                ShowErrorMessageBox(ex.Message + Environment.NewLine + Environment.NewLine + ex.StackTrace, Strings.PrintError);
            }
        }

        private void PrintScreenEventHandler(object sender, PrintPageEventArgs ev)
        {
            // Sizes are in points (72 per inch); see PrintWin.PrintPageEventHandler.
            InitDpiAwareVariables(PointsPerInch, PointsPerInch);
            InitPrintVariables();

            ev.Graphics.PageUnit = GraphicsUnit.Point;
            CurrentPageGraphics = ev.Graphics;
            for (int i = 0; i < _terminalCells.Length; ++i)
            {
                Terminal.OutputCell cell = _terminalCells[i];
                using StringFormat stFormat = StringFormat.GenericTypographic;
                // The font's em size is the line height, and the width is adjusted afterwards by
                // scaling.
                using var font = new Font(PrintFontName, CurrentCharSize.Y, cell.FontStyle, GraphicsUnit.Point);
                var drawnCharPiece = CurrentPageGraphics.MeasureString(MeasuredCharacter, font, int.MaxValue, stFormat);
                // Saving and restoring the graphics state keeps each cell's translation and
                // scaling from carrying over to the next cell.
                var origin = CurrentPageGraphics.Save();
                CurrentPageGraphics.TranslateTransform(CurrentCoordinates.X, CurrentCoordinates.Y);
                if (CurrentFontFlags.FontStretch != FontStretch.Pica)
                {
                    // Scales the measured glyph width to the target width; a 7.2-point glyph with
                    // a 4-point target gives a factor of about 0.56.
                    CurrentPageGraphics.ScaleTransform(CurrentCharSize.X / drawnCharPiece.Width, 1.0f);
                }

                using var sb = new SolidBrush(CurrentFgColor);
                CurrentPageGraphics.DrawString("" + cell.Character, font, sb, Point.Empty, stFormat);

                CurrentPageGraphics.Restore(origin);

                // After the last cell of a row, i + 1 is a multiple of _columns, so X returns to
                // zero and Y moves down one line.
                if ((i + 1) % _columns == 0)
                {
                    CurrentCoordinates.X = 0;
                    CurrentCoordinates.Y += CurrentSpacing;
                }
                else
                {
                    CurrentCoordinates.X += CurrentCharSize.X;
                }
            }
        }
    }
}
