using Microsoft.Win32;
using System;

namespace Lormera.LockdownBrowser.Helpers
{
    public static class RegistryHelper {
        /// <summary>
        /// Opens the specified key with write access.
        /// Note that if you require write access, you must explicitly specify that,
        /// else the key will be open for read access only.
        /// </summary>
        /// <param name="keyPath">The key path.</param>
        public static RegistryKey GetRegistryKey(string keyPath) {
            try {
                // Always opens under HKEY_CURRENT_USER with write access. Returns null when the
                // key does not exist or cannot be opened, so callers must check for null.
                return Registry.CurrentUser.OpenSubKey(keyPath, true);
            }
            catch (Exception ex) {
                Console.WriteLine(string.Format("Exception: {0}", ex));
                return null;
            }
        }
       
        /// <summary>
        /// Sets the named value on the given registry key.
        /// </summary>
        public static bool SetKeyValue(RegistryKey regKey, string valueName, int value) {
            try {
                // An int value is stored as a DWORD. Failures, including a null key, are reported
                // as false.
                regKey.SetValue(valueName, value);
                return true;
            }
            catch (Exception ex) {
                Console.WriteLine(string.Format("Exception: {0}", ex));
                return false;
            }
        }

        /// <summary>
        /// This method retrieves the valueName value string from the registry.
        /// e.g.) a valueName for proxy value will be "ProxyServer".
        /// </summary>
        public static string GetKeyValue(RegistryKey regKey, string valueName) {
            try {
                object valueObj = regKey.GetValue(valueName);
                // Null when the value is absent. Non-string values are returned through ToString,
                // so a DWORD comes back as its decimal text.
                return valueObj == null ? null : valueObj.ToString();
            }
            catch (Exception ex) {
                Console.WriteLine(string.Format("Exception: {0}", ex));
                return null;
            }
        }
    }
}
