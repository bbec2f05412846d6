/*
 * Runs a queued upload request: it sends UploadFileCommand with the local file path, a temp id and
 * a journal DTO stamped with this device's id. It counts success as a returned virtual file. On
 * success it creates the placeholder in the parent share for subshare files and publishes a disk
 * usage update for the share. The session log marks the action as Create or Update depending on
 * the temp id.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using MediatR;
using IxreVex.Client.Common.Enums;
using IxreVex.Client.Common.Models;
using IxreVex.Client.Common.Models.DTOs;
using IxreVex.Client.Common.Enums.Shares;
using IxreVex.Client.Core.Controls.Commands.CloudDrive;
using IxreVex.Client.Core.Controls.Commands.Files;
using IxreVex.Client.Core.Controls.Commands.SessionEvents;
using IxreVex.Client.Core.Controls.Notifications;
using IxreVex.Client.Core.Controls.Queries.Files;
using IxreVex.Client.Core.Controls.Queries.Shares;
using IxreVex.Client.CloudDriveLibrary.Interfaces;
using IxreVex.Client.Domain.Interfaces;
using IxreVex.Client.CloudDriveManage;
using IxreVex.Client.Infrastructure.Interfaces;
using IxreVex.Client.ApiClient;

namespace IxreVex.Client.Core.Controls.Commands.CommandRequests.CommandRequestHandlers.Handlers;

public class UploadCommandRequestHandler(
    ILogger<UploadCommandRequestHandler> logger,
    IMediator mediator,
    IAuthenticationService authenticationService,
    IFileOperationsQueueService fileOperationsQueueService) : BaseCommandRequestHandler<UploadFileCommand>(logger, fileOperationsQueueService)
{
    protected override string GetCommandName() => "UploadFileCommand";
    
    /// <summary>
    /// The full path is the request's local file path rather than a DTO path, since the upload
    /// starts from a local file.
    /// </summary>
    protected override string GetFullpath() => JsonRequest.FilePath;
    
    protected override bool GetShouldUpdatePlaceholder() => true;
    
    private string FileName => Path.GetFileName(GetFullpath());

    protected override async Task<(bool, ApplicationErrorType)> ExecuteCommand()
    {
        logger.LogInformation($"Execute command {CommandName} with request {JsonRequest}");
        var (virtualFile, error) = await mediator.Send(
            new UploadFileCommand
            {
                Share = JsonRequest.Share,
                FilePath = JsonRequest.FilePath,
                Dto = UpdateClientJournalDtoWithDeviceId(JsonRequest.Dto, authenticationService.DeviceId),
                TempVirtualFileId = JsonRequest.TempVirtualFileId
            });

        // The upload returns the stored virtual file, so success is derived from a non-null result
        // while the error passes through unchanged.
        var success = virtualFile != null;
        
        if (success)
        {
            // The parent placeholder is created before the disk usage notice, and both run only on
            // success.
            await SyncParentIfSubShare(virtualFile.InternalName);
            
            // File size and size on disk are both set to EndOfFile; the null-forgiving Value
            // access throws if the uploaded file has no size.
            await mediator.Publish(new ShareDiskUsageUpdatedNotification
                        {
                            ShareId = JsonRequest.Share.Id,
                            FileSize = virtualFile.EndOfFile!.Value,
                            SizeOnDisk = virtualFile.EndOfFile!.Value,
                        });
        }

        return (success, error);
    }
    
    protected override async Task UpdateSessionLog(ActionStatus status)
    {
        // No temp id means an edit of a known file; a temp id marks a new file, as the local create logged it.
        var actionType = string.IsNullOrEmpty(JsonRequest?.TempVirtualFileId) ? ActionType.Update : ActionType.Create;
        await mediator.Send(new UpdateLocalSessionEventCommand
        {
            ActionType = actionType,
            ActionStatus = status,
            FullPath = FullPath,            
        });
    }

    /// <summary>
    /// Here the local record is always read by id before its share is looked up, and the share
    /// checks match the move and rename handlers.
    /// </summary>
    private async Task SyncParentIfSubShare(string virtualFileId)
    {
        var virtualFile = await mediator.Send(new GetLocalVirtualFileByIdQuery { Id = virtualFileId });
        var share = await mediator.Send(new GetLocalShareByIdQuery { Id = virtualFile.ShareId });
        
        if (share is not { ShareType: ShareType.SubShare })
            return;

        if (string.IsNullOrEmpty(share?.ParentShareId))
            return;

        var parentShare = await mediator.Send(new GetLocalShareByIdQuery { Id = share.ParentShareId });
        if (parentShare is null)
            return;
        
        // CreatePlaceholderCommand resolves every path of the file and skips paths that already
        // hold an item, so the subshare copy is kept and the parent gets its own placeholder.
        await mediator.Send(new CreatePlaceholderCommand { VirtualFile = virtualFile });
    }
}
