namespace App.Accounts;

/// <summary>
/// Plain holder whose setters store values as given, with no check on address format, credentials
/// or timeout range.
/// </summary>
public sealed class ConnectionSettings
{
    public string Address
    {
        get
        {
            return this.address;
        }
        set
        {
            this.address = value;
        }
    }

    public string UserName
    {
        get
        {
            return this.userName;
        }
        set
        {
            this.userName = value;
        }
    }

    public string Password
    {
        get
        {
            return this.password;
        }
        set
        {
            this.password = value;
        }
    }

    public long TimeoutMs
    {
        get
        {
            return this.timeoutMs;
        }
        set
        {
            this.timeoutMs = value;
        }
    }

    private string address = Defaults.Strings.Bq();

    private string userName = Defaults.Strings.Bq();

    private string password = Defaults.Strings.Bq();

    /// <summary>
    /// The default is 9999 milliseconds, just under ten seconds.
    /// </summary>
    private long timeoutMs = 9999L;
}
