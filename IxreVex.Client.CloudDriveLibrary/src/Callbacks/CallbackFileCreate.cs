/*
 * Reacts to a file-system create event in the synced folder. It resolves the item's extended and
 * relative paths, pauses, and drops items that are excluded or have vanished. Items that sit
 * directly at the top level are deleted; everything else is queued as a FileCreate task for
 * CallbackFileCreateHandler. Any exception is logged and swallowed, so nothing is queued for that
 * event.
 */
using IxreVex.Client.CloudDriveLibrary.Helpers;
using IxreVex.Client.CloudDriveLibrary.Interfaces;
using IxreVex.Client.CloudDriveLibrary.Interfaces.Callbacks;
using IxreVex.Client.CloudDriveLibrary.Models;
using System;
using System.IO;
using System.Threading;
using Microsoft.Extensions.Logging;
using IxreVex.Client.Common.Helpers;
using static IxreVex.Client.Common.Models.MSOfficePropertiesContainer;

namespace IxreVex.Client.CloudDriveLibrary.Callbacks;

public class CallbackFileCreate : BaseCallback, ICallbackFileCreate
{
    private readonly IFileOperationsQueueService _fileOperationsQueueService;
    private readonly IConfigService _configService;
    private readonly ILogger<CallbackFileCreate> _logger;

    public CallbackFileCreate(
        IFileOperationsQueueService fileOperationsQueueService,
        IConfigService configService,
        ILogger<CallbackFileCreate> logger)
    {
        _fileOperationsQueueService = fileOperationsQueueService ?? throw new ArgumentNullException(nameof(fileOperationsQueueService));
        _configService = configService ?? throw new ArgumentNullException(nameof(configService));
        _logger = logger;
    }

    public void Handle(object sender, FileSystemEventArgs e)
    {
        // The extended path from GetLongPath is used for the checks and for the queued task.
        var fullPathExtended = GetLongPath(e.FullPath);
        try
        {
            var relativePath = PathHelper.GetRelativePath(_configService.CloudDriveContext, fullPathExtended);

            var file = new FileInfo(fullPathExtended);
            Thread.Sleep(1000);
            // Items excluded by the base-class rules, or gone after the pause, are logged and
            // ignored.
            if (IsExcludedFile(fullPathExtended, file.Attributes) || !FileSystemHelper.FileOrFolderExists(fullPathExtended))
            {
                _logger.LogInformation($"Callback_File_Create: File excluded. Path: \"{fullPathExtended}\"");

                return;
            }

            var topFolder = IxreVex.Client.Common.Helpers.PathUtility.GetTopLevelFolder(relativePath);

            // When GetTopLevelFolder returns the relative path unchanged, the item itself counts
            // as top-level, so it is deleted instead of queued.
            if (topFolder == relativePath)
            {
                File.Delete(e.FullPath);
                return;
            }

            Thread.Sleep(1000);

            // IsOfficeFile is set when the extension is in OfficeExtensions; the handler lets such
            // files continue even when placeholder conversion fails.
            _fileOperationsQueueService.EnqueueTask(new QueueTask
            {
                Type = OperationType.FileCreate,
                FullPath = fullPathExtended,
                RelativePath = relativePath,
                IsOfficeFile = OfficeExtensions.Contains(file.Extension)
            });
        }
        catch (Exception ex)
        {
            _logger.LogError($"Callback_File_Create: Exception thrown. Message: \"{ex.Message}\". Path: \"{fullPathExtended}\"");
        }
    }
}
