using System.Diagnostics;
using Xunit;

// The tests share process-wide state (environment variables, the stand-in server, static caches).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Bririmex.Tests;

internal static class TestSupport
{
    /// <summary>
    /// A fresh folder under the system temp folder.
    /// </summary>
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
