namespace App.Accounts;

/// <summary>
/// What an action read before it changed anything: whether its target was there, the value seen,
/// its JSON form, when it was read and which action read it.
/// </summary>
public sealed class ActivationRecord
{
    public bool IsActive { get; set; }

    public object Value { get; set; }

    public string Snapshot { get; set; }

    public DateTimeOffset CheckedAt { get; set; }

    public string Key { get; set; }
}
