namespace ActivationChecks;

public static class ProcessFilter
{
    private static readonly HashSet<string> CriticalProcesses = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
    {
        "System", "Idle", "smss", "csrss", "wininit", "winlogon", "services", "lsass", "svchost", "dwm", "explorer"
    };

    /// <summary>
    /// A name may be closed when it is a bare process name (no path, quote or wildcard) and not
    /// one of the processes Windows itself needs.
    /// </summary>
    public static bool IsEligibleProcessName(string name)
    {
        return !string.IsNullOrWhiteSpace(name)
            && name.IndexOfAny(new[] { '\\', '/', '"', '*', '?' }) < 0
            && !CriticalProcesses.Contains(name);
    }
}
