using Vanara.PInvoke;
using IxreVex.Client.CloudDriveLibrary.Interfaces.Callbacks;

namespace IxreVex.Client.CloudDriveLibrary.Interfaces
{
    /// <summary>
    /// Drives file system watching for the drive. Stop is paired with Initialize and undoes what it
    /// started.
    /// </summary>
    public interface IWatcherService
    {
        /// <summary>
        /// Starts the process of initializing the WatcherService.
        /// </summary>
        void Initialize();

        /// <summary>
        /// Stops the process of synchronizing with the CloudDrive.
        /// </summary>
        void Stop();
    }
}
