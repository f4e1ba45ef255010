namespace App.Accounts;

/// <summary>
/// Mutable settings holder; the string properties start from Defaults.Strings.Bq() and Tags starts
/// as an empty array, so they stay non-null until null is assigned.
/// </summary>
public sealed class ClientConfig
{
    public string Name { get; set; } = Defaults.Strings.Bq();

    public string Host { get; set; } = Defaults.Strings.Bq();

    public string Token { get; set; } = Defaults.Strings.Bq();

    public AppCategory Endpoint { get; set; }

    public WaitMode Retry { get; set; }

    public System.Collections.Generic.IReadOnlyList<string> Tags { get; set; } = System.Array.Empty<string>();

    /// <summary>
    /// Port stays zero and UseTls stays false until set.
    /// </summary>
    public int Port { get; set; }

    public bool UseTls { get; set; }
}
