namespace App.Accounts;

/// <summary>
/// Marks the actions gaming mode can run. Each action keeps its own method names, so nothing is
/// called through this type.
/// </summary>
public interface ActionBase
{
}
