using System;
using System.Security.Principal;

namespace App.Accounts
{
    /// <summary>
    /// Immutable once built, because every property is init-only.
    /// </summary>
    public sealed class SnapshotRecord
    {
        public DateTimeOffset CreatedAt { get; init; }
        public string Label { get; init; } = Defaults.Strings.Bq();
        public bool IsReady { get; init; }
        public bool IsRetained { get; init; }
        public bool IsArchived { get; init; }
        public AccessMode Source { get; init; }
    }
}
