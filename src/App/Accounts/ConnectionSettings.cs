/*
 * Holds one named connection's primary and secondary server strings and a latency in milliseconds
 * as mutable properties backed by private fields; nothing here reads or combines them.
 */
namespace App.Accounts;

/// <summary>
/// Plain holder whose setters store values as given, with no check on server address format or
/// latency range.
/// </summary>
public sealed class ConnectionSettings
{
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

    public string PrimaryServer
    {
        get
        {
            return this.primaryServer;
        }
        set
        {
            this.primaryServer = value;
        }
    }

    public string SecondaryServer
    {
        get
        {
            return this.secondaryServer;
        }
        set
        {
            this.secondaryServer = value;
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

    /// <summary>
    /// Each string field is initialized by its own call to Defaults.Strings.Bq() when the instance
    /// is constructed.
    /// </summary>
    private string name = Defaults.Strings.Bq();

    private string primaryServer = Defaults.Strings.Bq();

    private string secondaryServer = Defaults.Strings.Bq();

    /// <summary>
    /// A new instance reports 9999 from LatencyMs until the setter is called.
    /// </summary>
    private long latencyMs = 9999L;
}
