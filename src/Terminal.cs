/*
 * Emulates a character-cell terminal screen on a WinForms PictureBox. The screen is a flat
 * row-major array of cells, each holding a character, two colours and a font style, with index y *
 * _columns + x. Cursor, current attributes and scroll region decide where text and blanks land.
 * Each edit operation (cursor moves, erase, insert or delete lines and characters, boxes,
 * attribute codes, mode switches, screen save and restore) changes the array and invalidates the
 * pixel rectangle it touched. The paint handler maps the clip rectangle back to cells and draws
 * background runs, then each glyph stretched to its cell, then the cursor. Mouse handlers turn
 * pixels into 1-based cells, suppress repeated events, decide whether an event should be reported,
 * and otherwise drive a rectangular selection that GetAndClearSelection copies out as text.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Evdenia.Communication;
using Evdenia.Print;
using Evdenia.Properties;
using Evdenia.Utils;

namespace Evdenia
{
    /// <summary>
    /// Every member assumes _terminalCells holds _columns * _lines cells and that the two offset
    /// arrays hold one more entry than columns or lines, so any change of grid size must replace
    /// all three together. Public coordinates taken from callers are usually 1-based and are turned
    /// into clamped 0-based values before use.
    /// </summary>
    internal class Terminal
    {
        /// <summary>
        /// Grid size set by Reset; the "?3" reset paths also return to this column count.
        /// </summary>
        public const int DefaultColumns = 80;
        public const int DefaultLines = 25;
        
        /// <summary>
        /// Lower clamp for ChangeColumnsLinesResolution; together with MinLines it keeps the
        /// divisions in UpdateCellsOffsets away from zero.
        /// </summary>
        public const int MinColumns = 10;
        public const int MinLines = 5;
        
        /// <summary>
        /// Upper clamp for ChangeColumnsLinesResolution, which bounds the cell array at 999 * 999
        /// entries.
        /// </summary>
        private const int MaxColumns = 999;
        private const int MaxLines = 999;

        // One character a call: libgdiplus advances the glyphs of a longer string by the vertical
        // scale, so whenever the cell's aspect differs from the font's they leave their cells.
        private const int MaxCharsPerDrawString = 1;
        /// <summary>
        /// Cap on the saved-screen stack: SaveScreen ignores a save once this many snapshots are
        /// held, and a later restore then pops an older snapshot.
        /// </summary>
        private const int MaxSavedScreens = 100;

        /// <summary>
        /// Current attributes: Output stamps them on every cell it writes, and insert, delete and
        /// scroll operations use the two colours for the blank cells they create.
        /// </summary>
        private Color _colorBackground;
        private Color _colorForeground;

        /// <summary>
        /// Width of the grid in cells; with _lines it fixes the row stride of _terminalCells and
        /// the valid range that ValidateX enforces.
        /// </summary>
        private int _columns;

        /// <summary>
        /// Pixel x of each column's left edge, with the final entry as the right edge of the last
        /// column. For example, a width of 805 over 80 columns gives a step of 10, so the entries
        /// are 0, 10, ..., 800.
        /// </summary>
        private int[] _columnsOffsets;

        /// <summary>
        /// Fractions of the cell height and width the cursor bar covers, set by SetCursorType and
        /// applied in DrawCursor.
        /// </summary>
        private float _cursorHeight;
        private float _cursorWidth;

        /// <summary>
        /// 0-based cursor cell. After SaveChar writes into the last column, X equals _columns until
        /// the next character triggers the wrap, which is why painting and FlipCursor test or clamp
        /// it.
        /// </summary>
        private int _cursorPositionX;
        private int _cursorPositionY;
        /// <summary>
        /// Blink phase: FlipCursor toggles it, and DrawCursor paints nothing while it is false.
        /// </summary>
        private bool _cursorVisible;

        /// <summary>
        /// When true, FitToTerminalResolution wraps output to the next line; when false it pins the
        /// cursor at the right edge.
        /// </summary>
        private bool _autoWrap;
        /// <summary>
        /// When true, SaveChar shifts the rest of the line right before writing each character.
        /// </summary>
        private bool _insertMode;

        private FontStyle _fontStyle;

        /// <summary>
        /// Last mouse event, used to drop repeats: same cell, same button and same kind. The kind
        /// is stored in _lastEventId as 1 for down, 2 for move and 3 for up.
        /// </summary>
        private GeneralUtils.MouseButtons _lastEventButton;

        private int _lastEventId;

        private int _lastEventX;
        private int _lastEventY;

        /// <summary>
        /// Pixel height of one line, from the integer division in UpdateCellsOffsets; it is also
        /// the step between entries of _linesOffsets.
        /// </summary>
        private int _lineHeightBase;
        private int[] _linesOffsets;

        private int _lines;

        /// <summary>
        /// Slot written by SaveCursorPosition without attributes; it is independent of
        /// _savedCursorCharacterAttributes.
        /// </summary>
        private int _savedCursorPosX;
        private int _savedCursorPosY;

        /// <summary>
        /// Separate slot for SaveCursorPosition(true), which stores colours, style and position
        /// together.
        /// </summary>
        private CursorCharacterAttributesState _savedCursorCharacterAttributes;

        /// <summary>
        /// Inclusive 0-based top and bottom rows of the scroll region. DeleteLine, InsertLine and
        /// DeleteChar act only when the cursor row lies inside it.
        /// </summary>
        private int _scrollT;
        private int _scrollB;

        /// <summary>
        /// Selection anchor and moving end in 0-based cells, with -1 meaning no selection has been
        /// started. The end may lie left of or above the anchor until MouseSelCoords orders them.
        /// </summary>
        private int _selectStartX;
        private int _selectStartY;
        private int _selectEndX;
        private int _selectEndY;

        // Tady je vlastní obsah terminálu
        private OutputCell[] _terminalCells;

        private const bool UnifiedDimensions = true;

        /// <summary>
        /// Drawing surface. Every edit invalidates part of it, and its paint event is expected to
        /// call PaintTerminal.
        /// </summary>
        private readonly PictureBox _pictureBoxTerminal;

        /// <summary>
        /// Saved screens, restored last-in first-out.
        /// </summary>
        private readonly Stack<ScreenCopy> _savedScreens = new Stack<ScreenCopy>();

        /// <summary>
        /// Allowed drop rectangles in cell coordinates, one list per drop type. Null means no list
        /// has been set for that type.
        /// </summary>
        private List<Rectangle> _dropAreasTxt;
        private List<Rectangle> _dropAreasFile;

        public bool CursorOn { get; set; }
        /// <summary>
        /// Mouse reporting switches. The extended mode also makes Down, Up and Moving return true
        /// for reportable events, and it stops a drag from extending the selection.
        /// </summary>
        public bool SendEvents { get; set; }
        public bool SendEventsExt { get; set; }
        /// <summary>
        /// Becomes true once a left-button drag leaves the anchor cell; from then on painting
        /// inverts the colours of selected cells.
        /// </summary>
        public bool VisualSelection { get; private set; }
        public MainWindow MainWindow { get; }

        /// <summary>
        /// Reset reaches MainWindow through SetCursorTimer and FillScreenDefault, so the window
        /// must already be usable when the terminal is constructed.
        /// </summary>
        public Terminal(MainWindow mainWindow, PictureBox pictureBoxTerminal)
        {
            MainWindow = mainWindow;
            _pictureBoxTerminal = pictureBoxTerminal;
            Reset();
        }

        /// <summary>
        /// Order matters here. ChangeColumnsLinesResolution sizes the grid and replaces the offset
        /// arrays with zeroed ones, UpdateCellsOffsets then fills them from the current client
        /// size, and ResetScreen finally allocates fresh blank cells.
        /// </summary>
        public void Reset()
        {
            // Dropping the snapshots means a restore after a reset finds nothing to pop.
            _savedScreens.Clear();

            CursorOn = false;
            // Stops blinking; if the cursor was shown, it is flipped off and its cell repainted.
            SetCursorTimer(false);

            _columns = DefaultColumns;
            _lines = DefaultLines;

            _columnsOffsets = new int[_columns + 1];
            _linesOffsets = new int[_lines + 1];

            ChangeColumnsLinesResolution(_columns, _lines, 0);
            // Without this call every offset stays zero, so painting and invalidation would map
            // every pixel to cell 0.
            UpdateCellsOffsets(_pictureBoxTerminal.ClientRectangle.Width, _pictureBoxTerminal.ClientRectangle.Height, out _, out _, out _, out _);

            SetTerminalPaintDefaults();
            MouseSelInit();
            _scrollT = 0;
            _scrollB = _lines - 1;

            // _insertMode and SendEventsExt keep whatever values they had before the reset.
            _autoWrap = true;
            SendEvents = false;

            ResetScreen();
        }

        /// <summary>
        /// Replaces the cell array with blank cells in the configured default colours and repaints
        /// everything. Cursor, attributes and scroll region are left as they are.
        /// </summary>
        public void ResetScreen()
        {
            _terminalCells = new OutputCell[_columns * _lines];
            FillScreenDefault();
        }

        /// <summary>
        /// SetTerminalPaintDefaults runs after the message so that the message's blue background
        /// and bold style do not carry over to later output, and so that the cursor returns to the
        /// top-left corner.
        /// </summary>
        public void ToDisconnected()
        {
            Reset();
            WriteNotConnectedMessage();
            SetTerminalPaintDefaults();
            _pictureBoxTerminal.Invalidate();
        }

        /// <summary>
        /// Draws a framed, filled box and writes two lines of text inside it. DrawBox(29, 10, 21,
        /// 4, 2) covers 0-based columns 28..48 and rows 9..12, so both SetCursorPosition calls land
        /// on interior column 29 of rows 10 and 11.
        /// </summary>
        private void WriteNotConnectedMessage()
        {
            // Not connected box
            _colorBackground = Color.FromArgb(0, 0, 192);
            _colorForeground = Color.White;
            _fontStyle = FontStyle.Bold;
            DrawBox(29, 10, 21, 4, 2);
            SetCursorPosition(11, 30);
            // Not connected to processing server
            foreach (var ch in "   Není navázáno")
            {
                SaveChar(ch);
            }
            CarriageReturn();
            LineFeed();

            SetCursorPosition(12, 30);
            // Not connected error text line 1
            foreach (var ch in "spojení se serverem")
            {
                // The second text is 19 characters long and fills interior columns 29..47 exactly.
                SaveChar(ch);
            }
        }

        /// <summary>
        /// Every cell gets the same integer pixel size, so cell edges fall on whole pixels. The
        /// leftover pixels are split evenly on both sides and reported through left and top; the
        /// offsets themselves always start at 0. Example: 1000 by 610 pixels for 80 by 25 cells
        /// gives 12 by 24 pixel cells, realWidth 960, left 20, realHeight 600 and top 5.
        /// </summary>
        public void UpdateCellsOffsets(int width, int height, out int left, out int top, out int realWidth, out int realHeight)
        {
            left = 0;
            top = 0;
            realWidth = width;
            realHeight = height;

            // Without a window the out values just echo the input size, and the offset arrays keep
            // their previous contents.
            if (MainWindow == null)
            {
                return;
            }

            // If the width is smaller than the column count this step is 0, so every column offset
            // collapses to 0 and nothing gets a visible width.
            var wMod = width/_columns;

            for (var i = 0; i <= _columns; i++)
            {
                _columnsOffsets[i] = wMod*i;
            }

            realWidth = _columnsOffsets[_columns];

            left = (width - realWidth) / 2;


            _lineHeightBase = height/_lines;

            for (var i = 0; i <= _lines; i++)
            {
                _linesOffsets[i] = _lineHeightBase*i;
            }

            realHeight = _linesOffsets[_lines];

            top = (height - realHeight) / 2;
        }


        /// <summary>
        /// Snapshot written by SaveCursorPosition(true) and read back by
        /// RestoreCursorPosition(true).
        /// </summary>
        private struct CursorCharacterAttributesState
        {
            public Color ColorBackground { get; set; }
            public Color ColorForeground { get; set; }
            public FontStyle FontStyle { get; set; }
            public int CursorPositionX { get; set; }
            public int CursorPositionY { get; set; }
        }


        /// <summary>
        /// Clamps a 0-based column into 0.._columns - 1. With 80 columns, -3 becomes 0 and 85
        /// becomes 79.
        /// </summary>
        private int ValidateX(int par)
        {
            if (par < 0)
            {
                return 0;
            }

            if (par >= _columns)
            {
                return _columns - 1;
            }

            return par;
        }


        /// <summary>
        /// Clamps a 0-based row into 0.._lines - 1, in the same way as ValidateX.
        /// </summary>
        private int ValidateY(int par)
        {
            if (par < 0)
            {
                return 0;
            }

            if (par >= _lines)
            {
                return _lines - 1;
            }

            return par;
        }


        /// <summary>
        /// Moves one column left without erasing anything; at column 0 the cursor stays put rather
        /// than moving to the previous line.
        /// </summary>
        public void BkSpc()
        {
            _cursorPositionX = ValidateX(_cursorPositionX - 1);
        }


        /// <summary>
        /// Each flag uses its own slot, so the restore has to pass the same flag as the save.
        /// Saving with attributes leaves the plain position slot untouched, and the reverse is also
        /// true.
        /// </summary>
        public void SaveCursorPosition(bool includeCharacterAttributes = false)
        {
            if (includeCharacterAttributes)
            {
                _savedCursorCharacterAttributes.ColorBackground = _colorBackground;
                _savedCursorCharacterAttributes.ColorForeground = _colorForeground;
                _savedCursorCharacterAttributes.FontStyle = _fontStyle;
                _savedCursorCharacterAttributes.CursorPositionX = _cursorPositionX;
                _savedCursorCharacterAttributes.CursorPositionY = _cursorPositionY;
                return;
            }
            _savedCursorPosX = _cursorPositionX;
            _savedCursorPosY = _cursorPositionY;
        }


        /// <summary>
        /// Positions are clamped because the grid may have shrunk since the save.
        /// </summary>
        public void RestoreCursorPosition(bool includeCharacterAttributes = false)
        {
            if (includeCharacterAttributes)
            {
                _colorBackground = _savedCursorCharacterAttributes.ColorBackground;
                _colorForeground = _savedCursorCharacterAttributes.ColorForeground;
                _fontStyle = _savedCursorCharacterAttributes.FontStyle;
                _cursorPositionX = ValidateX(_savedCursorCharacterAttributes.CursorPositionX);
                _cursorPositionY = ValidateY(_savedCursorCharacterAttributes.CursorPositionY);
                return;
            }
            _cursorPositionX = ValidateX(_savedCursorPosX);
            _cursorPositionY = ValidateY(_savedCursorPosY);
        }


        /// <summary>
        /// A count of 0 means 1, as escape sequences expect. A negative count is not special-cased
        /// and moves the cursor up. Movement stops at the last line without scrolling and ignores
        /// the scroll region.
        /// </summary>
        public void CursorDown(int offset)
        {
            if (offset == 0)
                offset = 1;

            _cursorPositionY = ValidateY(_cursorPositionY + offset);
        }


        /// <summary>
        /// A count of 0 means 1; the cursor stops at row 0 without scrolling.
        /// </summary>
        public void CursorUp(int offset)
        {
            if (offset == 0)
                offset = 1;

            _cursorPositionY = ValidateY(_cursorPositionY - offset);
        }


        /// <summary>
        /// Goes to column 0 of the next row. Unlike LineFeed, it never scrolls at the bottom line.
        /// </summary>
        public void NextLine()
        {
            _cursorPositionX = 0;
            _cursorPositionY = ValidateY(_cursorPositionY + 1);
        }


        /// <summary>
        /// Starts from a full block, then shrinks one dimension. Types 1-4 give a bar along the
        /// bottom of 1/6, 1/4, 1/2 or 3/4 of the height; types 11-14 give a bar along the left side
        /// of the same fractions of the width. Any other value keeps the full block. Example: type
        /// 3 with 24-pixel lines gives a 12-pixel bar on the lower half of the cell.
        /// </summary>
        public void SetCursorType(int cursorType)
        {
            _cursorWidth = 1.0f;
            _cursorHeight = 1.0f;

            switch (cursorType)
            {
                case 1:
                    _cursorHeight = 1.0f / 6.0f;
                    break;
                case 2:
                    _cursorHeight = 0.25f;
                    break;
                case 3:
                    _cursorHeight = 0.5f;
                    break;
                case 4:
                    _cursorHeight = 0.75f;
                    break;
                case 11:
                    _cursorWidth = 1.0f / 6.0f;
                    break;
                case 12:
                    _cursorWidth = 0.25f;
                    break;
                case 13:
                    _cursorWidth = 0.5f;
                    break;
                case 14:
                    _cursorWidth = 0.75f;
                    break;
            }
        }
        

        /// <summary>
        /// Fills a rectangle of cells with one character in the current attributes. Only the right
        /// and bottom edges are clipped; x and y are used as given. A count of 0 or less writes
        /// nothing. For example, EraseDisplay on the last row passes verticalCount 0, so yMax = y -
        /// 1 and the row loop is skipped.
        /// </summary>
        private void Output(char ch, int x, int y, int horizontalCount = 1, int verticalCount = 1)
        {
            var xMax = x + horizontalCount - 1;
            var yMax = y + verticalCount - 1;

            xMax = xMax >= _columns ? _columns - 1 : xMax;
            yMax = yMax >= _lines ? _lines - 1 : yMax;

            for (var j = y; j <= yMax; j++)
            {
                for (var i = x; i <= xMax; i++)
                {
                    _terminalCells[j * _columns + i] = new OutputCell(_colorForeground, _colorBackground, ch, _fontStyle);
                }
            }

            // The rectangle passed on here is unclipped; InvalidateCells limits its far edge to
            // the grid.
            InvalidateCells(new Point(x, y), new Point(x + horizontalCount - 1, y + verticalCount- 1));
        }

        /// <summary>
        /// Takes a 1-based top-left corner. Type 1 draws a single-line frame, type 2 a frame with a
        /// blank interior, type 3 blanks only the interior, and type 4 blanks the whole rectangle;
        /// any other type draws nothing. The box is clipped at the right and bottom edges, and w
        /// and h are recomputed to match.
        /// </summary>
        public void DrawBox(int x1, int y1, int w, int h, int type)
        {
            // A box too thin for a frame becomes a blank fill at least one cell wide and tall. For
            // example, w = 0 and h = 5 fills a single column five cells high.
            if (w < 2 || h < 2)
            {
                w = w < 2 ? 1 : w;
                h = h < 2 ? 1 : h;
                type = 4;
            }

            x1 = ValidateX(x1 - 1);
            y1 = ValidateY(y1 - 1);

            var x2 = x1 + w - 1;
            var y2 = y1 + h - 1;

            // Clipping w and h here keeps the edge lines and the interior fill inside the grid.
            if (x2 >= _columns)
            {
                x2 = _columns - 1;
                w = x2 - x1 + 1;
            }

            if (y2 >= _lines)
            {
                y2 = _lines - 1;
                h = y2 - y1 + 1;
            }

            if (type == 1 || type == 2)
            {
                Output('┌', x1, y1, 1, 1);
                Output('┐', x2, y1, 1, 1);
                Output('└', x1, y2, 1, 1);
                Output('┘', x2, y2, 1, 1);

                // The edges run between the corners, so a box only 2 wide or tall gets no edge
                // cells.
                DrawHorizontalLineRaw(x1 + 1, y1, w - 2);
                DrawHorizontalLineRaw(x1 + 1, y2, w - 2);

                DrawVerticalLineRaw(x1, y1 + 1, h - 2);
                DrawVerticalLineRaw(x2, y1 + 1, h - 2);
            }

            // Type 2 has already drawn its frame above; it shares the interior fill with type 3
            // and returns before the full fill.
            if (type == 2 || type == 3)
            {
                Output(' ', x1 + 1, y1 + 1, w - 2, h - 2);
                return;
            }

            if (type != 4)
            {
                return;
            }

            // Only type 4 reaches this fill; it blanks the frame cells as well.
            Output(' ', x1, y1, w, h);
        }

        /// <summary>
        /// Takes a 1-based start and stops the line at the right edge. With 80 columns, x = 75 and
        /// w = 10 become 0-based column 74 and a length of 6, covering columns 74..79.
        /// </summary>
        public void DrawHorizontalLine(int x, int y, int w)
        {
            x = ValidateX(x - 1);
            y = ValidateY(y - 1);

            if (w + x > _columns)
            {
                DrawHorizontalLineRaw(x, y, _columns - x);
                return;
            }

            DrawHorizontalLineRaw(x, y, w);
        }

        /// <summary>
        /// Starts at the cursor and leaves it where it is. When X equals _columns after a write
        /// into the last column, the length becomes 0 and nothing is drawn.
        /// </summary>
        public void DrawHorizontalLine(int w)
        {
            if (w + _cursorPositionX > _columns)
            {
                DrawHorizontalLineRaw(_cursorPositionX, _cursorPositionY, _columns - _cursorPositionX);
                return;
            }

            DrawHorizontalLineRaw(_cursorPositionX, _cursorPositionY, w);
        }

        /// <summary>
        /// Takes a 1-based start and stops the line at the bottom edge, in the same way as the
        /// horizontal version.
        /// </summary>
        public void DrawVerticalLine(int x, int y, int h)
        {
            x = ValidateX(x - 1);
            y = ValidateY(y - 1);

            if (h + y > _lines)
            {
                DrawVerticalLineRaw(x, y, _lines - y);
                return;
            }

            DrawVerticalLineRaw(x, y, h);
        }
        
        /// <summary>
        /// Starts at the cursor, draws downward and leaves the cursor where it is; the line stops
        /// at the last row.
        /// </summary>
        public void DrawVerticalLine(int h)
        {
            if (_cursorPositionY + h > _lines)
            {
                DrawVerticalLineRaw(_cursorPositionX, _cursorPositionY, _lines - _cursorPositionY);
                return;
            }

            DrawVerticalLineRaw(_cursorPositionX, _cursorPositionY, h);
        }

        /// <summary>
        /// Draws exactly length cells; the decrement only makes the loop test inclusive. A length
        /// of 0 or less draws nothing. Each cell goes through Output, so each one is invalidated
        /// separately.
        /// </summary>
        private void DrawHorizontalLineRaw(int x, int y, int length)
        {
            length--;
            for (var i = 0; i <= length; i++)
            {
                Output('─', x + i, y, 1, 1);
            }
        }

        /// <summary>
        /// Same as the horizontal version, but runs down a column.
        /// </summary>
        private void DrawVerticalLineRaw(int x, int y, int length)
        {
            length--;
            for (var i = 0; i <= length; i++)
            {
                Output('│', x, y + i, 1, 1);
            }
        }

        /// <summary>
        /// Recolours a 1-based rectangle with the current colours. Characters and font styles stay
        /// as they were. The rectangle is clipped at the right and bottom edges.
        /// </summary>
        public void RedrawRgn(int x, int y, int w, int h)
        {
            x = ValidateX(x - 1);
            y = ValidateY(y - 1);

            if (w + x > _columns)
            {
                w = _columns - x;
            }
            if (h + y > _lines)
            {
                h = _lines - y;
            }

            var x1 = x;
            var y1 = y;
            var x2 = x1 + w - 1;
            var y2 = y1 + h - 1;
            
            for (var line = y1; line <= y2; line++)
            {
                var lineOffset = line * _columns;

                for (var column = x1; column <= x2; column++)
                {
                    var index = lineOffset + column;
                    // OutputCell is a struct, so outputCell is a copy; the store back into the
                    // array is what makes the new colours take effect.
                    var outputCell = _terminalCells[index];
                    outputCell.ForegroundColor = _colorForeground;
                    outputCell.BackgroundColor = _colorBackground;
                    _terminalCells[index] = outputCell;
                }
            }

            InvalidateCells(new Point(x1, y1), new Point(x2, y2));
        }

        /// <summary>
        /// Does nothing unless the cursor row is inside the scroll region. Rows from the cursor
        /// down to the region bottom move up by numLines, and the bottom rows become blanks in the
        /// current colours; the cursor does not move. Example: region 0..24, cursor on row 20 and
        /// numLines 2: rows 20..22 take rows 22..24, then rows 23 and 24 are blanked. A count
        /// larger than the rows left just blanks them all.
        /// </summary>
        public void DeleteLine(int numLines)
        {
            if (numLines < 0)
                return;

            if (_scrollT > _cursorPositionY || _scrollB < _cursorPositionY)
                return;

            for (var line = _cursorPositionY; line <= _scrollB - numLines; line++)
            {
                for (var column = 0; column < _columns; column++)
                {
                    // Copying from top to bottom reads each source row before any later step
                    // overwrites it.
                    _terminalCells[line * _columns + column] = _terminalCells[(line + numLines) * _columns + column];
                }
            }

            // Doplnění prázdných řádků
            var blankLines = Math.Min(numLines, _scrollB - _cursorPositionY + 1);
            for (var line = 0; line < blankLines; line++)
            {
                for (var column = 0; column < _columns; column++)
                {
                    _terminalCells[(_scrollB - blankLines + 1 + line) * _columns + column] = new OutputCell(_colorForeground, _colorBackground, ' ');
                }
            }

            InvalidateCells(new Point(0, _cursorPositionY), new Point(_columns - 1, _scrollB));
        }

        /// <summary>
        /// Does nothing unless the cursor row is inside the scroll region. Rows are copied from the
        /// bottom up so that no source row is overwritten before it moves. Example: region 0..24,
        /// cursor on row 20 and numLines 2: row 24 takes 22, 23 takes 21 and 22 takes 20, then rows
        /// 20 and 21 are blanked. Rows pushed past the region bottom are lost.
        /// </summary>
        public void InsertLine(int numLines)
        {
            if (numLines < 0)
                return;

            if (_scrollT > _cursorPositionY || _scrollB < _cursorPositionY)
                return;

            // Posun řádků
            for (var line = _scrollB - numLines; line >= _cursorPositionY; line--)
            {
                for (var column = 0; column < _columns; column++)
                {
                    _terminalCells[(line + numLines) * _columns + column] = _terminalCells[line * _columns + column];
                }
            }

            // Doplnění prázdných řádků
            for (var line = 0; line < Math.Min(numLines, _scrollB - _cursorPositionY + 1); line++)
            {
                for (var column = 0; column < _columns; column++)
                {
                    _terminalCells[(_cursorPositionY + line) * _columns + column] = new OutputCell(_colorForeground, _colorBackground);
                }
            }

            InvalidateCells(new Point(0, _cursorPositionY), new Point(_columns - 1, _scrollB));
        }

        /// <summary>
        /// Works on the cursor row only: cells right of the cursor shift left by numChars, and the
        /// end of the row fills with blanks. Example: 80 columns, cursor at column 10 and numChars
        /// 3: cells 10..76 take 13..79, then cells 77..79 are blanked.
        /// </summary>
        public void DeleteChar(int numChars)
        {
            if (numChars < 0)
                return;

            if (_scrollT > _cursorPositionY || _scrollB < _cursorPositionY)
                return;

            // Posun znaků na aktuálním řádku
            for (var i = 0; i < _columns - _cursorPositionX - numChars; i++)
            {
                // Copying from left to right reads each source cell before it is overwritten.
                _terminalCells[_cursorPositionY * _columns + _cursorPositionX + i] = _terminalCells[_cursorPositionY * _columns + _cursorPositionX + i + numChars];
            }

            // Doplnění prázdných znaků
            for (var cellPos = 0; cellPos < Math.Min(numChars, _columns - _cursorPositionX); cellPos++)
            {
                // The index counts back from the last cell of the cursor row: cellPos 0 is column
                // _columns - 1, cellPos 1 is the column before it, and so on.
                _terminalCells[(_cursorPositionY + 1) * _columns - 1 - cellPos] = new OutputCell(_colorForeground, _colorBackground);
            }

            InvalidateCells(new Point(_cursorPositionX, _cursorPositionY), new Point(_columns - 1, _cursorPositionY));
        }

        /// <summary>
        /// Blanks up to numberOfChars cells from the cursor in the current attributes, without
        /// shifting the rest of the line or moving the cursor; the count is cut off at the line
        /// end.
        /// </summary>
        public void EraseChar(int numberOfChars)
        {
            if (numberOfChars <= 0)
            {
                return;
            }

            if (numberOfChars + _cursorPositionX >= _columns)
            {
                numberOfChars = _columns - _cursorPositionX;
            }

            Output(' ', _cursorPositionX, _cursorPositionY, numberOfChars);
        }

        /// <summary>
        /// Mode 0 blanks from the cursor to the end of the line, mode 1 from the line start through
        /// the cursor cell, and mode 2 the whole line. Other modes are ignored, and the cursor
        /// stays where it is.
        /// </summary>
        public void EraseLine(int eraseMode)
        {
            switch (eraseMode)
            {
                case 0:
                    Output(' ', _cursorPositionX, _cursorPositionY, _columns - _cursorPositionX);
                    break;
                case 1:
                    Output(' ', 0, _cursorPositionY, _cursorPositionX + 1);
                    break;
                case 2:
                    Output(' ', 0, _cursorPositionY, _columns);
                    break;
            }
        }

        /// <summary>
        /// Mode 0 blanks from the cursor to the end of the screen, mode 1 from the top through the
        /// cursor cell, and mode 2 the whole screen. Only mode 2 moves the cursor, sending it home.
        /// </summary>
        public void EraseDisplay(int eraseMode)
        {
            switch (eraseMode)
            {
                case 0:
                    Output(' ', _cursorPositionX, _cursorPositionY, _columns - _cursorPositionX);
                    Output(' ', 0, _cursorPositionY + 1, _columns, _lines - _cursorPositionY - 1);
                    break;
                case 1:
                    // When the cursor is on row 0 this call covers no rows, leaving only the
                    // partial line below.
                    Output(' ', 0, 0, _columns, _cursorPositionY);
                    Output(' ', 0, _cursorPositionY, _cursorPositionX + 1);
                    break;
                case 2:
                    Output(' ', 0, 0, _columns, _lines);
                    _cursorPositionX = 0;
                    _cursorPositionY = 0;
                    break;
            }
        }

        /// <summary>
        /// Takes 1-based inclusive rows; (5, 20) becomes rows 4..19. A region of a single row is
        /// allowed. A start below the end falls back to the full screen. The cursor is not moved.
        /// </summary>
        public void SetScrollRgn(int regionStart, int regionEnd)
        {
            regionStart = ValidateY(regionStart - 1);
            regionEnd = ValidateY(regionEnd - 1);
            if (regionStart > regionEnd)
            {
                ResetScrollRgn();
                return;
            }

            _scrollT = regionStart;
            _scrollB = regionEnd;
        }

        public void ResetScrollRgn()
        {
            _scrollT = 0;
            _scrollB = _lines - 1;
        }

        /// <summary>
        /// Handles set-mode parameters given as strings. "4" turns on insert mode, "?25" sets
        /// CursorOn, "?3" switches to 132 columns and clears the screen, and "?7" turns on
        /// auto-wrap. Any other string is ignored.
        /// </summary>
        public void H_Values(string hValueType)
        {
            switch (hValueType)
            {
                case "4":
                    _insertMode = true;
                    break;
                case "?25":
                    CursorOn = true;
                    break;
                case "?3":
                    ChangeColumnsLinesResolution(132, DefaultLines, 0);
                    // The resolution change replaces the offset arrays with zeroed ones, so they
                    // have to be refilled before the next paint or invalidation.
                    UpdateCellsOffsets(_pictureBoxTerminal.ClientRectangle.Width, _pictureBoxTerminal.ClientRectangle.Height, out _, out _, out _, out _);
                    break;
                case "?7":
                    _autoWrap = true;
                    break;
            }
        }

        /// <summary>
        /// Reset-mode counterpart of H_Values. Its "?3" returns to 80 columns and also clears the
        /// screen.
        /// </summary>
        public void L_Values(string lValueType)
        {
            switch (lValueType)
            {
                case "4":
                    _insertMode = false;
                    break;
                case "?25":
                    CursorOn = false;
                    break;
                case "?3":
                    ChangeColumnsLinesResolution(DefaultColumns, DefaultLines, 0);
                    UpdateCellsOffsets(_pictureBoxTerminal.ClientRectangle.Width, _pictureBoxTerminal.ClientRectangle.Height, out _, out _, out _, out _);
                    break;
                case "?7":
                    _autoWrap = false;
                    break;
            }
        }


        /// <summary>
        /// Switches to 132 columns while keeping the existing text: preserve 1 copies the
        /// overlapping cells. A call when the grid is already 132 by 25 changes nothing.
        /// </summary>
        public void User_H_Values(string hValueType)
        {
            if (hValueType != "?3")
            {
                return;
            }
            
            ChangeColumnsLinesResolution(132, DefaultLines, 1);
            UpdateCellsOffsets(_pictureBoxTerminal.ClientRectangle.Width, _pictureBoxTerminal.ClientRectangle.Height, out _, out _, out _, out _);    
        }

        /// <summary>
        /// Returns to 80 columns while keeping the overlapping text; columns beyond 80 are dropped.
        /// </summary>
        public void User_L_Values(string lValueType)
        {
            if (lValueType != "?3")
            {
                return;
            }

            ChangeColumnsLinesResolution(DefaultColumns, DefaultLines, 1);
            UpdateCellsOffsets(_pictureBoxTerminal.ClientRectangle.Width, _pictureBoxTerminal.ClientRectangle.Height, out _, out _, out _, out _);

        }


        /// <summary>
        /// preserve 0 clears the screen and resets attributes and cursor; preserve 1 keeps the
        /// overlapping top-left block of cells; any other value is ignored. Sizes are clamped to
        /// 10..999 columns and 5..999 lines. Afterwards the scroll region is the full screen and
        /// the cursor is clamped. The offset arrays are replaced with zeroed ones, so the caller
        /// must run UpdateCellsOffsets before the next paint.
        /// </summary>
        public void ChangeColumnsLinesResolution(int columns, int lines, int preserve)
        {
            if (preserve < 0 || preserve > 1)
            {
                return;
            }

            if (columns < MinColumns)
            {
                columns = MinColumns;
            }
            else if (columns > MaxColumns)
            {
                columns = MaxColumns;
            }
            if (lines < MinLines)
            {
                lines = MinLines;
            }
            else if (lines > MaxLines)
            {
                lines = MaxLines;
            }

            // Keeping an unchanged size is a no-op. A clearing request (preserve 0) still goes
            // ahead even when the size is unchanged.
            if (_columns == columns && _lines == lines && preserve == 1)
            {
                return;
            }

            if (preserve == 0)
            {
                _columns = columns;
                _lines = lines;
                SetTerminalPaintDefaults();
                ResetScreen();
            }
            else
            {
                // The mapping must run before the fields change, because it reads the old
                // dimensions to lay out the copy.
                MapCellsToNewResolution(columns, lines);
                _columns = columns;
                _lines = lines;
            }           

            _scrollT = 0;
            _scrollB = _lines - 1;

            _cursorPositionX = ValidateX(_cursorPositionX);
            _cursorPositionY = ValidateY(_cursorPositionY);

            _columnsOffsets = new int[_columns + 1];
            _linesOffsets = new int[_lines + 1];

            _pictureBoxTerminal.Invalidate();
        }

        /// <summary>
        /// Resets attributes to the configured defaults, hides and homes the cursor, clears the
        /// plain saved position, forgets the last mouse event and restores the thin bottom bar
        /// cursor. The attribute-inclusive saved slot is left as it was.
        /// </summary>
        private void SetTerminalPaintDefaults()
        {
            if (MainWindow == null)
            {
                return;
            }

            _fontStyle = FontStyle.Regular;
            _colorForeground = ColorUtils.GetStandardColor(MainWindow.ConfigManager.DefaultFgColorIndex);
            _colorBackground = ColorUtils.GetStandardColor(MainWindow.ConfigManager.DefaultBgColorIndex);
            _cursorVisible = false;
            _cursorPositionX = 0;
            _cursorPositionY = 0;
            _savedCursorPosX = 0;
            _savedCursorPosY = 0;
            _lastEventX = -1;
            _lastEventY = -1;
            _lastEventButton = GeneralUtils.MouseButtons.None;
            _cursorHeight = 1.0f / 6.0f;
            _cursorWidth = 1.0f;
        }

        /// <summary>
        /// The old cells are copied aside, a blank array of the new size replaces them, and the
        /// overlap is copied back in.
        /// </summary>
        private void MapCellsToNewResolution(int newColumns, int newLines)
        {
            var terminalCells = new OutputCell[_columns*_lines];

            // Uloží aktuální stav
            Array.Copy(_terminalCells, terminalCells, terminalCells.Length);
            _terminalCells = new OutputCell[newColumns * newLines];

            // Namapuje na nové rozlišení
            RestorePrevScreen(newColumns, newLines, ref _terminalCells, _columns, _lines, terminalCells);
        }

        /// <summary>
        /// Both callers pass _terminalCells as the destination, which is the array
        /// FillScreenDefault blanks first. Only the top-left block present in both grids is copied,
        /// each side using its own row stride.
        /// </summary>
        private void RestorePrevScreen(int destinationColumns, 
            int destinationLines, 
            ref OutputCell[] destinationCells, 
            int sourceColumns, 
            int sourceLines, 
            IReadOnlyList<OutputCell> sourceCells)
        {
            FillScreenDefault();

            // For example, going from 132 by 25 to 80 by 25 keeps columns 0..79 and drops the
            // rest.
            var maxLine = destinationLines < sourceLines ? destinationLines : sourceLines;
            var maxColumn = destinationColumns < sourceColumns ? destinationColumns : sourceColumns;

            for (var line = 0; line <= maxLine - 1; line++)
            {
                for (var column = 0; column <= maxColumn - 1; column++)
                {
                    destinationCells[line * destinationColumns + column] = sourceCells[line * sourceColumns + column];
                }
            }
        }

        /// <summary>
        /// Writes a blank regular-style cell in the configured default colours into every cell,
        /// ignoring the current attributes, and then repaints the whole surface.
        /// </summary>
        public void FillScreenDefault()
        {
            var colorForeground = ColorUtils.GetStandardColor(MainWindow.ConfigManager.DefaultFgColorIndex);
            var colorBackground = ColorUtils.GetStandardColor(MainWindow.ConfigManager.DefaultBgColorIndex);

            for (var i = 0; i < _terminalCells.Length; i++)
            {
                _terminalCells[i] = new OutputCell(colorForeground, colorBackground);
            }
            _pictureBoxTerminal.Invalidate();
        }

        /// <summary>
        /// Shifts a 1-based inclusive rectangle by one cell in direction "U", "D", "L" or "R". The
        /// emptied edge row or column is blanked with the current colours. This works independently
        /// of the scroll region and the cursor. An unknown direction only repaints the rectangle.
        /// </summary>
        public void ScrollArea(string direction, int x1, int y1, int x2, int y2)
        {
            x1--;
            y1--;
            x2--;
            y2--;

            ValidateArea(ref x1, ref y1, ref x2, ref y2);

            switch (direction)
            {
                case "U":
                    ScrollAreaUp(x1, y1, x2, y2);
                    break;
                case "D":
                    ScrollAreaDown(x1, y1, x2, y2);
                    break;
                case "L":
                    ScrollAreaLeft(x1, y1, x2, y2);
                    break;
                case "R":
                    ScrollAreaRight(x1, y1, x2, y2);
                    break;
            }
            InvalidateCells(new Point(x1, y1), new Point(x2, y2));
        }


        /// <summary>
        /// Moves each row up by one, working from top to bottom so every row is read before it is
        /// overwritten. Example: rows 2..4 become the old rows 3 and 4, then a blank row. With a
        /// single row, only the blanking happens.
        /// </summary>
        private void ScrollAreaUp(int x1, int y1, int x2, int y2)
        {
            for (var y = y1; y < y2; y++)
            {
                for (var x = x1; x <= x2; x++)
                {
                    _terminalCells[y * _columns + x] = _terminalCells[(y + 1) * _columns + x];
                }
            }
            
            // EraseLine new empty line at row
            for (var i = x1; i <= x2; i++)
            {
                _terminalCells[y2 * _columns + i] = new OutputCell(_colorForeground, _colorBackground);
            }
        }

        /// <summary>
        /// Works from the bottom row upward so each row is copied down before it is overwritten;
        /// the top row of the rectangle is blanked.
        /// </summary>
        private void ScrollAreaDown(int x1, int y1, int x2, int y2)
        {
            for (var y = y2; y > y1; y--)
            {
                for (var x = x1; x <= x2; x++)
                {
                    _terminalCells[y * _columns + x] = _terminalCells[(y - 1) * _columns + x];
                }
            }

            // EraseLine new empty line at row
            for (var i = x1; i <= x2; i++)
            {
                _terminalCells[y1 * _columns + i] = new OutputCell(_colorForeground, _colorBackground);
            }
        }

        /// <summary>
        /// Works from left to right so each column is copied before it is overwritten; the
        /// rightmost column is blanked.
        /// </summary>
        private void ScrollAreaLeft(int x1, int y1, int x2, int y2)
        {
            for (var x = x1; x < x2; x++)
            {
                for (var y = y1; y <= y2; y++)
                {
                    _terminalCells[y * _columns + x] = _terminalCells[y * _columns + x + 1];
                }
            }

            // EraseLine new empty line at column
            for (var i = y1; i <= y2; i++)
            {
                _terminalCells[i * _columns + x2] = new OutputCell(_colorForeground, _colorBackground);
            }
        }

        /// <summary>
        /// Works from right to left so each column is copied before it is overwritten; the leftmost
        /// column is blanked.
        /// </summary>
        private void ScrollAreaRight(int x1, int y1, int x2, int y2)
        {
            for (var x = x2; x > x1; x--)
            {
                for (var y = y1; y <= y2; y++)
                {
                    _terminalCells[y * _columns + x] = _terminalCells[y * _columns + x - 1];
                }
            }

            // EraseLine new empty line at column
            for (var i = y1; i <= y2; i++)
            {
                _terminalCells[i * _columns + x1] = new OutputCell(_colorForeground, _colorBackground);
            }
        }

        /// <summary>
        /// Clamps both corners into the grid, then pulls the start corner back to the end corner if
        /// it lies beyond it, so that x1 &lt;= x2 and y1 &lt;= y2. Example with 80 columns: x1 90
        /// and x2 100 become 79 and 79, a single column.
        /// </summary>
        private void ValidateArea(ref int x1, ref int y1, ref int x2, ref int y2)
        {
            if (x1 < 0)
            {
                x1 = 0;
            }
            if (y1 < 0)
            {
                y1 = 0;
            }
            if (x2 < 0)
            {
                x2 = 0;
            }
            if (y2 < 0)
            {
                y2 = 0;
            }
            if (x2 > _columns - 1)
            {
                x2 = _columns - 1;
            }
            if (y2 > _lines - 1)
            {
                y2 = _lines - 1;
            }
            if (x1 > x2)
            {
                x1 = x2;
            }
            if (y1 > y2)
            {
                y1 = y2;
            }
        }

        /// <summary>
        /// A count of 0 or less counts as 1; movement stops at column 0 with no wrap.
        /// </summary>
        public void CursorLeft(int offset)
        {
            _cursorPositionX = ValidateX(_cursorPositionX - (offset > 0 ? offset : 1));
        }

        /// <summary>
        /// A count of 0 or less counts as 1; movement stops at the last column with no wrap.
        /// </summary>
        public void CursorRight(int offset)
        {
            _cursorPositionX = ValidateX(_cursorPositionX + (offset > 0 ? offset : 1));
        }

        /// <summary>
        /// Row comes first, then column, both 1-based and clamped. In an 80 by 25 grid, (30, 100)
        /// gives row 24 and column 79, and (0, 0) gives the top-left cell.
        /// </summary>
        public void SetCursorPosition(int positionY, int positionX)
        {
            _cursorPositionX = ValidateX(positionX - 1);
            _cursorPositionY = ValidateY(positionY - 1);
        }

        /// <summary>
        /// The column is left unchanged. Moving past the last screen row scrolls the whole screen
        /// up one line, whatever the scroll region is, and keeps the cursor on the last row.
        /// </summary>
        public void LineFeed()
        {
            _cursorPositionY++;
            if (_cursorPositionY < _lines)
            {
                return;
            }
            ScrollUp();
            _cursorPositionY = _lines - 1;
        }

        /// <summary>
        /// DeleteLine reads the scroll region and the cursor row, so both are set to the full
        /// screen and row 0 first. It then removes the top row and blanks the bottom one, and the
        /// real values are put back afterwards. The removed row is gone; nothing keeps it.
        /// </summary>
        public void ScrollUp()
        {
            var scrollTOld = _scrollT;
            var scrollBOld = _scrollB;
            var cursorPositionYOld = _cursorPositionY;
            _scrollT = 0;
            _scrollB = _lines - 1;
            _cursorPositionY = 0;
            DeleteLine(1);
            _scrollT = scrollTOld;
            _scrollB = scrollBOld;
            _cursorPositionY = cursorPositionYOld;
        }

        public void CarriageReturn()
        {
            _cursorPositionX = 0;
        }

        /// <summary>
        /// Shifts the cells from the cursor to the end of the line right by one, copying from the
        /// right end so nothing is overwritten too early; the last cell of the line is lost. The
        /// cursor cell keeps its old content until SaveChar overwrites it. Example: 80 columns and
        /// the cursor at 77: cell 79 takes 78, then 78 takes 77. At column 79 nothing moves.
        /// </summary>
        public void InsertChar()
        {
            var offset = _cursorPositionY * _columns + _cursorPositionX;

            var index = _columns - _cursorPositionX - 2;
            for (; index >= 0; index--)
            {
                _terminalCells[offset + 1 + index] = _terminalCells[offset + index];
            }

            InvalidateCells(new Point(_cursorPositionX + 1, _cursorPositionY), new Point(_columns - 1, _cursorPositionY));
        }

        /// <summary>
        /// Makes sure cellsToBePrinted cells fit from the cursor. Wrapping is deferred: after a
        /// write into the last column the cursor sits at _columns, and only the next character
        /// moves it to column 0 of the next line, scrolling at the bottom. With auto-wrap off the
        /// cursor is pinned instead; with 80 columns and one cell it goes back to column 79.
        /// </summary>
        public void FitToTerminalResolution(int cellsToBePrinted)
        {
            if (_cursorPositionX <= _columns - cellsToBePrinted)
            {
                return;
            }

            if (_autoWrap)
            {
                _cursorPositionX = 0;
                _cursorPositionY++;
                if (_cursorPositionY >= _lines)
                {
                    ScrollUp();
                    _cursorPositionY = _lines - 1;
                }
            }
            else
            {
                _cursorPositionX = _columns - cellsToBePrinted;
            }
        }

        /// <summary>
        /// The fit runs first so that the insert shift and the write both target a cell inside the
        /// grid. The cursor then advances, possibly onto the _columns position.
        /// </summary>
        public void SaveChar(char ch)
        {
            FitToTerminalResolution(1);

            if (_insertMode)
            {
                InsertChar();
            }

            Output(ch, _cursorPositionX, _cursorPositionY);
            _cursorPositionX++;
        }

        /// <summary>
        /// The selection is a rectangle between anchor and end, in either order, rather than a run
        /// of text following the lines.
        /// </summary>
        private bool IsCellSelected(int x, int y)
        {
            if (!VisualSelection)
            {
                return false;
            }
            
            // A column is outside the selection when it lies outside both the start-to-end and the
            // end-to-start ranges, so the order of the corners does not matter.
            if ((x < _selectStartX || x > _selectEndX) && (x < _selectEndX || x > _selectStartX))
            {
                return false;
            }

            // Example: anchor (5, 2) and end (3, 4); cell (4, 3) is inside both the column range
            // and the row range, so it is selected.
            return (y >= _selectStartY && y <= _selectEndY) || (y >= _selectEndY && !(y > _selectStartY));
        }

        /// <summary>
        /// Finds the first boundary at or beyond the pixel, starting at index 1, and returns the
        /// cell that ends there. With 10-pixel cells, pixel 25 gives cell 2 and pixel 20 gives cell
        /// 1, since a boundary pixel belongs to the cell on its left. Pixel 0 gives cell 0, and
        /// anything past the grid gives the last cell, because the search stops at lastColumn.
        /// </summary>
        private static Point GetCellCoordinatesFromPixels(int pixelsX, int pixelsY, int[] pixelMapX, int[] pixelMapY, int lastColumn, int lastLine)
        {
            var x = 1;
            for (; x < lastColumn; x++)
            {
                if (pixelMapX[x] >= pixelsX)
                {
                    break;
                }
            }
            var xInd = x - 1;

            x = 1;
            for (; x < lastLine; x++)
            {
                if (pixelMapY[x] >= pixelsY)
                {
                    break;
                }
            }
            var yInd = x - 1;

            return new Point(xInd, yInd);
        }

        /// <summary>
        /// Backgrounds are painted over exactly the cells the clip rectangle covers. Text is
        /// painted over a range one cell wider on each side, clamped to the grid. The cursor is
        /// drawn last, in the inverse of its cell's background.
        /// </summary>
        public void PaintTerminal(Rectangle paintArea, Graphics graphics)
        {
            var startPoint = GetCellCoordinatesFromPixels(paintArea.X, paintArea.Y, _columnsOffsets, _linesOffsets, _columns, _lines);

            var endPoint = GetCellCoordinatesFromPixels(paintArea.X + paintArea.Width, paintArea.Y + paintArea.Height, _columnsOffsets, _linesOffsets, _columns, _lines);

            PaintBackground(graphics, startPoint, endPoint);

            var startPointStretched = new Point
            {
                X = startPoint.X > 0 ? startPoint.X - 1 : startPoint.X,
                Y = startPoint.Y > 0 ? startPoint.Y - 1 : startPoint.Y
            };

            var endPointStretched = new Point
            {
                X = endPoint.X < _columns - 1 ? endPoint.X + 1 : endPoint.X,
                Y = endPoint.Y < _lines - 1 ? endPoint.Y + 1 : endPoint.Y
            };
            PaintText(graphics, startPointStretched, endPointStretched);

            // X equals _columns after a write into the last column; no cursor is drawn then,
            // because that position has no cell.
            if (_cursorPositionX < _columns && _cursorPositionY < _lines)
            {
                DrawCursor(_columnsOffsets[_cursorPositionX],
                    _columnsOffsets[_cursorPositionX + 1],
                    _linesOffsets[_cursorPositionY],
                    _lineHeightBase,
                    ColorUtils.InvertColor(_terminalCells[_cursorPositionY * _columns + _cursorPositionX].BackgroundColor),
                    graphics);
            }
        }

        /// <summary>
        /// Each row is painted as runs of cells that share an effective background colour, inverted
        /// where the cell is selected. The current colour carries over from one row to the next, so
        /// when a row opens with a different colour the first DrawRectBg call has width 0 and
        /// paints nothing.
        /// </summary>
        private void PaintBackground(Graphics graphics, Point startPoint, Point endPoint)
        {
            var outputCell = _terminalCells[startPoint.Y * _columns + startPoint.X];
            var bgColor = IsCellSelected(startPoint.X, startPoint.Y)
                ? ColorUtils.InvertColor(outputCell.BackgroundColor)
                : outputCell.BackgroundColor;
            
            // Paint background
            for (var y = startPoint.Y; y <= endPoint.Y; y++)
            {
                var left = _columnsOffsets[startPoint.X];
                var top = _linesOffsets[y];

                var width = 0;
                for (var x = startPoint.X; x <= endPoint.X; x++)
                {
                    outputCell = _terminalCells[y * _columns + x];
                    var bgCellColor = IsCellSelected(x, y)
                        ? ColorUtils.InvertColor(outputCell.BackgroundColor)
                        : outputCell.BackgroundColor;
                    if (!bgCellColor.Equals(bgColor))
                    {
                        // Closes the run that ends before column x; the new run starts at this
                        // cell's left edge.
                        DrawRectBg(left, top, width, _linesOffsets[y + 1] - top, bgColor, graphics);
                        left = _columnsOffsets[x];
                        bgColor = bgCellColor;
                        width = 0;
                    }
                    width += _columnsOffsets[x + 1] - _columnsOffsets[x];
                }

                DrawRectBg(left, top, width, _linesOffsets[y + 1] - top, bgColor, graphics);
            }
        }

        /// <summary>
        /// Text is collected into runs that break on a change of font style, colour, semigraphical
        /// class, column width or measured glyph size. Because MaxCharsPerDrawString is 1, any
        /// non-empty run also breaks, so each cell's character ends up drawn on its own, stretched
        /// to its cell. The font is recreated only when the style changes, and it is disposed here.
        /// </summary>
        private void PaintText(Graphics graphics, Point startPoint, Point endPoint)
        {
            var outputCell = _terminalCells[startPoint.Y * _columns + startPoint.X];

            var fgColor = IsCellSelected(startPoint.X, startPoint.Y)
                ? ColorUtils.InvertColor(outputCell.ForegroundColor)
                : outputCell.ForegroundColor;
            
            var fontStyle = outputCell.FontStyle;

            var isSemiGraphical = EncodingUtils.IsSemiGraphical(outputCell.Character);

            var stringFormat = StringFormat.GenericTypographic;
            stringFormat.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces;

            // This method owns currFont: it disposes the font when the style switches and again at
            // the end.
            var currFont = GetFont(outputCell.FontStyle);

            var cellColumnWidth = _columnsOffsets[startPoint.X + 1] - _columnsOffsets[startPoint.X];

            var charSize = graphics.MeasureString(outputCell.Character.ToString(), currFont, int.MaxValue, stringFormat);

            // Paint strings
            for (var y = startPoint.Y; y <= endPoint.Y; y++)
            {
                var left = _columnsOffsets[startPoint.X];
                var top = _linesOffsets[y];

                var text = new StringBuilder(_columns);
                var x = startPoint.X;
                for (; x <= endPoint.X; x++)
                {
                    outputCell = _terminalCells[y * _columns + x];
                    var currFgColor = IsCellSelected(x, y)
                        ? ColorUtils.InvertColor(outputCell.ForegroundColor)
                        : outputCell.ForegroundColor;

                    var currColumnWidth = _columnsOffsets[x + 1] - _columnsOffsets[x];
                    var charSizeNew = graphics.MeasureString(outputCell.Character.ToString(), currFont, int.MaxValue, stringFormat);

                    if (text.Length >= MaxCharsPerDrawString
                        || outputCell.FontStyle != fontStyle
                        || !currFgColor.Equals(fgColor)
                        || EncodingUtils.IsSemiGraphical(outputCell.Character) != isSemiGraphical
                        || cellColumnWidth != currColumnWidth
                        || charSize != charSizeNew)
                    {
                        // The pending run spans from left to the left edge of column x, so its
                        // width is the sum of the cells it covers.
                        PaintString(left,
                            top,
                            _columnsOffsets[x] - left,
                            _linesOffsets[y + 1] - top,
                            _lineHeightBase,
                            text.ToString(),
                            currFont,
                            fgColor,
                            graphics);

                        text.Clear();
                        fgColor = currFgColor;
                        isSemiGraphical = EncodingUtils.IsSemiGraphical(outputCell.Character);
                        cellColumnWidth = currColumnWidth;
                        charSize = charSizeNew;
                        if (outputCell.FontStyle != fontStyle)
                        {
                            currFont.Dispose();
                            currFont = GetFont(outputCell.FontStyle);
                            fontStyle = outputCell.FontStyle;
                        }
                        // The cell that caused the break starts the next run.
                        left = _columnsOffsets[x];
                    }
                    text.Append(outputCell.Character);
                }
                // After the loop x is one past endPoint.X, so _columnsOffsets[x] is the right edge
                // of the last cell. The offset array has the extra entry this needs.
                PaintString(left,
                    top,
                    _columnsOffsets[x] - left,
                    _linesOffsets[y + 1] - top,
                    _lineHeightBase,
                    text.ToString(),
                    currFont,
                    fgColor,
                    graphics);

                text.Clear();
            }

            currFont.Dispose();
        }

        /// <summary>
        /// Paints nothing in the hidden blink phase. The bar hangs from the bottom of the cell and
        /// starts at its left edge. Example: a 12 by 24 pixel cell with height 1/6 and full width
        /// gives a 12 by 4 bar whose top is 20 pixels below the cell top.
        /// </summary>
        public void DrawCursor(int left, int right, int top, int height, Color color, Graphics graphics)
        {
            if (!_cursorVisible)
            {
                return;
            }

            var cursorHeight = height*_cursorHeight;
            var cursorWidth = (right - left)*_cursorWidth;

            using (var solidBrush = new SolidBrush(color))
            {
                graphics.FillRectangle(solidBrush, left, top + height - cursorHeight, cursorWidth, cursorHeight);
            }
        }

        /// <summary>
        /// Stretches the measured string to fill its box: the drawing origin moves to the cell
        /// corner, the drawing is scaled by box size over measured size, and the text is drawn at
        /// the origin. Example: a glyph measuring 10 by 20 in a 12 by 24 box is scaled by 1.2 both
        /// ways.
        /// </summary>
        public static void PaintString(int left, int top, int width, int height, int lineHeight, string stringToPrint, Font font, Color colorFg, Graphics graphics)
        {
            if (stringToPrint.Length == 0)
            {
                return;
            }

            using (var solidBrushStr = new SolidBrush(colorFg))
            {
                var stringFormat = StringFormat.GenericTypographic;
                stringFormat.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces;

                // The saved state is restored on both exit paths, undoing the transforms and the
                // rendering-hint change below.
                var gstate = graphics.Save();

                var lineHeightUsed = lineHeight;
                // Semigraphical characters are scaled to the full height value rather than
                // lineHeight and drawn with a one-bit rendering hint.
                if (EncodingUtils.IsSemiGraphical(stringToPrint[0]))
                {
                    lineHeightUsed = height;
                    graphics.TextRenderingHint = TextRenderingHint.SingleBitPerPixel;
                }

                var charSize = graphics.MeasureString(stringToPrint, font, int.MaxValue, stringFormat);
                // A zero measurement or zero box would make the scale zero or divide by zero, so
                // such strings are skipped.
                if (charSize.Height == 0
                    || charSize.Width == 0
                    || width == 0
                    || lineHeightUsed == 0)
                {
                    graphics.Restore(gstate);
                    return;
                }

                var ratioWidth = width / charSize.Width;
                var ratioHeight = lineHeightUsed / charSize.Height;

                graphics.TranslateTransform(left, top);
                graphics.ScaleTransform(ratioWidth, ratioHeight);

                graphics.DrawString(stringToPrint, font, solidBrushStr, PointF.Empty, stringFormat);
                graphics.Restore(gstate);
            }
        }

        /// <summary>
        /// Fills a rectangle in the given colour. PaintBackground also calls this with width 0,
        /// which fills nothing.
        /// </summary>
        public static void DrawRectBg(int left, int top, int width, int height, Color colorBg, Graphics graphics)
        {
            using (var solidBrushBg = new SolidBrush(colorBg))
            {
                graphics.FillRectangle(solidBrushBg, left, top, width, height);
            }
        }

        /// <summary>
        /// Toggles the blink phase and repaints the cursor cell, with its neighbours through
        /// InvalidateCells' margin. X is clamped because it may equal _columns after a write into
        /// the last column.
        /// </summary>
        public void FlipCursor()
        {
            var cursorX = _cursorPositionX >= _columns ? _columns - 1 : _cursorPositionX;
            _cursorVisible = !_cursorVisible;
            InvalidateCells(new Point(cursorX, _cursorPositionY), new Point(cursorX, _cursorPositionY));
        }

        /// <summary>
        /// Starts or stops the window's blink timer, then flips the phase if it does not match the
        /// request. So enabling shows the cursor at once, and disabling leaves it hidden.
        /// </summary>
        public void SetCursorTimer(bool enabled)
        {
            MainWindow.SetCursorTimer(enabled);
            if (enabled && !_cursorVisible || !enabled && _cursorVisible)
            {
                FlipCursor();
            }
        }
        
        /// <summary>
        /// Multiplies the column count by the given character width; for example, 80 columns of 9.5
        /// give 760. The pixel offsets are not consulted.
        /// </summary>
        public float CalculateTerminalWidth(float characterWidth)
        {
            // Sums all character widths
            return _columns * characterWidth;
        }

        /// <summary>
        /// Multiplies the line count by the given character height, without using the pixel
        /// offsets.
        /// </summary>
        public float CalculateTerminalHeight(float characterHeight)
        {
            // Sums all character heights
            return _lines * characterHeight;
        }

        /// <summary>
        /// Creates a new Font on each call, and the caller must dispose it. The point size hardly
        /// matters for painting, because PaintString rescales every glyph to its cell.
        /// </summary>
        public Font GetFont(FontStyle style, int ptSize = 14)
        {
            return new Font(MainWindow.ConfigManager.Font, ptSize, style);
        }

        /// <summary>
        /// Each call starts from the default attributes and applies the codes in order, so one call
        /// describes the full attribute set. Example: ["1", "31", "7"] gives bold, then foreground
        /// colour 1, then a swap that leaves colour 1 as the background. Codes 38 and 48 read a
        /// colour from the text after the first ':'. Codes with no case are ignored.
        /// </summary>
        public void SetTerminalAttributes(string[] attributes)
        {
            _colorForeground = ColorUtils.GetStandardColor(MainWindow.ConfigManager.DefaultFgColorIndex);
            _colorBackground = ColorUtils.GetStandardColor(MainWindow.ConfigManager.DefaultBgColorIndex);
            _fontStyle = FontStyle.Regular;
            foreach (var att in attributes)
            {
                // Only the part before any ':' chooses the case; for example, "38:..." selects
                // case 38.
                var attribute = StringUtils.StringToInt(att.Split(':')[0]);

                switch (attribute)
                {
                    case 0:
                        // Default
                        _colorForeground = ColorUtils.GetStandardColor(MainWindow.ConfigManager.DefaultFgColorIndex);
                        _colorBackground = ColorUtils.GetStandardColor(MainWindow.ConfigManager.DefaultBgColorIndex);
                        _fontStyle = FontStyle.Regular;
                        break;
                    case 1:
                        // Intensive on
                        _fontStyle |= FontStyle.Bold;
                        break;
                    case 2:
                        // Undocumented: Faint
                        break;
                    case 3:
                        // Undocumented: Italic
                        _fontStyle |= FontStyle.Italic;
                        break;
                    case 4:
                        // Underscore
                        _fontStyle |= FontStyle.Underline;
                        break;
                    case 5:
                        // Undocumented: Blinking on
                        break;
                    case 6:
                        // Undocumented: Rapid blink
                        break;
                    case 7:
                        // Exchange foreground and background
                        var tmp = _colorBackground;
                        _colorBackground = _colorForeground;
                        _colorForeground = tmp;
                        break;
                    case 8:
                        // Undocumented: Hidden
                        _colorForeground = _colorBackground;
                        break;
                    case 9:
                        // Undocumented: Strikethrough
                        _fontStyle |= FontStyle.Strikeout;
                        break;
                    case 10:
                        // Undocumented: Select primary font
                        break;
                    case 11:
                        // Undocumented: Select alternate font 1
                        break;
                    case 12:
                        // Undocumented: Select alternate font 2
                        break;
                    case 13:
                        // Undocumented: Select alternate font 3
                        break;
                    case 14:
                        // Undocumented: Select alternate font 4
                        break;
                    case 15:
                        // Undocumented: Select alternate font 5
                        break;
                    case 16:
                        // Undocumented: Select alternate font 6
                        break;
                    case 17:
                        // Undocumented: Select alternate font 7
                        break;
                    case 18:
                        // Undocumented: Select alternate font 8
                        break;
                    case 19:
                        // Undocumented: Select alternate font 9
                        break;
                    case 20:
                        // Undocumented: Fraktur
                        break;
                    case 21:
                        // Undocumented: Doubleunderscore
                        break;
                    case 22:
                        // Normal (neither bold nor faint)
                        _fontStyle &= ~FontStyle.Bold;
                        break;
                    case 23:
                        // Not italic, not Fraktur
                        _fontStyle &= ~FontStyle.Italic;
                        break;
                    case 24:
                        // no underline
                        _fontStyle &= ~FontStyle.Underline;
                        break;
                    case 25:
                        // Undocumented: Blinking off
                        break;
                    case 26:
                        // Undocumented: Proportional spacing (ITU T.61 and T.416)
                        break;
                    case 27:
                        // Undocumented: Positive image
                        break;
                    case 28:
                        // Undocumented: Visible
                        break;
                    case 29:
                        // no strikethrough
                        _fontStyle &= ~FontStyle.Strikeout;
                        break;
                    case 30:
                        // Foreground colours
                        _colorForeground = ColorUtils.GetStandardColor(0);
                        break;
                    case 31:
                        _colorForeground = ColorUtils.GetStandardColor(1);
                        break;
                    case 32:
                        _colorForeground = ColorUtils.GetStandardColor(2);
                        break;
                    case 33:
                        _colorForeground = ColorUtils.GetStandardColor(3);
                        break;
                    case 34:
                        _colorForeground = ColorUtils.GetStandardColor(4);
                        break;
                    case 35:
                        _colorForeground = ColorUtils.GetStandardColor(5);
                        break;
                    case 36:
                        _colorForeground = ColorUtils.GetStandardColor(6);
                        break;
                    case 37:
                        _colorForeground =ColorUtils.GetStandardColor(7);
                        break;
                    case 38:
                        // When the entry has no ':', IndexOf gives -1, so the whole entry text is
                        // passed to ParseColor.
                        _colorForeground = ColorUtils.ParseColor(att.Substring(att.IndexOf(':') + 1));
                        break;
                    case 39:
                        // Default foreground color
                        _colorForeground = ColorUtils.GetStandardColor(MainWindow.ConfigManager.DefaultFgColorIndex);
                        break;
                    case 40:
                        // Background colours
                        _colorBackground = ColorUtils.GetStandardColor(0);
                        break;
                    case 41:
                        _colorBackground = ColorUtils.GetStandardColor(1);
                        break;
                    case 42:
                        _colorBackground = ColorUtils.GetStandardColor(2);
                        break;
                    case 43:
                        _colorBackground = ColorUtils.GetStandardColor(3);
                        break;
                    case 44:
                        _colorBackground = ColorUtils.GetStandardColor(4);
                        break;
                    case 45:
                        _colorBackground = ColorUtils.GetStandardColor(5);
                        break;
                    case 46:
                        _colorBackground = ColorUtils.GetStandardColor(6);
                        break;
                    case 47:
                        _colorBackground = ColorUtils.GetStandardColor(7);
                        break;
                    case 48:
                        _colorBackground = ColorUtils.ParseColor(att.Substring(att.IndexOf(':') + 1));
                        break;
                    case 49:
                        // Default background color
                        _colorBackground = ColorUtils.GetStandardColor(MainWindow.ConfigManager.DefaultBgColorIndex);
                        break;
                    case 90:
                        _colorForeground = ColorUtils.GetStandardColor(8);
                        break;
                    case 91:
                        _colorForeground = ColorUtils.GetStandardColor(9);
                        break;
                    case 92:
                        _colorForeground = ColorUtils.GetStandardColor(10);
                        break;
                    case 93:
                        _colorForeground = ColorUtils.GetStandardColor(11);
                        break;
                    case 94:
                        _colorForeground = ColorUtils.GetStandardColor(12);
                        break;
                    case 95:
                        _colorForeground = ColorUtils.GetStandardColor(13);
                        break;
                    case 96:
                        _colorForeground = ColorUtils.GetStandardColor(14);
                        break;
                    case 97:
                        _colorForeground = ColorUtils.GetStandardColor(15);
                        break;
                    case 100:
                        _colorBackground = ColorUtils.GetStandardColor(8);
                        break;
                    case 101:
                        _colorBackground = ColorUtils.GetStandardColor(9);
                        break;
                    case 102:
                        _colorBackground = ColorUtils.GetStandardColor(10);
                        break;
                    case 103:
                        _colorBackground = ColorUtils.GetStandardColor(11);
                        break;
                    case 104:
                        _colorBackground = ColorUtils.GetStandardColor(12);
                        break;
                    case 105:
                        _colorBackground = ColorUtils.GetStandardColor(13);
                        break;
                    case 106:
                        _colorBackground = ColorUtils.GetStandardColor(14);
                        break;
                    case 107:
                        _colorBackground = ColorUtils.GetStandardColor(15);
                        break;
                }
            }
        }

        /// <summary>
        /// 1 pushes a snapshot and 0 pops one if any exist; other values do nothing. charNumberSet
        /// is passed by reference so that a restore can hand the saved character-set state back to
        /// the caller.
        /// </summary>
        public void SaveRestoreScreen(int saveOrRestore, ref SequencesParser.CharNumberSet charNumberSet)
        {
            switch (saveOrRestore)
            {
                case 0:
                    if (_savedScreens.Count == 0)
                    {
                        break;
                    }
                    RestoreScreen(ref charNumberSet);
                    break;
                case 1:
                    SaveScreen(charNumberSet);
                    break;
            }
        }

        /// <summary>
        /// Stores a private copy of the cells together with the grid size, cursor, attributes and
        /// character set. Once MaxSavedScreens snapshots are held, the save is skipped.
        /// </summary>
        private void SaveScreen(SequencesParser.CharNumberSet charNumberSet)
        {
            if (_savedScreens.Count >= MaxSavedScreens)
            {
                return;
            }

            var screenCopy = new ScreenCopy
            {
                Columns = _columns,
                Lines = _lines,
                CursorPositionX = _cursorPositionX,
                CursorPositionY = _cursorPositionY,
                FontStyle = _fontStyle,
                CharNumberSet = charNumberSet,
                ColorForeground = _colorForeground,
                ColorBackground = _colorBackground
            };

            screenCopy.SetData(_terminalCells);

            _savedScreens.Push(screenCopy);
        }

        /// <summary>
        /// The snapshot is laid onto the current grid using its own saved dimensions. This lines up
        /// even after a resolution change: the overlap is copied and the rest is filled with
        /// default blanks. Cursor values are clamped; the scroll region and the saved cursor slots
        /// stay as they are.
        /// </summary>
        private void RestoreScreen(ref SequencesParser.CharNumberSet charNumberSet)
        {
            var screenCopy = _savedScreens.Pop();
            RestorePrevScreen(_columns, _lines, ref _terminalCells, screenCopy.Columns, screenCopy.Lines, screenCopy.TerminalCells);

            _fontStyle = screenCopy.FontStyle;
            charNumberSet = screenCopy.CharNumberSet;
            _colorForeground = screenCopy.ColorForeground;
            _colorBackground = screenCopy.ColorBackground;
            _cursorPositionX = ValidateX(screenCopy.CursorPositionX);
            _cursorPositionY = ValidateY(screenCopy.CursorPositionY);

            _pictureBoxTerminal.Invalidate();
        }

        /// <summary>
        /// One entry of the saved-screen stack. Columns and Lines record the stride the cell copy
        /// was taken with.
        /// </summary>
        private struct ScreenCopy
        {
            public Color ColorBackground { get; set; }
            public Color ColorForeground { get; set; }
            public int Columns { get; set; }
            public int CursorPositionX { get; set; }
            public int CursorPositionY { get; set; }
            public FontStyle FontStyle { get; set; }
            public SequencesParser.CharNumberSet CharNumberSet { get; set; }
            public int Lines { get; set; }
            public OutputCell[] TerminalCells { get; private set; }

            /// <summary>
            /// OutputCell is a value type, so the copied array is independent of later writes to
            /// the live screen.
            /// </summary>
            internal void SetData(OutputCell[] terminalCells)
            {
                TerminalCells = new OutputCell[terminalCells.Length];
                Array.Copy(terminalCells, TerminalCells, terminalCells.Length);
            }
        }

        /// <summary>
        /// One screen cell. The defaults give a blank space in regular style.
        /// </summary>
        public struct OutputCell
        {
            public Color ForegroundColor;
            public Color BackgroundColor;
            public char Character;
            public FontStyle FontStyle;

            public OutputCell(Color fg, Color bg, char character = ' ', FontStyle fontStyle = FontStyle.Regular)
            {
                ForegroundColor = fg;
                BackgroundColor = bg;
                Character = character;
                FontStyle = fontStyle;
            }
        }

        /// <summary>
        /// Returns true when the caller should report the press, with cellX and cellY as 1-based
        /// cells. A reportable press in extended mode returns before any selection work. Otherwise
        /// a left press sets a new selection anchor on the 0-based cell and hides any visible
        /// selection.
        /// </summary>
        public bool Down(int x, int y, GeneralUtils.MouseButtons mouseButtons, out int cellX, out int cellY)
        {
            PixelCoordinatesToCellCoordinates(x, y, out cellX, out cellY);
            if (SendEvents || SendEventsExt)
            {
                // A press is recorded only when it differs from the last event in cell, button or
                // kind, so repeats are not reported twice.
                if (cellX != _lastEventX || cellY != _lastEventY || mouseButtons != _lastEventButton || _lastEventId != 1)
                {
                    _lastEventX = cellX;
                    _lastEventY = cellY;
                    _lastEventButton = mouseButtons;
                    _lastEventId = 1;
                    if (SendEventsExt)
                    {
                        switch (mouseButtons)
                        {
                            case GeneralUtils.MouseButtons.Left:
                            case GeneralUtils.MouseButtons.Right:
                            case GeneralUtils.MouseButtons.Middle:
                                return true;
                            default:
                                return false;
                        }
                    }
                }
            }

            if (mouseButtons != GeneralUtils.MouseButtons.Left)
            {
                return false;
            }

            // Subtracting 1 turns the 1-based cell into the 0-based selection coordinates.
            _selectStartX = cellX - 1;
            _selectStartY = cellY - 1;
            _selectEndX = _selectStartX;
            _selectEndY = _selectStartY;
            VisualSelection = false;
            return false;
        }

        /// <summary>
        /// A release at the same cell with the same button as the last release is dropped. Every
        /// other release is recorded, even with reporting off, and reported only in extended mode.
        /// The selection survives the release.
        /// </summary>
        public bool Up(int x, int y, GeneralUtils.MouseButtons mouseButtons, out int cellX, out int cellY)
        {
            PixelCoordinatesToCellCoordinates(x, y, out cellX, out cellY);
            if (cellX == _lastEventX && cellY == _lastEventY && mouseButtons == _lastEventButton && _lastEventId == 3)
            {
                return false;
            }

            _lastEventX = cellX;
            _lastEventY = cellY;
            _lastEventButton = mouseButtons;
            _lastEventId = 3;

            if (!SendEventsExt)
            {
                return false;
            }

            switch (mouseButtons)
            {
                case GeneralUtils.MouseButtons.Left:
                case GeneralUtils.MouseButtons.Right:
                case GeneralUtils.MouseButtons.Middle:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Reports moves in extended mode, including moves with no button held. Otherwise a
        /// left-button drag from a set anchor drives the selection. The first move off the anchor
        /// only makes the selection visible; after that, the end follows the pointer. Example:
        /// anchor and end at column 5, pointer on 1-based column 9: r = 9 - 5 - 1 = 3, so the end
        /// moves to column 8.
        /// </summary>
        public bool Moving(int x, int y, GeneralUtils.MouseButtons mouseButtons, out int cellX, out int cellY)
        {
            var sendEvent = false;

            PixelCoordinatesToCellCoordinates(x, y, out cellX, out cellY);
            if (SendEvents || SendEventsExt)
            {
                if (cellX != _lastEventX || cellY != _lastEventY || mouseButtons != _lastEventButton || _lastEventId != 2)
                {
                    _lastEventX = cellX;
                    _lastEventY = cellY;
                    _lastEventButton = mouseButtons;
                    _lastEventId = 2;
                    if (SendEventsExt)
                    {
                        switch (mouseButtons)
                        {
                            case GeneralUtils.MouseButtons.None:
                            case GeneralUtils.MouseButtons.Left:
                            case GeneralUtils.MouseButtons.Right:
                            case GeneralUtils.MouseButtons.Middle:
                                sendEvent = true;
                                break;
                        }
                    }
                }
            }

            if (mouseButtons != GeneralUtils.MouseButtons.Left || SendEventsExt || (_selectStartX < 0 || _selectStartY < 0))
            {
                return sendEvent;
            }

            if (!VisualSelection)
            {
                if (cellX - 1 == _selectStartX && cellY - 1 == _selectStartY)
                {
                    return sendEvent;
                }
                // At this moment the end is still the anchor, so only the anchor cell and its
                // neighbours are repainted to show it inverted.
                InvalidateCells(new Point(_selectStartX, _selectStartY), new Point(_selectStartX + 1, _selectStartY + 1));
                _selectEndX = _selectStartX;
                _selectEndY = _selectStartY;
                VisualSelection = true;
            }
            else
            {
                var r = cellX - _selectEndX - 1;
                if (r > 0)
                {
                    HorizontalInc(r);
                }
                else if (r < 0)
                {
                    HorizontalDec(r);
                }
                r = cellY - _selectEndY - 1;
                if (r > 0)
                {
                    VerticalInc(r);
                }
                else if (r < 0)
                {
                    VerticalDec(r);
                }
            }
            return sendEvent;
        }

        /// <summary>
        /// Uses the cell of the last recorded mouse event. A click is not reported while reporting
        /// is off or while a selection is visible, so a drag-select does not also send a click.
        /// </summary>
        public bool MouseClick(GeneralUtils.MouseButtons mouseButtons, out int cellX, out int cellY)
        {
            cellX = _lastEventX;
            cellY = _lastEventY;

            if (!SendEvents && !SendEventsExt)
            {
                return false;
            }

            if (VisualSelection)
            {
                return false;
            }

            switch (mouseButtons)
            {
                case GeneralUtils.MouseButtons.Left:
                case GeneralUtils.MouseButtons.Right:
                case GeneralUtils.MouseButtons.Middle:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Like MouseClick, but a visible selection does not stop the report.
        /// </summary>
        public bool MouseDoubleClick(GeneralUtils.MouseButtons mouseButtons, out int cellX, out int cellY)
        {
            cellX = _lastEventX;
            cellY = _lastEventY;

            if (!SendEvents && !SendEventsExt)
            {
                return false;
            }

            switch (mouseButtons)
            {
                case GeneralUtils.MouseButtons.Left:
                case GeneralUtils.MouseButtons.Right:
                case GeneralUtils.MouseButtons.Middle:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Converts coordinates only; scroll handling is left to the caller.
        /// </summary>
        public void Wheel(int x, int y, out int cellX, out int cellY)
        {
            PixelCoordinatesToCellCoordinates(x, y, out cellX, out cellY);
        }

        /// <summary>
        /// Stores the list as given, with no copy; types other than "TEXT" and "FILE" are ignored.
        /// The rectangles are compared against the cell coordinates that IsDroppable receives.
        /// </summary>
        public void SetDropAreas(List<Rectangle> areas, string type)
        {
            if(type == "TEXT")
            {
                _dropAreasTxt = areas;
            }else if(type == "FILE")
            {
                _dropAreasFile = areas;
            }
        }

        public void RemoveDropAreas()
        {
            _dropAreasTxt = null;
            _dropAreasFile = null;
        }

        /// <summary>
        /// With no list of either type, drops are allowed everywhere. Once any list exists, a type
        /// without a list allows nowhere. "" checks both lists, and any other type throws.
        /// Rectangle.Contains excludes the right and bottom edges: an area (10, 5, 20, 3) accepts x
        /// 10..29 and y 5..7.
        /// </summary>
        public bool IsDroppable(int cellX, int cellY, string type)
        {
            if (_dropAreasTxt == null && _dropAreasFile == null)
            {
                return true;
            }

            IEnumerable<Rectangle> areasToCheck;
            switch (type)
            {
                case "TEXT":
                    areasToCheck = _dropAreasTxt ?? Enumerable.Empty<Rectangle>();
                    break;
                case "FILE":
                    areasToCheck = _dropAreasFile ?? Enumerable.Empty<Rectangle>();
                    break;
                case "":
                    areasToCheck = (_dropAreasTxt ?? Enumerable.Empty<Rectangle>()).Concat(_dropAreasFile ?? Enumerable.Empty<Rectangle>());
                    break;
                default:
                    throw new NotImplementedException();
            }

            foreach (var rectangle in areasToCheck)
            {
                if (rectangle.Contains(cellX, cellY))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Scans from the right for the first column whose left edge lies strictly left of the
        /// pixel and returns that column as a 1-based index; rows work the same way. With 10-pixel
        /// cells, x 25 gives column 3 and x 20 gives column 2, so a boundary pixel belongs to the
        /// cell on its left. Pixels at or before 0 give 1, and pixels past the grid give the last
        /// cell.
        /// </summary>
        public void PixelCoordinatesToCellCoordinates(int x, int y, out int xCell, out int yCell)
        {
            xCell = 1;
            for (var i = _columns - 1; i >= 0; i--)
            {
                if (x > _columnsOffsets[i])
                {
                    xCell = i + 1;
                    break;
                }
            }
            
            yCell = 1;
            for (var i = _lines - 1; i >= 0; i--)
            {
                if (y > _linesOffsets[i])
                {
                    yCell = i + 1;
                    break;
                }
            }
        }

        /// <summary>
        /// Moves the end right by up to r cells, stopping at the last column, and repaints the
        /// column whose selection state changed across the rows spanned. While the end is still at
        /// or left of the anchor, that column is the one just left behind (end - 1) and now
        /// unselected; past the anchor, it is the newly added column.
        /// </summary>
        private void HorizontalInc(int r)
        {
            for (var i = 0; i < r; i++)
            {
                if (_selectEndX == _columns - 1)
                {
                    break;
                }

                _selectEndX++;

                if (_selectEndX <= _selectStartX)
                {
                    InvalidateCells(new Point(_selectEndX - 1, Math.Min(_selectStartY, _selectEndY)), new Point(_selectEndX - 1, Math.Max(_selectStartY, _selectEndY)));
                }
                else
                {
                    InvalidateCells(new Point(_selectEndX, Math.Min(_selectStartY, _selectEndY)), new Point(_selectEndX, Math.Max(_selectStartY, _selectEndY)));
                }
            }
        }

        /// <summary>
        /// Receives the negative step from Moving and takes its magnitude; it mirrors
        /// HorizontalInc, stopping at column 0 and repainting the column just left behind or just
        /// added.
        /// </summary>
        private void HorizontalDec(int r)
        {
            r = Math.Abs(r);
            for (var i = 1; i <= r; i++)
            {
                if (_selectEndX == 0)
                {
                    break;
                }

                _selectEndX--;

                if (_selectEndX >= _selectStartX)
                {
                    InvalidateCells(new Point(_selectEndX + 1, Math.Min(_selectStartY, _selectEndY)), new Point(_selectEndX + 1, Math.Max(_selectStartY, _selectEndY)));
                }
                else
                {
                    InvalidateCells(new Point(_selectEndX, Math.Min(_selectStartY, _selectEndY)), new Point(_selectEndX, Math.Max(_selectStartY, _selectEndY)));
                }
            }
        }

        /// <summary>
        /// Moves the end down row by row, stopping at the last line; the repainted row is the one
        /// left behind while the end is at or above the anchor, otherwise the newly added row.
        /// </summary>
        private void VerticalInc(int r)
        {
            for (var i = 1; i <= r; i++)
            {
                if (_selectEndY == _lines - 1)
                {
                    break;
                }

                _selectEndY++;

                if (_selectEndY <= _selectStartY)
                {
                    InvalidateCells(new Point(Math.Min(_selectStartX, _selectEndX), _selectEndY - 1), new Point(Math.Max(_selectStartX, _selectEndX), _selectEndY - 1));
                }
                else
                {
                    InvalidateCells(new Point(Math.Min(_selectStartX, _selectEndX), _selectEndY), new Point(Math.Max(_selectStartX, _selectEndX), _selectEndY));
                }
            }
        }

        /// <summary>
        /// Mirror of VerticalInc for upward moves. It stops at row 0 and takes the magnitude of the
        /// negative step it receives.
        /// </summary>
        private void VerticalDec(int r)
        {
            r = Math.Abs(r);
            for (var i = 1; i <= r; i++)
            {
                if (_selectEndY == 0)
                {
                    break;
                }

                _selectEndY--;

                if (_selectEndY >= _selectStartY)
                {
                    InvalidateCells(new Point(Math.Min(_selectStartX, _selectEndX), _selectEndY + 1), new Point(Math.Max(_selectStartX, _selectEndX), _selectEndY + 1));
                }
                else
                {
                    InvalidateCells(new Point(Math.Min(_selectStartX, _selectEndX), _selectEndY), new Point(Math.Max(_selectStartX, _selectEndX), _selectEndY));
                }
            }
        }

        /// <summary>
        /// True as soon as a left press has set an anchor, even before any drag has made the
        /// selection visible.
        /// </summary>
        public bool SelectionStarted()
        {
            return VisualSelection || _selectStartX >= 0 || _selectStartY >= 0;
        }


        /// <summary>
        /// The whole surface is repainted because the inverted cells may lie anywhere.
        /// </summary>
        public void ClearSelection()
        {
            MouseSelInit();
            _pictureBoxTerminal.Invalidate();
        }

        /// <summary>
        /// Orders the corners so start is top-left and end bottom-right. The new start is computed
        /// before any field changes, and the end is updated while the old start is still in place.
        /// Example: start (8, 6) and end (3, 2) become start (3, 2) and end (8, 6).
        /// </summary>
        private void MouseSelCoords()
        {
            var startX = _selectEndX > _selectStartX ? _selectStartX : _selectEndX;
            var startY = _selectEndY > _selectStartY ? _selectStartY : _selectEndY;

            _selectEndX = _selectEndX < _selectStartX ? _selectStartX : _selectEndX;
            _selectEndY = _selectEndY < _selectStartY ? _selectStartY : _selectEndY;

            _selectStartX = startX;
            _selectStartY = startY;
        }

        /// <summary>
        /// -1 in all four fields marks no selection; Moving will not extend the selection from this
        /// state.
        /// </summary>
        private void MouseSelInit()
        {
            _selectStartX = -1;
            _selectStartY = -1;
            _selectEndX = _selectStartX;
            _selectEndY = _selectStartY;
            VisualSelection = false;
        }

        /// <summary>
        /// The printer job reads the live cell array with the current row width. Only the
        /// no-printer state shows an error; any other state ends silently.
        /// </summary>
        public void PrintScreen()
        {
            using (var printScreen = new PrintScreen(_columns, _terminalCells))
            {
                printScreen.Init();
                switch (printScreen.CurrentPrintTaskState)
                {
                    case PrintBase.PrintTaskState.Initialized:
                        printScreen.DoPrintScreen();
                        break;
                    case PrintBase.PrintTaskState.NoPrinterAvailable:
                        WindowsFormsUtils.ShowErrorMessageBox(Strings.NoPrinterAvailable, Strings.PrintError);
                        break;
                }
            }
        }

        /// <summary>
        /// Reads the selected rectangle row by row, trims trailing spaces from each row and joins
        /// the rows with CRLF, with no newline after the last row. It then clears the selection.
        /// Example: columns 2..5 holding "ab  " and "cd e" give "ab\r\ncd e".
        /// </summary>
        public string GetAndClearSelection()
        {
            MouseSelCoords();

            var selection = "";

            for (var i = _selectStartY; i <= _selectEndY; i++)
            {
                var line = "";
                for (var j = _selectStartX; j <= _selectEndX; j++)
                {
                    line += _terminalCells[i * _columns + j].Character.ToString(CultureInfo.InvariantCulture);
                }
                line = line.TrimEnd(' ');
                if (i < _selectEndY)
                {
                    line += "\r\n";
                }

                selection += line;
            }

            ClearSelection();
            return selection;
        }

        /// <summary>
        /// Turns an inclusive cell rectangle into a pixel rectangle one cell larger on each side,
        /// clamped to the grid. This matches the one-cell widening PaintTerminal uses for text.
        /// Example with 10-pixel cells: cell (5, 3) invalidates x 40..70 and y 20..50.
        /// </summary>
        private void InvalidateCells(Point upperLeftPoint, Point bottomRightPoint)
        {
            var startPixelX = _columnsOffsets[Math.Max(upperLeftPoint.X - 1, 0)];
            var startPixelY = _linesOffsets[Math.Max(upperLeftPoint.Y - 1, 0)];
            var lenPixelX = _columnsOffsets[Math.Min(bottomRightPoint.X + 2, _columns)] - startPixelX;
            var lenPixelY = _linesOffsets[Math.Min(bottomRightPoint.Y + 2, _lines)] - startPixelY;
            _pictureBoxTerminal.Invalidate(new Rectangle(startPixelX, startPixelY, lenPixelX, lenPixelY));
        }
    }
}
