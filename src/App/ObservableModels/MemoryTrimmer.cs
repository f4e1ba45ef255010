using System.Diagnostics;
using System.Runtime.InteropServices;

namespace App.ObservableModels;

/// <summary>
/// Gives memory back to the system: a full collection, then the process's working set is
/// emptied. Best effort; a failure is ignored.
/// </summary>
public static class MemoryTrimmer
{
    private static int queued;

    [DllImport("psapi.dll")]
    private static extern bool EmptyWorkingSet(IntPtr hProcess);

    /// <summary>
    /// Queues one trim on the thread pool. Requests that arrive while it waits join it.
    /// </summary>
    public static void QueueTrim()
    {
        if (Interlocked.Exchange(ref queued, 1) == 1)
        {
            return;
        }

        ThreadPool.QueueUserWorkItem(_ =>
        {
            Volatile.Write(ref queued, 0);
            try
            {
                GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced, true, true);
                GC.WaitForPendingFinalizers();
                using var process = Process.GetCurrentProcess();
                EmptyWorkingSet(process.Handle);
            }
            catch
            {
            }
        });
    }
}
