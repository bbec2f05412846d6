using Microsoft.Extensions.Logging;
using IxreVex.Client.CloudDriveLibrary.Interfaces;
using IxreVex.Client.CloudDriveLibrary.Models;
using System;
using System.Linq;
using System.Threading.Tasks;
using IxreVex.Client.CloudDriveLibrary.Callbacks;

namespace IxreVex.Client.CloudDriveLibrary.Services
{
    /// <summary>
    /// Queue for file create, file update and placeholder update (and EndUpload) tasks, with at most two workers.
    /// </summary>
    public class FileOperationsQueueService : BaseQueueService, IFileOperationsQueueService
    {
        private const int MaxWorkerTreads = 2;

        private readonly ILogger<FileOperationsQueueService> _logger;
        private readonly IFolderOperationsQueueService _folderOperationsQueueService;
        private readonly IQueueTaskHandler<CallbackFileCreate> _callbackFileCreateHandler;
        private readonly IQueueTaskHandler<CallbackFileUpdate> _callbackFileUpdateHandler;
        private readonly IQueueTaskHandler<PlaceholderUpdateHandler> _placeholderUpdateHandler;

        public FileOperationsQueueService(
            ILogger<FileOperationsQueueService> logger,
            IFolderOperationsQueueService folderOperationsQueueService,
            IQueueTaskHandler<CallbackFileCreate> callbackFileCreateHandler,
            IQueueTaskHandler<CallbackFileUpdate> callbackFileUpdateHandler,
            IQueueTaskHandler<PlaceholderUpdateHandler> placeholderUpdateHandler)
            : base(logger, MaxWorkerTreads)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _folderOperationsQueueService = folderOperationsQueueService ?? throw new ArgumentNullException(nameof(folderOperationsQueueService));
            _callbackFileCreateHandler = callbackFileCreateHandler ?? throw new ArgumentNullException(nameof(callbackFileCreateHandler));
            _callbackFileUpdateHandler = callbackFileUpdateHandler ?? throw new ArgumentNullException(nameof(callbackFileUpdateHandler));
            _placeholderUpdateHandler = placeholderUpdateHandler ?? throw new ArgumentNullException(nameof(placeholderUpdateHandler));
        }

        public override async Task InvokeTaskMethodAsync(QueueTask task)
        {
            string logProcessName = string.Empty;

            try
            {
                // Task types not listed here fall through and are neither handled nor requeued.
                switch (task.Type)
                {
                    case OperationType.FileCreate:
                        logProcessName = "File_Create";
                        await _callbackFileCreateHandler.HandleAsync(task);       // Use the common function
                        break;

                    case OperationType.FileUpdate:
                        logProcessName = "File_Update";
                        await _callbackFileUpdateHandler.HandleAsync(task);      // Use the common function
                        break;

                    // EndUpload retries the placeholder update that followed a server command.
                    case OperationType.PlaceholderUpdate:
                    case OperationType.EndUpload:
                        logProcessName = "Placeholder_Update";
                        await _placeholderUpdateHandler.HandleAsync(task);      // Use the common function
                        break;

                }
            }
            catch (Exception ex)
            {
                _logger.LogError($"Callback_{logProcessName}: Process failed. Path: \"{task.FullPath}\", message: \"{ex.Message}\"", ex);

                task.NumberOfRetries++;

                // Failed tasks are requeued with no retry cap, like in the other queues.
                EnqueueTask(task);
            }
        }

        public override void OnTaskEnqueue(QueueTask task)
        {
            switch (task.Type)
            {
                case OperationType.FileCreate:
                    _logger.LogInformation("Callback_File_Create: Added process to queue. Path: \"" + task.FullPath + "\"");

                    // https://learn.microsoft.com/en-us/windows/win32/api/cfapi/nf-cfapi-cfcreateplaceholders
                    // The platform may call the CF_CALLBACK_TYPE_NOTIFY_FILE_OPEN_COMPLETION callback synchronously during the call to CfCreatePlaceholders. 
                    // The caller should not block this operation, or else CfCreatePlaceholders will not exit.
                    // So, we exclude the file from the next update
                    var fileUpdateQueueTask = new QueueTask { Type = OperationType.FileUpdate, FullPath = task.FullPath };
                    // For 5000 ms, FileUpdate tasks for this path are ignored. This stops the
                    // update callback raised while the placeholder is created from being
                    // processed.
                    AddToIgnoreList(fileUpdateQueueTask, TimeSpan.FromMilliseconds(5000));
                    break;

                case OperationType.FileUpdate:
                    _logger.LogInformation("Callback_File_Update: Added process to queue. Path: \"" + task.FullPath + "\"");
                    break;

                case OperationType.Rename:
                case OperationType.Move:
                    _logger.LogInformation("Callback_RenameOrMove: Added process to queue. Path: \"" + task.FullPath + "\"");
                    // Only Move adds ignore entries here. Rename adds nothing in this method.
                    if (task.Type == OperationType.Move)    // for rename we simply dont process the next update event
                    {
                        AddFileOrFolderToIgnoreList(task.OldFullPath, task.FullPath); // All the renames result in a update callback as well, since we cant handle one in the rename callback we need to exclude them
                    }
                    break;

                case OperationType.PlaceholderUpdate:
                case OperationType.EndUpload:
                    _logger.LogInformation("Callback_PlaceholderUpdate: Added process to queue. Path: \"" + task.FullPath + "\"");
                    break;
            }
        }

        /// <summary>
        /// The check runs against the old path while entries are recorded under the new path. So
        /// the item must still exist at oldFullPath when this is called. A null duration is passed
        /// through to the base queue as given.
        /// </summary>
        public void AddFileOrFolderToIgnoreList(string oldFullPath, string fullPath, TimeSpan? duration = null)
        {
            try
            {
                // If neither path kind exists, only a warning is logged and nothing is ignored.
                if (Directory.Exists(oldFullPath))
                {
                    AddDirectoryContentsToIgnoreList(oldFullPath, fullPath, duration);
                    _logger.LogDebug($"Added folder contents to ignore list: {fullPath}");
                }
                else if (File.Exists(oldFullPath))
                {
                    // A moved file shows up as a create at its new location, so FileCreate is what
                    // gets ignored.
                    var queueTask = new QueueTask
                    {
                        Type = OperationType.FileCreate, // Precaution for random events
                        FullPath = fullPath
                    };
                    AddToIgnoreList(queueTask, duration);

                    _logger.LogDebug($"Added file to ignore list: {fullPath}");
                }
                else
                {
                    _logger.LogWarning($"Path not found, cannot add to ignore list: {fullPath}");
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"Error adding path to ignore list: {fullPath}");
            }
        }


        /// <summary>
        /// This function is because we move directories for callback Rename/Move.
        /// Since we cant block explorer from creating new files, we move the folders, create the empty files, 
        /// ignore callbacks of the empty files, and add subsequent operations to the queue.
        /// </summary>
        private void AddDirectoryContentsToIgnoreList(string oldDirectoryPath, string directoryPath, TimeSpan? duration)
        {
            // The folder itself is ignored in the folder queue, while its files are ignored in
            // this queue.
            _folderOperationsQueueService.AddToIgnoreList(new QueueTask { Type = OperationType.FolderCreate, FullPath = directoryPath }, duration);

            try
            {
                foreach (var file in Directory.GetFiles(oldDirectoryPath))
                {
                    var relativePath = Path.GetRelativePath(oldDirectoryPath, file);
                    // Example: moving C:\A\x.txt to under C:\B gives a relative path of x.txt and
                    // a new path of C:\B\x.txt.
                    var newPath = Path.Combine(directoryPath, relativePath);
                    var queueTask = new QueueTask
                    {
                        Type = OperationType.FileCreate, // Precaution for random events
                        FullPath = newPath
                    };
                    AddToIgnoreList(queueTask, duration);
                }

                foreach (var directory in Directory.GetDirectories(oldDirectoryPath))
                {
                    var relativePath = Path.GetRelativePath(oldDirectoryPath, directory);
                    var newPath = Path.Combine(directoryPath, relativePath);
                    // Recurses into subfolders. A failure in one subtree is logged, and the rest
                    // of that level's loop is skipped.
                    AddDirectoryContentsToIgnoreList(directory, newPath, duration);
                }
            }
            catch(Exception ex)
            {
                _logger.LogWarning(ex, "Error happened while adding moving files to ignore list. Path:" + directoryPath);
            }
        }
    }
}
