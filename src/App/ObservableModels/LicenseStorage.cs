/*
 * Stores a StoredLicenseData as JSON encrypted with Windows DPAPI for the current user, and writes
 * the same blob to four places: a local app-data file, a value under a current-user registry key,
 * a common app-data file and a roaming app-data file. LoadLicense reads these places in that
 * order, takes the first non-empty blob and decrypts it. It rejects the license, and clears every
 * copy, when HardwareId differs from the machine fingerprint or when LastValidated lies more than
 * five minutes ahead of now. Each storage step swallows its own errors, so one failing place does
 * not stop the others.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Microsoft.Win32;
using Bririmex.Models;

namespace App.ObservableModels
{
    public static class LicenseStorage
    {
        /// <summary>
        /// Each folder is a special folder joined with the app name, and each file path adds the
        /// same license file name, so every file copy has one name.
        /// </summary>
        private static readonly string LocalDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Defaults.Strings.AppName());
        private static readonly string LocalFilePath = Path.Combine(LocalDirectory, Defaults.Strings.LicenseFileName());
        private static readonly string RoamingDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Defaults.Strings.AppName());
        private static readonly string RoamingFilePath = Path.Combine(RoamingDirectory, Defaults.Strings.LicenseFileName());
        /// <summary>
        /// CommonApplicationData is shared by all users of the machine, but the blob is still
        /// encrypted with CurrentUser scope, so only the user who saved it can decrypt it.
        /// </summary>
        private static readonly string CommonDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Defaults.Strings.AppName());
        private static readonly string CommonFilePath = Path.Combine(CommonDirectory, Defaults.Strings.LicenseFileName());

        /// <summary>
        /// Protect and Unprotect must get the same entropy bytes, or Unprotect throws and
        /// LoadLicense returns null.
        /// </summary>
        private static readonly byte[] Entropy = Encoding.UTF8.GetBytes(Defaults.Strings.LicenseEntropy());

        public static void SaveLicense(StoredLicenseData data)
        {
            // The outer try covers serialization and encryption. A failure there writes nothing
            // anywhere.
            try
            {
                string json = JsonSerializer.Serialize(data);
                byte[] plain = Encoding.UTF8.GetBytes(json);
                byte[] encrypted = ProtectedData.Protect(plain, Entropy, DataProtectionScope.CurrentUser);

                try
                {
                    Directory.CreateDirectory(LocalDirectory);
                    File.WriteAllBytes(LocalFilePath, encrypted);
                }
                catch { }

                try
                {
                    using RegistryKey key = Registry.CurrentUser.CreateSubKey(Defaults.Strings.LicenseRegistryPath());
                    // The registry holds the blob as Base64 text, and LoadLicense turns it back
                    // into bytes with FromBase64String.
                    key?.SetValue(Defaults.Strings.LicenseBlobName(), Convert.ToBase64String(encrypted), RegistryValueKind.String);
                }
                catch { }

                try
                {
                    Directory.CreateDirectory(CommonDirectory);
                    File.WriteAllBytes(CommonFilePath, encrypted);
                }
                catch { }

                try
                {
                    Directory.CreateDirectory(RoamingDirectory);
                    File.WriteAllBytes(RoamingFilePath, encrypted);
                }
                catch { }
            }
            catch (Exception)
            {
            }
        }

        public static StoredLicenseData LoadLicense()
        {
            byte[] data = null;
            // True when the local file is missing or the blob came from another place. LoadLicense
            // then saves again so that every copy is restored.
            bool foundAlternative = false;

            if (File.Exists(LocalFilePath))
            {
                try
                {
                    data = File.ReadAllBytes(LocalFilePath);
                }
                catch { }
            }
            else
            {
                foundAlternative = true;
            }

            // An unreadable or empty local file falls through to the registry copy, and the same
            // check repeats for each later place.
            if (data == null || data.Length == 0)
            {
                try
                {
                    using RegistryKey key = Registry.CurrentUser.OpenSubKey(Defaults.Strings.LicenseRegistryPath());
                    string encoded = key?.GetValue(Defaults.Strings.LicenseBlobName()) as string;
                    if (!string.IsNullOrEmpty(encoded))
                    {
                        data = Convert.FromBase64String(encoded);
                        foundAlternative = true;
                    }
                }
                catch { }
            }

            if (data == null || data.Length == 0)
            {
                if (File.Exists(CommonFilePath))
                {
                    try
                    {
                        data = File.ReadAllBytes(CommonFilePath);
                        foundAlternative = true;
                    }
                    catch { }
                }
            }

            if (data == null || data.Length == 0)
            {
                if (File.Exists(RoamingFilePath))
                {
                    try
                    {
                        data = File.ReadAllBytes(RoamingFilePath);
                        foundAlternative = true;
                    }
                    catch { }
                }
            }

            if (data == null || data.Length == 0)
            {
                return null;
            }

            try
            {
                byte[] plain = ProtectedData.Unprotect(data, Entropy, DataProtectionScope.CurrentUser);
                string json = Encoding.UTF8.GetString(plain);
                StoredLicenseData result = JsonSerializer.Deserialize<StoredLicenseData>(json);

                if (result == null)
                {
                    return null;
                }

                string fingerprint = MachineFingerprint.GetFingerprint();
                // A license copied from another machine fails this check, because the fingerprint
                // compare ignores only case.
                if (!string.Equals(result.HardwareId, fingerprint, StringComparison.OrdinalIgnoreCase))
                {
                    ClearLicense();
                    return null;
                }

                // Rejects a LastValidated more than five minutes in the future. For example, with
                // LastValidated at 12:10 and now at 12:00, 12:00 is earlier than 12:05, so the
                // license is cleared.
                if (DateTime.UtcNow < result.LastValidated.AddMinutes(-5))
                {
                    ClearLicense();
                    return null;
                }

                if (foundAlternative)
                {
                    SaveLicense(result);
                }

                return result;
            }
            catch (Exception)
            {
                // A decryption or JSON failure returns null but leaves the stored copies in place,
                // unlike the fingerprint and time checks.
                return null;
            }
        }

        public static void ClearLicense()
        {
            try
            {
                if (File.Exists(LocalFilePath))
                {
                    File.Delete(LocalFilePath);
                }
            }
            catch { }

            try
            {
                using RegistryKey key = Registry.CurrentUser.OpenSubKey(Defaults.Strings.LicenseRegistryPath(), true);
                // The key is opened writable. Passing false means a missing value throws nothing,
                // and a missing key gives null, which skips the call.
                key?.DeleteValue(Defaults.Strings.LicenseBlobName(), false);
            }
            catch { }

            try
            {
                if (File.Exists(CommonFilePath))
                {
                    File.Delete(CommonFilePath);
                }
            }
            catch { }

            try
            {
                if (File.Exists(RoamingFilePath))
                {
                    File.Delete(RoamingFilePath);
                }
            }
            catch { }
        }
    }
}
