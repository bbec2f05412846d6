using IxreVex.Client.CloudDriveLibrary.Callbacks;
using IxreVex.Client.CloudDriveLibrary.Extensions;
using IxreVex.Client.CloudDriveLibrary.Interfaces;
using IxreVex.Client.CloudDriveLibrary.Models;
using Microsoft.Extensions.DependencyInjection;

namespace IxreVex.Client.Tests.Drive;

public class DriveQueueTests : IDisposable
{
    private readonly RecordingHandler<CallbackFileCreate> _fileCreate = new();
    private readonly RecordingHandler<CallbackFileUpdate> _fileUpdate = new();
    private readonly RecordingHandler<PlaceholderUpdateHandler> _placeholderUpdate = new();
    private readonly RecordingHandler<CallbackFolderCreate> _folderCreate = new();
    private readonly ServiceProvider _provider;

    public DriveQueueTests()
    {
        // The library's own registrations, with the queue handlers (which call the Cloud Files API) recorded instead.
        var services = new ServiceCollection();
        services.AddLogging();
        services.AddCloudDriveLibraryServices();
        services.AddSingleton<IQueueTaskHandler<CallbackFileCreate>>(_fileCreate);
        services.AddSingleton<IQueueTaskHandler<CallbackFileUpdate>>(_fileUpdate);
        services.AddSingleton<IQueueTaskHandler<PlaceholderUpdateHandler>>(_placeholderUpdate);
        services.AddSingleton<IQueueTaskHandler<CallbackFolderCreate>>(_folderCreate);
        _provider = services.BuildServiceProvider();
    }

    public void Dispose() => _provider.Dispose();

    private static QueueTask Task(OperationType type, string name) =>
        new() { Type = type, FullPath = Path.Combine(TestEnvironment.AppFolder, "s", name), RelativePath = name };

    [Fact]
    public void Queues_hand_each_task_type_to_its_handler()
    {
        var files = _provider.GetRequiredService<IFileOperationsQueueService>();
        var folders = _provider.GetRequiredService<IFolderOperationsQueueService>();

        files.EnqueueTask(Task(OperationType.FileCreate, "a.txt"));
        files.EnqueueTask(Task(OperationType.FileUpdate, "b.txt"));
        files.EnqueueTask(Task(OperationType.EndUpload, "c.txt"));
        folders.EnqueueTask(Task(OperationType.FolderCreate, "d"));

        Assert.True(Wait.Until(() => _fileCreate.Handled.Count + _fileUpdate.Handled.Count + _placeholderUpdate.Handled.Count + _folderCreate.Handled.Count == 4));
        Assert.Equal("a.txt", Assert.Single(_fileCreate.Handled).RelativePath);
        Assert.Equal("b.txt", Assert.Single(_fileUpdate.Handled).RelativePath);
        Assert.Equal("c.txt", Assert.Single(_placeholderUpdate.Handled).RelativePath);
        Assert.Equal("d", Assert.Single(_folderCreate.Handled).RelativePath);
    }

    [Fact]
    public void A_failed_task_is_retried_with_its_retry_count_raised()
    {
        _fileUpdate.FailuresLeft = 1;
        _provider.GetRequiredService<IFileOperationsQueueService>().EnqueueTask(Task(OperationType.FileUpdate, "retry.txt"));

        Assert.True(Wait.Until(() => _fileUpdate.Handled.Count == 2));
        Assert.Equal(new[] { 0, 1 }, _fileUpdate.Handled.Select(h => h.Retries));
    }

    [Fact]
    public void Replacing_a_queued_task_runs_it_once_with_the_latest_payload()
    {
        var folders = _provider.GetRequiredService<IFolderOperationsQueueService>();
        _folderCreate.Gate.Reset(); // the queue's one worker waits on the first task
        folders.EnqueueTask(Task(OperationType.FolderCreate, "busy"));
        Assert.True(Wait.Until(() => _folderCreate.Started == 1));

        var first = Task(OperationType.FolderCreate, "x");
        first.RelativePath = "old";
        var second = Task(OperationType.FolderCreate, "x");
        second.RelativePath = "new";
        folders.EnqueueTask(first);
        folders.EnqueueTask(second);
        _folderCreate.Gate.Set();

        Assert.True(Wait.Until(() => _folderCreate.Handled.Count >= 2));
        Thread.Sleep(1500);
        Assert.Equal(new[] { "busy", "new" }, _folderCreate.Handled.Select(h => h.RelativePath));
    }
}
