/*
 * Rename handler contract that adds a FileSystemWatcher rename handler to the cloud-filter notify
 * and completion callbacks.
 */
using System.IO;

namespace IxreVex.Client.CloudDriveLibrary.Interfaces.Callbacks
{
    public interface ICallbackRenameOrMove : ICallbackHandler, ICallbackCompletionHandler
    {
        void WatcherServiceHandler(object sender, RenamedEventArgs e);
    }
}
