using System;
using System.Security.Cryptography;
using System.Text.Json;
using System.Windows;

namespace Bririmex.Models
{
    /// <summary>
    /// Persisted license details. The attributes fix the snake_case JSON keys, so renaming a
    /// property does not change the stored format.
    /// </summary>
    public class StoredLicenseData
    {
        [System.Text.Json.Serialization.JsonPropertyName("key")]
        public string Key { get; set; } = string.Empty;

        [System.Text.Json.Serialization.JsonPropertyName("hwid")]
        public string HardwareId { get; set; } = string.Empty;

        [System.Text.Json.Serialization.JsonPropertyName("type")]
        public string Type { get; set; } = string.Empty;

        /// <summary>
        /// Null when the stored JSON has no expiry or holds null for it.
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("expires_at")]
        public DateTime? ExpiresAt { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("last_validated")]
        public DateTime LastValidated { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("device_name")]
        public string DeviceName { get; set; } = string.Empty;

        [System.Text.Json.Serialization.JsonPropertyName("last_signature")]
        public string? LastSignature { get; set; }
    }

}
