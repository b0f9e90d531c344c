/*
 * Reads an INI-style text file line by line and remembers the most recent [section] header.
 * Recognised key=value pairs from two sections are stored into properties. Lines are trimmed, and
 * blank lines and lines starting with ';' or '#' are skipped. Lines that are neither a header nor
 * contain '=' are ignored, and unknown keys and sections are dropped.
 */
using System.IO;
using Evdenia.Utils;

namespace Evdenia.Configuration.Ini
{
    public class IniParser
    {
        public string Answerback { get; private set; }
        public string CodePage { get; private set; }
        public string Port { get; private set; }
        public string Server { get; private set; }
        public bool? Tls { get; private set; }

        public void ParseFile(string fileName)
        {
            // Passing true lets the reader choose the encoding from a byte-order mark when the
            // file has one.
            StreamReader reader = new StreamReader(fileName, true);
            string currentSection = null;

            // Read the file line by line until EOF is reached
            while (reader.ReadLine() is { } line)
            {
                // Remove surrounding white-space
                line = line.Trim();

                // Ignore comments and empty lines
                if (IsCommentOrEmpty(line))
                {
                    continue;
                }

                // The section test runs first, so a line such as "[a=b]" sets the section rather
                // than storing a pair.
                if (IsSection(line))
                {
                    currentSection = GetSectionName(line);
                }
                else if (IsKeyValue(line))
                {
                    // Get the key and value
                    string[] kvPair = GetKeyValue(line);
                    // Save the key and value
                    SaveKeyValue(currentSection, kvPair[0], kvPair[1]);
                }
            }

            reader.Close();
        }

        private static bool IsCommentOrEmpty(string line)
        {
            return line == string.Empty || StringUtils.StartsWith(line, ";") || StringUtils.StartsWith(line, "#");
        }

        private static bool IsSection(string line)
        {
            return StringUtils.StartsWith(line, "[") & StringUtils.EndsWith(line, "]");
        }

        private static string GetSectionName(string section)
        {
            // Only the two brackets are removed, so "[ VYCHOZI ]" yields " VYCHOZI " and matches
            // no known section.
            return section.Substring(1, section.Length - 2);
        }

        private static bool IsKeyValue(string line)
        {
            return line.Contains("=");
        }

        private static string[] GetKeyValue(string line)
        {
            // Splits at the first '=', so "a=b=c" gives key "a" and value "b=c". Neither side is
            // trimmed, so "Port = 23" stores key "Port " and is not recognised.
            int separatorPos = line.IndexOf('=');
            return new[]
            {
                line.Substring(0, separatorPos),
                line.Substring(separatorPos + 1)
            };
        }

        private void SaveKeyValue(string section, string key, string value)
        {
            // Pairs that come before any header arrive with a null section, which matches no case.
            // A repeated key overwrites the earlier value.
            switch (section)
            {
                case IniConstants.Default:
                {
                    switch (key)
                    {
                        case IniConstants.CodePage:
                            CodePage = value;
                            break;
                        case IniConstants.Answerback:
                            Answerback = value;
                            break;
                    }

                    break;
                }
                case IniConstants.Connection:
                {
                    switch (key)
                    {
                        case IniConstants.Server:
                            Server = value;
                            break;
                        case IniConstants.Port:
                            Port = value;
                            break;
                        case IniConstants.Tls:
                            // Any TLS entry in the connection section makes Tls non-null: it is
                            // true when StringUtils.Equals reports the value equal to "True", and
                            // false otherwise.
                            Tls = StringUtils.Equals(value, "True");
                            break;
                    }

                    break;
                }
            }
        }
    }
}
