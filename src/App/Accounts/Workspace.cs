using System.Collections.Generic;

namespace App.Accounts;

/// <summary>
/// Latencies and lock state start at zero or false; the name default comes from hv(), unlike
/// the other string fields.
/// </summary>
public sealed class Workspace
{
    public List<UserAccount> Adapters
    {
        get
        {
            return this.adapters;
        }
        // Stores the caller's list reference, so the caller and the workspace share one list.
        set
        {
            this.adapters = value;
        }
    }

    public string Name
    {
        get
        {
            return this.name;
        }
        set
        {
            this.name = value;
        }
    }

    public long LatencyMs
    {
        get
        {
            return this.latencyMs;
        }
        set
        {
            this.latencyMs = value;
        }
    }

    public bool IsLocked
    {
        get
        {
            return this.isLocked;
        }
        set
        {
            this.isLocked = value;
        }
    }

    public string FastestName
    {
        get
        {
            return this.fastestName;
        }
        set
        {
            this.fastestName = value;
        }
    }

    /// <summary>
    /// Setting other properties leaves FastestLatencyMs unchanged; only this setter changes it.
    /// </summary>
    public long FastestLatencyMs
    {
        get
        {
            return this.fastestLatencyMs;
        }
        set
        {
            this.fastestLatencyMs = value;
        }
    }

    private List<UserAccount> adapters = new List<UserAccount>();

    private string name = Defaults.Strings.hv();

    private long latencyMs;

    private bool isLocked;

    private string fastestName = Defaults.Strings.Bq();

    private long fastestLatencyMs;
}
