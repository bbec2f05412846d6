/*
 * Processes queued FileCreate tasks. It skips paths listed in _officeFilesToCreatePlaceholder or
 * no longer on disk, converts the local file into a cloud placeholder, and reports the create to
 * the external delegate. An excluded pin state cancels the upload, and a server copy smaller than
 * the local file triggers an update. A newly created server file has its InternalName written as
 * the placeholder identity. Errors propagate to the caller.
 */
using Microsoft.Extensions.Logging;
using IxreVex.Client.Common.Enums;
using IxreVex.Client.CloudDriveLibrary.Helpers;
using IxreVex.Client.CloudDriveLibrary.Interfaces;
using IxreVex.Client.CloudDriveLibrary.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Vanara.PInvoke;

namespace IxreVex.Client.CloudDriveLibrary.Callbacks;

public class CallbackFileCreateHandler : IQueueTaskHandler<CallbackFileCreate>
{
    private readonly ILogger<CallbackFileCreateHandler> _logger;
    private readonly IExternalDelegatesService _externalDelegatesService;
    /// <summary>
    /// Full paths listed here are skipped at the start of HandleAsync.
    /// </summary>
    private List<string> _officeFilesToCreatePlaceholder = new();

    public CallbackFileCreateHandler(
        ILogger<CallbackFileCreateHandler> logger,
        IExternalDelegatesService externalDelegatesService)
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _externalDelegatesService = externalDelegatesService ?? throw new ArgumentNullException(nameof(externalDelegatesService));
    }

    public async Task HandleAsync(QueueTask task)
    {
        try
        {
            if (_officeFilesToCreatePlaceholder.Contains(task.FullPath))
            {
                return;
            }

            if (!FileSystemHelper.FileOrFolderExists(task.FullPath))
            {
                return;
            }

            // This is the log suffix: NumberOfRetries 2 gives ", retry: 2", while 0 gives an empty
            // string.
            var numberOfRetries = task.NumberOfRetries > 0 ? $", retry: {task.NumberOfRetries}" : "";
            _logger.LogInformation($"Callback_File_Create: Starting process. Path: \"{task.FullPath}\"" + numberOfRetries);

            using (var localPlaceholder = new ExtendedPlaceholderState(task.FullPath))
            {
                // A failed conversion aborts non-Office files with an exception, but Office files
                // go on to the server call.
                if (!localPlaceholder.ConvertToPlaceholder(false, _logger) && !task.IsOfficeFile)
                {
                    throw new Exception($"Callback_File_Create: Convert to placeholder failed. Path: {task.FullPath}");
                }

                // Excluded items log a canceled create, get their pin reset to inherit, and are
                // never sent to the server.
                if (localPlaceholder.PlaceholderInfoStandard.PinState == CldApi.CF_PIN_STATE.CF_PIN_STATE_EXCLUDED)
                {
                    await _externalDelegatesService.ExternalDelegates.OnUpsertSessionLogEventDelegate(ActionType.Create, ActionStatus.Canceled, task.FullPath, "", false);
                    localPlaceholder.SetPinState(CldApi.CF_PIN_STATE.CF_PIN_STATE_INHERIT);
                    return;
                }

                var fileInfoLocal = new FileInfo(task.FullPath);

                var virtualFileLocalResultDto = await _externalDelegatesService.ExternalDelegates.OnFileCreateLocalDelegate(task.FullPath, task.RelativePath);

                // If the server already holds the file with fewer bytes, such as EndOfFile 100
                // against a local length of 250, the local content is sent as an update. An equal
                // or larger server size sends nothing.
                if (virtualFileLocalResultDto?.VirtualFile != null && fileInfoLocal != null && virtualFileLocalResultDto.IsAlreadyExist)
                {
                    if (virtualFileLocalResultDto.VirtualFile.EndOfFile < fileInfoLocal.Length)
                    {
                        await _externalDelegatesService.ExternalDelegates.OnFileUpdateDelegate(task.FullPath, task.RelativePath);
                    }
                }

                if (virtualFileLocalResultDto != null)
                {
                    // Identity is written only for a newly created server file; a null result also
                    // skips this step.
                    if (virtualFileLocalResultDto.IsAlreadyExist ||
                    virtualFileLocalResultDto.IsForbidden ||
                    virtualFileLocalResultDto.VirtualFile == null)
                    {
                        return;
                    }

                    var virtualFile = virtualFileLocalResultDto.VirtualFile;
                    // Reload refreshes the placeholder state before its identity is set to the
                    // server file's InternalName.
                    localPlaceholder.Reload();
                    localPlaceholder.UpdatePlaceholderIdentity(virtualFile.InternalName, _logger, false);
                }
            }
        }
        catch (Exception)
        {
            throw;
        }
    }
}
