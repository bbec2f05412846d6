using IxreVex.Client.CloudDriveLibrary.Helpers;
using IxreVex.Client.CloudDriveLibrary.Interfaces;
using IxreVex.Client.CloudDriveLibrary.Interfaces.Callbacks;
using IxreVex.Client.CloudDriveLibrary.Models;
using IxreVex.Client.CloudDriveLibrary.Models.DTOs;
using IxreVex.Client.CloudDriveLibrary.Services;
using IxreVex.Client.Common.Helpers;
using Microsoft.Extensions.Logging.Abstractions;

namespace IxreVex.Client.Tests.Drive;

public class WatcherAndPathTests
{
    /// <summary>The context ConfigService builds (its sync-root id needs a Windows user, so it is set here directly).</summary>
    private class TestConfigService : IConfigService
    {
        public CloudDriveContext CloudDriveContext { get; init; }
        public string SyncRootId { get; set; }
        public void Initialize(CloudDriveConfig config) { }
    }

    private static CloudDriveContext Context(string root) => new()
    {
        LocalRootFolder = root,
        LocalRootFolderNormalized = root.Remove(0, 2),
        CloudDriveConfig = new CloudDriveConfig { LocalDataPath = root },
    };

    [Fact]
    public void Watcher_hands_a_created_file_and_folder_under_the_sync_root_to_their_callbacks()
    {
        var root = Path.Combine(TestEnvironment.AppFolder, "watched");
        Directory.CreateDirectory(Path.Combine(root, "Share"));
        var files = new RecordingWatcherCallback();
        var folders = new RecordingWatcherCallback();
        var others = new RecordingWatcherCallback();
        var watcher = new WatcherService(new TestConfigService { CloudDriveContext = Context(root) }, files, folders,
            others, others, NullLogger<WatcherService>.Instance);

        watcher.Initialize();
        try
        {
            File.WriteAllText(Path.Combine(root, "Share", "new.txt"), "x");
            Directory.CreateDirectory(Path.Combine(root, "Share", "Folder"));

            Assert.True(Wait.Until(() => files.Paths.Contains(Path.Combine(root, "Share", "new.txt"))));
            Assert.True(Wait.Until(() => folders.Paths.Contains(Path.Combine(root, "Share", "Folder"))));
            Assert.DoesNotContain(Path.Combine(root, "Share", "Folder"), files.Paths);
        }
        finally
        {
            watcher.Stop();
        }

        File.WriteAllText(Path.Combine(root, "Share", "after-stop.txt"), "x");
        Thread.Sleep(500);
        Assert.DoesNotContain(Path.Combine(root, "Share", "after-stop.txt"), files.Paths);
    }

    [Fact]
    public void PathHelper_maps_between_sync_root_paths_and_share_relative_paths()
    {
        var root = Path.Combine(TestEnvironment.AppFolder, "s");
        var context = Context(root);
        var full = Path.Combine(root, "Share", "Docs", "a.txt");

        var relative = PathHelper.GetRelativePath(context, full);
        Assert.Equal(Path.Combine("Share", "Docs", "a.txt"), relative);
        Assert.Equal("Share", IxreVex.Client.Common.Helpers.PathUtility.GetTopLevelFolder(relative));
        Assert.Equal(string.Empty, PathHelper.GetRelativePath(context, root));

        // Cloud Files callbacks report the path without the drive letter.
        var normalized = context.LocalRootFolderNormalized + "/Share/Docs/a.txt";
        Assert.Equal(full, PathHelper.GetLocalFullPathFromNormalizedPath(context, normalized));
    }

    [Fact]
    public void The_parent_folder_is_relative_to_the_sync_root_and_empty_outside_it()
    {
        var root = Path.Combine(TestEnvironment.AppFolder, "s");

        Assert.Equal("Team", PathUtility.GetParentDirectory(Path.Combine(root, "Team", "a.txt"), root + Path.DirectorySeparatorChar));
        Assert.Equal(string.Empty, PathUtility.GetParentDirectory(Path.Combine(root, "a.txt"), root + Path.DirectorySeparatorChar));
        Assert.Equal(string.Empty, PathUtility.GetParentDirectory(Path.Combine(root + "2", "Team", "a.txt"), root));
    }
}
