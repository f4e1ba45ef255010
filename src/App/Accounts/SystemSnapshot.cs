using System;

namespace App.Accounts
{
    /// <summary>
    /// One sample from CpuMonitor. Each field stays zero when its system call fails.
    /// </summary>
    public readonly struct SystemSnapshot
    {
        public int CpuLoad { get; init; }
        public int MemoryLoad { get; init; }
        public double UsedMemoryGb { get; init; }
        public double TotalMemoryGb { get; init; }
        /// <summary>
        /// This is in megabytes, while the two fields above are in gigabytes.
        /// </summary>
        public int AvailableMemoryMb { get; init; }
        public uint ProcessCount { get; init; }
        public uint ThreadCount { get; init; }
        public uint HandleCount { get; init; }
        public DateTimeOffset Timestamp { get; init; }
    }
}
