/*
 * Holds an activation reply for System.Text.Json. It has a success flag, a message and an
 * ActivationData payload, plus signature, issued_at and nonce at the outer level. Each property is
 * bound to a snake_case JSON name.
 */
using System;
using System.Text.Json.Serialization;

namespace Bririmex.Models
{
    public class ActivationApiResponse
    {
        [JsonPropertyName("success")]
        public bool Success { get; set; }

        [JsonPropertyName("message")]
        public string Message { get; set; }

        [JsonPropertyName("data")]
        public ActivationData Data { get; set; }

        [JsonPropertyName("signature")]
        public string Signature { get; set; }

        [JsonPropertyName("issued_at")]
        public long IssuedAt { get; set; }

        [JsonPropertyName("nonce")]
        public string Nonce { get; set; }
    }

    public class ActivationData
    {
        [JsonPropertyName("type")]
        public string Type { get; set; }

        /// <summary>
        /// ExpiresAt is kept as the raw string and is not parsed into a date here.
        /// </summary>
        [JsonPropertyName("expires_at")]
        public string ExpiresAt { get; set; }

        [JsonPropertyName("max_devices")]
        public int MaxDevices { get; set; }

        /// <summary>
        /// ActivationData repeats issued_at and nonce inside the payload, apart from the outer
        /// fields of the same names.
        /// </summary>
        [JsonPropertyName("issued_at")]
        public long IssuedAt { get; set; }

        [JsonPropertyName("nonce")]
        public string Nonce { get; set; }
    }
}
