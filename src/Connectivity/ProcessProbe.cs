using System.Diagnostics;
using App.Accounts;

namespace Connectivity;

public sealed class ProcessProbe : ActionBase
{
    private TweakState _state;
    private string _output = Defaults.Strings.DefaultOutput();

    public string GetDisplayName() => Defaults.Strings.ProcessProbeName();

    public string GetDescription() => Defaults.Strings.ProcessProbeDescription();

    public string GetCategory() => Defaults.Strings.ProcessProbeCategory();

    public AccessMode GetMode() => AccessMode.Standard;

    public TweakCategory GetLevel() => TweakCategory.Network;

    public TweakState GetProbeState() => _state;

    public string GetOutput() => _output;

    private void SetOutput(string output) => _output = output;

    public ActivationRecord? Result { get; private set; }

    public object? Tag { get; private set; }

    public ExclusionEntry? Source { get; private set; }

    /// <summary>
    /// Reports Value as true without starting the process, and keeps the record in Result.
    /// </summary>
    public Task<ActivationRecord> CreateResultAsync(CancellationToken ct = default)
    {
        var record = new ActivationRecord();
        record.IsActive = true;
        record.Value = true;
        record.CheckedAt = DateTimeOffset.UtcNow;
        record.Key = GetDisplayName();
        Result = record;
        return Task.FromResult(record);
    }

    public Task<TweakOutcome> ProbeAsync(CancellationToken ct = default) =>
        Task.Run(() => RunProcess(), ct);

    public Task<bool> IsSupportedAsync(CancellationToken ct = default) => Task.FromResult(true);

    public Task<TweakOutcome> ProbeFallbackAsync(CancellationToken ct = default) =>
        Task.Run(() => MarkUnsupported(), ct);

    /// <summary>
    /// ProbeAsync runs this on the thread pool. Its token only stops the work from starting and
    /// does not end a process that is already running.
    /// </summary>
    private TweakOutcome RunProcess()
    {
        try
        {
            var startInfo = new ProcessStartInfo
            {
                FileName = Defaults.Strings.ProcessProbeFileName(),
                Arguments = Defaults.Strings.ProcessProbeArguments(),
                CreateNoWindow = true,
                UseShellExecute = false,
            };
            using var process = Process.Start(startInfo);
            // Waits at most 2000 ms. The state becomes Applied even if Start returned null or the
            // process is still running after the wait.
            process?.WaitForExit(2000);
            _state = TweakState.Applied;
            Tag = true;
            return TweakOutcome.Success;
        }
        catch (Exception ex)
        {
            // Only a failure replaces the output text. On success, Tag becomes true and the
            // earlier output stays.
            SetOutput(ex.Message);
            _state = TweakState.Failed;
            return TweakOutcome.Failed;
        }
    }

    private TweakOutcome MarkUnsupported()
    {
        // Unsupported is reported as a successful outcome, not a failure.
        _state = TweakState.Unsupported;
        return TweakOutcome.Success;
    }
}
