/*
 * Runs a queued move request: it sends MoveFileCommand with a journal DTO stamped with this
 * device's id. On success it mirrors the move into the parent share when the moved item belongs to
 * a subshare. The session log records the move under the old path. The target path comes from
 * NewPath, and a placeholder update is requested.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using MediatR;
using IxreVex.Client.CloudDriveLibrary.Interfaces;
using IxreVex.Client.Common.Enums;
using IxreVex.Client.Common.Models;
using IxreVex.Client.Common.Models.DTOs;
using IxreVex.Client.Common.Enums.Shares;
using IxreVex.Client.Core.Controls.Commands.Files;
using IxreVex.Client.Core.Controls.Commands.CloudDrive;
using IxreVex.Client.Core.Controls.Commands.SessionEvents;
using IxreVex.Client.Core.Controls.Queries.Files;
using IxreVex.Client.Core.Controls.Queries.Shares;
using IxreVex.Client.Domain.Interfaces;
using IxreVex.Client.CloudDriveManage;
using IxreVex.Client.Infrastructure.Interfaces;
using IxreVex.Client.ApiClient;

namespace IxreVex.Client.Core.Controls.Commands.CommandRequests.CommandRequestHandlers.Handlers;

public class MoveCommandRequestHandler(
    ILogger<MoveCommandRequestHandler> logger,
    IMediator mediator,
    IAuthenticationService authenticationService,
    IConfigService configService,
    IFileOperationsQueueService fileOperationsQueueService) : BaseCommandRequestHandler<MoveFileCommand>(logger, fileOperationsQueueService)
{
    protected override string GetCommandName() => "MoveFileCommand";
    
    /// <summary>
    /// The new location is the command's full path; the old one is kept in OldPath for logging and
    /// mirroring.
    /// </summary>
    protected override string GetFullpath() => JsonRequest.Dto.RfVirtualFile.NewPath;
    
    protected override bool GetShouldUpdatePlaceholder() => true;
    
    private string OldPath => JsonRequest.Dto.RfVirtualFile.Path;

    private string FileName => Path.GetFileName(OldPath);
    
    /// <summary>
    /// Gives the new path relative to the local root folder, for example root C:\Drive and new path
    /// C:\Drive\A\b.txt give A\b.txt.
    /// </summary>
    private string RelativePath => Path.GetRelativePath(configService.CloudDriveContext.LocalRootFolder, GetFullpath());

    protected override async Task<(bool, ApplicationErrorType)> ExecuteCommand()
    {
        logger.LogInformation($"Execute command {CommandName} with request {JsonRequest}");
        var (success, error) = await mediator.Send(
            new MoveFileCommand
            {
                Share = JsonRequest.Share,
                Dto = UpdateClientJournalDtoWithDeviceId(JsonRequest.Dto, authenticationService.DeviceId)
            });

        // Mirroring runs only after a successful move; its own lookups return early and leave the
        // result unchanged.
        if (success)
        {
            await SyncParentIfSubShare(JsonRequest.Dto.RfVirtualFile.InternalName);
        }

        return (success, error);
    }

    protected override async Task UpdateSessionLog(ActionStatus status)
    {
        // The entry is keyed by the old path, the one the local move event was logged under.
        await mediator.Send(new UpdateLocalSessionEventCommand
        {
            ActionType = ActionType.Move,
            ActionStatus = status,
            FullPath = OldPath,            
        });
    }
    
    /// <summary>
    /// Every lookup step stops silently on a missing record, so a partial chain results in no
    /// mirrored move.
    /// </summary>
    private async Task SyncParentIfSubShare(string virtualFileId)
    {
        var virtualFile = await mediator.Send(new GetLocalVirtualFileByIdQuery { Id = virtualFileId });
        if (virtualFile is null)
            return;

        var share = await mediator.Send(new GetLocalShareByIdQuery { Id = virtualFile.ShareId });
        // Only subshares are mirrored into a parent. A null share also stops here.
        if (share is not { ShareType: ShareType.SubShare })
            return;

        // A subshare without a parent id has nothing to mirror into.
        if (string.IsNullOrEmpty(share?.ParentShareId))
            return;

        var parentShare = await mediator.Send(new GetLocalShareByIdQuery { Id = share.ParentShareId });
        if (parentShare is null)
            return;

        // The old path goes along so the parent share's placeholder can be found at its previous
        // location.
        await mediator.Send(new MovePlaceHolderInParentShareCommand { VirtualFile = virtualFile, ParentShare = parentShare, OldPath = OldPath });
    }
}
