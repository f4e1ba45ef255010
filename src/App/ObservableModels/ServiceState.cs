namespace App.ObservableModels;

/// <summary>
/// Where gaming mode stands.
/// </summary>
public enum ServiceState
{
    Idle,
    Starting,
    Active,
    Stopping
}
