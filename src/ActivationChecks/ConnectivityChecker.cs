/*
 * Reads the DNS addresses of active Ethernet and wireless adapters and matches them against four
 * fixed server pairs. It then pings those pairs and may write the fastest pair to each captured
 * adapter through shell commands, with a revert path that replays each adapter's recorded servers.
 * BuildSnapshot fills the private summary workspace and the Snapshot record. MeasureLatencyAsync
 * and RevertAsync both work from that workspace, and MeasureLatencyAsync captures it first when
 * Snapshot is null. Progress goes to the state field, errors to statusLabel and a text result to
 * Payload.
 */
using System.Net.NetworkInformation;
using System.Text.Json;
using App.Accounts;

namespace ActivationChecks;

public sealed class ConnectivityChecker : ActionBase
{
    /// <summary>
    /// Each entry holds a name, a primary and a secondary server, and BuildSnapshot compares the
    /// same Defaults values against adapter addresses. MeasureLatencyAsync's copy of this list
    /// shares these objects, so the LatencyMs it writes stays on them between calls.
    /// </summary>
    private static readonly List<ConnectionSettings> Targets = new()
    {
        CreateTarget(Defaults.Strings.hw(), Defaults.Strings.aha(), Defaults.Strings.ahB()),
        CreateTarget(Defaults.Strings.ahb(), Defaults.Strings.ahC(), Defaults.Strings.ahc()),
        CreateTarget(Defaults.Strings.ahD(), Defaults.Strings.ahd(), Defaults.Strings.ahE()),
        CreateTarget(Defaults.Strings.ahe(), Defaults.Strings.ahF(), Defaults.Strings.ahf())
    };

    private TweakState state;
    /// <summary>
    /// Set only by BuildSnapshot; while it is null, RevertAsync returns NoChange.
    /// </summary>
    private Workspace? summary;

    public string GetAgentName() => Defaults.Strings.VB();
    public string GetTargetHost() => Defaults.Strings.vA();
    public string GetFallbackHost() => Defaults.Strings.ahA();

    public ActivationRecord? Snapshot { get; private set; }
    private string statusLabel = Defaults.Strings.Bq();
    public Workspace? Summary => summary;

    public AccessMode GetKind() => AccessMode.Network;
    public TweakCategory GetCategory() => TweakCategory.Network;
    public TweakState GetStatus() => state;
    public object? Payload { get; private set; }
    public string GetStatusLabel() => statusLabel;
    public ExclusionEntry? Settings { get; private set; }

    /// <summary>
    /// BuildSnapshot never checks the token, so cancelling only has an effect before Task.Run
    /// starts the work.
    /// </summary>
    public Task<ActivationRecord> CaptureSnapshotAsync(CancellationToken cancellationToken = default) => Task.Run(BuildSnapshot, cancellationToken);

    private void SetStatusLabel(string label) => statusLabel = label;

    private static ConnectionSettings CreateTarget(string name, string primary, string secondary)
    {
        var target = new ConnectionSettings();
        target.Name = name;
        target.PrimaryServer = primary;
        target.SecondaryServer = secondary;
        return target;
    }

    /// <summary>
    /// Pings only each target's primary server, averages the replies, picks the fastest target,
    /// then either keeps the current setup or writes that target's pair to every captured adapter.
    /// </summary>
    public async Task<TweakOutcome> MeasureLatencyAsync(CancellationToken cancellationToken = default)
    {
        if (Snapshot is null)
        {
            await CaptureSnapshotAsync(cancellationToken);
        }

        try
        {
            state = TweakState.Applying;
            var targets = new List<ConnectionSettings>(Targets);
            using var ping = new Ping();

            foreach (var target in targets)
            {
                var total = 0L;
                var replies = 0;
                // Two tries per target with a 400 argument each. A cancelled token ends the tries
                // but not the outer loop, so every remaining target gets 9999 without being
                // pinged.
                for (var attempt = 0; attempt < 2; attempt++)
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        break;
                    }

                    // A thrown ping is ignored and counts like a failed reply.
                    try
                    {
                        var reply = ping.Send(target.PrimaryServer, 400);
                        if (reply.Status == IPStatus.Success)
                        {
                            total += reply.RoundtripTime;
                            replies++;
                        }
                    }
                    catch
                    {
                    }
                }

                // Integer average of the successful tries: replies of 30 and 50 give 80 / 2 = 40;
                // one reply of 30 gives 30; no reply gives 9999.
                target.LatencyMs = replies > 0 ? total / replies : 9999;
            }

            // After the stable sort the first entry under 9000 is the lowest answered latency. If
            // nothing answered, every entry is 9999 and the first entry of Targets is used.
            var best = targets.OrderBy(candidate => candidate.LatencyMs).FirstOrDefault(candidate => candidate.LatencyMs < 9000) ?? targets[0];
            // Baseline from the snapshot: with a snapshot latency of 25 and a best of 40, isFaster
            // is false. A null summary or a latency of 0 counts as 9999.
            var current = summary?.LatencyMs > 0 ? summary.LatencyMs : 9999L;
            var isFaster = best.LatencyMs < current;

            if (summary is not null)
            {
                summary.FastestName = best.Name;
                summary.FastestLatencyMs = best.LatencyMs;
            }

            // When the adapters already use a known pair, or nothing beats the baseline, the
            // workspace stays or becomes locked, adapters are left unchanged, and only the aiJ
            // command runs. Once IsLocked is true it stays true for this summary, so later calls
            // take this branch too.
            if (summary is not null && (summary.IsLocked || isFaster is false))
            {
                summary.IsLocked = true;
                await BackendOps.RunCommandAsync(Defaults.Strings.aiJ(), 6000);
                Payload = summary.Name + Defaults.Strings.aij();
                state = TweakState.Applied;
                return TweakOutcome.Success;
            }

            // Reached when summary is null or when the best target is faster and nothing is
            // locked. Each adapter gets one command built with the primary server, then one built
            // with the secondary.
            if (summary?.Adapters is not null)
            {
                foreach (var adapter in summary.Adapters)
                {
                    var primaryCommand = $"{Defaults.Strings.aiK()}{adapter.Name}{Defaults.Strings.aik()}{best.PrimaryServer}{Defaults.Strings.aiL()}";
                    var secondaryCommand = $"{Defaults.Strings.ail()}{adapter.Name}{Defaults.Strings.aeg()}{best.SecondaryServer}{Defaults.Strings.aiM()}";
                    await BackendOps.RunCommandAsync(primaryCommand, 6000);
                    await BackendOps.RunCommandAsync(secondaryCommand, 6000);
                }
            }

            await BackendOps.RunCommandAsync(Defaults.Strings.aiJ(), 6000);

            Payload = $"{best.Name}{Defaults.Strings.IR()}{best.LatencyMs}{Defaults.Strings.aim()}";
            state = TweakState.Applied;
            return TweakOutcome.Success;
        }
        catch (Exception ex)
        {
            // Pings cannot land here because their errors are swallowed, so this mainly catches
            // failures from BackendOps.
            SetStatusLabel(ex.Message);
            state = TweakState.Failed;
            return TweakOutcome.Failed;
        }
    }

    /// <summary>
    /// Completes with true without performing any check.
    /// </summary>
    public Task<bool> ConfirmConnectionAsync(CancellationToken cancellationToken = default) => Task.FromResult(true);

    /// <summary>
    /// Writes back the servers recorded in summary for each adapter, then runs the same aiJ command
    /// as MeasureLatencyAsync.
    /// </summary>
    public async Task<TweakOutcome> RevertAsync(CancellationToken cancellationToken = default)
    {
        // Without a snapshot or with no captured adapters, state is set to NotApplied and nothing
        // runs.
        if (summary is null || summary.Adapters.Count == 0)
        {
            state = TweakState.NotApplied;
            return TweakOutcome.NoChange;
        }

        try
        {
            state = TweakState.Reverting;
            foreach (var adapter in summary.Adapters)
            {
                // Adapters recorded as DHCP get a single command ending in aiN, and their recorded
                // server list is not replayed.
                if (adapter.IsDhcp)
                {
                    await BackendOps.RunCommandAsync(string.Concat(Defaults.Strings.aiK(), adapter.Name, Defaults.Strings.aiN()), 6000);
                    continue;
                }

                // A static adapter with no recorded servers is left as it is.
                if (adapter.DnsServers.Count == 0)
                {
                    continue;
                }

                var first = adapter.DnsServers[0];
                await BackendOps.RunCommandAsync(string.Concat(Defaults.Strings.aiK(), adapter.Name, Defaults.Strings.aik(), first), 6000);
                for (var index = 1; index < adapter.DnsServers.Count; index++)
                {
                    // Recorded servers after the first are passed with a 1-based position: index 1
                    // becomes position 2, index 2 becomes 3.
                    var position = index + 1;
                    await BackendOps.RunCommandAsync($"{Defaults.Strings.ail()}{adapter.Name}{Defaults.Strings.aeg()}{adapter.DnsServers[index]}{Defaults.Strings.ain()}{position}", 6000);
                }
            }

            await BackendOps.RunCommandAsync(Defaults.Strings.aiJ(), 6000);
            state = TweakState.NotApplied;
            return TweakOutcome.Success;
        }
        catch (Exception ex)
        {
            SetStatusLabel(ex.Message);
            state = TweakState.Failed;
            return TweakOutcome.Failed;
        }
    }

    /// <summary>
    /// Fills a workspace from live adapters, names and locks it by matching known pairs, and
    /// measures a baseline latency. It then publishes the result even when an exception cut the
    /// work short.
    /// </summary>
    private ActivationRecord BuildSnapshot()
    {
        var workspace = new Workspace();
        try
        {
            // Only adapters that are Up and are Ethernet or Wireless80211 are captured; every
            // other interface is ignored.
            var interfaces = NetworkInterface.GetAllNetworkInterfaces()
                .Where(nic => nic.OperationalStatus == OperationalStatus.Up
                              && nic.NetworkInterfaceType is NetworkInterfaceType.Ethernet or NetworkInterfaceType.Wireless80211)
                .ToList();

            var servers = new List<string>();
            foreach (var nic in interfaces)
            {
                var properties = nic.GetIPProperties();
                var dnsServers = properties.DnsAddresses.Select(address => address.ToString()).ToList();
                // An adapter without IPv4 properties is treated as DHCP, which sends it down the
                // DHCP branch in RevertAsync.
                var isDhcp = properties.GetIPv4Properties()?.IsDhcpEnabled ?? true;
                servers.AddRange(dnsServers);

                var adapter = new UserAccount();
                adapter.Name = nic.Name;
                adapter.IsDhcp = isDhcp;
                adapter.DnsServers = dnsServers;
                workspace.Adapters.Add(adapter);
            }

            // Checked in order, so the first match wins, and an address on any adapter counts. For
            // the third and fourth pair only the primary address is compared.
            if (servers.Any(server => server == Defaults.Strings.aha() || server == Defaults.Strings.ahB()))
            {
                workspace.Name = Defaults.Strings.ahG();
                workspace.IsLocked = true;
            }
            else if (servers.Any(server => server == Defaults.Strings.ahC() || server == Defaults.Strings.ahc()))
            {
                workspace.Name = Defaults.Strings.ahb();
                workspace.IsLocked = true;
            }
            else if (servers.Any(server => server == Defaults.Strings.ahd()))
            {
                workspace.Name = Defaults.Strings.ahD();
                workspace.IsLocked = true;
            }
            else if (servers.Any(server => server == Defaults.Strings.ahF()))
            {
                workspace.Name = Defaults.Strings.ahe();
                workspace.IsLocked = true;
            }
            else
            {
                workspace.Name = Defaults.Strings.hv();
                workspace.IsLocked = false;
            }

            long latency = 0;
            // Probes are the recorded servers minus blanks and any containing sD. The first pair's
            // primary stands in when none remain, and the second pair's primary is always appended
            // last.
            var probes = servers.Where(server => !string.IsNullOrWhiteSpace(server) && !server.Contains(Defaults.Strings.sD())).ToList();
            if (probes.Count == 0)
            {
                probes.Add(Defaults.Strings.aha());
            }

            probes.Add(Defaults.Strings.ahC());

            try
            {
                using var ping = new Ping();
                foreach (var host in probes)
                {
                    try
                    {
                        // The first probe with a successful reply and a round trip above zero sets
                        // the latency and stops the loop.
                        var reply = ping.Send(host, 400);
                        if (reply.Status == IPStatus.Success && reply.RoundtripTime > 0)
                        {
                            latency = reply.RoundtripTime;
                            break;
                        }
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }

            // If no probe succeeded, the baseline becomes 39, so a best target of 40 would not
            // count as faster.
            workspace.LatencyMs = latency > 0 ? latency : 39L;
        }
        catch
        {
        }

        // Assigned outside the try, so a partial workspace is still published. IsActive is true
        // when at least one adapter was captured.
        summary = workspace;
        var record = new ActivationRecord();
        record.IsActive = workspace.Adapters.Count > 0;
        record.Value = workspace;
        record.Snapshot = JsonSerializer.Serialize(workspace);
        record.CheckedAt = DateTimeOffset.UtcNow;
        record.Key = GetAgentName();
        Snapshot = record;
        return record;
    }
}
