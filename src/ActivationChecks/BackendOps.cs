using System.Diagnostics;
using Microsoft.Win32;

namespace ActivationChecks;

/// <summary>
/// The system changes the actions make: commands, registry values, services and processes.
/// </summary>
public static class BackendOps
{
    /// <summary>
    /// Runs <c>cmd.exe /c command</c> hidden. True only when it exits with code 0 within
    /// timeoutMs; false when it cannot start or takes longer.
    /// </summary>
    public static Task<bool> RunCommandAsync(string command, int timeoutMs)
    {
        return RunHiddenAsync("cmd.exe", "/c " + command, timeoutMs);
    }

    public static Task<bool> SetDwordAsync(RegistryKey hive, string path, string name, int value)
    {
        return Task.Run(() => WriteValue(hive, path, name, value, RegistryValueKind.DWord));
    }

    public static Task<bool> SetStringAsync(RegistryKey hive, string path, string name, string value)
    {
        return Task.Run(() => WriteValue(hive, path, name, value, RegistryValueKind.String));
    }

    public static Task DeleteValueAsync(RegistryKey hive, string path, string name)
    {
        return Task.Run(() =>
        {
            using var key = hive.OpenSubKey(path, true);
            key?.DeleteValue(name, false);
        });
    }

    public static Task<bool> StopServiceAsync(string name)
    {
        return RunHiddenAsync("sc.exe", $"stop \"{name}\"", 15000);
    }

    public static Task<bool> StartServiceAsync(string name)
    {
        return RunHiddenAsync("sc.exe", $"start \"{name}\"", 15000);
    }

    /// <summary>
    /// Ends every process of that name. A process that cannot be ended is left as it is.
    /// </summary>
    public static Task StopProcessAsync(string name)
    {
        return Task.Run(() =>
        {
            foreach (var process in Process.GetProcessesByName(name))
            {
                try
                {
                    process.Kill();
                    process.WaitForExit(2000);
                }
                catch
                {
                }
                finally
                {
                    process.Dispose();
                }
            }
        });
    }

    /// <summary>
    /// Starts a program and does not wait for it.
    /// </summary>
    public static Task RunAsync(string path, string arguments)
    {
        return Task.Run(() =>
        {
            using var process = Process.Start(new ProcessStartInfo(path, arguments ?? string.Empty)
            {
                UseShellExecute = false,
                WorkingDirectory = Path.GetDirectoryName(path) ?? string.Empty
            });
        });
    }

    /// <summary>
    /// A registry error reaches the caller, which reports its message.
    /// </summary>
    private static bool WriteValue(RegistryKey hive, string path, string name, object value, RegistryValueKind kind)
    {
        using var key = hive.CreateSubKey(path, true);
        key.SetValue(name, value, kind);
        return true;
    }

    private static async Task<bool> RunHiddenAsync(string fileName, string arguments, int timeoutMs)
    {
        try
        {
            using var process = Process.Start(new ProcessStartInfo(fileName, arguments)
            {
                CreateNoWindow = true,
                UseShellExecute = false,
                WindowStyle = ProcessWindowStyle.Hidden
            });
            if (process == null)
            {
                return false;
            }

            using var timeout = new CancellationTokenSource(timeoutMs);
            await process.WaitForExitAsync(timeout.Token);
            return process.ExitCode == 0;
        }
        catch
        {
            return false;
        }
    }
}
