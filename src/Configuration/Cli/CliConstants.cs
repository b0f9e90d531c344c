/*
 * Defines the slash-prefixed command-line switch strings, one constant per setting, for the code
 * that reads the program's command-line arguments.
 */
namespace Evdenia.Configuration.Cli
{
    internal static class CliConstants
    {
        public const string CodePage = "/CP";
        public const string Toolbar = "/PN";
        public const string StatusBar = "/SR";
        public const string Menu = "/ME";
        public const string WindowPosition = "/P";
        public const string ServerPort = "/S";
        public const string Answerback = "/A";
        public const string CacheProcId = "/ID";
        public const string Tls = "/TLS";
    }
}
