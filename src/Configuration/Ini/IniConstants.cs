/*
 * Section and key names that IniParser matches case-sensitively in its switch statements, plus the
 * settings file name.
 */
namespace Evdenia.Configuration.Ini
{
    internal class IniConstants
    {
        public const string Connection = "PRIPOJENI";
        public const string Default = "VYCHOZI";

        public const string Server = "Server";
        public const string Port = "Port";
        public const string Tls = "TLS";
        public const string CodePage = "KodovaStranka";
        public const string Answerback = "Answerback";

        public const string AppIni = "Telnet.ini";
    }
}
