using App.ObservableModels;
using Bririmex.ViewModels;
using Xunit;

namespace Bririmex.Tests;

/// <summary>
/// The licence against the stand-in server, which refuses every key. The view models get no
/// DispatcherQueue here: their event handlers, copy buttons (clipboard) and links (browser) need
/// WinRT and run only on Windows, where each hands its work to the page's dispatcher.
/// </summary>
public class AccountTests
{
    public AccountTests()
    {
        TestSupport.UseServer();
    }

    [Fact]
    public async Task Activation_refused_shows_the_server_message()
    {
        var viewModel = new ActivationViewModel(new AccountService(), null) { ActivationCode = "ABCD-1234" };

        await viewModel.ActivateCommand.ExecuteAsync(null);

        Assert.Equal("The licence key 'ABCD-1234' was refused.", viewModel.StatusMessage);
        Assert.True(viewModel.HasMessage);
        Assert.False(viewModel.IsActivated);
        Assert.False(viewModel.IsValidating);
        Assert.Equal(Defaults.Strings.hq(), viewModel.StateLabel);
        Assert.False(viewModel.IsEnabled);
    }

    [Fact]
    public async Task Activation_with_a_blank_code_sends_nothing()
    {
        var viewModel = new ActivationViewModel(new AccountService(), null) { ActivationCode = "  " };

        await viewModel.ActivateCommand.ExecuteAsync(null);

        // A request would have replaced this with the server's refusal.
        Assert.Equal(Defaults.Strings.adA(), viewModel.StatusMessage);
        Assert.True(viewModel.HasMessage);
    }

    [Fact]
    public async Task Activation_without_a_server_reports_the_error()
    {
        Environment.SetEnvironmentVariable(AccountService.ServerAddressVariable, null);
        var viewModel = new ActivationViewModel(new AccountService(), null) { ActivationCode = "ABCD-1234" };

        await viewModel.ActivateCommand.ExecuteAsync(null);

        Assert.StartsWith(Defaults.Strings.adB(), viewModel.StatusMessage);
        Assert.False(viewModel.IsValidating);
    }

    [Fact]
    public async Task Validate_with_nothing_stored_stays_invalid()
    {
        var service = new AccountService();
        var events = 0;
        service.LicenseChanged += _ => events++;
        service.LicenseInfoChanged += _ => events++;

        await service.ValidateAsync();
        service.ReactivateLicense();

        Assert.False(service.IsLicenseValid());
        Assert.Equal(0, events);
        Assert.Equal(string.Empty, service.GetLicenseKey());
    }

    [Fact]
    public void Settings_show_placeholders_in_the_chosen_language_while_unlicensed()
    {
        var localization = new LocalizationManager { Language = ThemeMode.English };
        var english = new SettingsViewModel(new AccountService(), localization, null);
        Assert.Equal(0, english.LanguageIndex);
        Assert.Equal(Defaults.Strings.ie(), english.AccountId);
        Assert.Equal(Defaults.Strings.@if(), english.AccountName);
        Assert.Equal(Defaults.Strings.ig(), english.VersionText);
        Assert.Equal(MachineFingerprint.GetFingerprint(), english.DeviceCode);

        var japanese = new SettingsViewModel(new AccountService(), new LocalizationManager { Language = ThemeMode.Japanese }, null);
        Assert.Equal(1, japanese.LanguageIndex);
        Assert.Equal(Defaults.Strings.iF(), japanese.AccountId);
        Assert.Equal(Defaults.Strings.iG(), japanese.AccountName);
        Assert.Equal(Defaults.Strings.iH(), japanese.DisplayName);
    }
}
