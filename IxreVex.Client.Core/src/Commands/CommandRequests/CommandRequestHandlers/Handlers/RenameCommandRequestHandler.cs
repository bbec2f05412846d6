/*
 * Runs a queued rename request: it sends RenameFileCommand with a journal DTO stamped with this
 * device's id. On success it renames the matching placeholder in the parent share when the item
 * belongs to a subshare. The target path comes from NewPath, a placeholder update is requested,
 * and the session log records the rename under the old path.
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
using IxreVex.Client.Core.Controls.Queries.Files;
using IxreVex.Client.Core.Controls.Queries.Shares;
using IxreVex.Client.CloudDriveLibrary.Interfaces;
using IxreVex.Client.Domain.Interfaces;
using IxreVex.Client.CloudDriveManage;
using IxreVex.Client.Infrastructure.Interfaces;
using IxreVex.Client.ApiClient;

namespace IxreVex.Client.Core.Controls.Commands.CommandRequests.CommandRequestHandlers.Handlers;

public class RenameCommandRequestHandler(
    ILogger<RenameCommandRequestHandler> logger,
    IMediator mediator,
    IAuthenticationService authenticationService,
    IFileOperationsQueueService fileOperationsQueueService) : BaseCommandRequestHandler<RenameFileCommand>(logger, fileOperationsQueueService)
{
    protected override string GetCommandName() => "RenameFileCommand";
    
    /// <summary>
    /// The new path is the full path; OldPath keeps the name from before the rename.
    /// </summary>
    protected override string GetFullpath() => JsonRequest.Dto.RfVirtualFile.NewPath;
    
    protected override bool GetShouldUpdatePlaceholder() => true;
    
    private string OldPath => JsonRequest.Dto.RfVirtualFile.Path;

    protected override async Task<(bool, ApplicationErrorType)> ExecuteCommand()
    {
        logger.LogInformation($"Execute command {CommandName} with request {JsonRequest}");
        var (success, error) = await mediator.Send(
            new RenameFileCommand
            {
                Share = JsonRequest.Share,
                Dto = UpdateClientJournalDtoWithDeviceId(JsonRequest.Dto, authenticationService.DeviceId)
            });
            
        if (success)
        {
            // Parent mirroring happens only after a successful rename, and its result does not
            // change the returned status.
            await SyncParentIfSubShare(JsonRequest.Dto.RfVirtualFile.InternalName);
        }

        return (success, error);
    }

    /// <summary>
    /// Logged under the old path, matching the event recorded when the local rename happened.
    /// </summary>
    protected override async Task UpdateSessionLog(ActionStatus status)
    {
        await mediator.Send(new UpdateLocalSessionEventCommand
        {
            ActionType = ActionType.Rename,
            ActionStatus = status,
            FullPath = OldPath,            
        });
    }
    
    private async Task SyncParentIfSubShare(string virtualFileId)
    {
        var virtualFile = await mediator.Send(new GetLocalVirtualFileByIdQuery { Id = virtualFileId });
        if (virtualFile is null)
            return;

        var share = await mediator.Send(new GetLocalShareByIdQuery { Id = virtualFile.ShareId });
        // Only subshares are mirrored into a parent; a null share also stops here.
        if (share is not { ShareType: ShareType.SubShare })
            return;

        if (string.IsNullOrEmpty(share?.ParentShareId))
            return;

        var parentShare = await mediator.Send(new GetLocalShareByIdQuery { Id = share.ParentShareId });
        if (parentShare is null)
            return;
        
        // Only the old name is passed, for example Report.docx from C:\Drive\A\Report.docx; the
        // new name comes from the reloaded virtual file.
        var oldName = Path.GetFileName(OldPath);
        await mediator.Send(new RenamePlaceHolderInParentShareCommand { VirtualFile = virtualFile, OldName = oldName});
    }
}
