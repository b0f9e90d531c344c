/*
 * Culture-invariant string helpers: parsing and formatting ints, prefix, suffix and equality tests
 * that return false for a null first string, and counting CRLF pairs.
 */
using System;
using System.Globalization;

namespace Evdenia.Utils
{
    internal class StringUtils
    {
        /// <summary>
        /// Counts non-overlapping "\r\n" pairs, with the extra i++ skipping the \n just matched.
        /// "a\r\nb\r\n" gives 2, and a lone \n or \r is not counted.
        /// </summary>
        public static int CountCrLf(string s)
        {
            var linesCount = 0;

            for (var i = 0; i < s.Length - 1; i++)
            {
                if (s.Substring(i, 2) == "\r\n")
                {
                    linesCount++;
                    i++;
                }
            }

            return linesCount;
        }

        public static int StringToInt(string s)
        {
            try
            {
                // null parses as 0. Text that is not an Int32, such as "12a" or "3000000000", is
                // rethrown as ArgumentException with the original as its inner exception.
                return int.Parse(s ?? "0", CultureInfo.InvariantCulture);
            }
            catch (Exception e) when (e is FormatException || e is OverflowException)
            {
                throw new ArgumentException(Properties.Strings.ValueIsNotInt32, e);
            }


        }

        public static string IntToString(int i)
        {
            return i.ToString(CultureInfo.InvariantCulture);
        }

        public static bool StartsWith(string s, string start)
        {
            return s?.StartsWith(start, StringComparison.InvariantCulture) ?? false;
        }

        public static bool EndsWith(string s, string end)
        {
            return s?.EndsWith(end, StringComparison.InvariantCulture) ?? false;
        }

        /// <summary>
        /// Returns false whenever s1 is null, even when s2 is null too.
        /// </summary>
        public static bool Equals(string s1, string s2)
        {
            return s1?.Equals(s2, StringComparison.InvariantCulture) ?? false;
        }

        /// <summary>
        /// Parse seconds as string and convert to miliseconds, where negative values will return defaultValue, 0 seconds will be return -1
        /// </summary>
        public static int ParseSecondsAsMiliseconds(string s, int defaultValue)
        {
            // Unlike StringToInt, bad or null text throws FormatException or ArgumentNullException
            // directly. Examples: "5" gives 5000, "0" gives -1 and "-3" gives defaultValue.
            var seconds = int.Parse(s, CultureInfo.InvariantCulture);

            if (seconds == 0)
            {
                return -1;
            }

            return seconds > 0 ? seconds * 1000 : defaultValue;
        }

    }
}
