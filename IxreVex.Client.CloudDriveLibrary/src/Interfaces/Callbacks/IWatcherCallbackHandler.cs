using System.IO;

namespace IxreVex.Client.CloudDriveLibrary.Interfaces.Callbacks
{
    /// <summary>
    /// Uses the FileSystemEventHandler shape, so it can be attached directly to a watcher's events.
    /// </summary>
    public interface IWatcherCallbackHandler
    {
        /// <summary>
        /// File System watcher callback for file update. 
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">File system event arguments</param>
        void Handle(object sender, FileSystemEventArgs e);
    }
}
