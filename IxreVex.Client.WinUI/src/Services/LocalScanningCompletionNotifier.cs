using IxreVex.Client.WinUI.Interfaces;

namespace IxreVex.Client.WinUI.Services;

public class LocalScanningCompletionNotifier : ILocalScanningCompletionNotifier
{
    /// <summary>
    /// Continuations run asynchronously so MarkCompleted never runs awaiting code inline on the
    /// caller's thread.
    /// </summary>
    private readonly TaskCompletionSource _tcs = new(TaskCreationOptions.RunContinuationsAsynchronously);
    public Task ScanningCompleted => _tcs.Task;

    /// <summary>
    /// TrySetResult makes repeated calls harmless; only the first completes the task.
    /// </summary>
    public void MarkCompleted() => _tcs.TrySetResult();
}
