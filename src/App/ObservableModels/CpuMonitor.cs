using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using App.Accounts;

namespace App.ObservableModels
{
    /// <summary>
    /// Samples system-wide memory, CPU load and process, thread and handle counts on a thread-pool
    /// timer. It samples every 2 s by default and every 500 ms after Start. Updated is raised on
    /// each sample unless notifications are off.
    /// </summary>
    public sealed class CpuMonitor : IDisposable
    {
        #region P/Invoke

        private enum ProcessInformationClass
        {
            PowerThrottling = 31
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool SetProcessInformation(IntPtr hProcess, ProcessInformationClass ProcessInformationClass, ref PowerThrottlingState ProcessInformation, uint ProcessInformationSize);

        [DllImport("kernel32.dll")]
        private static extern IntPtr GetCurrentProcess();

        [StructLayout(LayoutKind.Sequential)]
        private struct PowerThrottlingState
        {
            public uint Version;
            public uint ControlMask;
            public uint StateMask;
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool GlobalMemoryStatusEx(ref MemoryStatus memoryStatus);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool GetSystemTimes(out System.Runtime.InteropServices.ComTypes.FILETIME lpIdleTime, out System.Runtime.InteropServices.ComTypes.FILETIME lpKernelTime, out System.Runtime.InteropServices.ComTypes.FILETIME lpUserTime);

        [DllImport("psapi.dll", SetLastError = true)]
        private static extern bool GetPerformanceInfo(out PerformanceInformation perfInfo, uint cb);

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct MemoryStatus
        {
            public uint Length;
            public uint MemoryLoad;
            public ulong TotalPhysical;
            public ulong AvailablePhysical;
            public ulong TotalPageFile;
            public ulong AvailablePageFile;
            public ulong TotalVirtual;
            public ulong AvailableVirtual;
            public ulong AvailableExtendedVirtual;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct PerformanceInformation
        {
            public uint Size;
            public IntPtr CommitTotal;
            public IntPtr CommitLimit;
            public IntPtr CommitPeak;
            public IntPtr PhysicalTotal;
            public IntPtr PhysicalAvailable;
            public IntPtr SystemCache;
            public IntPtr KernelTotal;
            public IntPtr KernelPaged;
            public IntPtr KernelNonpaged;
            public IntPtr PageSize;
            public uint HandleCount;
            public uint ProcessCount;
            public uint ThreadCount;
        }

        #endregion

        /// <summary>
        /// Created once in the constructor. Start and Stop only reschedule it.
        /// </summary>
        private readonly System.Threading.Timer timer;
        private int interval = 2000;
        private bool isActive = false;
        /// <summary>
        /// Volatile so that a timer callback on another thread sees Dispose and skips sampling.
        /// </summary>
        private volatile bool disposed = false;
        private bool notificationsEnabled = true;
        private SystemSnapshot latestSnapshot;

        // CPU tracking
        private long sampleCount = 0;
        private long lastIdle = 0;
        private long lastKernel = 0;
        private long lastUser = 0;
        private bool cpuPrimed = false;

        public event Action<SystemSnapshot>? Updated;

        public CpuMonitor()
        {
            PrimeCpuTimes();
            // The first tick comes after 1 s, so the baseline from PrimeCpuTimes spans a real
            // interval before the first delta.
            timer = new System.Threading.Timer(Sample, null, 1000, interval);
        }

        public bool IsActive => isActive;

        public void Start()
        {
            isActive = true;
            interval = 500;
            // A due time of 0 samples at once and then repeats at the new period.
            timer.Change(0, interval);
            ApplyProcessMode(true);
        }

        public void Stop()
        {
            isActive = false;
            interval = 2000;
            timer.Change(0, interval);
            ApplyProcessMode(false);
        }

        public void SetNotificationsEnabled(bool enabled)
        {
            notificationsEnabled = enabled;
            if (!enabled)
            {
                // Turning notifications off queues one trim right away. Sampling itself keeps
                // running.
                MemoryTrimmer.QueueTrim();
            }
        }

        public SystemSnapshot LatestSnapshot => latestSnapshot;

        public SystemSnapshot SampleNow()
        {
            Sample(null);
            return latestSnapshot;
        }

        private void Sample(object? state)
        {
            // A callback already queued when Dispose ran can still arrive, and this check drops
            // it.
            if (disposed) return;

            #region RAM
            var memoryStatus = new MemoryStatus
            {
                Length = (uint)Marshal.SizeOf(typeof(MemoryStatus))
            };

            int memoryLoad = 0;
            double usedGb = 0;
            double totalGb = 0;
            int availableMb = 0;

            if (GlobalMemoryStatusEx(ref memoryStatus))
            {
                memoryLoad = (int)memoryStatus.MemoryLoad;
                // Bytes to GiB, e.g. 17179869184 / 1073741824 = 16.0. Used memory is taken from
                // this rounded total, so it can be off by up to about 0.05.
                totalGb = Math.Round(memoryStatus.TotalPhysical / 1073741824.0, 1);
                var availableGb = memoryStatus.AvailablePhysical / 1073741824.0;
                usedGb = Math.Round(totalGb - availableGb, 1);
                availableMb = (int)(memoryStatus.AvailablePhysical / (1024UL * 1024UL));
            }
            #endregion

            #region CPU
            int cpuLoad = ReadCpuLoad();
            #endregion

            #region Commit / handles / processes
            uint processCount = 0;
            uint threadCount = 0;
            uint handleCount = 0;

            var performance = new PerformanceInformation
            {
                Size = (uint)Marshal.SizeOf(typeof(PerformanceInformation))
            };

            // If the call fails, the three counts stay zero.
            if (GetPerformanceInfo(out performance, performance.Size))
            {
                processCount = performance.ProcessCount;
                threadCount = performance.ThreadCount;
                handleCount = performance.HandleCount;
            }
            #endregion

            latestSnapshot = new SystemSnapshot
            {
                CpuLoad = cpuLoad,
                MemoryLoad = memoryLoad,
                UsedMemoryGb = usedGb,
                TotalMemoryGb = totalGb,
                AvailableMemoryMb = availableMb,
                ProcessCount = processCount,
                ThreadCount = threadCount,
                HandleCount = handleCount,
                Timestamp = DateTimeOffset.UtcNow
            };

            // At 500 ms this trims every 10 s. At 2000 ms it trims every 40 s.
            sampleCount++;
            if (sampleCount % 20 == 0)
            {
                MemoryTrimmer.QueueTrim();
            }

            if (notificationsEnabled)
            {
                Updated?.Invoke(latestSnapshot);
            }
        }

        private int ReadCpuLoad()
        {
            // On failure this returns 0 and leaves the baseline unchanged.
            if (!GetSystemTimes(out var idleTime, out var kernelTime, out var userTime))
                return 0;

            long idle = ToLong(idleTime);
            long kernel = ToLong(kernelTime);
            long user = ToLong(userTime);

            // With no baseline yet, this reading only stores one and reports 0, because a delta
            // needs two readings.
            if (!cpuPrimed)
            {
                lastIdle = idle;
                lastKernel = kernel;
                lastUser = user;
                cpuPrimed = true;
                return 0;
            }

            long userDelta = user - lastUser;
            long kernelDelta = kernel - lastKernel;
            long idleDelta = idle - lastIdle;

            lastIdle = idle;
            lastKernel = kernel;
            lastUser = user;

            // Kernel time includes idle time, so kernel plus user is all elapsed CPU time and busy
            // is that minus idle. For example, user 300, kernel 500 and idle 400 give 400 busy of
            // 800, which is 50%.
            long total = userDelta + kernelDelta;
            // A zero or negative total reports 0 instead of dividing by it.
            if (total <= 0) return 0;
            long busy = total - idleDelta;
            if (busy < 0) busy = 0;
            return Math.Clamp((int)Math.Round(busy * 100.0 / total), 0, 100);
        }

        private void PrimeCpuTimes()
        {
            if (GetSystemTimes(out var idleTime, out var kernelTime, out var userTime))
            {
                lastIdle = ToLong(idleTime);
                lastKernel = ToLong(kernelTime);
                lastUser = ToLong(userTime);
                cpuPrimed = true;
            }
        }

        private static long ToLong(System.Runtime.InteropServices.ComTypes.FILETIME fileTime)
        {
            // The low part is cast to uint so its top bit is not sign-extended over the high part.
            return ((long)fileTime.dwHighDateTime << 32) | (uint)fileTime.dwLowDateTime;
        }

        /// <summary>
        /// Best-effort. The result of the throttling call is ignored, and any exception from either
        /// step is swallowed.
        /// </summary>
        private static void ApplyProcessMode(bool focused)
        {
            try
            {
                // ControlMask 1 selects the execution-speed throttling bit, and StateMask sets or
                // clears that bit.
                var state = new PowerThrottlingState
                {
                    Version = 1,
                    ControlMask = 1,
                    StateMask = focused ? 1u : 0u
                };
                SetProcessInformation(GetCurrentProcess(), ProcessInformationClass.PowerThrottling, ref state, (uint)Marshal.SizeOf(typeof(PowerThrottlingState)));

                // Process wraps an OS handle, so it is disposed once the priority is set.
                using var p = Process.GetCurrentProcess();
                p.PriorityClass = focused ? ProcessPriorityClass.BelowNormal : ProcessPriorityClass.Normal;
            }
            catch { }
        }

        public void Dispose()
        {
            // The flag is set first so that callbacks racing with timer disposal return early.
            disposed = true;
            timer.Dispose();
        }
    }
}
