namespace ActivationChecks;

/// <summary>
/// The watched programs ProcessCloseAction found running, one entry per executable.
/// </summary>
public sealed class ProcessSnapshot
{
    public List<ProcessEntry> Entries { get; set; } = new List<ProcessEntry>();

    public int ProcessCount { get; set; }

    public bool IsRunning { get; set; }
}

public sealed class ProcessEntry
{
    public string ProcessName { get; set; }

    public string ExecutablePath { get; set; }

    public bool HasVisibleWindow { get; set; }

    public string WindowTitle { get; set; }
}
