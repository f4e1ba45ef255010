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
        private readonly IAccountService _KeyService;
        private readonly LocalizationManager _LanguageService;
        private readonly Microsoft.UI.Dispatching.DispatcherQueue _dispatcherQueue;

        [ObservableProperty]
        private int _themeIndex;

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
            // A malformed address or a failed launch is swallowed, so the command just ends
            // without any message.
            try { await Windows.System.Launcher.LaunchUriAsync(new Uri(_KeyService.GetKeyPageUrl())); } catch { }
        }

        [RelayCommand]
        private async Task OpenPrivacy()
        {
            try { await Windows.System.Launcher.LaunchUriAsync(new Uri(_KeyService.GetTrialPageUrl())); } catch { }
        }

        /// <summary>
        /// Shows a translated status for 1.5 seconds, then puts the idle text back.
        /// </summary>
        [RelayCommand]
        private async Task CopyDeviceCode()
        {
            var package = new DataPackage();
            package.SetText(DeviceCode);
            Clipboard.SetContent(package);

            CopyStatus = _LanguageService.Translate(Defaults.Strings.adM());
            await Task.Delay(1500);
            CopyStatus = _LanguageService.Translate(Defaults.Strings.GY());
        }

        [RelayCommand]
        private async Task CopyAccountId()
        {
            // Without a license key nothing is copied and the status text stays as it is.
            if (string.IsNullOrEmpty(_KeyService.GetLicenseKey())) return;

            var package = new DataPackage();
            package.SetText(_KeyService.GetLicenseKey());
            Clipboard.SetContent(package);

            AccountCopyStatus = _LanguageService.Translate(Defaults.Strings.adM());
            await Task.Delay(1500);
            AccountCopyStatus = _LanguageService.Translate(Defaults.Strings.GY());
        }

        [RelayCommand]
        private void Reset()
        {
            _KeyService.ReactivateLicense();
            LoadSettings();
        }

        public SettingsViewModel(IAccountService keyService, LocalizationManager languageService, Microsoft.UI.Dispatching.DispatcherQueue dispatcherQueue)
        {
            _KeyService = keyService;
            _LanguageService = languageService;
            _dispatcherQueue = dispatcherQueue;

            // Index 1 stands for Japanese and 0 for English. OnThemeIndexChanged maps it back the
            // same way.
            ThemeIndex = _LanguageService.Language == ThemeMode.Japanese ? 1 : 0;
            DeviceCode = MachineFingerprint.GetFingerprint();

            LoadSettings();

            // These events can arrive off the UI thread, so each handler queues its work on the
            // dispatcher.
            _KeyService.LicenseChanged += _OnLicenseChanged;
            _KeyService.LicenseInfoChanged += _OnLicenseInfoChanged;
            _LanguageService.AddLanguageChanged(_OnLanguageChanged);
        }

        public void LoadSettings()
        {
            IsSignedIn = _KeyService.IsLicenseValid();

            // A valid license with an empty key falls through to the localized placeholder values.
            if (IsSignedIn && !string.IsNullOrEmpty(_KeyService.GetLicenseKey()))
            {
                AccountId = _KeyService.GetLicenseKey();
                AccountName = _KeyService.GetLicenseMessage();
                VersionText = _KeyService.GetTrialKey();
                DisplayName = _KeyService.GetTrialKey();
                return;
            }

            // Japanese takes the first set of placeholders and every other language takes the
            // second.
            bool isTrial = _LanguageService.Language == ThemeMode.Japanese;
            AccountId = isTrial ? Defaults.Strings.iF() : Defaults.Strings.ie();
            AccountName = isTrial ? Defaults.Strings.iG() : Defaults.Strings.@if();
            VersionText = isTrial ? Defaults.Strings.iH() : Defaults.Strings.ig();
            DisplayName = isTrial ? Defaults.Strings.iH() : Defaults.Strings.ig();
        }

        partial void OnThemeIndexChanged(int value)
        {
            var selected = value == 1 ? ThemeMode.Japanese : ThemeMode.English;
            // The guard means seeding the index from the current language never sets it again, so
            // no extra language-changed reload is raised.
            if (_LanguageService.Language != selected)
                _LanguageService.Language = selected;
        }

        /// <summary>
        /// If TryEnqueue returns false, for example while the queue shuts down, this reload is
        /// skipped.
        /// </summary>
        private void _OnLicenseChanged(bool isValid)
            => _dispatcherQueue.TryEnqueue(LoadSettings);

        private void _OnLicenseInfoChanged(string accountName)
            => _dispatcherQueue.TryEnqueue(() =>
            {
                VersionText = accountName;
                DisplayName = accountName;
            });

        private void _OnLanguageChanged()
        {
            _dispatcherQueue.TryEnqueue(_OnLanguageChangedCore);
        }

        private void _OnLanguageChangedCore()
        {
            LoadSettings();
            // The idle texts are re-translated here, which also replaces any "copied" message
            // still showing.
            CopyStatus = _LanguageService.Translate(Defaults.Strings.GY());
            AccountCopyStatus = _LanguageService.Translate(Defaults.Strings.GY());
        }
    }
}
