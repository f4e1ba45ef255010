using ActivationChecks;
using Connectivity;
using Microsoft.UI.Dispatching;

namespace App.ObservableModels;

/// <summary>
/// Gaming mode: applies each enabled tweak in catalog order and undoes the applied ones in
/// reverse when it stops. A failed action does not stop the others.
/// </summary>
public sealed class GamingModeService
{
    private readonly List<TweakEntry> applied = new List<TweakEntry>();
    private Task starting = Task.CompletedTask;

    public GamingModeService(IReadOnlyList<TweakEntry> catalog)
    {
        Catalog = catalog;
    }

    public event Action<ServiceState> StateChanged;

    public IReadOnlyList<TweakEntry> Catalog { get; }

    public ServiceState State { get; private set; }

    public Task StartAsync()
    {
        if (State != ServiceState.Idle)
        {
            return starting;
        }

        starting = StartCoreAsync();
        return starting;
    }

    /// <summary>
    /// Waits for a start in progress, then undoes what it applied. StateChanged is raised on the
    /// dispatcher when one is handed in.
    /// </summary>
    public async Task StopAsync(DispatcherQueue dispatcher)
    {
        await starting;
        if (State != ServiceState.Active)
        {
            return;
        }

        SetState(ServiceState.Stopping, dispatcher);
        for (var index = applied.Count - 1; index >= 0; index--)
        {
            await RunAsync(applied[index], undo: true);
        }

        applied.Clear();
        SetState(ServiceState.Idle, dispatcher);
    }

    private async Task StartCoreAsync()
    {
        SetState(ServiceState.Starting, null);
        foreach (var tweak in Catalog.Where(tweak => tweak.Item.IsEnabled))
        {
            await RunAsync(tweak, undo: false);
            applied.Add(tweak);
        }

        SetState(ServiceState.Active, null);
    }

    private static async Task RunAsync(TweakEntry tweak, bool undo)
    {
        try
        {
            switch (tweak.Action)
            {
                case ProcessCloseAction close:
                    await (undo ? close.ReopenProgramsAsync() : close.CloseAsync());
                    break;
                case ProcessActivator service:
                    await (undo ? service.RevertAsync() : service.ActivateAsync());
                    break;
                case RegistryActivator registry:
                    await (undo ? registry.RevertAsync() : registry.ActivateAsync());
                    break;
                case ConnectivityChecker dns:
                    await (undo ? dns.RevertAsync() : dns.MeasureLatencyAsync());
                    break;
                case Connectivity.ProcessProbe probe when !undo:
                    await (await probe.IsSupportedAsync() ? probe.ProbeAsync() : probe.ProbeFallbackAsync());
                    break;
                case WirelessProbe probe when !undo:
                    await (await probe.IsSupportedAsync() ? probe.ProbeAsync() : probe.ProbeFallbackAsync());
                    break;
            }
        }
        catch
        {
        }
    }

    private void SetState(ServiceState state, DispatcherQueue dispatcher)
    {
        State = state;
        if (dispatcher != null)
        {
            dispatcher.TryEnqueue(() => StateChanged?.Invoke(state));
        }
        else
        {
            StateChanged?.Invoke(state);
        }
    }
}
