/*
 * Builds a short machine identifier by hashing machine-specific values with SHA-256 and formatting
 * the first sixteen hex characters as four groups of four. The result is stored in a static field
 * and returned unchanged by later calls.
 */
using System;
using Microsoft.Win32;
using System.Security.Cryptography;
using System.Text;

namespace App.ObservableModels
{
    public static class MachineFingerprint
    {
        /// <summary>
        /// Null until the first call sets it, and the fallback value is cached too.
        /// </summary>
        private static string cachedFingerprint;
        public static string GetFingerprint()
        {
            if (!string.IsNullOrEmpty(cachedFingerprint))
            {
                return cachedFingerprint;
            }

            try
            {
                var builder = new StringBuilder();

                string hash;
                // A missing key or value is skipped, so the hash then rests only on the later
                // inputs.
                using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(Defaults.Strings.Sg()))
                {
                    var registryValue = key?.GetValue(Defaults.Strings.SH()) as string;
                    if (registryValue != null)
                    {
                        builder.Append(registryValue);
                    }
                }

                builder.Append(Environment.MachineName);
                builder.Append(Environment.ProcessorCount);

                builder.Append(Environment.GetEnvironmentVariable(Defaults.Strings.Sh()) ?? Defaults.Strings.SI());

                hash = System.Convert.ToHexString(
                    System.Security.Cryptography.SHA256.HashData(
                        System.Text.Encoding.UTF8.GetBytes(builder.ToString())));

                // ToHexString yields 64 hex characters, so offsets 0 to 15 always exist.
                cachedFingerprint = $"{Defaults.Strings.Si()}{hash.Substring(0, 4)}{Defaults.Strings.Ik()}{hash.Substring(4, 4)}{Defaults.Strings.Ik()}{hash.Substring(8, 4)}{Defaults.Strings.Ik()}{hash.Substring(12, 4)}";
                return cachedFingerprint;
            }
            catch
            {
                // Any exception above falls back to hashing the machine and user names, formatted
                // the same way.
                var fallbackSource = Environment.MachineName + Defaults.Strings.SJ() + Environment.UserName;
                var fallbackHash = System.Convert.ToHexString(
                    System.Security.Cryptography.SHA256.HashData(
                        System.Text.Encoding.UTF8.GetBytes(fallbackSource)));
                cachedFingerprint = $"{Defaults.Strings.Si()}{fallbackHash.Substring(0, 4)}{Defaults.Strings.Ik()}{fallbackHash.Substring(4, 4)}{Defaults.Strings.Ik()}{fallbackHash.Substring(8, 4)}{Defaults.Strings.Ik()}{fallbackHash.Substring(12, 4)}";
                return cachedFingerprint;
            }
        }
    }
}
