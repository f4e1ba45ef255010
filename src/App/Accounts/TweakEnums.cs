namespace App.Accounts;

public enum TweakState
{
    NotApplied,
    Applying,
    Applied,
    Reverting,
    Failed,
    Unsupported,
    Blocked,
    Running,
    Completed,
    ClosingWindows,
    WindowsClosed
}

public enum TweakOutcome
{
    Success,
    NoChange,
    Failed,
    Skipped,
    Denied
}

public enum TweakCategory
{
    General,
    Network
}

public enum AccessMode
{
    Standard,
    Service,
    Registry,
    Network
}

public enum WaitMode
{
    Default,
    VisibleWindow
}

public enum ValueFormat
{
    DWord,
    String
}

public enum AppCategory
{
}
