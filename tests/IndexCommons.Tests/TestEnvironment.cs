using System.Runtime.CompilerServices;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace IndexCommons.Tests;

/// <summary>
/// Plays the installer: the registry stand-in reads HKLM\Software\Fenvalio from files under
/// $FENVALIO_REGISTRY, and AppData points at a fresh folder for this test run.
/// </summary>
public static class TestEnvironment
{
    public static string Root { get; } = Path.Combine(Path.GetTempPath(), "fenvalio-tests-" + Guid.NewGuid().ToString("N"));
    public static string AppData => Path.Combine(Root, "AppData");

    [ModuleInitializer]
    public static void Init()
    {
        var key = Path.Combine(Root, "registry", "HKLM", "Software", "Fenvalio");
        Directory.CreateDirectory(key);
        Directory.CreateDirectory(AppData);
        File.WriteAllText(Path.Combine(key, "AppData"), AppData);
        Environment.SetEnvironmentVariable("FENVALIO_REGISTRY", Path.Combine(Root, "registry"));
        // The pipe of the indexing service is a socket in the temp folder: one per test run.
        Directory.CreateDirectory(Path.Combine(Root, "tmp"));
        Environment.SetEnvironmentVariable("TMPDIR", Path.Combine(Root, "tmp"));
    }
}
