/*
 * Runs folder-create tasks from a queue whose worker limit of one is passed to the base queue,
 * sending each FolderCreate task to the injected handler. Other task types are neither handled nor
 * logged. When the handler call fails, the failure is logged, the retry count is raised and the
 * task is requeued.
 */
using Microsoft.Extensions.Logging;
using IxreVex.Client.CloudDriveLibrary.Callbacks;
using IxreVex.Client.CloudDriveLibrary.Interfaces;
using IxreVex.Client.CloudDriveLibrary.Models;
using System;
using System.IO;
using System.Threading.Tasks;

namespace IxreVex.Client.CloudDriveLibrary.Services
{
    // Folder operations can not be done at the same time, that is why the MaxWorkerTreads is 1
    public class FolderOperationsQueueService : BaseQueueService, IFolderOperationsQueueService
    {
        private const int MaxWorkerTreads = 1;
        private const int MaxNumberOfRetries = 5;

        private readonly ILogger<FolderOperationsQueueService> _logger;
        private readonly IQueueTaskHandler<CallbackFolderCreate> _callbackFolderCreateHandler;

        public FolderOperationsQueueService(
            ILogger<FolderOperationsQueueService> logger,
            IQueueTaskHandler<CallbackFolderCreate> callbackFolderCreateHandler
            )
            : base(logger, MaxWorkerTreads)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _callbackFolderCreateHandler = callbackFolderCreateHandler ?? throw new ArgumentNullException(nameof(callbackFolderCreateHandler));
        }

        public override async Task InvokeTaskMethodAsync(QueueTask task)
        {
            string logProcessName = string.Empty;
            var folderName = new DirectoryInfo(task.FullPath).Name;

            try
            {
                switch (task.Type)
                {
                    // FolderCreate is the only type with work here. Any other type falls through
                    // the switch, and the task finishes without effect.
                    case OperationType.FolderCreate:
                        logProcessName = "Folder_Create";
                        await _callbackFolderCreateHandler.HandleAsync(task);
                        break;
                }
            }
            catch (Exception ex)
            {
                _logger.LogError($"Callback_{logProcessName}: Process failed. Path: \"{task.FullPath}\", message: \"{ex.Message}\"", ex);

                // The failed task is put back with its retry count one higher, as the download
                // queue also does.
                task.NumberOfRetries++;

                EnqueueTask(task);
            }
        }

        /// <summary>
        /// Logs the enqueue only for FolderCreate, matching the one type the worker handles.
        /// </summary>
        public override void OnTaskEnqueue(QueueTask task)
        {
            switch (task.Type)
            {
                case OperationType.FolderCreate:
                    _logger.LogInformation("Callback_Folder_Create: Added process to queue. Path: \"" + task.FullPath + "\"");
                    break;
            }
        }
    }
}
