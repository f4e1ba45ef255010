/*
 * Mirrors an account service's licence state into bindable properties for an activation screen,
 * and exposes commands to activate a code, reset, copy identifiers to the clipboard and open two
 * web pages. The constructor reads the machine id and the current state, then subscribes to the
 * service's two change events. Their handlers post updates to the dispatcher queue so that bound
 * properties change on that queue's thread. RefreshState rereads the service's values and is
 * called at construction, after a successful activation, after a reset and on each validity
 * change.
 */
using System;
using System.Threading.Tasks;
using App.ObservableModels;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.UI.Dispatching;
using Windows.ApplicationModel.DataTransfer;
using Windows.System;
using DispatcherQueue = Microsoft.UI.Dispatching.DispatcherQueue;

namespace Bririmex.ViewModels;

public partial class ActivationViewModel : ObservableObject
{
    private readonly IAccountService accountService;
    /// <summary>
    /// Only the event handlers use this queue.
    /// </summary>
    private readonly DispatcherQueue dispatcherQueue;

    [ObservableProperty]
    public partial string ActivationCode { get; set; } = string.Empty;

    [ObservableProperty]
    public partial bool IsValidating { get; set; }

    [ObservableProperty]
    public partial string StatusMessage { get; set; } = string.Empty;

    [ObservableProperty]
    public partial bool HasMessage { get; set; }

    [ObservableProperty]
    public partial string RegisteredTo { get; set; } = string.Empty;

    [ObservableProperty]
    public partial bool IsActivated { get; set; }

    [ObservableProperty]
    public partial string MachineId { get; set; } = string.Empty;

    [ObservableProperty]
    public partial bool IsEnabled { get; set; }

    [ObservableProperty]
    public partial string SupportCode { get; set; } = string.Empty;

    [ObservableProperty]
    public partial string LicenseStatus { get; set; } = string.Empty;

    [ObservableProperty]
    public partial string StatusDetail { get; set; } = string.Empty;

    [ObservableProperty]
    public partial string StateLabel { get; set; } = Defaults.Strings.hq();

    public ActivationViewModel(IAccountService accountService, DispatcherQueue dispatcher)
    {
        this.accountService = accountService;
        dispatcherQueue = dispatcher;
        // Read once here and never refreshed afterwards.
        MachineId = accountService.GetMachineId();

        RefreshState();

        // A status message from the service is shown at startup only when it is non-empty.
        if (!string.IsNullOrEmpty(accountService.GetStatusMessage()))
        {
            StatusMessage = accountService.GetStatusMessage();
            HasMessage = true;
        }

        // The bool event reports validity, the string event the licence type for the status
        // detail.
        accountService.LicenseChanged += OnLicenseChanged;
        accountService.LicenseInfoChanged += OnLicenseInfoChanged;
    }

    /// <summary>
    /// StatusDetail is overwritten here, so a value set by OnLicenseInfoChanged lasts only until
    /// the next refresh.
    /// </summary>
    private void RefreshState()
    {
        IsEnabled = accountService.IsLicenseValid();
        SupportCode = accountService.GetLicenseKey();
        LicenseStatus = accountService.GetLicenseMessage();
        StatusDetail = accountService.GetTrialKey();
    }

    [RelayCommand]
    private async Task Activate()
    {
        // An empty or whitespace code is rejected without calling the service, and IsValidating is
        // never set.
        if (string.IsNullOrWhiteSpace(ActivationCode))
        {
            StatusMessage = Defaults.Strings.adA();
            HasMessage = true;
            IsActivated = false;
            return;
        }

        // The busy state is set before the await so the UI shows progress while ActivateAsync
        // runs; the finally block clears it on every path, including an exception.
        IsValidating = true;
        StateLabel = Defaults.Strings.ada();
        HasMessage = false;
        IsActivated = false;

        try
        {
            (bool success, string message) = await accountService.ActivateAsync(ActivationCode);

            if (success)
            {
                // On success the returned message is stored as the registration name rather than
                // shown as a status message.
                RegisteredTo = message;
                IsActivated = true;
                HasMessage = false;
                ActivationCode = string.Empty;
                RefreshState();
            }
            else
            {
                StatusMessage = message;
                HasMessage = true;
                IsActivated = false;
            }
        }
        catch (Exception ex)
        {
            // IsActivated is already false here, from the reset before the try.
            StatusMessage = Defaults.Strings.adB() + ex.Message;
            HasMessage = true;
        }
        finally
        {
            IsValidating = false;
            StateLabel = Defaults.Strings.hq();
        }
    }

    [RelayCommand]
    private void Reset()
    {
        // The service reactivates first, so the RefreshState call that follows reads its updated
        // values.
        accountService.ReactivateLicense();
        ActivationCode = string.Empty;
        HasMessage = false;
        IsActivated = false;
        RefreshState();
    }

    [RelayCommand]
    private void CopyCode()
    {
        // Clipboard failures are swallowed, and the command then has no visible effect.
        try
        {
            DataPackage package = new();
            package.SetText(SupportCode);
            Clipboard.SetContent(package);
        }
        catch { }
    }

    [RelayCommand]
    private async Task OpenSupportPage()
    {
        try
        {
            // A malformed URL makes the Uri constructor throw, and the catch swallows that as well
            // as launch failures.
            await Launcher.LaunchUriAsync(new Uri(accountService.GetKeyPageUrl()));
        }
        catch { }
    }

    [RelayCommand]
    private async Task OpenHelpPage()
    {
        try
        {
            await Launcher.LaunchUriAsync(new Uri(accountService.GetTrialPageUrl()));
        }
        catch { }
    }

    [RelayCommand]
    private void CopyMachineId()
    {
        try
        {
            DataPackage package = new();
            package.SetText(MachineId);
            Clipboard.SetContent(package);
        }
        catch { }
    }

    private void OnLicenseChanged(bool isValid)
    {
        // The refresh runs on the queue's thread, not on the thread that raised the event.
        dispatcherQueue.TryEnqueue(() =>
        {
            RefreshState();

            // Only losing the licence with a non-empty message shows it; becoming valid leaves any
            // shown message in place.
            if (!isValid && !string.IsNullOrEmpty(accountService.GetStatusMessage()))
            {
                StatusMessage = accountService.GetStatusMessage();
                HasMessage = true;
                IsActivated = false;
            }
        });
    }

    private void OnLicenseInfoChanged(string content)
    {
        // The licence-type text replaces StatusDetail until RefreshState next overwrites it.
        dispatcherQueue.TryEnqueue(() =>
        {
            StatusDetail = content;
        });
    }
}
