/*
 * Reacts to a new folder under the cloud drive by queuing creation tasks for the folder, its
 * direct subfolders and its direct files. Later, each queued folder is turned into a placeholder
 * registered with the remote side. CallbackFolderCreate.Handle hands the path to
 * ProcessFolderAsync on the thread pool, where a semaphore-guarded set of in-progress paths drops
 * duplicate events for the same folder. Folder tasks go to the folder queue and file tasks to the
 * file queue. CallbackFolderCreateHandler.HandleAsync consumes the folder tasks, calling
 * OnFileCreateLocalDelegate and writing the returned identity into the placeholder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using IxreVex.Client.CloudDriveLibrary.Helpers;
using IxreVex.Client.CloudDriveLibrary.Interfaces;
using IxreVex.Client.CloudDriveLibrary.Interfaces.Callbacks;
using IxreVex.Client.CloudDriveLibrary.Models;
using IxreVex.Client.Common.Helpers;
using IxreVex.Client.Common.Models;
using IxreVex.Client.Common.Models.DTOs;
using Vanara.PInvoke;
using static Vanara.PInvoke.CldApi;
using FileSystemHelper = IxreVex.Client.CloudDriveLibrary.Helpers.FileSystemHelper;

namespace IxreVex.Client.CloudDriveLibrary.Callbacks
{
    public class CallbackFolderCreate : BaseCallback, ICallbackFolderCreate
    {
        private readonly IFolderOperationsQueueService _folderOperationsQueueService;
        private readonly IFileOperationsQueueService _fileOperationsQueueService;
        private readonly IConfigService _configService;
        private readonly ILogger<CallbackFolderCreate> _logger;
        /// <summary>
        /// These are the folder paths currently being processed. The set is read and changed only
        /// while _semaphore is held, because several ProcessFolderAsync calls can run at once.
        /// </summary>
        private readonly HashSet<string> _processingFolders = new HashSet<string>();
        /// <summary>
        /// With an initial and maximum count of 1, this works as an async lock over
        /// _processingFolders.
        /// </summary>
        private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);
        
        public CallbackFolderCreate(IFolderOperationsQueueService folderOperationsQueueService, IFileOperationsQueueService fileOperationsQueueService,
            IExternalDelegatesService externalDelegatesService, IConfigService configService,
            ILogger<CallbackFolderCreate> logger)
        {
            _folderOperationsQueueService = folderOperationsQueueService ?? throw new ArgumentNullException(nameof(folderOperationsQueueService));
            _fileOperationsQueueService = fileOperationsQueueService;
            _configService = configService ?? throw new ArgumentNullException(nameof(configService));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public void Handle(object sender, FileSystemEventArgs e)
        {
            // The watcher callback returns at once and the task is not awaited, so processing
            // overlaps with later watcher events.
            Task.Run(async () =>
            {
                await ProcessFolderAsync(e.FullPath);
            });
        }

        private async Task ProcessFolderAsync(string folderPath)
        {
            await _semaphore.WaitAsync();
            try
            {
                // A second event for a path that is still being processed is dropped, so the
                // folder is not enqueued twice at the same time.
                if (_processingFolders.Contains(folderPath))
                {
                    return;
                }

                _processingFolders.Add(folderPath);
            }
            finally
            {
                _semaphore.Release();
            }

            // Any exception from the outer try is held here so that it can be rethrown, with its
            // original stack trace, only after the path has been removed from _processingFolders.
            ExceptionDispatchInfo capturedException = null;
            
            try
            {
                
                FileInfo fileInfo = new FileInfo(folderPath);
                string relativePath = PathHelper.GetRelativePath(_configService.CloudDriveContext, folderPath);

                // Excluded folders, and folders that are gone by the time this runs, produce no
                // tasks.
                if (IsExcludedFile(folderPath, fileInfo.Attributes) || !FileSystemHelper.FileOrFolderExists(folderPath))
                {
                    _logger.LogInformation($"Callback_Folder_Create: File excluded. Path: \"{folderPath}\"");
                    
                    return;
                }

                // A folder whose relative path equals its own top-level folder is deleted instead
                // of synced. The non-recursive Directory.Delete throws if the folder is not empty,
                // and that exception reaches the outer catch.
                if (PathUtility.GetTopLevelFolder(relativePath) == relativePath)
                {
                    Directory.Delete(folderPath);
                    
                    return;
                }

                try
                {
                    // Only the direct subfolders are listed, with the folder itself prepended, so
                    // deeper levels are not enqueued by this call.
                    IEnumerable<string> directories = Directory.GetDirectories(folderPath, "*", SearchOption.TopDirectoryOnly).Prepend(folderPath);

                    _folderOperationsQueueService.EnqueueTask(new QueueTask
                        {Type = OperationType.FolderCreate, FullPath = folderPath, RelativePath = relativePath});

                    foreach (string subfolderPath in directories)
                    {
                        relativePath = PathHelper.GetRelativePath(_configService.CloudDriveContext, subfolderPath);

                        _folderOperationsQueueService.EnqueueTask(new QueueTask
                            {Type = OperationType.FolderCreate, FullPath = subfolderPath, RelativePath = relativePath});
                    }

                    // Only the files directly inside the folder are queued, as FileCreate tasks on
                    // the file queue rather than the folder queue.
                    foreach (string filePath in Directory.GetFiles(folderPath, "*", SearchOption.TopDirectoryOnly))
                    {
                        relativePath = PathHelper.GetRelativePath(_configService.CloudDriveContext, filePath);

                        string extension = Path.GetExtension(filePath);

                        _fileOperationsQueueService.EnqueueTask(new QueueTask
                            {Type = OperationType.FileCreate, FullPath = filePath, RelativePath = relativePath});
                    }

                    _logger.LogInformation($"Callback_Folder_Create: Processed folder and contents: \"{folderPath}\"");
                }
                catch (Exception ex)
                {
                    // Errors while listing or enqueuing are logged and swallowed here, for example
                    // a folder removed during enumeration, so they are never rethrown from the
                    // finally block.
                    _logger.LogError(ex, $"Callback_Folder_Create: Exception thrown. Path: \"{folderPath}\"");
                }
            }
            catch (Exception ex)
            {
                capturedException = ExceptionDispatchInfo.Capture(ex);
            }finally{
                // This runs on every exit, including the early returns, so a path is never left
                // stuck in the set; the captured exception is rethrown only after the removal.
                await _semaphore.WaitAsync();
                _processingFolders.Remove(folderPath);
                _semaphore.Release();
                
                capturedException?.Throw();
            }
        }
    }

    public class CallbackFolderCreateHandler : IQueueTaskHandler<CallbackFolderCreate>
    {
        private readonly ILogger<CallbackFolderCreateHandler> _logger;
        private readonly IExternalDelegatesService _externalDelegatesService;

        public CallbackFolderCreateHandler(ILogger<CallbackFolderCreateHandler> logger, IExternalDelegatesService externalDelegatesService)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _externalDelegatesService = externalDelegatesService ?? throw new ArgumentNullException(nameof(externalDelegatesService));
        }

        public async Task HandleAsync(QueueTask task)
        {
            try
            {
                // Without OnFileCreateLocalDelegate the folder cannot be registered, so the task
                // fails before any placeholder work.
                if (_externalDelegatesService.ExternalDelegates.OnFileCreateLocalDelegate == null)
                {
                    throw new Exception("Callback_Folder_Create: OnFileCreateLocalDelegate is not defined. Path: \"" + task.FullPath + "\"");
                }

                _logger.LogInformation("Callback_Folder_Create: Started process. Path: \"" + task.FullPath + "\"");

                using (ExtendedPlaceholderState localPlaceholder = new ExtendedPlaceholderState(task.FullPath))
                {
                    // Any conversion failure throws, and the exception reaches the queue through
                    // the rethrow at the end.
                    if (!localPlaceholder.ConvertToPlaceholder(false, _logger))
                    {
                        throw new Exception("Callback_Folder_Create: Convert to placeholder failed. Path: \"" + task.FullPath + "\"");
                    }

                    FileLocalCreateResultDto fileLocalCreateResultDto = await _externalDelegatesService.ExternalDelegates.OnFileCreateLocalDelegate.Invoke(task.FullPath, task.RelativePath);

                    // A null result leaves the folder converted to a placeholder, but without an
                    // identity and without being marked in sync.
                    if (fileLocalCreateResultDto != null)
                    {

                        // When the remote side reports that the item already exists, or returns no
                        // VirtualFile, the method returns before any identity or sync state is
                        // written.
                        if (fileLocalCreateResultDto.IsAlreadyExist || fileLocalCreateResultDto.VirtualFile == null)
                        {
                            _logger.LogCritical("CallbackFolderCreateHandler ALREADY exist RETURN {fullpath}", task.FullPath);
                            return;
                        }

                        VirtualFileDto virtualFile = fileLocalCreateResultDto.VirtualFile;

                        // Reload is called both before and after the updates. The identity written
                        // is the VirtualFile's InternalName, and the folder is then marked in
                        // sync.
                        localPlaceholder.Reload();
                        localPlaceholder.UpdatePlaceholderIdentity(virtualFile.InternalName, _logger);
                        localPlaceholder.SetInSyncState(CF_IN_SYNC_STATE.CF_IN_SYNC_STATE_IN_SYNC);
                        localPlaceholder.Reload();
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
