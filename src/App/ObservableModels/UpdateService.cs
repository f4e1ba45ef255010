using System.Net.Http.Json;

namespace App.ObservableModels;

/// <summary>
/// Asks the update server (the licence server's address) whether a newer version than the running
/// one exists.
/// </summary>
public sealed class UpdateService
{
    private readonly HttpClient client = AccountService.CreateServerClient();

    /// <summary>
    /// The server's answer for the running version, or null when there is none.
    /// </summary>
    public async Task<UpdateCheckResult> CheckForUpdateAsync()
    {
        try
        {
            var version = typeof(UpdateService).Assembly.GetName().Version?.ToString(3);
            return await client.GetFromJsonAsync<UpdateCheckResult>("api/update?version=" + Uri.EscapeDataString(version ?? string.Empty));
        }
        catch
        {
            return null;
        }
    }
}
