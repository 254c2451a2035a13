/*
 * Reads six proxy settings from the current user's registry key for the program and falls back to
 * a default for each value that is missing.
 */
using System;
using Microsoft.Win32;

namespace AutoOCRCSCL
{
    internal static class MainForm
    {
        /// <summary>
        /// Reads the proxy settings from the program's registry key.
        /// </summary>
        internal static void GetProxySettings(out bool enabled, out string address, out bool useDefaultCredentials,
            out string userName, out string password, out bool bypass)
        {
            // CreateSubKey opens the key, or creates it empty when absent, so a first run gets the
            // defaults below rather than a null key.
            using (RegistryKey sk = Registry.CurrentUser.CreateSubKey(Properties.Resources.RegistryKey + Properties.Resources.AppName))
            {
                // Convert.ToBoolean accepts a string "True"/"False" in any case or a numeric
                // DWORD, so either stored type works.
                enabled = Convert.ToBoolean(sk.GetValue("ProxyEnabled", false));
                address = sk.GetValue("ProxyAddress", "") as string;
                useDefaultCredentials = Convert.ToBoolean(sk.GetValue("ProxyUseDefaultCredentials", false));
                userName = sk.GetValue("ProxyUser", "") as string;
                password = sk.GetValue("ProxyPassword", "") as string;
                bypass = Convert.ToBoolean(sk.GetValue("ProxyBypass", false));
            }
        }
    }
}
