using System.Globalization;
using System.Net.Http.Json;
using Bririmex.Models;

namespace App.ObservableModels;

/// <summary>
/// The licence: activation and the start-up check against the licence server, the stored copy
/// (LicenseStorage) and the state the pages show. A stored licence counts only once the server
/// confirms it.
/// </summary>
public sealed class AccountService : IAccountService
{
    /// <summary>
    /// The environment variable that holds the licence and update server's base address.
    /// </summary>
    public const string ServerAddressVariable = "BRIRIMEX_API_URL";

    private readonly HttpClient client = CreateServerClient();
    private StoredLicenseData license;
    private bool isValid;
    private string licenseType = string.Empty;
    private string lastMessage = string.Empty;
    private string statusMessage = string.Empty;

    public event Action<bool> LicenseChanged;

    public event Action<string> LicenseInfoChanged;

    /// <summary>
    /// Without the setting the client has no base address, and every request fails.
    /// </summary>
    public static HttpClient CreateServerClient()
    {
        var client = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };
        var address = Environment.GetEnvironmentVariable(ServerAddressVariable);
        if (Uri.TryCreate(address?.TrimEnd('/') + "/", UriKind.Absolute, out var baseAddress))
        {
            client.BaseAddress = baseAddress;
        }

        return client;
    }

    public bool IsLicenseValid() => isValid;

    public string GetLicenseKey() => license?.Key ?? string.Empty;

    public string GetTrialKey() => licenseType;

    public string GetLicenseMessage() => lastMessage;

    public string GetStatusMessage() => statusMessage;

    public string GetMachineId() => MachineFingerprint.GetFingerprint();

    public string GetKeyPageUrl() => new Uri(client.BaseAddress, "key").ToString();

    public string GetTrialPageUrl() => new Uri(client.BaseAddress, "trial").ToString();

    /// <summary>
    /// Transport errors reach the caller. A refusal, or a reply to another nonce, returns false
    /// with the message to show.
    /// </summary>
    public async Task<(bool success, string message)> ActivateAsync(string code)
    {
        var nonce = Guid.NewGuid().ToString("N");
        var deviceName = Environment.MachineName;
        using var response = await client.PostAsJsonAsync("api/activate", new { key = code, hwid = GetMachineId(), device_name = deviceName, nonce });
        var reply = await response.Content.ReadFromJsonAsync<ActivationApiResponse>();
        lastMessage = reply?.Message ?? string.Empty;
        if (reply == null || !reply.Success || reply.Nonce != nonce)
        {
            statusMessage = reply?.Success == true ? "The licence server's reply did not match the request." : lastMessage;
            return (false, statusMessage);
        }

        var stored = new StoredLicenseData
        {
            Key = code,
            HardwareId = GetMachineId(),
            Type = reply.Data?.Type ?? string.Empty,
            ExpiresAt = DateTime.TryParse(reply.Data?.ExpiresAt, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var expires) ? expires : null,
            LastValidated = DateTime.UtcNow,
            DeviceName = deviceName,
            LastSignature = reply.Signature
        };
        LicenseStorage.SaveLicense(stored);
        license = stored;
        statusMessage = string.Empty;
        SetState(true, stored.Type);
        return (true, deviceName);
    }

    /// <summary>
    /// Re-checks a stored, unexpired licence with the server. A refusal drops the stored copy and
    /// reports the server's message; no answer leaves the licence invalid.
    /// </summary>
    public async Task ValidateAsync()
    {
        var stored = LicenseStorage.LoadLicense();
        if (stored == null || stored.ExpiresAt < DateTime.UtcNow)
        {
            return;
        }

        var nonce = Guid.NewGuid().ToString("N");
        CheckLicenseApiResponse reply;
        try
        {
            using var response = await client.PostAsJsonAsync("api/check", new { key = stored.Key, hwid = stored.HardwareId, nonce });
            reply = await response.Content.ReadFromJsonAsync<CheckLicenseApiResponse>();
        }
        catch (Exception ex)
        {
            statusMessage = ex.Message;
            return;
        }

        lastMessage = reply?.Message ?? string.Empty;
        if (reply != null && reply.Valid && reply.Nonce == nonce)
        {
            license = stored;
            SetState(true, reply.Type ?? stored.Type);
            return;
        }

        LicenseStorage.ClearLicense();
        statusMessage = lastMessage;
        isValid = false;
        LicenseChanged?.Invoke(false);
    }

    public void ReactivateLicense()
    {
        LicenseStorage.ClearLicense();
        license = null;
        SetState(false, string.Empty);
    }

    private void SetState(bool valid, string type)
    {
        var validityChanged = isValid != valid;
        var typeChanged = licenseType != type;
        isValid = valid;
        licenseType = type;
        if (validityChanged)
        {
            LicenseChanged?.Invoke(valid);
        }

        if (typeChanged)
        {
            LicenseInfoChanged?.Invoke(type);
        }
    }
}
