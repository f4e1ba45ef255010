using System.Collections.Generic;

namespace App.Accounts;

/// <summary>
/// Size, lock state and revision start at zero or false; the name default comes from hv(), unlike
/// the other string fields.
/// </summary>
public sealed class Workspace
{
    public List<UserAccount> Accounts
    {
        get
        {
            return this.accounts;
        }
        // Stores the caller's list reference, so the caller and the workspace share one list.
        set
        {
            this.accounts = value;
        }
    }

    public string Name
    {
        get
        {
            return this.name;
        }
        set
        {
            this.name = value;
        }
    }

    public long SizeBytes
    {
        get
        {
            return this.sizeBytes;
        }
        set
        {
            this.sizeBytes = value;
        }
    }

    public bool IsLocked
    {
        get
        {
            return this.isLocked;
        }
        set
        {
            this.isLocked = value;
        }
    }

    public string Description
    {
        get
        {
            return this.description;
        }
        set
        {
            this.description = value;
        }
    }

    /// <summary>
    /// Setting other properties leaves Revision unchanged; only this setter changes it.
    /// </summary>
    public long Revision
    {
        get
        {
            return this.revision;
        }
        set
        {
            this.revision = value;
        }
    }

    private List<UserAccount> accounts = new List<UserAccount>();

    private string name = Defaults.Strings.hv();

    private long sizeBytes;

    private bool isLocked;

    private string description = Defaults.Strings.Bq();

    private long revision;
}
