// Stands in for System.Diagnostics.PerformanceCounter on non-Windows builds: only the counter
// "Processor / % Processor Time / _Total", read from the CPU times in /proc/stat. Same full name
// as the package's type, so it wins (CS0436).
namespace System.Diagnostics;

internal sealed class PerformanceCounter
{
    private (long idle, long total) last;

    public PerformanceCounter(string categoryName, string counterName, string instanceName)
    {
        if (categoryName != "Processor" || counterName != "% Processor Time") throw new PlatformNotSupportedException(categoryName + "/" + counterName);
        last = Read();
    }

    private static (long idle, long total) Read()
    {
        var times = File.ReadLines("/proc/stat").First().Split(' ', StringSplitOptions.RemoveEmptyEntries).Skip(1).Select(long.Parse).ToArray();
        return (times[3] + times[4], times.Sum());
    }

    /// <summary>Percentage of CPU time not idle since the previous call.</summary>
    public float NextValue()
    {
        var now = Read();
        var (idle, total) = (now.idle - last.idle, now.total - last.total);
        last = now;
        return total > 0 ? 100f * (1 - (float)idle / total) : 0;
    }
}
