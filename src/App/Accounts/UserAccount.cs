using System.Collections.Generic;

namespace App.Accounts;

/// <summary>
/// A new account starts as DHCP with an empty server list.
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

    public bool IsDhcp
    {
        get
        {
            return this.isDhcp;
        }
        set
        {
            this.isDhcp = value;
        }
    }

    public List<string> DnsServers
    {
        get
        {
            return this.dnsServers;
        }
        // Stores the given list reference itself, so later edits to that list show up in this
        // account's servers.
        set
        {
            this.dnsServers = value;
        }
    }

    private string name = Defaults.Strings.Bq();

    private bool isDhcp = true;

    private List<string> dnsServers = new List<string>();
}
