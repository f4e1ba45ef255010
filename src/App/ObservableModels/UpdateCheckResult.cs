/*
 * Holds an update-check reply for System.Text.Json. Each property is bound to a camelCase JSON
 * name by JsonPropertyName. A field missing from the JSON keeps its default: false for the bools
 * and null for the strings.
 */
using System.Text.Json.Serialization;

namespace App.ObservableModels
{
    public class UpdateCheckResult
    {
        [JsonPropertyName("success")]
        public bool Success { get; set; }
        [JsonPropertyName("hasUpdate")]
        public bool HasUpdate { get; set; }
        [JsonPropertyName("clientVersion")]
        public string ClientVersion { get; set; }
        [JsonPropertyName("latestVersion")]
        public string LatestVersion { get; set; }
        [JsonPropertyName("title")]
        public string Title { get; set; }
        [JsonPropertyName("message")]
        public string Message { get; set; }
        [JsonPropertyName("releaseNotes")]
        public string ReleaseNotes { get; set; }
        [JsonPropertyName("downloadUrl")]
        public string DownloadUrl { get; set; }
        [JsonPropertyName("isMandatory")]
        public bool IsMandatory { get; set; }
    }
}
