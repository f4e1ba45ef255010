namespace App.Accounts;

/// <summary>
/// The type of the actions' Details, Settings, Source and Report properties, which no action
/// sets.
/// </summary>
public sealed class ExclusionEntry
{
}
