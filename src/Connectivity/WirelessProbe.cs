using System.Net.NetworkInformation;
using App.Accounts;

namespace Connectivity;

public sealed class WirelessProbe : ActionBase
{
    private TweakState _state;
    private string _output = Defaults.Strings.DefaultOutput();

    public string GetDisplayName() => Defaults.Strings.WirelessProbeName();

    public string GetDescription() => Defaults.Strings.WirelessProbeDescription();

    public string GetCategory() => Defaults.Strings.WirelessProbeCategory();

    public AccessMode GetMode() => AccessMode.Standard;

    public TweakCategory GetLevel() => TweakCategory.Network;

    public TweakState GetProbeState() => _state;

    public string GetOutput() => _output;

    private void SetOutput(string output) => _output = output;

    public ActivationRecord? Result { get; private set; }

    public object? Tag { get; private set; }

    public ExclusionEntry? Source { get; private set; }

    public Task<ActivationRecord> CreateResultAsync(CancellationToken ct = default)
    {
        var record = new ActivationRecord();
        record.IsActive = true;
        // The adapter check runs again on every call, so Value can differ from the Tag set by an
        // earlier probe.
        record.Value = HasWirelessInterface();
        record.CheckedAt = DateTimeOffset.UtcNow;
        record.Key = GetDisplayName();
        Result = record;
        return Task.FromResult(record);
    }

    public Task<TweakOutcome> ProbeAsync(CancellationToken ct = default) =>
        Task.Run(() => DetectWireless(), ct);

    public Task<bool> IsSupportedAsync(CancellationToken ct = default) => Task.FromResult(true);

    public Task<TweakOutcome> ProbeFallbackAsync(CancellationToken ct = default) =>
        Task.Run(() => MarkUnsupported(), ct);

    /// <summary>
    /// Returns true only when at least one Wi-Fi adapter is up. Any error while listing adapters
    /// yields false, so callers cannot tell an error from no adapter.
    /// </summary>
    public static bool HasWirelessInterface()
    {
        try
        {
            foreach (var adapter in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (adapter.OperationalStatus == OperationalStatus.Up &&
                    adapter.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
                    return true;
            }
        }
        catch
        {
        }
        return false;
    }

    /// <summary>
    /// Always succeeds. The detection result goes only to Tag and never to the state or the
    /// outcome.
    /// </summary>
    private TweakOutcome DetectWireless()
    {
        _state = TweakState.Applied;
        Tag = HasWirelessInterface();
        return TweakOutcome.Success;
    }

    private TweakOutcome MarkUnsupported()
    {
        // Unsupported still returns Success, as ProcessProbe does.
        _state = TweakState.Unsupported;
        return TweakOutcome.Success;
    }
}
