namespace ActivationChecks;

/// <summary>
/// A Windows service as ProcessActivator last queried it.
/// </summary>
public sealed class ProcessProbe
{
    public bool Exists { get; set; }

    public bool Running { get; set; }
}
