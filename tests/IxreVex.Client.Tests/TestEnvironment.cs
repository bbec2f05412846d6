using System.Reflection;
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

    /// <summary>
    /// Off Windows a WinRT call (ApplicationLanguages, StorageProviderItemProperties, ...) fails while
    /// CsWinRT builds its module object, and that half-built object's finalizer then crashes the test
    /// host. A module object set in advance, never finalized, lets the calls fail as they do, without
    /// that crash.
    /// </summary>
    [ModuleInitializer]
    internal static void KeepFailedWinRtCallsFromCrashingTheTestHost()
    {
        if (OperatingSystem.IsWindows()) return;
        var moduleType = Type.GetType("WinRT.WinRTModule, WinRT.Runtime", throwOnError: true)!;
        var module = RuntimeHelpers.GetUninitializedObject(moduleType);
        GC.SuppressFinalize(module);
        moduleType.GetField("_instance", BindingFlags.Static | BindingFlags.NonPublic)!.SetValue(null, module);
    }
}
