// Stands in for Microsoft.Win32.Registry / RegistryKey on non-Windows builds (the installer's
// HKLM\Software\Fenvalio values). Keys are folders and values are files under the folder named by
// the FENVALIO_REGISTRY environment variable, e.g. $FENVALIO_REGISTRY/HKLM/Software/Fenvalio/AppData
// holds the text of the AppData value. Same full name as the framework type, so it wins (CS0436).
namespace Microsoft.Win32;

internal static class Registry
{
    public static readonly RegistryKey LocalMachine = new RegistryKey("HKLM");
}

internal sealed class RegistryKey : IDisposable
{
    private readonly string _path;

    internal RegistryKey(string path) => _path = path;

    private string? Folder
    {
        get
        {
            var root = Environment.GetEnvironmentVariable("FENVALIO_REGISTRY");
            return string.IsNullOrEmpty(root) ? null : Path.Combine(root, _path);
        }
    }

    /// <summary>Null when the key does not exist, like the real API.</summary>
    public RegistryKey? OpenSubKey(string name)
    {
        var key = new RegistryKey(Path.Combine(_path, name.Replace('\\', '/').Trim('/')));
        return key.Folder != null && Directory.Exists(key.Folder) ? key : null;
    }

    /// <summary>The value file's text without its trailing line break; defaultValue when missing.</summary>
    public object? GetValue(string? name, object? defaultValue)
    {
        var folder = Folder;
        if (folder == null || string.IsNullOrEmpty(name)) return defaultValue;
        var file = Path.Combine(folder, name);
        return File.Exists(file) ? File.ReadAllText(file).TrimEnd('\r', '\n') : defaultValue;
    }

    public void Dispose() { }
}
