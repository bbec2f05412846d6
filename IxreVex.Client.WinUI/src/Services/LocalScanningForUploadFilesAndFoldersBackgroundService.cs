using System.Runtime.InteropServices;
using System.Text;
using MediatR;
using Microsoft.Extensions.Logging;
using IxreVex.Client.Common.Helpers;
using IxreVex.Client.Common.Models;
using IxreVex.Client.Common.Models.DTOs.Scanning;
using IxreVex.Client.Core.Controls.Commands.Shares;
using IxreVex.Client.Core.Controls.Queries.CommandRequests;
using IxreVex.Client.Core.Controls.Queries.Files;
using IxreVex.Client.Core.Controls.Queries.Scanning;
using IxreVex.Client.Core.Controls.Queries.Shares;
using IxreVex.Client.CloudDriveLibrary.Interfaces;
using IxreVex.Client.CloudDriveLibrary.Models;
using IxreVex.Client.Data.Entities;
using IxreVex.Client.WinUI.Interfaces;

namespace IxreVex.Client.WinUI.Services;

public class LocalScanningForUploadFilesAndFoldersBackgroundService : ILocalScanningForUploadFilesAndFoldersBackgroundService
{
    private readonly IMediator _mediator;
    private readonly ILogger<LocalScanningForUploadFilesAndFoldersBackgroundService> _logger;
    private readonly IFolderOperationsQueueService _folderOperationsQueueService;
    private readonly IFileOperationsQueueService _fileOperationsQueueService;
    private readonly ILocalScanningCompletionNotifier _notifier;
    private readonly IConfigService _configService;

    private CancellationTokenSource _cts;
    private Task _backgroundTask;
    private bool _isRunning;
    /// <summary>
    /// Reset to 0 on each Start so the first pass after a restart is treated as a first run again.
    /// </summary>
    private int _scanIteration; // 0: first run, 1..n: subsequent runs

    [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    private static extern uint GetLongPathName(string shortPath, StringBuilder longPathBuffer, uint bufferLength);

    public LocalScanningForUploadFilesAndFoldersBackgroundService(IMediator mediator, ILogger<LocalScanningForUploadFilesAndFoldersBackgroundService> logger, IFolderOperationsQueueService folderOperationsQueueService, IFileOperationsQueueService fileOperationsQueueService, ILocalScanningCompletionNotifier notifier, IConfigService configService)
    {
        _mediator = mediator;
        _logger = logger;
        _folderOperationsQueueService = folderOperationsQueueService;
        _fileOperationsQueueService = fileOperationsQueueService;
        _notifier = notifier;
        _configService = configService;
    }

    public void Start()
    {
        if (_isRunning)
        {
            _logger.LogWarning("[LocalScanningForUploadFilesAndFoldersBackgroundService] already running.");
            return;
        }

        // Guards against a previous loop that was cancelled but has not yet exited, since Stop
        // clears _isRunning at once.
        if (_backgroundTask != null && !_backgroundTask.IsCompleted)
        {
            _logger.LogWarning("[LocalScanningForUploadFilesAndFoldersBackgroundService] is already running.");
            return;
        }

        _logger.LogInformation($"[LocalScanningForUploadFilesAndFoldersBackgroundService] started at {DateTime.Now:HH:mm:ss}");
        _scanIteration = 0; // fresh start
        _cts = new CancellationTokenSource();
        _backgroundTask = Task.Run(() => RunAsync(_cts.Token));
        _isRunning = true;
    }

    public void Stop()
    {
        _logger.LogInformation("[LocalScanningForUploadFilesAndFoldersBackgroundService] stopping");
        _cts?.Cancel();
        _isRunning = false;
    }

    private async Task RunAsync(CancellationToken token)
    {
        try
        {
            while (!token.IsCancellationRequested)
            {
                var isFirstRunNow = _scanIteration == 0; // consume the very first pass
                _logger.LogInformation($"[LocalScanningForUploadFilesAndFoldersBackgroundService] scan loop started at {DateTime.Now:HH:mm:ss}");

                try
                {
                    var allSharesFromDB = await _mediator.Send(new GetLocalSharesQuery(), token);
                    // Only shares flagged for scanning whose initial sync has finished are
                    // scanned; the full list is still passed on for lookups across shares.
                    var sharesToScan = allSharesFromDB.Where(s => s.IsNeedScan && s.InitialSyncCompleted).ToList();

                    if (sharesToScan.Count > 0)
                    {
                        // Pass along the first-run flag
                        await RunLocalScanningForUpload(token, sharesToScan, allSharesFromDB.ToList(), isFirstRunNow);
                    }

                    // Signal first completion
                    _notifier.MarkCompleted();

                    // After the actual pass, future runs are subsequent (flag = false)
                    _scanIteration++;
                }
                catch (Exception ex)
                {
                    // A failed iteration is logged and the loop keeps going; the counter is not
                    // advanced, so the next pass keeps the first-run flag.
                    _logger.LogError(ex, "Error during scanning loop iteration.");
                }

                // Cancelling during this delay throws OperationCanceledException, which ends the
                // loop through the outer handler.
                await Task.Delay(TimeSpan.FromSeconds(2), token);
            }
        }
        catch (OperationCanceledException)
        {
            _logger.LogInformation("[LocalScanningForUploadFilesAndFoldersBackgroundService] cancelled.");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error during [LocalScanningForUploadFilesAndFoldersBackgroundService].");
        }

        _logger.LogInformation($"[LocalScanningForUploadFilesAndFoldersBackgroundService] finished at {DateTime.Now:HH:mm:ss}.");
    }

    /// <summary>
    /// Scans each share with at most four running at once; a failure on one share is logged and
    /// does not stop the others or mark that share scanned.
    /// </summary>
    private async Task RunLocalScanningForUpload(
        CancellationToken token,
        List<Share> sharesToScan,
        List<Share> allSharesFromDB,
        bool isFirstRun)
    {
        const int maxConcurrency = 4;
        var semaphore = new SemaphoreSlim(maxConcurrency);

        var tasks = sharesToScan.Select(async share =>
        {
            await semaphore.WaitAsync(token);
            try
            {
                _logger.LogInformation($"Scanning local PC for share: {share.Id} and {share.Name} started at {DateTime.Now:HH:mm:ss}");

                // Existing VirtualFiles from DB
                var virtualFilesFullData = await _mediator.Send(new GetLocalVirtualFilesFromSharesAndSubsharesQuery { ShareId = share.Id }, token);

                // Pass IsFirstRun so the next layer knows what to do
                var filesAndFoldersForUpload = await _mediator.Send(new GetLocalFilesAndFoldersForShareQuery
                {
                    ShareId = share.Id,
                    Shares = allSharesFromDB,
                    VirtualFiles = virtualFilesFullData.ToList(),
                    IsFirstRun = isFirstRun
                }, token);

                _logger.LogInformation($"Scanning local PC for share:  {share.Id} and {share.Name} finished at {DateTime.Now:HH:mm:ss}");

                if (filesAndFoldersForUpload.Count > 0)
                {
                    _logger.LogInformation($"Uploading {filesAndFoldersForUpload.Count} files for share: {share.Id} and {share.Name} started at {DateTime.Now:HH:mm:ss}.");
                    await PrepareForUploadScanningFilesAndFolders(filesAndFoldersForUpload, token);
                    _logger.LogInformation($"Completed uploading files for share {share.Name} at {DateTime.Now:HH:mm:ss}.");
                }

                // Mark share as scanned
                await _mediator.Send(new UpdateShareScanNeedCommand
                {
                    IsNeedScan = false,
                    ShareId = share.Id
                }, token);
            }
            catch (Exception ex)
            {
                // The share keeps IsNeedScan set when anything before the update throws, so it is
                // tried again on a later pass.
                _logger.LogError(ex, "Error scanning share: " + share.Name);
            }
            finally
            {
                semaphore.Release();
            }
        });

        await Task.WhenAll(tasks);

        _logger.LogInformation($"Local scan for upload has been finished at  {DateTime.Now:HH:mm:ss}.");
    }

    /// <summary>
    /// Queues each found item once, skipping paths already uploading or with pending command
    /// requests.
    /// </summary>
    private async Task PrepareForUploadScanningFilesAndFolders(List<LocalVirtualFileForScanningDTO> filesAndFoldersForUpload, CancellationToken token)
    {
        // Sort files by path length so shorter paths come first
        var filesAndFoldersLocal = filesAndFoldersForUpload.OrderBy(f => f.FullPath.Length).ToList();

        foreach (var file in filesAndFoldersLocal)
        {
            string filePath = GetLongPath(file.FullPath);

            // ⛔️ Skip if same file is currently uploading
            if (!UploadInFlightTracker.TryReserve(filePath))
                continue;

            try
            {
                if (await _mediator.Send(new HasAnyCommandRequestsQuery
                {
                    FullPath = filePath
                }, token))
                {
                    UploadInFlightTracker.Release(filePath);
                    continue;
                }

                // Relative to the configured local root; a path outside the root comes back with ".."
                // segments.
                string relativePath = Path.GetRelativePath(_configService.CloudDriveContext.LocalRootFolder, filePath);

                // 🔹 Handle updated files
                if (file.IsUpdated)
                {
                    EnqueueFile(OperationType.FileUpdate, filePath, relativePath);
                    continue;
                }

                // 🔹 Handle folders
                if ((File.GetAttributes(filePath) & FileAttributes.Directory) == FileAttributes.Directory)
                {
                    _folderOperationsQueueService.EnqueueTask(new QueueTask
                    {
                        Type = OperationType.FolderCreate,
                        FullPath = filePath,
                        RelativePath = relativePath,
                    });
                }
                else
                {
                    EnqueueFile(OperationType.FileCreate, filePath, relativePath);
                }
            }
            catch
            {
                // The reservation is only released when the queued upload runs; a path that was
                // never queued gives it back here, so a later scan takes it again.
                UploadInFlightTracker.Release(filePath);
                throw;
            }
        }
    }

    /// <summary>
    /// Expands 8.3 short names so the same file always maps to one tracker and queue key.
    /// </summary>
    private static string GetLongPath(string shortPath)
    {
        var longPath = new StringBuilder(1024);
        var result = GetLongPathName(shortPath, longPath, (uint)longPath.Capacity);

        // A zero result means failure, and a result at or above capacity means the buffer was too
        // small; both keep the input path.
        return result > 0 && result < longPath.Capacity ? longPath.ToString() : shortPath;
    }

    private void EnqueueFile(OperationType type, string fullPath, string relativePath)
    {
        var extension = Path.GetExtension(fullPath);
        bool isOfficeFile = MSOfficePropertiesContainer.OfficeExtensions.Contains(extension);

        _fileOperationsQueueService.EnqueueTask(new QueueTask
        {
            Type = type,
            FullPath = fullPath,
            RelativePath = relativePath,
            IsOfficeFile = isOfficeFile,
            IsUniqueTask = type == OperationType.FileUpdate
        });
    }
}
