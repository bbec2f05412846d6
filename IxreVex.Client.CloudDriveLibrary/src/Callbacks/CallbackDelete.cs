/*
 * Answers Cloud Files delete notifications by acknowledging them to Windows. It resolves the local
 * and root-relative paths, and acknowledges excluded or missing items at once as success.
 * Otherwise it hands the file identity and both paths to the host's delete delegate and reports
 * that delegate's outcome. An item whose identity is shorter than 32 characters is first looked up
 * through the host's virtual-file delegate, and is then converted to a placeholder that carries
 * the returned id. Every path through Handle ends in CompleteOperation.
 */
using Microsoft.Extensions.Logging;
using IxreVex.Client.CloudDriveLibrary.Helpers;
using IxreVex.Client.CloudDriveLibrary.Interfaces;
using IxreVex.Client.CloudDriveLibrary.Interfaces.Callbacks;
using System;
using System.IO;
using Vanara.PInvoke;
using static Vanara.PInvoke.CldApi;

namespace IxreVex.Client.CloudDriveLibrary.Callbacks;

public class CallbackDelete : BaseCallback, ICallbackDelete
{
    private readonly ILogger<CallbackDelete> _logger;
    private readonly IConfigService _configService;
    private readonly IExternalDelegatesService _externalDelegatesService;
    public CallbackDelete(
        ILogger<CallbackDelete> logger,
        IConfigService configService,
        IFileOperationsQueueService fileOperationsQueueService,
        IExternalDelegatesService externalDelegatesService)
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _configService = configService ?? throw new ArgumentNullException(nameof(configService));
        _externalDelegatesService = externalDelegatesService;
    }

    /// <summary>
    /// Acknowledges a delete request from the Cloud Files API; Windows is answered by an early
    /// success, by the host delegate's result, or by a failure when an exception occurs.
    /// </summary>
    public void Handle(in CF_CALLBACK_INFO CallbackInfo, in CF_CALLBACK_PARAMETERS CallbackParameters)
    {
        // Built before the try block so the catch can still acknowledge the same operation.
        CF_OPERATION_INFO opInfo = CloudDriveHelper.CreateOperationInfo(in CallbackInfo, CF_OPERATION_TYPE.CF_OPERATION_TYPE_ACK_DELETE);
        try
        {
            var localPath = PathHelper.GetLocalFullPath(_configService.CloudDriveContext, CallbackInfo);
            var relativePath = PathHelper.GetRelativePath(_configService.CloudDriveContext, localPath);


            var localFileInfo = new FileInfo(localPath);
            // A missing item is acknowledged as a success, so Windows goes ahead with the delete
            // without consulting the host.
            if(IsExcludedFile(localPath, localFileInfo.Attributes) || !FileSystemHelper.FileOrFolderExists(localPath))
            {
                CompleteOperation(opInfo, true);
                _logger.LogInformation($"Callback_Delete: File excluded. Path: \"{localPath}\"");
                return;
            }  

            // The identity blob is read as a UTF-16 string. For a null identity,
            // fileDriveId?.Length < 32 is false, so the lookup is skipped and the delete delegate
            // receives null.
            var fileDriveId = System.Runtime.InteropServices.Marshal.PtrToStringUni(CallbackInfo.FileIdentity)?.ToString();
            if (fileDriveId?.Length < 32) // retro compatibility only
            {
                // Blocks the callback thread until the host returns, passing an empty string as
                // the second argument.
                var fileCreated = _externalDelegatesService.ExternalDelegates.OnGetVirtualFileDelegate(relativePath, "").GetAwaiter().GetResult();
                if (fileCreated != null)
                {
                    fileDriveId = fileCreated.Id;
                    // Reload after each change so the next step works on the placeholder's current
                    // state; the using block releases the handle before deletion is reported.
                    using (var placeholderState = new ExtendedPlaceholderState(localPath))
                    {
                        if (placeholderState.ConvertToPlaceholder(false, _logger))
                        {
                            placeholderState.Reload();
                            placeholderState.UpdatePlaceholderIdentity(fileCreated.Id, _logger, false);
                            placeholderState.Reload();
                        }
                    }
                }
            }

            // Without this delegate the exception below is logged and the request is acknowledged
            // as failed.
            if(_externalDelegatesService.ExternalDelegates.OnDeleteLocalDelegate == null)
            {
                throw new Exception($"Callback_Delete: OnDeleteLocalDelegate is not defined. Path: \"{localPath}\"");
            }

            _logger.LogInformation($"Callback_Delete: Starting process. Path: \"{localPath}");
            // Blocks until the host finishes, and its IsSuccess alone picks the status sent to
            // Windows.
            var result = _externalDelegatesService.ExternalDelegates.OnDeleteLocalDelegate(fileDriveId, relativePath, localPath).GetAwaiter().GetResult();
            CompleteOperation(opInfo, result.IsSuccess);
        }
        catch (Exception ex)
        {
            // Any failure in this method ends here and the request is acknowledged as failed.
            _logger.LogError($"Callback_Delete: Exception caught: {ex.Message}", ex);
            CompleteOperation(opInfo, false);
        }
    }

    /// <summary>
    /// Does nothing; the acknowledgement is sent from Handle.
    /// </summary>
    public void CompleteHandle(in CF_CALLBACK_INFO CallbackInfo, in CF_CALLBACK_PARAMETERS CallbackParameters)
    {
    }

    /// <summary>
    /// Sends STATUS_SUCCESS or STATUS_UNSUCCESSFUL. A CfExecute failure is only logged, never
    /// rethrown, so Handle's catch cannot call this a second time for the same failure.
    /// </summary>
    private void CompleteOperation(CF_OPERATION_INFO opInfo, bool success)
    {
        var opParams = CF_OPERATION_PARAMETERS.Create(new CF_OPERATION_PARAMETERS.ACKDELETE
        {
            Flags = CF_OPERATION_ACK_DELETE_FLAGS.CF_OPERATION_ACK_DELETE_FLAG_NONE,
            CompletionStatus = success ? NTStatus.STATUS_SUCCESS : NTStatus.STATUS_UNSUCCESSFUL
        });

        try
        {
            CldApi.CfExecute(opInfo, ref opParams).ThrowIfFailed();
        }
        catch(Exception ex)
        {
            _logger.LogError($"Callback_Delete: Exception caught: {ex.Message}");
        }
    }
}
