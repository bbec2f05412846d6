using System;
using System.IO;
using System.Security;
using Microsoft.Win32;

namespace IxreVex.Client.CloudDriveLibrary.Helpers
{
    /// <summary>
    /// Works under HKLM, so opening a key for write needs administrative rights.
    /// </summary>
    internal static class RegistryHelper
    {
        internal const string SyncRootManager = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\SyncRootManager\";
        internal const string AumidKey = "AUMID";

        /// <summary>
        /// Removes a value from a registry key if it exists.
        /// </summary>
        /// <param name="registryKeyPath">The path of the registry key, including the subkey if necessary.</param>
        /// <param name="valueName">The name of the registry value to remove.</param>
        internal static void RemoveRegistryKeyValue(string registryKeyPath, string valueName)
        {
            if (string.IsNullOrWhiteSpace(registryKeyPath))
                throw new ArgumentException("Registry key path cannot be null or empty.", nameof(registryKeyPath));

            if (string.IsNullOrWhiteSpace(valueName))
                throw new ArgumentException("Value name cannot be null or empty.", nameof(valueName));

            try
            {
                using RegistryKey regkey = Registry.LocalMachine.OpenSubKey(registryKeyPath, true);
                // No key, nothing to do
                if (regkey == null)
                {
                    return;
                }

                // No value, nothing to do
                if (regkey.GetValue(valueName) == null)
                {
                    return;
                }

                // The value exist..delete
                regkey.DeleteValue(valueName);
            }
            catch (UnauthorizedAccessException)
            {
            }
            catch (System.IO.IOException)
            {
            }
            catch (SecurityException)
            {
            }
            catch (Exception)
            {
            }
        }
    }
}
