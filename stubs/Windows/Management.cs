// Stands in for System.Management (WMI) on non-Windows builds, for the two queries the library
// makes: Win32_Battery (BatteryStatus, from /sys/class/power_supply; no battery gives no objects)
// and Win32_Processor (NumberOfCores, from /proc/cpuinfo or Environment.ProcessorCount).
// Same full names as the framework types, so they win (CS0436).
using System.Collections;
using System.Text.RegularExpressions;

namespace System.Management;

/// <summary>
/// Get takes the class name from the query's FROM clause and fills a collection with one-property
/// objects read from Linux system files, one per battery or per processor package; any other class
/// throws NotSupportedException here, unlike System.Management, which queries any WMI class.
/// </summary>
internal class EnumerationOptions
{
    public bool ReturnImmediately { get; set; }
    public bool Rewindable { get; set; }
    public TimeSpan Timeout { get; set; }
}

internal static class ManagementOptions
{
    public static readonly TimeSpan InfiniteTimeout = TimeSpan.MaxValue;
}

internal class ManagementBaseObject
{
    private readonly Dictionary<string, object?> _properties;
    internal ManagementBaseObject(Dictionary<string, object?> properties) => _properties = properties;
    /// <summary>
    /// A property missing from the dictionary throws KeyNotFoundException here, unlike
    /// System.Management, which throws a ManagementException.
    /// </summary>
    public object? this[string propertyName] => _properties[propertyName];
}

internal class ManagementObjectCollection : IEnumerable<ManagementBaseObject>, IDisposable
{
    private readonly List<ManagementBaseObject> _items;
    internal ManagementObjectCollection(List<ManagementBaseObject> items) => _items = items;
    public int Count => _items.Count;
    public IEnumerator<ManagementBaseObject> GetEnumerator() => _items.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    public void Dispose() { }
}

internal class ManagementObjectSearcher : IDisposable
{
    private readonly string _query;

    public ManagementObjectSearcher(string queryString) => _query = queryString;
    /// <summary>
    /// Scope and options are ignored here, unlike System.Management, where the scope picks the WMI
    /// namespace queried.
    /// </summary>
    public ManagementObjectSearcher(string scope, string queryString, EnumerationOptions options) => _query = queryString;

    public ManagementObjectCollection Get()
    {
        var wmiClass = Regex.Match(_query, @"\bfrom\s+(\w+)", RegexOptions.IgnoreCase).Groups[1].Value;
        return new ManagementObjectCollection(wmiClass.ToLowerInvariant() switch
        {
            "win32_battery" => Batteries(),
            "win32_processor" => Processors(),
            _ => throw new NotSupportedException("WMI class not available here: " + wmiClass),
        });
    }

    public void Dispose() { }

    private const string PowerSupplies = "/sys/class/power_supply";

    private static string? Read(string folder, string name)
    {
        try { return File.ReadAllText(Path.Combine(folder, name)).Trim(); } catch (IOException) { return null; } catch (UnauthorizedAccessException) { return null; }
    }

    private static List<ManagementBaseObject> Batteries()
    {
        var result = new List<ManagementBaseObject>();
        if (!Directory.Exists(PowerSupplies)) return result;
        var supplies = Directory.GetDirectories(PowerSupplies);
        // Mains or USB supply online: the system has access to AC power.
        bool acOnline = supplies.Any(s => Read(s, "type") != "Battery" && Read(s, "online") == "1");
        // Batteries of devices (mice, keyboards) have scope "Device"; only system batteries count.
        foreach (var s in supplies.Where(s => Read(s, "type") == "Battery" && Read(s, "scope") != "Device"))
        {
            ushort status = Read(s, "status") switch
            {
                "Discharging" => 1,
                "Charging" => 6,
                var st => acOnline ? (ushort)2 : st == "Full" ? (ushort)3 : (ushort)10,
            };
            result.Add(new ManagementBaseObject(new() { ["BatteryStatus"] = status }));
        }
        return result;
    }

    private static List<ManagementBaseObject> Processors()
    {
        // One object per physical package, each with its "cpu cores" count (x86 cpuinfo).
        var packages = new Dictionary<string, uint>();
        string physicalId = "0";
        try
        {
            foreach (var line in File.ReadLines("/proc/cpuinfo"))
            {
                var parts = line.Split(':', 2);
                if (parts.Length != 2) continue;
                var key = parts[0].Trim();
                if (key == "physical id") physicalId = parts[1].Trim();
                else if (key == "cpu cores" && uint.TryParse(parts[1].Trim(), out var cores)) packages[physicalId] = cores;
            }
        }
        catch (IOException) { }
        if (packages.Count == 0) packages["0"] = (uint)Environment.ProcessorCount;
        return packages.Values.Select(c => new ManagementBaseObject(new() { ["NumberOfCores"] = c })).ToList();
    }
}
