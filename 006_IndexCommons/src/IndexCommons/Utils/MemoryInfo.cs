/*
 * Reports available physical memory. On Windows it uses GlobalMemoryStatusEx, on other systems the
 * MemAvailable line of /proc/meminfo, and it falls back to the GC's TotalAvailableMemoryBytes when
 * neither gives a value.
 */
using System.Runtime.InteropServices;

namespace IndexCommons.Utils
{
    /// <summary>
    /// Free physical memory of the machine.
    /// </summary>
    public static class MemoryInfo
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct MEMORYSTATUSEX
        {
            public uint dwLength, dwMemoryLoad;
            public ulong ullTotalPhys, ullAvailPhys, ullTotalPageFile, ullAvailPageFile, ullTotalVirtual, ullAvailVirtual, ullAvailExtendedVirtual;
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool GlobalMemoryStatusEx(ref MEMORYSTATUSEX buffer);

        /// <summary>
        /// Available physical memory in bytes.
        /// </summary>
        public static long GetAvailableMemory()
        {
            if (OperatingSystem.IsWindows())
            {
                // GlobalMemoryStatusEx needs dwLength set to the structure's size before the call.
                var status = new MEMORYSTATUSEX { dwLength = (uint)Marshal.SizeOf<MEMORYSTATUSEX>() };
                if (GlobalMemoryStatusEx(ref status)) return (long)status.ullAvailPhys;
            }
            else if (File.Exists("/proc/meminfo"))
            {
                var line = File.ReadLines("/proc/meminfo").FirstOrDefault(x => x.StartsWith("MemAvailable:"));
                // The line reads like "MemAvailable: 2048000 kB"; the second token is in kB, so
                // 2048000 becomes 2097152000 bytes.
                if (line != null) return long.Parse(line.Split(' ', StringSplitOptions.RemoveEmptyEntries)[1]) * 1024;
            }
            // This is the total memory the GC may use, not the amount currently free.
            return GC.GetGCMemoryInfo().TotalAvailableMemoryBytes;
        }
    }
}
