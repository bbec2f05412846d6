/*
 * Runs hydration work from a queue whose limit of three workers is passed to the base queue.
 * InvokeTaskMethodAsync accepts Download and HydratePin tasks, pins the item first for HydratePin,
 * and then hands the path to HandleAsync. HandleAsync opens the placeholder state of the path. A
 * placeholder folder fans out into one Download task per file beneath it, and a placeholder file
 * is hydrated only when it is in sync. Any exception along that path is logged, the task's retry
 * count is raised and the same task is enqueued again.
 */
using Microsoft.Extensions.Logging;
using IxreVex.Client.CloudDriveLibrary.Helpers;
using IxreVex.Client.CloudDriveLibrary.Interfaces;
using IxreVex.Client.CloudDriveLibrary.Models;
using System;
using System.Threading.Tasks;

namespace IxreVex.Client.CloudDriveLibrary.Services
{
    /// <summary>
    /// Queue worker for hydration. Only Download and HydratePin tasks are handled, and each failure is logged and
    /// requeued with its retry count raised by one.
    /// </summary>
    public class DownloadQueueService : BaseQueueService, IDownloadQueueService
    {
        private const int MaxWorkerTreads = 3;

        private readonly ILogger<DownloadQueueService> _logger;

        public DownloadQueueService(ILogger<DownloadQueueService> logger)
            : base(logger, MaxWorkerTreads)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public override async Task InvokeTaskMethodAsync(QueueTask task)
        {
            // Read by the catch block to name the failing step in its log message.
            string logProcessName = string.Empty;

            try
            {
                if (task.Type != OperationType.Download && task.Type != OperationType.HydratePin)
                    return;

                logProcessName = "File_Download";

                // HydratePin (a share or file whose sync was started) pins the item first, so it
                // stays hydrated, then hydrates it like a Download.
                if (task.Type == OperationType.HydratePin)
                {
                    logProcessName = "File_HydratePin";
                    // The pin state object is disposed at the end of this block, before
                    // HandleAsync opens its own state on the same path.
                    using var state = new ExtendedPlaceholderState(task.FullPath);
                    state.SetPinState(Vanara.PInvoke.CldApi.CF_PIN_STATE.CF_PIN_STATE_PINNED);
                }

                await HandleAsync(task);       // Use the common function
            }
            catch (Exception ex)
            {
                _logger.LogError($"Callback_{logProcessName}: Process failed. Path: \"{task.FullPath}\", message: \"{ex.Message}\"", ex);

                // The same task object goes back on the queue with its count raised, so a later
                // run can see how many times it has failed.
                task.NumberOfRetries++;

                EnqueueTask(task);
            }
        }

        public override void OnTaskEnqueue(QueueTask task)
        {
            if (task.Type == OperationType.Download || task.Type == OperationType.HydratePin)
                _logger.LogInformation("Callback_Fetch_Data: Added process to queue. Path: \"" + task.FullPath + "\"");
        }

        public async Task HandleAsync(QueueTask task)
        {
            using (var extendedPlaceholderState = new ExtendedPlaceholderState(task.FullPath))
            {
                if (Directory.Exists(task.FullPath))
                {
                    var isPlaceholder = extendedPlaceholderState.IsPlaceholder;
                    if (isPlaceholder)
                    {
                        // The recursive listing returns files only. For root\a.txt and
                        // root\sub\b.txt, two Download tasks are queued and the subfolders get
                        // none. Each file then takes the file branch below when its task runs.
                        string[] filesInSubDirectories = Directory.GetFiles(task.FullPath, "*", SearchOption.AllDirectories);

                        foreach (string filePath in filesInSubDirectories)
                        {
                            // Skips entries that vanished between the listing and this check.
                            if (FileSystemHelper.FileOrFolderExists(filePath))
                                this.EnqueueTask(new QueueTask { Type = OperationType.Download, FullPath = filePath });
                        }
                    }
                }
                else if (File.Exists(task.FullPath))
                {
                    var isPlaceholder = extendedPlaceholderState.IsPlaceholder;

                    // Placeholders that are not in sync are left as they are, and no log line is
                    // written for them.
                    if (isPlaceholder && extendedPlaceholderState.PlaceholderInfoStandard.InSyncState == Vanara.PInvoke.CldApi.CF_IN_SYNC_STATE.CF_IN_SYNC_STATE_IN_SYNC)
                    {
                        extendedPlaceholderState.HydratePlaceholder();
                        _logger.LogInformation("File '{path}' is hydrated.", task.FullPath);
                    }
                }
                else
                {
                    _logger.LogInformation("Path '{path}' does not exist.", task.FullPath);
                }
            }
        }
    }
}
