/*
 * Closes a fixed set of programs, matched by process name, and can later restart the ones that
 * showed a window. CaptureSnapshotAsync records the running instances into _snapshot and Result.
 * CloseAsync first checks that every name is eligible and takes a snapshot if none exists. It
 * skips when nothing is running or, in VisibleWindow mode, when nothing shows a window. Otherwise
 * it calls BackendOps to stop the programs, re-counts them, escalates once with a command, and
 * re-counts again. AllProcessesClosedAsync lets callers poll the result, and ReopenProgramsAsync
 * relaunches from the snapshot, so a capture must come before it or it does nothing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using App.Accounts;

namespace ActivationChecks;

/// <summary>
/// Closes a set of running programs, identified by process name, before an action is applied.
/// </summary>
public sealed class ProcessCloseAction : ActionBase
{
    /// <summary>
    /// Already normalized by the constructor: the trim token is removed and case-insensitive
    /// duplicates are dropped. The order of first appearance is kept, and the stop and reopen loops
    /// follow that order.
    /// </summary>
    private readonly string[] _processNames;
    /// <summary>
    /// Starts at TweakState's default value and is changed only by CloseAsync and
    /// ReopenProgramsAsync.
    /// </summary>
    private TweakState _state;
    /// <summary>
    /// Stays null until CaptureSnapshot runs, and while it is null ReopenProgramsAsync returns
    /// Skipped.
    /// </summary>
    private ProcessSnapshot _snapshot;
    private readonly string _actionId;
    private readonly string _displayName;
    private readonly string _summary;
    private readonly TweakCategory _category;
    private readonly WaitMode _waitMode;
    private string _statusText = Defaults.Strings.BlankText();

    /// <summary>
    /// Builds the id from the prefix plus the lowercased name with the trim token removed. This
    /// passes a non-null customActionId, so the fallback in the main constructor is not used.
    /// </summary>
    public ProcessCloseAction(
        string processName,
        string displayName,
        string summary,
        TweakCategory category = TweakCategory.General,
        WaitMode waitMode = WaitMode.Default)
        : this(
            new[] { processName },
            displayName,
            summary,
            category,
            string.Concat(
                Defaults.Strings.ActionIdPrefix(),
                processName.ToLower().Replace(Defaults.Strings.NameTrimToken(), Defaults.Strings.BlankText())),
            waitMode)
    {
    }

    public ProcessCloseAction(
        IEnumerable<string> processNames,
        string displayName,
        string summary,
        TweakCategory category = TweakCategory.General,
        string customActionId = null,
        WaitMode waitMode = WaitMode.Default)
    {
        _processNames = processNames
            .Select(name => name.Replace(Defaults.Strings.NameTrimToken(), Defaults.Strings.BlankText()))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToArray();

        // With an empty name list, FirstOrDefault yields null and the id ends in the fallback
        // suffix instead.
        _actionId = customActionId
            ?? Defaults.Strings.ActionIdPrefix() + (_processNames.FirstOrDefault()?.ToLower() ?? Defaults.Strings.FallbackActionSuffix());
        _displayName = displayName;
        _summary = summary;
        _category = category;
        _waitMode = waitMode;
    }

    public string GetActionId()
    {
        return _actionId;
    }

    public string GetDisplayName()
    {
        return _displayName;
    }

    public string GetSummary()
    {
        return _summary;
    }

    public AccessMode GetKind()
    {
        return AccessMode.Standard;
    }

    public TweakCategory GetCategory()
    {
        return _category;
    }

    public WaitMode GetWaitMode()
    {
        return _waitMode;
    }

    public TweakState GetState()
    {
        return _state;
    }

    public string GetStatusText()
    {
        return _statusText;
    }

    private void SetStatusText(string text)
    {
        _statusText = text;
    }

    /// <summary>
    /// Set only by CaptureSnapshot, and CloseAsync treats null as "no snapshot yet".
    /// </summary>
    public ActivationRecord Result { get; private set; }

    /// <summary>
    /// Holds one of the Defaults detail strings, and AreProcessesClosed compares against one of
    /// them.
    /// </summary>
    public object Detail { get; private set; }

    public ExclusionEntry Report { get; private set; }

    /// <summary>
    /// Records which of the watched programs are running and whether they show a window.
    /// </summary>
    public Task<ActivationRecord> CaptureSnapshotAsync(CancellationToken cancellationToken = default)
    {
        // The token only stops the capture if it is cancelled before the task starts, because
        // CaptureSnapshot itself never checks it.
        return Task.Run(CaptureSnapshot, cancellationToken);
    }

    /// <summary>
    /// Closes the watched programs, escalating when some of them remain.
    /// </summary>
    public async Task<TweakOutcome> CloseAsync(CancellationToken cancellationToken = default)
    {
        // Every name is validated before any process is touched, so one ineligible name blocks the
        // whole action and sets the Blocked state.
        foreach (var processName in _processNames)
        {
            if (!ProcessFilter.IsEligibleProcessName(processName))
            {
                _state = TweakState.Blocked;
                return TweakOutcome.Denied;
            }
        }

        // A snapshot is taken only once, so repeated calls reuse the first capture. Later
        // reopening therefore reflects what was running at that time.
        if (Result == null)
        {
            await CaptureSnapshotAsync(cancellationToken);
        }

        var anyRunning = false;
        foreach (var processName in _processNames)
        {
            // Only the count matters here, so each Process handle is disposed at once.
            var processes = Process.GetProcessesByName(processName);
            if (processes.Length != 0)
            {
                anyRunning = true;
                foreach (var process in processes)
                {
                    process.Dispose();
                }
            }
        }

        if (!anyRunning)
        {
            _state = TweakState.Completed;
            Detail = Defaults.Strings.NotRunningDetail();
            return TweakOutcome.Skipped;
        }

        if (GetWaitMode() == WaitMode.VisibleWindow)
        {
            var hasVisibleWindow = false;
            // The recorded snapshot is checked first. A live query of window handle and title is
            // used only when no recorded entry had a visible window.
            if (_snapshot != null && _snapshot.Entries.Any(entry => entry.HasVisibleWindow))
            {
                hasVisibleWindow = true;
            }
            else
            {
                foreach (var processName in _processNames)
                {
                    foreach (var process in Process.GetProcessesByName(processName))
                    {
                        try
                        {
                            // Reading window properties can throw if the process has exited. Such
                            // errors are ignored and that instance counts as windowless.
                            if (process.MainWindowHandle != nint.Zero
                                && !string.IsNullOrWhiteSpace(process.MainWindowTitle))
                            {
                                hasVisibleWindow = true;
                            }
                        }
                        catch
                        {
                        }
                        finally
                        {
                            process.Dispose();
                        }
                    }
                }
            }

            if (!hasVisibleWindow)
            {
                _state = TweakState.Completed;
                Detail = Defaults.Strings.NoVisibleWindowDetail();
                return TweakOutcome.Skipped;
            }
        }

        try
        {
            _state = TweakState.Running;

            foreach (var processName in _processNames)
            {
                // Handles are disposed before the stop call, and StopProcessAsync is called only
                // for names that currently have instances.
                var running = Process.GetProcessesByName(processName);
                foreach (var process in running)
                {
                    process.Dispose();
                }

                if (running.Length != 0)
                {
                    await BackendOps.StopProcessAsync(processName);
                }
            }

            // This gives the stopped processes 150 ms before the recount. If cancelled here, the
            // exception is caught below and the action reports Failed.
            await Task.Delay(150, cancellationToken);

            var remaining = 0;
            foreach (var processName in _processNames)
            {
                var processes = Process.GetProcessesByName(processName);
                remaining += processes.Length;
                foreach (var process in processes)
                {
                    process.Dispose();
                }
            }

            // Escalation runs the close command, built from prefix, name and suffix, for every
            // name, including names whose processes already exited.
            if (remaining > 0)
            {
                foreach (var processName in _processNames)
                {
                    await BackendOps.RunCommandAsync(
                        string.Concat(Defaults.Strings.CloseCommandPrefix(), processName, Defaults.Strings.CloseCommandSuffix()),
                        6000);
                }

                await Task.Delay(150, cancellationToken);

                remaining = 0;
                foreach (var processName in _processNames)
                {
                    var processes = Process.GetProcessesByName(processName);
                    remaining += processes.Length;
                    foreach (var process in processes)
                    {
                        process.Dispose();
                    }
                }

                // For example, if two instances survive, the status text becomes the prefix, then
                // 2, then the suffix, and the action fails.
                if (remaining > 0)
                {
                    SetStatusText($"{Defaults.Strings.RemainingProcessesPrefix()}{remaining}{Defaults.Strings.RemainingProcessesSuffix()}");
                    _state = TweakState.Failed;
                    return TweakOutcome.Failed;
                }
            }

            Detail = Defaults.Strings.ClosedDetail();
            _state = TweakState.Completed;
            return TweakOutcome.Success;
        }
        catch (Exception ex)
        {
            SetStatusText(ex.Message);
            _state = TweakState.Failed;
            return TweakOutcome.Failed;
        }
    }

    /// <summary>
    /// Reports whether none of the watched programs is running any more.
    /// </summary>
    public Task<bool> AllProcessesClosedAsync(CancellationToken cancellationToken = default)
    {
        return Task.Run(AreProcessesClosed, cancellationToken);
    }

    /// <summary>
    /// Starts again each recorded program that showed a window, skipping excluded ones.
    /// </summary>
    public async Task<TweakOutcome> ReopenProgramsAsync(CancellationToken cancellationToken = default)
    {
        // With no snapshot or nothing running at capture time there is nothing to relaunch. The
        // state is still set to WindowsClosed.
        if (_snapshot == null || !_snapshot.IsRunning)
        {
            _state = TweakState.WindowsClosed;
            return TweakOutcome.Skipped;
        }

        try
        {
            _state = TweakState.ClosingWindows;

            var failed = false;
            // Only entries that had a visible window are relaunched. Each entry is one executable
            // path, because CaptureSnapshot removes duplicate paths.
            var shown = _snapshot.Entries.Where(entry => entry.HasVisibleWindow).ToList();
            foreach (var entry in shown)
            {
                if (IsExcludedEntry(entry.ProcessName, entry.ExecutablePath))
                {
                    continue;
                }

                try
                {
                    // Launches are spaced 250 ms apart, and one failed launch does not stop the
                    // rest. When cancellation is requested, the filter lets the exception reach
                    // the outer catch, which ends the loop as Failed.
                    await BackendOps.RunAsync(entry.ExecutablePath, null);
                    await Task.Delay(250, cancellationToken);
                }
                catch (Exception ex) when (!cancellationToken.IsCancellationRequested)
                {
                    SetStatusText(ex.Message);
                    failed = true;
                }
            }

            _state = failed ? TweakState.Failed : TweakState.WindowsClosed;
            return failed ? TweakOutcome.Failed : TweakOutcome.Success;
        }
        catch (Exception ex)
        {
            SetStatusText(ex.Message);
            _state = TweakState.Failed;
            return TweakOutcome.Failed;
        }
    }

    /// <summary>
    /// Both values are lowercased so the token checks behave as case-insensitive substring matches,
    /// on the name and on the full path.
    /// </summary>
    private static bool IsExcludedEntry(string processName, string executablePath)
    {
        var name = processName.ToLowerInvariant();
        var path = executablePath.ToLowerInvariant();
        return name.Contains(Defaults.Strings.ExcludedToken())
            || name.Contains(Defaults.Strings.ExcludedNameToken2())
            || name.Contains(Defaults.Strings.ExcludedNameToken3())
            || name.Contains(Defaults.Strings.ExcludedNameToken4())
            || path.Contains(Defaults.Strings.ExcludedToken())
            || path.Contains(Defaults.Strings.ExcludedPathToken());
    }

    private ActivationRecord CaptureSnapshot()
    {
        var snapshot = new ProcessSnapshot();
        var matchedCount = 0;

        foreach (var processName in _processNames)
        {
            var processes = Process.GetProcessesByName(processName);
            if (processes.Length == 0)
            {
                continue;
            }

            matchedCount += processes.Length;

            foreach (var process in processes)
            {
                try
                {
                    // MainModule can throw for protected or exiting processes. The catch below
                    // then drops that instance from the entries, but it is still counted.
                    var executablePath = process.MainModule?.FileName;
                    var hasVisibleWindow = process.MainWindowHandle != nint.Zero
                        && !string.IsNullOrWhiteSpace(process.MainWindowTitle);

                    // Entries are keyed by executable path, compared case-insensitively. The first
                    // instance of a path creates the entry, and instances without a path never
                    // create one.
                    if (!string.IsNullOrEmpty(executablePath)
                        && !snapshot.Entries.Any(entry =>
                            string.Equals(entry.ExecutablePath, executablePath, StringComparison.OrdinalIgnoreCase)))
                    {
                        snapshot.Entries.Add(new ProcessEntry
                        {
                            ProcessName = processName,
                            ExecutablePath = executablePath,
                            HasVisibleWindow = hasVisibleWindow,
                            WindowTitle = hasVisibleWindow ? process.MainWindowTitle : Defaults.Strings.BlankText()
                        });
                    }
                    else if (hasVisibleWindow && snapshot.Entries.Any(entry =>
                        string.Equals(entry.ExecutablePath, executablePath, StringComparison.OrdinalIgnoreCase)))
                    {
                        // A later instance of an already recorded path that has a window upgrades
                        // the existing entry. For example, with three instances of one executable
                        // where only the second shows a window, there is one entry, marked
                        // visible, with the second instance's title.
                        var shown = snapshot.Entries.First(entry =>
                            string.Equals(entry.ExecutablePath, executablePath, StringComparison.OrdinalIgnoreCase));
                        shown.HasVisibleWindow = true;
                        shown.WindowTitle = process.MainWindowTitle;
                    }
                }
                catch
                {
                    // Access denied or the process exited before its module could be inspected.
                }
                finally
                {
                    process.Dispose();
                }
            }
        }

        // matchedCount includes instances that were skipped by the catch or had no path, so
        // IsRunning can be true while Entries is empty.
        snapshot.ProcessCount = matchedCount;
        snapshot.IsRunning = matchedCount > 0;
        _snapshot = snapshot;

        var record = new ActivationRecord();
        record.IsActive = snapshot.IsRunning;
        record.Value = snapshot;
        // The same snapshot is kept both as an object and as a JSON string, and Key ties the
        // record to this action's id.
        record.Snapshot = JsonSerializer.Serialize(snapshot);
        record.CheckedAt = DateTimeOffset.UtcNow;
        record.Key = GetActionId();
        Result = record;
        return Result;
    }

    /// <summary>
    /// When CloseAsync skipped because no window was visible, the processes are treated as closed
    /// even though they may still be running.
    /// </summary>
    private bool AreProcessesClosed()
    {
        if (GetWaitMode() == WaitMode.VisibleWindow
            && Detail is string detail
            && detail == Defaults.Strings.NoVisibleWindowDetail())
        {
            return true;
        }

        foreach (var processName in _processNames)
        {
            var running = Process.GetProcessesByName(processName);
            foreach (var process in running)
            {
                process.Dispose();
            }

            if (running.Length != 0)
            {
                return false;
            }
        }

        return true;
    }
}
