using System;
using System.Drawing;
using System.Drawing.Printing;

namespace Evdenia.Print
{
    /// <summary>
    /// Common properties, methods for various printing tasks.
    /// </summary>
    abstract class PrintBase : IDisposable
    {
        /// <summary>
        /// States of the current print task.
        /// </summary>
        public enum PrintTaskState
        {
            /// <summary>
            /// Class created without further initialization.
            /// </summary>
            Created,

            /// <summary>
            /// Class initialized without any further state, it is ready to be used.
            /// </summary>
            Initialized,

            /// <summary>
            /// It was not possible to initialize printing, because no printer device is available.
            /// Not an error by itself, just a special state.
            /// </summary>
            NoPrinterAvailable,

            /// <summary>
            /// Invalid printer device name, not valid on the current system (can't be found between the installed printer devices).
            /// </summary>
            InvalidPrinterName
        }

        /// <summary>
        /// A fixed-width font keeps every terminal cell the same width, so columns line up on
        /// paper.
        /// </summary>
        protected const string PrintFontName = "Courier New";

        /// <summary>
        /// Print pages are laid out in points.
        /// </summary>
        protected const int PointsPerInch = 72;
        protected PrintDocument PrintDocument;
        protected Point PrinterDpi;
        protected Point PrintAreaSize;
        protected PointF CurrentCoordinates;
        protected Color CurrentFgColor;
        protected FontFlags CurrentFontFlags;
        protected PointF CurrentCharSize;
        protected float CurrentSpacing;
        protected Graphics CurrentPageGraphics;

        protected PrintBase()
        {
        }

        /// <summary>
        /// States of the font output as it is requested by the controller terminal.
        /// </summary>
        [Flags]
        protected enum FontStretch
        {
            /// <summary>
            /// Pica is zero, so a FontFlags left at its default means no stretch; PrintScreen
            /// applies horizontal scaling for any other value.
            /// </summary>
            Pica = 0,
            Elite = 1,
            Condensed = 2,
            TwentyCharsPerInch = 4,
            User = 8
        }

        protected enum FontSpacing
        {
            SixCharsPerInch = 0,
            EightCharsPerInch = 1
        }

        protected struct FontFlags
        {
            public bool Subscript;
            public bool Superscript;
            public float UserFontWidth;
            public float UserFontHeight;
            public string FontName;
            public FontStyle FontStyle;
            public FontStretch FontStretch;
            public FontSpacing FontSpacing;
            public float ExtraWidthScale;
        }

        /// <summary>
        /// Set by Init; callers check it before printing, because PrintDocument is only created in
        /// the Initialized state.
        /// </summary>
        public PrintTaskState CurrentPrintTaskState { get; protected set; }

        protected readonly Color DefaultFgColor = Color.Black;

        #region IDisposable Support

        private bool _disposedValue; // To detect redundant calls

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// The flag makes repeated Dispose calls harmless; the document is released only on the
        /// first call with disposing set.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    // PrintDocument stays null when Init found no printer, hence the
                    // null-conditional call.
                    PrintDocument?.Dispose();
                }
            }

            _disposedValue = true;
        }

        #endregion
    }
}
