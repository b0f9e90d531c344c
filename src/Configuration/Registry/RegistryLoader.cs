/*
 * Reads display settings from one registry location into properties. Toolbar, StatusBar and
 * ConnectDialog all come from bits of a single integer Flag entry, and they stay null when that
 * read yields -1. Thread instances take their window position from a separate entry.
 */
using Evdenia.Utils;

namespace Evdenia.Configuration.Registry
{
    internal class RegistryLoader
    {
        public bool? Toolbar { get; private set; }
        public bool? StatusBar { get; private set; }
        public bool? ConnectDialog { get; private set; }
        public string WindowPosition { get; private set; }
        public string Documents { get; private set; }
        public string FontName { get; private set; }

        public void LoadParameters(ConfigManager.InstanceType instanceType)
        {
            const string registryPath = RegistryConstants.RegBasePath;

            int flag = RegistryUtils.GetRegistryValue(registryPath, RegistryConstants.RegKeyFlag, -1);
            if (flag != -1)
            {
                // Each bit is tested on its own. A Flag of 0x05 gives Toolbar true, StatusBar true
                // and ConnectDialog false, since 0x05 & 0x20 is 0.
                Toolbar = System.Convert.ToBoolean(flag & 0x01);
                StatusBar = System.Convert.ToBoolean(flag & 0x04);
                ConnectDialog = System.Convert.ToBoolean(flag & 0x20);
            }

            if (instanceType == ConfigManager.InstanceType.Thread)
            {
                WindowPosition = RegistryUtils.GetRegistryValue<string>(
                    registryPath, RegistryConstants.RegKeyThreadStartPosition);
            }
            else
            {
                WindowPosition = RegistryUtils.GetRegistryValue<string>(
                    registryPath, RegistryConstants.RegKeyStartPosition);
            }

            Documents = RegistryUtils.GetRegistryValue<string>(registryPath, RegistryConstants.RegKeyDocuments);
            FontName = RegistryUtils.GetRegistryValue<string>(registryPath, RegistryConstants.RegKeyFont);
        }
    }
}
