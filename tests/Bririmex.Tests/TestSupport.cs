using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using App.ObservableModels;
using Xunit;

// The tests share process-wide state (environment variables, the stand-in server, static caches).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Bririmex.Tests;

internal static class TestSupport
{
    /// <summary>
    /// The version the stand-in server reports as the latest.
    /// </summary>
    public const string LatestVersion = "2.0.0";

    private static readonly Lazy<string> Server = new Lazy<string>(() =>
    {
        var address = FreeAddress();
        ServerStandIn.Program.Start(address, LatestVersion);
        return address;
    });

    public static string ServerAddress => Server.Value;

    /// <summary>
    /// Starts the stand-in server (once) and points the program's setting at it.
    /// </summary>
    public static void UseServer()
    {
        Environment.SetEnvironmentVariable(AccountService.ServerAddressVariable, Server.Value);
    }

    public static string FreeAddress()
    {
        var port = new TcpListener(IPAddress.Loopback, 0);
        port.Start();
        var address = $"http://127.0.0.1:{((IPEndPoint)port.LocalEndpoint).Port}/";
        port.Stop();
        return address;
    }

    /// <summary>
    /// A fresh folder under the system temp folder.
    /// </summary>
    [System.Runtime.CompilerServices.ModuleInitializer]
    internal static void UseTestDataFolder()
    {
        // LocalApplicationData follows XDG_DATA_HOME here, so saved choices land in a test folder.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", NewFolder());

        // Every WinRT call (ApplicationData.Current in LocalizationManager) makes CsWinRT build a
        // module object whose constructor fails here for want of the Windows COM DLL; its
        // finalizer then calls that DLL on a later GC and ends the test host. Handing CsWinRT a
        // module up front, never finalized, keeps it from building them. WinRT calls still throw.
        var moduleType = typeof(WinRT.IObjectReference).Assembly.GetType("WinRT.WinRTModule");
        var module = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(moduleType);
        GC.SuppressFinalize(module);
        moduleType.GetField("_instance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, module);
    }

    public static string NewFolder()
    {
        var path = Path.Combine(Path.GetTempPath(), "bririmex-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(path);
        return path;
    }

    /// <summary>
    /// Starts a copy of sleep under a name no other process has, and returns that name.
    /// </summary>
    public static (string Name, Process Process) StartUniqueProgram()
    {
        var name = "brx" + Guid.NewGuid().ToString("N")[..8];
        var path = Path.Combine(NewFolder(), name);
        File.Copy("/bin/sleep", path);
        return (name, Process.Start(path, "60"));
    }
}
