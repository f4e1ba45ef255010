/*
 * Backs a settings page by copying account and license details from the account service into
 * bindable properties, and falls back to language-specific placeholder text when no license is
 * active. The constructor fills every property and then subscribes to the license and language
 * events. Each event handler queues its work on the dispatcher queue, so the bound properties
 * change on that queue's thread. The commands open pages in the system browser, copy text to the
 * clipboard with a short-lived status message, or reactivate the license and reload.
 */
using System;
using System.Threading.Tasks;
using Windows.ApplicationModel.DataTransfer;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.UI.Xaml;
using App.ObservableModels;

namespace Bririmex.ViewModels
{
    public partial class SettingsViewModel : ObservableObject
    {
        private readonly IAccountService _accountService;
        private readonly LocalizationManager _localization;
        /// <summary>
        /// Event handlers never set properties directly; they pass their work to TryEnqueue on this
        /// queue.
        /// </summary>
        private readonly Microsoft.UI.Dispatching.DispatcherQueue _dispatcherQueue;

        [ObservableProperty]
        private int _languageIndex;

        [ObservableProperty]
        private bool _isSignedIn;

        [ObservableProperty]
        private string _accountId = Defaults.Strings.Bq();

        [ObservableProperty]
        private string _accountName = Defaults.Strings.Bq();

        [ObservableProperty]
        private string _displayName = Defaults.Strings.Bq();

        [ObservableProperty]
        private string _versionText = Defaults.Strings.Bq();

        [ObservableProperty]
        private string _deviceCode = Defaults.Strings.Bq();

        [ObservableProperty]
        private string _copyStatus = Defaults.Strings.iE();

        [ObservableProperty]
        private string _accountCopyStatus = Defaults.Strings.iE();

        [RelayCommand]
        private async Task OpenTerms()
        {
            // An invalid URL or a failed launch is caught and ignored, so the command ends with no
            // message.
            try { await Windows.System.Launcher.LaunchUriAsync(new Uri(_accountService.GetKeyPageUrl())); } catch { }
        }

        [RelayCommand]
        private async Task OpenPrivacy()
        {
            try { await Windows.System.Launcher.LaunchUriAsync(new Uri(_accountService.GetTrialPageUrl())); } catch { }
        }

        [RelayCommand]
        private async Task CopyDeviceCode()
        {
            var package = new DataPackage();
            package.SetText(DeviceCode);
            Clipboard.SetContent(package);

            // The status shows one translated text for 1500 ms and then switches to another;
            // LoadSettings never touches it.
            CopyStatus = _localization.Translate(Defaults.Strings.adM());
            await Task.Delay(1500);
            CopyStatus = _localization.Translate(Defaults.Strings.GY());
        }

        [RelayCommand]
        private async Task CopyAccountId()
        {
            // With a null or empty key, nothing is copied and AccountCopyStatus keeps its value.
            if (string.IsNullOrEmpty(_accountService.GetLicenseKey())) return;

            var package = new DataPackage();
            package.SetText(_accountService.GetLicenseKey());
            Clipboard.SetContent(package);

            AccountCopyStatus = _localization.Translate(Defaults.Strings.adM());
            await Task.Delay(1500);
            AccountCopyStatus = _localization.Translate(Defaults.Strings.GY());
        }

        [RelayCommand]
        private void Reset()
        {
            _accountService.ReactivateLicense();
            // Here LoadSettings runs on the caller's thread, not through the dispatcher queue.
            LoadSettings();
        }

        public SettingsViewModel(IAccountService accountService, LocalizationManager localization, Microsoft.UI.Dispatching.DispatcherQueue dispatcherQueue)
        {
            _accountService = accountService;
            _localization = localization;
            _dispatcherQueue = dispatcherQueue;

            // Index 1 stands for Japanese and 0 for English. OnLanguageIndexChanged maps it back the
            // same way.
            LanguageIndex = _localization.Language == ThemeMode.Japanese ? 1 : 0;
            // The fingerprint is read once here; LoadSettings and the event handlers never refresh
            // it.
            DeviceCode = MachineFingerprint.GetFingerprint();

            // Properties are filled before the handlers are attached, so the first event builds on
            // loaded values.
            LoadSettings();

            _accountService.LicenseChanged += OnLicenseChanged;
            _accountService.LicenseInfoChanged += OnLicenseInfoChanged;
            _localization.AddLanguageChanged(OnLanguageChanged);
        }

        public void LoadSettings()
        {
            // Service values are used only when the license is valid and the key is non-empty; a
            // valid license with an empty key still gets the placeholders.
            IsSignedIn = _accountService.IsLicenseValid();

            if (IsSignedIn && !string.IsNullOrEmpty(_accountService.GetLicenseKey()))
            {
                AccountId = _accountService.GetLicenseKey();
                AccountName = _accountService.GetLicenseMessage();
                // VersionText and DisplayName both come from GetTrialKey, and OnLicenseInfoChanged
                // later sets both to the same value.
                VersionText = _accountService.GetTrialKey();
                DisplayName = _accountService.GetTrialKey();
                return;
            }

            bool isJapanese = _localization.Language == ThemeMode.Japanese;
            AccountId = isJapanese ? Defaults.Strings.iF() : Defaults.Strings.ie();
            AccountName = isJapanese ? Defaults.Strings.iG() : Defaults.Strings.@if();
            VersionText = isJapanese ? Defaults.Strings.iH() : Defaults.Strings.ig();
            DisplayName = isJapanese ? Defaults.Strings.iH() : Defaults.Strings.ig();
        }

        partial void OnLanguageIndexChanged(int value)
        {
            // Any value other than 1, such as -1 for no selection, maps to English.
            var selected = value == 1 ? ThemeMode.Japanese : ThemeMode.English;
            // The language is assigned only when it differs, so setting the same index again
            // changes nothing.
            if (_localization.Language != selected)
                _localization.Language = selected;
        }

        private void OnLicenseChanged(bool isValid)
            => _dispatcherQueue.TryEnqueue(LoadSettings);

        private void OnLicenseInfoChanged(string licenseType)
            => _dispatcherQueue.TryEnqueue(() =>
            {
                // These two properties are overwritten directly without calling LoadSettings, so
                // AccountId and AccountName keep their values.
                VersionText = licenseType;
                DisplayName = licenseType;
            });

        private void OnLanguageChanged()
        {
            _dispatcherQueue.TryEnqueue(OnLanguageChangedCore);
        }

        private void OnLanguageChangedCore()
        {
            // Reloading here swaps the placeholder texts into the new language and resets both
            // copy statuses.
            LoadSettings();
            CopyStatus = _localization.Translate(Defaults.Strings.GY());
            AccountCopyStatus = _localization.Translate(Defaults.Strings.GY());
        }
    }
}
