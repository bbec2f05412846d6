/*
 * Queue task handler that marks a local file or folder as an in-sync placeholder. A missing or
 * empty path is logged and skipped. Otherwise the path is converted to a placeholder, its state is
 * set to in-sync and then reloaded. If the in-sync state cannot be set,
 * ElementNotAvailableException propagates out of HandleAsync to whoever runs the task.
 */
using Microsoft.Extensions.Logging;
using IxreVex.Client.CloudDriveLibrary.Helpers;
using IxreVex.Client.CloudDriveLibrary.Interfaces;
using IxreVex.Client.CloudDriveLibrary.Interfaces.Callbacks;
using IxreVex.Client.CloudDriveLibrary.Models;
using IxreVex.Client.Common.Helpers;
using IxreVex.Client.Data.Entities;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Automation;
using Vanara.PInvoke;
using static Vanara.PInvoke.CldApi;

namespace IxreVex.Client.CloudDriveLibrary.Callbacks
{
    /// <summary>
    /// Callback for updating files in the CloudDrive.
    /// </summary>
    public class PlaceholderUpdateHandler : IQueueTaskHandler<PlaceholderUpdateHandler>
    {
        #region Services

        private readonly ILogger<PlaceholderUpdateHandler> _logger;
        #endregion

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="logger">Logger service.</param>
        public PlaceholderUpdateHandler(
            ILogger<PlaceholderUpdateHandler> logger
        )
        {
            _logger = logger;
        }

        /// <summary>
        /// Handles file update.
        /// </summary>
        /// <param name="task">Queue task with operation parameters.</param>
        public async Task HandleAsync(QueueTask task)
        {
            // An empty path, or one that is neither a file nor a folder, returns without error, so
            // an item deleted before the task ran counts as handled.
            if(string.IsNullOrEmpty(task.FullPath) || FileDoesNotExist(task.FullPath))
            {
                _logger.LogInformation($"PlaceholderUpdateHandler: Placeholder does not exist on path \"{task.FullPath}\"");
                return;
            }

            using var placeholderState = new ExtendedPlaceholderState(task.FullPath);

            // The conversion result is not checked. The in-sync step below runs either way, and
            // any failure surfaces there.
            placeholderState.ConvertToPlaceholder(true, _logger);

            var success = placeholderState.SetInSyncState(CF_IN_SYNC_STATE.CF_IN_SYNC_STATE_IN_SYNC);
            if(!success)
            {
                _logger.LogInformation($"PlaceholderUpdateHandler: Invalid handle for virtual file on path \"{task.FullPath}\"");
                throw new ElementNotAvailableException();
            }

            placeholderState.Reload();
        }

        private static bool FileDoesNotExist(string fullpath)
        {
            // Both checks are needed because a task path may name a folder as well as a file.
            return (!File.Exists(fullpath) && !Directory.Exists(fullpath));
        }
    }
}
