/*
 * Holds a settable active flag, a value format and an untyped payload.
 */
namespace App.Accounts;

public sealed class StateHolder
{
    public bool IsActive { get; set; }

    public ValueFormat Format { get; set; }

    public object Payload { get; set; }
}
