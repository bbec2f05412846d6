using System.Collections.Concurrent;
using IxreVex.Client.CloudDriveLibrary.Interfaces;
using IxreVex.Client.CloudDriveLibrary.Interfaces.Callbacks;
using IxreVex.Client.CloudDriveLibrary.Models;

namespace IxreVex.Client.Tests.Drive;

/// <summary>Stands in for a queue handler (the real ones call the Cloud Files API): records what it is handed.</summary>
public class RecordingHandler<T> : IQueueTaskHandler<T>
{
    public ConcurrentQueue<(OperationType Type, string RelativePath, int Retries)> Handled { get; } = new();
    public int FailuresLeft;
    public int Started;
    public ManualResetEventSlim Gate { get; } = new(true);

    public Task HandleAsync(QueueTask task)
    {
        Interlocked.Increment(ref Started);
        Gate.Wait(TimeSpan.FromSeconds(10));
        Handled.Enqueue((task.Type, task.RelativePath, task.NumberOfRetries));
        if (Interlocked.Decrement(ref FailuresLeft) >= 0)
            throw new IOException("handler failed");
        return Task.CompletedTask;
    }
}

/// <summary>Stands in for a watcher callback whose real one calls Windows: records the paths.</summary>
public class RecordingWatcherCallback : ICallbackFileCreate, ICallbackFolderCreate, ICallbackFileUpdate, ICallbackRenameOrMove
{
    public ConcurrentQueue<string> Paths { get; } = new();
    public void Handle(object sender, FileSystemEventArgs e) => Paths.Enqueue(e.FullPath);
    public void OnPinWatcherChange(object sender, FileSystemEventArgs e) { }
    public void OfficeHandler(string fullPath) { }
    public void WatcherServiceHandler(object sender, RenamedEventArgs e) { }
    public void Handle(in Vanara.PInvoke.CldApi.CF_CALLBACK_INFO CallbackInfo, in Vanara.PInvoke.CldApi.CF_CALLBACK_PARAMETERS CallbackParameters) { }
    public void CompleteHandle(in Vanara.PInvoke.CldApi.CF_CALLBACK_INFO CallbackInfo, in Vanara.PInvoke.CldApi.CF_CALLBACK_PARAMETERS CallbackParameters) { }
}

public static class Wait
{
    public static bool Until(Func<bool> condition, int timeoutMs = 10000)
    {
        return SpinWait.SpinUntil(condition, timeoutMs);
    }
}
