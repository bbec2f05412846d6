using System.IO;

namespace IxreVex.Client.CloudDriveLibrary.Interfaces.Callbacks
{
    /// <summary>
    /// A watcher handler that also reacts to pin changes. It exposes the Office handling, which
    /// takes a full path.
    /// </summary>
    public interface ICallbackFileUpdate : IWatcherCallbackHandler
    {
        /// <summary>
        /// File System watcher callback for on pin and unpin a file  
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">File system event arguments</param>
        void OnPinWatcherChange(object sender, FileSystemEventArgs e);
        void OfficeHandler(string fullPath);
    }
}
