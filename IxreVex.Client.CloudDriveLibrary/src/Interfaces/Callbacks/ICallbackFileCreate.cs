namespace IxreVex.Client.CloudDriveLibrary.Interfaces.Callbacks
{
    /// <summary>
    /// Handles a file created under the sync root (watcher).
    /// </summary>
    public interface ICallbackFileCreate : IWatcherCallbackHandler { }
}
