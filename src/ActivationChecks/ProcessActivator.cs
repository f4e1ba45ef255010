/*
 * Stops and restarts a named service as a reversible tweak. ReadRecordAsync runs a synchronous
 * query that launches an external process, caches the resulting ProcessProbe in _probe and stores
 * an ActivationRecord in LastRecord. ActivateAsync and RevertAsync decide from that cached probe
 * whether to call BackendOps.StopServiceAsync or StartServiceAsync. CheckAsync queries again
 * without updating the cache, and each action method reports through _state and, on failure,
 * StatusMessage.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using App.Accounts;
namespace ActivationChecks
{
    public sealed class ProcessActivator : ActionBase
    {
        private readonly string _serviceName;
        private TweakState _state;
        /// <summary>
        /// Last probe written by the parameterless Query; null until a record has been read, and
        /// both ActivateAsync and RevertAsync branch on it.
        /// </summary>
        private ProcessProbe? _probe;
        private readonly string _key;
        private readonly string _name;
        private readonly string _description;
        private readonly TweakCategory _category;
        public ProcessActivator(string serviceName, string name, string description, TweakCategory category = TweakCategory.General)
        {
            _serviceName = serviceName;
            // The key is a prefix plus the service name with one substring replaced throughout,
            // leading and trailing underscores trimmed and everything lower-cased, so names
            // differing only by case share a key.
            _key = Defaults.Strings.aHv() + serviceName.Replace(Defaults.Strings.BB(), Defaults.Strings.SJ()).Trim('_').ToLower();
            _name = name;
            _description = description;
            _category = category;
        }
        public string Key => _key;
        public string Label => _name;
        public string Description => _description;
        public AccessMode Kind => AccessMode.Service;
        public TweakCategory Category => _category;
        public TweakState State => _state;
        public string StatusMessage { get; private set; } = Defaults.Strings.Bq();
        public ActivationRecord? LastRecord { get; private set; }
        public object? ResultValue { get; private set; }
        public ExclusionEntry? Details { get; private set; }
        public Task<ActivationRecord> ReadRecordAsync(CancellationToken cancellationToken = default)
        {
            return Task.Run(Query, cancellationToken);
        }
        public async Task<TweakOutcome> ActivateAsync(CancellationToken cancellationToken = default)
        {
            try
            {
                // Reads only on the first call; later calls reuse the cached probe even if the
                // service has changed since.
                if (LastRecord == null)
                {
                    await ReadRecordAsync(cancellationToken);
                }
                // A missing or unreadable service counts as already applied, with no value to
                // report.
                if (_probe?.Exists != true)
                {
                    _state = TweakState.Applied;
                    ResultValue = null;
                    return TweakOutcome.NoChange;
                }
                // A stopped service is also already applied; ResultValue false tells it apart from
                // a missing one.
                if (!_probe.Running)
                {
                    _state = TweakState.Applied;
                    ResultValue = false;
                    return TweakOutcome.NoChange;
                }
                _state = TweakState.Applying;
                // _probe is not refreshed after the stop, so it still shows the service as
                // running, which lets RevertAsync start it again.
                if (await BackendOps.StopServiceAsync(_serviceName))
                {
                    _state = TweakState.Applied;
                    // On success ResultValue takes the same string that Query(string) looks for in
                    // the output to mark a service as not running.
                    ResultValue = Defaults.Strings.cn();
                    return TweakOutcome.Success;
                }
                StatusMessage = Defaults.Strings.aiI();
                _state = TweakState.Failed;
                return TweakOutcome.Failed;
            }
            catch (Exception ex)
            {
                StatusMessage = ex.Message;
                _state = TweakState.Failed;
                return TweakOutcome.Failed;
            }
        }
        public Task<bool> CheckAsync(CancellationToken cancellationToken = default)
        {
            return Task.Run(Check, cancellationToken);
        }
        public async Task<TweakOutcome> RevertAsync(CancellationToken cancellationToken = default)
        {
            // A start is attempted only when the cached probe says the service existed and ran; if
            // ActivateAsync found it already stopped, nothing is started.
            if (_probe == null || !_probe.Exists || !_probe.Running)
            {
                _state = TweakState.NotApplied;
                return TweakOutcome.NoChange;
            }
            try
            {
                _state = TweakState.Reverting;
                if (await BackendOps.StartServiceAsync(_serviceName))
                {
                    _state = TweakState.NotApplied;
                    return TweakOutcome.Success;
                }
                StatusMessage = Defaults.Strings.aii();
                _state = TweakState.Failed;
                return TweakOutcome.Failed;
            }
            catch (Exception ex)
            {
                StatusMessage = ex.Message;
                _state = TweakState.Failed;
                return TweakOutcome.Failed;
            }
        }
        private static ProcessProbe Query(string serviceName)
        {
            ProcessProbe result = new ProcessProbe();
            // Names containing a double quote or any whitespace are rejected before being placed
            // into the argument string, returning a probe whose Exists was never set.
            if (serviceName != null && (serviceName.Contains('"') || serviceName.Any(char.IsWhiteSpace)))
            {
                return result;
            }
            try
            {
                ProcessStartInfo info = new ProcessStartInfo();
                info.FileName = Defaults.Strings.aeN();
                info.Arguments = string.Concat(Defaults.Strings.aHW(), serviceName, Defaults.Strings.aHw());
                info.CreateNoWindow = true;
                info.UseShellExecute = false;
                info.RedirectStandardOutput = true;
                using (var process = Process.Start(info))
                {
                    if (process == null)
                    {
                        return result;
                    }
                    // Standard output is read to the end before waiting, so the child cannot block
                    // on a full pipe; WaitForExit then waits at most 2000 ms.
                    string output = process.StandardOutput.ReadToEnd();
                    process.WaitForExit(2000);
                    // A non-zero exit code leaves Exists unset; if the process has not exited by
                    // the timeout, reading ExitCode throws and the empty catch returns the probe
                    // unchanged.
                    if (process.ExitCode == 0)
                    {
                        result.Exists = true;
                        // Running is judged by the absence of a marker string, matched
                        // case-insensitively, so any output lacking it counts as running.
                        result.Running = !output.Contains(Defaults.Strings.cn(), StringComparison.OrdinalIgnoreCase);
                    }
                }
            }
            catch
            {
            }
            return result;
        }
        private ActivationRecord Query()
        {
            ProcessProbe query = Query(_serviceName);
            _probe = query;
            var result = new ActivationRecord();
            result.IsActive = query.Exists;
            result.Value = query.Running;
            result.Snapshot = JsonSerializer.Serialize(query);
            result.CheckedAt = DateTimeOffset.UtcNow;
            result.Key = Key;
            LastRecord = result;
            return LastRecord;
        }
        private bool Check()
        {
            // With no cached probe showing the service exists, the check passes without launching
            // a process.
            if (_probe?.Exists != true)
            {
                return true;
            }
            // A fresh query is used here, but its result is not stored in _probe.
            return !Query(_serviceName).Running;
        }
    }
}
