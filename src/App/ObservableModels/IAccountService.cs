namespace App.ObservableModels;

/// <summary>
/// The licence as the pages see it.
/// </summary>
public interface IAccountService
{
    event Action<bool> LicenseChanged;

    event Action<string> LicenseInfoChanged;

    bool IsLicenseValid();

    string GetLicenseKey();

    string GetTrialKey();

    string GetLicenseMessage();

    string GetStatusMessage();

    string GetMachineId();

    string GetKeyPageUrl();

    string GetTrialPageUrl();

    Task<(bool success, string message)> ActivateAsync(string code);

    void ReactivateLicense();
}
