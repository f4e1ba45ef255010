using System;
using System.Security.Cryptography;
using System.Text.Json;
using System.Windows;

namespace Bririmex.Models
{
    /// <summary>
    /// Reply shape for a license check. JSON properties missing from the reply keep their defaults,
    /// so Success and Valid read false and IssuedAt reads zero.
    /// </summary>
    public class CheckLicenseApiResponse
    {
        [System.Text.Json.Serialization.JsonPropertyName("success")]
        public bool Success { get; set; } = false;

        [System.Text.Json.Serialization.JsonPropertyName("valid")]
        public bool Valid { get; set; } = false;

        [System.Text.Json.Serialization.JsonPropertyName("signature")]
        public string? Signature { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("issued_at")]
        public long IssuedAt { get; set; } = 0;

        [System.Text.Json.Serialization.JsonPropertyName("nonce")]
        public string? Nonce { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("type")]
        public string? Type { get; set; }

        /// <summary>
        /// This is a plain string here, while StoredLicenseData holds its expiry as a DateTime.
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("expires_at")]
        public string? ExpiresAt { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("message")]
        public string? Message { get; set; }
    }

}
