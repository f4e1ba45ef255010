using ActivationChecks;
using App.Accounts;
using Connectivity;
using Xunit;

namespace Bririmex.Tests;

/// <summary>
/// The actions gaming mode runs. Here (not Windows) the registry, sc.exe and cmd.exe are missing:
/// those paths end on the actions' own failure branches, which is what these tests follow.
/// </summary>
public class ActionTests
{
    [Fact]
    public async Task ProcessCloseAction_closes_a_running_program()
    {
        var (name, process) = TestSupport.StartUniqueProgram();
        var action = new ProcessCloseAction(name, "Test program", "Closed by the test");

        Assert.Equal(TweakOutcome.Success, await action.CloseAsync());
        Assert.True(process.WaitForExit(5000));
        Assert.True(await action.AllProcessesClosedAsync());
        Assert.Equal(TweakState.Completed, action.GetState());
        Assert.True(action.Result.IsActive);
    }

    [Fact]
    public async Task ProcessCloseAction_skips_what_is_not_running_and_denies_critical_names()
    {
        var absent = new ProcessCloseAction("brx" + Guid.NewGuid().ToString("N")[..8], "Absent", "Not running");
        Assert.Equal(TweakOutcome.Skipped, await absent.CloseAsync());
        Assert.Equal(TweakState.Completed, absent.GetState());

        foreach (var name in new[] { "explorer", "LSASS", "a/b", "a\\b", "a\"b", "a*", " " })
        {
            var denied = new ProcessCloseAction(new[] { name }, "Critical", "Never closed");
            Assert.Equal(TweakOutcome.Denied, await denied.CloseAsync());
            Assert.Equal(TweakState.Blocked, denied.GetState());
        }
    }

    [Fact]
    public async Task ProcessCloseAction_restores_nothing_when_nothing_was_running()
    {
        var action = new ProcessCloseAction("brx" + Guid.NewGuid().ToString("N")[..8], "Absent", "Not running");
        await action.CaptureSnapshotAsync();

        Assert.Equal(TweakOutcome.Skipped, await action.ReopenProgramsAsync());
        Assert.Equal(TweakState.WindowsClosed, action.GetState());
    }

    [Fact]
    public async Task ProcessActivator_leaves_a_service_it_cannot_query()
    {
        // sc.exe does not exist here, so the service probe reports the service as missing.
        var activator = new ProcessActivator("SysMain", "Superfetch", "Paused while playing");

        Assert.Equal(TweakOutcome.NoChange, await activator.ActivateAsync());
        Assert.Equal(TweakState.Applied, activator.State);
        Assert.Null(activator.ResultValue);
        Assert.False(activator.LastRecord.IsActive);
        Assert.True(await activator.CheckAsync());
        Assert.Equal(TweakOutcome.NoChange, await activator.RevertAsync());
        Assert.Equal(TweakState.NotApplied, activator.State);
    }

    [Fact]
    public async Task RegistryActivator_fails_with_the_registry_error()
    {
        // On Windows the same calls read the value, then write it through BackendOps. Here the
        // registry has no hives, so the write throws and ActivateAsync reports that message.
        var activator = new RegistryActivator("game_dvr", "Game DVR", "Off", false, @"System\GameConfigStore", "GameDVR_Enabled", 0);

        Assert.Equal(TweakOutcome.Failed, await activator.ActivateAsync());
        Assert.Equal(TweakState.Failed, activator.State);
        var expected = await Assert.ThrowsAnyAsync<Exception>(() => BackendOps.SetDwordAsync(Microsoft.Win32.Registry.CurrentUser, @"System\GameConfigStore", "GameDVR_Enabled", 0));
        Assert.Equal(expected.Message, activator.StatusMessage);
        Assert.False(activator.LastRecord.IsActive);
    }

    [Fact]
    public async Task ConnectivityChecker_keeps_the_setup_when_no_target_answers()
    {
        var checker = new ConnectivityChecker();

        Assert.Equal(TweakOutcome.Success, await checker.MeasureLatencyAsync());
        Assert.Equal(TweakState.Applied, checker.GetStatus());
        Assert.Equal(Defaults.Strings.hv() + Defaults.Strings.aij(), checker.Payload);
        Assert.True(checker.Summary.IsLocked);
        Assert.Equal(Defaults.Strings.hw(), checker.Summary.FastestName);
        Assert.Equal(9999L, checker.Summary.FastestLatencyMs);
        Assert.Equal(Defaults.Strings.VB(), checker.Snapshot.Key);
    }

    [Fact]
    public async Task ConnectivityChecker_reports_no_change_with_nothing_recorded()
    {
        var checker = new ConnectivityChecker();

        Assert.Equal(TweakOutcome.NoChange, await checker.RevertAsync());
        Assert.Equal(TweakState.NotApplied, checker.GetStatus());
    }

    [Fact]
    public async Task ProcessProbe_fails_when_its_program_cannot_start()
    {
        var probe = new Connectivity.ProcessProbe();

        Assert.Equal(TweakOutcome.Failed, await probe.ProbeAsync());
        Assert.Equal(TweakState.Failed, probe.GetProbeState());
        Assert.NotEqual(Defaults.Strings.DefaultOutput(), probe.GetOutput());
        Assert.Null(probe.Tag);

        var record = await probe.CreateResultAsync();
        Assert.True(record.IsActive);
        Assert.Equal(true, record.Value);
        Assert.Equal(probe.GetDisplayName(), record.Key);
        Assert.Same(record, probe.Result);

        Assert.Equal(TweakOutcome.Success, await probe.ProbeFallbackAsync());
        Assert.Equal(TweakState.Unsupported, probe.GetProbeState());
    }

    [Fact]
    public async Task WirelessProbe_reports_the_adapter_check()
    {
        var probe = new WirelessProbe();
        var hasWireless = WirelessProbe.HasWirelessInterface();

        Assert.Equal(TweakOutcome.Success, await probe.ProbeAsync());
        Assert.Equal(TweakState.Applied, probe.GetProbeState());
        Assert.Equal(hasWireless, probe.Tag);

        var record = await probe.CreateResultAsync();
        Assert.Equal(hasWireless, record.Value);
        Assert.Equal(probe.GetDisplayName(), record.Key);

        Assert.Equal(TweakOutcome.Success, await probe.ProbeFallbackAsync());
        Assert.Equal(TweakState.Unsupported, probe.GetProbeState());
    }
}
