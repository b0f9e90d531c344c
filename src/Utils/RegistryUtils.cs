/*
 * Thin wrappers over Microsoft.Win32 registry access. Reads and writes take full key paths that
 * start with a root name such as HKEY_CURRENT_USER, while subkey listing and deletion work
 * relative to the current user's hive.
 */
using System;
using Microsoft.Win32;

namespace Evdenia.Utils
{
    internal class RegistryUtils
    {
        /// <summary>
        /// Read a value from the specified registry key. Returns the value if obtained,
        /// otherwise default value specified.
        /// </summary>
        public static T GetRegistryValue<T>(string key, string valueName, T defaultValue = default)
        {
            if (typeof(T).IsPrimitive && defaultValue == null)
            {
                throw new InvalidOperationException(Properties.Strings.PrimitiveTypeCantBeNull);
            }

            // GetValue yields null when the key is missing and defaultValue when only the value is
            // missing. The cast throws InvalidCastException if the stored data has another type,
            // for example a DWORD read as string.
            return (T)(Registry.GetValue(key, valueName, defaultValue) ?? defaultValue);
        }

        public static void SetRegistryValue(string key, string valueName, object value,
            RegistryValueKind valueKind = RegistryValueKind.String)
        {
            Registry.SetValue(key, valueName, value, valueKind);
        }

        public static string[] GetRegistrySubKeyNames(string key)
        {
            using var registryKey = Registry.CurrentUser.OpenSubKey(key);

            // A missing subkey gives an empty array instead of null.
            return registryKey != null ? registryKey.GetSubKeyNames() : Array.Empty<string>();
        }


        public static void DeleteRegistrySubKey(string subKey)
        {
            Registry.CurrentUser.DeleteSubKey(subKey);
        }
    }
}
