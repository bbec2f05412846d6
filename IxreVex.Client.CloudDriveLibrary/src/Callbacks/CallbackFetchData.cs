/*
 * Serves cloud-files fetch-data callbacks. For each hydration request it resolves the placeholder
 * and asks an external delegate to download the file to a temporary path. It then streams that
 * file into the placeholder in 1 MB chunks through CfExecute and completes or cancels the request.
 * Cancel notifications reach a running fetch through a CancellationTokenSource that Handle
 * registers per transfer key, and a user abort also blocks new requests for that path for one
 * second. Paths that cannot be dehydrated after an offline, empty or canceled fetch stay in a
 * shared list that DehydrateAll retries every five seconds, and reconnecting also runs it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

using Microsoft.Extensions.Logging;

using IxreVex.Client.CloudDriveLibrary.Helpers;
using IxreVex.Client.CloudDriveLibrary.Interfaces;
using IxreVex.Client.CloudDriveLibrary.Interfaces.Callbacks;
using IxreVex.Client.CloudDriveLibrary.Models;
using IxreVex.Client.CloudDriveLibrary.Models.Enums;
using IxreVex.Client.Common.Enums;
using IxreVex.Client.Common.Interfaces;
using IxreVex.Client.Common.Models;
using IxreVex.Client.Common.Models.Toasts;
using IxreVex.Client.Infrastructure.Interfaces;

using Vanara.PInvoke;

namespace IxreVex.Client.CloudDriveLibrary.Callbacks
{
    /// <summary>
    /// Represents a callback for fetching data.
    /// </summary>
    public class CallbackFetchData : ICallbackFetchData, ICallbackHandler, ICallbackCancelHandler
    {
        private readonly IConfigService _configService;
        private readonly IExternalDelegatesService _externalDelegatesService;
        private readonly ILogger<CallbackFetchData> _logger;
        /// <summary>
        /// After a user abort, Handle completes any new request for the same path as canceled until
        /// this much time has passed since the abort.
        /// </summary>
        private static readonly TimeSpan UserCancelWindow = TimeSpan.FromSeconds(1);
        /// <summary>
        /// An entry exists only while Handle is running OnFetchDataAsync for that transfer key, so
        /// Cancel can find the token of the fetch in progress.
        /// </summary>
        private readonly ConcurrentDictionary<CldApi.CF_TRANSFER_KEY, CancellationTokenSource> _fetchCancellations = new();

        /// <summary>
        /// Maps a path to the time of its last user abort, with case-insensitive keys. An entry is
        /// removed only when a later Handle call finds it older than UserCancelWindow.
        /// </summary>
        private readonly ConcurrentDictionary<string, DateTimeOffset> _userCanceledFiles
            = new(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Receives a Download task for the path after each fetch whose data was fully transferred.
        /// </summary>
        private readonly IDownloadQueueService _downloadQueueService;
        private readonly IInternetConnectionMonitorService _internetConnectionMonitorService;
        private readonly IWindowsProcessHandlerService _windowsProcessHandlerService;
        private readonly INotificationService _notificationService;

        /// <summary>
        /// Holds paths whose dehydration failed so they can be retried. Callback threads and the
        /// connectivity handler all use it, and writes take a lock on the list itself.
        /// </summary>
        private readonly List<string> _pathsToDehydrate = [];

        /// <summary>
        /// Initializes a new instance of the <see cref="CallbackFetchData"/> class.
        /// </summary>
        /// <param name="configService">The configuration service.</param>
        /// <param name="externalDelegatesService">The external delegates service.</param>
        /// <param name="logger">The logger.</param>
        /// <exception cref="System.ArgumentNullException">
        /// Thrown when one or more required services are null.
        /// </exception>
        public CallbackFetchData(
            IConfigService configService,
            IExternalDelegatesService externalDelegatesService,
            ILogger<CallbackFetchData> logger,
            IDownloadQueueService downloadQueueService,
            IInternetConnectionMonitorService internetConnectionMonitorService,
            IWindowsProcessHandlerService windowsProcessHandlerService,
            INotificationService notificationService)
        {
            _configService = configService ?? throw new ArgumentNullException(nameof(configService));
            _externalDelegatesService = externalDelegatesService ?? throw new ArgumentNullException(nameof(externalDelegatesService));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _downloadQueueService = downloadQueueService ?? throw new ArgumentNullException(nameof(downloadQueueService));
            _internetConnectionMonitorService = internetConnectionMonitorService ?? throw new ArgumentNullException(nameof(internetConnectionMonitorService));
            _windowsProcessHandlerService = windowsProcessHandlerService ?? throw new ArgumentNullException(nameof(windowsProcessHandlerService));
            _notificationService = notificationService ?? throw new ArgumentNullException(nameof(notificationService));

            // Subscribe to connectivity events:
            _internetConnectionMonitorService.ConnectionStatusChanged += async (isConnected) =>
            {
                // The handler contains no await, so DehydrateAll runs on the thread that raises
                // the event and returns only once the list is empty.
                if (isConnected && _pathsToDehydrate.Count > 0)
                {
                    DehydrateAll();
                }
            };
        }

        /// <summary>
        /// Event handler for Callback Fetch Data events.
        /// Runs the data fetching process for the requested file.
        /// </summary>
        /// <param name="CallbackInfo">Provides information about the callback event.</param>
        /// <param name="CallbackParameters">Provides parameters associated with the callback event.</param>
        public void Handle(in CldApi.CF_CALLBACK_INFO CallbackInfo, in CldApi.CF_CALLBACK_PARAMETERS CallbackParameters)
        {
            // The file identity stored with the placeholder is read back as a Unicode string and
            // passed on to the external delegates.
            var virtualFileId = Marshal.PtrToStringUni(CallbackInfo.FileIdentity);
            var relativePath = PathHelper.GetRelativePath(_configService.CloudDriveContext, CallbackInfo);

            // This single operation info is used both for the chunked data transfers and for the
            // final completion call.
            var opInfo = CloudDriveHelper.CreateOperationInfo(CallbackInfo, CldApi.CF_OPERATION_TYPE.CF_OPERATION_TYPE_TRANSFER_DATA);

            _logger.LogInformation("Handling fetch data operation. VirtualFileId: {VirtualFileId}, RelativePath: {RelativePath}, Offset: {Offset}, Length: {Length}",
                virtualFileId, relativePath, CallbackParameters.FetchData.RequiredFileOffset, CallbackParameters.FetchData.RequiredLength);

            // Cancel stores aborts under the same NormalizedPath, so this lookup matches paths
            // recorded there.
            var path = CallbackInfo.NormalizedPath;

            // Suppose an abort is recorded at 12.0 s. A request at 12.4 s gives a delta of 0.4 s,
            // which is under 1 s, so it is refused. A request at 13.5 s drops the entry and
            // continues.
            if (_userCanceledFiles.TryGetValue(path, out var ts))
            {
                var delta = DateTimeOffset.UtcNow - ts;
                if (delta < UserCancelWindow)
                {
                    _logger.LogWarning(
                        "Fetch data operation canceled by period {delta} less then {UserCancelWindow}. NormalizedPath: {Path}",
                        delta,
                        UserCancelWindow,
                        CallbackInfo.NormalizedPath);

                    CompleteOperation(opInfo, NtStatus.STATUS_CLOUD_FILE_REQUEST_CANCELED);

                    return;
                }

                // The window has passed, so the entry is removed and this request is fetched
                // normally.
                _userCanceledFiles.TryRemove(path, out _);
            }

            // The token is registered before fetching so that a Cancel arriving mid-fetch can
            // signal it. A leftover source for the same key is replaced.
            var cts = new CancellationTokenSource();
            _fetchCancellations[CallbackInfo.TransferKey] = cts;
            try
            {
                // OnFetchDataAsync blocks until the fetch ends, so the cleanup in finally runs
                // only after all data has been written or the request completed.
                OnFetchDataAsync(opInfo, relativePath, CallbackParameters.FetchData.RequiredFileOffset, CallbackParameters.FetchData.RequiredLength, virtualFileId, CallbackInfo, cts.Token);
            }
            finally
            {
                // Once the entry is gone, a Cancel for this transfer key only logs that no source
                // was found.
                _fetchCancellations.TryRemove(CallbackInfo.TransferKey, out _);
                cts.Dispose();
            }
        }

        /// <summary>
        /// Handles cancel notifications from CldApi. We propagate user-initiated cancel to the running task.
        /// </summary>
        public void Cancel(in CldApi.CF_CALLBACK_INFO CallbackInfo, in CldApi.CF_CALLBACK_PARAMETERS CallbackParameters)
        {
            // Vanara.PInvoke.CldApi.CF_CALLBACK_CANCEL_FLAGS can be: CF_CALLBACK_CANCEL_FLAG_IO_TIMEOUT, CF_CALLBACK_CANCEL_FLAG_IO_ABORTED.
            var key = CallbackInfo.TransferKey;
            var flags = CallbackParameters.Cancel.Flags;

            // An aborted I/O is treated as a user cancel and a timeout separately. If both flags
            // are set, the abort branch wins.
            bool userCancel = flags.HasFlag(CldApi.CF_CALLBACK_CANCEL_FLAGS.CF_CALLBACK_CANCEL_FLAG_IO_ABORTED);
            bool timeoutCancel = flags.HasFlag(CldApi.CF_CALLBACK_CANCEL_FLAGS.CF_CALLBACK_CANCEL_FLAG_IO_TIMEOUT);

            if (_fetchCancellations.TryGetValue(key, out var cts))
            {
                if (userCancel)
                {
                    _logger.LogWarning("Fetch data operation canceled by user. NormalizedPath: {Path}", CallbackInfo.NormalizedPath);
                    // Signalling the token makes the fetch throw at its next cancellation check,
                    // either between chunks or inside the download delegate.
                    cts.Cancel();

                    var normalizedPath = CallbackInfo.NormalizedPath;

                    // This timestamp starts the UserCancelWindow that Handle checks for later
                    // requests on this path.
                    _userCanceledFiles[normalizedPath] = DateTimeOffset.UtcNow;
                }
                else if (timeoutCancel)
                {
                    // A timeout is only logged. The token is not signalled, so the running fetch
                    // continues.
                    _logger.LogWarning("Fetch data operation stopped because timeout. NormalizedPath: {Path}", CallbackInfo.NormalizedPath);
                    // Keep _userCanceledFiles[path]
                }
            }
            else
            {
                // This is reached when the cancel arrives after Handle has already removed the
                // key, or for a transfer this instance never registered.
                _logger.LogWarning(
                    "Cancel received but no Canncelation token source found. NormalizedPath: {Path}, TransferKey: {TransferKey}",
                    CallbackInfo.NormalizedPath,
                    key);
            }
        }


        /// <summary>
        /// Handles the data fetching process. 
        /// Downloads data from the server according to the specified offset and length, 
        /// and writes it to the local file using CfExecute.
        /// </summary>
        /// <param name="opInfo">Defines the context for the placeholder operation.</param>
        /// <param name="relativePath">Specifies the relative path of the file on the cloud drive.</param>
        /// <param name="fileOffset">Indicates the offset within the file to start data download.</param>
        /// <param name="fileLength">Defines the length of the data required to be fetched.</param>
        /// <param name="virtualFileId">The unique identifier of the file on the cloud drive.</param>
        /// <param name="callbackInfo">Contains all supplemental metadata necessary for callback operations.</param>
        private void OnFetchDataAsync(
            CldApi.CF_OPERATION_INFO opInfo,
            string relativePath,
            long fileOffset,
            long fileLength,
            string virtualFileId,
            CldApi.CF_CALLBACK_INFO callbackInfo,
            CancellationToken cancellationToken)
        {
            // This check is outside the try, so the exception is not handled by the catch blocks
            // below and leaves through Handle.
            cancellationToken.ThrowIfCancellationRequested();

            // It starts empty so the catch blocks still have a value to log and pass on if path
            // resolution throws.
            var fullPath = string.Empty;
            try
            {
                // Resolve the local path from the callback info
                fullPath = PathHelper.GetLocalFullPath(_configService.CloudDriveContext, callbackInfo);

                _logger.LogInformation($"Fetching data for file. VirtualFileId: {virtualFileId}, RelativePath: {relativePath}, Offset: {fileOffset}, Length: {fileLength}");

                using var state = new ExtendedPlaceholderState(fullPath);

                // Only a request starting at offset 0 on a file without content is fetched. A
                // request at offset 4096, for example, returns without transferring or completing
                // anything.
                if (ExtendedPlaceholderState.HasContent(fullPath) || fileOffset != 0)
                {
                    return;
                }

                // When offline, any Office process holding the file is stopped and the user is
                // notified. The placeholder is dehydrated or queued for retry, and the request is
                // completed as canceled.
                if (!_internetConnectionMonitorService.IsConnected)
                {
                    var fileName = Path.GetFileName(fullPath);

                    if (MSOfficePropertiesContainer.OfficeExtensions.Contains(Path.GetExtension(fullPath)))
                    {
                        _windowsProcessHandlerService.KillActiveOfficeProcessWithOpenedFilePath(fullPath);
                    }
                    _notificationService.HandleNotification(new FileOperationError("l_download", fileName, true, NotificationSeverity.Normal));
                    DehydrateOrQueueForRetry(fullPath, state);

                    CompleteOperation(opInfo, NtStatus.STATUS_CLOUD_FILE_REQUEST_CANCELED);

                    return;
                }

                // Call the delegate to fetch the file from the server
                var fetchedFilePath = _externalDelegatesService.ExternalDelegates.OnFetchDataDelegate.Invoke(
                    relativePath,
                    fileOffset,
                    (int)fileLength,
                    virtualFileId,
                    fullPath,
                    percentage => UpdateProgressHandler(callbackInfo, percentage, fileLength),
                    cancellationToken
                ).Result;

                // An empty or whitespace result means the delegate produced no file. This is
                // handled like the offline case, but without the notification.
                if (string.IsNullOrWhiteSpace(fetchedFilePath))
                {
                    if (MSOfficePropertiesContainer.OfficeExtensions.Contains(Path.GetExtension(fullPath)))
                    {
                        _windowsProcessHandlerService.KillActiveOfficeProcessWithOpenedFilePath(fullPath);
                    }

                    DehydrateOrQueueForRetry(fullPath, state);

                    CompleteOperation(opInfo, NtStatus.STATUS_CLOUD_FILE_REQUEST_CANCELED);

                    return;
                }

                try
                {
                    // The temporary file is read from its start, and each chunk is written at
                    // currentOffset, which begins at fileOffset. For example, a 2.5 MB file is
                    // written as 1 MB at 0, 1 MB at 1048576 and 0.5 MB at 2097152.
                    using var fileStream = new FileStream(fetchedFilePath, FileMode.Open, FileAccess.Read);
                    const int chunkSize = 1024 * 1024; // 1MB per chunk
                    var buffer = new byte[chunkSize];
                    var currentOffset = fileOffset;
                    int bytesRead;

                    // Cancellation is checked after each read, so an abort stops the transfer at
                    // the next 1 MB boundary.
                    while ((bytesRead = fileStream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        cancellationToken.ThrowIfCancellationRequested();

                        // CfExecute takes an unmanaged buffer, so each chunk is copied into
                        // freshly allocated native memory. That memory is freed after every call,
                        // even when the call fails.
                        var nativeBuffer = Marshal.AllocHGlobal(bytesRead);
                        try
                        {
                            Marshal.Copy(buffer, 0, nativeBuffer, bytesRead);

                            var opParams = CldApi.CF_OPERATION_PARAMETERS.Create(
                                new CldApi.CF_OPERATION_PARAMETERS.TRANSFERDATA
                                {
                                    Buffer = nativeBuffer,
                                    Offset = currentOffset,
                                    Length = bytesRead,
                                    Flags = CldApi.CF_OPERATION_TRANSFER_DATA_FLAGS.CF_OPERATION_TRANSFER_DATA_FLAG_NONE,
                                    CompletionStatus = new Vanara.PInvoke.NTStatus((uint)NtStatus.STATUS_SUCCESS)
                                }
                            );

                            // A failed HRESULT becomes an exception here. The general catch then
                            // completes the request as canceled.
                            CldApi.CfExecute(ref opInfo, ref opParams).ThrowIfFailed();
                        }
                        finally
                        {
                            Marshal.FreeHGlobal(nativeBuffer);
                        }

                        currentOffset += bytesRead;
                    }

                    _logger.LogInformation($"Successfully fetched file: {fullPath}");
                    // GetAwaiter only obtains an awaiter. The returned task is not awaited, so its
                    // outcome is not observed here.
                    _externalDelegatesService.ExternalDelegates.OnFetchDataSuccessfulDelegate.Invoke(
                        virtualFileId, relativePath, fileOffset, (int)fileLength, fullPath)
                    .GetAwaiter();
                }
                finally
                {
                    // Clean up the temporary file
                    try
                    {
                        // The temporary file is deleted whether the transfer finished or threw. A
                        // failed delete is only logged.
                        File.Delete(fetchedFilePath);
                        _logger.LogInformation($"Successfully deleted temporary file: {fetchedFilePath}");
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "Failed to delete temporary file: {TempPath}", fetchedFilePath);
                    }
                }

                // This is reached only after the chunk loop and the success delegate, never on the
                // early returns above.
                _downloadQueueService.EnqueueTask(
                        new QueueTask()
                        {
                            Type = OperationType.Download,
                            FullPath = fullPath
                        });
            }
            catch (OperationCanceledException cEx)
            {
                // The external side is told about the cancel, the path is queued for dehydration
                // and drained, and the request is then completed as canceled.
                _logger.LogInformation("Fetch data canceled for {FullPath}: {Message}", fullPath, cEx.Message);
                CancelationOperation(virtualFileId, relativePath, fullPath);
                CompleteOperation(opInfo, NtStatus.STATUS_CLOUD_FILE_REQUEST_CANCELED);
            }
            catch (FileNotFoundException notFoundEx)
            {
                _logger.LogError($"CallbackFetchData FileNotFoundException caught: {notFoundEx.Message}");
                // A missing file is reported with a not-a-cloud-file status instead of the
                // canceled status used by the other paths.
                CompleteOperation(opInfo, NtStatus.STATUS_NOT_A_CLOUD_FILE);
            }
            catch (Exception ex)
            {
                // Cancellation wrapped by .Result arrives here as an AggregateException, so it is
                // recognised by its message text and handled like a direct cancel; every exception
                // completes the request and is logged either way.
                if (ex.Message.Contains("The operation was canceled") || ex.Message.Contains("A task was canceled."))
                {
                    _logger.LogError($"CallbackFetchData Exception caught: {ex.Message}");
                    CancelationOperation(virtualFileId, relativePath, fullPath);
                }

                // Every other exception, cancellation-like or not, completes the request as
                // canceled.
                CompleteOperation(opInfo, NtStatus.STATUS_CLOUD_FILE_REQUEST_CANCELED);

                _logger.LogError($"CallbackFetchData Exception caught: {ex.Message}");
            }
        }

        /// <summary>
        /// The list is shared with other callbacks and the connectivity event, so it is checked
        /// and changed under its lock.
        /// </summary>
        private void DehydrateOrQueueForRetry(string fullPath, ExtendedPlaceholderState state)
        {
            // Short-circuit evaluation means a path already in the list is not dehydrated again
            // here. A new path is added only when its dehydration fails.
            lock (_pathsToDehydrate)
            {
                if (!_pathsToDehydrate.Contains(fullPath) && !state.DehydratePlaceholder())
                {
                    _pathsToDehydrate.Add(fullPath);
                }
            }
        }

        /// <summary>
        /// The path is added even if already listed. DehydrateAll then blocks the calling callback
        /// thread until every listed path has been dehydrated or rehydrated.
        /// </summary>
        private void CancelationOperation(string virtualFileId, string relativePath, string fullPath)
        {
            // Offset and length are passed as 0. The returned task is not awaited.
            _externalDelegatesService.ExternalDelegates.OnFetchDataCancalationDelegate.Invoke(
                    virtualFileId, relativePath, 0, 0, fullPath)
                .GetAwaiter();
            lock (_pathsToDehydrate) { _pathsToDehydrate.Add(fullPath); }

            DehydrateAll();
        }

        /// <summary>
        /// Completes the specified file operation with the given status.
        /// This method is used to signal the completion of an operation and update its status accordingly.
        /// </summary>
        /// <param name="operationInfo">Defines the context for the placeholder operation.</param>
        /// <param name="status">Represents the completion status of the operation.</param>
        public void CompleteOperation(CldApi.CF_OPERATION_INFO operationInfo, NtStatus status)
        {
            // Only CompletionStatus is set, so the transfer carries no data and just reports the
            // final status for the request.
            var completeOp = CldApi.CF_OPERATION_PARAMETERS.Create(
                   new CldApi.CF_OPERATION_PARAMETERS.TRANSFERDATA
                   {
                       CompletionStatus = new Vanara.PInvoke.NTStatus((uint)status)
                   }
               );

            // Errors are logged instead of thrown, so catch blocks can call this without raising a
            // new exception.
            try
            {
                CldApi.CfExecute(ref operationInfo, ref completeOp).ThrowIfFailed();
            }
            catch (Exception ex)
            {
                _logger.LogError("Callback_Fetch_Data: Exception caught: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Each pass copies the list under the lock and handles the copy. A path that has content
        /// is rehydrated and dropped, and one that dehydrates is dropped. Failures stay for the
        /// next pass, so the loop ends only when the list is empty.
        /// </summary>
        private void DehydrateAll()
        {
            while (_pathsToDehydrate.Count > 0)
            {
                List<string> paths;
                // Working on a copy lets other threads add or remove paths while this pass runs.
                lock (_pathsToDehydrate) { paths = _pathsToDehydrate.ToList(); }
                foreach (var path in paths)
                {
                    using var state = new ExtendedPlaceholderState(path);

                    if (ExtendedPlaceholderState.HasContent(path))
                    {
                        state.HydratePlaceholder();
                        lock (_pathsToDehydrate) { _pathsToDehydrate.Remove(path); }
                        continue;
                    }
                    if (state.DehydratePlaceholder())
                    {
                        lock (_pathsToDehydrate) { _pathsToDehydrate.Remove(path); }
                    }
                }

                // Failed paths are retried every five seconds, and the calling thread is blocked
                // while it waits.
                Thread.Sleep(5000);
            }
        }

        /// <summary>
        /// Converts a percentage into completed bytes for CfReportProviderProgress. For example, 37
        /// % of 2,000,000 bytes gives 740,000. Zero or negative percentages are raised to 1 %,
        /// giving 20,000.
        /// </summary>
        private void UpdateProgressHandler(CldApi.CF_CALLBACK_INFO callbackInfo, int percentage, long totalBytes)
        {
            try
            {
                // A zero or negative length reports no progress.
                if (totalBytes <= 0)
                {
                    return;
                }

                long completedBytes = totalBytes * Math.Max(1, percentage) / 100;

                CldApi.CfReportProviderProgress(
                    callbackInfo.ConnectionKey,
                    callbackInfo.TransferKey,
                    totalBytes,
                    completedBytes
                );
            }
            catch (Exception ex)
            {
                // Progress failures are only logged, so they never interrupt the download that
                // calls this.
                _logger.LogError(ex, "CallbackFetchData Exception caught in UpdateProgressHandler: " + ex.Message);
            }
        }
    }
}
