using App.ObservableModels;
using Xunit;

namespace Bririmex.Tests;

/// <summary>
/// The update check against the stand-in. ShellPage opening its InfoBar from the result needs
/// WinUI and runs only on Windows.
/// </summary>
public class UpdateTests
{
    [Fact]
    public async Task Update_check_compares_the_running_version_with_the_latest()
    {
        TestSupport.UseServer();
        var older = await new UpdateService().CheckForUpdateAsync();
        Assert.True(older.HasUpdate);
        Assert.Equal(TestSupport.LatestVersion, older.LatestVersion);
        Assert.Equal(TestSupport.ServerAddress + "download/" + TestSupport.LatestVersion, older.DownloadUrl);

        var running = typeof(UpdateService).Assembly.GetName().Version.ToString(3);
        var address = TestSupport.FreeAddress();
        using var latest = ServerStandIn.Program.Start(address, running);
        Environment.SetEnvironmentVariable(AccountService.ServerAddressVariable, address);
        var current = await new UpdateService().CheckForUpdateAsync();
        Assert.False(current.HasUpdate);
        Assert.Equal(running, current.LatestVersion);

        latest.Close();
        Assert.Null(await new UpdateService().CheckForUpdateAsync());
    }
}
