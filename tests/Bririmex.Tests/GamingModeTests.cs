using ActivationChecks;
using App.Accounts;
using App.ObservableModels;
using Bririmex.ViewModels;
using Xunit;

namespace Bririmex.Tests;

/// <summary>
/// Gaming mode through its view model's command, as the page runs it. The CpuMonitor figures
/// (kernel32) and the page's dispatcher exist only on Windows, so neither is handed in here.
/// </summary>
public class GamingModeTests
{
    [Fact]
    public async Task Gaming_mode_runs_enabled_tweaks_and_undoes_them_when_stopped()
    {
        var (closedName, closed) = TestSupport.StartUniqueProgram();
        var (keptName, kept) = TestSupport.StartUniqueProgram();
        var close = new ProcessCloseAction(closedName, "Closed", "Enabled");
        var disabled = new ProcessCloseAction(keptName, "Kept", "Disabled");
        var catalog = new List<TweakEntry> { TweakCatalog.Entry(close), TweakCatalog.Entry(disabled) };
        catalog[1].Item.IsEnabled = false;
        var service = new GamingModeService(catalog);
        var localization = new LocalizationManager { Language = ThemeMode.English };
        var viewModel = new GamingModeViewModel(service, localization, null, null);

        await viewModel.ToggleCommand.ExecuteAsync(null);

        Assert.Equal(ServiceState.Active, service.State);
        Assert.True(viewModel.IsActive);
        Assert.Equal(localization.Translate("GamingModeActive"), viewModel.StatusText);
        Assert.NotEqual("GamingModeActive", viewModel.StatusText);
        Assert.True(closed.WaitForExit(5000));
        Assert.False(kept.HasExited);

        await viewModel.ToggleCommand.ExecuteAsync(null);

        Assert.Equal(ServiceState.Idle, service.State);
        Assert.False(viewModel.IsActive);
        Assert.Equal(TweakState.WindowsClosed, close.GetState());
        Assert.Equal(TweakState.NotApplied, disabled.GetState());
        kept.Kill();
    }

    [Fact]
    public async Task Stopping_while_gaming_mode_starts_waits_for_the_start_then_restores()
    {
        // MainWindow's close handler stops gaming mode in this state too.
        var (name, process) = TestSupport.StartUniqueProgram();
        var close = new ProcessCloseAction(name, "Closed", "Enabled");
        var service = new GamingModeService(new List<TweakEntry> { TweakCatalog.Entry(close) });

        var starting = service.StartAsync();
        Assert.Equal(ServiceState.Starting, service.State);
        await service.StopAsync(null);

        Assert.True(starting.IsCompleted);
        Assert.True(process.HasExited);
        Assert.Equal(ServiceState.Idle, service.State);
        Assert.Equal(TweakState.WindowsClosed, close.GetState());
    }

    [Fact]
    public void Tweaks_tree_groups_items_by_category_then_kind()
    {
        var catalog = TweakCatalog.Create();

        var tree = new TweaksViewModel(catalog);

        Assert.Equal(catalog.Select(tweak => tweak.Item.Category).Distinct().Count(), tree.Groups.Count);
        foreach (var tweak in catalog)
        {
            var group = Assert.Single(tree.Groups, group => group.GetGroupTitle() == tweak.Item.Category.ToString());
            var subGroup = Assert.Single(group.GetSubGroups(), subGroup => subGroup.GetSubGroupTitle() == tweak.Kind.ToString());
            Assert.Contains(tweak.Item, subGroup.GetItems());
        }

        Assert.Equal(catalog.Count, tree.Groups.SelectMany(group => group.GetSubGroups()).SelectMany(subGroup => subGroup.GetItems()).Count());

        var item = catalog[0].Item;
        Assert.Equal(Microsoft.UI.Xaml.Visibility.Collapsed, item.ItemVisibility);
        item.IsHidden = false;
        Assert.Equal(Microsoft.UI.Xaml.Visibility.Visible, item.ItemVisibility);
    }
}
