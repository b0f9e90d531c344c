/*
 * Converts text between .NET strings and the byte encodings the program supports, selected through
 * the CodePage enum, which StringToCodePage fills from its setting strings. It also wraps strings
 * as UTF-8 Base64 and maps bytes in the upper half of the DOS character set to box-drawing and
 * symbol characters. It checks whether a character is one of those line or block characters and
 * reduces strings to printable ASCII.
 */
using System;
using System.Linq;
using System.Text;

namespace Evdenia.Utils
{
    internal class EncodingUtils
    {
        public enum CodePage
        {
            Iso88592,
            Cp437,
            Cp852,
            Cp1250,
            Utf8,
        }

        public static string BytesToString(byte[] bytes, CodePage codePage)
        {
            // Each member picks an encoding by its .NET name, and Encoding.GetEncoding throws
            // ArgumentException when the runtime does not know that name. The default branch is
            // reached only by a value cast from outside the enum.
            return codePage switch
            {
                CodePage.Iso88592 => Encoding.GetEncoding("iso-8859-2").GetString(bytes),
                CodePage.Cp437 => Encoding.GetEncoding("IBM437").GetString(bytes),
                CodePage.Cp852 => Encoding.GetEncoding("ibm852").GetString(bytes),
                CodePage.Cp1250 => Encoding.GetEncoding("windows-1250").GetString(bytes),
                CodePage.Utf8 => Encoding.UTF8.GetString(bytes),
                _ => throw new Exception(Properties.Strings.CodePageNotSupported),
            };
        }

        public static byte[] StringToBytes(string s, CodePage codePage)
        {
            return codePage switch
            {
                CodePage.Iso88592 => Encoding.GetEncoding("iso-8859-2").GetBytes(s),
                CodePage.Cp437 => Encoding.GetEncoding("IBM437").GetBytes(s),
                CodePage.Cp852 => Encoding.GetEncoding("ibm852").GetBytes(s),
                CodePage.Cp1250 => Encoding.GetEncoding("windows-1250").GetBytes(s),
                CodePage.Utf8 => Encoding.UTF8.GetBytes(s),
                _ => throw new Exception(Properties.Strings.CodePageNotSupported),
            };
        }

        public static string StringToUtf8Base64(string s)
        {
            // Base64FormattingOptions.None keeps the result on one line, with no inserted breaks.
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(s), Base64FormattingOptions.None);
        }

        public static string StringFromUtf8Base64(string s)
        {
            try
            {
                // Encoding.UTF8 replaces invalid byte sequences rather than throwing, so only
                // malformed Base64 or a null argument reaches the catch. Null qualifies because
                // ArgumentNullException derives from ArgumentException.
                byte[] bytes = Convert.FromBase64String(s);
                return Encoding.UTF8.GetString(bytes);
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException)
            {
                throw new ArgumentException(Properties.Strings.ParamNotInUtf8Base64, e);
            }
        }

        public static bool IsSemiGraphical(char ch)
        {
            // True exactly for the shading, line and block characters that SemiGraphicsToChar
            // returns for bytes 176–223, plus the square from 254. The arrows and symbols from
            // 224–253 give false.
            switch (ch)
            {
                case '░':
                case '▒':
                case '▓':
                case '│':
                case '┤':
                case '╡':
                case '╢':
                case '╖':
                case '╕':
                case '╣':
                case '║':
                case '╗':
                case '╝':
                case '╜':
                case '╛':
                case '┐':
                case '└':
                case '┴':
                case '┬':
                case '├':
                case '─':
                case '┼':
                case '╞':
                case '╟':
                case '╚':
                case '╔':
                case '╩':
                case '╦':
                case '╠':
                case '═':
                case '╬':
                case '╧':
                case '╨':
                case '╤':
                case '╥':
                case '╙':
                case '╘':
                case '╒':
                case '╓':
                case '╫':
                case '╪':
                case '┘':
                case '┌':
                case '█':
                case '▄':
                case '▌':
                case '▐':
                case '▀':
                case '■':
                    return true;
                default:
                    return false;
            }
        }

        public static char SemiGraphicsToChar(byte b)
        {
            // Bytes 0–127 pass through as the same code unit; for example, 65 gives 'A'.
            if (b <= 127)
            {
                return (char)b;
            }

            // Bytes 176–254 map to one character each; for example, 205 gives '═'. Bytes 128–175
            // and 255 fall through to '\0'.
            return b switch
            {
                176 => '░',
                177 => '▒',
                178 => '▓',
                179 => '│',
                180 => '┤',
                181 => '╡',
                182 => '╢',
                183 => '╖',
                184 => '╕',
                185 => '╣',
                186 => '║',
                187 => '╗',
                188 => '╝',
                189 => '╜',
                190 => '╛',
                191 => '┐',
                192 => '└',
                193 => '┴',
                194 => '┬',
                195 => '├',
                196 => '─',
                197 => '┼',
                198 => '╞',
                199 => '╟',
                200 => '╚',
                201 => '╔',
                202 => '╩',
                203 => '╦',
                204 => '╠',
                205 => '═',
                206 => '╬',
                207 => '╧',
                208 => '╨',
                209 => '╤',
                210 => '╥',
                211 => '╙',
                212 => '╘',
                213 => '╒',
                214 => '╓',
                215 => '╫',
                216 => '╪',
                217 => '┘',
                218 => '┌',
                219 => '█',
                220 => '▄',
                221 => '▌',
                222 => '▐',
                223 => '▀',
                224 => '▲',
                225 => '►',
                226 => '▼',
                227 => '◄',
                228 => '←',
                229 => '↑',
                230 => '→',
                231 => '↓',
                232 => '↔',
                233 => '↕',
                234 => '☺',
                235 => '☻',
                236 => '☼',
                237 => '♀',
                238 => '♂',
                239 => '♠',
                240 => '♣',
                241 => '♥',
                242 => '♦',
                243 => '♪',
                244 => '♫',
                245 => '√',
                246 => '▪',
                247 => '▫',
                248 => '○',
                249 => '●',
                250 => '◙',
                251 => '◦',
                252 => '◘',
                253 => '□',
                254 => '■',
                _ => '\0',
            };
        }

        public static CodePage StringToCodePage(string value)
        {
            // Matching is exact and case-sensitive, so "utf-8" or " 852" throws
            // InvalidOperationException.
            return value switch
            {
                "8859-2" => CodePage.Iso88592,
                "437" => CodePage.Cp437,
                "852" => CodePage.Cp852,
                "1250" => CodePage.Cp1250,
                "UTF-8" => CodePage.Utf8,
                _ => throw new InvalidOperationException(Properties.Strings.CodePageInvalidValue),
            };
        }

        public static string ToAsciiWithoutControlChars(string s)
        {
            // The ASCII encoder turns each non-ASCII character into '?', so decoding yields only
            // code units 0–127. For example, "a\tč" becomes "a\t?" here.
            char[] asciiChars = Encoding.ASCII.GetChars(Encoding.ASCII.GetBytes(s));
            // char.IsControl drops tab, CR, LF and the rest of 0–31 and 127, so the example ends
            // as "a?".
            return new string(asciiChars.Where(c => !char.IsControl(c)).ToArray());
        }
    }
}
