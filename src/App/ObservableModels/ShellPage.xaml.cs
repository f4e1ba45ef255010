/*
 * Hosts the app's navigation shell, keeping menu items, the content frame and a status line in
 * step with license state and the current language, and shows an update banner. When the
 * NavigationView loads, the page subscribes to account and localization events, applies the
 * initial labels and license state, and starts an update check without awaiting it. The event
 * callbacks queue their work on the page's DispatcherQueue before touching controls, and losing
 * the license while gaming mode is active also stops gaming mode. The update check and the help
 * button share the stored download link.
 */
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Bririmex.Views;

namespace App.ObservableModels;

public sealed partial class ShellPage : Page
{
    /// <summary>
    /// Download link from the last update check that found an update; while it is null or empty,
    /// HelpButton_Click opens the address from Defaults.Strings.aDY() instead.
    /// </summary>
    private string updateUrl;

    public ShellPage()
    {
        this.InitializeComponent();
    }

    /// <summary>
    /// PaneOpening and PaneClosing fire only on change, so the footer is first synced here to the
    /// pane's current state. Labels and license state are then applied, and the update check runs
    /// fire-and-forget.
    /// </summary>
    private void NavView_Loaded(object sender, RoutedEventArgs e)
    {
        var activation = Bririmex.App.GetAccountService();
        var localization = Bririmex.App.GetLocalization();
        // These handlers only queue their work on the dispatcher, so the account service can raise
        // the events from any thread.
        activation.LicenseChanged += isActive =>
        {
            OnActivationChanged(isActive);
        };
        activation.LicenseInfoChanged += text =>
        {
            OnStatusTextChanged(text);
        };
        localization.AddLanguageChanged(() =>
        {
            OnLanguageChanged();
        });
        NavView.PaneOpening += NavView_PaneOpening;
        NavView.PaneClosing += NavView_PaneClosing;
        PaneFooterPanel.Visibility = NavView.IsPaneOpen ? Visibility.Visible : Visibility.Collapsed;
        ApplyLocalization();
        ApplyActivationState(activation.IsLicenseValid());
        // The task is discarded; CheckForUpdatesAsync catches every exception itself, so none goes
        // unobserved.
        _ = CheckForUpdatesAsync();
    }

    private void OnLanguageChanged()
    {
        // RefreshLanguage touches controls, so it is queued to the UI thread. A false result from
        // TryEnqueue is ignored.
        DispatcherQueue.TryEnqueue(RefreshLanguage);
    }

    private void ApplyLocalization()
    {
        var localization = Bririmex.App.GetLocalization();
        // Each navigation item label and the status caption is rewritten on load and again on
        // every language change through RefreshLanguage.
        GamingModeItem.Content = localization.Translate(Defaults.Strings.BR());
        TweaksItem.Content = localization.Translate(Defaults.Strings.Br());
        SettingsItem.Content = localization.Translate(Defaults.Strings.BS());
        OtherItem.Content = localization.Translate(Defaults.Strings.Bs());
        ActivationItem.Content = localization.Translate(Defaults.Strings.BT());
        StatusLabelText.Text = localization.Translate(Defaults.Strings.Bt());
    }

    private void OnStatusTextChanged(string text)
    {
        DispatcherQueue.TryEnqueue(() =>
        {
            // The license is rechecked when the work runs, so status text that arrives after the
            // license became invalid does not replace the text set by the invalid branch of
            // ApplyActivationState.
            if (Bririmex.App.GetAccountService().IsLicenseValid())
                StatusText.Text = text;
        });
    }

    private void OnActivationChanged(bool isActive)
    {
        DispatcherQueue.TryEnqueue(async () =>
        {
            ApplyActivationState(isActive);
            // GamingModeViewModel is cleared and given its status text only after StopAsync has
            // finished.
            if (!isActive && Bririmex.App.GetGamingModeViewModel().IsActive)
            {
                await Bririmex.App.GetGamingMode().StopAsync(DispatcherQueue);
                Bririmex.App.GetGamingModeViewModel().IsActive = false;
                Bririmex.App.GetGamingModeViewModel().StatusText = Bririmex.App.GetLocalization().Translate(Defaults.Strings.aIc());
            }
        });
    }

    private void ApplyActivationState(bool isActive)
    {
        // The activation item stays visible and enabled in both states, so it can always be
        // reached.
        ActivationItem.Visibility = Visibility.Visible;
        ActivationItem.IsEnabled = true;
        if (isActive)
        {
            GamingModeItem.IsEnabled = TweaksItem.IsEnabled = SettingsItem.IsEnabled = OtherItem.IsEnabled = true;
            StatusText.Text = Bririmex.App.GetAccountService().GetTrialKey();
            StatusText.Foreground = (Microsoft.UI.Xaml.Media.Brush)Microsoft.UI.Xaml.Application.Current.Resources[Defaults.Strings.BU()];
            // With a valid license, the gaming page opens only when the frame is empty. Reapplying
            // the state, as RefreshLanguage does, therefore keeps the current page.
            if (ContentFrame.Content == null)
            {
                NavView.SelectedItem = GamingModeItem;
                ContentFrame.Navigate(typeof(GamingModePage));
            }
        }
        else
        {
            GamingModeItem.IsEnabled = TweaksItem.IsEnabled = SettingsItem.IsEnabled = OtherItem.IsEnabled = false;
            // Without a license, the items are disabled and ActivationPage is navigated to on
            // every call.
            StatusText.Text = Bririmex.App.GetLocalization().Translate(Defaults.Strings.Bu());
            StatusText.Foreground = (Microsoft.UI.Xaml.Media.Brush)Microsoft.UI.Xaml.Application.Current.Resources[Defaults.Strings.BV()];
            NavView.SelectedItem = ActivationItem;
            ContentFrame.Navigate(typeof(ActivationPage));
        }
    }

    private void NavView_SelectionChanged(NavigationView sender, NavigationViewSelectionChangedEventArgs args)
    {
        // A selection without a container, or whose Tag is not a string, does nothing.
        if (args.SelectedItemContainer is NavigationViewItem item && item.Tag is string tag)
        {
            NavigateTo(tag);
        }
    }

    private void NavigateTo(string tag)
    {
        // Without a valid license, every tag except the one that maps to ActivationPage below puts
        // the selection back on ActivationItem. ActivationPage is shown unless it is already
        // current.
        if (!Bririmex.App.GetAccountService().IsLicenseValid() && tag != Defaults.Strings.Bv())
        {
            NavView.SelectedItem = ActivationItem;
            if (ContentFrame.CurrentSourcePageType != typeof(ActivationPage))
                ContentFrame.Navigate(typeof(ActivationPage));
            return;
        }

        // Maps the tag to a page; any unmatched tag falls back to GamingModePage. For example, a
        // tag equal to Bx() gives OtherPage.
        var pageType = Defaults.Strings.BW() == tag ? typeof(GamingModePage)
            : Defaults.Strings.Bw() == tag ? typeof(TweaksPage)
            : Defaults.Strings.Bv() == tag ? typeof(ActivationPage)
            : Defaults.Strings.BX() == tag ? typeof(SettingsPage)
            : Defaults.Strings.Bx() == tag ? typeof(OtherPage)
            : typeof(GamingModePage);

        // Skipping the navigation when the page is already shown avoids a duplicate Frame
        // back-stack entry on reselection.
        if (ContentFrame.CurrentSourcePageType != pageType)
            ContentFrame.Navigate(pageType);
    }

    private void NavView_PaneOpening(NavigationView sender, object args)
    {
        PaneFooterPanel.Visibility = Visibility.Visible;
    }

    private void NavView_PaneClosing(NavigationView sender, NavigationViewPaneClosingEventArgs args)
    {
        PaneFooterPanel.Visibility = Visibility.Collapsed;
    }

    private void RefreshLanguage()
    {
        ApplyLocalization();
        // With a valid license, this also resets StatusText to the trial key, replacing any text
        // set by LicenseInfoChanged.
        ApplyActivationState(Bririmex.App.GetAccountService().IsLicenseValid());
    }

    private async System.Threading.Tasks.Task CheckForUpdatesAsync()
    {
        try
        {
            var result = await Bririmex.App.GetUpdateService().CheckForUpdateAsync();
            // A null result or one without an update ends the check quietly, and the banner stays
            // closed.
            if (result == null || !result.HasUpdate)
                return;

            // Stored before the banner opens, so the help button opens this link once the banner
            // appears.
            updateUrl = result.DownloadUrl;

            // The InfoBar is set through the dispatcher, so it works whichever thread the await
            // resumed on.
            DispatcherQueue.TryEnqueue(() =>
            {
                // ?? binds looser than +, so a missing Title gives aDX() followed by
                // LatestVersion.
                UpdateInfoBar.Title = result.Title ?? Defaults.Strings.aDX() + result.LatestVersion;
                UpdateInfoBar.Message = result.Message ?? Defaults.Strings.aDx();
                UpdateInfoBar.IsOpen = true;
            });
        }
        catch
        {
        }
    }

    private async void HelpButton_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // LaunchUriAsync's bool result is discarded, and an invalid URI or a failed launch is
            // swallowed.
            _ = await Windows.System.Launcher.LaunchUriAsync(new System.Uri(!string.IsNullOrEmpty(updateUrl) ? updateUrl : Defaults.Strings.aDY()));
        }
        catch
        {
        }
    }
}
