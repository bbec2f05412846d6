/*
 * Handles the cloud-filter rename notification for a placeholder. It resolves the old and new
 * local paths and acknowledges moves into the recycle bin, or of excluded files, as successful
 * without syncing them. When the placeholder identity is missing or malformed, it gets a file id
 * from a lookup delegate and writes that id back onto the placeholder. It then sends the change to
 * the move or the rename delegate, chosen by whether the parent folder changed, acknowledges the
 * request with that delegate's outcome, and queues a task for later processing.
 * WatcherServiceHandler sends renames into temporary files to the Office update handler, and
 * CompleteHandle always acknowledges success.
 */
using Microsoft.Extensions.Logging;
using IxreVex.Client.CloudDriveLibrary.Callbacks;
using IxreVex.Client.CloudDriveLibrary.Helpers;
using IxreVex.Client.CloudDriveLibrary.Interfaces;
using IxreVex.Client.CloudDriveLibrary.Interfaces.Callbacks;
using IxreVex.Client.CloudDriveLibrary.Models;
using IxreVex.Client.CloudDriveLibrary.Services;
using IxreVex.Client.Common.Models.DTOs;
using IxreVex.Client.Data.Entities;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Vanara.PInvoke;
using static Vanara.PInvoke.CldApi;
using static Vanara.PInvoke.CldApi.CF_OPERATION_PARAMETERS;

namespace IxreVex.Client.CloudDriveLibrary.Callbacks
{
    /// <summary>
    /// Callback for renaming or moving files.
    /// </summary>
    public class CallbackRenameOrMove : BaseCallback, ICallbackRenameOrMove
    {
        #region Services

        /// <summary>
        /// Supplies CloudDriveContext, whose LocalRootFolder anchors every relative path that
        /// Handle computes.
        /// </summary>
        private readonly IConfigService _configService;
        private readonly ILogger<CallbackRenameOrMove> _logger;
        /// <summary>
        /// Receives OfficeHandler calls from WatcherServiceHandler with the pre-rename path.
        /// </summary>
        private readonly ICallbackFileUpdate _callbackFileUpdate;
        /// <summary>
        /// Supplies the lookup, move and rename delegates, which Handle calls and waits on
        /// synchronously.
        /// </summary>
        private readonly IExternalDelegatesService _externalDelegatesService;
        /// <summary>
        /// Receives a Move or Rename QueueTask after each request that reaches a delegate and is
        /// acknowledged.
        /// </summary>
        private readonly IFileOperationsQueueService _fileOperationsQueueService;

        #endregion

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="logger">Logger service.</param>
        /// <param name="configService">Config service for cloud drive.</param>
        /// <param name="callbackFileUpdate">Callback for file updates.</param>
        /// <param name="externalDelegatesService">Service for external delegates.</param>
        /// <param name="fileOperationsQueueService">Service for file operations queue.</param>
        public CallbackRenameOrMove(
            ILogger<CallbackRenameOrMove> logger,
            IConfigService configService,
            ICallbackFileUpdate callbackFileUpdate,
            IExternalDelegatesService externalDelegatesService,
            IFileOperationsQueueService fileOperationsQueueService
        )
        {
            // A null logger, config service or file-update callback throws at construction; the
            // last two services are stored as given.
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _configService = configService ?? throw new ArgumentNullException(nameof(configService));
            _callbackFileUpdate = callbackFileUpdate ?? throw new ArgumentNullException(nameof(callbackFileUpdate));
            _externalDelegatesService = externalDelegatesService;
            _fileOperationsQueueService = fileOperationsQueueService;
        }

        #region ICallbackRenameOrMove implementatoin

        /// <summary>
        /// Handles the rename or move operation.
        /// </summary>
        /// <param name="CallbackInfo">Callback information.</param>
        /// <param name="CallbackParameters">Callback parameters.</param>
        public void Handle(in CF_CALLBACK_INFO CallbackInfo, in CF_CALLBACK_PARAMETERS CallbackParameters)
        {
            // A single ACK_RENAME operation info is built up front, so every exit, including
            // the early returns and the catch, acknowledges this same request.
            var operationInfo = CloudDriveHelper.CreateOperationInfo(CallbackInfo, CF_OPERATION_TYPE.CF_OPERATION_TYPE_ACK_RENAME);
            try
            {
                // The old path comes from the callback info, meaning the file the filter reported;
                // the new path comes from the TargetPath in the rename parameters.
                var oldFullPath = PathHelper.GetLocalFullPath(_configService.CloudDriveContext, CallbackInfo);

                var newFullPath = PathHelper.GetLocalFullPathFromNormalizedPath(_configService.CloudDriveContext, CallbackParameters.Rename.TargetPath);
                // This relative path goes to both delegates and into the queued task. The
                // separately computed newRelativePathName below goes only to the id lookup.
                var newRelativePath = PathHelper.GetRelativePath(_configService.CloudDriveContext, newFullPath);

                // Only the new path is tested. A match is acknowledged as success before any
                // delegate runs or any task is queued.
                if (IsMovingToRecycleBin(newFullPath))
                {
                    _logger.LogInformation($"Callback_RenameOrMove: Moving to Recycle Bin. Path: \"{oldFullPath}\"");
                    CompleteOperation(operationInfo, true);
                    return;
                }
                // IsExcludedFile is tested on both ends, so a rename from or to an excluded name
                // is acknowledged as success and not synced.
                if (IsExcludedFile(oldFullPath) || IsExcludedFile(newFullPath))
                {
                    _logger.LogInformation($"Callback_RenameOrMove: File excluded. Old path: \"{oldFullPath}\", new path: \"{newFullPath}\"");
                    CompleteOperation(operationInfo, true);
                    return;
                }

                // Normalizing path.
                var oldRelativePath = Path.GetRelativePath(_configService.CloudDriveContext.LocalRootFolder, oldFullPath);
                // Both values are made with Path.GetRelativePath against LocalRootFolder. For
                // example, root C:\Drive and C:\Drive\A\b.txt give A\b.txt.
                var newRelativePathName = Path.GetRelativePath(_configService.CloudDriveContext.LocalRootFolder, newFullPath);

                
                // If fileId is not valid or invalid then get the file id for shared folders synchronously because path given doesn't contain it.
                var fileId = Marshal.PtrToStringUni(CallbackInfo.FileIdentity);
                // A 32-character identity with no hyphen skips the lookup and is used as is. A
                // null value, a short value such as "abc", or any value containing "-" goes
                // through the lookup.
                if (fileId == null || fileId.Length < 32 || fileId.Contains("-"))
                {
                    // This blocks the callback thread on the async lookup, passing the new
                    // relative path first and the old one second. If the lookup returns null,
                    // fileId keeps its original value and processing continues.
                    var result = _externalDelegatesService.ExternalDelegates.OnGetVirtualFileDelegate(newRelativePathName, oldRelativePath).GetAwaiter().GetResult();
                    if (result != null)
                    {
                        fileId = result.Id;

                        // The identity is written on the old path first, and on the new path only
                        // if conversion at the old path fails. After a successful conversion,
                        // Reload is called before and after UpdatePlaceholderIdentity stores
                        // result.Id.
                        using var placeholderStateOld = new ExtendedPlaceholderState(oldFullPath);

                        var wasConverted = placeholderStateOld.ConvertToPlaceholder(false, _logger);
                        if (!wasConverted)
                        {
                            using var placeholderState = new ExtendedPlaceholderState(newFullPath);
                            if (placeholderState.ConvertToPlaceholder(false, _logger))
                            {
                                placeholderState.Reload();
                                placeholderState.UpdatePlaceholderIdentity(result.Id, _logger);
                                placeholderState.Reload();
                            }
                        }
                        else
                        {
                            placeholderStateOld.Reload();
                            placeholderStateOld.UpdatePlaceholderIdentity(result.Id, _logger);
                            placeholderStateOld.Reload();
                        }
                    }
                }

                // Only fileInfo.Name is used, in the rename branch below.
                var fileInfo = new FileInfo(newFullPath);

                // Comparing the parent folders chooses the branch. C:\D\a.txt to C:\D\X\a.txt is a
                // move, and C:\D\a.txt to C:\D\b.txt is a rename. A change of both folder and name
                // is handled as a move.
                if (Path.GetDirectoryName(oldFullPath) != Path.GetDirectoryName(newFullPath))
                {
                    // A missing delegate throws, and the catch below acknowledges the request
                    // as failed.
                    if (_externalDelegatesService.ExternalDelegates.OnMoveLocalDelegate == null)
                    {
                        throw new Exception($"Callback_RenameOrMove: OnMoveLocalDelegate is not defined. Path: \"{newFullPath}\"");
                    }

                    _logger.LogInformation($"Callback_RenameOrMove: Starting move process. Old path: \"{oldFullPath}\", new path: \"{newFullPath}");
                    // This waits synchronously. The request counts as successful only when
                    // result.VirtualFile is non-null.
                    var result = _externalDelegatesService.ExternalDelegates.OnMoveLocalDelegate(fileId, oldFullPath, newFullPath, newRelativePath).GetAwaiter().GetResult();

                    // The acknowledgement is sent before the task is queued, so the filter gets
                    // its answer without waiting for the queued work.
                    CompleteOperation(operationInfo, result.VirtualFile != null);

                    // The Move task carries both full paths, the file id, the operation info and
                    // the delegate result, so the queue handler can act without repeating the
                    // lookup.
                    _fileOperationsQueueService.EnqueueTask(new QueueTask
                    {
                        Type = OperationType.Move,
                        FullPath = newFullPath,
                        RelativePath = newRelativePath,
                        OldFullPath = oldFullPath,
                        VirtualFileId = fileId,
                        OperationInfo = operationInfo,
                        VirtualFileResult = result
                    });
                }
                else
                {
                    // Delay operation if the file is for Office, wait for auto-create .tmp file.
                    if (Path.GetFileName(oldFullPath).ToLower().Contains("new"))
                    {
                        // This pauses the callback thread for 5 seconds whenever the old file name
                        // contains "new" in any casing, for example "New Document.docx".
                        System.Threading.Thread.Sleep(5000);
                    }

                    if (_externalDelegatesService.ExternalDelegates.OnRenameLocalDelegate == null)
                    {
                        throw new Exception($"Callback_RenameOrMove: OnRenameLocalyDelegate is not defined. Path: \"{newFullPath}\"");
                    }

                    _logger.LogInformation($"Callback_RenameOrMove: Starting rename process. Old path: \"{oldFullPath}\", new path: \"{newFullPath}");
                    // The rename delegate gets the new file name alone, along with both full paths
                    // and both relative paths. Success is just a non-null result.
                    var result = _externalDelegatesService.ExternalDelegates.OnRenameLocalDelegate(fileInfo.Name, fileId, newRelativePath, oldFullPath, newFullPath, oldRelativePath).GetAwaiter().GetResult();

                    CompleteOperation(operationInfo, result != null);

                    // The Rename task has the same fields as the Move task, so the queue handler
                    // can tell them apart only by Type.
                    _fileOperationsQueueService.EnqueueTask(new QueueTask
                    {
                        Type = OperationType.Rename,
                        FullPath = newFullPath,
                        RelativePath = newRelativePath,
                        OldFullPath = oldFullPath,
                        VirtualFileId = fileId,
                        OperationInfo = operationInfo,
                        VirtualFileResult = result
                    });
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and the request is acknowledged as failed; it is not
                // rethrown into the native caller.
                _logger.LogError($"Callback_RenameOrMove: Exception caught: " + ex.Message, ex);
                CompleteOperation(operationInfo, false);
            }
        }

        /// <summary>
        /// Handler for the file system watcher.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Renamed event arguments.</param>
        public void WatcherServiceHandler(object sender, RenamedEventArgs e)
        {
            // Both watcher paths pass through the base class's GetLongPath before they are
            // compared and logged.
            var newFullPath = GetLongPath(e.FullPath);
            var oldFullPath = GetLongPath(e.OldFullPath);

            _logger.LogInformation("Callback_RenameOrMove: Handling watcher process. Old path: " + oldFullPath + ", new path: " + newFullPath);

            // Only a rename from a non-temporary name to a temporary one triggers the Office path,
            // and OfficeHandler gets the old, non-temporary path.
            if (IsTemporaryFile(newFullPath) && !IsTemporaryFile(oldFullPath))
            {
                _logger.LogWarning("Callback_RenameOrMove: Handling office update. Old path: " + oldFullPath + ", new path: " + newFullPath);
                _callbackFileUpdate.OfficeHandler(oldFullPath);
            }
        }

        /// <summary>
        /// Handles the completion of the rename or move operation.
        /// </summary>
        /// <param name="CallbackInfo">Callback information.</param>
        /// <param name="CallbackParameters">Callback parameters.</param>
        public void CompleteHandle(in CF_CALLBACK_INFO CallbackInfo, in CF_CALLBACK_PARAMETERS CallbackParameters)
        {
            // No paths are checked here. Every completion callback is acknowledged as successful.
            var operationInfo = CloudDriveHelper.CreateOperationInfo(CallbackInfo, CF_OPERATION_TYPE.CF_OPERATION_TYPE_ACK_RENAME);

            CompleteOperation(operationInfo, true);
        }

        #endregion

        /// <summary>
        /// Completes the given operation.
        /// </summary>
        /// <param name="opInfo">Operation information.</param>
        /// <param name="isSuccess">Whether the operation was successful.</param>
        private void CompleteOperation(CF_OPERATION_INFO opInfo, bool isSuccess)
        {
            // Create wraps the ACKRENAME parameters. A failed request reports
            // STATUS_CLOUD_FILE_UNSUCCESSFUL from the project's NtStatus enum instead of a generic
            // error.
            var transferAck = Create(
                new ACKRENAME
                {
                    Flags = CF_OPERATION_ACK_RENAME_FLAGS.CF_OPERATION_ACK_RENAME_FLAG_NONE,
                    CompletionStatus = isSuccess ? NTStatus.STATUS_SUCCESS : new NTStatus((uint)Models.Enums.NtStatus.STATUS_CLOUD_FILE_UNSUCCESSFUL),
                });

            try
            {
                // Errors from CfExecute are logged and swallowed, so callers, including the catch
                // in Handle, never see an exception from acknowledging.
                CfExecute(ref opInfo, ref transferAck).ThrowIfFailed();
            }
            catch (Exception e)
            {
                _logger.LogError("Callback_RenameOrMove: Exception caught: " + e.Message, e);
            }
        }

        /// <summary>
        /// Checks if the file is moving to the recycle bin.
        /// </summary>
        /// <param name="relativeOrFullPath">Relative or full path of the file.</param>
        /// <returns>True if the file is moving to the recycle bin; otherwise, false.</returns>
        private bool IsMovingToRecycleBin(string relativeOrFullPath)
        {
            // The dot is escaped and the match ignores case, so C:\$RECYCLE.BIN\x.txt matches
            // anywhere in the path, while RecycleXBin does not.
            const string recycleBinRegexPattern = @".*Recycle\.Bin.*";

            // Check the file path using the regex pattern
            if (Regex.IsMatch(relativeOrFullPath, recycleBinRegexPattern, RegexOptions.IgnoreCase))
            {
                return true;
            }

            return false;
        }
    }
}
