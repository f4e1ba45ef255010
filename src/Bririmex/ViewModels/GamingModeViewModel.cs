using App.Accounts;
using App.ObservableModels;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.UI.Dispatching;

namespace Bririmex.ViewModels;

/// <summary>
/// The gaming-mode page: the on/off command, the status text and the CpuMonitor figures, which
/// are sampled faster while gaming mode runs.
/// </summary>
public partial class GamingModeViewModel : ObservableObject
{
    private readonly GamingModeService service;
    private readonly LocalizationManager localization;
    private readonly CpuMonitor monitor;
    private readonly DispatcherQueue dispatcher;

    [ObservableProperty]
    public partial bool IsActive { get; set; }

    [ObservableProperty]
    public partial string StatusText { get; set; }

    [ObservableProperty]
    public partial int CpuLoad { get; set; }

    [ObservableProperty]
    public partial int MemoryLoad { get; set; }

    [ObservableProperty]
    public partial double UsedMemoryGb { get; set; }

    [ObservableProperty]
    public partial double TotalMemoryGb { get; set; }

    public GamingModeViewModel(GamingModeService service, LocalizationManager localization, CpuMonitor monitor, DispatcherQueue dispatcher)
    {
        this.service = service;
        this.localization = localization;
        this.monitor = monitor;
        this.dispatcher = dispatcher;
        StatusText = localization.Translate(StatusKey(service.State));
        service.StateChanged += OnStateChanged;
        if (monitor != null)
        {
            monitor.Updated += OnUpdated;
        }
    }

    [RelayCommand]
    private async Task Toggle()
    {
        if (service.State == ServiceState.Idle)
        {
            monitor?.Start();
            await service.StartAsync();
        }
        else
        {
            await service.StopAsync(dispatcher);
        }
    }

    private static string StatusKey(ServiceState state) => "GamingMode" + state;

    private void OnStateChanged(ServiceState state)
    {
        IsActive = state is ServiceState.Starting or ServiceState.Active;
        StatusText = localization.Translate(StatusKey(state));
        if (state == ServiceState.Idle)
        {
            monitor?.Stop();
        }
    }

    /// <summary>
    /// Samples arrive on the thread pool and are shown through the dispatcher.
    /// </summary>
    private void OnUpdated(SystemSnapshot sample)
    {
        dispatcher?.TryEnqueue(() =>
        {
            CpuLoad = sample.CpuLoad;
            MemoryLoad = sample.MemoryLoad;
            UsedMemoryGb = sample.UsedMemoryGb;
            TotalMemoryGb = sample.TotalMemoryGb;
        });
    }
}
