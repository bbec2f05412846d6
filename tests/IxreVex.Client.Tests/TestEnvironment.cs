using System.Runtime.CompilerServices;
using IxreVex.Client.Common.Helpers;

// Tests share one app folder (and so one SQLite file) and the process-wide Ioc.Default: run them one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IxreVex.Client.Tests;

public static class TestEnvironment
{
    /// <summary>The app's local folder for this test run: a new temp folder.</summary>
    public static string AppFolder { get; private set; }

    [ModuleInitializer]
    internal static void PointAppFolderAtTempFolder()
    {
        AppFolder = Path.Combine(Path.GetTempPath(), "ixrevex-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(AppFolder);
        FilePaths._cachedApplicationFolder = AppFolder;
    }
}
