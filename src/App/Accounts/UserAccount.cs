using System.Collections.Generic;

namespace App.Accounts;

/// <summary>
/// A new account starts active with an empty tag list.
/// </summary>
public sealed class UserAccount
{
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

    public bool IsActive
    {
        get
        {
            return this.isActive;
        }
        set
        {
            this.isActive = value;
        }
    }

    public List<string> Tags
    {
        get
        {
            return this.tags;
        }
        // Stores the given list reference itself, so later edits to that list show up in this
        // account's tags.
        set
        {
            this.tags = value;
        }
    }

    private string name = Defaults.Strings.Bq();

    private bool isActive = true;

    private List<string> tags = new List<string>();
}
