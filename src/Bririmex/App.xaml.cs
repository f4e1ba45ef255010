using App.ObservableModels;
using Bririmex.ViewModels;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;

namespace Bririmex;

/// <summary>
/// Creates the program's services once and hands them out through the accessors the pages call.
/// </summary>
public partial class App : Application
{
    private static LocalizationManager localization;
    private static CpuMonitor cpuMonitor;
    private static AccountService accountService;
    private static UpdateService updateService;
    private static GamingModeService gamingMode;
    private static GamingModeViewModel gamingModeViewModel;
    private Window window;

    public App()
    {
        InitializeComponent();
        localization = new LocalizationManager();
        cpuMonitor = new CpuMonitor();
        accountService = new AccountService();
        updateService = new UpdateService();
        gamingMode = new GamingModeService(TweakCatalog.Create());
        gamingModeViewModel = new GamingModeViewModel(gamingMode, localization, cpuMonitor, DispatcherQueue.GetForCurrentThread());
    }

    public static LocalizationManager GetLocalization() => localization;

    public static CpuMonitor GetCpuMonitor() => cpuMonitor;

    public static GamingModeService GetGamingMode() => gamingMode;

    public static GamingModeViewModel GetGamingModeViewModel() => gamingModeViewModel;

    public static IAccountService GetAccountService() => accountService;

    public static UpdateService GetUpdateService() => updateService;

    protected override void OnLaunched(LaunchActivatedEventArgs args)
    {
        // ShellPage colours its licence status with these two brushes.
        Resources[Defaults.Strings.BU()] = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 16, 185, 129));
        Resources[Defaults.Strings.BV()] = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 239, 68, 68));
        window = new MainWindow();
        window.Activate();
        _ = accountService.ValidateAsync();
        _ = localization.FetchRemoteLanguageAsync();
    }
}
