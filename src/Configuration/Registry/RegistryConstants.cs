/*
 * Names the per-user registry location for the application's settings and the entry names looked
 * up under it.
 */
namespace Evdenia.Configuration.Registry
{
    internal class RegistryConstants
    {
        public const string RegPathEvdenia = @"Software\Selvadex\Evdenia";
        /// <summary>
        /// Prefixing the hive name gives a full path that starts at the root key instead of one
        /// relative to it.
        /// </summary>
        public const string RegBasePath = @"HKEY_CURRENT_USER\" + RegPathEvdenia;

        public const string RegKeyFlag = "Flag";
        public const string RegKeyStartPosition = "StartPosition";
        public const string RegKeyThreadStartPosition = "ThreadStartPosition";
        public const string RegKeyDocuments = "Documents";
        public const string RegKeyFont = "Font";
        public const string RegKeyConnection = "Pripojeni";
        public const string RegKeyServer = "Server";
        public const string RegKeyPort = "Port";
        public const string RegKeyTls = "Tls";
        public const string RegKeyCertificates = "AllowedCertificates";
        public const string RegNameCertHash = "Hash";
    }
}
