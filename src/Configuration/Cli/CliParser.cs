/*
 * Turns command-line arguments into settings by splitting each one at its first colon into a name
 * and a value. Arguments without a colon are bare switches whose value is null. A property stays
 * null unless its option appears, and a repeated option overwrites the earlier one.
 */
using System;
using System.Collections.Generic;

namespace Evdenia.Configuration.Cli
{
    internal class CliParser
    {
        public string CodePage { get; private set; }
        public bool? Toolbar { get; private set; }
        public bool? StatusBar { get; private set; }
        public bool? Menu { get; private set; }
        public bool? Tls { get; private set; }
        public string WindowPosition { get; private set; }

        public string ServerPort { get; private set; }
        public string Answerback { get; private set; }

        public string CacheProcId { get; private set; }

        public void ParseCliParams(List<string> paramList)
        {
            foreach (string item in paramList)
            {
                // Only the first colon splits, so "X:a:b" gives the name "X" and the value "a:b".
                int splitIndex = item.IndexOf(":", StringComparison.Ordinal);
                if (splitIndex >= 0)
                {
                    SaveParameter(item.Substring(0, splitIndex), item.Substring(splitIndex + 1));
                }
                else
                {
                    SaveParameter(item);
                }
            }
        }

        private void SaveParameter(string par, string value = null)
        {
            // The name is upper-cased with the invariant culture before comparison, so letter case
            // in arguments does not matter. Names that match no constant are dropped.
            switch (par.ToUpperInvariant())
            {
                case CliConstants.CodePage:
                    CodePage = value;
                    break;
                // These three switches can only turn their setting off, and Tls below can only
                // turn it on; any text after a colon is ignored for all four.
                case CliConstants.Toolbar:
                    Toolbar = false;
                    break;
                case CliConstants.StatusBar:
                    StatusBar = false;
                    break;
                case CliConstants.Menu:
                    Menu = false;
                    break;
                case CliConstants.WindowPosition:
                    WindowPosition = value;
                    break;
                case CliConstants.ServerPort:
                    ServerPort = value;
                    break;
                case CliConstants.Answerback:
                    Answerback = value;
                    break;
                case CliConstants.CacheProcId:
                    CacheProcId = value;
                    break;
                case CliConstants.Tls:
                    Tls = true;
                    break;
            }
        }
    }
}
