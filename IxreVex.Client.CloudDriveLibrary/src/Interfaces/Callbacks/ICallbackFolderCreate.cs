namespace IxreVex.Client.CloudDriveLibrary.Interfaces.Callbacks
{
    /// <summary>
    /// Handles a folder created under the sync root (watcher).
    /// </summary>
    public interface ICallbackFolderCreate : IWatcherCallbackHandler { }
}
