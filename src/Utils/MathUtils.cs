/*
 * Converts doubles to ints by floor, ceiling or rounding, and converts inch and DPI measures;
 * Convert.ToInt32 throws OverflowException for results outside the int range.
 */
using System;

namespace Evdenia.Utils
{
    internal class MathUtils
    {
        public static int IntFloor(double number)
        {
            return Convert.ToInt32(Math.Floor(number));
        }

        /// <summary>
        /// Halves round away from zero, so 2.5 gives 3 and -2.5 gives -3, instead of rounding to
        /// even.
        /// </summary>
        public static int IntRound(double number)
        {
            return Convert.ToInt32(Math.Round(number, MidpointRounding.AwayFromZero));
        }

        public static int IntCeil(double number)
        {
            return Convert.ToInt32(Math.Ceiling(number));
        }

        public static int InchesToPixelsFloor(double inches, int dpi)
        {
            return IntFloor(inches * dpi);
        }

        public static float DpiToDpcm(float dpi)
        {
            return dpi / 2.54f;
        }
    }
}
