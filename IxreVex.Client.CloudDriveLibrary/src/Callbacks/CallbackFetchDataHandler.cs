using System;
using System.IO;
using System.Threading.Tasks;

using Microsoft.Extensions.Logging;

using IxreVex.Client.CloudDriveLibrary.Helpers;
using IxreVex.Client.CloudDriveLibrary.Interfaces;
using IxreVex.Client.CloudDriveLibrary.Models;

using Vanara.PInvoke;

namespace IxreVex.Client.CloudDriveLibrary.Callbacks
{
    /// <summary>
    /// Handles fetch data operations for cloud drive files.
    /// </summary>
    public class CallbackFetchDataHandler : IQueueTaskHandler<CallbackFetchData>
    {
        private readonly ILogger<CallbackFetchDataHandler> _logger;

        /// <summary>
        /// Initializes a new instance of the <see cref="CallbackFetchDataHandler"/> class.
        /// </summary>
        /// <param name="logger">Logger instance for logging events and errors.</param>
        public CallbackFetchDataHandler(
            ILogger<CallbackFetchDataHandler> logger)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// Queued files and placeholder folders are hydrated only when their in-sync state is
        /// IN_SYNC; anything else, and a path that no longer exists, is skipped.
        /// </summary>
        public async Task HandleAsync(QueueTask task)
        {
            using var state = new ExtendedPlaceholderState(task.FullPath);
            if (Directory.Exists(task.FullPath))
            {
                if (state.IsPlaceholder)
                {
                    // Recursively get all files in the directory and its subdirectories
                    foreach (var filePath in Directory.GetFiles(task.FullPath, "*", SearchOption.AllDirectories))
                    {
                        using var fileState = new ExtendedPlaceholderState(filePath);

                        // Files in a folder are hydrated fire-and-forget, so HandleAsync finishes
                        // before the downloads do and their failures are not observed here.
                        if (fileState.IsPlaceholder && fileState.PlaceholderInfoStandard.InSyncState == CldApi.CF_IN_SYNC_STATE.CF_IN_SYNC_STATE_IN_SYNC)
                        {
                            // The started task opens its own state for the file, because fileState
                            // is disposed when the loop iteration ends.
                            _ = Task.Run(() =>
                            {
                                using var hydrateState = new ExtendedPlaceholderState(filePath);
                                hydrateState.HydratePlaceholder();
                            });
                        }
                    }
                }
            }
            else if (File.Exists(task.FullPath))
            {
                if (state.IsPlaceholder)
                {
                    if (state.PlaceholderInfoStandard.InSyncState == CldApi.CF_IN_SYNC_STATE.CF_IN_SYNC_STATE_IN_SYNC)
                    {
                        state.HydratePlaceholder();
                    }
                }
            }
        }
    }
}
