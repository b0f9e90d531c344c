/*
 * Converts between colour values and the program's representations: a 16-entry palette by index,
 * an inversion, and parsing of comma-separated RGB text.
 */
using System.Drawing;

namespace Evdenia.Utils
{
    internal class ColorUtils
    {
        public static Color GetStandardColor(byte index)
        {
            // Indices 0–7 use intensity 192, 8 is a dark grey and 9–15 use full 255. Any other
            // index returns Color.Empty.
            return index switch
            {
                0 => Color.FromArgb(0, 0, 0),
                1 => Color.FromArgb(192, 0, 0),
                2 => Color.FromArgb(0, 192, 0),
                3 => Color.FromArgb(192, 192, 0),
                4 => Color.FromArgb(0, 0, 192),
                5 => Color.FromArgb(192, 0, 192),
                6 => Color.FromArgb(0, 192, 192),
                7 => Color.FromArgb(192, 192, 192),
                8 => Color.FromArgb(96, 96, 96),
                9 => Color.FromArgb(255, 0, 0),
                10 => Color.FromArgb(0, 255, 0),
                11 => Color.FromArgb(255, 255, 0),
                12 => Color.FromArgb(0, 0, 255),
                13 => Color.FromArgb(255, 0, 255),
                14 => Color.FromArgb(0, 255, 255),
                15 => Color.FromArgb(255, 255, 255),
                _ => Color.Empty,
            };
        }

        public static Color InvertColor(Color color)
        {
            // Alpha is not kept, so the result is opaque; for example, (192, 0, 0) becomes (63,
            // 255, 255).
            return Color.FromArgb(255 - color.R, 255 - color.G, 255 - color.B);
        }

        public static Color ParseColor(string s)
        {
            // Expects "r,g,b". Fewer than three parts throws IndexOutOfRangeException, and extra
            // parts are ignored.
            string[] parts = s.Split(',');
            int red = StringUtils.StringToInt(parts[0]);
            int green = StringUtils.StringToInt(parts[1]);
            int blue = StringUtils.StringToInt(parts[2]);
            return Color.FromArgb(red, green, blue);
        }
    }
}
